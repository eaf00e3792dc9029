// Stand-in for the Unity engine's UnityEngine API: time, screen, input and application state that the host drives, only what this game calls; the renderer and speaker are not rebuilt.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild = false;

		public static void Log(object message)
		{
			System.Console.Out.WriteLine(message);
		}
	}

	public static class Time
	{
		public static float deltaTime = 1f / 60f;
		public static float time = 0f;
		public static int frameCount = 0;
	}

	public static class Screen
	{
		public static int width = 720;
		public static int height = 1280;
		public static float dpi = 0f;
	}

	public static class SystemInfo
	{
		public static int systemMemorySize = 2048;
	}

	public enum RuntimePlatform
	{
		IPhonePlayer,
		Android
	}

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static RuntimePlatform platform = RuntimePlatform.Android;
		public static bool isEditor = false;
		public static bool quit_requested = false;

		public static void Quit()
		{
			quit_requested = true;
		}

		public static void OpenURL(string url)
		{
			System.Console.Out.WriteLine("OpenURL: " + url);
		}

		public static void CaptureScreenshot(string filename, int superSize = 0)
		{
			System.Console.Out.WriteLine("CaptureScreenshot: " + filename);
		}
	}

	public enum KeyCode
	{
		None,
		A,
		Space,
		Escape,
		Return,
		LeftShift,
		RightShift,
		LeftControl,
		RightControl,
		LeftAlt,
		RightAlt
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}

	public struct Touch
	{
		public Vector2 position;
		public int fingerId;
	}

	public static class Input
	{
		public static Touch[] touches = new Touch[0];
		public static List<KeyCode> keys_held = new List<KeyCode>();
		public static List<KeyCode> keys_down = new List<KeyCode>();
		public static DeviceOrientation deviceOrientation = DeviceOrientation.Unknown;

		public static int touchCount => touches.Length;

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return keys_held.Contains(key);
		}

		/// <summary>
		/// This stays true for as long as the key is in keys_down, unlike Unity, where it is true
		/// only in the frame the key went down.
		/// </summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return keys_down.Contains(key);
		}
	}
}
