/*
 * Walks the menus by tapping buttons where they are drawn, using Play. The tests cover choosing a
 * mode and power, locks that depend on XP, cycling options and leaving with the back key, colour
 * schemes, the stats and more-games screens, the music for each screen, and quitting from the main
 * menu. Each test checks game_state, sub_state or an option field after frames let each screen
 * change finish.
 */
using System;
using System.IO;
using UnityEngine;
using Ralvelia;
using Xunit;

public class MenuTests
{
	[Fact]
	public void TapsLeadThroughLevelsAndPowerPickIntoAGame()
	{
		Play p = new Play();
		// 20000 XP unlocks CRUSH and COLOR_BLAST.
		p.game.game_xp = 20000;
		p.StartGame(GameMode.CRUSH, PowerType.COLOR_BLAST);
		Assert.Equal((int)GameMode.CRUSH, p.game.game_mode);
		Assert.Equal(4, p.game.power_selected);
		// COLOR_BLAST is power index 4, and its first cost is read from power_require2.
		Assert.Equal(p.game.power_require2[4], p.game.power_required);
		Assert.Equal(42, p.Blocks());
		Assert.NotNull(p.Element(UIElementType.GRID_STATS));
		Assert.NotNull(p.ButtonAt(UIElementType.POWERS, 0));
		// CRUSH shows the power button but no advance button.
		Assert.Null(p.ButtonAt(UIElementType.POWERS, 8));
	}

	[Fact]
	public void LockedModesAndPowersCantBeChosen()
	{
		Play p = new Play();
		p.Frames(40);
		p.TapButton(UIElementType.MAIN_MENU, 0);
		p.Frames(40);
		Vector2 crush = p.ButtonAt(UIElementType.LEVELS, 2).Value;
		// A fresh save has 0 XP, so the locked CRUSH button leaves THINK selected.
		p.TapAt(crush);
		Assert.Equal((int)GameMode.THINK, p.game.game_mode);

		// One XP past crush_xp, and a frame run before the second tap, lets CRUSH be chosen.
		p.game.game_xp = p.game.crush_xp + 1;
		p.Frames(1);
		p.TapAt(crush);
		Assert.Equal((int)GameMode.CRUSH, p.game.game_mode);

		p.TapButton(UIElementType.LEVELS, 8);
		p.Frames(40);
		// Power button 5 is locked at this XP, so the choice stays at 0. Button 2 can be chosen.
		p.TapAt(p.ButtonAt(UIElementType.POWER_PICK, 5).Value);
		Assert.Equal(0, p.game.power_selected);
		p.TapButton(UIElementType.POWER_PICK, 2);
		Assert.Equal(2, p.game.power_selected);
	}

	[Fact]
	public void OptionsChangeWhenTappedAndTheBackKeyLeaves()
	{
		Play p = new Play();
		p.Frames(40);
		p.TapButton(UIElementType.MAIN_MENU, 1);
		p.Frames(40);
		Assert.Equal(GameState.GS_OPTIONS, p.game.game_state);

		// Tapping button 0 twice takes music volume to 4 and then back to 0, which turns music
		// off.
		p.TapButton(UIElementType.OPTIONS, 0);
		Assert.Equal(4, p.game.option_volume_music);
		p.TapButton(UIElementType.OPTIONS, 0);
		Assert.Equal(0, p.game.option_volume_music);
		Assert.False(p.game.audio.music_enabled);
		p.TapButton(UIElementType.OPTIONS, 2);
		// option_angle 1 gives camera angle 2.
		Assert.Equal(1, p.game.option_angle);
		Assert.Equal(2, p.game.game_manager.main_camera.angle);
		p.TapButton(UIElementType.OPTIONS, 6);
		// Overlay setting 2 gives O_ZOOM 1.9.
		Assert.Equal(2, p.game.option_overlay);
		Assert.Equal(1.9f, p.game.O_ZOOM);

		p.TapButton(UIElementType.OPTIONS, 3);
		Assert.Equal((int)OptionState.CREDITS, p.game.sub_state);
		// Escape goes back from credits to the options menu, then from options to the main menu.
		p.host.Key(KeyCode.Escape);
		Assert.Equal((int)OptionState.MENU, p.game.sub_state);
		p.host.Key(KeyCode.Escape);
		p.Frames(40);
		Assert.Equal(GameState.GS_MAIN_MENU, p.game.game_state);
	}

	[Fact]
	public void SchemesStatsAndMoreGamesFromTheMainMenu()
	{
		Play p = new Play();
		p.Frames(40);
		// Button 11 moves to scheme 1, and two taps of button 10 from there land on scheme 2. The
		// camera background follows the scheme's C_ui_bg0.
		p.TapButton(UIElementType.MAIN_MENU, 11);
		Assert.Equal(1, p.game.scheme_color);
		p.TapButton(UIElementType.MAIN_MENU, 10);
		p.TapButton(UIElementType.MAIN_MENU, 10);
		Assert.Equal(2, p.game.scheme_color);
		Assert.Equal(p.game.C_ui_bg0, p.game.game_manager.main_camera.camera.backgroundColor);

		// Stats opens with button 3 and closes with STATS button 9.
		p.TapButton(UIElementType.MAIN_MENU, 3);
		p.Frames(40);
		Assert.Equal(GameState.GS_STATS, p.game.game_state);
		p.TapButton(UIElementType.STATS, 9);
		p.Frames(40);
		Assert.Equal(GameState.GS_MAIN_MENU, p.game.game_state);

		// The new-games mark is set on a fresh save and is cleared once the more-games screen has
		// been visited.
		Assert.True(p.game.more_games_new);
		p.TapButton(UIElementType.MAIN_MENU, 2);
		p.Frames(40);
		// MORE_GAMES button 4 prints an OpenURL line, which Output captures.
		string output = Play.Output(() => p.TapButton(UIElementType.MORE_GAMES, 4));
		Assert.Contains("OpenURL: http://play.google.com/store/apps/developer?id=ExampleStudio", output);
		p.host.Key(KeyCode.Escape);
		p.Frames(40);
		Assert.Equal(GameState.GS_MAIN_MENU, p.game.game_state);
		Assert.False(p.game.more_games_new);
	}

	[Fact]
	public void MusicFollowsTheModeAndTheScreen()
	{
		Play p = new Play();
		// Starting a REACT game prints its music cue.
		Assert.Contains("Sound: REACT ", Play.Output(() => p.StartGame(GameMode.REACT, PowerType.SCRAMBLE)));
		p.TapButton(UIElementType.PAUSE_BUTTON, 9);
		p.Frames(2);
		p.TapButton(UIElementType.PAUSE, 1);
		// Leaving through the pause menu switches the music to MENU during the screen change.
		string output = Play.Output(() => p.Frames(80));
		Assert.Equal(GameState.GS_LEVELS, p.game.game_state);
		Assert.Contains("Sound: MENU ", output);
	}

	[Fact]
	public void TheBackKeyOnTheMainMenuAsksThenQuits()
	{
		Play p = new Play();
		p.Frames(40);
		// On the main menu, Escape opens the THANKS screen, and MAIN_MENU button 9 goes back.
		p.host.Key(KeyCode.Escape);
		Assert.Equal((int)MenuState.THANKS, p.game.sub_state);
		p.TapButton(UIElementType.MAIN_MENU, 9);
		Assert.Equal((int)MenuState.MAIN, p.game.sub_state);
		p.host.Key(KeyCode.Escape);
		// Escape and then button 0 quits, and quitting writes the save file.
		p.TapButton(UIElementType.MAIN_MENU, 0);
		Assert.True(p.host.quit);
		Assert.True(File.Exists(p.prefs));
	}
}
