// Stand-in for UnityEngine.Mathf, Rect, Bounds, Matrix4x4, Ray, Resolution and ContactPoint (engine math helpers and small value types).
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		/// <summary>
		/// PI and Rad2Deg are internal here, whereas Unity makes both public.
		/// </summary>
		internal const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		internal const float Rad2Deg = 180f / PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int value) { return Math.Abs(value); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		/// <summary>Rounds to nearest, halves to even.</summary>
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }

		public static float Max(params float[] values)
		{
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
			return m;
		}

		public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
		public static int Clamp(int value, int min, int max) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

		/// <summary>a to b by t, t clamped to [0,1].</summary>
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

		/// <summary>Like Lerp for angles in degrees, going the short way round 360.</summary>
		public static float LerpAngle(float a, float b, float t)
		{
			float d = Repeat(b - a, 360f);
			if (d > 180f) d -= 360f;
			return a + d * Clamp01(t);
		}

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			if (Math.Abs(target - current) <= maxDelta) return target;
			return current + Math.Sign(target - current) * maxDelta;
		}

		static float Repeat(float t, float length) { return Clamp(t - (float)Math.Floor(t / length) * length, 0f, length); }

		/// <summary>Goes 0..length..0 as t rises.</summary>
		public static float PingPong(float t, float length)
		{
			t = Repeat(t, length * 2f);
			return length - Math.Abs(t - length);
		}

		/// <summary>Smooth (Hermite) step from from to to as t goes 0..1.</summary>
		public static float SmoothStep(float from, float to, float t)
		{
			t = Clamp01(t);
			t = t * t * (3f - 2f * t);
			return to * t + from * (1f - t);
		}

		static int[] perm;

		/// <summary>2D gradient (Perlin) noise, about 0..1, 0.5 at whole coordinates; repeats every 256.</summary>
		public static float PerlinNoise(float x, float y)
		{
			// The table comes from a fixed-seed shuffle, so results repeat between runs but are
			// not the values Unity's PerlinNoise gives for the same point.
			if (perm == null)
			{
				int[] p = new int[512];
				for (int i = 0; i < 256; i++) p[i] = i;
				System.Random r = new System.Random(256);
				for (int i = 255; i > 0; i--) { int j = r.Next(i + 1); int k = p[i]; p[i] = p[j]; p[j] = k; }
				for (int i = 0; i < 256; i++) p[i + 256] = p[i];
				perm = p;
			}
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float fx = x - xi, fy = y - yi;
			xi &= 255; yi &= 255;
			float u = Fade(fx), v = Fade(fy);
			int[] q = perm;
			float n00 = Grad(q[q[xi] + yi], fx, fy), n10 = Grad(q[q[xi + 1] + yi], fx - 1f, fy);
			float n01 = Grad(q[q[xi] + yi + 1], fx, fy - 1f), n11 = Grad(q[q[xi + 1] + yi + 1], fx - 1f, fy - 1f);
			float n = n00 + (n10 - n00) * u;
			n += (n01 + (n11 - n01) * u - n) * v;
			return 0.5f + n * 0.5f;
		}

		static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

		static float Grad(int h, float x, float y)
		{
			switch (h & 7)
			{
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}
	}

	public struct Rect
	{
		float _x, _y, _w, _h;

		public Rect(float x, float y, float width, float height) { _x = x; _y = y; _w = width; _h = height; }

		public float x { get { return _x; } set { _x = value; } }
		public float y { get { return _y; } set { _y = value; } }
		public float width { get { return _w; } set { _w = value; } }
		public float height { get { return _h; } set { _h = value; } }

		/// <summary>Whether point's x and y lie inside (left/top edges in, right/bottom out).</summary>
		public bool Contains(Vector3 point)
		{
			// A negative width or height still spans its range here, while Unity's one-argument
			// Contains returns false for such a rect.
			return point.x >= Math.Min(_x, _x + _w) && point.x < Math.Max(_x, _x + _w)
				&& point.y >= Math.Min(_y, _y + _h) && point.y < Math.Max(_y, _y + _h);
		}
	}

	public struct Bounds
	{
		Vector3 _center, _extents;

		public Bounds(Vector3 center, Vector3 size) { _center = center; _extents = size * 0.5f; }

		public Vector3 center { get { return _center; } }
		public Vector3 extents { get { return _extents; } }
		public Vector3 size { get { return _extents * 2f; } }
	}

	/// <summary>Only stored and restored (GUI.matrix); it transforms nothing here.</summary>
	public struct Matrix4x4
	{
	}

	public struct Ray
	{
		Vector3 _origin, _direction;

		/// <summary>direction is normalized.</summary>
		public Ray(Vector3 origin, Vector3 direction) { _origin = origin; _direction = direction.normalized; }

		public Vector3 origin { get { return _origin; } }
		public Vector3 direction { get { return _direction; } }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public struct ContactPoint
	{
		Vector3 _point;

		internal ContactPoint(Vector3 point) { _point = point; }

		public Vector3 point { get { return _point; } }
	}
}
