// Stand-in for UnityEngine.Random (seedable random numbers; seed 0 at start so runs repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rng = new System.Random(0);

		internal static void Seed(int seed) { rng = new System.Random(seed); }

		/// <summary>0..1, both ends included.</summary>
		public static float value { get { return rng.Next(0x1000001) / (float)0x1000000; } }

		/// <summary>min..max, both ends included.</summary>
		public static float Range(float min, float max) { return min + (max - min) * value; }

		/// <summary>min included, max excluded (min when they are equal).</summary>
		public static int Range(int min, int max)
		{
			if (max > min) return rng.Next(min, max);
			if (max == min) return min;
			return min - rng.Next(0, min - max);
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
				double u1 = rng.NextDouble(), u2 = rng.NextDouble() * 2 * Math.PI, u3 = rng.NextDouble() * 2 * Math.PI;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}

		static float Sym() { return (float)(rng.NextDouble() * 2 - 1); }
	}
}
