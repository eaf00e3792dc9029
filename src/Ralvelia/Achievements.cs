/*
 * Tracks progress toward a fixed set of goals, one slot per AchieveType in four parallel arrays
 * sized by NUM_ACHIEVEMENTS. Callers report progress through AchieveAdd, AchieveAddValue or
 * AchieveMax, and each of them routes to AchieveCompare. AchieveCompare marks the goal complete
 * and notifies RGame.NewAchievement the first time the value reaches the goal.
 */
using UnityEngine;
using Ralvelia;

namespace Ralvelia
{
	public class Achievements {
		
		public string[] achieve_names;
		public long[]		achieve_goal;
		public long[]		achieve_value;
		public bool[]		achieve_complete;

		RGame					game;

		public Achievements(RGame gm)
		{
			game = gm;
			achieve_names = new string[(int)AchieveType.NUM_ACHIEVEMENTS];
			achieve_goal	= new long[(int)AchieveType.NUM_ACHIEVEMENTS];
			achieve_value = new long[(int)AchieveType.NUM_ACHIEVEMENTS];
			achieve_complete = new bool[(int)AchieveType.NUM_ACHIEVEMENTS];
			
			for(int i=0;i<(int)AchieveType.NUM_ACHIEVEMENTS;i++)
			{
				achieve_value[i]	= 0;
				achieve_complete[i] = false;
			}
			
			//High Scores
			int a;
			
			a = (int)AchieveType.C_100000;
			achieve_goal[a] = 100000;
			achieve_names[a] = "GET " + achieve_goal[a].ToString() + "$";
			
			a = (int)AchieveType.COMBO_30;
			achieve_goal[a] = 100;
			achieve_names[a] = "30+ COMBO " + achieve_goal[a].ToString() + "*";
			
			a = (int)AchieveType.COMBO_40;
			achieve_goal[a] = 10;
			achieve_names[a] = "40+ COMBO " + achieve_goal[a].ToString() + "*";

			a = (int)AchieveType.COMBO_50;
			achieve_goal[a] = 1;
			achieve_names[a] = "50+ COMBO " + achieve_goal[a].ToString() + "*";
			
			// The goal is divided by 100 for display, so 15000 shows as "CRUSH - 150.00".
			a = (int)AchieveType.CRUSH_150;
			achieve_goal[a] = 15000;
			achieve_names[a] = "CRUSH - " + (achieve_goal[a]/100).ToString() + ".00";
			
			a = (int)AchieveType.REACT_150;
			achieve_goal[a] = 15000;
			achieve_names[a] = "REACT - " + (achieve_goal[a]/100).ToString() + ".00";			
			
			a = (int)AchieveType.CRUSH_15000;
			achieve_goal[a] = 15000;
			achieve_names[a] = "CRUSH - " + achieve_goal[a].ToString();
			
			a = (int)AchieveType.THINK_15000;
			achieve_goal[a] = 15000;
			achieve_names[a] = "THINK - " + achieve_goal[a].ToString();
			
			a = (int)AchieveType.MODES_20_EACH;
			achieve_goal[a] = 3;
			achieve_names[a] = "EVERY MODE 20*";
			
			a = (int)AchieveType.POWERS_5_EACH;
			achieve_goal[a] = 6;
			achieve_names[a] = "EVERY POWER 5*";
		}
		
		/// <summary>
		/// Counts completed slots by scanning every flag, so the cost grows with NUM_ACHIEVEMENTS.
		/// </summary>
		public int GetAchievementCount()
		{
			int cnt = 0;
			for(int i=0; i<(int)AchieveType.NUM_ACHIEVEMENTS; i++)
			{
				if(achieve_complete[i])
					cnt++;
			}
			return cnt;
		}
		
		/// <summary>
		/// Uses &gt;= so that a jump past the goal still completes it. For COMBO_40, whose goal is
		/// 10, the tenth AchieveAdd brings the value to 10 and returns true.
		/// </summary>
		public bool AchieveCompare(int type) {
			if(achieve_value[type] >= achieve_goal[type])
			{
				achieve_complete[type] = true;
				game.NewAchievement(achieve_names[type], type);
				return true;
			}
			return false;
		}
		public bool AchieveAdd(int type) {
			// The value keeps growing after completion, but the early return below stops
			// NewAchievement from firing again for this type.
			achieve_value[type]+=1;
			
			if(achieve_complete[type])
				return false;
			
			return AchieveCompare(type);
		}

		public bool AchieveAddValue(int type, long new_value) {
			achieve_value[type]+=new_value;
			
			if(achieve_complete[type])
				return false;
			
			return AchieveCompare(type);
		}

		public bool AchieveMax(int type, long new_value) {
			// Keeps the highest value seen, for best-score goals where progress must not add up
			// across calls.
			achieve_value[type] = (new_value > achieve_value[type]) ? new_value : achieve_value[type];
			
			if(achieve_complete[type])
				return false;
			
			return AchieveCompare(type);
		}
	}
}
