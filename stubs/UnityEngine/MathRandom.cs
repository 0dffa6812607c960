// Stand-in for UnityEngine.Random (xorshift128 random numbers; a new seed each run, or GAME_RANDOM_SEED's when it is set).
using System;

namespace UnityEngine
{
	public static class Random
	{
		/// <summary>The generator's whole state, to be kept and put back.</summary>
		[Serializable]
		public struct State { internal uint s0, s1, s2, s3; }

		static State s;

		static Random()
		{
			string seed = Environment.GetEnvironmentVariable("GAME_RANDOM_SEED");
			InitState(seed != null ? int.Parse(seed) : Environment.TickCount ^ Guid.NewGuid().GetHashCode());
		}

		public static State state { get { return s; } set { s = value; } }

		/// <summary>Seeds the generator from one number.</summary>
		public static void InitState(int seed)
		{
			s.s0 = (uint)seed;
			s.s1 = s.s0 * 1812433253u + 1;
			s.s2 = s.s1 * 1812433253u + 1;
			s.s3 = s.s2 * 1812433253u + 1;
		}

		static uint Next()
		{
			uint t = s.s0 ^ (s.s0 << 11);
			s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
			return s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
		}

		/// <summary>0 included, 1 excluded.</summary>
		static double NextDouble() { return Next() / 4294967296.0; }

		/// <summary>0..1, both ends included.</summary>
		public static float value { get { return (Next() % 0x1000001) / (float)0x1000000; } }

		/// <summary>min..max, both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>min included, max excluded (min when they are equal).</summary>
		public static int Range(int min, int max)
		{
			if (max > min) return min + (int)(Next() % (uint)(max - min));
			if (max == min) return min;
			return min - (int)(Next() % (uint)(min - max));
		}

		/// <summary>Uniform point in the ball of radius 1.</summary>
		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 p = new Vector3(Sym(), Sym(), Sym());
					if (p.sqrMagnitude <= 1f) return p;
				}
			}
		}

		/// <summary>Uniform point in the disk of radius 1.</summary>
		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 p = new Vector2(Sym(), Sym());
					if (p.x * p.x + p.y * p.y <= 1f) return p;
				}
			}
		}

		/// <summary>Uniformly distributed rotation.</summary>
		public static Quaternion rotation
		{
			get
			{
				double u1 = NextDouble(), u2 = NextDouble() * 2 * Math.PI, u3 = NextDouble() * 2 * Math.PI;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}

		static float Sym() { return (float)(NextDouble() * 2 - 1); }
	}
}
