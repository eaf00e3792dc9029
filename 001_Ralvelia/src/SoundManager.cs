/// <summary>
/// The last member counts the clips, so real tracks must be added above it.
/// </summary>
public enum MusicClip
{
	MENU,
	CRUSH,
	REACT,
	THINK,
	NUM_MUSIC_CLIPS
};

/// <summary>
/// Members must stay in order above the count.
/// </summary>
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
