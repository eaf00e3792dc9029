/*
 * Declares the shared states, modes, kinds and index sets used across the game: top-level screens
 * and each screen's own sub-states, gameplay modes and phases, powers, achievements, UI layers and
 * elements, text alignment, sprite indices and cell kinds. None sets explicit values, so each
 * member's value is its zero-based position, and inserting or reordering members shifts every
 * later value.
 */
using UnityEngine;

namespace Ralvelia
{
	#region Enums

	public enum GameState
	{
		GS_MAIN_MENU,
		GS_LEVELS,
		GS_POWER_PICK,
		GS_GAMEPLAY,
		GS_STATS,
		GS_MORE_GAMES,
		GS_OPTIONS
	}

	public enum MenuState
	{
		INIT,
		MAIN,
		PLAY_LEVELS,
		OPTIONS,
		MORE_GAMES,
		HIGH_SCORES,
		THANKS,
		QUIT_OUT,
	}

	public enum OptionState
	{
		INIT,
		MENU,
		CREDITS,
		TRANSITION,
	}

	public enum LevelsState
	{
		INIT,
		MENU,
		PLAY_POWER_CHOSE,
		TRANSITION,
	}

	public enum PowerState
	{
		INIT,
		MENU,
		PLAY,
		TRANSITION,
	}

	public enum MoreGamesState
	{
		INIT,
		MENU,
		TRANSITION,
	}

	public enum StatsState
	{
		INIT,
		MENU,
		TRANSITION,
	}

	public enum PauseState
	{
		INIT,
		MENU,
		OUT_PLAYING,
		OUT_QUITING,
		OUT_OPTIONS,
	}

	public enum GameMode
	{
		THINK,
		REACT,
		CRUSH,
	}

	public enum GameplayState
	{
		INIT,
		READY,
		READY_2,
		KILL_ROWS,
		GROW,
		SCRAMBLE,
		COLOR_CHOP,
		GAMEOVER,
		GAMEOVER_MENU,
		BONUS,
		RESTART,
	};

	public enum PowerType
	{
		SCRAMBLE,
		SLOW,
		CHOPPER,
		DESOLO,
		COLOR_BLAST,
		DESATURATE,
	}

	public enum AchieveType
	{
		POWERS_5_EACH,
		MODES_20_EACH,
		COMBO_30,
		COMBO_40,
		COMBO_50,
		THINK_15000,
		REACT_150,
		CRUSH_15000,
		CRUSH_150,
		C_100000,
		/// <summary>
		/// Sits last, so its value equals the number of achievements above it (10); new
		/// achievements belong before it.
		/// </summary>
		NUM_ACHIEVEMENTS
	}

	public enum CameraShakeType
	{
		GENERIC_UPDOWN,
		NUM_CAMERA_SHAKE_TYPES,
	}

	public enum RenderLayers
	{
		GAMEPLAY_BASE,
		NUM_RENDER_LAYERS,
	}
	
	// UI Stuff
	public enum UILayer
	{
		BACK,
		FRONT,
		TOP,
		NUM_UILAYERS
	}

	public enum UIElementType
	{
		MAIN_MENU,
		GRID_STATS,
		GAME_OVER,
		POWERS,
		LEVELS,
		POWER_PICK,
		OPTIONS,
		STATS,
		PAUSE,
		PAUSE_BUTTON,
		MORE_GAMES,
		POPUP_POWER_READY,
		POPUP_POWER_DESTROYED,
		POPUP_DANGER,
		POPUP_MODE_START,
		POPUP_UNLOCK,
		POPUP_GOAL,
		/// <summary>
		/// Sits last, so its value is the number of element types, 17.
		/// </summary>
		NUM_UIELEMENT_TYPES,
	}

	// Offsets to use for centering and alignment
	public enum StringOffset
	{
		LEFT,
		CENTER,
		RIGHT,
		NUM_STRING_OFFSTYPES,
	}

	internal enum AtlasIndex 
	{
		/// <summary>
		/// F1_0 to F1_9 take values 0 to 9, so a digit's entry equals the digit itself.
		/// </summary>
		F1_0,
		F1_1,
		F1_2,
		F1_3,
		F1_4,
		F1_5,
		F1_6,
		F1_7,
		F1_8,
		F1_9,
		F1_B_LEFT,
		F1_B_RIGHT,
		F1_DASH,
		F1_DOT,
		F1_QUESTION,
		F1_SLASH,
		F1_CP,
		F1_COMMA,
		/// <summary>
		/// F1_A to F1_Z are contiguous (18 to 43), so a capital letter's entry is F1_A plus the
		/// letter's offset from 'A'; for example, 'C' gives 20.
		/// </summary>
		F1_A,
		F1_B,
		F1_C,
		F1_D,
		F1_E,
		F1_F,
		F1_G,
		F1_H,
		F1_I,
		F1_J,
		F1_K,
		F1_L,
		F1_M,
		F1_N,
		F1_O,
		F1_P,
		F1_Q,
		F1_R,
		F1_S,
		F1_T,
		F1_U,
		F1_V,
		F1_W,
		F1_X,
		F1_Y,
		F1_Z,
		F1_PLUS,
		BOX_CORNER1,
		BOX_CORNER2,
		BOX_CORNER3,
		BOX_LR,
		BOX_OUTLINE1,
		BOX_OUTLINE2,
		BOX_OUTLINE3,
		BOX_UD,
		BOX1,
		BOX2,
		CIRCLE_GLOW1,
		CIRCLE_GLOW2,
		DOT1,
		DOT2,
		DOT3,
		GLOW0,
		GLOW1,
		GLOW2,
		GRADIENT_LR,
		GRADIENT_RIGHT,
		GRADIENT_RIGHT2,
		GRADIENT_UD,
		GRADIENT_UP,
		GRADIENT_UP2,
		ICON_BACK,
		ICON_GC,
		RING1,
		RING2,
		RING3,
		ICON_PAUSE,
		ICON_PLAY,
		GRAD1,
		GRAD2,
		GRAD_CORNER2,
		GRAD_CORNER1,
		ICON_ADVANCE,
		F1_MULT,
	};

	public enum CellType
	{
		/// <summary>
		/// EMPTY is 0, the default for the type, so an unassigned CellType reads as empty.
		/// </summary>
		EMPTY,
		NORMAL,
		RAINBOW,
	}
	#endregion
}
