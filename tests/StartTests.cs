/*
 * Checks the start-up, the host's text commands, saving and loading progress, and turning with the
 * device. Each test builds a Play with its own save file. The save test quits one game and starts
 * a second on the same file to read the values back. The frame counts, the host's state string and
 * the file text show what the commands did.
 */
using System;
using System.IO;
using UnityEngine;
using Ralvelia;
using Xunit;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

public class StartTests
{
	[Fact]
	public void AwakeLeadsToADrawnMainMenu()
	{
		Play p = new Play();
		p.Frames(5);
		Assert.Equal(GameState.GS_MAIN_MENU, p.game.game_state);
		Assert.Equal((int)MenuState.MAIN, p.game.sub_state);
		Assert.NotNull(p.Element(UIElementType.MAIN_MENU));
		// The main menu's first frame draws more than 50 quads, and the same count is passed to
		// render layer 0.
		Assert.True(p.game.quadIndex > 50);
		Assert.Equal(p.game.quadIndex, p.host.manager.render_layer_script[0].quadIndex);

		// The grid frame's eight quads are dropped, not written past the end, in a nearly full batch.
		p.game.StartDrawing(p.host.manager.render_layer_script[0]);
		// Only 5 quads are left free, fewer than the frame's eight.
		p.game.quadIndex = p.game.numTotalQuads - 5;
		p.game.DrawGridFrame();
		Assert.Equal(p.game.numTotalQuads - 5, p.game.quadIndex);
	}

	[Fact]
	public void CommandsRunFramesAndQuitSaves()
	{
		Play p = new Play();
		Play.Output(() =>
		{
			// Known commands return true. An unknown verb, a tap with one coordinate, a frame
			// count that is not a number and an unknown key return false. Output keeps the printed
			// replies out of the test log.
			Assert.True(p.host.Command("frames 5"));
			Assert.False(p.host.Command("jump 1"));
			Assert.False(p.host.Command("tap 360"));
			Assert.False(p.host.Command("frames x"));
			Assert.False(p.host.Command("key Nope"));
			Assert.True(p.host.Command("quit"));
		});
		Assert.Equal(5, Time.frameCount);
		Assert.True(p.host.quit);
		Assert.StartsWith("state GS_MAIN_MENU sub_state 1 paused False", p.host.State());
		// The save file stores XP with an i type tag and a value of 0.
		Assert.Contains("XP\ti\t0", File.ReadAllText(p.prefs));
	}

	[Fact]
	public void ProgressIsSavedOnQuitAndReadAtTheNextStart()
	{
		Play p = new Play();
		p.Frames(2);
		p.game.option_volume_music = 1;
		p.game.option_angle = 2;
		p.game.game_xp = 1234;
		p.game.best_blocks[2] = 77;
		// This total is larger than an int can hold, so it checks that long values survive a save.
		p.game.mode_blocks[1] = 5000000000L;
		p.game.achievements.achieve_complete[4] = true;
		p.host.Quit();

		// Another file first, so the next start reads the saved one back from disk.
		PlayerPrefs.file_path = p.prefs + ".other";
		PlayerPrefs.HasKey("XP");
		Play next = new Play(p.prefs);
		Assert.Equal(1, next.game.option_volume_music);
		Assert.Equal(2, next.game.option_angle);
		// option_angle 2 gives camera angle 3.
		Assert.Equal(3, next.game.game_manager.main_camera.angle);
		Assert.Equal(1234, next.game.game_xp);
		Assert.Equal(77, next.game.best_blocks[2]);
		Assert.Equal(5000000000L, next.game.mode_blocks[1]);
		Assert.True(next.game.achievements.achieve_complete[4]);
		// Only the goal marked complete is restored as complete.
		Assert.False(next.game.achievements.achieve_complete[3]);
	}

	[Fact]
	public void TheDeviceTurningTurnsTheScreenUnlessLocked()
	{
		Play p = new Play();
		p.Frames(2);
		Assert.False(p.game.rot_180);
		// Turning the device upside down turns the screen 180 degrees and sets option_spin to 2.
		p.host.Command("orient PortraitUpsideDown");
		Assert.True(p.game.rot_180);
		Assert.Equal(2, p.game.option_spin);

		// With the lock on, turning to landscape changes neither rotation.
		p.game.option_lock = true;
		p.host.Command("orient LandscapeLeft");
		Assert.True(p.game.rot_180);
		Assert.False(p.game.rot_90);
	}
}
