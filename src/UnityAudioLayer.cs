/*
 * Plays the game's sound effects and one looping music track through Unity audio. Effect clips and
 * their base volumes sit in arrays indexed by the integer value of SoundEffect, and music clips
 * sit in arrays indexed by MusicClip. Each play call multiplies the base volume by volume_fx and
 * by any per-call volume. InitAudio must run first: it creates the music AudioSource and low-pass
 * filter on this object and fills both volume tables. PlayMusic selects a track and
 * PlayCurrentTrack applies it, while AdjustMusicFilter, called with a target each frame, eases
 * pitch and cutoff together toward that target.
 */
using UnityEngine;

public class UnityAudioLayer : MonoBehaviour {

	public AudioClip[] sound_effects = new AudioClip[(int)SoundEffect.NUM_SOUNDEFFECTS];
	/// <summary>
	/// Base volume per effect, filled by InitVolumeLevels; entries it does not set stay 0 and play
	/// silently.
	/// </summary>
	private float[] sound_effects_volume = new float[(int)SoundEffect.NUM_SOUNDEFFECTS];
	/// <summary>
	/// Screen-centre offsets are read once when the component is constructed; PlayCuePos subtracts
	/// them so a cue at the screen centre plays at the world origin.
	/// </summary>
	private float x_offset = Ralvelia.RGame.SCREEN_CENTER.x;
	private float y_offset = Ralvelia.RGame.SCREEN_CENTER.y;
	private float x_scale = 1;
	private float y_scale = 1;
	public Vector3 camera_pos;
	
	public float volume_fx = 1;
	
	//Music
	public bool music_enabled = true;
	private AudioSource music_source;
	private AudioLowPassFilter music_filter;
	public AudioClip[] music_clips = new AudioClip[(int)MusicClip.NUM_MUSIC_CLIPS];
	private float[] music_clips_volume = new float[(int)MusicClip.NUM_MUSIC_CLIPS];
	public int current_track;
	public float current_filter;
	public float current_filter2;

	public static float SOUND_VOLUME_MODIFIER = 0.8f;
	public static float MUSIC_VOLUME_MODIFIER = 0.75f; //25% reduction in volume

	public void InitAudio() {
		//Music
		InitMusic();
		
		InitVolumeLevels();
		
		//Position
		camera_pos = Vector2.zero;
	}
	
	public void InitVolumeLevels() {
		sound_effects_volume[(int)SoundEffect.achieve1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.b_destroy2] = 0.7f;
		sound_effects_volume[(int)SoundEffect.b_destroy2_one] = 0.5f;
		sound_effects_volume[(int)SoundEffect.b_destroy_combo2] = 0.3f;
		sound_effects_volume[(int)SoundEffect.b_select2] = 0.4f;
		sound_effects_volume[(int)SoundEffect.danger1] = 0.7f;
		sound_effects_volume[(int)SoundEffect.gameover1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_destroy1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_ready1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_use1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_use2] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_use3] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_use4] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_use5] = 0.6f;
		sound_effects_volume[(int)SoundEffect.power_use6] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_back1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_hit1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_toggle1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_toggle2] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_toggle3] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_touch1] = 0.6f;
		sound_effects_volume[(int)SoundEffect.ui_touch2] = 0.6f;
		sound_effects_volume[(int)SoundEffect.unlock1] = 0.6f;
		// Scales every entry by SOUND_VOLUME_MODIFIER, so 0.6 becomes 0.48. Calling this again
		// does not compound, because each listed entry is reassigned before the loop and unlisted
		// ones stay 0.
		for (int i = 0; i < (int)SoundEffect.NUM_SOUNDEFFECTS; i++) {
			sound_effects_volume[i] *= SOUND_VOLUME_MODIFIER;
		}
	}
	
	//Should be used for Sonar/hopefully lots sounds that need to be 3d
	public void PlayCuePos(int effect, Vector2 pos) {
		Vector3 point;
		point.x = (pos.x - x_offset)*x_scale;
		point.y = (pos.y - y_offset)*y_scale;
		point.z = 0f;
		
		// Indices at or past NUM_SOUNDEFFECTS are ignored rather than played.
		if (effect < (int)SoundEffect.NUM_SOUNDEFFECTS) {
			AudioSource.PlayClipAtPoint(sound_effects[effect], point, sound_effects_volume[effect]*volume_fx);
		}
	}
	
	//Create Cue for instant cues (Cross, MButton etc)
	public void PlayCue(int effect) {
		if (effect < (int)SoundEffect.NUM_SOUNDEFFECTS) {
			// Plays at camera_pos, which InitAudio sets to the origin, so these cues do not follow
			// any screen position.
			AudioSource.PlayClipAtPoint(sound_effects[effect], camera_pos, sound_effects_volume[effect]*volume_fx);
		}
	}
	
	//Create Cue for instant cues (Cross, MButton etc)
	public void PlayCueVolume(int effect, float volume) {
		if (effect < (int)SoundEffect.NUM_SOUNDEFFECTS) {
			AudioSource.PlayClipAtPoint(sound_effects[effect], camera_pos, sound_effects_volume[effect]*volume*volume_fx);
		}
	}
	
	public void PlayCuePitched(int effect, float pitch, float volume) {
		// PlayClipAtPoint takes no pitch, so a throwaway GameObject with its own AudioSource is
		// built and then destroyed once the clip has finished.
		GameObject temp_obj = new GameObject("Pitched Sound effect");
		temp_obj.transform.position = camera_pos;
		
		AudioSource temp_audio = temp_obj.AddComponent<AudioSource>();
		temp_audio.clip = sound_effects[effect];
		temp_audio.volume = sound_effects_volume[effect]*volume_fx*volume;
		temp_audio.loop = false;
		// pitch is an offset from normal speed: 0 plays unchanged and -0.5 plays at half speed.
		temp_audio.pitch = 1f+pitch;
		temp_audio.Play();
		
		// Lower pitch stretches playback, so the lifetime grows by 1/(1+pitch): with pitch -0.5
		// the object lives for twice the clip length, while raised pitch keeps the full clip
		// length as the floor.
		Destroy(temp_obj, sound_effects[effect].length * Mathf.Max(1f, 1f /(1f+pitch)));
	}
	
	//Music
	//Play backing music
	public void InitMusic() {
		music_source = gameObject.AddComponent<AudioSource>();
		music_filter = gameObject.AddComponent<AudioLowPassFilter>();
		// Priority 0 is the highest Unity priority, so the music is the last source dropped when
		// voices run out.
		music_source.priority = 0;
		
		// -1 means no track. PlayCurrentTrack and AdjustMusicVolume index music_clips with
		// current_track, so PlayMusic must be called with a real track first.
		current_track = -1;
		
		InitMusicVolume();
	}
	public bool MusicPlaying() {
		return music_source.isPlaying;
	}
	public void InitMusicVolume() {
		music_clips_volume[(int)MusicClip.MENU] = 0.35f;
		music_clips_volume[(int)MusicClip.CRUSH] = 0.35f;
		music_clips_volume[(int)MusicClip.REACT] = 0.35f;
		music_clips_volume[(int)MusicClip.THINK] = 0.35f;
		for (int i = 0; i < (int)MusicClip.NUM_MUSIC_CLIPS; i++) {
			// With the shared 0.35 base, every track ends up at 0.2625.
			music_clips_volume[i] *= MUSIC_VOLUME_MODIFIER;
		}
	}
	public void PlayCurrentTrack() {
		if (music_enabled) {
			music_source.clip = music_clips[current_track];
			music_source.volume = music_clips_volume[current_track];
			music_source.loop = true;
			if (!music_source.isPlaying) {
				music_source.Play();
			}
			
			// The target equals current_filter here, so this call only reapplies the pitch and
			// cutoff derived from current_filter without moving it.
			AdjustMusicFilter(current_filter, false);
		} else {
			if (music_source.isPlaying) {
				music_source.Stop();
			}
		}
	}
	public void StopMusic() {
		if (music_source.isPlaying) {
			music_source.Stop();
		}
	}
	public void AdjustMusicVolume(float volume) {
		// Scales the track's base volume rather than the current volume, so repeated calls do not
		// compound.
		music_source.volume = music_clips_volume[current_track] * volume;
	}
	public void AdjustMusicFilter(float filter, bool instant=false) {
		// Unless instant is set, each call moves current_filter toward the target by
		// FRAMETIME_ACTUAL*5 going down or FRAMETIME_ACTUAL*10 going up. Rises therefore take half
		// as many calls as falls.
		if (instant) {
			current_filter = filter;
		} else if (filter < current_filter) {
			current_filter = Mathf.Max(current_filter - Ralvelia.RGame.FRAMETIME_ACTUAL*5f, filter);
			current_filter = Mathf.Max(0f, current_filter);
		} else {
			current_filter = Mathf.Min(current_filter + Ralvelia.RGame.FRAMETIME_ACTUAL*10f, filter);
		}
		
		float full_filter = 1f-current_filter;
		
		music_source.pitch = full_filter;
		
		// The cutoff falls with the square of full_filter. current_filter 0 gives 22000 Hz at
		// pitch 1; 0.5 gives 22000-0.75*20000 = 7000 Hz at pitch 0.5; 1 gives 2000 Hz.
		music_filter.cutoffFrequency = 22000f-(1-full_filter*full_filter)*20000f;
		music_filter.lowpassResonaceQ = 1f+current_filter*0.2f;
	}
	
	public void PauseMusic() {
		if (music_source != null) {
			music_source.Pause();
		}
	}
	
	public void UnPauseMusic() {
		if (music_source != null && !music_source.isPlaying) {
			music_source.Play();
		}
	}
	
	public void PlayMusic(int track, bool reset_filter=false) {
		// Requesting the track that is already selected does nothing, so it neither restarts the
		// music nor resets the filter.
		if (track != current_track) {
			if (reset_filter) {
				AdjustMusicFilter(0f, true);
			}
		
			current_track = track;
			PlayCurrentTrack();
		}
				
	}
}
