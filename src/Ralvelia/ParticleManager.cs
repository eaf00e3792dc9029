using UnityEngine;

namespace Ralvelia
{
	public class Particle
	{
		public bool alive;
		public Vector2 position;
		public Vector2 velocity;
		/// <summary>
		/// Half-size, as DrawQuad takes it.
		/// </summary>
		public Vector2 scale;
		public float size_change;
		public Color color;
		public int tex_index;
		public float life;
	}

	/// <summary>
	/// A fixed pool of quads thrown from a point. Speeds and size changes are per 1/60 s frame
	/// and scaled by FRAMETIME_RATIO.
	/// </summary>
	public class ParticleManager
	{
		public int MAX_PARTICLES = 256;
		public Particle[] particle;

		/// <summary>
		/// A vspeed of -1 throws at THROW_SPEED px per frame (about 4.5 cells high); GRAVITY pulls
		/// it back, alpha drops FADE_RATE per frame (1.7 s from full) and nothing lives past
		/// MAX_LIFE seconds.
		/// </summary>
		public const float THROW_SPEED = RGame.GRID_SZ*0.3f;
		public const float SIDE_SPEED = 1.5f;
		public const float GRAVITY = 0.44f;
		public const float FADE_RATE = 0.01f;
		public const float MAX_LIFE = 3f;

		RGame game;

		public ParticleManager(RGame g)
		{
			game = g;
			particle = new Particle[MAX_PARTICLES];
			for(int i=0;i<MAX_PARTICLES;i++)
			{
				particle[i] = new Particle();
			}
		}

		//*** CREATE *******************************************************
		/// <summary>
		/// Throws one quad with vertical speed vspeed (negative is toward the far end) and a little
		/// sideways drift; random_factor scales both. size is the half-size, size_change its change
		/// per frame.
		/// </summary>
		public void CreateSimpleDown(Vector2 pos,int tex_index,float size,float size_change,Color color,float alpha,float random_factor,float vspeed)
		{
			Particle p = particle[FreeSlot()];
			p.alive = true;
			p.position = pos;
			p.velocity.x = UnityEngine.Random.Range(-SIDE_SPEED,SIDE_SPEED)*random_factor;
			p.velocity.y = vspeed*THROW_SPEED*random_factor;
			p.scale.x = p.scale.y = size;
			p.size_change = size_change;
			p.color = color;
			p.color.a = alpha;
			p.tex_index = tex_index;
			p.life = 0f;
		}
		/// <summary>
		/// The first free slot or, with every slot in use, the oldest.
		/// </summary>
		int FreeSlot()
		{
			int oldest = 0;
			for(int i=0;i<MAX_PARTICLES;i++)
			{
				if(particle[i].alive==false)
					return i;
				if(particle[i].life>particle[oldest].life)
					oldest = i;
			}
			return oldest;
		}

		//*** UPDATE *******************************************************
		public void Update()
		{
			float ratio = RGame.FRAMETIME_RATIO;
			Particle p;
			for(int i=0;i<MAX_PARTICLES;i++)
			{
				p = particle[i];
				if(p.alive==false)
					continue;

				p.velocity.y += GRAVITY*ratio;
				p.position += p.velocity*ratio;
				// Particles travel with the board; grid_scroll is already in pixels.
				p.position.y += game.grid_scroll;
				p.scale.x = p.scale.y = p.scale.x + p.size_change*ratio;
				p.color.a -= FADE_RATE*ratio;
				p.life += RGame.FRAMETIME_ACTUAL;

				if(p.color.a<=0f || p.scale.x<=0f || p.life>=MAX_LIFE)
					p.alive = false;
			}
		}
	}
}
