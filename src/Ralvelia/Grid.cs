using UnityEngine;
using System.Collections.Generic;

namespace Ralvelia
{
	/// <summary>
	/// One board slot. Cells never move: blocks moving between rows copy their contents from
	/// cell to cell, so col and row always name the slot.
	/// </summary>
	public class Cell
	{
		public CellType type;
		public int c_idx;
		/// <summary>
		/// Rainbow phase 0..39: the tens digit picks the colour step, the units the blend.
		/// </summary>
		public int c_r;
		public int col;
		public int row;
		public Vector2 pos;
		public bool selected;
		public bool connected;
		public float anim_amt1;
		public float anim_amt2;

		public Cell(int c,int r)
		{
			col = c;
			row = r;
			type = CellType.EMPTY;
		}
	}

	/// <summary>
	/// The 7 x 18 board. Row 0 is the stack's base at the far end; the stack grows toward row 17,
	/// the player's end. Columns wrap (6 and 0 are neighbours), rows don't.
	/// </summary>
	public class Grid
	{
		public const int COLS = 7;
		public const int ROWS = 18;
		public const int START_ROWS = 6;

		/// <summary>
		/// Rates per second: clear growth taken from game.growth_remaining (2.1 rows in about
		/// 0.25 s), the THINK advance button, the SLOW power's recovery (0 to 1 in 4 s), the
		/// selection animation and the rainbow cycle (steps of c_r).
		/// </summary>
		public const float REMAINING_RATE = 8f;
		public const float THINK_RATE = 4f;
		public const float SLOW_RECOVER_RATE = 0.25f;
		public const float ANIM_RATE1 = 8f;
		public const float ANIM_RATE2 = 5f;
		public const float RAINBOW_RATE = 20f;

		/// <summary>
		/// A column's danger goes from 0 to 1 as its front (last block plus growth) moves from
		/// DANGER_START to DANGER_END.
		/// </summary>
		public const float DANGER_START = 12f;
		public const float DANGER_END = 16.5f;

		public Cell[,] cells;
		public float growth = 0f;
		public int connect_count = 0;
		public int connect_score = 0;
		public int tallest_combined = 0;

		// INIT copies the mode's values in before Start.
		public float ACCEL_DEFAULT;
		public float ACCEL_MAX;
		public float ACCEL_TIME_INC;

		RGame game;

		float rainbow_time = 0f;
		int[] fill_col = new int[COLS*ROWS];
		int[] fill_row = new int[COLS*ROWS];
		List<Cell> solos = new List<Cell>();

		static int[] DIR_COL = { 1,-1,0,0 };
		static int[] DIR_ROW = { 0,0,1,-1 };

		public Grid(RGame g)
		{
			game = g;
			cells = new Cell[COLS,ROWS];
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					cells[i,j] = new Cell(i,j);
				}
			}
		}

		//*** GAME START & END *********************************************
		public void Start()
		{
			Clear();
			for(int j=0;j<START_ROWS;j++)
			{
				for(int i=0;i<COLS;i++)
				{
					SetBlock(cells[i,j]);
				}
			}
			game.game_accel = ACCEL_DEFAULT;
			FindTallest();
		}
		public void Clear()
		{
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					EmptyCell(cells[i,j]);
				}
				game.row_danger[i] = 0f;
			}
			growth = 0f;
			tallest_combined = 0;
			SelectNothing();
		}
		public void KillRowsDown(float p)
		{
			for(int j=0;j<ROWS && j<p*ROWS;j++)
			{
				for(int i=0;i<COLS;i++)
				{
					EmptyCell(cells[i,j]);
				}
			}
		}

		//*** UPDATE *******************************************************
		public void Update()
		{
			float dt = RGame.FRAMETIME_ACTUAL;
			game.game_time += dt;

			if(game.game_lost==false)
			{
				float grow = game.game_accel*dt*game.slow_down_factor;
				float take = Mathf.Min(game.growth_remaining,REMAINING_RATE*dt);
				game.growth_remaining -= take;
				grow += take;
				if(game.think_advance==true)
				{
					grow += THINK_RATE*dt;
				}
				growth += grow;
				game.grid_scroll += grow;

				while(growth>=1f && game.game_lost==false)
				{
					if(RowHasBlock(ROWS-1)==true)
					{
						// The first overflow gives up the power and skips the row; the next ends
						// the game.
						if(game.power_destroyed==false)
						{
							game.power_destroyed = true;
							game.PowerDeathEffects();
							game.PowerChopper();
							growth -= 1f;
						}
						else
						{
							game.game_lost = true;
						}
					}
					else
					{
						NewRow();
						growth -= 1f;
					}
				}
			}

			game.game_accel = Mathf.Min(game.game_accel + ACCEL_TIME_INC*dt,ACCEL_MAX);
			game.slow_down_factor = Mathf.Min(1f,game.slow_down_factor + SLOW_RECOVER_RATE*dt);

			//*** DANGER ***
			game.danger_level = 0f;
			for(int i=0;i<COLS;i++)
			{
				game.row_danger[i] = 0f;
				for(int j=ROWS-1;j>=0;j--)
				{
					if(cells[i,j].type!=CellType.EMPTY)
					{
						game.row_danger[i] = Mathf.Clamp01((j+growth-DANGER_START)/(DANGER_END-DANGER_START));
						break;
					}
				}
				game.danger_level = Mathf.Max(game.danger_level,game.row_danger[i]);
			}

			//*** ANIMATION ***
			rainbow_time += dt*RAINBOW_RATE;
			int steps = Mathf.FloorToInt(rainbow_time);
			rainbow_time -= steps;
			Cell c;
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					c = cells[i,j];
					if(c.connected==true)
					{
						c.anim_amt1 = Mathf.Min(1f,c.anim_amt1 + ANIM_RATE1*dt);
						c.anim_amt2 = Mathf.Min(1f,c.anim_amt2 + ANIM_RATE2*dt);
					}
					else
					{
						c.anim_amt1 = Mathf.Max(0f,c.anim_amt1 - ANIM_RATE1*dt);
						c.anim_amt2 = Mathf.Max(0f,c.anim_amt2 - ANIM_RATE2*dt);
					}
					if(c.type==CellType.RAINBOW)
					{
						c.c_r = (c.c_r + steps)%40;
					}
				}
			}
			FindTallest();
		}
		/// <summary>
		/// Every column moves one row toward row 17 and a new random row enters at row 0.
		/// </summary>
		void NewRow()
		{
			for(int j=ROWS-1;j>0;j--)
			{
				for(int i=0;i<COLS;i++)
				{
					CopyCell(cells[i,j-1],cells[i,j]);
				}
			}
			for(int i=0;i<COLS;i++)
			{
				SetBlock(cells[i,0]);
			}
		}
		/// <summary>
		/// One step: each block with an empty cell on its row-0 side moves into it. Rows are
		/// taken from row 1 up, so a block moves at most one row per call.
		/// </summary>
		public bool FallBack()
		{
			bool moved = false;
			for(int j=1;j<ROWS;j++)
			{
				for(int i=0;i<COLS;i++)
				{
					if(cells[i,j].type!=CellType.EMPTY && cells[i,j-1].type==CellType.EMPTY)
					{
						CopyCell(cells[i,j],cells[i,j-1]);
						EmptyCell(cells[i,j]);
						moved = true;
					}
				}
			}
			FindTallest();
			return moved;
		}

		//*** SELECTION ****************************************************
		public void PickCell(Vector2 pos)
		{
			int col = Mathf.RoundToInt(pos.x/RGame.GRID_SZ + 3f);
			int row = Mathf.RoundToInt(pos.y/RGame.GRID_SZ + 9.5f - growth);
			SelectNothing();
			if(col<0 || col>=COLS || row<0 || row>=ROWS || cells[col,row].type==CellType.EMPTY)
				return;
			game.pick_col = col;
			game.pick_row = row;

			Cell start = cells[col,row];
			start.selected = true;
			start.connected = true;

			// Flood fill: a NORMAL start takes its colour and any rainbow, and rainbows carry the
			// fill on; a rainbow start takes only other rainbows.
			bool rainbow_only = (start.type==CellType.RAINBOW);
			int idx = start.c_idx;
			int sp = 0;
			fill_col[sp] = col;
			fill_row[sp] = row;
			sp++;
			Cell nb;
			while(sp>0)
			{
				sp--;
				int c = fill_col[sp];
				int r = fill_row[sp];
				connect_count++;
				for(int d=0;d<4;d++)
				{
					nb = Neighbour(c,r,d);
					if(nb!=null && nb.connected==false)
					{
						if(nb.type==CellType.RAINBOW || (rainbow_only==false && nb.type==CellType.NORMAL && nb.c_idx==idx))
						{
							nb.connected = true;
							fill_col[sp] = nb.col;
							fill_row[sp] = nb.row;
							sp++;
						}
					}
				}
			}
			connect_score = connect_count*connect_count;
		}
		public void SelectNothing()
		{
			ClearMarks();
			connect_count = 0;
			connect_score = 0;
		}
		public bool DestroyConnected(bool effects)
		{
			if(connect_count<2)
				return false;

			Cell c;
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					c = cells[i,j];
					if(c.connected==true)
					{
						if(c.type==CellType.RAINBOW)
							game.destroy_rainbow = true;
						RemoveCell(c,effects);
					}
				}
			}
			game.game_score += connect_score;
			game.power_acquired += connect_score;
			game.game_destroyed += connect_count;
			game.game_actions++;
			game.AddBig(connect_count);
			if(connect_count>=30)
				game.achievements.AchieveAdd((int)AchieveType.COMBO_30);
			if(connect_count>=40)
				game.achievements.AchieveAdd((int)AchieveType.COMBO_40);
			if(connect_count>=50)
				game.achievements.AchieveAdd((int)AchieveType.COMBO_50);
			// The selection ends, but connect_count and connect_score stay until the next pick:
			// GameplayUpdate sets the combo's volume from connect_count after this returns.
			ClearMarks();
			return true;
		}

		//*** POWERS *******************************************************
		public void ScrambleRow(int r)
		{
			for(int i=0;i<COLS;i++)
			{
				if(cells[i,r].type==CellType.NORMAL)
				{
					cells[i,r].c_idx = UnityEngine.Random.Range(0,3);
				}
			}
		}
		/// <summary>
		/// Removes the n blocks nearest the player, from row 17 toward row 0.
		/// </summary>
		public void DestroyTop(int n)
		{
			for(int j=ROWS-1;j>=0 && n>0;j--)
			{
				for(int i=0;i<COLS && n>0;i++)
				{
					if(cells[i,j].type!=CellType.EMPTY)
					{
						RemoveCell(cells[i,j],true);
						n--;
					}
				}
			}
		}
		public void DestroyColor(int idx)
		{
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					if(cells[i,j].type==CellType.NORMAL && cells[i,j].c_idx==idx)
					{
						RemoveCell(cells[i,j],true);
					}
				}
			}
		}
		/// <summary>
		/// Each block of the most common colour becomes one of the other two.
		/// </summary>
		public void Desaturate()
		{
			int[] count = new int[3];
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					if(cells[i,j].type==CellType.NORMAL)
						count[cells[i,j].c_idx]++;
				}
			}
			int idx = 0;
			for(int k=1;k<3;k++)
			{
				if(count[k]>count[idx])
					idx = k;
			}
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					if(cells[i,j].type==CellType.NORMAL && cells[i,j].c_idx==idx)
						cells[i,j].c_idx = (idx + UnityEngine.Random.Range(1,3))%3;
				}
			}
		}
		/// <summary>
		/// Up to three solo blocks, picked at random, become rainbows.
		/// </summary>
		public void MakeSomeSoloRainbow()
		{
			for(int k=0;k<3;k++)
			{
				solos.Clear();
				for(int i=0;i<COLS;i++)
				{
					for(int j=0;j<ROWS;j++)
					{
						if(IsSolo(cells[i,j])==true)
							solos.Add(cells[i,j]);
					}
				}
				if(solos.Count==0)
					return;
				Cell c = solos[UnityEngine.Random.Range(0,solos.Count)];
				c.type = CellType.RAINBOW;
				c.c_r = UnityEngine.Random.Range(0,40);
			}
		}
		public void DestroyNoConnects()
		{
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					if(IsSolo(cells[i,j])==true)
						RemoveCell(cells[i,j],true);
				}
			}
		}

		//*** HELPERS ******************************************************
		void ClearMarks()
		{
			for(int i=0;i<COLS;i++)
			{
				for(int j=0;j<ROWS;j++)
				{
					cells[i,j].selected = false;
					cells[i,j].connected = false;
				}
			}
		}
		/// <summary>
		/// A NORMAL block with no 4-neighbour of its colour and no rainbow beside it.
		/// </summary>
		bool IsSolo(Cell c)
		{
			if(c.type!=CellType.NORMAL)
				return false;
			Cell nb;
			for(int d=0;d<4;d++)
			{
				nb = Neighbour(c.col,c.row,d);
				if(nb!=null && (nb.type==CellType.RAINBOW || (nb.type==CellType.NORMAL && nb.c_idx==c.c_idx)))
					return false;
			}
			return true;
		}
		/// <summary>
		/// The cell beside (col,row) in direction d, wrapping columns; null past either end row.
		/// </summary>
		Cell Neighbour(int col,int row,int d)
		{
			int r = row + DIR_ROW[d];
			if(r<0 || r>=ROWS)
				return null;
			return cells[(col + DIR_COL[d] + COLS)%COLS,r];
		}
		bool RowHasBlock(int r)
		{
			for(int i=0;i<COLS;i++)
			{
				if(cells[i,r].type!=CellType.EMPTY)
					return true;
			}
			return false;
		}
		void FindTallest()
		{
			tallest_combined = 0;
			for(int j=ROWS-1;j>0;j--)
			{
				if(RowHasBlock(j)==true)
				{
					tallest_combined = j;
					return;
				}
			}
		}
		/// <summary>
		/// A cell's centre in game coordinates, where DrawGrid draws it.
		/// </summary>
		Vector2 CellPos(Cell c)
		{
			return new Vector2((c.col-3f)*RGame.GRID_SZ,(c.row-9.5f+growth)*RGame.GRID_SZ);
		}
		/// <summary>
		/// Empties a block, throwing a burst of its colour onto the front particles.
		/// </summary>
		void RemoveCell(Cell c,bool effects)
		{
			if(effects==true)
			{
				Vector2 pos = CellPos(c);
				Color clr = (c.type==CellType.RAINBOW ? game.C_ui_bg3 : game.C_b0[c.c_idx]);
				game.particle_fg.CreateSimpleDown(pos,(int)AtlasIndex.BOX_CORNER2,RGame.GRID_SZD,-0.3f,clr,1f,UnityEngine.Random.Range(0.8f,1f),UnityEngine.Random.Range(-0.2f,-0.6f));
				game.particle_fg.CreateSimpleDown(pos,(int)AtlasIndex.BOX1,RGame.GRID_SZD*0.8f,-0.2f,clr,1f,UnityEngine.Random.Range(0.8f,1f),UnityEngine.Random.Range(-0.4f,-0.9f));
			}
			EmptyCell(c);
		}
		void EmptyCell(Cell c)
		{
			c.type = CellType.EMPTY;
			c.c_idx = 0;
			c.c_r = 0;
			c.selected = false;
			c.connected = false;
			c.anim_amt1 = 0f;
			c.anim_amt2 = 0f;
		}
		void SetBlock(Cell c)
		{
			EmptyCell(c);
			c.type = CellType.NORMAL;
			c.c_idx = UnityEngine.Random.Range(0,3);
		}
		void CopyCell(Cell from,Cell to)
		{
			to.type = from.type;
			to.c_idx = from.c_idx;
			to.c_r = from.c_r;
			to.selected = from.selected;
			to.connected = from.connected;
			to.anim_amt1 = from.anim_amt1;
			to.anim_amt2 = from.anim_amt2;
		}
	}
}
