// Stand-in for Perlin (from Unity's "Procedural Examples" sample project): 3D gradient noise, written here from
// Ken Perlin's published improved-noise algorithm. Values lie roughly in -1..1; each instance has its own shuffle.
using System;

public class Perlin
{
	readonly int[] p = new int[512];

	public Perlin()
	{
		var perm = new int[256];
		for (int i = 0; i < 256; i++) perm[i] = i;
		var rnd = new Random();
		for (int i = 255; i > 0; i--) { int j = rnd.Next(i + 1); (perm[i], perm[j]) = (perm[j], perm[i]); }
		for (int i = 0; i < 512; i++) p[i] = perm[i & 255];
	}

	public float Noise(float x, float y, float z)
	{
		float fx = MathF.Floor(x), fy = MathF.Floor(y), fz = MathF.Floor(z);
		int X = (int)fx & 255, Y = (int)fy & 255, Z = (int)fz & 255;
		x -= fx; y -= fy; z -= fz;
		float u = Fade(x), v = Fade(y), w = Fade(z);
		int A = p[X] + Y, AA = p[A] + Z, AB = p[A + 1] + Z, B = p[X + 1] + Y, BA = p[B] + Z, BB = p[B + 1] + Z;
		return Lerp(w,
			Lerp(v, Lerp(u, Grad(p[AA], x, y, z), Grad(p[BA], x - 1, y, z)), Lerp(u, Grad(p[AB], x, y - 1, z), Grad(p[BB], x - 1, y - 1, z))),
			Lerp(v, Lerp(u, Grad(p[AA + 1], x, y, z - 1), Grad(p[BA + 1], x - 1, y, z - 1)), Lerp(u, Grad(p[AB + 1], x, y - 1, z - 1), Grad(p[BB + 1], x - 1, y - 1, z - 1))));
	}

	static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

	static float Lerp(float t, float a, float b) => a + t * (b - a);

	static float Grad(int hash, float x, float y, float z)
	{
		int h = hash & 15;
		float u = h < 8 ? x : y, v = h < 4 ? y : h == 12 || h == 14 ? x : z;
		return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
	}
}
