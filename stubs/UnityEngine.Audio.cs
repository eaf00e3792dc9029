// Stand-in for the Unity engine's UnityEngine audio API: clips, sources and the low-pass filter, only what this game calls; nothing reaches a speaker, a played sound prints one line.
using System.Globalization;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length = 0f;

		public AudioClip(string name)
		{
			this.name = name;
		}
	}

	public class AudioSource : Behaviour
	{
		private AudioClip source_clip;
		public AudioClip clip
		{
			get { return source_clip; }
			// A playing source that is given a different clip stops, as Unity's does.
			set { isPlaying = isPlaying && value == source_clip; source_clip = value; }
		}
		public float volume = 1f;
		public bool loop;
		public float pitch = 1f;
		public int priority = 128;

		public bool isPlaying { get; private set; }

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			isPlaying = true;
			PrintSound(clip, volume, pitch);
		}

		public void Stop()
		{
			isPlaying = false;
		}

		public void Pause()
		{
			isPlaying = false;
		}

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
		{
			if (clip == null)
			{
				return;
			}
			PrintSound(clip, volume, 1f);
		}

		private static void PrintSound(AudioClip clip, float volume, float pitch)
		{
			System.Console.Out.WriteLine("Sound: " + clip.name + " volume " + volume.ToString("0.00", CultureInfo.InvariantCulture) + " pitch " + pitch.ToString("0.00", CultureInfo.InvariantCulture));
		}
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
		public float lowpassResonaceQ = 1f;
	}
}
