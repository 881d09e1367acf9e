// Stand-in for Klak.Math.Perlin: a 1-D gradient (Perlin) noise and its fractal sum, written here
// from the usual definition (hashed gradients at integer points, quintic fade).
namespace Klak.Math
{
	public static class Perlin
	{
		static readonly int[] perm = BuildPermutation();

		static int[] BuildPermutation()
		{
			var rnd = new System.Random(1);
			var p = new int[512];
			for (int i = 0; i < 256; i++) p[i] = i;
			for (int i = 255; i > 0; i--) { int j = rnd.Next(i + 1); (p[i], p[j]) = (p[j], p[i]); }
			for (int i = 0; i < 256; i++) p[256 + i] = p[i];
			return p;
		}

		static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

		static float Grad(int hash, float x) => (hash & 1) == 0 ? x : -x;

		public static float Noise(float x)
		{
			int xi = (int)System.MathF.Floor(x);
			float xf = x - xi;
			int x0 = xi & 255;
			float u = Fade(xf);
			float a = Grad(perm[x0], xf), b = Grad(perm[x0 + 1], xf - 1);
			return (a + (b - a) * u) * 2;
		}

		public static float Fbm(float x, int octave)
		{
			float f = 0, w = 0.5f;
			for (int i = 0; i < octave; i++)
			{
				f += w * Noise(x);
				x *= 2.0f;
				w *= 0.5f;
			}
			return f;
		}
	}
}
