/// <summary>
/// Lists the music tracks, the raw sound effects, and SoundCue, which names game events by aliasing
/// SoundEffect values; each NUM_ member sits last, so its value is the count (4 clips, 23 effects).
/// </summary>
public enum MusicClip
{
	MENU,
	CRUSH,
	REACT,
	THINK,
	NUM_MUSIC_CLIPS
};

public enum SoundEffect 
{
	achieve1,
	b_destroy2,
	b_destroy2_one,
	b_destroy_combo2,
	b_select2,
	danger1,
	gameover1,
	power_destroy1,
	power_ready1,
	power_use1,
	power_use2,
	power_use3,
	power_use4,
	power_use5,
	power_use6,
	ui_back1,
	ui_hit1,
	ui_toggle1,
	ui_toggle2,
	ui_toggle3,
	ui_touch1,
	ui_touch2,
	unlock1,
	NUM_SOUNDEFFECTS
};

/// <summary>
/// What the game plays, each cue naming the SoundEffect it plays.
/// </summary>
public enum SoundCue
{
	/// <summary>
	/// Each cue takes its effect's integer value, so casting a cue to SoundEffect yields the effect
	/// to play; b_destroy2_one and ui_touch2 have no cue.
	/// </summary>
	SELECT = SoundEffect.b_select2,
	HIGHLIGHT = SoundEffect.ui_touch1,
	CONFIRM = SoundEffect.ui_hit1,
	BACK = SoundEffect.ui_back1,
	NAV = SoundEffect.ui_toggle1,
	COLOR = SoundEffect.ui_toggle2,
	GAME = SoundEffect.ui_toggle3,
	COMBO = SoundEffect.b_destroy_combo2,
	DESTROY = SoundEffect.b_destroy2,
	POWER_READY = SoundEffect.power_ready1,
	GAMEOVER = SoundEffect.gameover1,
	POWER_MIX_UP = SoundEffect.power_use1,
	POWER_SLOW_DOWN = SoundEffect.power_use2,
	POWER_CHOP = SoundEffect.power_use3,
	POWER_NO_CONNECTS = SoundEffect.power_use4,
	POWER_COLOR_BLAST = SoundEffect.power_use5,
	POWER_DESATURATE = SoundEffect.power_use6,
	DANGER = SoundEffect.danger1,
	POWER_DESTROYED = SoundEffect.power_destroy1,
	ACHIEVE = SoundEffect.achieve1,
	UNLOCK = SoundEffect.unlock1,
};
