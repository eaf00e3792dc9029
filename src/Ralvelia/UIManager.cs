/*
 * Runs one UI layer as a fixed pool of 32 reusable elements. CreateUIElement claims a free slot.
 * Update moves each element through its start delay, fade-in, optional lifetime and fade-out, and
 * then hit-tests its buttons. Draw sorts the live elements by draw order and draws each one by
 * type. Every draw clears and re-records that element's buttons, so CheckButtons in the next
 * Update tests exactly what was drawn last. Input leaves only through game.mouse_menu_selection,
 * and the drawing reads RGame state such as menu_selection, rot_180 and the current mode.
 */
using UnityEngine;

namespace Ralvelia
{
	/// <summary>
	/// One panel or pop-up. Its buttons are recorded each time it is drawn, in game coordinates
	/// before the layer's 180° turn, so the hit test checks exactly what was drawn.
	/// </summary>
	public class UIElement
	{
		/// <summary>
		/// Holds the buttons of one drawn element. The options screen, with eight rows and the back
		/// icon, draws nine, the most of any screen here.
		/// </summary>
		public const int MAX_BUTTONS = 12;

		public UIElementType type;
		public Vector2 position;
		public int draw_order;
		public bool alive = false;
		/// <summary>
		/// Alpha multiplier from 0 to 1. It rises by ft/FADE_TIME on each shown frame and falls the
		/// same way while dying.
		/// </summary>
		public float fade;
		/// <summary>
		/// Above 0 it counts down once the element shows, and reaching 0 starts the fade-out.
		/// </summary>
		public float death_timer;
		/// <summary>
		/// Delay before the element shows; it counts down first, then the element fades in.
		/// </summary>
		public float anim_state3;
		/// <summary>
		/// Time shown so far; 0 until the delay is over.
		/// </summary>
		public float timer;
		/// <summary>
		/// Pop-ups flash while set. POPUP_DANGER sets it itself while its warning shows.
		/// </summary>
		public bool flash;
		/// <summary>
		/// Set by DestroyAll or by an expired death_timer. From then on the element only fades and
		/// is freed at fade 0, and TypeExists stops counting it.
		/// </summary>
		public bool dying;
		/// <summary>
		/// Free text for pop-ups: POPUP_GOAL shows s1 as its main line, and POPUP_UNLOCK shows s1
		/// above s2.
		/// </summary>
		public string s1;
		public string s2;

		/// <summary>
		/// Buttons drawn last frame: number, centre and half-size. A locked button is drawn but
		/// never reported.
		/// </summary>
		public int num_buttons;
		public int[] button_id = new int[MAX_BUTTONS];
		public Vector2[] button_pos = new Vector2[MAX_BUTTONS];
		public Vector2[] button_size = new Vector2[MAX_BUTTONS];
		public bool[] button_locked = new bool[MAX_BUTTONS];
	}

	/// <summary>
	/// One UI layer (BACK, FRONT or TOP): a fixed pool of elements that fade in and out, draw
	/// themselves through RGame's quad writers and report the button under the pointer in
	/// game.mouse_menu_selection.
	/// </summary>
	public class UIManager
	{
		/// <summary>
		/// POPUP_TIME is the time, in seconds, that the three self-timed pop-ups live once shown.
		/// DANGER_SHOW is the danger_level above which POPUP_DANGER flashes.
		/// </summary>
		public const int MAX_UI_ELEMENTS = 32;
		public const float POPUP_TIME = 2f;
		public const float DANGER_SHOW = 0.5f;
		/// <summary>
		/// Radians per second fed to Sin for flashing, so one flash cycle lasts 2π/12, about 0.52
		/// s.
		/// </summary>
		public const float FLASH_SPEED = 12f;

		/// <summary>
		/// Half-width and half-height of a full panel. DrawPanel doubles them for the frame (330 x
		/// 690) and puts the title 40 px inside the top edge, at y = 40 - 345 = -305.
		/// </summary>
		public const float PANEL_W = 165f;
		public const float PANEL_H = 345f;
		public const float FRAME_SZ = 13.2f;
		/// <summary>
		/// DrawRow puts labels at x = -155 and values at x = 155, 10 px inside the panel's 165
		/// half-width.
		/// </summary>
		public const float ROW_X = 155f;
		public const float TITLE_SCALE = 0.55f;
		public const float TEXT_SCALE = 0.5f;
		public const float LINE_SCALE = 0.35f;

		/// <summary>
		/// Offsets from the element's position; the sizes are half-sizes, as DrawButton takes them.
		/// PLAY spans x from -60 to 160 and the back icon from -157 to -93.
		/// </summary>
		public static Vector2 BACK_POS = new Vector2(-125f,290f);
		public static Vector2 PLAY_POS = new Vector2(50f,290f);
		public static Vector2 PLAY_SIZE = new Vector2(110f,30f);
		public static Vector2 ICON_SIZE = new Vector2(32f,30f);
		public static Vector2 SCHEME_SIZE = new Vector2(28f,28f);
		public static Vector2 MENU_SIZE = new Vector2(140f,34f);
		public static Vector2 ROW_SIZE = new Vector2(150f,26f);

		/// <summary>
		/// Options rows top to bottom, by the menu_selection OptionsUpdate acts on.
		/// </summary>
		public static int[] OPTION_ORDER = { 0,1,2,4,5,6,7,3 };
		/// <summary>
		/// Indexed by button id, not by row. Id 3, CREDITS, is drawn last and shows no value
		/// because GetOptionValue returns "" for it.
		/// </summary>
		public static string[] OPTION_NAMES = { "MUSIC","SOUND","ANGLE","CREDITS","SPIN","LOCK","OVERLAY","TWO TOUCH" };
		/// <summary>
		/// Drawn 50 px apart from y = -180; the empty entry leaves a blank line.
		/// </summary>
		public static string[] CREDITS_LINES = { "DESIGN AND CODE","ART AND SOUND","","THANK YOU","FOR PLAYING" };
		/// <summary>
		/// Labels by what MoreGamesUpdate opens for each selection: 4 is the whole catalogue, 5
		/// and 6 open the sixth and fifth game.
		/// </summary>
		public static int[] MORE_ORDER = { 0,1,2,3,6,5,4 };
		/// <summary>
		/// Indexed by selection id, the same value DrawMoreGames records as the button id.
		/// </summary>
		public static string[] MORE_NAMES = { "GAME 1","GAME 2","GAME 3","GAME 4","ALL GAMES","GAME 6","GAME 5" };

		public UIElement[] ui_element;
		/// <summary>
		/// Set by Initialize; CheckButtons compares it with UILayer.BACK to decide whether to turn
		/// the pointer.
		/// </summary>
		public int layer;

		/// <summary>
		/// Scratch list of slot indices that Draw rebuilds each call.
		/// </summary>
		private int[] draw_list;
		private RGame game;

		//**************************************************************
		//*** INITIALIZE ******************************************************
		//**************************************************************
		public UIManager(RGame g)
		{
			// Every element and its button arrays are created here once; later elements only reuse
			// slots.
			game = g;
			ui_element = new UIElement[MAX_UI_ELEMENTS];
			draw_list = new int[MAX_UI_ELEMENTS];
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				ui_element[i] = new UIElement();
			}
		}
		/// <summary>
		/// Frees every slot at once with no fade-out, unlike DestroyAll.
		/// </summary>
		public void Initialize(int l)
		{
			layer = l;
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				ui_element[i].alive = false;
			}
		}
		/// <summary>
		/// Returns the slot index, or -1 when all 32 slots are alive, counting elements that are
		/// still fading out. Every field is reset because slots are reused.
		/// </summary>
		public int CreateUIElement(Vector2 pos,int draw_order,UIElementType type,string s1="",string s2="")
		{
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				UIElement e = ui_element[i];
				if(e.alive==false)
				{
					e.type = type;
					e.position = pos;
					e.draw_order = draw_order;
					e.alive = true;
					e.fade = 0f;
					e.death_timer = 0f;
					e.anim_state3 = 0f;
					e.timer = 0f;
					e.flash = false;
					e.dying = false;
					e.s1 = s1;
					e.s2 = s2;
					// Clearing the count stops a reused slot from reporting the previous element's
					// buttons before its first draw.
					e.num_buttons = 0;
					// RGame gives these pop-ups no lifetime of their own.
					switch(type)
					{
					case UIElementType.POPUP_MODE_START:
					case UIElementType.POPUP_POWER_READY:
					case UIElementType.POPUP_POWER_DESTROYED:
						e.death_timer = POPUP_TIME;
						break;
					}
					return i;
				}
			}
			// With no free slot the element is not created at all.
			return -1;
		}
		/// <summary>
		/// Also marks free slots, which is harmless: Update skips them, and CreateUIElement clears
		/// dying when a slot is reused.
		/// </summary>
		public void DestroyAll()
		{
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				ui_element[i].dying = true;
			}
		}
		/// <summary>
		/// Ignores dying elements, so a new element of the same type can be created while the old
		/// one fades out.
		/// </summary>
		public bool TypeExists(UIElementType type)
		{
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				if(ui_element[i].alive==true && ui_element[i].dying==false && ui_element[i].type==type)
					return true;
			}
			return false;
		}

		//**************************************************************
		//*** UPDATE **********************************************************
		//**************************************************************
		public void Update(bool check_input)
		{
			float ft = RGame.FRAMETIME_ACTUAL;
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				UIElement e = ui_element[i];
				if(e.alive==false)
					continue;
				// A dying element fades out from wherever it is; one still waiting is freed at once.
				if(e.dying==true)
				{
					e.fade -= ft/RGame.FADE_TIME;
					if(e.fade<=0f)
						e.alive = false;
					continue;
				}
				// While the delay runs, no fade, timer, lifetime or input is processed, and
				// DrawElement skips the element. Any overshoot below 0 is dropped.
				if(e.anim_state3>0f)
				{
					e.anim_state3 -= ft;
					continue;
				}
				// timer is raised just below, so each of these cues plays only on the first frame
				// the element shows.
				if(e.timer==0f)
				{
					switch(e.type)
					{
					case UIElementType.POPUP_GOAL:
						game.audio.PlayCue((int)SoundCue.ACHIEVE);
						break;
					case UIElementType.POPUP_UNLOCK:
						game.audio.PlayCue((int)SoundCue.UNLOCK);
						break;
					case UIElementType.POPUP_POWER_DESTROYED:
						game.audio.PlayCue((int)SoundCue.POWER_DESTROYED);
						break;
					}
				}
				e.timer += ft;
				e.fade = Mathf.Min(1f,e.fade + ft/RGame.FADE_TIME);
				// A death_timer of 0 means no lifetime. For the three types given POPUP_TIME,
				// dying is set 2 s after the delay ends, and the fade-out follows.
				if(e.death_timer>0f)
				{
					e.death_timer -= ft;
					if(e.death_timer<=0f)
						e.dying = true;
				}
				// The cue plays only on the frame warn turns from false to true. For example,
				// danger_level 0.6 against DANGER_SHOW 0.5 sets flash, and a steady 0.6 stays
				// silent after that.
				if(e.type==UIElementType.POPUP_DANGER)
				{
					bool warn = (game.danger_level > DANGER_SHOW);
					if(warn==true && e.flash==false)
						game.audio.PlayCue((int)SoundCue.DANGER);
					e.flash = warn;
				}
				// With check_input false the layer keeps animating but reports nothing.
				if(check_input==true)
					CheckButtons(e);
			}
		}
		/// <summary>
		/// Tests the buttons recorded by the last DrawElement. It only writes mouse_menu_selection
		/// on a hit and never clears it, so where buttons overlap, the last one tested wins, across
		/// elements too.
		/// </summary>
		public void CheckButtons(UIElement e)
		{
			// FRONT and TOP are turned 180° about (0,0) by RGame.Rot180, so the pointer is turned
			// back the same way before the test.
			Vector2 p = game.mouse_position;
			// The BACK layer is drawn unturned, so its pointer is used as it is.
			if(layer!=(int)UILayer.BACK && game.rot_180==true)
				p = -p;
			for(int b=0;b<e.num_buttons;b++)
			{
				// Bounds are inclusive. For example, PLAY recorded at (50,290) with half-size
				// (110,30) is hit by a pointer at (150,300), since 100 <= 110 and 10 <= 30.
				if(e.button_locked[b]==false && Mathf.Abs(p.x-e.button_pos[b].x)<=e.button_size[b].x && Mathf.Abs(p.y-e.button_pos[b].y)<=e.button_size[b].y)
				{
					game.mouse_menu_selection = e.button_id[b];
				}
			}
		}

		//**************************************************************
		//*** DRAW ************************************************************
		//**************************************************************
		public void Draw()
		{
			// Live elements sorted by draw order; equal orders keep their slot order.
			int n = 0;
			// Insertion sort by draw_order. Slots with orders 2, 1, 2 in slots 0, 1, 2 give the
			// list 1, 0, 2.
			for(int i=0;i<MAX_UI_ELEMENTS;i++)
			{
				if(ui_element[i].alive==true)
				{
					int j = n;
					// The strict > keeps equal orders in slot order.
					while(j>0 && ui_element[draw_list[j-1]].draw_order > ui_element[i].draw_order)
					{
						draw_list[j] = draw_list[j-1];
						j--;
					}
					draw_list[j] = i;
					n++;
				}
			}
			for(int k=0;k<n;k++)
			{
				DrawElement(ui_element[draw_list[k]]);
			}
		}
		public void DrawElement(UIElement e)
		{
			if(e.anim_state3>0f)
				return;
			// Reset on each draw so the hit list is only this frame's buttons. An element that
			// draws none, such as POPUP_DANGER while not flashing, reports nothing.
			e.num_buttons = 0;
			switch(e.type)
			{
			case UIElementType.MAIN_MENU:
				DrawMainMenu(e);
				break;
			case UIElementType.OPTIONS:
				DrawOptions(e);
				break;
			case UIElementType.LEVELS:
				DrawLevels(e);
				break;
			case UIElementType.POWER_PICK:
				DrawPowerPick(e);
				break;
			case UIElementType.STATS:
				DrawStats(e);
				break;
			case UIElementType.MORE_GAMES:
				DrawMoreGames(e);
				break;
			case UIElementType.PAUSE:
				DrawPause(e);
				break;
			case UIElementType.GAME_OVER:
				DrawGameOver(e);
				break;
			case UIElementType.GRID_STATS:
				DrawGridStats(e);
				break;
			case UIElementType.POWERS:
				DrawPowers(e);
				break;
			case UIElementType.PAUSE_BUTTON:
				// Kept in the wide bottom-left corner of the screen: under rot_180 this layer is
				// turned about (0,0), so it is drawn at the opposite point.
				DrawButton(e,9,(game.rot_180==true ? new Vector2(210f,-350f) : new Vector2(-210f,350f)),ICON_SIZE,"","",(int)AtlasIndex.ICON_PAUSE,false,false);
				break;
			// Stays alive while not flashing, but draws nothing.
			case UIElementType.POPUP_DANGER:
				if(e.flash==true)
					DrawPopup(e,"","DANGER",true);
				break;
			case UIElementType.POPUP_MODE_START:
				// The name is read from the current mode on each frame, not from s1.
				DrawPopup(e,"",game.GetModeName(game.game_mode),e.flash);
				break;
			case UIElementType.POPUP_POWER_READY:
				DrawPopup(e,"POWER READY",game.GetPowerName(game.power_selected),e.flash);
				break;
			case UIElementType.POPUP_POWER_DESTROYED:
				DrawPopup(e,"POWER DESTROYED",game.GetPowerName(game.power_selected),e.flash);
				break;
			case UIElementType.POPUP_GOAL:
				DrawPopup(e,"ACHIEVEMENT",e.s1,e.flash);
				break;
			case UIElementType.POPUP_UNLOCK:
				DrawPopup(e,e.s1,e.s2,e.flash);
				break;
			}
		}

		//**************************************************************
		//*** SCREENS *********************************************************
		//**************************************************************
		public void DrawMainMenu(UIElement e)
		{
			// The quit confirmation replaces the menu and reuses ids 0 and 9, so an id's meaning
			// depends on sub_state.
			DrawPanel(e,PANEL_W,PANEL_H,"");
			DrawText(e,"RALVELIA",Vector2.up*-270f,0.8f,game.C_ui_hi1,StringOffset.CENTER);
			if(game.game_state==GameState.GS_MAIN_MENU && (game.sub_state==(int)MenuState.THANKS || game.sub_state==(int)MenuState.QUIT_OUT))
			{
				DrawText(e,"LEAVE THE GAME?",Vector2.up*-110f,0.45f,game.C_ui_hi4,StringOffset.CENTER);
				DrawButton(e,0,Vector2.up*-20f,MENU_SIZE,"QUIT","",-1,false,false);
				DrawButton(e,9,Vector2.up*60f,MENU_SIZE,"BACK","",-1,false,false);
				return;
			}
			DrawButton(e,0,Vector2.up*-150f,MENU_SIZE,"PLAY","",-1,false,false);
			DrawButton(e,1,Vector2.up*-70f,MENU_SIZE,"OPTIONS","",-1,false,false);
			// marked lights the button while more_games_new is set.
			DrawButton(e,2,Vector2.up*10f,MENU_SIZE,"MORE GAMES",(game.more_games_new==true ? "NEW" : ""),-1,game.more_games_new,false);
			DrawButton(e,3,Vector2.up*90f,MENU_SIZE,"HIGH SCORES","",-1,false,false);
			// Id 9 is the back action on every screen that draws this icon.
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
			DrawSchemeButtons(e,new Vector2(75f,290f));
		}
		public void DrawOptions(UIElement e)
		{
			// The same element shows credits or options, depending on sub_state.
			if(game.game_state==GameState.GS_OPTIONS && game.sub_state==(int)OptionState.CREDITS)
			{
				DrawPanel(e,PANEL_W,PANEL_H,"CREDITS");
				for(int i=0;i<CREDITS_LINES.Length;i++)
				{
					DrawText(e,CREDITS_LINES[i],Vector2.up*(-180f+i*50f),0.45f,game.C_ui_hi4,StringOffset.CENTER);
				}
				DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
				return;
			}
			DrawPanel(e,PANEL_W,PANEL_H,"OPTIONS");
			for(int k=0;k<OPTION_ORDER.Length;k++)
			{
				int id = OPTION_ORDER[k];
				// Row k sits at y = -235 + 62k, so CREDITS in row 7 lands at y = 199. The label
				// and value come from the id, not the row.
				DrawButton(e,id,Vector2.up*(-235f+k*62f),ROW_SIZE,OPTION_NAMES[id],GetOptionValue(id),-1,false,false);
			}
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
		}
		/// <summary>
		/// Id 3 (credits) and any unknown id return "", which draws a one-line button.
		/// </summary>
		public string GetOptionValue(int id)
		{
			switch(id)
			{
			case 0: return game.VolumeString(game.option_volume_music);
			case 1: return game.VolumeString(game.option_volume_sfx);
			case 2: return game.GetAngleString(game.option_angle+1);
			case 4: return game.GetSpinString(game.option_spin);
			case 5: return (game.option_lock==true ? "ON" : "OFF");
			case 6: return game.GetOverlayString(game.option_overlay);
			case 7: return game.Get2TouchString(game.option_2touch);
			}
			return "";
		}
		public void DrawLevels(UIElement e)
		{
			DrawPanel(e,PANEL_W,PANEL_H,"SELECT MODE");
			for(int i=0;i<3;i++)
			{
				// Only CRUSH has an XP threshold; it opens once game_xp passes crush_xp.
				bool locked = (i==(int)GameMode.CRUSH && game.game_xp<=game.crush_xp);
				// A locked row shows the XP needed with a $ suffix. Since the test is <=, a
				// game_xp exactly equal to crush_xp still locks.
				string s = (locked==true ? game.ConvertToScore(game.crush_xp)+"$" : game.mode_line1[i]+" / "+game.mode_line2[i]);
				// Button ids 0 to 2 are mode numbers. The current mode is marked, and a locked row
				// is drawn but never reported.
				DrawButton(e,i,Vector2.up*(-235f+i*64f),ROW_SIZE,game.GetModeName(i),s,-1,game.game_mode==i,locked);
			}
			// The current mode picks the row of every score table below.
			int m = game.game_mode;
			if(game.show_top10==true)
			{
				DrawText(e,"BLOCKS",new Vector2(20f,-55f),LINE_SCALE,game.C_ui_hi1,StringOffset.RIGHT);
				DrawText(e,"TIME",new Vector2(ROW_X,-55f),LINE_SCALE,game.C_ui_hi1,StringOffset.RIGHT);
				for(int j=0;j<10;j++)
				{
					float y = -30f+j*20f;
					DrawText(e,(j+1).ToString()+".",new Vector2(-ROW_X,y),LINE_SCALE,game.C_ui_hi3,StringOffset.LEFT);
					DrawText(e,game.ConvertToScore(game.blocks10[m,j]),new Vector2(20f,y),LINE_SCALE,game.C_ui_hi4,StringOffset.RIGHT);
					DrawText(e,game.FloatToString2Decimal(game.time10[m,j]),new Vector2(ROW_X,y),LINE_SCALE,game.C_ui_hi4,StringOffset.RIGHT);
				}
			}
			else
			{
				DrawText(e,"BEST BLOCKS",Vector2.up*-50f,0.4f,game.C_ui_hi3,StringOffset.CENTER);
				DrawText(e,game.ConvertToScore(game.best_blocks[m]),Vector2.up*-18f,0.6f,game.C_ui_hi1,StringOffset.CENTER);
				DrawText(e,"BEST TIME",Vector2.up*40f,0.4f,game.C_ui_hi3,StringOffset.CENTER);
				DrawText(e,game.FloatToString2Decimal(game.best_time[m]),Vector2.up*72f,0.6f,game.C_ui_hi1,StringOffset.CENTER);
			}
			// Id 7 flips between the two views, so its caption names the other one.
			DrawButton(e,7,new Vector2(-40f,215f),new Vector2(120f,24f),(game.show_top10==true ? "BEST" : "TOP 10"),"",-1,false,false);
			// Id 6 exists only while GameCenterActive is true.
			if(game.GameCenterActive()==true)
				DrawButton(e,6,new Vector2(125f,215f),ICON_SIZE,"","",(int)AtlasIndex.ICON_GC,false,false);
			DrawButton(e,8,PLAY_POS,PLAY_SIZE,"PLAY","",-1,false,false);
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
		}
		public void DrawPowerPick(UIElement e)
		{
			DrawPanel(e,PANEL_W,PANEL_H,"SELECT POWER");
			// Two columns: i%2 picks x = -80 or 80, and i/2 the row. For example, i = 3 goes to
			// (80,-173).
			for(int i=0;i<6;i++)
			{
				// A power opens once game_xp passes its power_xp; a threshold of 0 needs nothing.
				bool locked = (game.power_xp[i]>0 && game.game_xp<=game.power_xp[i]);
				Vector2 pos = new Vector2(-80f+160f*(i%2),-235f+62f*(i/2));
				DrawButton(e,i,pos,new Vector2(76f,26f),game.GetPowerName(i),(locked==true ? game.ConvertToScore(game.power_xp[i])+"$" : ""),-1,game.power_selected==i,locked);
			}
			int p = game.power_selected;
			DrawText(e,game.power_desc1[p],Vector2.up*-40f,0.45f,game.C_ui_hi4,StringOffset.CENTER);
			DrawText(e,game.power_desc2[p],Vector2.up*-10f,0.45f,game.C_ui_hi4,StringOffset.CENTER);
			DrawText(e,game.power_desc3[p],Vector2.up*20f,0.45f,game.C_ui_hi4,StringOffset.CENTER);

			// The same per-mode tables SetPowerRequired reads.
			int cost;
			// THINK and any other mode fall to power_require0.
			switch(game.game_mode)
			{
			case (int)GameMode.REACT:
				cost = game.power_require1[p];
				break;
			case (int)GameMode.CRUSH:
				cost = game.power_require2[p];
				break;
			default:
				cost = game.power_require0[p];
				break;
			}
			DrawText(e,"COST IN "+game.GetModeName(game.game_mode),Vector2.up*90f,0.4f,game.C_ui_hi3,StringOffset.CENTER);
			DrawText(e,game.ConvertToScore(cost),Vector2.up*122f,0.6f,game.C_ui_hi1,StringOffset.CENTER);
			DrawButton(e,8,PLAY_POS,PLAY_SIZE,"PLAY","",-1,false,false);
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
		}
		public void DrawStats(UIElement e)
		{
			DrawPanel(e,PANEL_W,PANEL_H,"STATS");
			for(int m=0;m<3;m++)
			{
				float y = -275f+m*78f;
				DrawRow(e,y,game.GetModeName(m),"PLAYED "+game.mode_played[m].ToString(),LINE_SCALE,game.C_ui_hi1);
				DrawRow(e,y+19f,"BLOCKS",game.ConvertToScore(game.mode_blocks[m]),LINE_SCALE,game.C_ui_hi4);
				DrawRow(e,y+38f,"TIME",game.FloatToString1Decimal(game.mode_time[m]),LINE_SCALE,game.C_ui_hi4);
				DrawRow(e,y+57f,"BEST",game.ConvertToScore(game.best_blocks[m])+" / "+game.FloatToString2Decimal(game.best_time[m]),LINE_SCALE,game.C_ui_hi4);
			}
			DrawRow(e,-35f,"XP",game.ConvertToScore(game.game_xp)+"$",LINE_SCALE,game.C_ui_hi1);
			Achievements a = game.achievements;
			DrawRow(e,-8f,"ACHIEVEMENTS",a.GetAchievementCount().ToString()+"/10",LINE_SCALE,game.C_ui_hi1);
			for(int j=0;j<(int)AchieveType.NUM_ACHIEVEMENTS;j++)
			{
				DrawRow(e,16f+j*19f,a.achieve_names[j],(a.achieve_complete[j]==true ? "DONE" : "-"),LINE_SCALE,(a.achieve_complete[j]==true ? game.C_ui_hi4 : game.C_ui_hi3));
			}
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
		}
		public void DrawMoreGames(UIElement e)
		{
			DrawPanel(e,PANEL_W,PANEL_H,"MORE GAMES");
			for(int k=0;k<MORE_ORDER.Length;k++)
			{
				// Row k is labelled and reported by MORE_ORDER[k]. For example, row 4 reports id 6
				// and shows "GAME 5".
				DrawButton(e,MORE_ORDER[k],Vector2.up*(-240f+k*64f),ROW_SIZE,MORE_NAMES[MORE_ORDER[k]],"",-1,false,false);
			}
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
		}
		public void DrawPause(UIElement e)
		{
			// A smaller panel. Its ids mean 9 resume, 2 options and 1 quit, which differ from the
			// main menu's ids.
			DrawPanel(e,150f,185f,"PAUSED");
			DrawButton(e,9,Vector2.up*-75f,MENU_SIZE,"RESUME","",-1,false,false);
			DrawButton(e,2,Vector2.up*-5f,MENU_SIZE,"OPTIONS","",-1,false,false);
			DrawButton(e,1,Vector2.up*65f,MENU_SIZE,"QUIT","",-1,false,false);
			DrawSchemeButtons(e,new Vector2(-30f,135f));
		}
		public void DrawGameOver(UIElement e)
		{
			int m = game.game_mode;
			DrawPanel(e,PANEL_W,PANEL_H,"GAME OVER");
			DrawText(e,game.GetModeName(m),Vector2.up*-255f,0.45f,game.C_ui_hi3,StringOffset.CENTER);
			DrawRow(e,-205f,"BLOCKS",game.ConvertToScore(game.bonus_base),0.4f,game.C_ui_hi4);
			DrawRow(e,-171f,"TIME",game.FloatToString2Decimal(game.bonus_time),0.4f,game.C_ui_hi4);
			// The three game_big entries, joined by slashes.
			DrawRow(e,-137f,"BIGGEST",game.game_big[0].ToString()+"/"+game.game_big[1].ToString()+"/"+game.game_big[2].ToString(),0.4f,game.C_ui_hi4);
			// The XP line shows the sum of both bonuses.
			DrawRow(e,-103f,"XP","+"+(game.bonus_xp_blocks+game.bonus_xp_time).ToString()+"$",0.4f,game.C_ui_hi1);
			DrawRow(e,-69f,"BEST",game.ConvertToScore(game.best_blocks[m]),0.4f,game.C_ui_hi3);
			DrawRow(e,-35f,"BEST TIME",game.FloatToString2Decimal(game.best_time[m]),0.4f,game.C_ui_hi3);
			DrawButton(e,0,Vector2.up*60f,MENU_SIZE,"REPLAY","",-1,false,false);
			DrawButton(e,9,BACK_POS,ICON_SIZE,"","",(int)AtlasIndex.ICON_BACK,false,false);
			DrawSchemeButtons(e,new Vector2(75f,290f));
		}

		//**************************************************************
		//*** HUD *************************************************************
		//**************************************************************
		public void DrawGridStats(UIElement e)
		{
			// Bottom-left strip beside the board, above the pause button.
			DrawText(e,game.GetModeName(game.game_mode),new Vector2(-208f,245f),0.3f,game.C_ui_hi0,StringOffset.CENTER);
			DrawText(e,game.ConvertToScore(game.game_score),new Vector2(-208f,270f),0.3f,game.C_ui_fg3,StringOffset.CENTER);
			// The timer line is left out in THINK.
			if(game.game_mode!=(int)GameMode.THINK)
				DrawText(e,game.FloatToString1Decimal(game.game_time),new Vector2(-208f,295f),0.3f,game.C_ui_fg3,StringOffset.CENTER);
		}
		public void DrawPowers(UIElement e)
		{
			// Bottom-right strip beside the board: charge, THINK's advance button, power button.
			Vector2 pos = new Vector2(210f,350f);
			string name = game.GetPowerName(game.power_selected);
			if(game.game_mode==(int)GameMode.THINK)
				DrawButton(e,8,new Vector2(210f,260f),ICON_SIZE,"","",(int)AtlasIndex.ICON_ADVANCE,false,false);
			// With the power destroyed, only the name and LOST are shown and no id 0 button is
			// recorded. THINK's advance button is still drawn above.
			if(game.power_destroyed==true)
			{
				DrawText(e,name,pos+Vector2.up*-10f,0.29f,game.C_ui_bg0,StringOffset.CENTER);
				DrawText(e,"LOST",pos+Vector2.up*12f,0.29f,game.C_ui_hi0,StringOffset.CENTER);
				return;
			}
			DrawText(e,game.power_acquired.ToString(),new Vector2(210f,200f),0.3f,game.C_ui_fg3,StringOffset.CENTER);
			DrawText(e,"/"+game.power_required.ToString(),new Vector2(210f,222f),0.3f,game.C_ui_fg3,StringOffset.CENTER);
			// Charge fraction, clamped to 0..1. For example, 300 of 400 gives 0.75.
			float f = Mathf.Clamp01((float)game.power_acquired/(float)game.power_required);
			// Quad writers take absolute positions, so the element's position is added here;
			// DrawText adds it by itself.
			Vector2 bar = e.position + new Vector2(210f,305f);
			game.DrawQuadBarHorizontal(bar,5f,5f,60f,Fade(game.C_ui_bg0,e.fade),(int)AtlasIndex.BOX_CORNER2);
			// Shifting the centre by 30f - 30 keeps the fill's left edge at the background's -30.
			// For example, f = 0.75 gives centre -7.5 and length 45, so the fill spans -30 to 15.
			game.DrawQuadBarHorizontal(bar+Vector2.right*(30f*f-30f),5f,5f,60f*f,Fade(game.C_ui_hi0,e.fade),(int)AtlasIndex.BOX_CORNER2);
			// Sin is positive for half of each cycle, so the ready button is lit for about 0.26 s,
			// then unlit for about 0.26 s.
			bool lit = (game.power_ready==true && Mathf.Sin(e.timer*FLASH_SPEED)>0f);
			DrawButton(e,0,pos,new Vector2(36f,28f),name,"",-1,lit,false);
		}

		//**************************************************************
		//*** HELPERS *********************************************************
		//**************************************************************
		/// <summary>
		/// Draws a button and records it for the hit test. pos is relative to the element; size
		/// is the half-size. s1 is the label, s2 an optional smaller second line, icon an
		/// AtlasIndex or -1.
		/// </summary>
		public void DrawButton(UIElement e,int id,Vector2 pos,Vector2 size,string s1,string s2,int icon,bool marked,bool locked)
		{
			// Made absolute before recording, so the hit test works in game coordinates.
			pos += e.position;
			int b = e.num_buttons;
			e.button_id[b] = id;
			e.button_pos[b] = pos;
			e.button_size[b] = size;
			e.button_locked[b] = locked;
			e.num_buttons++;

			Color bg = game.C_ui_bg3;
			Color fg = game.C_ui_hi4;
			// Colour priority is locked, then the current menu_selection, then marked.
			if(locked==true)
			{
				bg = game.C_ui_bg0;
				fg = game.C_ui_bg2;
			}
			else if(game.menu_selection==id)
			{
				bg = game.C_ui_hi0;
				fg = game.C_ui_fg3;
			}
			else if(marked==true)
			{
				bg = game.C_ui_hi2;
				fg = game.C_ui_fg3;
			}
			// The middle length is (size.x - size.y)*2, and end caps of size.y fill out the total
			// half-width size.x. MENU_SIZE gives a 212 px middle and a 280 px bar.
			game.DrawQuadBarHorizontal(pos,size.y,size.y,(size.x-size.y)*2f,Fade(bg,e.fade),(int)AtlasIndex.BOX_CORNER2);
			if(icon>=0)
				game.DrawQuadUI(pos,size.y*0.7f,size.y*0.7f,fg,e.fade,icon);

			// Labels shrink to fit the button.
			float fit = (size.x*2f-8f)/RGame.GRID_SZ;
			if(s2.Length==0)
			{
				game.DrawMonoString(s1,pos,Mathf.Min(TEXT_SCALE,fit/s1.Length),Fade(fg,e.fade),StringOffset.CENTER);
			}
			else
			{
				game.DrawMonoString(s1,pos+Vector2.up*-9f,Mathf.Min(0.45f,fit/s1.Length),Fade(fg,e.fade),StringOffset.CENTER);
				// The second line is smaller and drawn at 0.8 of the element's alpha.
				game.DrawMonoString(s2,pos+Vector2.up*12f,Mathf.Min(0.32f,fit/s2.Length),Fade(fg,0.8f*e.fade),StringOffset.CENTER);
			}
		}
		public void DrawSchemeButtons(UIElement e,Vector2 pos)
		{
			// Swatches of the previous (10) and next (11) colour schemes.
			DrawButton(e,10,pos,SCHEME_SIZE,"","",-1,false,false);
			game.DrawQuadUI(e.position+pos,16f,16f,game.C_scheme_bg[game.scheme_prev],e.fade,(int)AtlasIndex.BOX2);
			pos.x += 60f;
			DrawButton(e,11,pos,SCHEME_SIZE,"","",-1,false,false);
			game.DrawQuadUI(e.position+pos,16f,16f,game.C_scheme_bg[game.scheme_next],e.fade,(int)AtlasIndex.BOX2);
		}
		public void DrawPanel(UIElement e,float w,float h,string title)
		{
			// The panel fill is drawn at 0.95 of the element's alpha, so the background shows
			// faintly through it.
			game.DrawQuadUI(e.position,w,h,game.C_ui_bg1,0.95f*e.fade,(int)AtlasIndex.BOX2);
			game.DrawFrame(e.position,FRAME_SZ,w*2f,h*2f,Fade(game.C_ui_bg3,e.fade),(int)AtlasIndex.RING2);
			DrawText(e,title,Vector2.up*(40f-h),TITLE_SCALE,game.C_ui_hi1,StringOffset.CENTER);
		}
		/// <summary>
		/// A bar at the element's position with an optional small top line and a main line. Under
		/// rot_90 it is turned 270° about its position, like DrawXP.
		/// </summary>
		public void DrawPopup(UIElement e,string top,string main,bool flashing)
		{
			// Quad index before the pop-up is drawn, so PreviousQuadsRotate turns only this
			// pop-up's quads.
			int preidx = game.quadIndex;
			Color c = game.C_ui_hi1;
			if(flashing==true)
				c = Color.Lerp(game.C_ui_hi0,game.C_ui_hi2,0.5f+0.5f*Mathf.Sin(e.timer*FLASH_SPEED));
			// Half-height is 38 with a top line and 26 without one.
			float h = (top.Length>0 ? 38f : 26f);
			// Width comes from the longer line at its text scale. For example, "DANGER" alone
			// gives 6 × 0.55 = 3.3 GRID_SZ.
			float w = Mathf.Max(top.Length*0.4f,main.Length*0.55f)*RGame.GRID_SZ;
			game.DrawQuadBarHorizontal(e.position,h,h,w,Fade(c,0.9f*e.fade),(int)AtlasIndex.BOX_CORNER2);
			if(top.Length>0)
			{
				DrawText(e,top,Vector2.up*-14f,0.4f,game.C_ui_fg2,StringOffset.CENTER);
				DrawText(e,main,Vector2.up*10f,0.55f,game.C_ui_fg3,StringOffset.CENTER);
			}
			else
			{
				DrawText(e,main,Vector2.zero,0.55f,game.C_ui_fg3,StringOffset.CENTER);
			}
			if(game.rot_90==true)
				game.PreviousQuadsRotate(preidx,e.position,RGame.DEGREES_270);
		}
		/// <summary>
		/// A label at the panel's left edge and its value at the right edge.
		/// </summary>
		public void DrawRow(UIElement e,float y,string label,string value,float scale,Color c)
		{
			// The label is left-aligned and the value right-aligned, so both hug the panel's inner
			// edges.
			DrawText(e,label,new Vector2(-ROW_X,y),scale,c,StringOffset.LEFT);
			DrawText(e,value,new Vector2(ROW_X,y),scale,c,StringOffset.RIGHT);
		}
		public void DrawText(UIElement e,string s,Vector2 pos,float scale,Color c,StringOffset so)
		{
			// pos is relative to the element. The element's fade replaces the colour's own alpha.
			game.DrawMonoString(s,e.position+pos,scale,Fade(c,e.fade),so);
		}
		/// <summary>
		/// Sets alpha rather than scaling it. Color is a struct, so the caller's colour is left
		/// unchanged.
		/// </summary>
		public Color Fade(Color c,float a)
		{
			c.a = a;
			return c;
		}
	}
}
