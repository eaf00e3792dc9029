/*
 * Checks the in-game HUD through Play. It covers the power button and its charge, the power-ready
 * popup, the THINK advance button, the danger warning, pausing, and the achievement and unlock
 * popups queued on the TOP layer. It also checks the particles thrown when the power is lost. Each
 * test reads the state fields and the live UI elements after tapping drawn buttons or stepping
 * frames.
 */
using UnityEngine;
using Ralvelia;
using Xunit;

public class HudTests
{
	[Fact]
	public void ThePowerButtonUsesOnlyACharge()
	{
		Play p = Play.StillGame();
		int cost = p.game.power_required;
		// With no charge the tap does nothing: the cost stays the same and play stays in READY_2.
		p.TapButton(UIElementType.POWERS, 0);
		Assert.Equal(cost, p.game.power_required);
		Assert.Equal((int)GameplayState.READY_2, p.game.sub_state);

		p.game.power_acquired = cost;
		p.TapButton(UIElementType.POWERS, 0);
		// Using the power adds 250 to the next cost and switches to the SCRAMBLE state.
		Assert.Equal(cost + 250, p.game.power_required);
		Assert.Equal((int)GameplayState.SCRAMBLE, p.game.sub_state);
	}

	[Fact]
	public void AClearThatFillsTheChargeMakesThePowerReady()
	{
		Play p = Play.StillGame();
		// The charge is 4 short, and clearing the two 0s is enough to fill it.
		p.game.power_acquired = p.game.power_required - 4;
		p.Lay("00.....");
		p.TapCell(0, 0);
		Assert.True(p.game.power_ready);
		Assert.NotNull(p.Element(UIElementType.POPUP_POWER_READY));
		// The ready popup is gone within 200 frames.
		p.Frames(200);
		Assert.Null(p.Element(UIElementType.POPUP_POWER_READY));
	}

	[Fact]
	public void HoldingAdvanceBringsTheStackOnInThink()
	{
		Play p = Play.StillGame();
		p.Lay("0120120");
		// POWERS button 8 is the advance button, which this THINK game shows. Touches holds a
		// touch on it across frames.
		Vector2 s = p.ScreenOf(p.ButtonAt(UIElementType.POWERS, 8).Value);
		p.host.Touches(s);
		p.Frames(30);
		Assert.True(p.game.think_advance);
		// Calling Touches with no points releases the hold, and advancing stops within two frames.
		p.host.Touches();
		p.Frames(2);
		Assert.False(p.game.think_advance);
		// At least one more row has entered: 7 laid + 7 = 14.
		Assert.True(p.Blocks() >= 14);
		// The entering rows push the laid row up, so its column-0 colour 0 ends at the
		// tallest_combined row.
		Assert.Equal(0, p.game.grid.cells[0, p.game.grid.tallest_combined].c_idx);
	}

	[Fact]
	public void ADangerWarningShowsWhileAColumnNearsThePlayer()
	{
		Play p = Play.StillGame();
		// A 16-high column in column 0 is close to the limit without overflowing.
		p.Lay(Play.Column(16));
		p.Frames(2);
		Assert.True(p.game.danger_level > 0.5f);
		Assert.True(p.game.row_danger[0] > 0.5f);
		// row_danger is indexed by column here: column 0 is tall and column 1 is empty.
		Assert.Equal(0f, p.game.row_danger[1]);
		Assert.True(p.Element(UIElementType.POPUP_DANGER).flash);

		// With a low board, the danger level drops to 0 and the popup stops flashing.
		p.Lay("1......");
		p.Frames(2);
		Assert.Equal(0f, p.game.danger_level);
		Assert.False(p.Element(UIElementType.POPUP_DANGER).flash);
	}

	[Fact]
	public void ThePauseButtonAndTheSystemPauseThePlay()
	{
		Play p = Play.StillGame();
		// PAUSE_BUTTON 9 pauses play, and PAUSE button 9 resumes it once its close animation has
		// run.
		p.TapButton(UIElementType.PAUSE_BUTTON, 9);
		Assert.True(p.game.paused);
		p.Frames(2);
		p.TapButton(UIElementType.PAUSE, 9);
		p.Frames(40);
		Assert.False(p.game.paused);

		// The host's system pause pauses play the same way. PAUSE button 1 then leaves to the
		// level screen and empties the board.
		p.host.Command("pause");
		Assert.True(p.game.paused);
		p.Frames(2);
		p.TapButton(UIElementType.PAUSE, 1);
		p.Frames(40);
		Assert.Equal(GameState.GS_LEVELS, p.game.game_state);
		Assert.Equal(0, p.Blocks());
	}

	[Fact]
	public void AchievementsShowInTurnAfterTheirDelay()
	{
		Play p = Play.StillGame();
		p.game.achievements.AchieveMax(4, 1);
		p.game.achievements.AchieveMax(3, 10);
		// Each goal adds 1000 XP, giving 2000.
		Assert.Equal(2000, p.game.game_xp);
		p.Frames(30);
		UIElement first = p.game.ui_manager[(int)UILayer.TOP].ui_element[0];
		UIElement second = p.game.ui_manager[(int)UILayer.TOP].ui_element[1];
		Assert.Equal(UIElementType.POPUP_GOAL, first.type);
		Assert.Equal(p.game.achievements.achieve_names[4], first.s1);
		Assert.True(first.fade > 0f);
		// The second goal's 1000 XP passes power 1's threshold, and its unlock waits its turn.
		Assert.Equal(UIElementType.POPUP_UNLOCK, second.type);
		// The unlock popup is alive but waits its turn while the goal popup fades in.
		Assert.True(second.alive && second.anim_state3 > 0f);

		// After 330 frames the first popup has gone and the second is showing. After another 330,
		// the second has gone too.
		p.Frames(330);
		Assert.False(first.alive);
		Assert.True(second.fade > 0f);
		p.Frames(330);
		Assert.False(second.alive);
	}

	[Fact]
	public void AnUnlockIsAnnouncedWhenXpPassesItsThreshold()
	{
		Play p = Play.StillGame();
		// 1000 XP does not pass the threshold and 1001 does, so the unlock appears only after the
		// second call.
		p.game.AddXP(1000);
		Assert.False(p.game.ui_manager[(int)UILayer.TOP].TypeExists(UIElementType.POPUP_UNLOCK));
		p.game.AddXP(1);
		Assert.True(p.game.ui_manager[(int)UILayer.TOP].TypeExists(UIElementType.POPUP_UNLOCK));
		Assert.Equal("SLOW", p.game.ui_manager[(int)UILayer.TOP].ui_element[0].s2);
	}

	[Fact]
	public void LostPowerParticlesRiseFadeAndDie()
	{
		Play p = Play.StillGame();
		p.game.PowerDeathEffects();
		ParticleManager pm = p.game.particle_bg;
		// The starting positions are saved so the test can check later that the particles rose.
		Vector2[] start = new Vector2[pm.MAX_PARTICLES];
		int thrown = 0;
		for (int i = 0; i < pm.MAX_PARTICLES; i++)
		{
			start[i] = pm.particle[i].position;
			thrown += (pm.particle[i].alive == true ? 1 : 0);
		}
		// The effect throws 14 particles into particle_bg.
		Assert.Equal(14, thrown);
		p.Frames(10);
		int risen = 0;
		for (int i = 0; i < pm.MAX_PARTICLES; i++)
		{
			if (pm.particle[i].alive == true)
			{
				Assert.True(pm.particle[i].color.a < 1f);
				// Rising shows as a smaller y, and at least half of the 14 must have risen after
				// 10 frames.
				risen += (pm.particle[i].position.y < start[i].y ? 1 : 0);
			}
		}
		Assert.True(risen >= 7);
		// Within 240 more frames every particle has died.
		p.Frames(240);
		for (int i = 0; i < pm.MAX_PARTICLES; i++)
		{
			Assert.False(pm.particle[i].alive);
		}
	}
}
