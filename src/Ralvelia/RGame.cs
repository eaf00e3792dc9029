/*
 * Runs a block-clearing game on a grid whose columns wrap around. It holds the per-frame state
 * machines for the menus and for play, touch input, scoring, XP unlocks and achievements, and
 * local saving. It also has a batcher that writes every sprite and glyph of a frame as quads into
 * one render layer's mesh arrays. Update adopts next_game_state, clamps the frame time, polls
 * input and runs the current screen's handler. Draw then appends quads in a fixed order and
 * transforms earlier runs of them by index. sub_state and state_timer are shared by all screens,
 * so each screen resets them when it hands over, and InitDrawing and InitAtlasUVs must run before
 * Draw.
 */
using UnityEngine;
using System;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

namespace Ralvelia
{
	/// <summary>
	/// Holds all mutable game state as public fields. Grid, UIManager, ParticleManager, GameCamera
	/// and Achievements each receive this instance when they are constructed.
	/// </summary>
	public class RGame
	{
		/// <summary>
		/// Pixel pitch of one grid cell. Cell centers, bar lengths and text spacing are multiples
		/// of it: the grid frame's inner width of 290.4 is 6.6 × 44.
		/// </summary>
		public const float GRID_SZ      = 44f;
		/// <summary>
		/// Half-size of a block's quad before animation and wobble. DrawQuadUI takes half-extents,
		/// so a block at rest spans 40 units inside its 44-unit cell.
		/// </summary>
		public const float GRID_SZD     = 20f;
		public const int NUM_TEXT_CHARS = 256;
		/// <summary>
		/// Half-width of one glyph quad per unit of string scale. DrawMonoString makes the
		/// half-height 0.8 of this.
		/// </summary>
		public const float FONT_SCALE   = 17.6f;
		/// <summary>
		/// Distance from one glyph center to the next per unit of scale. With FONT_SCALE at 17.6, a
		/// glyph is 35.2 wide inside a 44-unit step, which leaves a gap between letters.
		/// </summary>
		public const float FONT_SPACING = GRID_SZ;

		/// <summary>
		/// Frame time is clamped to between 1/60 s and 0.05 s. Above 60 fps every frame still
		/// advances timers by 1/60 s, and a single long frame advances them by at most 0.05 s.
		/// </summary>
		public const float FRAMETIME_MIN = 0.01666666666666666666f;
		public const float FRAMETIME_MAX = 0.05f;

		/// <summary>
		/// Despite the names, these values are radians: DEGREES_90 is π/2 and DEGREES_1 is π/180.
		/// The Sin and Cos calls here take them directly.
		/// </summary>
		public const float DEGREES_360 = 2.0f * Mathf.PI;
		public const float DEGREES_270 = 1.5f * Mathf.PI;
		public const float DEGREES_180 = Mathf.PI;
		public const float DEGREES_135 = 0.75f * Mathf.PI;
		public const float DEGREES_120 = (2.0f / 3.0f) * Mathf.PI;
		public const float DEGREES_90  = 0.5f * Mathf.PI;
		public const float DEGREES_60  = (1.0f / 3.0f) * Mathf.PI;
		public const float DEGREES_45  = 0.25f * Mathf.PI;
		public const float DEGREES_30  = (1.0f / 6.0f) * Mathf.PI;
		public const float DEGREES_15  = (1.0f / 12.0f) * Mathf.PI;
		public const float DEGREES_1   = 0.017453292f;
		public const float DEGREES_0   = 0f;

		/// <summary>
		/// Default hues, saturation and brightness fed to HSBColor.
		/// </summary>
		public const float CH1_D = 0.14f;
		public const float CH2_D = 0.52f;
		public const float CH3_D = 0.85f;
		public const float CS    = 0.8f;
		public const float CB    = 1.0f;

		/// <summary>
		/// Compared with the saved more-games version at startup. A mismatch raises more_games_new
		/// until that screen has been left once.
		/// </summary>
		public const int MORE_GAMES_VERSION = 3;
		/// <summary>
		/// XP granted for each achievement by NewAchievement.
		/// </summary>
		public const int GOAL_XP = 1000;

		/// <summary>
		/// Length of every screen transition and of the XP readout fade, in seconds.
		/// </summary>
		public const float FADE_TIME    = 0.5f;
		/// <summary>
		/// GROW step timing. The first FallBack waits 0.1 s, each further step waits 0.01 s less,
		/// and no wait is shorter than 0.03 s.
		/// </summary>
		public const float FT_DEFAULT   = 0.1f;
		public const float FT_STEP = 0.01f;
		public const float FT_MIN = 0.03f;
		/// <summary>
		/// Interval between scrambled rows and between chopped top rows. CHOP_COUNT_MAX chops at
		/// CHOP_TIME take 25 × 0.03 = 0.75 s.
		/// </summary>
		public const float SCRAMBLE_TIME = 0.03f;
		public const int CHOP_COUNT_MAX  = 25;
		public const float CHOP_TIME     = 0.03f;

		public const long LONG_MULTIPLIER = 2000000000;

		/// <summary>
		/// Runtime hue values. The C_*base colors below are built from CH1..CH3 when an instance is
		/// created.
		/// </summary>
		public static float[] CH = { CH1_D,CH2_D,CH3_D };
		public static float CH1 = CH1_D;
		public static float CH2 = CH2_D;
		public static float CH3 = CH3_D;

		/// <summary>
		/// Both are set each frame by Update. FRAMETIME_ACTUAL is the clamped delta, and
		/// FRAMETIME_RATIO compares it with a 60 fps frame, so 30 fps gives 2.
		/// </summary>
		public static float FRAMETIME_RATIO  = 0f;
		public static float FRAMETIME_ACTUAL = 0f;

		/// <summary>
		/// Origin that ray hits are added to in order to get play coordinates. Menus and debug text
		/// are also placed around it.
		/// </summary>
		public static Vector2 SCREEN_CENTER = Vector2.zero;

		//***************************************************************
		//*** ATLAS MODIFIERS ***********************************************
		//***************************************************************
		public int atlas_width = 2048;
		/// <summary>
		/// Atlas texture size in pixels. InitAtlasUVs divides the pixel rectangles by these to get
		/// UVs.
		/// </summary>
		public int atlas_height = 1024;
		/// <summary>
		/// One pixel rectangle per sprite, filled by InitAtlas. Draw calls pass tex_index values
		/// cast from AtlasIndex, so slot order must match that enumeration.
		/// </summary>
		public RGame.AtlasCoord[] atlas_coordinates = new RGame.AtlasCoord[82];

		/// <summary>
		/// One render layer per RenderLayers entry, bound from the manager's scripts in
		/// InitDrawing.
		/// </summary>
		public UnityRenderLayer[] url;

		/// <summary>
		/// 1 when not paused, eased toward 0.15 while paused. PauseFade blends earlier quads toward
		/// the background by this amount, and BackgroundUpdate ducks the music with it.
		/// </summary>
		public float pause_fade = 1f;

		public bool debug_draw = false;
		/// <summary>
		/// Screen rotation flags set by UpdateSpin from option_spin: 0 sets neither, 1 sets rot_90,
		/// 2 sets rot_180 and 3 sets both.
		/// </summary>
		public bool rot_90  = false;
		public bool rot_180 = false;

		/// <summary>
		/// Slide-in amount: 1 when gameplay starts, falling to 0 over the READY second. Draw shifts
		/// the grid quads by 400 × this value.
		/// </summary>
		public float intro_slide =  0f;

		/// <summary>
		/// First quad index of the block that Rot180 turns, recorded by RotStart.
		/// </summary>
		public int start_idx = 0;

		/// <summary>
		/// Opacity of the XP readout, eased by DrawXP.
		/// </summary>
		public float xp_fade = 0f;
		/// <summary>
		/// Selected cell from the previous Draw. DrawGrid compares it with the new selection to
		/// detect a change.
		/// </summary>
		public int old_col;
		public int old_row;
		public bool overlay_rainbow = false;
		/// <summary>
		/// Color index of the selected cell: 0–2 for normal blocks and 3 for a rainbow.
		/// old_select_c_idx holds the index that last played a cue and becomes -1 while nothing is
		/// selected.
		/// </summary>
		public int select_c_idx = 0;
		public int old_select_c_idx = 0;

		/// <summary>
		/// Offsets of the four mini squares inside a rainbow cell, one per corner. DrawCellLarge
		/// multiplies them by O_ZOOM.
		/// </summary>
		public Vector2[] box_pos = { new Vector2(9f,9f),new Vector2(9f,-9f),
									 new Vector2(-9f,-9f),new Vector2(-9f,9f) };

		/// <summary>
		/// Unit offset of block shadows, chosen by UpdateSpin to match option_spin.
		/// </summary>
		public Vector2 shdw_pos = Vector2.up;

		/// <summary>
		/// Grid cell under the finger, or -1 when there is none. DrawGridColumn rebuilds it on
		/// every Draw.
		/// </summary>
		public int overlay_row = -1;
		public int overlay_col = -1;
		/// <summary>
		/// Where the combo counter was last drawn, kept so the counter can fade out in place after
		/// the selection ends.
		/// </summary>
		public Vector2 overlay_pos;
		public float overlay_fade  = 0f;
		public Color overlay_clr = Color.white;
		/// <summary>
		/// Magnifier scale set by UpdateOverlay. It is 0 for the combo-only setting, which
		/// collapses the magnifier quads to zero size.
		/// </summary>
		public float O_ZOOM      = 1.1f;

		public string debug_text1 = string.Empty;
		public string debug_text2 = string.Empty;
		public string debug_text3 = string.Empty;

		//*** ATLAS *****************************************************
		public Vector2[] atlas_left_top;
		/// <summary>
		/// Per-sprite UV corners and pixel size, built by InitAtlasUVs from atlas_coordinates.
		/// Every quad writer indexes these by tex_index.
		/// </summary>
		public Vector2[] atlas_right_bottom;
		public Vector2[] atlas_sprite_size;

		/// <summary>
		/// The bound layer's mesh arrays. Each quad owns four consecutive entries starting at
		/// quadIndex × 4, ordered bottom-left, top-left, top-right, bottom-right in mesh space.
		/// </summary>
		public Vector3[] vertices;
		public Vector2[] UVs;
		public Color[] colors;

		/// <summary>
		/// Capacity of the bound layer and index of the next free quad. Every writer checks for
		/// room before writing and increments quadIndex once per quad.
		/// </summary>
		public int numTotalQuads = 0;
		public int quadIndex = 0;
		/// <summary>
		/// Depth given to every vertex written. FadeQuads adds to it for faded quads.
		/// </summary>
		public float z_offset = 0f;
		private UnityRenderLayer url_drawing;

		/// <summary>
		/// Vertex count, not quad count, that FadeQuads blends over.
		/// </summary>
		private int start_index = 0;

		//***************************************************************
		//*** COLORS ********************************************************
		//***************************************************************
		public Color C_1base = HSBColor.ConvertToColor(CH1,CS,1f);
		/// <summary>
		/// Built once from the startup hues. SetColor does not touch these.
		/// </summary>
		public Color C_2base = HSBColor.ConvertToColor(CH2,CS,1f);
		public Color C_3base = HSBColor.ConvertToColor(CH3,CS,1f);
		public Color C_white = HSBColor.ConvertToColor(0.7f,0f,1f);
		public Color C_black = HSBColor.ConvertToColor(0.7f,0f,0f);

		/// <summary>
		/// Block colors per shade level, indexed by a cell's c_idx (0–2). SetColor overwrites these
		/// array elements in place for the chosen scheme.
		/// </summary>
		public Color[] C_b0 = { new Color(205/255f,61/255f,17/255f),new Color(80/255f,75/255f,65/255f),new Color(157/255f,185/255f,210/255f) };
		public Color[] C_b1 = { new Color(166/255f,45/255f,12/255f),new Color(60/255f,56/255f,47/255f),new Color(138/255f,166/255f,190/255f) };
		public Color[] C_b2 = { new Color(128/255f,29/255f,7/255f),new Color(40/255f,37/255f,30/255f),new Color(109/255f,138/255f,160/255f) };
		public Color[] C_b3 = { new Color(99/255f,17/255f,3/255f),new Color(20/255f,18/255f,12/255f),new Color(80/255f,110/255f,130/255f) };

		/// <summary>
		/// UI palette read by drawing and UI code. SetColor replaces these for schemes 0–2; the
		/// values here only hold until the first SetColor.
		/// </summary>
		public Color C_ui_hi0 = new Color(205/255f,61/255f,17/255f);
		public Color C_ui_hi1 = new Color(166/255f,45/255f,12/255f);
		public Color C_ui_hi2 = new Color(128/255f,29/255f,7/255f);
		public Color C_ui_hi3 = new Color(88/255f,27/255f,5/255f);
		public Color C_ui_hi4 = new Color(18/255f,17/255f,13/255f);
		public Color C_ui_bg3 = new Color(205/255f,195/255f,153/255f);
		public Color C_ui_bg2 = new Color(185/255f,176/255f,140/255f);
		public Color C_ui_bg1 = new Color(160/255f,152/255f,120/255f);
		public Color C_ui_bg0 = new Color(135/255f,128/255f,100/255f);
		public Color C_ui_fg3 = new Color(1f,1.012f,1f);
		public Color C_ui_fg2 = new Color(231/255f,223/255f,201/255f);
		public Color C_ui_fg1 = new Color(218/255f,208/255f,179/255f);
		public Color C_ui_fg0 = new Color(205/255f,195/255f,168/255f);
		public Color C_bg_grad = new Color(85/255f,84/255f,68/255f);
		public Color C_shadow = new Color(18/255f,17/255f,13/255f,0.3f);
		public Color[] C_scheme_bg = { new Color(130/255f,128/255f,100/255f),new Color(1f,1.012f,1f),new Color(18/255f,17/255f,13/255f) };

		/// <summary>
		/// Four colors cycled around a rainbow cell. Indices into this array wrap with % 4.
		/// </summary>
		public Color[] C_rainbow = { new Color(160/255f,152/255f,120/255f),new Color(1f,253/255f,250/255f),new Color(166/255f,45/255f,12/255f),new Color(18/255f,17/255f,13/255f) };

		/// <summary>
		/// pulse is a phase in radians that BackgroundUpdate advances at a rate set by
		/// danger_level. pulse_out maps it into 0–1 and scales the block wobble in DrawGridColumn.
		/// </summary>
		public float pulse = 0f;
		public float pulse_out = 0f;

		//***************************************************************
		//*** PREFS *********************************************************
		//***************************************************************
		public Achievements achievements;

		/// <summary>
		/// Set while the pause menu, or an options screen opened from it, is up. GameplayUpdate
		/// then runs PauseMenu instead of play, and PauseFade dims the frame.
		/// </summary>
		public bool paused = false;

		/// <summary>
		/// Options persisted by SaveToDevice. The volumes (0–4) index the five-entry volume tables,
		/// option_angle 0–2 maps to camera angles 1–3, option_spin 0–3 is an orientation,
		/// option_overlay 0–2 is a magnifier size, and option_2touch is 0 or 1. InitializeGlobals
		/// sets the startup values.
		/// </summary>
		public int option_volume_music = 3;
		public int option_volume_sfx = 3;
		public int option_angle = 1;
		public bool option_cloud_sync = false;
		/// <summary>
		/// When true, device orientation changes update spin but not option_spin, and UpdateSpin
		/// does nothing unless forced.
		/// </summary>
		public bool option_lock = false;
		public int option_overlay = 1;
		public int option_2touch = 1;
		public int option_spin = 1;

		public bool mouse_controls = true;

		//***************************************************************
		//*** INPUT *********************************************************
		//***************************************************************
		public Vector2 mouse_position;
		public RaycastHit raycast_hit;
		/// <summary>
		/// Menu item under the input, or -1 for none. Escape also writes 9 here in
		/// InputPressComplete. mouse_menu_selection is the candidate that MouseSelectUpdate copies
		/// in.
		/// </summary>
		public int menu_selection = -1;
		public int mouse_menu_selection = -1;

		/// <summary>
		/// True while the saved more-games version differs from MORE_GAMES_VERSION.
		/// </summary>
		public bool more_games_new = false;
		public int more_games_version;
		/// <summary>
		/// Zeroed each frame by BackgroundUpdate through ResetSoundCounts.
		/// </summary>
		public int sound_destroy = 0;
		/// <summary>
		/// music_next_track waits while music_fade_amt falls, and -1 means nothing is queued. See
		/// PlayMusicTrack and MaybePlayNextTrack.
		/// </summary>
		public int music_cur_track  = -1;
		public int music_next_track = -1;
		public float music_fade_amt  = 0f;
		public bool music_fade_out   = false;

		public float[] pitch_offsets  = { 0.000f,0.000f,0.000f,0.000f,0.05945f,0.1224f,0.1892f };
		public float[] pitch_inverts  = { 0.0000f,0.05611998f,0.109099984f,0.1591f };
		/// <summary>
		/// Indexed by option_volume_sfx and option_volume_music, so both options must stay within
		/// 0–4.
		/// </summary>
		public float[] volumes_sfx    = { 0f,0.2f,0.5f,0.8f,1.05f };
		public float[] volumes_music  = { 0f,0.2f,0.45f,0.75f,1f };

		/// <summary>
		/// Seconds until the popup queue is free. Each popup starts after the current value and
		/// adds 5, and Update counts the value down.
		/// </summary>
		public float achieve_timer = 0f;

		/// <summary>
		/// Three display lines per power, one array per line, with six entries each.
		/// </summary>
		public string[] power_desc1 = { "EVERY ROW","BRIEFLY","CLOSEST","SOLOS - 3 TURN","1 RANDOM","MOST COMMON" };
		public string[] power_desc2 = { "MIXED UP","SLOW DOWN","25 BLOCKS","TO RAINBOWS -","COLOR IS","COLOR CHANGES" };
		public string[] power_desc3 = { "AND DROPPED","THE STACK","REMOVED","REST REMOVED","REMOVED","TO OTHER 2" };

		public Vector2 mouse_pos;
		public int mouse_frames;
		public bool mouse_up;
		public bool mouse_pressed;

		/// <summary>
		/// Screen-space position of the first touch. Its y is set to -1000 when there is no touch.
		/// </summary>
		public Vector2 raw_touch_pos;
		/// <summary>
		/// Frames the first touch has been held: 1 on the press frame and 0 when up. touch_up is
		/// true only on the frame right after release.
		/// </summary>
		public int touch_frames;
		public bool touch_up;

		//*** SELECTION BUFFERS ********************************************
		public int count_select;
		public bool select_up;

		//*** CAMERA & UI **************************************************
		public Vector2 screen_size;

		public GameCamera camera;
		public UIManager[] ui_manager;
		public ParticleManager particle_bg;
		public ParticleManager particle_fg;

		//*** GRID & GAMEPLAY VARS *****************************************
		public Grid grid;
		public bool alternate_frame = true;

		/// <summary>
		/// Screen requested for the next frame. Update copies it into game_state first thing, so a
		/// handler that changes it still finishes the current frame on the old screen.
		/// </summary>
		public GameState next_game_state;
		public GameState game_state;
		/// <summary>
		/// Step within the current screen. It is a single integer read through MenuState,
		/// OptionState, LevelsState, PowerState, MoreGamesState, StatsState or GameplayState,
		/// depending on game_state. old_sub_state and old_state_timer keep gameplay's step while
		/// options are open from pause.
		/// </summary>
		public int sub_state = 0;
		public int old_sub_state = 0;
		/// <summary>
		/// Seconds spent in the current step, advanced by each screen handler.
		/// </summary>
		public float state_timer = 0f;
		public float old_state_timer = 0f;

		//*** AUDIO *****************************************************
		public UnityAudioLayer audio;

		//*** TRANSLATION INTERFACE ************************************
		public UnityManager game_manager;

		//**** GAME CENTER ***********************************************
		public bool game_center = false;

		//*** GAME OVER FILTER **********************************************
		public float game_over_filter = 0f;

		//*** COLOR SCHEMES ************************************************
		public int scheme_color = 0;
		/// <summary>
		/// Neighbors of scheme_color in the three-scheme cycle, kept in step by NextColor and
		/// PreviousColor.
		/// </summary>
		public int scheme_prev = 2;
		public int scheme_next = 1;

		//*** GRAVITY & SPIN ***********************************************
		public int spin = 3;

		//***************************************************************
		//*** GAME MECHANICS ************************************************
		//***************************************************************
		public int game_xp = 0;
		public int react_xp = 0;
		/// <summary>
		/// XP above which the CRUSH mode is announced as unlocked.
		/// </summary>
		public int crush_xp = 5000;
		/// <summary>
		/// XP thresholds per power. Entry 0 is 0 and UnlockMessage has no check for it, so power 0
		/// is never announced.
		/// </summary>
		public int[] power_xp      = { 0,1000,2500,7500,10000,15000 };
		/// <summary>
		/// Times each power has been used. UsePower counts them and SaveToDevice stores them.
		/// </summary>
		public int[] power_used    = new int[6];
		/// <summary>
		/// Charge needed for the first use of each power. There is one table per mode, and
		/// SetPowerRequired picks between them; each later use raises the requirement by 250.
		/// </summary>
		public int[] power_require0 = { 1250,1500,1750, 2000,2250,2500 };
		public int[] power_require1 = { 1250,1500,1750, 2000,1750,2500 };
		public int[] power_require2 = { 1250,1500,1750, 2000,1750,2500 };

		/// <summary>
		/// Index 0–5 of the chosen power, set on the power pick screen.
		/// </summary>
		public int power_selected = 0;
		/// <summary>
		/// power_acquired counts toward power_required. UsePower refuses to fire until the
		/// requirement is met, then resets the count.
		/// </summary>
		public int power_required  = 0;
		public int power_acquired  = 0;
		/// <summary>
		/// When true, power readiness is not announced and COLOR_CHOP ends by going through GROW.
		/// </summary>
		public bool power_destroyed = false;

		public int pick_col;
		public int pick_row;

		public bool game_lost = false;
		/// <summary>
		/// Mode 0–2. It indexes every per-mode table below.
		/// </summary>
		public int game_mode = 0;
		public float game_time = 0f;
		public float game_accel = 0f;
		public int game_destroyed = 0;
		public int game_actions = 0;
		public int game_score = 0;
		public int best_score = 0;
		/// <summary>
		/// Three largest combo sizes of this game, largest first, kept by AddBig.
		/// </summary>
		public int[] game_big = new int[3];

		/// <summary>
		/// Lifetime totals per mode, updated at game over.
		/// </summary>
		public float[] mode_time      = new float[3];
		public long[] mode_blocks     = new long[3];
		public int[] mode_played      = new int[3];
		public string[] mode_line1    = { "SLOW","FAST","AVERAGE" };
		public string[] mode_line2    = { "LARGE","SMALL","MEDIUM" };
		public int[] best_blocks      = new int[3];
		public float[] best_time      = new float[3];

		/// <summary>
		/// Top-ten block counts and times per mode, each row sorted from highest down.
		/// AddTimeAndBlocks inserts into them.
		/// </summary>
		public int[,] blocks10       = new int[3,10];
		public float[,] time10       = new float[3,10];
		public bool show_top10 = false;

		/// <summary>
		/// Copied from the finished game at GAMEOVER for the results screen. The bonus_xp_* fields
		/// hold the XP actually granted.
		/// </summary>
		public int bonus_base   = 0;
		public int bonus_big    = 0;
		public int bonus_destroyed = 0;
		public float bonus_time    = 0f;
		public int bonus_accel = 0;
		public int bonus_xp_time = 0;
		public int bonus_xp_blocks = 0;

		/// <summary>
		/// Current wait between FallBack steps in GROW.
		/// </summary>
		public float fall_timer = FT_DEFAULT;
		public bool mode_think = false;
		/// <summary>
		/// Set to NEXT_GROWTH × slow_down_factor after each clear.
		/// </summary>
		public float growth_remaining = 0f;
		/// <summary>
		/// Growth applied after the next clear. It starts at the mode's minimum and rises by the
		/// mode's increment after each clear until it reaches the mode's maximum.
		/// </summary>
		public float NEXT_GROWTH;
		public bool power_ready = false;

		/// <summary>
		/// Per-mode growth and acceleration tables indexed by game_mode. Gameplay INIT copies the
		/// acceleration values into the grid.
		/// </summary>
		public float[] mode_growth_min = { 1.2f,0.25f,0.6f };
		public float[] mode_growth_max = { 2.1f,0.8f,1.6f };
		public float[] mode_growth_inc = { 0.005f,0.002f,0.003334f };

		public float[] mode_accel_min  = { 0.05f,1.1f,0.5f };
		public float[] mode_accel_max  = { 0.2f,2.4f,1.6f };
		public float[] mode_accel_inc  = { 0.0004f,0.00525f,0.003f };

		/// <summary>
		/// Cleared each picking frame and set while a press rests on menu item 8.
		/// </summary>
		public bool think_advance = false;

		/// <summary>
		/// Zeroed at the start of GameplayUpdate. ParticlesUpdate multiplies it by GRID_SZ.
		/// </summary>
		public float grid_scroll = 0f;

		/// <summary>
		/// danger_level sets the pulse speed and ducks the music by up to 12.5%, and it eases to 0
		/// during game over. row_danger holds one wobble amount per column.
		/// </summary>
		public float danger_level  = 0f;
		public float[] row_danger  = new float[Grid.COLS];

		/// <summary>
		/// Size and score of the current selection, copied from the grid on each READY_2 frame for
		/// the combo counter.
		/// </summary>
		public int grid_connect = 0;
		public int grid_score   = 0;

		public bool destroy_rainbow   = false;
		/// <summary>
		/// 1 means normal speed, and PowerSlowDown drops it to 0. It scales the growth after each
		/// clear and drives the music filter. Update raises it back toward 1 only outside active
		/// play.
		/// </summary>
		public float slow_down_factor = 1f;

		/// <summary>
		/// Progress counters for the SCRAMBLE and COLOR_CHOP steps.
		/// </summary>
		public int scramble_row = 0;
		public int chop_count   = 0;

		/// <summary>
		/// Step and timer of the pause overlay, separate from sub_state so that gameplay's step
		/// survives the pause.
		/// </summary>
		public int pause_state = 0;
		public float pause_timer = 0f;

		//**************************************************************
		//*** INITIALIZE ******************************************************
		//**************************************************************
		public RGame(UnityManager gm)
		{
			// audio is taken from the manager before InitializeGlobals runs, because its
			// ResetSound call writes to audio.
			game_manager = gm;
			audio = game_manager.audio_layer_script;

			if(Debug.isDebugBuild==true)
				Debug.Log("Starting Game");

			// Screen size is captured once, here.
			InitInput();

			//*** MODIFY GLOBALS ***********************************************
			InitializeGlobals ();

			//*** TOOLS & VARIABLES ********************************************
			particle_bg = new ParticleManager(this);
			// The particle managers, camera, grid and UI managers are created after
			// InitializeGlobals. That call, as shown, reaches only the game manager, audio and
			// achievements.
			particle_fg = new ParticleManager(this);
			camera = new GameCamera(this);
			grid = new Grid(this);
			// One UIManager per UILayer. All are constructed in the first loop before any is
			// initialized in the second, so every layer slot is filled by the time any Initialize
			// runs.
			ui_manager = new UIManager[(int)UILayer.NUM_UILAYERS];

			for(int i=0;i<(int)UILayer.NUM_UILAYERS;i++)
			{
				ui_manager[i] = new UIManager(this);
			}

			for(int i=0;i<(int)UILayer.NUM_UILAYERS;i++)
			{
				ui_manager[i].Initialize(i);
			}
		}
		/// <summary>
		/// Fills the 82 sprite rectangles in pixels, with top counted from the atlas's upper edge.
		/// AtlasCoord is a struct stored in the array, so these field assignments write into the
		/// array slots in place. Index order must match AtlasIndex, because draw calls index the
		/// derived UV tables with those casts. InitAtlasUVs calls this before converting the
		/// rectangles.
		/// </summary>
		public void InitAtlas()
		{
			atlas_coordinates[0].left = 829;
			atlas_coordinates[0].top = 510;
			atlas_coordinates[0].width = 136;
			atlas_coordinates[0].height = 115;
			atlas_coordinates[1].left = 1789;
			atlas_coordinates[1].top = 553;
			atlas_coordinates[1].width = 135;
			atlas_coordinates[1].height = 115;
			atlas_coordinates[2].left = 553;
			atlas_coordinates[2].top = 419;
			atlas_coordinates[2].width = 136;
			atlas_coordinates[2].height = 115;
			atlas_coordinates[3].left = 1652;
			atlas_coordinates[3].top = 553;
			atlas_coordinates[3].width = 135;
			atlas_coordinates[3].height = 115;
			atlas_coordinates[4].left = 277;
			atlas_coordinates[4].top = 419;
			atlas_coordinates[4].width = 136;
			atlas_coordinates[4].height = 115;
			atlas_coordinates[5].left = 691;
			atlas_coordinates[5].top = 419;
			atlas_coordinates[5].width = 136;
			atlas_coordinates[5].height = 115;
			atlas_coordinates[6].left = 1514;
			atlas_coordinates[6].top = 444;
			atlas_coordinates[6].width = 136;
			atlas_coordinates[6].height = 115;
			atlas_coordinates[7].left = 1381;
			atlas_coordinates[7].top = 561;
			atlas_coordinates[7].width = 135;
			atlas_coordinates[7].height = 115;
			atlas_coordinates[8].left = 967;
			atlas_coordinates[8].top = 452;
			atlas_coordinates[8].width = 136;
			atlas_coordinates[8].height = 115;
			atlas_coordinates[9].left = 1790;
			atlas_coordinates[9].top = 436;
			atlas_coordinates[9].width = 136;
			atlas_coordinates[9].height = 115;
			atlas_coordinates[10].left = 553;
			atlas_coordinates[10].top = 536;
			atlas_coordinates[10].width = 135;
			atlas_coordinates[10].height = 115;
			atlas_coordinates[11].left = 1912;
			atlas_coordinates[11].top = 319;
			atlas_coordinates[11].width = 135;
			atlas_coordinates[11].height = 115;
			atlas_coordinates[12].left = 967;
			atlas_coordinates[12].top = 569;
			atlas_coordinates[12].width = 135;
			atlas_coordinates[12].height = 115;
			atlas_coordinates[13].left = 1518;
			atlas_coordinates[13].top = 670;
			atlas_coordinates[13].width = 135;
			atlas_coordinates[13].height = 115;
			atlas_coordinates[14].left = 1652;
			atlas_coordinates[14].top = 436;
			atlas_coordinates[14].width = 136;
			atlas_coordinates[14].height = 115;
			atlas_coordinates[15].left = 827;
			atlas_coordinates[15].top = 627;
			atlas_coordinates[15].width = 135;
			atlas_coordinates[15].height = 115;
			atlas_coordinates[16].left = 1241;
			atlas_coordinates[16].top = 569;
			atlas_coordinates[16].width = 135;
			atlas_coordinates[16].height = 115;
			atlas_coordinates[17].left = 686;
			atlas_coordinates[17].top = 653;
			atlas_coordinates[17].width = 135;
			atlas_coordinates[17].height = 115;
			atlas_coordinates[18].left = 139;
			atlas_coordinates[18].top = 419;
			atlas_coordinates[18].width = 136;
			atlas_coordinates[18].height = 115;
			atlas_coordinates[19].left = 415;
			atlas_coordinates[19].top = 419;
			atlas_coordinates[19].width = 136;
			atlas_coordinates[19].height = 115;
			atlas_coordinates[20].left = 139;
			atlas_coordinates[20].top = 536;
			atlas_coordinates[20].width = 136;
			atlas_coordinates[20].height = 115;
			atlas_coordinates[21].left = 277;
			atlas_coordinates[21].top = 536;
			atlas_coordinates[21].width = 136;
			atlas_coordinates[21].height = 115;
			atlas_coordinates[22].left = 1243;
			atlas_coordinates[22].top = 452;
			atlas_coordinates[22].width = 136;
			atlas_coordinates[22].height = 115;
			atlas_coordinates[23].left = 1105;
			atlas_coordinates[23].top = 452;
			atlas_coordinates[23].width = 136;
			atlas_coordinates[23].height = 115;
			atlas_coordinates[24].left = 415;
			atlas_coordinates[24].top = 536;
			atlas_coordinates[24].width = 136;
			atlas_coordinates[24].height = 115;
			atlas_coordinates[25].left = 275;
			atlas_coordinates[25].top = 653;
			atlas_coordinates[25].width = 135;
			atlas_coordinates[25].height = 115;
			atlas_coordinates[26].left = 412;
			atlas_coordinates[26].top = 653;
			atlas_coordinates[26].width = 135;
			atlas_coordinates[26].height = 115;
			atlas_coordinates[27].left = 1;
			atlas_coordinates[27].top = 536;
			atlas_coordinates[27].width = 136;
			atlas_coordinates[27].height = 115;
			atlas_coordinates[28].left = 1;
			atlas_coordinates[28].top = 419;
			atlas_coordinates[28].width = 136;
			atlas_coordinates[28].height = 115;
			atlas_coordinates[29].left = 415;
			atlas_coordinates[29].top = 302;
			atlas_coordinates[29].width = 136;
			atlas_coordinates[29].height = 115;
			atlas_coordinates[30].left = 553;
			atlas_coordinates[30].top = 302;
			atlas_coordinates[30].width = 136;
			atlas_coordinates[30].height = 115;
			atlas_coordinates[31].left = 691;
			atlas_coordinates[31].top = 302;
			atlas_coordinates[31].width = 136;
			atlas_coordinates[31].height = 115;
			atlas_coordinates[32].left = 1;
			atlas_coordinates[32].top = 302;
			atlas_coordinates[32].width = 136;
			atlas_coordinates[32].height = 115;
			atlas_coordinates[33].left = 139;
			atlas_coordinates[33].top = 302;
			atlas_coordinates[33].width = 136;
			atlas_coordinates[33].height = 115;
			atlas_coordinates[34].left = 277;
			atlas_coordinates[34].top = 302;
			atlas_coordinates[34].width = 136;
			atlas_coordinates[34].height = 115;
			atlas_coordinates[35].left = 1238;
			atlas_coordinates[35].top = 335;
			atlas_coordinates[35].width = 136;
			atlas_coordinates[35].height = 115;
			atlas_coordinates[36].left = 1376;
			atlas_coordinates[36].top = 335;
			atlas_coordinates[36].width = 136;
			atlas_coordinates[36].height = 115;
			atlas_coordinates[37].left = 138;
			atlas_coordinates[37].top = 653;
			atlas_coordinates[37].width = 135;
			atlas_coordinates[37].height = 115;
			atlas_coordinates[38].left = 829;
			atlas_coordinates[38].top = 393;
			atlas_coordinates[38].width = 136;
			atlas_coordinates[38].height = 115;
			atlas_coordinates[39].left = 549;
			atlas_coordinates[39].top = 653;
			atlas_coordinates[39].width = 135;
			atlas_coordinates[39].height = 115;
			atlas_coordinates[40].left = 1774;
			atlas_coordinates[40].top = 319;
			atlas_coordinates[40].width = 136;
			atlas_coordinates[40].height = 115;
			atlas_coordinates[41].left = 1514;
			atlas_coordinates[41].top = 327;
			atlas_coordinates[41].width = 136;
			atlas_coordinates[41].height = 115;
			atlas_coordinates[42].left = 1100;
			atlas_coordinates[42].top = 335;
			atlas_coordinates[42].width = 136;
			atlas_coordinates[42].height = 115;
			atlas_coordinates[43].left = 1104;
			atlas_coordinates[43].top = 569;
			atlas_coordinates[43].width = 135;
			atlas_coordinates[43].height = 115;
			atlas_coordinates[44].left = 1;
			atlas_coordinates[44].top = 653;
			atlas_coordinates[44].width = 135;
			atlas_coordinates[44].height = 115;
			atlas_coordinates[45].left = 1926;
			atlas_coordinates[45].top = 662;
			atlas_coordinates[45].width = 95;
			atlas_coordinates[45].height = 94;
			atlas_coordinates[46].left = 1100;
			atlas_coordinates[46].top = 197;
			atlas_coordinates[46].width = 136;
			atlas_coordinates[46].height = 136;
			atlas_coordinates[47].left = 1884;
			atlas_coordinates[47].top = 1;
			atlas_coordinates[47].width = 157;
			atlas_coordinates[47].height = 157;
			atlas_coordinates[48].left = 1652;
			atlas_coordinates[48].top = 327;
			atlas_coordinates[48].width = 48;
			atlas_coordinates[48].height = 97;
			atlas_coordinates[49].left = 1655;
			atlas_coordinates[49].top = 670;
			atlas_coordinates[49].width = 95;
			atlas_coordinates[49].height = 94;
			atlas_coordinates[50].left = 1238;
			atlas_coordinates[50].top = 197;
			atlas_coordinates[50].width = 136;
			atlas_coordinates[50].height = 136;
			atlas_coordinates[51].left = 1884;
			atlas_coordinates[51].top = 160;
			atlas_coordinates[51].width = 157;
			atlas_coordinates[51].height = 157;
			atlas_coordinates[52].left = 1141;
			atlas_coordinates[52].top = 686;
			atlas_coordinates[52].width = 97;
			atlas_coordinates[52].height = 48;
			atlas_coordinates[53].left = 1702;
			atlas_coordinates[53].top = 327;
			atlas_coordinates[53].width = 69;
			atlas_coordinates[53].height = 69;
			atlas_coordinates[54].left = 1928;
			atlas_coordinates[54].top = 436;
			atlas_coordinates[54].width = 111;
			atlas_coordinates[54].height = 111;
			atlas_coordinates[55].left = 1514;
			atlas_coordinates[55].top = 197;
			atlas_coordinates[55].width = 128;
			atlas_coordinates[55].height = 128;
			atlas_coordinates[56].left = 1644;
			atlas_coordinates[56].top = 197;
			atlas_coordinates[56].width = 128;
			atlas_coordinates[56].height = 128;
			atlas_coordinates[57].left = 1774;
			atlas_coordinates[57].top = 299;
			atlas_coordinates[57].width = 17;
			atlas_coordinates[57].height = 17;
			atlas_coordinates[58].left = 1061;
			atlas_coordinates[58].top = 393;
			atlas_coordinates[58].width = 28;
			atlas_coordinates[58].height = 28;
			atlas_coordinates[59].left = 1021;
			atlas_coordinates[59].top = 393;
			atlas_coordinates[59].width = 38;
			atlas_coordinates[59].height = 38;
			atlas_coordinates[60].left = 603;
			atlas_coordinates[60].top = 1;
			atlas_coordinates[60].width = 299;
			atlas_coordinates[60].height = 299;
			atlas_coordinates[61].left = 1;
			atlas_coordinates[61].top = 1;
			atlas_coordinates[61].width = 299;
			atlas_coordinates[61].height = 299;
			atlas_coordinates[62].left = 302;
			atlas_coordinates[62].top = 1;
			atlas_coordinates[62].width = 299;
			atlas_coordinates[62].height = 299;
			atlas_coordinates[63].left = 1100;
			atlas_coordinates[63].top = 1;
			atlas_coordinates[63].width = 194;
			atlas_coordinates[63].height = 194;
			atlas_coordinates[64].left = 904;
			atlas_coordinates[64].top = 1;
			atlas_coordinates[64].width = 194;
			atlas_coordinates[64].height = 194;
			atlas_coordinates[65].left = 904;
			atlas_coordinates[65].top = 197;
			atlas_coordinates[65].width = 194;
			atlas_coordinates[65].height = 194;
			atlas_coordinates[66].left = 1688;
			atlas_coordinates[66].top = 1;
			atlas_coordinates[66].width = 194;
			atlas_coordinates[66].height = 194;
			atlas_coordinates[67].left = 1296;
			atlas_coordinates[67].top = 1;
			atlas_coordinates[67].width = 194;
			atlas_coordinates[67].height = 194;
			atlas_coordinates[68].left = 1492;
			atlas_coordinates[68].top = 1;
			atlas_coordinates[68].width = 194;
			atlas_coordinates[68].height = 194;
			atlas_coordinates[69].left = 1518;
			atlas_coordinates[69].top = 561;
			atlas_coordinates[69].width = 106;
			atlas_coordinates[69].height = 94;
			atlas_coordinates[70].left = 1774;
			atlas_coordinates[70].top = 197;
			atlas_coordinates[70].width = 100;
			atlas_coordinates[70].height = 100;
			atlas_coordinates[71].left = 967;
			atlas_coordinates[71].top = 393;
			atlas_coordinates[71].width = 52;
			atlas_coordinates[71].height = 52;
			atlas_coordinates[72].left = 829;
			atlas_coordinates[72].top = 302;
			atlas_coordinates[72].width = 73;
			atlas_coordinates[72].height = 73;
			atlas_coordinates[73].left = 1378;
			atlas_coordinates[73].top = 678;
			atlas_coordinates[73].width = 94;
			atlas_coordinates[73].height = 94;
			atlas_coordinates[74].left = 1054;
			atlas_coordinates[74].top = 686;
			atlas_coordinates[74].width = 85;
			atlas_coordinates[74].height = 90;
			atlas_coordinates[75].left = 964;
			atlas_coordinates[75].top = 686;
			atlas_coordinates[75].width = 88;
			atlas_coordinates[75].height = 93;
			atlas_coordinates[76].left = 1849;
			atlas_coordinates[76].top = 670;
			atlas_coordinates[76].width = 69;
			atlas_coordinates[76].height = 69;
			atlas_coordinates[77].left = 1928;
			atlas_coordinates[77].top = 549;
			atlas_coordinates[77].width = 111;
			atlas_coordinates[77].height = 111;
			atlas_coordinates[78].left = 1376;
			atlas_coordinates[78].top = 197;
			atlas_coordinates[78].width = 136;
			atlas_coordinates[78].height = 136;
			atlas_coordinates[79].left = 1752;
			atlas_coordinates[79].top = 670;
			atlas_coordinates[79].width = 95;
			atlas_coordinates[79].height = 94;
			atlas_coordinates[80].left = 1381;
			atlas_coordinates[80].top = 452;
			atlas_coordinates[80].width = 92;
			atlas_coordinates[80].height = 96;
			atlas_coordinates[81].left = 690;
			atlas_coordinates[81].top = 536;
			atlas_coordinates[81].width = 135;
			atlas_coordinates[81].height = 115;
		}
		/// <summary>
		/// Binds each render layer script from the manager, gives it the shared base material and
		/// the quad-growth settings, and initializes it. The GAMEPLAY_BASE layer, which Draw writes
		/// into, gets 20 steps instead of 8. This must run before Draw, which indexes url.
		/// </summary>
		public void InitDrawing()
		{
			url = new UnityRenderLayer[(int)RenderLayers.NUM_RENDER_LAYERS];
			for (int layer = 0; layer < (int)RenderLayers.NUM_RENDER_LAYERS; layer++) 
			{
				url[layer] = game_manager.render_layer_script[layer];
				url[layer].material = game_manager.base_material;
				url[layer].X_QUADS_MIN  = 128;
				url[layer].X_QUADS_STEP = 128;
				url[layer].X_STEPS      = 8;
				switch(layer)
				{
				case (int)RenderLayers.GAMEPLAY_BASE:
					url[layer].X_STEPS = 20;
					break;
				}

				// Called after the settings above are assigned, so initialization sees the
				// per-layer values.
				url[layer].InitRenderLayer(layer);
			}
		}
		/// <summary>
		/// Builds the whole frame into the GAMEPLAY_BASE layer in a fixed order. Steps that
		/// transform or fade previous quads act on index ranges of what was already written, so
		/// moving a call changes which quads they touch. PauseFade dims everything drawn before it,
		/// and Rot180 turns only what follows RotStart.
		/// </summary>
		public void Draw()
		{
			StartDrawing(url[(int)RenderLayers.GAMEPLAY_BASE]);

			// Two side strips of the GRAD2 sprite, rotated 90° and 270°. At 90° a quad's w runs
			// along mesh y and h along x, so w = 880 is each strip's half-length and h its
			// half-thickness. Each device flag chooses its own offset and thickness: 242 and 88,
			// 286 and 132, or 264 and 110 by default.
			if(game_manager.iphone5==true)
			{
				DrawQuadUIRotated(Vector2.right*242,GRID_SZ*20f,GRID_SZ*2f,DEGREES_90,C_bg_grad,1f,(int)AtlasIndex.GRAD2);
				DrawQuadUIRotated(Vector2.right*-242,GRID_SZ*20f,GRID_SZ*2f,DEGREES_270,C_bg_grad,1f,(int)AtlasIndex.GRAD2);
			}
			else if(game_manager.ipad==true)
			{
				DrawQuadUIRotated(Vector2.right*286,GRID_SZ*20f,GRID_SZ*3f,DEGREES_90,C_bg_grad,1f,(int)AtlasIndex.GRAD2);
				DrawQuadUIRotated(Vector2.right*-286,GRID_SZ*20f,GRID_SZ*3f,DEGREES_270,C_bg_grad,1f,(int)AtlasIndex.GRAD2);
			}
			else
			{
				DrawQuadUIRotated(Vector2.right*264,GRID_SZ*20f,GRID_SZ*2.5f,DEGREES_90,C_bg_grad,1f,(int)AtlasIndex.GRAD2);
				DrawQuadUIRotated(Vector2.right*-264,GRID_SZ*20f,GRID_SZ*2.5f,DEGREES_270,C_bg_grad,1f,(int)AtlasIndex.GRAD2);
			}


			DrawUIBack();
			DrawParticlesBG();

			// Marks where the grid's quads start so that only they slide with intro_slide. An
			// intro_slide of 0.5 moves them 200 units.
			int preidx = quadIndex;
			DrawGrid();
			if(intro_slide>0)
				PreviousQuadsOffset(preidx,Vector2.up*400f*intro_slide);
			// The frame is written after the offset is applied, so it stays put while the grid
			// slides in.
			DrawGridFrame();

			DrawParticlesFG();
			// The overlay and combo counter come before RotStart. DrawComboCounter applies its own
			// rotation, so Rot180 must not turn these quads again.
			DrawOverlay();

			// Every quad from here up to Rot180 is turned 180° about the origin when rot_180 is
			// set.
			RotStart();
			DrawUIFront();
			// PauseFade sits between the front and top UI, so pause dimming covers the board and
			// front UI but not the top layer, the XP readout or debug text.
			PauseFade();
			DrawUITop();
			DrawXP();
			Rot180();

			if (debug_draw) 
				DrawDebug();
			
			// Reports the number of quads written to the layer.
			EndDrawing();

		}
		/// <summary>
		/// Records the current quad index as the start of the block that Rot180 may rotate.
		/// </summary>
		public void RotStart()
		{
			start_idx = quadIndex;
		}
		/// <summary>
		/// Rotates every quad written since RotStart by 180° around the origin when rot_180 is set.
		/// </summary>
		public void Rot180()
		{
			if(rot_180==true)
				PreviousQuadsRotate(start_idx,Vector2.zero,DEGREES_180);
		}
		/// <summary>
		/// Draws lifetime XP in a bar above the grid, followed by the $ glyph, with opacity
		/// xp_fade. With rot_90 set, its own quads are turned 270° around (0, 198) so the text
		/// stays readable; Rot180 later adds the 180° turn when needed.
		/// </summary>
		public void DrawXP()
		{
			int preidx = quadIndex;
			// The XP readout fades in over 0.5 s when paused, off the gameplay screen, or from
			// gameplay BONUS on, and fades out otherwise.
			if(paused==true || game_state!=GameState.GS_GAMEPLAY || sub_state>=(int)GameplayState.BONUS )
			{
				// At 30 fps each step is 0.0333 / 0.5 ≈ 0.067, so a full fade takes 15 frames.
				xp_fade = Mathf.Min(1f,xp_fade + FRAMETIME_ACTUAL/FADE_TIME);
			}
			else
			{
				xp_fade = Mathf.Max(0f,xp_fade  - FRAMETIME_ACTUAL/FADE_TIME);
			}
			if(xp_fade>0f)
			{
				Vector2 pos = Vector2.up*GRID_SZ*8.5f;
				Color c = C_ui_fg2;
				c.a = xp_fade;
				// A bar middle of 264 plus two 13.2 nubs gives a 290.4-wide plate, the same width
				// as the grid frame's inside.
				DrawQuadBarHorizontal(pos,GRID_SZ*0.3f,GRID_SZ*0.3f,6f*GRID_SZ,c,(int)AtlasIndex.BOX_OUTLINE1);

				c = C_ui_hi1;
				c.a = xp_fade;
				// GetTexFromChar maps $ to the F1_CP glyph.
				DrawMonoString(game_xp.ToString()+"$",pos,0.5f,c,StringOffset.CENTER);

				if(rot_90==true)
				{
					// Pivot 4.5 cells along y, which is 198 units.
					Vector2 pos90 = Vector2.up * 4.5f*GRID_SZ;
					PreviousQuadsRotate(preidx,pos90,DEGREES_270);
				}
			}
		}
		/// <summary>
		/// Writes one unrotated quad per live particle in slot order. Dead slots are scanned but
		/// skipped.
		/// </summary>
		public void DrawParticlesBG()
		{
			ParticleManager pm = particle_bg;
			for(int i=0;i<pm.MAX_PARTICLES;i++)
			{
				if(pm.particle[i].alive==true)
				{
					DrawQuad(pm.particle[i].position,pm.particle[i].scale,pm.particle[i].color,pm.particle[i].tex_index);
				}
			}
		}
		/// <summary>
		/// Same as DrawParticlesBG for the foreground manager. Draw calls it after the grid frame,
		/// so these quads follow the board in the buffer.
		/// </summary>
		public void DrawParticlesFG()
		{
			ParticleManager pm = particle_fg;
			for(int i=0;i<pm.MAX_PARTICLES;i++)
			{
				if(pm.particle[i].alive==true)
				{
					DrawQuad(pm.particle[i].position,pm.particle[i].scale,pm.particle[i].color,pm.particle[i].tex_index);
				}
			}
		}
		/// <summary>
		/// Draws a faint outline square of fixed size 18 at every cell position, column by column.
		/// Its origin is −8.5 cells in y, where the block grid in DrawGrid starts at −9.5.
		/// </summary>
		public void DrawGridBG()
		{
			Vector2 pos = Vector2.right*-3f*GRID_SZ + Vector2.up*-8.5f*GRID_SZ;
			float sz = 18f;
			Vector2 posd;

			for(int j=0;j<Grid.COLS;j++)
			{
				for(int i=0;i<Grid.ROWS;i++)
				{
					posd.x = pos.x + GRID_SZ*j;
					posd.y = pos.y + GRID_SZ*i;

					DrawQuadUI(posd,sz,sz,C_ui_fg3,0.2f,(int)AtlasIndex.BOX_OUTLINE2);
				}
			}
		}
		/// <summary>
		/// Draws the shadows, two faded wrap-around columns, the block columns and the floor bar,
		/// then plays the selection cue. DrawGridColumn records the selected cell into overlay_row
		/// and overlay_col as a side effect. That is why they are reset first and compared with the
		/// previous frame's values afterwards.
		/// </summary>
		public void DrawGrid()
		{
			old_col = overlay_col;
			old_row = overlay_row;
			overlay_row = -1;
			overlay_col = -1;
			overlay_rainbow = false;
			Vector2 pos = Vector2.right*-3f*GRID_SZ + Vector2.up*-9.5f*GRID_SZ;
			// Every row shifts by grid.growth cells in y, so a growth of 0.5 moves the blocks 22
			// units.
			pos.y += GRID_SZ*grid.growth;

			// All shadows are written before any block, so the blocks follow them in the buffer.
			for(int i=0;i<Grid.COLS;i++)
			{
				DrawGridColumnShadow(i,pos);
			}
			int preidx = quadIndex;
			// Column 6 is repeated 310 units to the left and column 0 310 units to the right,
			// matching the column wrap in DrawOverlay. The left copy's quads span roughly −198 to
			// −158 in x, so its alpha multiplier runs from 0.1 at the outer edge toward about 0.53
			// at the inner edge.
			DrawGridColumn(6,pos - Vector2.right*310f);
			AlphaFadeXPreviousQuads(preidx,0.1f,0.6f,-4.5f*GRID_SZ,-3.5f*GRID_SZ);
			preidx = quadIndex;
			DrawGridColumn(0,pos + Vector2.right*310f);
			AlphaFadeXPreviousQuads(preidx,0.6f,0.1f,3.5f*GRID_SZ,4.5f*GRID_SZ);

			for(int i=0;i<Grid.COLS;i++)
			{
				DrawGridColumn(i,pos);
			}

			// Floor bar under the grid: a filled bar with an outline drawn over it, both with a
			// 352-unit middle.
			pos.y = -9.55f*GRID_SZ;
			pos.x = 0f;
			DrawQuadBarHorizontal(pos,GRID_SZ*0.48f,GRID_SZ*0.48f,8f*GRID_SZ,C_ui_bg0,(int)AtlasIndex.BOX_CORNER2);
			DrawQuadBarHorizontal(pos,22f,22f,8f*GRID_SZ,C_ui_hi3,(int)AtlasIndex.BOX_OUTLINE2);

			// The cue plays only when the selected cell changes. It plays at full volume when a
			// connected group exists and the color differs from the last cue, and at 0.3
			// otherwise.
			if(old_col!=overlay_col || old_row!=overlay_row)
			{
				if(overlay_col!=-1)
				{
					if(grid_connect>0)
					{
						audio.PlayCueVolume((int)SoundCue.SELECT,(select_c_idx==old_select_c_idx ? 0.3f : 1f) );
					}
					else
					{
						audio.PlayCueVolume((int)SoundCue.SELECT,0.3f);
					}
					old_select_c_idx = select_c_idx;
				}

			}
			// With nothing selected, the remembered color becomes -1, so the next selection of any
			// color counts as new.
			if(overlay_col<0)
			{
				old_select_c_idx = -1;
			}
		}
		/// <summary>
		/// Draws the eight-piece frame around the grid, with an inner size of 290.4 × 774.4 and a
		/// border of 13.2. The frame uses the brighter C_ui_bg3 while the board accepts picks in
		/// READY_2.
		/// </summary>
		public void DrawGridFrame()
		{
			Color c =  C_ui_bg2;
			if(game_state == GameState.GS_GAMEPLAY && sub_state==(int)GameplayState.READY_2)
			{
				c = C_ui_bg3;
			}
			DrawFrame(Vector2.zero,GRID_SZ*0.3f,290.4f,774.4f,c,(int)AtlasIndex.RING2);
		}
		/// <summary>
		/// Draws a glow under each normal or rainbow cell of column i, shifted one unit along
		/// shdw_pos; other cell types get none. Its alpha is the shadow color's own alpha plus 0.1,
		/// which gives 0.4 in scheme 0.
		/// </summary>
		public void DrawGridColumnShadow(int i,Vector2 center)
		{
			Cell c;
			Vector2 pos;
			pos.x = center.x + GRID_SZ*i + shdw_pos.x;
			pos.y = 0f;
			float sz = 26f;
			for(int j=0;j<Grid.ROWS;j++)
			{
				c = grid.cells[i,j];
				pos.y = center.y + GRID_SZ*j + shdw_pos.y;
				switch (c.type)
				{
				case CellType.NORMAL:
				case CellType.RAINBOW:
					DrawQuadUI(pos,sz,sz,C_shadow,C_shadow.a+0.1f,(int)AtlasIndex.GLOW2);
					break;
				}
			}
		}
		/// <summary>
		/// Draws every cell of column i at center + (44i, 44j) and records the selected cell. The
		/// wobble fwobble = row_danger[i] × 1.25 × pulse_out enlarges the outer square and shrinks
		/// the inner one by twice that amount, so danger makes the blocks throb.
		/// </summary>
		public void DrawGridColumn(int i,Vector2 center)
		{
			Cell c;
			Color color;
			Vector2 pos;

			int col_idx = 0;
			float sz;
			pos.x = center.x + GRID_SZ*i;
			pos.y = 0f;
			float fwobble = row_danger[i] * 1.25f * pulse_out;

			for(int j=0;j<Grid.ROWS;j++)
			{
				c = grid.cells[i,j];

				pos.y = center.y + GRID_SZ*j;
				c.pos = pos;
				switch (c.type)
				{
				case CellType.NORMAL:
					// Example at rest with fwobble 2: the outer square is 20 + 2 = 22 and the
					// inner one (22 − 4) × 0.8 = 14.4. anim_amt2 eases the outer square up to 15%
					// larger and shifts its color from shade 0 toward shade 1.
					sz = (1f + Mathfx.Sinerp(0f,0.15f,c.anim_amt2))*GRID_SZD + fwobble;
					color = Color.Lerp(C_b0[c.c_idx],C_b1[c.c_idx],Mathfx.Sinerp(0f,1f,c.anim_amt2));
					DrawQuadUI(pos,sz,sz,color,1f,(int)AtlasIndex.BOX_CORNER2);

					sz-=fwobble*2f;
					color = Color.Lerp(C_b1[c.c_idx],C_b0[c.c_idx],Mathfx.Sinerp(0f,1f,c.anim_amt1));
					DrawQuadUI(pos,sz*0.8f,sz*0.8f,color,1f,(int)AtlasIndex.BOX2);
					if (debug_draw) 
						DrawMonoString(c.col.ToString()+"-"+c.row.ToString(),pos,0.25f,C_white,StringOffset.CENTER);
					break;
				case CellType.RAINBOW:
					// c_r packs two values: the tens digit picks the palette start and the units
					// digit the blend step, so 23 starts at index 2 with a 0.3 blend. The loop
					// advances before drawing, giving the four corners the pairs 3→0, 0→1, 1→2 and
					// 2→3, each blended 30% toward the second color.
					col_idx = c.c_r;
					int i0 = col_idx/10;

					float i_partial = 0.1f * (col_idx%10);
					sz = (1f + Mathfx.Sinerp(0f,0.15f,c.anim_amt1))*GRID_SZD + fwobble;
					color = Color.Lerp(C_ui_bg3,C_ui_bg2,Mathfx.Sinerp(0f,1f,c.anim_amt2));
					DrawQuadUI(pos,sz,sz,color,1f,(int)AtlasIndex.BOX_CORNER2);
					
					for(int k=0;k<4;k++)
					{
						i0 = (i0+1)%4;
						color = Color.Lerp(C_rainbow[i0],C_rainbow[(i0+1)%4],i_partial);
						DrawQuadUI(pos+box_pos[k],8.4f,8.4f,color,1f,(int)AtlasIndex.BOX1);
					}
					if (debug_draw) 
						DrawMonoString(c.col.ToString()+"-"+c.row.ToString(),pos,0.25f,C_white,StringOffset.CENTER);
					break;
				}
				// If several cells are selected, the last one in column-then-row order wins.
				if(c.selected==true)
				{
					overlay_row = j;
					overlay_col = i;
					select_c_idx = c.c_idx;
					if(c.type == CellType.RAINBOW)
					{
						overlay_rainbow = true;
						// Rainbow selections use 3, outside the normal 0–2 range, so DrawGrid
						// treats a move between a rainbow and a colored block as a color change.
						select_c_idx = 3;
					}
				}
			}
		}
		/// <summary>
		/// Eases pause_fade at 2 per second toward 0.15 while paused and back toward 1 otherwise,
		/// then dims the quads written so far by it. Starting from 1, the floor is reached after
		/// 0.425 s.
		/// </summary>
		public void PauseFade()
		{
			if(paused==true)
			{
				pause_fade = Mathf.Max(0.15f,pause_fade - FRAMETIME_ACTUAL*2f);
			}
			else
			{
				pause_fade = Mathf.Min(1f,pause_fade + FRAMETIME_ACTUAL*2f);
			}
			// At a fade of 1 the blend would change nothing, so the pass is skipped.
			if(pause_fade<1f)
			{
				FadeQuads (pause_fade,C_ui_bg0);
			}
		}
		/// <summary>
		/// While a cell is selected, draws a magnified 3×3 view of it and its neighbors beside the
		/// finger, plus the combo counter. After the selection ends, it keeps drawing the counter
		/// at its last position while overlay_fade drops at 3 per second, which takes about 0.33 s.
		/// </summary>
		public void DrawOverlay()
		{
			if(overlay_col>-1)
			{
				Cell slct = grid.cells[overlay_col,overlay_row];
				Vector2 pos = mouse_position;
				Vector2 shift = OverlayOffsetPos(slct.pos);
				Vector2 off = mouse_position - slct.pos;

				// The finger's offset from the cell center is scaled by O_ZOOM and subtracted, so
				// the zoomed image of the point under the finger lands on mouse_position + shift.
				// With O_ZOOM at 1.3 and the finger 10 units right of center, the magnified center
				// sits 13 units left of that point.
				pos = mouse_position + shift - off*O_ZOOM;

				DrawQuadUI(pos,GRID_SZ*O_ZOOM*2f,GRID_SZ*O_ZOOM*2f,C_ui_bg0,0.9f,(int)AtlasIndex.GLOW2);
				DrawQuadUI(pos,24f*O_ZOOM,24f*O_ZOOM,C_ui_hi4,0.8f,(int)AtlasIndex.BOX_OUTLINE3);
				Vector2 posd;
				float fd = 1f;
				// Neighbors wrap across columns through the modulo, but rows past either end are
				// skipped. Opacity fd is 0.9 at the center, 0.7 beside it and 0.5 on the
				// diagonals.
				for(int i=-1;i<2;i++)
				{
					for(int j=-1;j<2;j++)
					{
						if(overlay_row+j>=0 && overlay_row+j<Grid.ROWS)
						{
							slct=grid.cells[(overlay_col+i+Grid.COLS)%Grid.COLS,overlay_row+j];
							posd.x = pos.x + i*(GRID_SZ*O_ZOOM);
							posd.y = pos.y + j*(GRID_SZ*O_ZOOM);
							fd = 0.9f - Mathf.Abs(i)*0.2f - Mathf.Abs(j)*0.2f;
							DrawCellLarge(slct,posd,fd);
						}
					}
				}
				slct = grid.cells[overlay_col,overlay_row];
				// The counter plate takes the selected block's base shade, or the UI background
				// color for rainbows and other cell types.
				if(slct.type == CellType.NORMAL)
					overlay_clr = C_b0[slct.c_idx];
				else
					overlay_clr = C_ui_bg0;


				// The counter follows the finger with the same side offset as the magnifier, but
				// without the zoom correction.
				overlay_pos = mouse_position + shift;
				DrawComboCounter(overlay_pos,1f);

				overlay_fade = 1f;
			}
			else if(overlay_fade>0f)
			{
				DrawComboCounter(overlay_pos,overlay_fade);
				overlay_fade -= FRAMETIME_ACTUAL*3f;
			}


		}
		/// <summary>
		/// Draws a plate with the connect count at 0.9 scale and, when positive, the score 37 units
		/// off in y. All these quads are then turned about pos so the text matches the orientation:
		/// 270° for rot_90 alone, 90° with both flags set, and 180° for rot_180 alone.
		/// </summary>
		public void DrawComboCounter(Vector2 pos,float fade)
		{
			int preidx = quadIndex;

			Color c2 = C_ui_hi4;
			c2.a = 0.8f*fade;
			Color cc = overlay_clr;
			cc.a = 0.8f*fade;

			DrawQuadBarHorizontal(pos,GRID_SZ*0.4f,GRID_SZ*0.4f,GRID_SZ,cc,(int)AtlasIndex.BOX_CORNER2);
			// The score line is left out while the score is zero.
			if(grid_score>0)
			{
				c2.a = 1f*fade;
				DrawMonoString(grid_score.ToString(),pos + Vector2.up*37f,0.7f,c2,StringOffset.CENTER);
			}
			cc.a = 1f*fade;

			DrawQuadBarHorizontal(pos,GRID_SZ*0.42f,GRID_SZ*0.42f,GRID_SZ,c2,(int)AtlasIndex.BOX_OUTLINE2);

			DrawMonoString(grid_connect.ToString(),pos,0.9f,c2,StringOffset.CENTER);

			if (rot_90 == true) 
			{
				if(rot_180==false)
					PreviousQuadsRotate(preidx,pos,DEGREES_270);
				else
					PreviousQuadsRotate(preidx,pos,DEGREES_90);
			} 
			else if (rot_180 == true) 
			{
				PreviousQuadsRotate(preidx,pos,DEGREES_180);
			}
		}
		/// <summary>
		/// Draws one magnifier cell at O_ZOOM scale with opacity fade. A normal cell always gets an
		/// outline in shade 1, plus a filled center only when connected. A rainbow cell gets a
		/// light outline only when connected and always gets four outlined corner minis, using the
		/// same palette walk as DrawGridColumn. Other types draw nothing.
		/// </summary>
		public void DrawCellLarge(Cell c,Vector2 pos,float fade)
		{
			switch(c.type)
			{
			case CellType.NORMAL:
				DrawQuadUI(pos,GRID_SZD*O_ZOOM,GRID_SZD*O_ZOOM,C_b1[c.c_idx],fade,(int)AtlasIndex.BOX_OUTLINE2);
				if(c.connected==true)
				{
					DrawQuadUI(pos,GRID_SZD*O_ZOOM*0.725f,GRID_SZD*O_ZOOM*0.725f,C_b1[c.c_idx],fade,(int)AtlasIndex.BOX2);
				}
				break;
			case CellType.RAINBOW:
				Color color;
				int col_idx = c.c_r;
				int i0 = col_idx/10;
				
				float i_partial = 0.1f * (col_idx%10);

				if(c.connected==true)
				{
					DrawQuadUI(pos,GRID_SZD*O_ZOOM,GRID_SZD*O_ZOOM,C_ui_bg3,fade,(int)AtlasIndex.BOX_OUTLINE2);
				}

				for(int k=0;k<4;k++)
				{
					i0 = (i0+1)%4;
					color = Color.Lerp(C_rainbow[i0],C_rainbow[(i0+1)%4],i_partial);
					DrawQuadUI(pos + box_pos[k]*O_ZOOM,GRID_SZD*O_ZOOM*0.4f,GRID_SZD*O_ZOOM*0.4f,color,fade,(int)AtlasIndex.BOX_OUTLINE1);
				}
				break;
			}
		}
		/// <summary>
		/// Returns a y offset that places the magnifier several cells away from the finger,
		/// switching to the other side near one end of the grid. Example on a phone with
		/// option_overlay 1 and no rotation: zoom_amt = 4 × 1.0 × 0.9 = 3.6. A cell above y =
		/// −237.6 gets −158.4, and one at or below it gets +158.4. The rotated branch mirrors the
		/// test, and x is always 0.
		/// </summary>
		public Vector2 OverlayOffsetPos(Vector2 pos)
		{
			Vector2 v = Vector2.zero;

			float zoom_amt = (game_manager.tablet==false ? 4f : 3.5f ) * (0.75f+option_overlay*0.25f);
			if(rot_180==false && rot_90==false)
				zoom_amt *= 0.9f;
			float zoom_neg = -zoom_amt;

			if(rot_90==false && rot_180==false)
			{
				if(pos.y > -GRID_SZ*(9f-zoom_amt))
				{
					v.y = GRID_SZ* zoom_neg;
				}
				else
				{
					v.y = GRID_SZ * zoom_amt;
				}
			}
			else
			{
				if(pos.y < GRID_SZ*(9f-zoom_amt))
				{
					v.y = GRID_SZ* zoom_amt;
				}
				else
				{
					v.y = GRID_SZ * zoom_neg;
				}
			}
			return v;
		}
		/// <summary>
		/// Draws three debug strings around SCREEN_CENTER, aligned left, center and right. The
		/// outer two pass debug_draw as the outline flag.
		/// </summary>
		private void DrawDebug()
		{
			Color c = C_ui_fg3;
			DrawMonoString(debug_text1,SCREEN_CENTER - Vector2.one * 66f,1f,c,StringOffset.LEFT,debug_draw);
			DrawMonoString(debug_text2,SCREEN_CENTER - Vector2.up * 0f,1f,c,StringOffset.CENTER);
			DrawMonoString(debug_text3,SCREEN_CENTER + Vector2.one * 66f,1f,c,StringOffset.RIGHT,debug_draw);
		}
		/// <summary>
		/// Each DrawUI* forwards to one layer's UIManager.Draw. Draw calls BACK, FRONT and TOP at
		/// separate points so that fades and rotations apply to each layer as intended.
		/// </summary>
		private void DrawUIBack()
		{
			ui_manager[(int)UILayer.BACK].Draw();
		}
		private void DrawUIFront()
		{
			ui_manager[(int)UILayer.FRONT].Draw();
		}
		private void DrawUITop()
		{
			ui_manager[(int)UILayer.TOP].Draw();
		}
		//***************************************************************
		//*** ATLAS *********************************************************
		//***************************************************************
		public void InitAtlasUVs()
		{
			// Converts the pixel rectangles to UVs once. Every quad writer reads these tables, so
			// this must run before the first Draw.
			InitAtlas ();

			int sz = atlas_coordinates.Length;
			atlas_left_top = new Vector2[sz];
			atlas_right_bottom = new Vector2[sz];
			atlas_sprite_size = new Vector2[sz];
			for(int i=0;i<sz;i++)
			{
				atlas_left_top[i].x = (float)atlas_coordinates[i].left/(float)atlas_width;
				// V is flipped because atlas rows count down from the top while v counts up. A
				// sprite at top 100 on the 1024-high atlas starts at v = 1 − 100/1024 ≈ 0.902.
				atlas_left_top[i].y =  1f-(float)atlas_coordinates[i].top/(float)atlas_height;
				// The far edge uses the last pixel, left + width − 1, so a 50-wide sprite at left
				// 100 spans u from 100/2048 to 149/2048.
				atlas_right_bottom[i].x = (float)(atlas_coordinates[i].width+atlas_coordinates[i].left-1)/(float)atlas_width;
				atlas_right_bottom[i].y =  1f-(float)(atlas_coordinates[i].height+atlas_coordinates[i].top-1)/(float)atlas_height;
				// Pixel size kept for DrawSpriteUI, whose w and h are multiples of it.
				atlas_sprite_size[i].x = atlas_coordinates[i].width;
				atlas_sprite_size[i].y = atlas_coordinates[i].height;
			}
		}
		/// <summary>
		/// Binds a layer's mesh arrays and capacity and restarts at quad 0. Later draw calls write
		/// into the arrays obtained here, and EndDrawing reports the count to the same layer, so
		/// nothing may draw before this call.
		/// </summary>
		public void StartDrawing (UnityRenderLayer url)
		{
			numTotalQuads = url.MXnumQuads;
			quadIndex = 0;
			vertices = url.MXvertices;
			UVs = url.MXUVs;
			colors = url.MXcolors;
			url_drawing = url;
		}
		/// <summary>
		/// Passes the number of quads used this frame to the layer bound by StartDrawing.
		/// </summary>
		public void EndDrawing()
		{
			url_drawing.EndDrawing2(quadIndex);
		}
		/// <summary>
		/// Blends every vertex written so far toward c_f by 1 − fade and pushes it back in z by 50
		/// × (1 − fade²); alpha is kept. At a fade of 0.15 a color moves 85% of the way and z grows
		/// by about 48.9.
		/// </summary>
		public void FadeQuads(float fade,Color c_f)
		{
			start_index = quadIndex*4;
			for(int i=0;i<start_index;i++)
			{
				colors[i].r = c_f.r*(1f-fade)+colors[i].r*fade;
				colors[i].g = c_f.g*(1f-fade)+colors[i].g*fade;
				colors[i].b = c_f.b*(1f-fade)+colors[i].b*fade;
				vertices[i].z+= 50f*(1f-fade*fade);
			}
		}
		/// <summary>
		/// Collapses every quad from quadIndex to the end onto the origin, so quads left over from
		/// an earlier frame cover no area. Colors, UVs and z are left as they are.
		/// </summary>
		public void ZeroOutQuads()
		{
			int i0;
			for(int i=quadIndex;i<numTotalQuads;i++)
			{
				i0 = i*4;
				vertices[i0].x = vertices[i0+1].x = vertices[i0+2].x = vertices[i0+3].x = 0.0f;
				vertices[i0].y = vertices[i0+1].y = vertices[i0+2].y = vertices[i0+3].y = 0.0f;
			}
		}
		/// <summary>
		/// Writes one quad with half-extents scale around position, turned by rotation, with a flat
		/// color and the sprite's full UV rectangle. At rotation 0 it matches DrawQuad; at 90° the
		/// extents swap, so scale.x runs along y. Nothing is written when the buffer is full.
		/// </summary>
		public void DrawQuadRotated(Vector2 position,Vector2 scale,float rotation,Color color,int tex_index)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				vertices[i].x = position.x + (-rotCos*scale.x - rotSin*scale.y);
				vertices[i+1].x = position.x +(-rotCos*scale.x + rotSin*scale.y);
				vertices[i+2].x = position.x + (rotCos*scale.x + rotSin*scale.y);
				vertices[i+3].x = position.x +(rotCos*scale.x - rotSin*scale.y);
				
				// Game y is negated when written, as in every writer here. The PreviousQuads*
				// helpers negate their pivots the same way.
				vertices[i].y = -position.y+(-rotCos*scale.y + rotSin*scale.x);
				vertices[i+1].y = -position.y+(rotCos*scale.y + rotSin*scale.x);
				vertices[i+2].y = -position.y+(rotCos*scale.y - rotSin*scale.x);
				vertices[i+3].y = -position.y+(-rotCos*scale.y - rotSin*scale.x);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
			
		}
		/// <summary>
		/// Like DrawQuadRotated, but one side is made transparent so the color fades across the
		/// quad. fade_left clears the alpha of vertices 0 and 1 (the left edge before rotation);
		/// otherwise vertices 2 and 3 are cleared.
		/// </summary>
		public void DrawQuadRotatedFadedLR(Vector2 position,Vector2 scale,float rotation,Color color,int tex_index,bool fade_left)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				vertices[i].x = position.x + (-rotCos*scale.x - rotSin*scale.y);
				vertices[i+1].x = position.x +(-rotCos*scale.x + rotSin*scale.y);
				vertices[i+2].x = position.x + (rotCos*scale.x + rotSin*scale.y);
				vertices[i+3].x = position.x +(rotCos*scale.x - rotSin*scale.y);
				
				vertices[i].y = -position.y+(-rotCos*scale.y + rotSin*scale.x);
				vertices[i+1].y = -position.y+(rotCos*scale.y + rotSin*scale.x);
				vertices[i+2].y = -position.y+(rotCos*scale.y - rotSin*scale.x);
				vertices[i+3].y = -position.y+(-rotCos*scale.y - rotSin*scale.x);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				if(fade_left==true)
				{
					colors[i].a = 0f;
					colors[i+1].a = 0f;
				}
				else
				{
					colors[i+2].a = 0f;
					colors[i+3].a = 0f;
				}
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		/// <summary>
		/// Like DrawQuadRotated, with depth added to z_offset for all four vertices.
		/// </summary>
		public void DrawQuadRotatedDepth(Vector2 position,float depth,Vector2 scale,float rotation,Color color,int tex_index)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				vertices[i].x = position.x + (-rotCos*scale.x - rotSin*scale.y);
				vertices[i+1].x = position.x +(-rotCos*scale.x + rotSin*scale.y);
				vertices[i+2].x = position.x + (rotCos*scale.x + rotSin*scale.y);
				vertices[i+3].x = position.x +(rotCos*scale.x - rotSin*scale.y);
				
				vertices[i].y = -position.y+(-rotCos*scale.y + rotSin*scale.x);
				vertices[i+1].y = -position.y+(rotCos*scale.y + rotSin*scale.x);
				vertices[i+2].y = -position.y+(rotCos*scale.y - rotSin*scale.x);
				vertices[i+3].y = -position.y+(-rotCos*scale.y - rotSin*scale.x);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = depth+z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
			
		}
		/// <summary>
		/// Axis-aligned quad with half-extents scale. The color keeps its own alpha; both particle
		/// passes use this writer.
		/// </summary>
		public void DrawQuad(Vector2 position,Vector2 scale,Color color,int tex_index)
		{
			if(quadIndex<numTotalQuads)
			{
				int i = quadIndex*4;
				
				
				vertices[i].x = position.x - scale.x;
				vertices[i+1].x = position.x - scale.x;
				vertices[i+2].x = position.x + scale.x;
				vertices[i+3].x = position.x + scale.x;
				
				
				vertices[i].y = -position.y - scale.y;
				vertices[i+1].y = -position.y + scale.y;
				vertices[i+2].y = -position.y + scale.y;
				vertices[i+3].y = -position.y - scale.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
			
		}
		/// <summary>
		/// Sizes the quad from the sprite's pixel size: w and h multiply it and the result is used
		/// as a half-extent. A factor of 0.5 therefore draws the sprite at native size, so a
		/// 100-pixel sprite spans 100 units. a replaces the color's alpha.
		/// </summary>
		public void DrawSpriteUI(Vector2 position,float w,float h,Color c,float a,int tex_index)
		{
			w*=atlas_sprite_size[tex_index].x;
			h*=atlas_sprite_size[tex_index].y;
			if(quadIndex<numTotalQuads)
			{
				c.a = a;
				int i = quadIndex*4;
				
				vertices[i].x = position.x - w;
				vertices[i+1].x = position.x - w;
				vertices[i+2].x = position.x + w;
				vertices[i+3].x = position.x + w;
				
				
				vertices[i].y = -position.y - h;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		/// <summary>
		/// Rotated form of DrawSpriteUI; the sprite-sized extents turn as described for
		/// DrawQuadRotated.
		/// </summary>
		public void DrawSpriteUIRotated(Vector2 position,float w,float h,float rotation,Color color,float a,int tex_index)
		{
			w*=atlas_sprite_size[tex_index].x;
			h*=atlas_sprite_size[tex_index].y;
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				color.a = a;
				vertices[i].x = position.x + (-rotCos*w - rotSin*h);
				vertices[i+1].x = position.x +(-rotCos*w + rotSin*h);
				vertices[i+2].x = position.x + (rotCos*w + rotSin*h);
				vertices[i+3].x = position.x +(rotCos*w - rotSin*h);
				
				vertices[i].y = -position.y+(-rotCos*h + rotSin*w);
				vertices[i+1].y = -position.y+(rotCos*h + rotSin*w);
				vertices[i+2].y = -position.y+(rotCos*h - rotSin*w);
				vertices[i+3].y = -position.y+(-rotCos*h - rotSin*w);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		
		/// <summary>
		/// Axis-aligned quad with half-extents w and h, where a replaces the color's alpha. flip
		/// swaps the top and bottom UV rows, mirroring the sprite vertically.
		/// </summary>
		public void DrawQuadUI(Vector2 position,float w,float h,Color color,float a,int tex_index,bool flip = false)
		{
			if(quadIndex<numTotalQuads)
			{
				color.a = a;
				int i = quadIndex*4;
				
				vertices[i].x = position.x - w;
				vertices[i+1].x = position.x - w;
				vertices[i+2].x = position.x + w;
				vertices[i+3].x = position.x + w;
				
				
				vertices[i].y = -position.y - h;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				if(flip==true)
				{
					UVs[i].y = atlas_left_top[tex_index].y;
					UVs[i+1].y = atlas_right_bottom[tex_index].y;
					UVs[i+2].y = atlas_right_bottom[tex_index].y;
					UVs[i+3].y = atlas_left_top[tex_index].y;
				}
				else
				{
					UVs[i+2].y = atlas_left_top[tex_index].y;
					UVs[i+3].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i].y = atlas_right_bottom[tex_index].y;
					UVs[i+1].y = atlas_left_top[tex_index].y;
				}
				quadIndex++;
			}
		}
		/// <summary>
		/// Rotated form of DrawQuadUI, with a replacing the color's alpha.
		/// </summary>
		public void DrawQuadUIRotated(Vector2 position,float w,float h,float rotation,Color color,float a,int tex_index)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				color.a = a;
				vertices[i].x = position.x + (-rotCos*w - rotSin*h);
				vertices[i+1].x = position.x +(-rotCos*w + rotSin*h);
				vertices[i+2].x = position.x + (rotCos*w + rotSin*h);
				vertices[i+3].x = position.x +(rotCos*w - rotSin*h);
				
				vertices[i].y = -position.y+(-rotCos*h + rotSin*w);
				vertices[i+1].y = -position.y+(rotCos*h + rotSin*w);
				vertices[i+2].y = -position.y+(rotCos*h - rotSin*w);
				vertices[i+3].y = -position.y+(-rotCos*h - rotSin*w);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		/// <summary>
		/// Same as DrawQuadUIRotated with the vertical UVs swapped, which mirrors the sprite before
		/// rotation.
		/// </summary>
		public void DrawQuadUIRotatedFlip(Vector2 position,float w,float h,float rotation,Color color,float a,int tex_index)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				color.a = a;
				vertices[i].x = position.x + (-rotCos*w - rotSin*h);
				vertices[i+1].x = position.x +(-rotCos*w + rotSin*h);
				vertices[i+2].x = position.x + (rotCos*w + rotSin*h);
				vertices[i+3].x = position.x +(rotCos*w - rotSin*h);
				
				vertices[i].y = -position.y+(-rotCos*h + rotSin*w);
				vertices[i+1].y = -position.y+(rotCos*h + rotSin*w);
				vertices[i+2].y = -position.y+(rotCos*h - rotSin*w);
				vertices[i+3].y = -position.y+(-rotCos*h - rotSin*w);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i].y = atlas_left_top[tex_index].y;
				UVs[i+1].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i+2].y = atlas_right_bottom[tex_index].y;
				UVs[i+3].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		/// <summary>
		/// Draws a vertical bar whose length can change without distorting its ends. The bottom cap
		/// comes from the sprite's lower half, the middle samples only the sprite's center row, and
		/// the top cap comes from its upper half. The middle is height long and each cap adds h
		/// beyond it. All three quads are skipped together unless three slots remain.
		/// </summary>
		public void DrawQuadBarVertical(Vector2 position,float w,float h,float height,Color c,int tex_index)
		{
			// Moves position to one end of the middle in game y. With the negation below, the
			// middle spans ±height/2 around the original position.
			position.y += height*0.5f;
			Vector2 d = new Vector2(w,h);
			if(quadIndex<numTotalQuads-2)
			{
				//BOTTOM HALF
				int i = quadIndex*4;
				vertices[i].x = position.x - d.x;
				vertices[i+1].x = position.x - d.x;
				vertices[i+2].x = position.x + d.x;
				vertices[i+3].x = position.x + d.x;
				
				vertices[i].y = -position.y - d.y;
				vertices[i+1].y = -position.y;
				vertices[i+2].y = -position.y;
				vertices[i+3].y = -position.y - d.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = UVs[i+2].y;
				quadIndex++;
				
				//TOP HALF
				i = quadIndex*4;
				vertices[i].x = position.x - d.x;
				vertices[i+1].x = position.x - d.x;
				vertices[i+2].x = position.x + d.x;
				vertices[i+3].x = position.x + d.x;
				
				vertices[i].y = -position.y;
				vertices[i+1].y = -position.y + height;
				vertices[i+2].y = -position.y + height;
				vertices[i+3].y = -position.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				UVs[i+3].y = UVs[i+2].y;
				//BL->BR
				UVs[i].y = UVs[i+2].y;
				UVs[i+1].y = UVs[i].y;
				quadIndex++;
				
				//THIRD PIECE
				i = quadIndex*4;
				vertices[i].x = position.x - d.x;
				vertices[i+1].x = position.x - d.x;
				vertices[i+2].x = position.x + d.x;
				vertices[i+3].x = position.x + d.x;
				
				vertices[i].y = -position.y + height;
				vertices[i+1].y = -position.y + height + d.y;
				vertices[i+2].y = -position.y + height + d.y;
				vertices[i+3].y = -position.y + height;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				//BL->BR
				UVs[i].y = UVs[i+3].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		/// <summary>
		/// Draws a horizontal bar whose length can change without distorting its ends. The nubs are
		/// w wide and come from the sprite's left and right halves, and the middle samples only the
		/// center column. The bar is centered on position with a total width of middle + 2w, so
		/// DrawXP's gives 264 + 2 × 13.2 = 290.4. flip mirrors all three pieces vertically, and
		/// they are skipped together unless three slots remain.
		/// </summary>
		public void DrawQuadBarHorizontal(Vector2 position,float w,float h,float middle,Color c,int tex_index,bool flip=false)
		{
			position.x -= middle*0.5f;
			if(quadIndex<numTotalQuads-2)
			{
				//LEFT NUB
				int i = quadIndex*4;
				vertices[i].x = position.x - w;
				vertices[i+1].x = position.x - w;
				vertices[i+2].x = position.x;
				vertices[i+3].x = position.x;
				
				vertices[i].y = -position.y - h;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+3].x = UVs[i+2].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				//TR->TL
				if(flip==false)
				{
					UVs[i+2].y = atlas_left_top[tex_index].y;
					UVs[i+3].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i].y = atlas_right_bottom[tex_index].y;
					UVs[i+1].y = atlas_left_top[tex_index].y;
				}
				else
				{
					UVs[i].y = atlas_left_top[tex_index].y;
					UVs[i+1].y = atlas_right_bottom[tex_index].y;
					UVs[i+2].y = atlas_right_bottom[tex_index].y;
					UVs[i+3].y = atlas_left_top[tex_index].y;
				}
				quadIndex++;
				//MIDDLE
				i = quadIndex*4;
				vertices[i].x = position.x;
				vertices[i+1].x = position.x;
				vertices[i+2].x = position.x + middle;
				vertices[i+3].x = position.x + middle;
				
				vertices[i].y = -position.y - h;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i+3].x = UVs[i+2].x = UVs[i+1].x = UVs[i].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				//TR->TL
				if(flip==false)
				{
					UVs[i+2].y = atlas_left_top[tex_index].y;
					UVs[i+3].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i].y = atlas_right_bottom[tex_index].y;
					UVs[i+1].y = atlas_left_top[tex_index].y;
				}
				else
				{
					UVs[i].y = atlas_left_top[tex_index].y;
					UVs[i+1].y = atlas_right_bottom[tex_index].y;
					UVs[i+2].y = atlas_right_bottom[tex_index].y;
					UVs[i+3].y = atlas_left_top[tex_index].y;
				}
				quadIndex++;
				//RIGHT NUB
				i = quadIndex*4;
				vertices[i].x = position.x + middle;
				vertices[i+1].x = position.x + middle;
				vertices[i+2].x = position.x + middle + w;
				vertices[i+3].x = position.x + middle + w;
				
				vertices[i].y = -position.y - h;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				//BL->TL
				UVs[i].x = UVs[i+1].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				//TR->TL
				if(flip==false)
				{
					UVs[i+2].y = atlas_left_top[tex_index].y;
					UVs[i+3].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i].y = atlas_right_bottom[tex_index].y;
					UVs[i+1].y = atlas_left_top[tex_index].y;
				}
				else
				{
					UVs[i].y = atlas_left_top[tex_index].y;
					UVs[i+1].y = atlas_right_bottom[tex_index].y;
					UVs[i+2].y = atlas_right_bottom[tex_index].y;
					UVs[i+3].y = atlas_left_top[tex_index].y;
				}
				quadIndex++;
			}
		}
		/// <summary>
		/// dir picks which edge becomes transparent, using the left, top, right and bottom edges in
		/// mesh space before rotation. 0 clears vertices 0–1, 1 clears 1–2, 2 clears 2–3 and 3
		/// clears 3–0; any other value fades nothing.
		/// </summary>
		public void DrawQuadRotatedFaded(Vector2 position,Vector2 scale,float rotation,Color color,int tex_index,int dir)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				vertices[i].x = position.x + (-rotCos*scale.x - rotSin*scale.y);
				vertices[i+1].x = position.x +(-rotCos*scale.x + rotSin*scale.y);
				vertices[i+2].x = position.x + (rotCos*scale.x + rotSin*scale.y);
				vertices[i+3].x = position.x +(rotCos*scale.x - rotSin*scale.y);
				
				vertices[i].y = -position.y+(-rotCos*scale.y + rotSin*scale.x);
				vertices[i+1].y = -position.y+(rotCos*scale.y + rotSin*scale.x);
				vertices[i+2].y = -position.y+(rotCos*scale.y - rotSin*scale.x);
				vertices[i+3].y = -position.y+(-rotCos*scale.y - rotSin*scale.x);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				switch(dir)
				{
				case 0:
					colors[i].a = colors[i+1].a = 0f;
					break;
				case 1:
					colors[i+1].a = colors[i+2].a = 0f;
					break;
				case 2:
					colors[i+2].a = colors[i+3].a = 0f;
					break;
				case 3:
					colors[i+3].a = colors[i].a = 0f;
					break;
				}
				//BL->TL
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				//TR->BR
				UVs[i+2].x = atlas_right_bottom[tex_index].x;
				UVs[i+3].x = atlas_right_bottom[tex_index].x;
				
				//TR->TL
				UVs[i+2].y = atlas_left_top[tex_index].y;
				UVs[i+3].y = atlas_right_bottom[tex_index].y;
				//BL->BR
				UVs[i].y = atlas_right_bottom[tex_index].y;
				UVs[i+1].y = atlas_left_top[tex_index].y;
				quadIndex++;
			}
		}
		/// <summary>
		/// Axis-aligned quad whose flip argument swaps the vertical UVs.
		/// </summary>
		public void DrawQuadFlip(Vector2 position,Vector2 scale,Color color,int tex_index,bool flip)
		{
			if(quadIndex<numTotalQuads)
			{
				int i = quadIndex*4;
				
				
				vertices[i].x = position.x - scale.x;
				vertices[i+1].x = position.x - scale.x;
				vertices[i+2].x = position.x + scale.x;
				vertices[i+3].x = position.x + scale.x;
				
				
				vertices[i].y = -position.y - scale.y;
				vertices[i+1].y = -position.y + scale.y;
				vertices[i+2].y = -position.y + scale.y;
				vertices[i+3].y = -position.y - scale.y;
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;
				if(flip==false)
				{
					//BL->TL
					UVs[i].x = atlas_left_top[tex_index].x;
					UVs[i+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i+2].x = atlas_right_bottom[tex_index].x;
					UVs[i+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i+2].y = atlas_left_top[tex_index].y;
					UVs[i+3].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i].y = atlas_right_bottom[tex_index].y;
					UVs[i+1].y = atlas_left_top[tex_index].y;
				}
				else
				{
					UVs[i].x = atlas_left_top[tex_index].x;
					UVs[i+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i+2].x = atlas_right_bottom[tex_index].x;
					UVs[i+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i].y = atlas_left_top[tex_index].y;
					UVs[i+1].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i+2].y = atlas_right_bottom[tex_index].y;
					UVs[i+3].y = atlas_left_top[tex_index].y;
				}
				quadIndex++;
			}
			
		}
		/// <summary>
		/// Draws a quad whose height is scaled by partial while sampling only the matching middle
		/// band of the sprite, so the image is cropped rather than squashed. With a partial of 0.5,
		/// the quad is half as tall and v runs from 25% to 75% of the way between the sprite's top
		/// and bottom.
		/// </summary>
		public void DrawQuadPartial(Vector2 position,Vector2 scale,Color color,float partial,int tex_index,bool flip)
		{
			if(quadIndex<numTotalQuads)
			{
				int i = quadIndex*4;
				
				
				vertices[i].x = position.x - scale.x;
				vertices[i+1].x = position.x - scale.x;
				vertices[i+2].x = position.x + scale.x;
				vertices[i+3].x = position.x + scale.x;
				
				
				vertices[i].y = -position.y - scale.y*partial;
				vertices[i+1].y = -position.y + scale.y*partial;
				vertices[i+2].y = -position.y + scale.y*partial;
				vertices[i+3].y = -position.y - scale.y*partial;
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;

				// WeightedAverage(top, bottom, t) returns top + (bottom − top) × t, so a partial
				// of 1 gives the full range.
				float left_top_uv    = WeightedAverage(atlas_left_top[tex_index].y,atlas_right_bottom[tex_index].y,0.5f-0.5f*partial);
				float right_bottom_uv= WeightedAverage(atlas_left_top[tex_index].y,atlas_right_bottom[tex_index].y,0.5f+0.5f*partial);

				if(flip==false)
				{
					//BL->TL
					UVs[i].x = atlas_left_top[tex_index].x;
					UVs[i+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i+2].x = atlas_right_bottom[tex_index].x;
					UVs[i+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i+2].y = left_top_uv;
					UVs[i+3].y = right_bottom_uv;
					//BL->BR
					UVs[i].y = right_bottom_uv;
					UVs[i+1].y = left_top_uv;
				}
				else
				{
					UVs[i].x = atlas_left_top[tex_index].x;
					UVs[i+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i+2].x = atlas_right_bottom[tex_index].x;
					UVs[i+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i].y = left_top_uv;
					UVs[i+1].y = right_bottom_uv;
					//BL->BR
					UVs[i+2].y = right_bottom_uv;
					UVs[i+3].y = left_top_uv;
				}
				quadIndex++;
			}
			
		}
		/// <summary>
		/// Rotated form of DrawQuadPartial. Only the height term is scaled by partial before
		/// rotation.
		/// </summary>
		public void DrawQuadPartialRotated(Vector2 position,Vector2 scale,float rotation,Color color,float partial,int tex_index,bool flip)
		{
			float rotSin;
			float rotCos;
			if(quadIndex<numTotalQuads)
			{
				rotSin = Mathf.Sin(rotation);
				rotCos = Mathf.Cos(rotation);
				int i = quadIndex*4;
				vertices[i].x = position.x + (-rotCos*scale.x - rotSin*scale.y*partial);
				vertices[i+1].x = position.x +(-rotCos*scale.x + rotSin*scale.y*partial);
				vertices[i+2].x = position.x + (rotCos*scale.x + rotSin*scale.y*partial);
				vertices[i+3].x = position.x +(rotCos*scale.x - rotSin*scale.y*partial);
				
				vertices[i].y = -position.y+(-rotCos*scale.y*partial + rotSin*scale.x);
				vertices[i+1].y = -position.y+(rotCos*scale.y*partial + rotSin*scale.x);
				vertices[i+2].y = -position.y+(rotCos*scale.y*partial - rotSin*scale.x);
				vertices[i+3].y = -position.y+(-rotCos*scale.y*partial - rotSin*scale.x);
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = color;

				float left_top_uv    = WeightedAverage(atlas_left_top[tex_index].y,atlas_right_bottom[tex_index].y,0.5f-0.5f*partial);
				float right_bottom_uv= WeightedAverage(atlas_left_top[tex_index].y,atlas_right_bottom[tex_index].y,0.5f+0.5f*partial);
				if(flip==false)
				{
					UVs[i].x = atlas_left_top[tex_index].x;
					UVs[i+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i+2].x = atlas_right_bottom[tex_index].x;
					UVs[i+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i+2].y = left_top_uv;
					UVs[i+3].y = right_bottom_uv;
					//BL->BR
					UVs[i].y = right_bottom_uv;
					UVs[i+1].y = left_top_uv;
				}
				else
				{
					UVs[i].x = atlas_left_top[tex_index].x;
					UVs[i+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i+2].x = atlas_right_bottom[tex_index].x;
					UVs[i+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i].y = left_top_uv;
					UVs[i+1].y = right_bottom_uv;
					//BL->BR
					UVs[i+2].y = right_bottom_uv;
					UVs[i+3].y = left_top_uv;
				}
				quadIndex++;
			}
		}
		
		/// <summary>
		/// Draws a border from four mitered trapezoids whose outer corners meet on the diagonals.
		/// The inner rectangle is middle_w × middle_h, centered on position, with border thickness
		/// h. Each piece samples a strip from its own edge of the sprite to the sprite's center, so
		/// the border stretches without separate corner slices. Nothing is drawn unless four slots
		/// are free.
		/// </summary>
		public void DrawFrame4(Vector2 position,float h,float middle_w,float middle_h,Color c,int tex_index)
		{
			position.x -= middle_w*0.5f;
			position.y -= middle_h*0.5f;
			if(quadIndex<numTotalQuads-3)
			{
				//TOP PIECE
				int i = quadIndex*4;
				vertices[i].x = position.x;
				vertices[i+1].x = position.x-h;
				vertices[i+2].x = position.x + middle_w + h;
				vertices[i+3].x = position.x + middle_w;
				
				vertices[i].y = -position.y;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i+3].x = UVs[i+2].x = UVs[i+1].x = UVs[i].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;

				UVs[i].y = UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;

				UVs[i+1].y = UVs[i+2].y = atlas_left_top[tex_index].y;

				quadIndex++;
				
				//LEFT PIECE
				i = quadIndex*4;
				vertices[i].x = position.x - h;
				vertices[i+1].x = position.x - h;
				vertices[i+2].x = position.x;
				vertices[i+3].x = position.x;
				
				vertices[i].y = -position.y - middle_h - h;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y;
				vertices[i+3].y = -position.y - middle_h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = UVs[i+1].x = atlas_left_top[tex_index].x;
				                         
				UVs[i+3].x = UVs[i+2].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i].y = UVs[i+1].y = UVs[i+3].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				quadIndex++;
				
				
				//RIGHT PIECE
				i = quadIndex*4;
				vertices[i].x = position.x + middle_w;
				vertices[i+1].x = position.x + middle_w;
				vertices[i+2].x = position.x+middle_w + h;
				vertices[i+3].x = position.x+middle_w + h;
				
				vertices[i].y = -position.y - middle_h;
				vertices[i+1].y = -position.y;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y - middle_h - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = UVs[i+1].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				                         
				UVs[i+3].x = UVs[i+2].x = atlas_right_bottom[tex_index].x;
				
				UVs[i].y = UVs[i+1].y = UVs[i+3].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				quadIndex++;
				
				//BOTTOM PIECE
				i = quadIndex*4;
				vertices[i].x = position.x - h;
				vertices[i+1].x = position.x;
				vertices[i+2].x = position.x + middle_w;
				vertices[i+3].x = position.x + middle_w + h;
				
				vertices[i].y = -position.y - middle_h - h;
				vertices[i+1].y = -position.y - middle_h;
				vertices[i+2].y = -position.y - middle_h;
				vertices[i+3].y = -position.y - middle_h - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z= vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				UVs[i+3].x = UVs[i+2].x = UVs[i+1].x = UVs[i].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i].y = UVs[i+3].y = atlas_right_bottom[tex_index].y;
				
				quadIndex++;
			}
		}
		/// <summary>
		/// Draws a nine-slice border without the center. The four corners, each h square, come from
		/// the sprite's quarters, and the four edges sample the sprite's middle lines, around an
		/// inner middle_w × middle_h rectangle centered on position. DrawGridFrame's arguments give
		/// an outside of 316.8 × 800.8. Nothing is drawn unless eight slots are free.
		/// </summary>
		public void DrawFrame(Vector2 position,float h,float middle_w,float middle_h,Color c,int tex_index)
		{
			position.x -= middle_w*0.5f;
			position.y -= middle_h*0.5f;
			if(quadIndex<numTotalQuads-7)
			{
				//TOP LEFT
				int i = quadIndex*4;
				vertices[i].x = position.x - h;
				vertices[i+1].x = position.x - h;
				vertices[i+2].x = position.x;
				vertices[i+3].x = position.x;
				
				vertices[i].y = -position.y;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = UVs[i+1].x = atlas_left_top[tex_index].x;
				
				UVs[i+3].x = UVs[i+2].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i].y = UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = atlas_left_top[tex_index].y;
				
				quadIndex++;
				
				//TOP PIECE
				i = quadIndex*4;
				vertices[i].x = position.x;
				vertices[i+1].x = position.x;
				vertices[i+2].x = position.x + middle_w;
				vertices[i+3].x = position.x + middle_w;
				
				vertices[i].y = -position.y;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i+3].x = UVs[i+2].x = UVs[i+1].x = UVs[i].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i].y = UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = atlas_left_top[tex_index].y;
				
				quadIndex++;
				
				//TOP RIGHT
				i = quadIndex*4;
				vertices[i].x = position.x + middle_w;
				vertices[i+1].x = position.x + middle_w;
				vertices[i+2].x = position.x+middle_w + h;
				vertices[i+3].x = position.x+middle_w + h;
				
				vertices[i].y = -position.y;
				vertices[i+1].y = -position.y + h;
				vertices[i+2].y = -position.y + h;
				vertices[i+3].y = -position.y;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = UVs[i+1].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i+3].x = UVs[i+2].x = atlas_right_bottom[tex_index].x;
				
				UVs[i].y = UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = atlas_left_top[tex_index].y;
				
				quadIndex++;
				//LEFT PIECE
				i = quadIndex*4;
				vertices[i].x = position.x - h;
				vertices[i+1].x = position.x - h;
				vertices[i+2].x = position.x;
				vertices[i+3].x = position.x;
				
				vertices[i].y = -position.y - middle_h;
				vertices[i+1].y = -position.y;
				vertices[i+2].y = -position.y;
				vertices[i+3].y = -position.y - middle_h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;
				UVs[i].x = UVs[i+1].x = atlas_left_top[tex_index].x;
				
				UVs[i+3].x = UVs[i+2].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i].y = UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				quadIndex++;
				
				
				//RIGHT PIECE
				i = quadIndex*4;
				vertices[i].x = position.x + middle_w;
				vertices[i+1].x = position.x + middle_w;
				vertices[i+2].x = position.x+middle_w + h;
				vertices[i+3].x = position.x+middle_w + h;
				
				vertices[i].y = -position.y - middle_h;
				vertices[i+1].y = -position.y;
				vertices[i+2].y = -position.y;
				vertices[i+3].y = -position.y - middle_h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = UVs[i+1].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i+3].x = UVs[i+2].x = atlas_right_bottom[tex_index].x;
				
				UVs[i].y = UVs[i+3].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				quadIndex++;
				
				//BOTTOM LEFT
				i = quadIndex*4;
				vertices[i].x = position.x - h;
				vertices[i+1].x = position.x - h;
				vertices[i+2].x = position.x;
				vertices[i+3].x = position.x;
				
				vertices[i].y = -position.y - middle_h - h;
				vertices[i+1].y = -position.y - middle_h;
				vertices[i+2].y = -position.y - middle_h;
				vertices[i+3].y = -position.y - middle_h - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = atlas_left_top[tex_index].x;
				UVs[i+1].x = atlas_left_top[tex_index].x;
				
				UVs[i+3].x = UVs[i+2].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i].y = UVs[i+3].y = atlas_right_bottom[tex_index].y;
				quadIndex++;
				
				//BOTTOM PIECE
				i = quadIndex*4;
				vertices[i].x = position.x;
				vertices[i+1].x = position.x;
				vertices[i+2].x = position.x + middle_w;
				vertices[i+3].x = position.x + middle_w;
				
				vertices[i].y = -position.y - middle_h - h;
				vertices[i+1].y = -position.y - middle_h;
				vertices[i+2].y = -position.y - middle_h;
				vertices[i+3].y = -position.y - middle_h - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i+3].x = UVs[i+2].x = UVs[i+1].x = UVs[i].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i+1].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i].y = UVs[i+3].y = atlas_right_bottom[tex_index].y;
				quadIndex++;
				
				//BOTTOM RIGHT
				i = quadIndex*4;
				vertices[i].x = position.x + middle_w;
				vertices[i+1].x = position.x + middle_w;
				vertices[i+2].x = position.x+middle_w + h;
				vertices[i+3].x = position.x+middle_w + h;
				
				vertices[i].y = -position.y - middle_h - h;
				vertices[i+1].y = -position.y - middle_h;
				vertices[i+2].y = -position.y - middle_h;
				vertices[i+3].y = -position.y - middle_h - h;
				
				vertices[i].z = vertices[i+1].z = vertices[i+2].z = vertices[i+3].z = z_offset;
				
				colors[i]   = colors[i+1] = colors[i+2] = colors[i+3] = c;				
				UVs[i].x = UVs[i+1].x = (atlas_left_top[tex_index].x + atlas_right_bottom[tex_index].x)*0.5f;
				
				UVs[i+3].x = UVs[i+2].x = atlas_right_bottom[tex_index].x;
				
				UVs[i+1].y = UVs[i+2].y = (atlas_left_top[tex_index].y + atlas_right_bottom[tex_index].y)*0.5f;
				
				UVs[i].y = UVs[i+3].y = atlas_right_bottom[tex_index].y;
				quadIndex++;
				
			}
		}
		//******************************************************************
		//*** ALPHAFADE ******************************************************
		//******************************************************************
		public void AlphaFadeXPreviousQuads(int old_index,float alpha1,float alpha2,float x1,float x2)
		{
			// Multiplies the alpha of every vertex written since old_index by a value interpolated
			// on the vertex's x, from alpha1 at x1 to alpha2 at x2. Mathf.Lerp clamps, so vertices
			// outside that span get the end values; x1 and x2 must differ.
			for(int j=quadIndex-1;j>=old_index;j--)
			{
				int k = j*4;
				for(int i=0;i<4;i++)
				{
					float alpha = Mathf.Lerp(alpha1,alpha2,(vertices[k+i].x-x1)/(x2-x1));
					colors[k+i].a*=alpha;
				}
			}
		}
		/// <summary>
		/// Moves every quad written since old_index by minus offset in game space; negating y
		/// converts it to mesh space. Draw passes (0, 400 × intro_slide).
		/// </summary>
		public void PreviousQuadsOffset(int old_index,Vector2 offset)
		{
			offset.y*=-1f;
			for(int j=quadIndex-1;j>=old_index;j--)
			{
				int k = j*4;
				for(int i=0;i<4;i++)
				{
					vertices[k+i].x -= offset.x;
					vertices[k+i].y -= offset.y;
				}
			}
		}
		/// <summary>
		/// Turns every quad written since old_index about position by rotation. The pivot's y is
		/// negated into mesh space and the turn runs counterclockwise in mesh coordinates, so
		/// DEGREES_180 about the origin flips the block of quads end to end.
		/// </summary>
		public void PreviousQuadsRotate(int old_index,Vector2 position,float rotation)
		{
			float x,y;
			float rotSin = Mathf.Sin(rotation);
			float rotCos = Mathf.Cos(rotation);
			position.y*=-1f;
			for(int j=quadIndex-1;j>=old_index;j--)
			{
				int k = j*4;
				for(int i=0;i<4;i++)
				{
					x = vertices[k+i].x - position.x;
					y = vertices[k+i].y - position.y;

					vertices[k+i].x = position.x + rotCos*x - rotSin*y;
					vertices[k+i].y = position.y + rotSin*x + rotCos*y;
				}
			}
		}
		/// <summary>
		/// Scales every quad written since old_index about position; a scale of 2 doubles each
		/// vertex's distance from the pivot.
		/// </summary>
		public void PreviousQuadsScale(int old_index,Vector2 position,float scale)
		{
			position.y*=-1f;
			for(int j=quadIndex-1;j>=old_index;j--)
			{
				int k = j*4;
				float x,y;
				for(int i=0;i<4;i++)
				{
					x = vertices[k+i].x - position.x;
					y = vertices[k+i].y - position.y;

					vertices[k+i].x = position.x + scale*x;
					vertices[k+i].y = position.y + scale*y;
				}
			}
		}


		//******************************************************************
		//*** TEXT *************************************************************
		//******************************************************************
		public void DrawMonoString(string s,Vector2 position,float scale,Color color,StringOffset so,bool outline=false)
		{
			// The whole string is dropped unless its length fits with one quad to spare.
			// Characters without a glyph use no quad but still advance the pen.
			int slen = s.Length;
			if(slen+quadIndex>=numTotalQuads)
				return;
			
			int tex_index = 0;
			int i0; 
			float fscale = scale*FONT_SCALE;
			float fscale2 = fscale*0.8f;
			float md = FONT_SPACING;
			// Glyph centers sit 44 × scale apart. CENTER puts the middle of the run on position,
			// so "123" at scale 0.5 has centers at x − 22, x and x + 22. LEFT puts the first
			// glyph's cell edge at position, and RIGHT puts the last glyph's far cell edge there.
			switch(so)
			{
			case StringOffset.CENTER:
				position.x -= (slen-1)*0.5f*md*scale; //subtract half length
				break;
			case StringOffset.LEFT:
				position.x += (0.5f)*md*scale;//add half length
				break;
			case StringOffset.RIGHT:
				position.x -= (slen-1+0.5f)*md*scale;//subtract length + half;
				break;
			}
			for(int i=0;i<slen;i++)
			{
				tex_index = GetTexFromChar(s[i],outline);
				if(tex_index>-1)
				{
					i0 = quadIndex*4;
					vertices[i0].x = position.x - fscale;
					vertices[i0+1].x = position.x - fscale;
					vertices[i0+2].x = position.x + fscale;
					vertices[i0+3].x = position.x + fscale;
					
					
					vertices[i0].y = -position.y - fscale2;
					vertices[i0+1].y = -position.y + fscale2;
					vertices[i0+2].y = -position.y + fscale2;
					vertices[i0+3].y = -position.y - fscale2;
					
					vertices[i0].z = vertices[i0+1].z = vertices[i0+2].z = vertices[i0+3].z = z_offset;
					
					colors[i0]   = colors[i0 +1] = colors[i0+2] = colors[i0+3] = color;				
					//BL->TL
					UVs[i0].x = atlas_left_top[tex_index].x;
					UVs[i0+1].x = atlas_left_top[tex_index].x;
					
					//TR->BR
					UVs[i0+2].x = atlas_right_bottom[tex_index].x;
					UVs[i0+3].x = atlas_right_bottom[tex_index].x;
					
					//TR->TL
					UVs[i0+2].y = atlas_left_top[tex_index].y;
					UVs[i0+3].y = atlas_right_bottom[tex_index].y;
					//BL->BR
					UVs[i0].y = atlas_right_bottom[tex_index].y;
					UVs[i0+1].y = atlas_left_top[tex_index].y;
					quadIndex++;
				}
				position.x += md*scale;
			}
		}
		//***************************************************************
		//*** CHAR MAP ******************************************************
		//***************************************************************
		public int GetTexFromChar(char c,bool outline=false)
		{
			// Letters and digits are offsets from F1_A and F1_0, so AtlasIndex must list A–Z and
			// 0–9 contiguously. Lowercase letters, space and any other character give -1, which
			// DrawMonoString treats as a blank.
			if(c >= 'A' && c <= 'Z')
				return (int)AtlasIndex.F1_A + (c-'A');
			if(c >= '0' && c <= '9')
				return (int)AtlasIndex.F1_0 + (c-'0');

			switch(c)
			{
			case '[': return (int)AtlasIndex.F1_B_LEFT;
			case ']': return (int)AtlasIndex.F1_B_RIGHT;
			case '-': return (int)AtlasIndex.F1_DASH;
			case '.': return (int)AtlasIndex.F1_DOT;
			case ',': return (int)AtlasIndex.F1_COMMA;
			case '/': return (int)AtlasIndex.F1_SLASH;
			case '$': return (int)AtlasIndex.F1_CP;
			case '+': return (int)AtlasIndex.F1_PLUS;
			case '*': return (int)AtlasIndex.F1_MULT;
			case '?': return (int)AtlasIndex.F1_QUESTION;
			}

			return -1;
		}
		/// <summary>
		/// Applies one of three color schemes by replacing the UI palette and rewriting the block
		/// shade arrays in place. Any other index leaves the colors alone and only resets the
		/// camera background to the current C_ui_bg0.
		/// </summary>
		public void SetColor(int c_idx)
		{
			switch(c_idx)
			{
			case 2:
				C_ui_bg0 = new Color(10f/255f,8f/255f,6f/255f);
				C_ui_bg1 = new Color(16f/255f,14f/255f,12f/255f);
				C_ui_bg2 = new Color(24f/255f,22f/255f,20f/255f);
				C_ui_bg3 = new Color(32f/255f,30f/255f,28f/255f);
				C_ui_fg3 = new Color(205/255f,195/255f,153f/255f);
				C_ui_fg2 = new Color(185/255f,176/255f,140f/255f);
				C_ui_fg1 = new Color(160/255f,152/255f,120/255f);
				C_ui_fg0 = new Color(135/255f,128/255f,100/255f);

				C_ui_hi4 = new Color(1,253f/255f,250f/255f);
				C_ui_hi3 = new Color(231/255f,223/255f,201f/255f);
				C_ui_hi2 = new Color(166/255f,45/255f,12f/255f);
				C_ui_hi1 = new Color(128/255f,29/255f,7f/255f);
				C_ui_hi0 = new Color(88/255f,27/255f,5f/255f);
				C_bg_grad = new Color(50/255f,47/255f,40f/255f);
				C_shadow = new Color(50/255f,47/255f,40f/255f,0.9f);

				C_b3[0] = new Color(228/255f,73/255f,21/255f);
				C_b2[0] = new Color(205/255f,61/255f,17/255f);
				C_b1[0] = new Color(166/255f,45/255f,12/255f);
				C_b0[0] = new Color(128/255f,29/255f,7/255f);

				C_b0[1] = new Color(85/255f,79/255f,75f/255f);
				C_b1[1] = new Color(110/255f,105/255f,100/255f);
				C_b2[1] = new Color(130/255f,125/255f,120/255f);
				C_b3[1] = new Color(150/255f,145/255f,140/255f);

				C_b0[2] = new Color(207/255f,202/255f,178/255f);
				C_b1[2] = new Color(222/255f,217/255f,191/255f);
				C_b2[2] = new Color(235/255f,230/255f,205/255f);
				C_b3[2] = new Color(250/255f,245/255f,223/255f);
				break;
			case 1:
				C_ui_bg0 = new Color(1f,1.012f,1f);
				C_ui_bg1 = new Color(241f/255f,236/255f,223/255f);
				C_ui_bg2 = new Color(231/255f,223/255f,201/255f);
				C_ui_bg3 = new Color(222/255f,211/255f,181/255f);

				C_ui_fg0 = new Color(205/255f,195/255f,153f/255f);
				C_ui_fg1 = new Color(185/255f,176/255f,140f/255f);
				C_ui_fg2 = new Color(160/255f,152/255f,120/255f);
				C_ui_fg3 = new Color(135/255f,128/255f,100/255f);

				C_ui_hi0 = new Color(205/255f,61/255f,17/255f);
				C_ui_hi1 = new Color(166/255f,45/255f,12/255f);
				C_ui_hi2 = new Color(128/255f,29/255f,7/255f);
				C_ui_hi3 = new Color(88/255f,27/255f,5f/255f);
				C_ui_hi4 = new Color(18/255f,17/255f,13f/255f);
				C_bg_grad = new Color(222/255f,211/255f,181f/255f);
				C_shadow = new Color(18/255f,17/255f,13f/255f,0.4f);

				C_b0[0] = new Color(205/255f,61/255f,17/255f);
				C_b1[0] = new Color(166/255f,45/255f,12/255f);
				C_b2[0] = new Color(128/255f,29/255f,7/255f);
				C_b3[0] = new Color(99/255f,17/255f,3/255f);

				C_b0[1] = new Color(80/255f,75/255f,65f/255f);
				C_b1[1] = new Color(60/255f,56/255f,47/255f);
				C_b2[1] = new Color(40/255f,37/255f,30/255f);
				C_b3[1] = new Color(20/255f,18/255f,12/255f);

				C_b3[2] = new Color(135/255f,128/255f,100/255f);
				C_b2[2] = new Color(160/255f,152/255f,120/255f);
				C_b1[2] = new Color(185/255f,176/255f,140f/255f);
				C_b0[2] = new Color(205/255f,195/255f,153f/255f);
				break;
			case 0:
				C_ui_hi0 = new Color(205/255f,61/255f,17/255f);
				C_ui_hi1 = new Color(166/255f,45/255f,12/255f);
				C_ui_hi2 = new Color(128/255f,29/255f,7/255f);
				C_ui_hi3 = new Color(88/255f,27/255f,5f/255f);
				C_ui_hi4 = new Color(18/255f,17/255f,13f/255f);

				C_ui_bg3 = new Color(205/255f,195/255f,153f/255f);
				C_ui_bg2 = new Color(195/255f,186/255f,145f/255f);
				C_ui_bg1 = new Color(175/255f,167/255f,129/255f);
				C_ui_bg0 = new Color(155/255f,148/255f,111/255f);

				C_ui_fg3 = new Color(1f,1.012f,1f);
				C_ui_fg2 = new Color(231/255f,223/255f,201f/255f);
				C_ui_fg1 = new Color(218/255f,208/255f,179f/255f);
				C_ui_fg0 = new Color(205/255f,195/255f,168f/255f);
				C_bg_grad = new Color(85/255f,84/255f,68/255f);
				C_shadow = new Color(18/255f,17/255f,13f/255f,0.3f);

				C_b0[0] = new Color(205/255f,61/255f,17/255f);
				C_b1[0] = new Color(166/255f,45/255f,12/255f);
				C_b2[0] = new Color(128/255f,29/255f,7/255f);
				C_b3[0] = new Color(99/255f,17/255f,3/255f);

				C_b0[1] = new Color(80/255f,75/255f,65f/255f);
				C_b1[1] = new Color(60/255f,56/255f,47/255f);
				C_b2[1] = new Color(40/255f,37/255f,30/255f);
				C_b3[1] = new Color(20/255f,18/255f,12/255f);

				C_b3[2] = new Color(192/255f,188/255f,165f/255f);
				C_b2[2] = new Color(207/255f,202/255f,178/255f);
				C_b1[2] = new Color(222/255f,216/255f,191/255f);
				C_b0[2] = new Color(241/255f,236/255f,223/255f);
				break;
			}
			// Placed after the switch so the background uses the scheme's new C_ui_bg0.
			game_manager.main_camera.camera.backgroundColor = C_ui_bg0;
		}
		/// <summary>
		/// Starts the track at once when it is already the current one or the music is silent
		/// (music_fade_amt 0). Otherwise it queues the track and starts a fade-out, and
		/// MaybePlayNextTrack switches over when the fade reaches 0. Asking for the current track
		/// calls PlayMusic again at full level.
		/// </summary>
		public void PlayMusicTrack(int track)
		{
			Debug.Log("PLAY MUSIC TRACK "+((MusicClip)track).ToString());
			if(music_cur_track!=track && music_fade_amt>0f)
			{
				music_next_track = track;
				music_fade_out = true;
				return;
			}
			else
			{
				music_cur_track = track;
				music_next_track = -1;
				music_fade_amt = 1f;
				music_fade_out = false;
				audio.PlayMusic(track,false);
			}
		}
		/// <summary>
		/// Runs every frame from BackgroundUpdate. While fading out, the level drops at 2 per
		/// second, so a full fade takes 0.5 s; it then swaps in the queued track at full level.
		/// With nothing queued, a finished fade stays at 0.
		/// </summary>
		public void MaybePlayNextTrack()
		{
			if(music_fade_out==true)
			{
				music_fade_amt = Mathf.Max(0f,music_fade_amt - FRAMETIME_ACTUAL*2f);
			}
			if(music_fade_amt<=0f && music_next_track!=-1)
			{
				music_fade_out = false;
				music_fade_amt = 1f;
				music_cur_track = music_next_track;
				audio.PlayMusic(music_cur_track,false);
			}
		}
		/// <summary>
		/// Starts a fade without queueing anything. A PlayMusicTrack call after the level reaches 0
		/// starts its track immediately.
		/// </summary>
		public void MusicFadeOut()
		{
			music_fade_out = true;
		}
		public void ResetSoundCounts()
		{
			sound_destroy = 0;
		}
		/// <summary>
		/// Sets option defaults, loads saved values over them, then applies the results to the
		/// camera, rotation, overlay, colors and audio. The load must come before these steps
		/// because they read the loaded options.
		/// </summary>
		public void InitializeGlobals()
		{
			achievements = new Achievements(this);

			option_volume_music = 3;
			option_volume_sfx = 3;
			// These defaults depend on device flags from the game manager, and saved values
			// replace them.
			option_angle = game_manager.iphone5 ? 0 : 1;
			option_lock = false;
			option_cloud_sync = false;
			option_overlay = game_manager.tablet ? 0 : 1;
			option_2touch = 1;
			option_spin = 3;

			// The top-ten tables start at zero, so entries missing from storage read as empty.
			for(int i=0;i<3;i++)
			{
				for(int j=0;j<10;j++)
				{
					blocks10[i,j] = 0;
					time10[i,j] = 0f;
				}
			}
			LoadFromDevice();

			game_manager.main_camera.SetCameraAngle(option_angle+1);

			// When rotation is locked, the saved orientation also becomes the current spin.
			// UpdateSpin(true) applies option_spin in either case.
			if(option_lock==true)
				spin = option_spin;
			UpdateSpin(true);

			UpdateOverlay();

			scheme_next = (scheme_color+1)%3;
			scheme_prev = (scheme_color+2)%3;
			SetColor(scheme_color);

			// A version that was never saved keeps the default of 0 and so counts as new.
			more_games_new = (more_games_version != MORE_GAMES_VERSION);
			ResetSound ();

			ForcePreviousAchievements();
		}

		/// <summary>
		/// Switches effects and music on or off from their options and sets the global volume
		/// multipliers from the five-step tables. Option 2, for example, gives 0.5 for effects and
		/// 0.45 for music. The options must stay within 0–4 to index the tables.
		/// </summary>
		public void ResetSound ()
		{
			audio.volume_fx = (this.option_volume_sfx <= 0) ? 0f : 1f;
			audio.music_enabled = (this.option_volume_music > 0);

			UnityAudioLayer.SOUND_VOLUME_MODIFIER = this.volumes_sfx[this.option_volume_sfx];
			UnityAudioLayer.MUSIC_VOLUME_MODIFIER = this.volumes_music[this.option_volume_music];
			audio.InitVolumeLevels();
			audio.InitMusicVolume();
		}

		/// <summary>
		/// Inserts this game's block count and time into the current mode's top-ten rows, each
		/// sorted highest first. Scanning from the bottom, each slot holding a smaller value passes
		/// its entry down one place and takes the new value, so the value moves up to its place and
		/// the old tenth entry falls off. Example: 10,9,8,7,5,4,3,2,1,0 with 6 becomes
		/// 10,9,8,7,6,5,4,3,2,1. Equal values are not passed, so a tie lands below the existing
		/// entry.
		/// </summary>
		public void AddTimeAndBlocks(int b,float t)
		{
			for(int i=9;i>=0;i--)
			{
				if(b>blocks10[game_mode,i])
				{
					if(i<9)
					{
						blocks10[game_mode,i+1] = blocks10[game_mode,i];
					}
					blocks10[game_mode,i] = b;
				}
			}
			for(int i=9;i>=0;i--)
			{
				if(t>time10[game_mode,i])
				{
					if(i<9)
					{
						time10[game_mode,i+1] = time10[game_mode,i];
					}
					time10[game_mode,i] = t;
				}
			}
		}

		public void ForcePreviousAchievements()
		{
		}
		public void SendGCScores()
		{
		}
		/// <summary>
		/// Adds XP, announces any unlock threshold crossed, and reports the new total to the
		/// C_100000 achievement.
		/// </summary>
		public void AddXP(int xp)
		{
			int old_xp = game_xp;
			game_xp += xp;
			UnlockMessage(old_xp,game_xp);
			achievements.AchieveMax((int)AchieveType.C_100000,game_xp);

		}
		//**************************************************************
		//*** POPUP FUNCTIONS ***************************************
		//**************************************************************
		public void NewAchievement(string s,int id)
		{
			// Each achievement grants GOAL_XP first. That grant can itself create an unlock popup,
			// which is queued ahead of this one.
			AddXP(GOAL_XP);
			Debug.Log("ACHIEVEMENT COMPLETE");
			int i = ui_manager[(int)UILayer.TOP].CreateUIElement(Vector2.zero,8000,UIElementType.POPUP_GOAL,s);
			ui_manager[(int)UILayer.TOP].ui_element[i].death_timer = 5f;
			// Popups wait on achieve_timer, and each one adds 5. Three achievements at once
			// therefore start 0, 5 and 10 s apart, or later if unlock popups come in between.
			ui_manager[(int)UILayer.TOP].ui_element[i].anim_state3 = achieve_timer;
			ui_manager[(int)UILayer.TOP].ui_element[i].flash = true;
			achieve_timer+=5f;
		}
		public void UnlockMessage(int old_xp,int new_xp)
		{
			int power_unlocked = -1;

			// Checks run from the highest threshold down, and only one message is shown per call.
			// Going from 900 to 2600 XP crosses 1000 and 2500 but announces only power 2.
			// A threshold opens once XP passes it, so XP resting exactly on it is still locked.
			// Code 6 stands for the CRUSH mode threshold.
			if(new_xp>power_xp[5] && old_xp <= power_xp[5])
				power_unlocked=5;
			else if(new_xp > power_xp[4] && old_xp <= power_xp[4])
				power_unlocked = 4;
			else if(new_xp > power_xp[3] && old_xp <= power_xp[3])
				power_unlocked = 3;
			else if(new_xp > crush_xp && old_xp <= crush_xp)
				power_unlocked = 6;
			else if(new_xp > power_xp[2] && old_xp <= power_xp[2])
				power_unlocked = 2;
			else if (new_xp > power_xp[1] && old_xp <= power_xp[1])
				power_unlocked = 1;



			// i receives the popup's slot. With power_unlocked still -1, no threshold was crossed
			// and nothing is shown.
			int i = -1;

			if(power_unlocked < 6 && power_unlocked > -1)
			{
				// Shown for 5 s and queued behind earlier popups through achieve_timer, in the
				// same way as NewAchievement.
				i = ui_manager[(int)UILayer.TOP].CreateUIElement(Vector2.zero,8000,UIElementType.POPUP_UNLOCK,"POWER UNLOCKED",GetPowerName(power_unlocked));
				ui_manager[(int)UILayer.TOP].ui_element[i].death_timer = 5f;
				ui_manager[(int)UILayer.TOP].ui_element[i].anim_state3 = achieve_timer;
				ui_manager[(int)UILayer.TOP].ui_element[i].flash = true;
				achieve_timer+=5f;
			}
			else if(power_unlocked == 6)
			{
				i = ui_manager[(int)UILayer.TOP].CreateUIElement(Vector2.zero,8000,UIElementType.POPUP_UNLOCK,"MODE UNLOCKED","CRUSH");
				ui_manager[(int)UILayer.TOP].ui_element[i].death_timer = 5f;
				ui_manager[(int)UILayer.TOP].ui_element[i].anim_state3 = achieve_timer;
				ui_manager[(int)UILayer.TOP].ui_element[i].flash = true;
				achieve_timer+=5f;
			}
		}
		//**************************************************************
		//*** MATH FUNCTIONS **************************************
		//**************************************************************
		public float MapRange(float range_1_max,float range_1_min,float value_1,float range_2_max,float range_2_min)
		{
			// Maps value_1 linearly from the first range onto the second; the arguments put max
			// before min. MapRange(10, 0, 5, 100, 0) gives 50, and values outside the first range
			// extrapolate.
			float r1 = range_1_max-range_1_min;
			float v1 = (value_1 - range_1_min)/r1;
			float v2 = v1*(range_2_max-range_2_min) + range_2_min;
			return v2;
		}
		/// <summary>
		/// Linear blend: a b_weight of 0 returns a, 1 returns b, and 0.25 gives three quarters a.
		/// </summary>
		public float WeightedAverage(float a,float b,float b_weight)
		{
			return a*(1f-b_weight)+b*b_weight;
		}
		/// <summary>
		/// The float Random.Range can return 1, but the test f &lt; 0.5 still splits the range in
		/// half.
		/// </summary>
		public bool RandomBool()
		{
			float f = UnityEngine.Random.Range(0f,1f);
			return f<0.5f;
		}
		/// <summary>
		/// Uniform random direction, built by passing a random angle through AngleToVector.
		/// </summary>
		public Vector2 RandomUnitVector()
		{
			float a360 = UnityEngine.Random.Range(0f,DEGREES_360);
			return AngleToVector(a360);
		}
		/// <summary>
		/// Angle 0 gives (0, −1) and π/2 gives (1, 0); the vector turns from −y toward +x as the
		/// angle grows.
		/// </summary>
		public Vector2 AngleToVector(float angle)
		{
			Vector2 vector = Vector2.zero;
			vector.x = Mathf.Sin(angle);
			vector.y = -Mathf.Cos(angle);
			return vector;
		}
		/// <summary>
		/// Computes Atan2(−x, y), so (0, 1) gives 0 and (1, 0) gives −π/2.
		/// </summary>
		public float VectorToAngle(Vector2 vec)
		{
			return Mathf.Atan2(-vec.x,vec.y);
		}
		public float PointDistance(Vector2 vec1,Vector2 vec2)
		{
			Vector2 vd = Vector2.zero;
			vd.x = vec1.x-vec2.x;
			vd.y = vec1.y-vec2.y;
			return vd.magnitude;
		}
		/// <summary>
		/// Angle of vec1 − vec2 with y negated, so a difference of (0, 1) gives −π/2.
		/// </summary>
		public float PointDirection(Vector2 vec1,Vector2 vec2)
		{
			Vector2 vd;
			vd.x = vec1.x-vec2.x;
			vd.y = vec1.y-vec2.y;
			return Mathf.Atan2(-vd.y,vd.x);
		}
		/// <summary>
		/// Wraps an angle into −π..π. C#'s % keeps the sign of the dividend, so 4 becomes about
		/// −2.28 and −7 becomes about −0.72.
		/// </summary>
		public float ClampAngle(float a1)
		{
			float ad = a1 % DEGREES_360;
			if (ad > DEGREES_180) {
				ad -= DEGREES_360;
			}
			else if (ad < -DEGREES_180) {
				ad += DEGREES_360;
			}
			return ad;
		}
		/// <summary>
		/// Signed turn from a1 to a2, kept within ±π. Example: for a1 = 3 and a2 = −3, the direct
		/// difference of −6 is too large, so a1 shifts to 3 − 2π ≈ −3.28 and the result is about
		/// +0.28.
		/// </summary>
		public float AngleDiff(float a1,float a2)
		{
			float d1 = ClampAngle(a1);
			float d2 = ClampAngle(a2);
			float a = d2 - d1;
			if(Mathf.Abs(a)<DEGREES_180)
				return a;
			
			if (d1 > d2) {
				d1 -= DEGREES_360;
			}
			else {
				d1 += DEGREES_360;
			}
			a = d2 - d1;
			return a;
		}
		//***********************************************
		//***STRING STUFF ***********************************
		//***********************************************
		public string BoolCount(bool[] b)
		{
			int a = 0;
			for(int i=0;i<b.Length;i++)
			{
				if(b[i]==true)
					a++;
			}
			return a.ToString();
		}
		/// <summary>
		/// Truncates rather than rounds, so 3.47 gives "3.4".
		/// </summary>
		public string FloatToString1Decimal(float t)
		{
			int d = (int)(t*10f);
			return (d/10).ToString()+"."+(d%10);
		}
		public string FloatToString0Decimal(float t)
		{
			return ((int)t).ToString();
		}
		public string FloatToString2Decimal(float t)
		{
			int d = (int)(t*100f);
			int d2 = d%100;
			return (d/100).ToString()+"."+(d2<10 ? "0" : "" ) + d2.ToString();
		}
		/// <summary>
		/// Formats a count of hundredths, so 9550 gives "95.50". The 0.0001 nudges the float up so
		/// that multiplying back by 100 does not land just below the whole number and lose a
		/// hundredth when truncated.
		/// </summary>
		public string LongTo2Decimal(long t)
		{
			float d = t*0.01f + 0.0001f;
			return FloatToString2Decimal(d);
		}
		/// <summary>
		/// Groups digits by thousands with commas: 1234567 gives "1,234,567" and 1005 gives
		/// "1,005". Values under 1000, including negatives, use plain ToString.
		/// </summary>
		public string ConvertToScore(long i)
		{
			string s = string.Empty;
			if(i>=1000000000)
			{
				s = ((i-i%1000000000)/1000000000).ToString();
				s+=",";
				s+= PadThousandString((i%1000000000 - i%1000000)/1000000);
				s+=",";
				s+= PadThousandString((i%1000000 - i%1000)/1000);
				s+=",";
				s+= PadThousandString(i%1000);
				return s;
			}
			else if(i>=1000000)
			{
				s = ((i-i%1000000)/1000000).ToString();
				s+=",";
				s+= PadThousandString((i%1000000 - i%1000)/1000);
				s+=",";
				s+= PadThousandString(i%1000);
				return s;
			}
			else if(i>=1000)
			{
				s = ((i-i%1000)/1000).ToString();
				s+=",";
				s+= PadThousandString(i%1000);
				return s;
			}
			return i.ToString();
		}
		/// <summary>
		/// Left-pads a group after a comma to three digits: 5 becomes "005" and 34 becomes "034".
		/// </summary>
		public string PadThousandString(long i)
		{
			if(i>=100)
				return i.ToString();
			else if (i>=10)
				return "0"+i.ToString();
			else
				return "00"+i.ToString();
		}
		public string GetPowerName(int p)
		{
			switch(p)
			{
			case (int)PowerType.SLOW: return "SLOW";
			case (int)PowerType.DESOLO: return "SOLO";
			case (int)PowerType.SCRAMBLE: return "REMIX";
			case (int)PowerType.DESATURATE: return "DUET";
			case (int)PowerType.COLOR_BLAST: return "BLAST";
			case (int)PowerType.CHOPPER: return "CHOP";
			}
			return "ERROR";
		}
		public string GetModeName(int idx)
		{
			switch(idx)
			{
			case (int)GameMode.THINK: return "THINK";
			case (int)GameMode.REACT: return "REACT";
			case (int)GameMode.CRUSH: return "CRUSH";
			}
			return "ERROR";
		}
		/// <summary>
		/// These labels cover the option values in range. Unlisted values fall back to the lowest
		/// label: OFF, NONE, COMBO ONLY, NOTHING or DOWN.
		/// </summary>
		public string VolumeString(int vol)
		{
			switch(vol)
			{
			case 0: return "OFF";
			case 1: return "LOW";
			case 2: return "MED";
			case 3: return "HIGH";
			case 4: return "MAX";
			}
			return "OFF";
		}
		public string GetAngleString(int idx)
		{
			switch(idx)
			{
			default: return "NONE";
			case 1: return "LOW";
			case 2: return "MED";
			case 3: return "HIGH";
			case 4: return "MAX";
			}
		}
		public string GetOverlayString(int idx)
		{
			switch(idx)
			{
			default: return "COMBO ONLY";
			case 1: return "MEDIUM";
			case 2: return "LARGE";
			}
		}
		public string Get2TouchString(int idx)
		{
			switch(idx)
			{
			default: return "NOTHING";
			case 0: return "NOTHING";
			case 1: return "USE POWER";
			}
		}
		
		public string GetSpinString(int idx)
		{
			switch(idx)
			{
			default: return "DOWN";
			case 1: return "RIGHT";
			case 2: return "UP";
			case 3: return "LEFT";
			}
		}
		
		//***************************************************************
		//*** INPUT *********************************************************
		//***************************************************************
		public void InitInput()
		{
			screen_size = new Vector2(Screen.width,Screen.height);
		}
		/// <summary>
		/// Polls only the first touch each frame. touch_frames counts consecutive held frames; on
		/// the first frame without a touch, touch_up is set once and the count clears. While the
		/// touch is held, a ray through it is cast at game_manager.box, and the hit becomes
		/// mouse_position with y negated around SCREEN_CENTER. A miss leaves the last position.
		/// </summary>
		public void UpdateInput()
		{
			touch_up = false;
			if(Input.touchCount>0)
			{
				Touch t = Input.GetTouch(0);
				
				touch_frames++;
				raw_touch_pos = t.position;
			}
			else
			{
				if(touch_frames>0)
				{
					touch_up = true;
				}
				else
				{
					// This only happens when there was no touch on the previous frame either. The
					// release frame therefore keeps the final position, which the release-time
					// pick uses.
					mouse_position = Vector2.up * 1000f;
				}
				touch_frames = 0;
				raw_touch_pos = Vector2.up*-1000f;
			}
			if(touch_frames > 0)
			{
				Ray ray = Camera.main.ScreenPointToRay(raw_touch_pos);
				if(game_manager.box.Raycast(ray, out raycast_hit, float.PositiveInfinity))
				{
					mouse_position.x = SCREEN_CENTER.x + raycast_hit.point.x;
					mouse_position.y = SCREEN_CENTER.y - raycast_hit.point.y;
				}
			}
		}
		/// <summary>
		/// Clears the press counters and selections and moves the pointer away from any cell. Each
		/// screen's INIT step calls this so a press carried over from the previous screen cannot
		/// select anything.
		/// </summary>
		public void ResetInput()
		{
			mouse_frames = 0;
			touch_frames = 0;
			mouse_position = Vector2.up*1000;
			mouse_menu_selection = -1;
			menu_selection = -1;
		}
		public bool ShouldHighlight()
		{
			if(Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On Mobile devices we don't highlight until the user is actively pressing on something
				return this.InputPressing();
			}
			else
			{
				return true;
			}
		}
		public bool InputPressing()
		{
			if(mouse_frames>0 || touch_frames>0)
				return true;
			
			return false;
		}
		/// <summary>
		/// True only on the first frame of a press.
		/// </summary>
		public bool InputPressed()
		{
			if(mouse_frames==1 || touch_frames == 1)
				return true;
			
			return false;
		}
		/// <summary>
		/// True on the frame a press ends. Escape also counts as a completed press and forces
		/// menu_selection to 9, which each screen maps to its leave, pause or resume action.
		/// </summary>
		public bool InputPressComplete()
		{
			if(mouse_up==true || touch_up == true)
				return true;

			if(Input.GetKeyDown(KeyCode.Escape)==true)
			{
				menu_selection=9;
				return true;
			}

			return false;
		}
		public bool PressingShift()
		{
			if(Input.GetKey(KeyCode.LeftShift)==true || Input.GetKey(KeyCode.RightShift)==true)
				return true;
			
			return false;
		}
		
		public bool PressingControl()
		{
			if(Input.GetKey(KeyCode.LeftControl)==true || Input.GetKey(KeyCode.RightControl)==true)
				return true;
			
			return false;
		}
		
		
		public bool PressingAlt()
		{
			if(Input.GetKey(KeyCode.LeftAlt) == true || Input.GetKey(KeyCode.RightAlt)==true)
				return true;
			
			return false;
		}
		
		public bool PressingEnter()
		{
			if(Input.GetKey(KeyCode.Return)==true)
				return true;
			
			return false;
		}
		
		public bool PressingSpace()
		{
			if(Input.GetKey(KeyCode.Space)==true)
				return true;
			
			return false;
		}
		
		public bool PressingEscape()
		{
			if(Input.GetKey(KeyCode.Escape)==true)
				return true;
			
			return false;
		}
		
		/// <summary>
		/// True when none of Shift, Alt, Control, Space, Escape or Enter is held.
		/// </summary>
		public bool PressingNothing()
		{
			if(PressingShift()==false && PressingAlt()==false && PressingControl()==false && PressingSpace()==false && PressingEscape()==false && PressingEnter()==false)
				return true;
			
			return false;
		}
		public bool GameCenterActive()
		{

			return false;
		}
		/// <summary>
		/// Puts the game on the main menu at its INIT step, with the camera centered and the game
		/// unpaused. Both game_state and next_game_state are set so the first Update does not
		/// switch away.
		/// </summary>
		public void Initialize()
		{
			state_timer = 0f;

			sub_state = (int)MenuState.INIT;


			camera.InitializeCamera(SCREEN_CENTER,1f);
			game_manager.main_camera.camera.backgroundColor = C_ui_bg0;

			game_state = next_game_state = GameState.GS_MAIN_MENU;
			paused = false;
		}
		/// <summary>
		/// One frame of logic: adopt the requested screen, clamp the frame time, poll input, ease
		/// the slow-motion and game-over filters, run the current screen's handler, then follow
		/// device orientation.
		/// </summary>
		public void Update()
		{
			game_state = next_game_state;

			FRAMETIME_ACTUAL = Time.deltaTime;
			FRAMETIME_ACTUAL = Mathf.Clamp(FRAMETIME_ACTUAL,FRAMETIME_MIN,FRAMETIME_MAX);
			FRAMETIME_RATIO = FRAMETIME_ACTUAL/FRAMETIME_MIN;

			UpdateInput();

			// Counts the popup queue down in real time so staggered popups start on schedule.
			achieve_timer = Mathf.Max(0f,achieve_timer - FRAMETIME_ACTUAL);

			//*********** SLOW DOWN TIME ***************************
			if(game_state!=GameState.GS_GAMEPLAY || sub_state == (int)GameplayState.GAMEOVER_MENU || sub_state == (int)GameplayState.GAMEOVER )
			{
				// Outside active play and during game over, slow motion wears off at 3 per second,
				// so it recovers fully from 0 in about 0.33 s. This method does not raise the
				// factor during play.
				slow_down_factor = Mathf.Min(1f,slow_down_factor + FRAMETIME_ACTUAL*3f);
			}
			if(game_state == GameState.GS_GAMEPLAY && (sub_state == (int)GameplayState.GAMEOVER_MENU || sub_state == (int)GameplayState.GAMEOVER ))
			{
				// game_over_filter rises at 1 per second during game over and falls at 2 per
				// second otherwise.
				game_over_filter = Mathf.Min(1f,game_over_filter + FRAMETIME_ACTUAL*1f);
			}
			else
			{
				game_over_filter = Mathf.Max(0f,game_over_filter - FRAMETIME_ACTUAL*2f);
			}
			// The music filter follows whichever effect is stronger. Full slow motion gives 1,
			// while a full game-over filter gives only 0.25.
			audio.AdjustMusicFilter(Mathf.Max(1f-slow_down_factor,game_over_filter*0.25f));

			//*******************************

			switch(game_state)
			{
			case GameState.GS_MAIN_MENU: 
				MainMenuUpdate();
				break;
			case GameState.GS_OPTIONS: 
				OptionsUpdate();
				break;
			case GameState.GS_LEVELS: 
				LevelsUpdate();
				break;
			case GameState.GS_POWER_PICK:
				PowerPickUpdate();
				break;
			case GameState.GS_STATS: 
				StatsUpdate();
				break;
			case GameState.GS_MORE_GAMES: 
				MoreGamesUpdate();
				break;
			case GameState.GS_GAMEPLAY:
				GameplayUpdate();
				break;
			}

			int old_spin = spin;
			// Portrait maps to 0, LandscapeLeft to 1, PortraitUpsideDown to 2 and LandscapeRight
			// to 3. Face-up, face-down and unknown readings keep the previous spin.
			if(Input.deviceOrientation == DeviceOrientation.Portrait)
			{
				spin = 0;
			}
			else if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown)
			{
				spin = 2;
			}
			else if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft)
			{ 
				spin = 1;
			}
			else if (Input.deviceOrientation == DeviceOrientation.LandscapeRight)
			{
				spin = 3;
			}
			// When unlocked, option_spin follows the device and UpdateSpin applies it. When
			// locked, UpdateSpin returns without changing anything.
			if(old_spin!=spin)
			{
				if(option_lock==false)
					option_spin = spin;
				
				UpdateSpin();
			}

			// Editor-only shortcuts: A raises three achievement popups, and Space saves a
			// screenshot at twice the resolution.
			if(Application.isEditor)
			{
				if(Input.GetKeyDown(KeyCode.A)==true)
				{
					NewAchievement(achievements.achieve_names[(int)AchieveType.POWERS_5_EACH],(int)AchieveType.POWERS_5_EACH);
					NewAchievement(achievements.achieve_names[(int)AchieveType.MODES_20_EACH],(int)AchieveType.MODES_20_EACH);
					NewAchievement(achievements.achieve_names[(int)AchieveType.COMBO_30],(int)AchieveType.COMBO_30);
				}
				if(Input.GetKeyDown(KeyCode.Space)==true)
				{
					Application.CaptureScreenshot("Screenshots/CRUSH_"+Time.frameCount.ToString()+".png",2);
				}
			}
		}
		/// <summary>
		/// While a press is held, or on the release frame, copies mouse_menu_selection into
		/// menu_selection and clears the candidate, so the candidate must be set again before the
		/// next call. A change to a real item plays the highlight cue and returns true. With no
		/// press, both values are cleared.
		/// </summary>
		public bool MouseSelectUpdate()
		{
			if(InputPressing() || touch_up == true || mouse_up == true)
			{
				int old_sel = menu_selection;
				menu_selection = mouse_menu_selection;
				mouse_menu_selection = -1;
				if(old_sel!=menu_selection && menu_selection!=-1)
				{
					audio.PlayCue((int)SoundCue.HIGHLIGHT);
					return true;
				}
			}
			else
			{
				menu_selection = -1;
				mouse_menu_selection = -1;
			}
			return false;
		}
		/// <summary>
		/// Main menu steps. INIT builds the menu and starts the menu music. MAIN acts on released
		/// items: 0 levels, 1 options, 2 more games, 3 stats, 9 the quit prompt, 10 and 11 the
		/// color scheme. The four transition steps wait FADE_TIME, then switch screen with
		/// sub_state back at INIT. THANKS quits on 0 or returns on 9.
		/// </summary>
		public void MainMenuUpdate()
		{
			// Selection is tracked only on the steps that take input, so touches during
			// transitions are ignored.
			if(sub_state==(int)MenuState.MAIN || sub_state == (int)MenuState.THANKS)
			{
				MouseSelectUpdate();
			}


			Vector2 center = SCREEN_CENTER;

			state_timer+=FRAMETIME_ACTUAL;
			switch(sub_state)
			{
			case (int)MenuState.INIT:
				ResetInput();
				ui_manager[(int)UILayer.TOP].CreateUIElement(center,4000,UIElementType.MAIN_MENU);
				sub_state = (int)MenuState.MAIN;
				state_timer = 0f;
				menu_selection = -1;
				PlayMusicTrack((int)MusicClip.MENU);
				break;
			case (int)MenuState.MAIN:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 0:
						sub_state = (int)MenuState.PLAY_LEVELS;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 1:
						sub_state = (int)MenuState.OPTIONS;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 2:
						sub_state = (int)MenuState.MORE_GAMES;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 3:
						sub_state = (int)MenuState.HIGH_SCORES;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 9:
						sub_state = (int)MenuState.THANKS;
						audio.PlayCue((int)SoundCue.BACK);
						break;
					case 10:
						PreviousColor();
						audio.PlayCue((int)SoundCue.COLOR);
						break;
					case 11:
						NextColor();
						audio.PlayCue((int)SoundCue.COLOR);
						break;
					}
				}
				break;
			case (int)MenuState.PLAY_LEVELS:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)MenuState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_LEVELS;
				}
				break;
			case (int)MenuState.OPTIONS:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)MenuState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_OPTIONS;
				}
				break;
			case (int)MenuState.MORE_GAMES:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)MenuState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_MORE_GAMES;
				}
				break;
			case (int)MenuState.HIGH_SCORES:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)MenuState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_STATS;
				}
				break;
			case (int)MenuState.THANKS:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 9:
						ResetInput();
						sub_state = (int)MenuState.MAIN;
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 0:
						sub_state = (int)MenuState.QUIT_OUT;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						// Saves before quitting so options and stats persist.
						SaveToDevice();
						Application.Quit();
						audio.PlayCue((int)SoundCue.BACK);
						break;
					}
				}
				break;
			}
			// Every menu screen ends its frame with MenuUpdate, so the camera, UI and background
			// keep animating during transitions.
			MenuUpdate();
		}
		/// <summary>
		/// Cycles the scheme 0→1→2→0. PreviousColor adds 2 instead of subtracting 1 so the % 3
		/// result stays non-negative.
		/// </summary>
		public void NextColor()
		{
			scheme_color = (scheme_color+1)%3;

			scheme_next = (scheme_color+1)%3;
			scheme_prev = (scheme_color+2)%3;
			SetColor(scheme_color);
		}
		public void PreviousColor()
		{
			scheme_color = (scheme_color+2)%3;
			
			scheme_next = (scheme_color+1)%3;
			scheme_prev = (scheme_color+2)%3;
			SetColor(scheme_color);
		}
		/// <summary>
		/// Options screen: each item cycles one option and applies it at once. Leaving returns to
		/// gameplay when paused, restoring the saved gameplay step and timer and rebuilding the
		/// pause menu; otherwise it returns to the main menu.
		/// </summary>
		public void OptionsUpdate()
		{
			if(sub_state==(int)OptionState.MENU || sub_state==(int)OptionState.CREDITS )
			{
				MouseSelectUpdate();
			}


			Vector2 center = SCREEN_CENTER;
			
			state_timer+=FRAMETIME_ACTUAL;
			switch(sub_state)
			{
			case (int)OptionState.INIT:
				ResetInput();
				ui_manager[(int)UILayer.TOP].CreateUIElement(center,4000,UIElementType.OPTIONS);
				sub_state = (int)OptionState.MENU;
				state_timer = 0f;
				menu_selection = -1;
				break;
			case (int)OptionState.MENU:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 0:
						// The volumes cycle through 0–4 to match the five-entry tables that
						// ResetSound indexes. The current track is played again after the change.
						option_volume_music = (option_volume_music+1) % 5;
						ResetSound();
						audio.PlayCurrentTrack();
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 1:
						option_volume_sfx = (option_volume_sfx+1) % 5;
						ResetSound();
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 2:
						// Angles 0–2 map to camera angles 1–3.
						option_angle = (option_angle+1)%3;
						game_manager.main_camera.SetCameraAngle(option_angle+1);
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 3:
						sub_state = (int)OptionState.CREDITS;
						menu_selection = -1;
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 4:
						option_spin = (option_spin+1)%4;
						
						// Forced so the chosen orientation applies even while rotation is locked.
						UpdateSpin(true);
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 5:
						// Unlocking snaps the option to the device's current orientation.
						option_lock = !option_lock;
						if(option_lock==false)
						{
							option_spin = spin;
							UpdateSpin(false);
						}
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 6:
						option_overlay = (option_overlay+1)%3;
						
						UpdateOverlay();
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 7:
						option_2touch = (option_2touch+1)%2;
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 9:
						sub_state = (int)OptionState.TRANSITION;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.BACK);
						break;
					}
				}
				break;
			case (int)OptionState.CREDITS:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 9:
						sub_state = (int)OptionState.MENU;
						menu_selection = -1;
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					}
				}
				break;
			case (int)OptionState.TRANSITION:
				if(paused==true)
				{
					if(state_timer>FADE_TIME)
					{
						// Gameplay resumes the step and timer that PauseMenu's OUT_OPTIONS saved.
						// The game stays paused, and pause_state INIT rebuilds the pause menu.
						sub_state = old_sub_state;
						state_timer = old_state_timer;
						next_game_state = GameState.GS_GAMEPLAY;
						pause_timer = 0f;
						pause_state = (int)PauseState.INIT;
					}
				}
				else
				{
					if(state_timer>FADE_TIME)
					{
						sub_state = (int)OptionState.INIT;
						state_timer = 0f;
						next_game_state = GameState.GS_MAIN_MENU;
					}
				}
				break;
			}
			MenuUpdate();
		}
		/// <summary>
		/// Sets the magnifier zoom from option_overlay: medium is 1.1 on tablets and 1.3 otherwise,
		/// large is 1.6 or 1.9, and combo-only is 0, which shrinks the magnifier quads to nothing.
		/// </summary>
		public void UpdateOverlay()
		{
		  switch(option_overlay)
			{
			case 1:
					O_ZOOM = game_manager.tablet ? 1.1f : 1.3f;
					break;
			case 2:
					O_ZOOM = game_manager.tablet ? 1.6f : 1.9f;
					break;
			default:
				O_ZOOM = 0f;
				break;
			}
		}
		/// <summary>
		/// Applies option_spin to the rotation flags, the shadow direction and the status bar,
		/// unless rotation is locked; force applies it regardless.
		/// </summary>
		public void UpdateSpin(bool force = false)
		{

			if(option_lock==false || force==true)
			{
				rot_180 = (option_spin > 1);
				rot_90 = (option_spin == 1 || option_spin==3);
				switch(option_spin)
				{ 
				case 0:
					shdw_pos = Vector2.up;
					break;
				case 1:
					shdw_pos = -Vector2.right;
					break;
				case 2:
					shdw_pos = -Vector2.up;
					break;
				case 3:
					shdw_pos = Vector2.right;
					break;
				}
				OrientChange.changeStatusBarOrient(option_spin);
			}
		}
		public string GetModeGCName()
		{
			switch(game_mode)
			{
				case (int)GameMode.REACT: return "REACT_TIME_C";
				case (int)GameMode.CRUSH: return "CRUSH_BLOCKS_C";
				default: return "THINK_BLOCKS_C";
			}
		}
		/// <summary>
		/// Mode select: 0–2 choose THINK, REACT or CRUSH, 7 toggles the top-ten view, 8 moves on to
		/// power selection and 9 returns to the main menu. Item 6 only plays a cue.
		/// </summary>
		public void LevelsUpdate()
		{
			if(sub_state == (int)LevelsState.MENU)
			{
				MouseSelectUpdate();
			}
			Vector2 center = SCREEN_CENTER;
			state_timer += FRAMETIME_ACTUAL;
			switch(sub_state)
			{
			case (int)LevelsState.INIT:
				ResetInput();
				
				ui_manager[(int)UILayer.TOP].CreateUIElement(center,4000,UIElementType.LEVELS);
				sub_state = (int)LevelsState.MENU;
				state_timer = 0f;
				menu_selection = -1;
				PlayMusicTrack((int)MusicClip.MENU);
				break;
			case (int)LevelsState.MENU:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 0:
						game_mode=(int)GameMode.THINK;
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 1:
						game_mode=(int)GameMode.REACT;
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 2:
						game_mode=(int)GameMode.CRUSH;
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 6:
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 7:
						show_top10=!show_top10;
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 8:
						sub_state = (int)LevelsState.PLAY_POWER_CHOSE;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 9:
						sub_state = (int)LevelsState.TRANSITION;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.BACK);
						break;
					}
				}
				break;
			case (int)LevelsState.PLAY_POWER_CHOSE:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)LevelsState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_POWER_PICK;
				}
				break;
			case (int)LevelsState.TRANSITION:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)LevelsState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_MAIN_MENU;
				}
				break;
			}
			MenuUpdate();
		}
		/// <summary>
		/// Looks up the first-use charge for the selected power in the current mode's table. THINK
		/// and any unlisted mode use power_require0; power 4, for example, needs 2250 there and
		/// 1750 in the other two modes.
		/// </summary>
		public void SetPowerRequired()
		{
			switch(game_mode)
			{
			case (int)GameMode.REACT:
				power_required = power_require1[power_selected];
				break;
			case (int)GameMode.CRUSH:
				power_required = power_require2[power_selected];
				break;
			default:
				power_required = power_require0[power_selected];
				break;
			}
		}
		/// <summary>
		/// Power selection: 0–5 pick a power, 8 starts play and begins fading the menu music, and 9
		/// returns to mode select.
		/// </summary>
		public void PowerPickUpdate()
		{
			if(sub_state == (int)PowerState.MENU)
			{
				MouseSelectUpdate();
			}

			Vector2 center = SCREEN_CENTER;
			state_timer += FRAMETIME_ACTUAL;
			switch(sub_state)
			{
			case (int)PowerState.INIT:
				ResetInput();
				ui_manager[(int)UILayer.TOP].CreateUIElement(center,4000,UIElementType.POWER_PICK);
				sub_state = (int)PowerState.MENU;
				state_timer = 0f;
				menu_selection = -1;
				break;
			case (int)PowerState.MENU:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 0:
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
						power_selected = menu_selection;
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 8:
						sub_state = (int)PowerState.PLAY;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						// The fade runs during the 0.5 s transition. If the music is silent by
						// gameplay INIT, PlayGameplayMusic starts its track directly; otherwise
						// PlayMusicTrack queues it behind the fade.
						MusicFadeOut();
						break;
					case 9:
						sub_state = (int)PowerState.TRANSITION;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.BACK);
						break;
					}
				}
				break;
			case (int)PowerState.PLAY:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)PowerState.INIT;
					state_timer = 0f;
					next_game_state =GameState.GS_GAMEPLAY;
				}
				break;
			case (int)PowerState.TRANSITION:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)PowerState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_LEVELS;
				}
				break;
			}
			MenuUpdate();
		}
		/// <summary>
		/// Opens a store page for each of items 0–6 and leaves on 9. Leaving records the current
		/// MORE_GAMES_VERSION and clears the new flag, which persists on the next save.
		/// </summary>
		public void MoreGamesUpdate()
		{
			if(sub_state == (int)MoreGamesState.MENU)
			{
				MouseSelectUpdate();
			}

			Vector2 center = SCREEN_CENTER;
			state_timer += FRAMETIME_ACTUAL;
			switch(sub_state)
			{
			case (int)MoreGamesState.INIT:
				ResetInput();
				ui_manager[(int)UILayer.TOP].CreateUIElement(center,4000,UIElementType.MORE_GAMES);
				sub_state = (int)MoreGamesState.MENU;
				state_timer = 0f;
				menu_selection = -1;
				break;
			case (int)MoreGamesState.MENU:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 0:
						Application.OpenURL("market://details?id=com.example.game1");
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 1:
						Application.OpenURL("market://details?id=com.example.game2");
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 2:
						Application.OpenURL("market://details?id=com.example.game3");
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 3:
						Application.OpenURL("market://details?id=com.example.game4");
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 4:
						Application.OpenURL("http://play.google.com/store/apps/developer?id=ExampleStudio");
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 6:
						Application.OpenURL("market://details?id=com.example.game5");
						audio.PlayCue((int)SoundCue.NAV);
						break;

					case 5:
						Application.OpenURL("market://details?id=com.example.game6");
						audio.PlayCue((int)SoundCue.NAV);
						break;
					case 9:
						sub_state = (int)MoreGamesState.TRANSITION;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.BACK);
						break;
					}
				}
				break;
			case (int)MoreGamesState.TRANSITION:
				if(state_timer > FADE_TIME)
				{
					more_games_version = MORE_GAMES_VERSION;
					more_games_new = false;
					sub_state = (int)MoreGamesState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_MAIN_MENU;
				}
				break;
			}
			MenuUpdate();
		}
		/// <summary>
		/// Stats screen: only 9, back, is handled.
		/// </summary>
		public void StatsUpdate()
		{
			if(sub_state == (int)StatsState.MENU)
			{
				MouseSelectUpdate();
			}
			Vector2 center = SCREEN_CENTER;
			state_timer += FRAMETIME_ACTUAL;
			switch(sub_state)
			{
			case (int)StatsState.INIT:
				ResetInput();
				
				ui_manager[(int)UILayer.TOP].CreateUIElement(center,4000,UIElementType.STATS);
				sub_state = (int)StatsState.MENU;
				state_timer = 0f;
				menu_selection = -1;
				break;
			case (int)StatsState.MENU:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 9:
						sub_state = (int)StatsState.TRANSITION;
						state_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.BACK);
						break;
					}
				}
				break;
			case (int)StatsState.TRANSITION:
				if(state_timer > FADE_TIME)
				{
					sub_state = (int)StatsState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_MAIN_MENU;
				}
				break;
			}
			MenuUpdate();
		}
		
		public void MenuUpdate()
		{
			// Make sure to update all menu elements
			camera.Update();

			ui_manager[(int)UILayer.BACK].Update(true);
			ui_manager[(int)UILayer.FRONT].Update(true);
			ui_manager[(int)UILayer.TOP].Update(true);
			BackgroundUpdate ();
		}
		public void DestroyAllUI()
		{
			ui_manager[(int)UILayer.TOP].DestroyAll();
			ui_manager[(int)UILayer.FRONT].DestroyAll();
			ui_manager[(int)UILayer.BACK].DestroyAll();
		}
		/// <summary>
		/// Runs the play state machine when not paused. The flow is INIT, then READY (a 1 s
		/// slide-in), then READY_2 (picking), then GROW after each clear. SCRAMBLE and COLOR_CHOP
		/// are timed power steps, and GAMEOVER leads to GAMEOVER_MENU, then BONUS (replay) or
		/// RESTART (back to levels). Particles, UI and background update after the step. While
		/// paused only PauseMenu runs, so play timers stop.
		/// </summary>
		public void GameplayUpdate()
		{
			grid_scroll = 0;
			if(paused==false)
			{
				state_timer += FRAMETIME_ACTUAL;
				switch(sub_state)
				{
				case (int)GameplayState.INIT:
					ResetInput();
					ui_manager[(int)UILayer.BACK].CreateUIElement(Vector2.zero,4000,UIElementType.GRID_STATS);
					ui_manager[(int)UILayer.BACK].CreateUIElement(Vector2.zero,4500,UIElementType.POWERS);
					ui_manager[(int)UILayer.FRONT].CreateUIElement(Vector2.zero,1000,UIElementType.POPUP_DANGER);
					ui_manager[(int)UILayer.FRONT].CreateUIElement(Vector2.zero,4000,UIElementType.PAUSE_BUTTON);
					// The per-mode tuning must reach the grid before grid.Start.
					NEXT_GROWTH = mode_growth_min[game_mode];
					growth_remaining = 0f;
					grid.ACCEL_DEFAULT = mode_accel_min[game_mode];
					grid.ACCEL_MAX = mode_accel_max[game_mode];
					grid.ACCEL_TIME_INC = mode_accel_inc[game_mode];
					grid.Start();
					power_acquired = 0;
					SetPowerRequired();
					state_timer = 0f;
					sub_state = (int)GameplayState.READY;
					game_lost = false;
					power_ready = false;
					game_score = 0;
					game_destroyed = 0;
					game_actions = 0;
					game_time = 0f;
					bonus_xp_blocks = 0;
					bonus_xp_time = 0;
					game_big[0] = game_big[1] = game_big[2] = 0;
					fall_timer = FT_DEFAULT;
					power_destroyed = false;
					// The board starts slid out by 400 units, and READY brings it in.
					intro_slide = 1f;
					danger_level = 0f;
					PlayGameplayMusic();
					break;
				case (int)GameplayState.READY:
					// Eases from 1 at t = 0 to 0 at t = 1.
					intro_slide = Mathfx.Sinerp(0f,1f,1f-state_timer);
					if(state_timer >= 1f)
					{
						intro_slide = 0f;
						state_timer = 0f;
						sub_state = (int)GameplayState.READY_2;
						ui_manager[(int)UILayer.FRONT].CreateUIElement(Vector2.up*GRID_SZ*4.5f,5000,UIElementType.POPUP_MODE_START);
					}
					break;
				case (int)GameplayState.READY_2:
					grid.Update();
					// Copied every frame so the combo counter shows the live selection.
					grid_connect = grid.connect_count;
					grid_score = grid.connect_score;
					if(game_lost==false)
					{
						think_advance = false;
						MouseSelectUpdate();
						// A release that is not on a menu item picks the cell under the finger and
						// tries to clear its connected group.
						if(InputPressComplete()==true && menu_selection < 0)
						{
							if(menu_selection<0)
							{
								grid.PickCell(mouse_position);
								destroy_rainbow = false;
								if(grid.DestroyConnected(true) == true)
								{
									// Larger groups play louder cues. 10 blocks give volumes of
									// 0.6 and 0.15, and 40 or more give 1 and 0.9.
									float vol1 = Mathf.Clamp01(0.05f*grid.connect_count + 0.1f);
									float vol2 = Mathf.Clamp01(0.025f*grid.connect_count - 0.1f);
									Debug.Log("COMBO VOL: "+FloatToString2Decimal(vol1)+"/"+FloatToString2Decimal(vol2));
									audio.PlayCueVolume((int)SoundCue.COMBO,vol1);
									audio.PlayCueVolume((int)SoundCue.DESTROY,vol2);
									audio.PlayCuePitched((int)SoundCue.COMBO,1f,vol2*0.7f+vol1*0.3f);
									
									// Growth after a clear is scaled by slow motion, so at a
									// factor of 0 the board does not grow. NEXT_GROWTH then steps
									// toward its cap: THINK goes 1.2, 1.205 and so on, reaching
									// 2.1 after 180 clears.
									growth_remaining = NEXT_GROWTH * slow_down_factor;
									NEXT_GROWTH = Mathf.Min(NEXT_GROWTH+mode_growth_inc[game_mode],mode_growth_max[game_mode]);
									sub_state = (int)GameplayState.GROW;
									state_timer = 0f;
									// Announced once per charge, because power_ready stays true
									// until UsePower clears it.
									if(power_required <= power_acquired && power_ready==false)
									{
										power_ready = true;
										if(power_destroyed==false)
										{
											audio.PlayCue((int)SoundCue.POWER_READY);
											ui_manager[(int)UILayer.FRONT].CreateUIElement(Vector2.up*GRID_SZ*4.5f,5000,UIElementType.POPUP_POWER_READY);
										}
									}
								}
								else
								{
									grid.SelectNothing();
								}
							}
						}
						else if(InputPressComplete()==true && menu_selection >-1)
						{
							// Item 0 uses the power and item 9 pauses.
							if(menu_selection == 0)
								UsePower();
							else if(menu_selection == 9)
							{
								paused = true;
								pause_state = (int)PauseState.INIT;
								pause_timer = 0f;
								audio.PlayCue((int)SoundCue.CONFIRM);
							}
						}
						else if(InputPressing()==true)
						{
							// While a press is held, the cell under the finger is picked every
							// frame to show its group. With two fingers and the option on,
							// UsePower is tried every frame, but it returns early once a use has
							// reset the charge.
							if(menu_selection == 8)
							{
								think_advance = true;
							}
							grid.PickCell(mouse_position);
							if(Input.touchCount>1 && option_2touch == 1)
							{
								UsePower();
							}
						}
					}
					else
					{
						// On a loss, the play UI is cleared and the game-over step begins; GROW
						// and COLOR_CHOP end a lost game the same way.
						ui_manager[(int)UILayer.BACK].DestroyAll();
						ui_manager[(int)UILayer.FRONT].DestroyAll();
						sub_state = (int)GameplayState.GAMEOVER;
						state_timer = 0f;
						grid.SelectNothing();
						audio.PlayCue((int)SoundCue.GAMEOVER);
						audio.PlayCuePitched((int)SoundCue.GAMEOVER,-0.5f,0.8f);
					}
					break;
				case (int)GameplayState.KILL_ROWS:
					break;
				case (int)GameplayState.GROW:
					grid.Update();
					if(game_lost==false)
					{
						// FallBack steps repeat while it reports work, each waiting 0.01 s less,
						// down to 0.03 s: 0.1, 0.09 and so on to 0.03. Leftover time carries into
						// the next wait. When FallBack reports no work, play returns to READY_2
						// and the wait resets.
						if(state_timer>=fall_timer)
						{
							if(grid.FallBack() == false)
							{
								sub_state = (int)GameplayState.READY_2;
								state_timer = 0f;
								fall_timer = FT_DEFAULT;
							}
							else
							{
								state_timer -= fall_timer;
								fall_timer = Mathf.Max(fall_timer-FT_STEP,FT_MIN);
							}
						}
					}
					else
					{
						ui_manager[(int)UILayer.BACK].DestroyAll();
						ui_manager[(int)UILayer.FRONT].DestroyAll();
						sub_state = (int)GameplayState.GAMEOVER;
						state_timer = 0f;
						audio.PlayCue((int)SoundCue.GAMEOVER);
						audio.PlayCuePitched((int)SoundCue.GAMEOVER,-0.5f,0.8f);
					}
					break;
				case (int)GameplayState.SCRAMBLE:
					// Scrambles one row every 0.03 s, counting up from row 0. It stops after
					// passing the tallest combined column or the last row, and GROW then settles
					// the board.
					if(state_timer >= SCRAMBLE_TIME)
					{
						grid.ScrambleRow(scramble_row);
						scramble_row++;
						state_timer = 0f;
						if(scramble_row>grid.tallest_combined || scramble_row>= Grid.ROWS)
						{
							sub_state = (int)GameplayState.GROW;
						}

					}
					break;
				case (int)GameplayState.COLOR_CHOP:
					grid.Update();
					if(game_lost==false)
					{
						// 25 chops, one every 0.03 s, take 0.75 s. If the power bar was destroyed
						// the board goes through GROW; otherwise play returns straight to picking.
						if(state_timer >= CHOP_TIME)
						{
							grid.DestroyTop(1);
							chop_count++;
							state_timer = 0f;
							if(chop_count >= CHOP_COUNT_MAX)
							{
								if(power_destroyed==true)
								{
									sub_state = (int)GameplayState.GROW;
									state_timer = 0f;
								}
								else
								{
									sub_state = (int)GameplayState.READY_2;
								}
							}
						}
					}
					else
					{
						ui_manager[(int)UILayer.BACK].DestroyAll();
						ui_manager[(int)UILayer.FRONT].DestroyAll();
						sub_state = (int)GameplayState.GAMEOVER;
						state_timer = 0f;
						audio.PlayCue((int)SoundCue.GAMEOVER);
						audio.PlayCuePitched((int)SoundCue.GAMEOVER,-0.5f,0.8f);
					}
					break;
				case (int)GameplayState.GAMEOVER:
					// KillRowsDown receives values from 0 to about 1.67 over the 1.5 s wait,
					// reaching 1 at 0.9 s.
					grid.KillRowsDown(state_timer/0.9f);
					danger_level = Mathf.Max(0f,danger_level - FRAMETIME_ACTUAL*0.5f);
					if(state_timer>1.5f)
					{
						bonus_base = game_score;
						bonus_big = game_big[0];
						bonus_destroyed = game_destroyed;
						bonus_time = game_time;
						// Block XP is score / 10 except in REACT, time XP is 10 per second except
						// in THINK, and CRUSH halves both. A CRUSH game of 3000 blocks in 95.5 s
						// gives 150 + 477 = 627 XP.
						if(game_mode!=(int)GameMode.REACT)
							bonus_xp_blocks = bonus_base/10;
						if(game_mode!=(int)GameMode.THINK)
							bonus_xp_time = (int)(bonus_time*10f);

						if(game_mode==(int)GameMode.CRUSH)
						{
							bonus_xp_blocks /= 2;
							bonus_xp_time /= 2;
						}
						AddXP(bonus_xp_blocks+bonus_xp_time);

						mode_blocks[game_mode]+=game_score;
						mode_time[game_mode]+=game_time;
						mode_played[game_mode]++;
						// The best values keep the larger number; a tie on blocks rewrites the
						// same value.
						best_blocks[game_mode] = ( best_blocks[game_mode] <= game_score ? game_score : best_blocks[game_mode]);
						best_time[game_mode] = ( best_time[game_mode] > game_time ? best_time[game_mode] : game_time);

						AddTimeAndBlocks(game_score,game_time);
						int count = 0;
						for(int i=0;i<3;i++)
						{
							if(mode_played[i]>=20)
							{
								count++;
							}
						}
						achievements.AchieveMax((int)AchieveType.MODES_20_EACH,count);
						achievements.AchieveMax((int)AchieveType.THINK_15000,best_blocks[(int)GameMode.THINK]);
						achievements.AchieveMax((int)AchieveType.CRUSH_15000,best_blocks[(int)GameMode.CRUSH]);
						// Times are passed to achievements in hundredths, so 95.5 s becomes 9550.
						achievements.AchieveMax((int)AchieveType.REACT_150,(long)(best_time[(int)GameMode.REACT]*100f));
						achievements.AchieveMax((int)AchieveType.CRUSH_150,(long)(best_time[(int)GameMode.CRUSH]*100f));
						SendGCScores();
						ui_manager[(int)UILayer.TOP].CreateUIElement(Vector2.zero,4000,UIElementType.GAME_OVER);
						sub_state = (int)GameplayState.GAMEOVER_MENU;
						danger_level = 0f;
					}
					break;
				case (int)GameplayState.GAMEOVER_MENU:
					MouseSelectUpdate();
					// 0 replays the mode through BONUS and 9 leaves through RESTART; both save
					// first. 10 and 11 change the color scheme.
					if(InputPressComplete()==true)
					{
						switch(menu_selection)
						{
						case 0:
							sub_state = (int)GameplayState.BONUS;
							state_timer = 0f;
							ui_manager[(int)UILayer.TOP].DestroyAll();
							grid.Clear();
							audio.PlayCue((int)SoundCue.CONFIRM);
							SaveToDevice();
							break;
						case 9:
							sub_state = (int)GameplayState.RESTART;
							state_timer = 0f;
							ui_manager[(int)UILayer.TOP].DestroyAll();
							grid.Clear();
							audio.PlayCue((int)SoundCue.BACK);
							MusicFadeOut();
							SaveToDevice();
							break;
						case 10:
							PreviousColor();
							audio.PlayCue((int)SoundCue.GAME);
							break;
						case 11:
							NextColor();
							audio.PlayCue((int)SoundCue.GAME);
							break;
						}
					}
					break;
				case (int)GameplayState.BONUS:
					// After 0.5 s, returns to INIT for another game of the same mode.
					if(state_timer>0.5f)
					{
						sub_state = (int)GameplayState.INIT;
					}
					break;
				case (int)GameplayState.RESTART:
					if(state_timer>0.5f)
					{
						sub_state = (int)GameplayState.INIT;
						next_game_state = GameState.GS_LEVELS;
					}
					break;
				}
				// Skipped while paused. PauseMenu's OUT_QUITING updates particles itself.
				ParticlesUpdate();
				ui_manager[(int)UILayer.BACK].Update(true);
				ui_manager[(int)UILayer.FRONT].Update(true);
				ui_manager[(int)UILayer.TOP].Update(true);
				BackgroundUpdate ();
			}
			else //PAUSED!
			{ 
				PauseMenu();
			}
		}
		/// <summary>
		/// Converts grid_scroll from cells to pixels, then updates both particle sets.
		/// </summary>
		public void ParticlesUpdate()
		{
			grid_scroll *= GRID_SZ;

			particle_bg.Update();
			particle_fg.Update();
		}
		/// <summary>
		/// Drops two particles from each column, at x = (j − 3) × 44 and y = 374, with random
		/// speeds, then shows the power-destroyed popup.
		/// </summary>
		public void PowerDeathEffects()
		{
			Vector2 pos = Vector2.up*GRID_SZ*8.5f;
			for(int j=0;j<Grid.COLS;j++)
			{
				pos.x = (j-3)*GRID_SZ;
				particle_bg.CreateSimpleDown(pos,(int)AtlasIndex.BOX_CORNER2,18f,-0.03f, C_ui_fg1,1f,UnityEngine.Random.Range(0.8f,1f), UnityEngine.Random.Range(-0.1f,-0.5f) );
				particle_bg.CreateSimpleDown(pos,(int)AtlasIndex.BOX_OUTLINE2,RGame.GRID_SZD,0f, C_ui_hi0,1f,UnityEngine.Random.Range(0.8f,1f), UnityEngine.Random.Range(-0.3f,-1f) );
			}
			ui_manager[(int)UILayer.FRONT].CreateUIElement(Vector2.up*GRID_SZ*4.5f,5000,UIElementType.POPUP_POWER_DESTROYED);
		}
		/// <summary>
		/// Fires the selected power if it is charged, clears the selection and resets the charge.
		/// The next requirement rises by 250 each time, so 1250 becomes 1500, then 1750. It then
		/// counts the powers used at least five times for the POWERS_5_EACH achievement.
		/// </summary>
		public void UsePower()
		{
			// This check also stops repeated calls: after a use, power_acquired is 0, which is
			// below any requirement.
			if(power_acquired<power_required)
				return;
			grid.SelectNothing();
			switch(power_selected)
			{
			case (int)PowerType.SLOW:
				PowerSlowDown();
				audio.PlayCue((int)SoundCue.POWER_SLOW_DOWN);
				break;
			case (int)PowerType.DESOLO:
				PowerDisconnects();
				audio.PlayCue((int)SoundCue.POWER_NO_CONNECTS);
				break;
			case (int)PowerType.SCRAMBLE:
				PowerScramble();
				audio.PlayCue((int)SoundCue.POWER_MIX_UP);
				break;
			case (int)PowerType.DESATURATE:
				PowerDesaturate();
				audio.PlayCue((int)SoundCue.POWER_DESATURATE);
				break;
			case (int)PowerType.COLOR_BLAST:
				PowerColorBlast();
				audio.PlayCue((int)SoundCue.POWER_COLOR_BLAST);
				break;
			case (int)PowerType.CHOPPER:
				PowerChopper();
				audio.PlayCue((int)SoundCue.POWER_CHOP);
				break;
			}
			power_used[power_selected]++;
			power_acquired = 0;
			power_required+=250;
			power_ready = false;
			long count = 0;
			for(int i=0;i<6;i++)
			{
				if(power_used[i] >= 5)
					count++;
			}
			achievements.AchieveMax((int)AchieveType.POWERS_5_EACH,count);
		}
		/// <summary>
		/// Stops growth after clears, since growth_remaining is scaled by this factor, and sets the
		/// music filter fully. Update restores the factor only outside active play.
		/// </summary>
		public void PowerSlowDown()
		{
			slow_down_factor = 0f;
			audio.AdjustMusicFilter(1f-slow_down_factor);
		}
		/// <summary>
		/// Hands off to the SCRAMBLE step, starting from row 0.
		/// </summary>
		public void PowerScramble()
		{
			scramble_row = 0;
			state_timer = 0f;
			sub_state = (int)GameplayState.SCRAMBLE;
		}
		public void PowerColorBlast()
		{
			// The int overload of Random.Range excludes its upper bound, so the color is 0, 1 or
			// 2.
			int idx = UnityEngine.Random.Range(0,3);
			grid.DestroyColor(idx);
			sub_state = (int)GameplayState.GROW;
			state_timer = 0f;
		}
		public void PowerDesaturate()
		{
			grid.Desaturate();
		}
		/// <summary>
		/// Hands off to COLOR_CHOP with the counter cleared.
		/// </summary>
		public void PowerChopper()
		{
			chop_count = 0;
			state_timer = 0f;
			sub_state = (int)GameplayState.COLOR_CHOP;
		}
		public void PowerDisconnects()
		{
			grid.MakeSomeSoloRainbow();
			grid.DestroyNoConnects();
			sub_state = (int)GameplayState.GROW;
			state_timer = 0f;
		}
		/// <summary>
		/// Keeps the three largest counts, largest first: [10, 7, 3] with 8 becomes [10, 8, 7]. A
		/// count equal to an entry goes below it.
		/// </summary>
		public void AddBig(int count)
		{
			if(count>game_big[0])
			{
				game_big[2] = game_big[1];
				game_big[1] = game_big[0];
				game_big[0] = count;
			}
			else if (count > game_big[1])
			{
				game_big[2] = game_big[1];
				game_big[1] = count;
			}
			else if (count > game_big[2])
			{
				game_big[2] = count;
			}
		}
		public void PlayGameplayMusic()
		{
			switch(game_mode)
			{
			case (int)GameMode.THINK:
				PlayMusicTrack((int)MusicClip.THINK);
				break;
			case (int)GameMode.REACT:
				PlayMusicTrack((int)MusicClip.REACT);
				break;
			case (int)GameMode.CRUSH:
				PlayMusicTrack((int)MusicClip.CRUSH);
				break;
			}
		}
		/// <summary>
		/// Pause overlay steps. INIT builds the pause UI unless one already exists, as when
		/// returning from options. MENU handles 9 resume, 1 quit to mode select, 2 options, and 10
		/// or 11 for color. Each OUT step waits FADE_TIME. Gameplay's sub_state is changed only
		/// when quitting.
		/// </summary>
		public void PauseMenu()
		{
			if(pause_state == (int)PauseState.MENU)
			{
				MouseSelectUpdate();
			}

			Vector2 center = SCREEN_CENTER;
			pause_timer += FRAMETIME_ACTUAL;
			switch(pause_state)
			{
			case (int)PauseState.INIT:
				if(ui_manager[(int)UILayer.TOP].TypeExists(UIElementType.PAUSE) == false)
				{
					ui_manager[(int)UILayer.TOP].CreateUIElement(center,7000,UIElementType.PAUSE);
				}
				pause_state = (int)PauseState.MENU;
				pause_timer = 0f;
				menu_selection = -1;
				break;
			case (int)PauseState.MENU:
				if(InputPressComplete()==true)
				{
					switch(menu_selection)
					{
					case 9:
						pause_state = (int)PauseState.OUT_PLAYING;
						pause_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 1:
						pause_state = (int)PauseState.OUT_QUITING;
						pause_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						ui_manager[(int)UILayer.BACK].DestroyAll();
						ui_manager[(int)UILayer.FRONT].DestroyAll();
						grid.Clear();
						audio.PlayCue((int)SoundCue.BACK);
						MusicFadeOut();
						break;
					case 2:
						pause_state = (int)PauseState.OUT_OPTIONS;
						pause_timer = 0f;
						ui_manager[(int)UILayer.TOP].DestroyAll();
						audio.PlayCue((int)SoundCue.CONFIRM);
						break;
					case 10:
						PreviousColor();
						audio.PlayCue((int)SoundCue.GAME);
						break;
					case 11:
						NextColor();
						audio.PlayCue((int)SoundCue.GAME);
						break;
					}
				}
				break;
			case (int)PauseState.OUT_PLAYING:
				if(pause_timer>FADE_TIME)
				{
					pause_state = (int)PauseState.INIT;
					paused = false;
				}
				break;
			case (int)PauseState.OUT_QUITING:
				// Particles keep moving while the board clears, since GameplayUpdate skips them
				// during pause.
				grid_scroll = 0f;
				ParticlesUpdate();
				if(pause_timer>FADE_TIME)
				{
					paused = false;
					pause_state = (int)PauseState.INIT;
					sub_state = (int)GameplayState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_LEVELS;
				}
				break;
			case (int)PauseState.OUT_OPTIONS:
				if(pause_timer>FADE_TIME)
				{
					// Gameplay's step and timer are saved so OptionsUpdate can restore them.
					// paused stays true for the whole visit.
					old_sub_state = sub_state;
					old_state_timer = state_timer;
					sub_state = (int)OptionState.INIT;
					state_timer = 0f;
					next_game_state = GameState.GS_OPTIONS;
				}
				break;
			}
			// Keeps the UI, camera and background running under the pause menu.
			MenuUpdate();
		}
		//***** BACKGROUND STUFF *********************************
		public void BackgroundUpdate()
		{
			// Runs once per frame from every screen: music queue, volume, camera and pulse.
			MaybePlayNextTrack ();

			// Music volume is the fade level times the lower of two caps. A full pause dim caps it
			// at 0.575, and danger 1 caps it at 0.875.
			audio.AdjustMusicVolume(music_fade_amt*Mathf.Min(pause_fade*0.5f+0.5f, 1f-danger_level*0.125f ));

			ResetSoundCounts();
			camera.Update();
			alternate_frame = !alternate_frame;

			if(paused==false)
			{
				// The pulse advances 0.1 × danger_level radians per frame, not per second, so at
				// danger 1 one throb takes about 63 frames. It freezes while paused.
				pulse = (pulse + 0.1f*danger_level)%DEGREES_360;
				pulse_out = 0.5f + 0.5f*Mathf.Sin(pulse);
			}
		}
		//************************************************************************
		//*** SAVE/LOAD PROC ***********************************************
		//************************************************************************
		public void LoadFromDevice()
		{
			// Reads each value under a short key and keeps the current value when the key is
			// absent; the keys must match those in SaveToDevice. Per-mode keys append the mode
			// digit, and top-ten keys append the mode and then the rank, so mode 0 rank 9 is XB09.
			// These stay unique because both parts are single digits.
			option_volume_music = LocalGetInt("OVM",option_volume_music);
			option_volume_sfx = LocalGetInt("OVS",option_volume_sfx);
			option_angle = LocalGetInt("OA",option_angle);
			option_lock = LocalGetBool("OL",option_lock);
			option_spin = LocalGetInt("OS",option_spin);
			option_overlay = LocalGetInt("OO",option_overlay);
			option_2touch = LocalGetInt("O2T",option_2touch);
			scheme_color = LocalGetInt("SC",scheme_color);
			more_games_version = LocalGetInt("MGV",more_games_version);

			game_xp = LocalGetInt("XP",game_xp);
			game_mode = LocalGetInt("GM",game_mode);
			power_selected = LocalGetInt("PS",power_selected);

			for(int i=0;i<(int)AchieveType.NUM_ACHIEVEMENTS;i++)
			{
				achievements.achieve_complete[i] = LocalGetBool("AC"+i.ToString(),achievements.achieve_complete[i]);
				// Stored as an int, so the value is cast on the way in and on the way out.
				achievements.achieve_value[i] = LocalGetInt("AV"+i.ToString(),(int)achievements.achieve_value[i]);
			}

			for(int i=0;i<3;i++)
			{
				best_blocks[i] = LocalGetInt("BB"+i.ToString(),best_blocks[i]);
				best_time[i] = LocalGetFloat("BT"+i.ToString(),best_time[i]);

				mode_blocks[i] = LocalGetLong("MB"+i.ToString(),mode_blocks[i]);
				mode_time[i] = LocalGetFloat("MT"+i.ToString(),mode_time[i]);
				mode_played[i] = LocalGetInt("MP"+i.ToString(),mode_played[i]);
			}
			for(int i=0;i<3;i++)
			{
				for(int j=0;j<10;j++)
				{
					blocks10[i,j] = LocalGetInt("XB"+i.ToString()+j.ToString(),blocks10[i,j]);
					time10[i,j] = LocalGetFloat("XT"+i.ToString()+j.ToString(),time10[i,j]);
				}
			}
			for(int i=0;i<6;i++)
			{
				power_used[i] = LocalGetInt("PU"+i.ToString(),power_used[i]);
			}
		}
		/// <summary>
		/// Reads the same non-option keys as the local load through the Cloud getters, passing the
		/// current values as defaults.
		/// </summary>
		public void LoadAndMergeCloud()
		{
			game_xp = CloudGetInt("XP",game_xp);
			for(int i=0;i<(int)AchieveType.NUM_ACHIEVEMENTS;i++)
			{
				achievements.achieve_complete[i] = CloudGetBool("AC"+i.ToString(),achievements.achieve_complete[i]);
				achievements.achieve_value[i] = CloudGetInt("AV"+i.ToString(),(int)achievements.achieve_value[i]);
			}
			
			for(int i=0;i<3;i++)
			{
				best_blocks[i] = CloudGetInt("BB"+i.ToString(),best_blocks[i]);
				best_time[i] = CloudGetFloat("BT"+i.ToString(),best_time[i]);
				
				mode_blocks[i] = CloudGetLong("MB"+i.ToString(),mode_blocks[i]);
				mode_time[i] = CloudGetFloat("MT"+i.ToString(),mode_time[i]);
				mode_played[i] = CloudGetInt("MP"+i.ToString(),mode_played[i]);
			}
			for(int i=0;i<3;i++)
			{
				for(int j=0;j<10;j++)
				{
					blocks10[i,j] = CloudGetInt("XB"+i.ToString()+j.ToString(),blocks10[i,j]);
					time10[i,j] = CloudGetFloat("XT"+i.ToString()+j.ToString(),time10[i,j]);
				}
			}
			for(int i=0;i<6;i++)
			{
				power_used[i] = CloudGetInt("PU"+i.ToString(),power_used[i]);
			}
		}
		/// <summary>
		/// Writes every persisted value under the keys that LoadFromDevice reads, then flushes. It
		/// is called when quitting from the main menu and when leaving a game over.
		/// </summary>
		public void SaveToDevice()
		{
			LocalSetInt("OVM",option_volume_music);
			LocalSetInt("OVS",option_volume_sfx);
			LocalSetInt("OA",option_angle);
			LocalSetBool("OL",option_lock);
			LocalSetInt("OS",option_spin);
			LocalSetInt("OO",option_overlay);
			LocalSetInt("O2T",option_2touch);
			LocalSetInt("SC",scheme_color);
			LocalSetInt("MGV",more_games_version);

			LocalSetInt("GM",game_mode);
			LocalSetInt("PS",power_selected);
			LocalSetInt("XP",game_xp);
			for(int i=0;i<(int)AchieveType.NUM_ACHIEVEMENTS;i++)
			{
				LocalSetBool("AC"+i.ToString(),achievements.achieve_complete[i]);
				LocalSetInt("AV"+i.ToString(),(int)achievements.achieve_value[i]);
			}

			for(int i=0;i<3;i++)
			{
				LocalSetInt("BB"+i.ToString(),best_blocks[i]);
				LocalSetFloat("BT"+i.ToString(),best_time[i]);

				LocalSetLong("MB"+i.ToString(),mode_blocks[i]);
				LocalSetFloat("MT"+i.ToString(),mode_time[i]);
				LocalSetInt("MP"+i.ToString(),mode_played[i]);
			}
			for(int i=0;i<3;i++)
			{
				for(int j=0;j<10;j++)
				{
					LocalSetInt("XB"+i.ToString()+j.ToString(),blocks10[i,j]);
					LocalSetFloat("XT"+i.ToString()+j.ToString(),time10[i,j]);
				}
			}
			for(int i=0;i<6;i++)
			{
				LocalSetInt("PU"+i.ToString(),power_used[i]);
			}
			// Flushed last so every Set call above is included.
			LocalFlush();
		}
		public void SaveToCloud()
		{
			CloudSetInt("XP",game_xp);
			for(int i=0;i<(int)AchieveType.NUM_ACHIEVEMENTS;i++)
			{
				CloudSetBool("AC"+i.ToString(),achievements.achieve_complete[i]);
				CloudSetInt("AV"+i.ToString(),(int)achievements.achieve_value[i]);
			}
			for(int i=0;i<3;i++)
			{
				CloudSetInt("BB"+i.ToString(),best_blocks[i]);
				CloudSetFloat("BT"+i.ToString(),best_time[i]);
				
				CloudSetLong("MB"+i.ToString(),mode_blocks[i]);
				CloudSetFloat("MT"+i.ToString(),mode_time[i]);
				CloudSetInt("MP"+i.ToString(),mode_played[i]);
			}
			for(int i=0;i<3;i++)
			{
				for(int j=0;j<10;j++)
				{
					CloudSetInt("XB"+i.ToString()+j.ToString(),blocks10[i,j]);
					CloudSetFloat("XT"+i.ToString()+j.ToString(),time10[i,j]);
				}
			}
			for(int i=0;i<6;i++)
			{
				CloudSetInt("PU"+i.ToString(),power_used[i]);
			}
			CloudFlush();
		}
		//***************************************
		//*** COMPATIBILITY PROC ********************
		//***************************************
		public void LocalFlush()
		{
			PlayerPrefs.Flush ();
		}
		public void CloudFlush()
		{
		}
		//********************************
		//*** TYPED COMPATIBILITY PROC ******
		//********************************
		public long CloudGetLong(string s,long default_value)
		{
			return default_value;
		}
		public long CloudGetLongRaw(string s)
		{
			return 0;
		}
		public int CloudGetInt(string s,int default_value)
		{
			return default_value;
		}
		public float CloudGetFloat(string s,float default_value)
		{
			return default_value;
		}
		public float CloudGetFloatLOW(string s,float default_value)
		{
			return default_value;
		}
		public string CloudGetStringNoCompare(string s,string default_value)
		{
			return default_value;
		}
		public bool CloudGetBool(string s,bool default_value)
		{
			return default_value;
		}
		//********************************
		//*** TYPED COMPATIBILITY PROC ******
		//********************************
		public void CloudSetLong(string s,long new_value)
		{
		}
		public void CloudSetInt(string s,int new_value)
		{
		}
		public void CloudSetFloat(string s,float new_value)
		{
		}
		public void CloudSetString(string s,string new_value)
		{
		}
		public void CloudSetBool(string s,bool new_value)
		{
		}

		/// <summary>
		/// HasKey guards each typed read, so an absent key falls back to the caller's default. The
		/// string reader passes its default to GetString instead.
		/// </summary>
		public long LocalGetLong(string s,long default_value)
		{
			if( PlayerPrefs.HasKey(s) )
			{
				return PlayerPrefs.GetLong(s);
			}
			return default_value;
		}
		public int LocalGetInt(string s,int default_value)
		{
			if( PlayerPrefs.HasKey(s) )
			{
				return PlayerPrefs.GetInt(s);
			}
			return default_value;
		}
		public float LocalGetFloat(string s,float default_value)
		{
			if( PlayerPrefs.HasKey(s) )
			{
				return PlayerPrefs.GetFloat(s);
			}
			return default_value;
		}
		public string LocalGetString(string s,string default_value)
		{
			return PlayerPrefs.GetString(s,default_value);
		}
		public bool LocalGetBool(string s,bool default_value)
		{
			if( PlayerPrefs.HasKey(s) )
			{
				return PlayerPrefs.GetBool(s);
			}
			return default_value;
		}
		//********************************
		//*** TYPED COMPATIBILITY PROC ******
		//********************************
		public void LocalSetLong(string s,long new_value)
		{
			PlayerPrefs.SetLong(s,new_value);
		}
		public void LocalSetInt(string s,int new_value)
		{
			PlayerPrefs.SetInt(s,new_value);
		}
		public void LocalSetFloat(string s,float new_value)
		{
			PlayerPrefs.SetFloat(s,new_value);
		}
		public void LocalSetString(string s,string new_value)
		{
			PlayerPrefs.SetString(s,new_value);
		}
		public void LocalSetBool(string s,bool new_value)
		{
			PlayerPrefs.SetBool(s,new_value);
		}
		/// <summary>
		/// Pixel rectangle in the atlas, with top counted from the upper edge; InitAtlasUVs
		/// converts it to UVs.
		/// </summary>
		public struct AtlasCoord
		{
			public int left;
			public int top;
			public int width;
			public int height;
		}
	}
}
