/*
 * Checks each power by calling UsePower directly on a board laid for it. Charged starts a still
 * THINK game, lays the rows, selects the power, sets its cost and fills the charge to match. Each
 * test then reads the sub_state, the cost and the cells to see the power's effect, running frames
 * where the effect is animated.
 */
using Ralvelia;
using Xunit;

public class PowerTests
{
	/// <summary>
	/// A THINK game with the board laid out and the given power charged.
	/// </summary>
	private Play Charged(PowerType power, params string[] rows)
	{
		Play p = Play.StillGame();
		p.Lay(rows);
		p.game.power_selected = (int)power;
		// The cost is set after the power is chosen, so that it matches that power. The charge
		// then equals the cost, which makes the power usable.
		p.game.SetPowerRequired();
		p.game.power_acquired = p.game.power_required;
		return p;
	}

	[Fact]
	public void RemixMixesEveryRowAndRaisesTheCost()
	{
		// Six full rows of one colour give 42 blocks, so any mixing shows up as a colour other
		// than 0.
		Play p = Charged(PowerType.SCRAMBLE, "0000000", "0000000", "0000000", "0000000", "0000000", "0000000");
		int cost = p.game.power_required;
		p.game.UsePower();
		Assert.Equal((int)GameplayState.SCRAMBLE, p.game.sub_state);
		Assert.Equal(cost + 250, p.game.power_required);
		// Using the power resets the charge, raises the cost by 250 and counts one use in
		// power_used[0].
		Assert.Equal(0, p.game.power_acquired);
		Assert.Equal(1, p.game.power_used[0]);
		p.Frames(40);
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);
		Assert.Equal(42, p.Blocks());
		// Mixing keeps all 42 blocks and changes the colour of at least one.
		Assert.True(p.Count(c => c.type == CellType.NORMAL && c.c_idx != 0) > 0);
	}

	[Fact]
	public void SlowStopsTheStackBriefly()
	{
		Play p = Charged(PowerType.SLOW, "0120120");
		p.game.game_accel = 1f;
		p.game.UsePower();
		// SLOW drops the speed factor to 0.
		Assert.Equal(0f, p.game.slow_down_factor);
		p.Frames(30);
		// Even at speed 1, growth stays under 0.1 for 30 frames. The factor then climbs back and
		// is 1 after 300 more frames.
		Assert.True(p.grid.growth < 0.1f);
		Assert.True(p.game.slow_down_factor > 0f && p.game.slow_down_factor < 1f);
		p.Frames(300);
		Assert.Equal(1f, p.game.slow_down_factor);
	}

	[Fact]
	public void ChopRemovesTheClosestBlocks()
	{
		Play p = Charged(PowerType.CHOPPER, "0120120", "1201201", "2012012", "0120120", "1201201", "2012012");
		p.game.UsePower();
		Assert.Equal((int)GameplayState.COLOR_CHOP, p.game.sub_state);
		p.Frames(60);
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);
		// The chop removes CHOP_COUNT_MAX blocks and leaves nothing in row 3 or above.
		Assert.Equal(42 - RGame.CHOP_COUNT_MAX, p.Blocks());
		Assert.Equal(0, p.Count(c => c.type != CellType.EMPTY && c.row >= 3));
	}

	[Fact]
	public void SoloTurnsSomeSolosToRainbowsAndRemovesTheRest()
	{
		// The 0 at column 0 has a 0 above it, so it is not a solo and stays normal. The
		// alternating 1s and 2s in row 0 are all solos.
		Play p = Charged(PowerType.DESOLO, "0121212", "0......");
		p.game.UsePower();
		int rainbows = p.Count(c => c.type == CellType.RAINBOW);
		// Between 1 and 3 solos become rainbows.
		Assert.InRange(rainbows, 1, 3);
		Assert.Equal(CellType.NORMAL, p.grid.cells[0, 1].type);
		foreach (Cell c in p.grid.cells)
		{
			// Any normal block left after column 0 must sit beside a rainbow in its row, with the
			// right-hand neighbour wrapping through % 7.
			if (c.type == CellType.NORMAL && c.col > 0)
			{
				Assert.True(p.grid.cells[c.col - 1, c.row].type == CellType.RAINBOW || p.grid.cells[(c.col + 1) % 7, c.row].type == CellType.RAINBOW);
			}
		}
	}

	[Fact]
	public void BlastRemovesOneWholeColour()
	{
		// Before the blast, colour 0 has 3 + 3 = 6 blocks, colour 1 has 2 + 2 + 7 = 11, and colour
		// 2 has 2 + 2 = 4.
		Play p = Charged(PowerType.COLOR_BLAST, "0120120", "0011220", "1111111");
		p.game.UsePower();
		Assert.Equal((int)GameplayState.GROW, p.game.sub_state);
		int[] counts = new int[3];
		foreach (Cell c in p.grid.cells)
		{
			if (c.type == CellType.NORMAL)
			{
				counts[c.c_idx]++;
			}
		}
		Assert.Contains(0, counts);
		int gone = System.Array.IndexOf(counts, 0);
		int[] before = { 6, 11, 4 };
		for (int i = 0; i < 3; i++)
		{
			// One colour falls to 0 and the other two keep their counts.
			Assert.Equal(i == gone ? 0 : before[i], counts[i]);
		}
	}

	[Fact]
	public void DuetChangesTheMostCommonColourToTheOtherTwo()
	{
		// Colour 1 is the most common with 2 + 7 = 9 blocks. All of them change colour and none
		// are removed, so 14 blocks remain.
		Play p = Charged(PowerType.DESATURATE, "0120120", "1111111");
		p.game.UsePower();
		Assert.Equal(14, p.Blocks());
		Assert.Equal(0, p.Count(c => c.type == CellType.NORMAL && c.c_idx == 1));
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);
	}
}
