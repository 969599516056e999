// Stand-in for the FractalNoise class of Unity's procedural Standard Assets (not the real asset): a hybrid multifractal over 2D gradient noise.
using System;

public class FractalNoise
{
	readonly float octaves;
	readonly float lacunarity;
	// Spectral weight of each octave: frequency ^ -H.
	readonly float[] exponents;

	public FractalNoise(float H, float lacunarity, float octaves)
	{
		this.lacunarity = lacunarity;
		this.octaves = octaves;
		exponents = new float[(int)octaves + 1];
		float frequency = 1f;
		for (int i = 0; i < exponents.Length; i++)
		{
			exponents[i] = MathF.Pow(frequency, -H);
			frequency *= lacunarity;
		}
	}

	// Musgrave's hybrid multifractal: each octave is weighted by the running signal, so rough
	// detail appears where the lower octaves are high; a fractional octave count adds a partial last octave.
	public float HybridMultifractal(float x, float y, float offset)
	{
		float result = (Noise(x, y) + offset) * exponents[0];
		float weight = result;
		x *= lacunarity;
		y *= lacunarity;
		int i = 1;
		for (; weight > 0.001f && i < (int)octaves; i++)
		{
			if (weight > 1f)
				weight = 1f;
			float signal = (Noise(x, y) + offset) * exponents[i];
			result += weight * signal;
			weight *= signal;
			x *= lacunarity;
			y *= lacunarity;
		}
		float remainder = octaves - (int)octaves;
		if (remainder != 0f)
			result += remainder * Noise(x, y) * exponents[i];
		return result;
	}

	// Perlin gradient noise in about [-1, 1]; zero at lattice points.
	static float Noise(float x, float y)
	{
		int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
		float fx = x - x0, fy = y - y0;
		float u = Fade(fx), v = Fade(fy);
		float a = Lerp(Grad(x0, y0, fx, fy), Grad(x0 + 1, y0, fx - 1f, fy), u);
		float b = Lerp(Grad(x0, y0 + 1, fx, fy - 1f), Grad(x0 + 1, y0 + 1, fx - 1f, fy - 1f), u);
		return Lerp(a, b, v);
	}

	static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }

	static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

	// Dot product of the offset with one of eight gradients, picked by hashing the lattice point.
	static float Grad(int ix, int iy, float dx, float dy)
	{
		uint h = unchecked((uint)ix * 374761393u + (uint)iy * 668265263u);
		h = (h ^ (h >> 13)) * 1274126177u;
		h ^= h >> 16;
		switch (h & 7)
		{
			case 0: return dx + dy;
			case 1: return -dx + dy;
			case 2: return dx - dy;
			case 3: return -dx - dy;
			case 4: return dx;
			case 5: return -dx;
			case 6: return dy;
			default: return -dy;
		}
	}
}
