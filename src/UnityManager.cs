using UnityEngine;
using Ralvelia;

public class UnityManager : MonoBehaviour {
	
	private RGame game;
	
	public GameObject[] render_layer;
	public UnityRenderLayer[] render_layer_script;
	public int num_render_layers;
	
	public GameObject audio_layer;
	public UnityAudioLayer audio_layer_script;
	
	//Render Layer Materials
	public Material base_material;
	public Material add_material;
	
	public Camera overlay_camera;
	public UnityCamera main_camera;
	
	public BoxCollider box;
	
	public bool ipad;
	public bool iphone5;
	public bool tablet;
	
	public string resolution;
	
	void Awake() {
		Application.targetFrameRate = 60;
		StartGame();
	}

	private void StartGame() {
		float ratio = (float)Screen.width/(float)Screen.height;

		// Width/height on a portrait screen: 3:4 gives 0.75 (ipad) and 9:16 gives 0.5625
		// (iphone5). Ratios from 0.6 to 0.7 set neither.
		ipad = (ratio > 0.7f);
		iphone5 = (ratio < 0.6f);
		
		//DEBUG
		Debug.Log("RATIO: " + ratio.ToString() + " IPAD/IPHONE5: " + ipad.ToString() + "/" + iphone5.ToString());
		
		int mem_size = SystemInfo.systemMemorySize;
		// Screen.dpi is 0 when unknown, and the 128 floor avoids dividing by zero. Example: 2048
		// px at 264 dpi is 7.8 inches, so tablet.
		float dpi = Mathf.Max(128, Screen.dpi);
		float w = Screen.width;
		float h = Screen.height;
		float wi = w / dpi;
		float hi = h / dpi;
		if (hi > 5.0f) {
			tablet = true;
		} else {
			tablet = false;
		}
		
		//DEBUG
		Debug.Log("MEMORY: " + mem_size.ToString() + " WI / HI - DPI: " + wi.ToString() + " / " + hi.ToString() + " - " + dpi.ToString() + " TABLET: " + tablet.ToString());
		
		//GET REFERENCE TO: AND INITIALIZE MANAGERS
		
		//Audio
		box = GetComponent<BoxCollider>();
		// Audio and camera are set up before RGame is built with this manager, and the render
		// layers exist before InitDrawing.
		audio_layer = GameObject.Find("AudioLayer");
		audio_layer_script = audio_layer.GetComponent<UnityAudioLayer>();
		audio_layer_script.InitAudio();
		
		//Camera
		overlay_camera = GameObject.Find("Overlay Camera").GetComponent<Camera>();
		main_camera = new UnityCamera();
		main_camera.Init(ratio, overlay_camera);
		
		//Set up the game
		game = new RGame(this);
		game.Initialize();
		game.InitAtlasUVs();
		
		//Init Render Layers
		num_render_layers = (int)RenderLayers.NUM_RENDER_LAYERS;
		render_layer = new GameObject[num_render_layers];
		render_layer_script = new UnityRenderLayer[num_render_layers];
		for (int i = 0; i < num_render_layers; i++) {
			render_layer[i] = new GameObject("RenderLayer" + i.ToString());
			render_layer[i].transform.parent = transform;
			render_layer_script[i] = render_layer[i].AddComponent<UnityRenderLayer>();
		}
		
		game.InitDrawing();
	}

	// Update is called once per frame
	void Update () {
		game.Update();
	}
	
	/// <summary>
	/// Runs after every Update, so Draw sees this frame's state before the meshes are uploaded.
	/// </summary>
	void LateUpdate() {
		//Draw things to the buffer
		game.Draw();
		
		//Reset the renderLayer bounds to be safe
		for (int i = 0; i < num_render_layers; i++) {
			render_layer_script[i].mesh.bounds = new Bounds(main_camera.cam_position, Vector3.one*1000);
		}
		
		//Draw
		for (int i = 0; i < num_render_layers; i++) {
			render_layer_script[i].DrawFinal();
		}
	}
	
	public void OnApplicationQuit() {
		game.SaveToDevice();
	}
	
	public void OnApplicationPause(bool pause) {
		if (game != null) {
			if (pause) {
				// Only opens the pause menu from live gameplay before GAMEOVER and not
				// already paused. Progress is saved on every pause either way.
				if (game.game_state == GameState.GS_GAMEPLAY && !game.paused && game.sub_state < (int)GameplayState.GAMEOVER) {
					game.paused = true;
					game.pause_state = (int)PauseState.INIT;
					game.pause_timer = 0;
				}
				game.SaveToDevice();
			}
		}
	}
}
