using System;
using System.IO;
using UnityEngine;
using Ralvelia;
using Xunit;
using PlayerPrefs = PreviewLabs.PlayerPrefs;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as the example does, with its own empty save file, and taps what is drawn.
/// </summary>
public class Play
{
	public Host host;
	public RGame game;
	public string prefs;

	public Play(string prefs_path = null)
	{
		prefs = prefs_path ?? Path.Combine(Path.GetTempPath(), "ralvelia-test-" + Guid.NewGuid().ToString("N") + ".prefs");
		PlayerPrefs.file_path = prefs;
		host = new Host();
		game = host.game;
	}

	public Grid grid
	{
		get { return game.grid; }
	}

	public void Frames(int n)
	{
		host.Frames(n);
	}

	/// <summary>
	/// The screen pixel (origin bottom left) that shows a point of the game's coordinates.
	/// </summary>
	public Vector2 ScreenOf(Vector2 p)
	{
		Camera cam = Camera.main;
		Quaternion q = cam.transform.rotation;
		Vector3 local = new Quaternion(-q.x, -q.y, -q.z, q.w) * (new Vector3(p.x, -p.y, 0f) - cam.transform.position);
		float tan = Mathf.Tan(cam.fov * 0.5f * Mathf.Deg2Rad);
		float aspect = (float)Screen.width / Screen.height;
		return new Vector2((local.x / local.z / (tan * aspect) + 1f) * 0.5f * Screen.width,
			(local.y / local.z / tan + 1f) * 0.5f * Screen.height);
	}

	/// <summary>
	/// What the game prints while run runs.
	/// </summary>
	public static string Output(Action run)
	{
		StringWriter output = new StringWriter();
		TextWriter old_out = Console.Out;
		Console.SetOut(output);
		try
		{
			run();
		}
		finally
		{
			Console.SetOut(old_out);
		}
		return output.ToString();
	}

	public void TapAt(Vector2 p)
	{
		Vector2 s = ScreenOf(p);
		host.Tap(s.x, s.y);
	}

	public UIElement Element(UIElementType type)
	{
		foreach (UIManager m in game.ui_manager)
		{
			foreach (UIElement e in m.ui_element)
			{
				if (e != null && e.alive == true && e.dying == false && e.type == type)
				{
					return e;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Where button id of the shown element of that type is drawn, or null when it offers none.
	/// </summary>
	public Vector2? ButtonAt(UIElementType type, int id)
	{
		UIElement e = Element(type);
		for (int i = 0; e != null && i < e.num_buttons; i++)
		{
			if (e.button_id[i] == id)
			{
				return e.button_pos[i];
			}
		}
		return null;
	}

	public void TapButton(UIElementType type, int id)
	{
		Vector2? at = ButtonAt(type, id);
		Assert.True(at.HasValue, type + " offers no button " + id);
		TapAt(at.Value);
	}

	/// <summary>
	/// The centre of a cell, where DrawGrid draws it.
	/// </summary>
	public Vector2 CellAt(int col, int row)
	{
		return new Vector2((col - 3) * RGame.GRID_SZ, (row - 9.5f + grid.growth) * RGame.GRID_SZ);
	}

	public void TapCell(int col, int row)
	{
		TapAt(CellAt(col, row));
	}

	/// <summary>
	/// Holds the stack still: no speed, no gain and no growth after clears.
	/// </summary>
	public void Freeze()
	{
		game.game_accel = 0f;
		grid.ACCEL_TIME_INC = 0f;
		game.NEXT_GROWTH = 0f;
		game.growth_remaining = 0f;
	}

	/// <summary>
	/// From the main menu through levels and the power pick into a game, waiting for READY_2.
	/// </summary>
	public void StartGame(GameMode mode, PowerType power)
	{
		Frames(40);
		TapButton(UIElementType.MAIN_MENU, 0);
		Frames(40);
		TapButton(UIElementType.LEVELS, (int)mode);
		TapButton(UIElementType.LEVELS, 8);
		Frames(40);
		TapButton(UIElementType.POWER_PICK, (int)power);
		TapButton(UIElementType.POWER_PICK, 8);
		Frames(100);
		Assert.Equal(GameState.GS_GAMEPLAY, game.game_state);
		Assert.Equal((int)GameplayState.READY_2, game.sub_state);
	}

	/// <summary>
	/// A THINK game with REMIX whose stack holds still.
	/// </summary>
	public static Play StillGame()
	{
		Play p = new Play();
		p.StartGame(GameMode.THINK, PowerType.SCRAMBLE);
		p.Freeze();
		return p;
	}

	/// <summary>
	/// Empties the board and lays blocks: each string is a row from row 0, one character a
	/// column, '.' empty, '0'-'2' a colour, 'R' a rainbow.
	/// </summary>
	public void Lay(params string[] rows)
	{
		grid.Clear();
		for (int r = 0; r < rows.Length; r++)
		{
			for (int c = 0; c < 7; c++)
			{
				Cell cell = grid.cells[c, r];
				char ch = rows[r][c];
				cell.type = ch == '.' ? CellType.EMPTY : (ch == 'R' ? CellType.RAINBOW : CellType.NORMAL);
				cell.c_idx = (ch >= '0' && ch <= '2') ? ch - '0' : 0;
			}
		}
	}

	/// <summary>
	/// Rows for Lay: column 0 filled from row 0 for that many rows, colours 0 and 1 by turns.
	/// </summary>
	public static string[] Column(int rows)
	{
		string[] r = new string[rows];
		for (int i = 0; i < rows; i++)
		{
			r[i] = (i % 2 == 0 ? "0" : "1") + "......";
		}
		return r;
	}

	public int Count(Func<Cell, bool> f)
	{
		int n = 0;
		foreach (Cell c in grid.cells)
		{
			if (f(c) == true)
			{
				n++;
			}
		}
		return n;
	}

	public int Blocks()
	{
		return Count(c => c.type != CellType.EMPTY);
	}
}
