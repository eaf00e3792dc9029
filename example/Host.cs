/*
 * Builds a scene, then drives the game from outside. Each Frame advances the clock by 1/60 s,
 * sends Update and then LateUpdate to every MonoBehaviour through reflection, and then clears the
 * keys. The input methods set Input.touches or the key sets before a frame runs, so the game sees
 * them during that frame's Update. Command turns one text line into these calls. State reads
 * fields of the RGame taken from UnityManager's private field. Once quit is set, Frames stops and
 * OnApplicationQuit is sent once.
 */
using System;
using System.Reflection;
using UnityEngine;
using Ralvelia;

/// <summary>
/// Does Unity's part for the game: lays out the scene that UnityManager and UnityCamera look up,
/// then runs frames of 1/60 s (Update on every component, then LateUpdate) with touches and keys.
/// </summary>
public class Host
{
	public const int SCREEN_WIDTH = 720;
	public const int SCREEN_HEIGHT = 1280;
	public const float SCREEN_DPI = 320f;
	public const float FRAME_TIME = 1f / 60f;

	public UnityManager manager;
	public RGame game;
	public bool quit = false;

	//*** SCENE ***********************************************************
	public Host()
	{
		// Removes every object an earlier Host left behind, so each new Host, such as one per
		// test, starts from an empty scene.
		foreach (Component c in UnityEngine.Object.FindObjectsOfType<Component>())
		{
			UnityEngine.Object.Destroy(c.gameObject);
		}
		Screen.width = SCREEN_WIDTH;
		Screen.height = SCREEN_HEIGHT;
		Screen.dpi = SCREEN_DPI;
		Time.time = 0f;
		Time.frameCount = 0;
		Time.deltaTime = FRAME_TIME;
		Application.quit_requested = false;
		Input.touches = new Touch[0];
		Input.keys_held.Clear();
		Input.keys_down.Clear();
		// A phone held upright.
		Input.deviceOrientation = DeviceOrientation.Portrait;

		GameObject main_camera = new GameObject("Main Camera");
		main_camera.AddComponent<Camera>();
		// Both cameras sit 600 units from the z = 0 plane that holds the box.
		main_camera.transform.position = new Vector3(0f, 0f, -600f);
		GameObject overlay_camera = new GameObject("Overlay Camera");
		overlay_camera.AddComponent<Camera>();
		overlay_camera.transform.position = new Vector3(0f, 0f, -600f);

		GameObject audio_layer = new GameObject("AudioLayer");
		UnityAudioLayer audio = audio_layer.AddComponent<UnityAudioLayer>();
		// Each clip takes its enum member's name, so a played effect prints, for example, "Sound:
		// b_select2".
		for (int i = 0; i < audio.sound_effects.Length; i++)
		{
			audio.sound_effects[i] = new AudioClip(((SoundEffect)i).ToString());
		}
		for (int i = 0; i < audio.music_clips.Length; i++)
		{
			audio.music_clips[i] = new AudioClip(((MusicClip)i).ToString());
		}

		// The box lies in the plane z = 0 and reaches past every edge of the screen.
		GameObject manager_object = new GameObject("UnityManager");
		BoxCollider box = manager_object.AddComponent<BoxCollider>();
		box.size = new Vector3(800f, 1000f, 0f);
		manager = manager_object.AddComponent<UnityManager>();
		manager.base_material = new Material();
		manager.base_material.name = "base";
		manager.add_material = new Material();
		manager.add_material.name = "add";

		// Awake reaches every component before the private game field is read on the next line.
		Send("Awake");
		// If the field is missing, GetField returns null and GetValue throws
		// NullReferenceException.
		game = (RGame)typeof(UnityManager).GetField("game", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
	}

	/// <summary>
	/// Calls a message on every live component that has it, as Unity does.
	/// </summary>
	public void Send(string message, params object[] args)
	{
		foreach (MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
		{
			MethodInfo m = mb.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (m != null)
			{
				// An exception from the invoked method arrives wrapped in
				// TargetInvocationException, which Command does not catch.
				m.Invoke(mb, args);
			}
		}
	}

	//*** FRAMES **********************************************************
	public void Frame()
	{
		Time.deltaTime = FRAME_TIME;
		Time.time += FRAME_TIME;
		Time.frameCount++;
		Send("Update");
		Send("LateUpdate");
		// A key lasts exactly one frame: Key adds it, this frame's Update sees it, and it is
		// cleared here.
		Input.keys_held.Clear();
		Input.keys_down.Clear();
		// A quit the game asks for during Update ends the host after the frame finishes.
		if (Application.quit_requested == true)
		{
			Quit();
		}
	}

	public void Frames(int n)
	{
		// Stops early after a quit; a quit on the third frame of Frames(100) runs only three
		// frames.
		for (int i = 0; i < n && quit == false; i++)
		{
			Frame();
		}
	}

	public void Quit()
	{
		// The guard makes a second call harmless; Main calls Quit again after its loop.
		if (quit == false)
		{
			quit = true;
			Send("OnApplicationQuit");
		}
	}

	//*** INPUT ***********************************************************
	public void Touches(params Vector2[] points)
	{
		Input.touches = new Touch[points.Length];
		for (int i = 0; i < points.Length; i++)
		{
			Input.touches[i].position = points[i];
			// fingerId follows argument order, so a finger keeps its id only while it keeps its
			// place in the list.
			Input.touches[i].fingerId = i;
		}
	}

	public void Tap(float x, float y)
	{
		Touches(new Vector2(x, y));
		// One frame touched, then one frame released, so the game sees a press followed by a
		// release.
		Frame();
		Touches();
		Frame();
	}

	public void Key(KeyCode key)
	{
		Input.keys_held.Add(key);
		Input.keys_down.Add(key);
		Frame();
	}

	/// <summary>
	/// Runs one command line; false for an unknown command, or a known one whose arguments are
	/// missing or can't be read (the game's own faults reach here wrapped by Send, and pass).
	/// </summary>
	public bool Command(string line)
	{
		try
		{
			return Run(line);
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException || e is OverflowException)
		{
			return false;
		}
	}

	private bool Run(string line)
	{
		// Runs of spaces and tabs count as one separator, so a blank line returns true and State
		// is still printed.
		string[] w = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0)
		{
			return true;
		}
		switch (w[0])
		{
		case "tap":
			Tap(float.Parse(w[1]), float.Parse(w[2]));
			return true;
		case "down":
			// Four numbers give two touches; any further words are ignored.
			if (w.Length >= 5)
			{
				Touches(new Vector2(float.Parse(w[1]), float.Parse(w[2])), new Vector2(float.Parse(w[3]), float.Parse(w[4])));
			}
			else
			{
				Touches(new Vector2(float.Parse(w[1]), float.Parse(w[2])));
			}
			Frame();
			return true;
		case "up":
			Touches();
			Frame();
			return true;
		case "frames":
			Frames(int.Parse(w[1]));
			return true;
		case "key":
			// Enum.Parse ignores case and also accepts a number, so "key space" and "key 32" both
			// parse.
			Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
			return true;
		case "orient":
			Input.deviceOrientation = (DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), w[1], true);
			Frame();
			return true;
		case "pause":
			// Sends the message without running a frame.
			Send("OnApplicationPause", true);
			return true;
		case "resume":
			Send("OnApplicationPause", false);
			return true;
		case "quit":
			Quit();
			return true;
		}
		// An unrecognised first word reaches here.
		return false;
	}

	public string State()
	{
		return "state " + game.game_state + " sub_state " + game.sub_state + " paused " + game.paused
			+ " mode " + game.game_mode + " power " + game.power_selected + " score " + game.game_score
			+ " xp " + game.game_xp + " quads " + game.quadIndex;
	}
}
