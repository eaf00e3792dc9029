/*
 * Drives the scene's main camera and an overlay camera, placing the main camera at one of five
 * preset tilts. Init must run first, since SetCameraAngle writes to the camera that Init looks up.
 * The overlay's starting position and rotation are only cached here.
 */
using UnityEngine;

public class UnityCamera  {
	
	public Camera overlay;
	public Vector3 overlay_pos;
	public Quaternion overlay_rot;
	
	public GameObject camera_object;
	public Camera camera;
	public Vector3 cam_position;
	public Vector3 cam_focus;
	public Quaternion cam_rotation;
	public float default_fov;
	public float default_ratio;
	public bool flipped;
	
	public const float DEFAULT_RATIO = 1.33333333333f;
	private const float CAM_CENTER_X = 0f;
	private const float CAM_CENTER_Y = 0f;
	private const float CAM_CENTER_Z = -600f;
	
	private const float CAM_SMOOTHING_IN = 0.1f;
	private const float CAM_SMOOTHING_OUT = 0.9f;
	
	/// <summary>
	/// Preset index used by Init; 2 is the 15-degree tilt.
	/// </summary>
	public int angle = 2;
	
	public float camera_menu_game;
	
	public void Init(float ratio, Camera ovrly) {
		camera_object = GameObject.Find ("Main Camera");
		camera = camera_object.GetComponent<Camera>();
		cam_position = camera.transform.position;
		cam_rotation = camera.transform.rotation;
		
		default_ratio = ratio;
		SetCameraAngle(angle);
		
		overlay = ovrly;
		overlay_pos = overlay.transform.position;
		overlay_rot = overlay.transform.rotation;
	}
	
	public void SetCameraAngle(int ang) {
		angle = ang;
		
		default_fov = 85;
		
		//Set camera properties
		switch(angle) {
		// Each preset tilts further down while rising and moving in, keeping the camera about
		// 423–435 units from the origin. x keeps its scene value, and any angle outside 0–4
		// reapplies the previous position and rotation.
		case 0:
			cam_position.y = 0;
			cam_position.z = -435;
			cam_rotation = Quaternion.Euler(0f, 0f, 0f);
			break;
		case 1:
			cam_position.y = 136.4f;
			cam_position.z = -411.5f;
			cam_rotation = Quaternion.Euler(10f, 0f, 0f);
			break;
		case 2:
			cam_position.y = 199.8f;
			cam_position.z = -381.6f;
			cam_rotation = Quaternion.Euler(15f, 0f, 0f);
			break;
		case 3:
			cam_position.y = 257.1f;
			cam_position.z = -342.4f;
			cam_rotation = Quaternion.Euler(20f, 0f, 0f);
			break;
		case 4:
			cam_position.y = 306.1f;
			cam_position.z = -292.4f;
			cam_rotation = Quaternion.Euler(25f, 0f, 0f);
			break;
		}
		
		//Set the camera
		camera.transform.position = cam_position;
		camera.transform.rotation = cam_rotation;
		camera.fov = default_fov;
	}
	
	public void UpdateCamera(Vector2 position, Vector2 shake) {
		
	}
	
	
}
