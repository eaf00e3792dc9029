/*
 * Drives a running game through the Play helper to check the board's rules. Each test lays blocks,
 * taps cells or runs frames, then reads the score, counters, sub_state and cell types. Most tests
 * start from StillGame, a THINK game whose stack does not move, so only the tested action changes
 * the board. The tests cover clearing a group, solo taps and held touches, rainbows, a new row
 * entering, an overflow that first costs the power and then ends the game, and the XP and records
 * counted at game over.
 */
using UnityEngine;
using Ralvelia;
using Xunit;

public class BoardTests
{
	[Fact]
	public void ATappedGroupIsClearedAndTheGapFallsBack()
	{
		Play p = Play.StillGame();
		// Columns 6 and 0 are neighbours, so the group of colour 0 in row 0 is three blocks.
		p.Lay("0012120",
			  "1......");
		// Column 1 is inside the 0-0-0 group (columns 6, 0 and 1). Three blocks give 9 points, and
		// the power charge rises by the same 9.
		p.TapCell(1, 0);
		Assert.Equal(9, p.game.game_score);
		Assert.Equal(9, p.game.power_acquired);
		Assert.Equal(3, p.game.game_destroyed);
		Assert.Equal(3, p.game.game_big[0]);
		// Straight after the tap the cleared cells are already empty, but the board is still in
		// GROW until frames run.
		Assert.Equal((int)GameplayState.GROW, p.game.sub_state);
		Assert.Equal(CellType.EMPTY, p.grid.cells[6, 0].type);

		// Once the gap settles, the '1' from row 1 falls into row 0, column 0. That leaves 8 - 3 =
		// 5 blocks.
		p.Frames(30);
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);
		Assert.Equal(CellType.NORMAL, p.grid.cells[0, 0].type);
		Assert.Equal(1, p.grid.cells[0, 0].c_idx);
		Assert.Equal(CellType.EMPTY, p.grid.cells[0, 1].type);
		Assert.Equal(CellType.EMPTY, p.grid.cells[1, 0].type);
		Assert.Equal(5, p.Blocks());
	}

	[Fact]
	public void ASoloTapClearsNothingAndAHeldTouchShowsTheGroup()
	{
		Play p = Play.StillGame();
		p.Lay("0012120");
		// Column 3 holds colour 2 between two 1s, so it has no group, and the tap changes neither
		// the score nor the board.
		p.TapCell(3, 0);
		Assert.Equal(0, p.game.game_score);
		Assert.Equal(7, p.Blocks());
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);

		// A down with no up is a held touch. After two frames the touched cell is selected and its
		// group is marked, wrapping to column 6 but not column 5.
		Vector2 s = p.ScreenOf(p.CellAt(0, 0));
		p.host.Command("down " + s.x + " " + s.y);
		p.Frames(2);
		Assert.Equal(3, p.game.grid_connect);
		Assert.Equal(9, p.game.grid_score);
		Assert.True(p.grid.cells[0, 0].selected);
		Assert.True(p.grid.cells[6, 0].connected);
		Assert.False(p.grid.cells[5, 0].connected);
		Assert.Equal(0, p.game.overlay_col);
		// Releasing the touch clears the shown group and adds its 9 points.
		p.host.Command("up");
		Assert.Equal(9, p.game.game_score);
	}

	[Fact]
	public void ARainbowJoinsAGroupOfAnyColour()
	{
		Play p = Play.StillGame();
		p.Lay("1R2....",
			  ".2.....");
		// The 2 at column 2 joins the rainbow at column 1 and the 2 above it in row 1. That makes
		// three blocks for 9 points, while the 1 at column 0 stays.
		p.TapCell(2, 0);
		Assert.Equal(9, p.game.game_score);
		Assert.Equal(CellType.NORMAL, p.grid.cells[0, 0].type);
		Assert.Equal(CellType.EMPTY, p.grid.cells[1, 0].type);
	}

	[Fact]
	public void AFullRowEntersAtTheFarEndWhenGrowthReachesOne()
	{
		Play p = Play.StillGame();
		p.Lay("0000000",
			  "1111111");
		// 0.99 plus one frame at speed 1 passes 1.0. A row then enters at row 0 and growth falls
		// back near zero.
		p.grid.growth = 0.99f;
		p.game.game_accel = 1f;
		p.Frames(1);
		Assert.True(p.grid.growth < 0.1f);
		// 14 laid blocks + 7 new = 21. The laid rows have moved up by one, the 0s to row 1 and the
		// 1s to row 2.
		Assert.Equal(21, p.Blocks());
		Assert.Equal(0, p.grid.cells[3, 1].c_idx);
		Assert.Equal(1, p.grid.cells[3, 2].c_idx);
		Assert.Equal(CellType.NORMAL, p.grid.cells[3, 0].type);
	}

	[Fact]
	public void TheFirstOverflowCostsThePowerAndTheSecondEndsTheGame()
	{
		Play p = Play.StillGame();
		// An 18-high column overflows when the next row enters.
		string[] rows = Play.Column(18);
		p.Lay(rows);
		p.grid.growth = 0.99f;
		p.game.game_accel = 1f;
		p.Frames(1);
		// Speed goes back to 0 so no further row enters while the chop runs.
		p.game.game_accel = 0f;
		Assert.True(p.game.power_destroyed);
		Assert.False(p.game.game_lost);
		Assert.Equal((int)GameplayState.COLOR_CHOP, p.game.sub_state);
		Assert.NotNull(p.Element(UIElementType.POPUP_POWER_DESTROYED));
		Assert.Null(p.ButtonAt(UIElementType.POWERS, 0));

		p.Frames(70);
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);
		// The overflow leaves an empty board once COLOR_CHOP ends.
		Assert.Equal(0, p.Blocks());

		p.Lay(rows);
		p.grid.growth = 0.99f;
		p.game.game_accel = 1f;
		p.Frames(1);
		Assert.True(p.game.game_lost);
		p.Frames(1);
		Assert.Equal((int)GameplayState.GAMEOVER, p.game.sub_state);
		p.Frames(100);
		Assert.Equal((int)GameplayState.GAMEOVER_MENU, p.game.sub_state);
		Assert.Equal(0, p.Blocks());
		// The game that was lost is counted in mode_played[0].
		Assert.Equal(1, p.game.mode_played[0]);
		Assert.NotNull(p.Element(UIElementType.GAME_OVER));

		// GAME_OVER button 0 starts a new game with the power back and a full 42-block board.
		p.TapButton(UIElementType.GAME_OVER, 0);
		p.Frames(100);
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);
		Assert.False(p.game.power_destroyed);
		Assert.Equal(42, p.Blocks());
	}

	[Fact]
	public void GameOverCountsXpAndRecordsByMode()
	{
		Play p = new Play();
		p.game.game_xp = 20000;
		p.StartGame(GameMode.CRUSH, PowerType.SCRAMBLE);
		p.game.game_score = 800;
		p.game.game_time = 60f;
		p.game.game_lost = true;
		p.Frames(100);
		Assert.Equal((int)GameplayState.GAMEOVER_MENU, p.game.sub_state);
		// CRUSH halves both: 800 blocks give 40 XP and 60 s give 300.
		Assert.Equal(40, p.game.bonus_xp_blocks);
		Assert.Equal(300, p.game.bonus_xp_time);
		// 20000 + 40 + 300 = 20340.
		Assert.Equal(20340, p.game.game_xp);
		// Index 2 holds CRUSH's best score, the first of its last ten scores, and its total.
		Assert.Equal(800, p.game.best_blocks[2]);
		Assert.Equal(800, p.game.blocks10[2, 0]);
		Assert.Equal(800, p.game.mode_blocks[2]);

		// GAME_OVER button 9 leaves for the level screen.
		p.TapButton(UIElementType.GAME_OVER, 9);
		p.Frames(40);
		Assert.Equal(GameState.GS_LEVELS, p.game.game_state);
	}
}
