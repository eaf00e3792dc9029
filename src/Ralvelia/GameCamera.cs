/*
 * Builds a per-frame camera offset by summing up to ten timed shakes held in a ring of parallel
 * slot arrays. Each active slot samples a strength curve from camera_shake and scales it by its
 * own strength. ProcessShake then turns that strength into a random offset. Update must run once
 * per frame, because each sample advances the slot's time by RGame.FRAMETIME_ACTUAL.
 */
using UnityEngine;
using Ralvelia;

namespace Ralvelia
{
	public class GameCamera 
	{
		/// <summary>
		/// Each row holds (time, strength) pairs, one row per shake type, and a negative time ends
		/// the row.
		/// </summary>
		public float[,] camera_shake = new float[,] {
			{	0.00f, 1.00f,   0.30f, 0.2f,    0.50f, 0.0f,   -1,0.0f,  -1  }		//shake
		};
		
		//SHAKES
		public const int MAX_ACTIVE_SHAKES = 10;
		public int			next_shake;
		public CameraShakeType[] 	shake_type;
		public float[]		shake_time;
		public float[]		shake_strength;
		public bool[]		shake_active;
		
		public Vector2		shake;
			
		//Miscellaneous
		public Vector2		screen_center;
		public float		scale;

		public RGame		game;
	
		public GameCamera(RGame g)
		{
			game = g;
			
			shake_type = new CameraShakeType[MAX_ACTIVE_SHAKES];
			shake_strength = new float[MAX_ACTIVE_SHAKES];
			shake_time = new float[MAX_ACTIVE_SHAKES];
			shake_active = new bool[MAX_ACTIVE_SHAKES];
			
			next_shake = 0;
		}
		
		public void InitializeCamera(Vector2 sc, float s)
		{
			screen_center = sc;
			scale = s;
		}
		
		public void Update()
		{
			CalculateShakes();
			game.game_manager.main_camera.UpdateCamera(screen_center, shake);
		}
		
		//	PLAYER FUNCTIONS
		public void PlayShake(CameraShakeType cst, float s, bool replace)
		{
			if(replace)
			{
				for(int i=0;i<MAX_ACTIVE_SHAKES;i++)
				{
					if(cst == shake_type[i] && shake_active[i])
					{
						shake_time[i] = 0;
						shake_strength[i] = s;
						return;
					}
				}
			}
			
			shake_type[next_shake] = cst;
			shake_time[next_shake] = 0;
			shake_strength[next_shake] = s;
			shake_active[next_shake] = true;
					
			next_shake = (next_shake + 1) % MAX_ACTIVE_SHAKES;
		}
		
		public void CalculateShakes()
		{
			shake = Vector2.zero;
			
			//SHAKES
			for(int i=0;i<MAX_ACTIVE_SHAKES;i++)
			{
				if(shake_active[i])
				{
					int s = (int)shake_type[i];
					float current_time = shake_time[i];
					float current_strength = GetCameraShakeStrength(s, current_time);
			
					current_strength *= shake_strength[i];
					
					shake+=ProcessShake(shake_type[i], current_time, current_strength);
					// Time advances after sampling, so the first frame uses the strength at t = 0.
					shake_time[i]+=RGame.FRAMETIME_ACTUAL;
				}
			}
		}
		
		public float GetCameraShakeStrength(int st, float t)
		{
			bool found_value = false;
			int i = 0;
		
			while(!found_value)
			{
				if(t == camera_shake[st, i]) //hit exact
				{
					return camera_shake[st, i+1];
				}
				
				if(t < camera_shake[st, i])
				{
					// Interpolates between the previous pair and this one. For t = 0.4, the walk
					// stops at 0.50 and passes (0.30, 0.50, 0.4, 0.2, 0.0) to MapRange.
					return game.MapRange(camera_shake[st, i-2], camera_shake[st, i], t, camera_shake[st, i-1], camera_shake[st, i+1]);
				}
				
				// Once t passes the last pair, the -1 marker is reached and the strength becomes
				// 0.
				if(camera_shake[st, i] < 0)
				{
					return 0;
				}
				
				i+=2;
			}
			
			return 0;
		}
		
		public Vector2 ProcessShake(CameraShakeType st, float time, float current_strength)
		{
			Vector2 offset = Vector2.zero;
			
			switch(st)
			{
				case CameraShakeType.GENERIC_UPDOWN:
					// A strength of 1 gives length 10, and the next line shrinks x to a tenth, so
					// the motion is mostly vertical.
					offset = (game.RandomUnitVector() * (current_strength * 10f));
					offset=Vector2.Scale(offset, new Vector2(0.1f, 1));
					return offset;
			}
			return Vector2.zero;
		}
		
	}

}
