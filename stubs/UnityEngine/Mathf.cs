// Part of the plain stand-in for the Unity engine: Mathf.
using System;

namespace UnityEngine
{
	public partial struct Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = (float)(Math.PI / 180.0);
		public const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;

		// Halves round to even, as Unity (System.Math.Round).
		public static float Round(float f) => (float)Math.Round(f);
		public static int RoundToInt(float f) => (int)Math.Round(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static float Repeat(float t, float length) => Clamp(t - (float)Math.Floor(t / length) * length, 0f, length);

		// Sign(0) is 1.
		public static float Sign(float f) => f >= 0f ? 1f : -1f;

		public static float Clamp(float value, float min, float max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static int Clamp(int value, int min, int max)
		{
			if (value < min)
				return min;
			if (value > max)
				return max;
			return value;
		}

		public static float Clamp01(float value)
		{
			if (value < 0f)
				return 0f;
			if (value > 1f)
				return 1f;
			return value;
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp01(t);
		}

		// Shortest signed difference target - current, in (-180, 180].
		public static float DeltaAngle(float current, float target)
		{
			float d = (target - current) % 360f;
			if (d < 0f)
				d += 360f;
			if (d > 180f)
				d -= 360f;
			return d;
		}

		// Gradient noise on the integer lattice, smooth, roughly in [0, 1].
		public static float PerlinNoise(float x, float y)
		{
			// At a lattice point dx and dy are 0, so u, v and n00 are all 0 and the result is
			// exactly 0.5. The lattice hash here differs from Unity's noise, so values at the same
			// (x, y) do not match Unity's.
			double fx = Math.Floor(x);
			double fy = Math.Floor(y);
			int ix = (int)fx;
			int iy = (int)fy;
			double dx = x - fx;
			double dy = y - fy;
			double u = Fade(dx);
			double v = Fade(dy);
			double n00 = Grad(ix, iy, dx, dy);
			double n10 = Grad(ix + 1, iy, dx - 1, dy);
			double n01 = Grad(ix, iy + 1, dx, dy - 1);
			double n11 = Grad(ix + 1, iy + 1, dx - 1, dy - 1);
			double nx0 = n00 + (n10 - n00) * u;
			double nx1 = n01 + (n11 - n01) * u;
			double n = nx0 + (nx1 - nx0) * v;
			// Unit gradients give n in [-sqrt(2)/2, sqrt(2)/2].
			return (float)(0.5 + n * 0.70710678);
		}

		static double Fade(double t)
		{
			return t * t * t * (t * (t * 6 - 15) + 10);
		}

		// Dot of a pseudo-random unit gradient at lattice point (ix, iy) with (dx, dy).
		static double Grad(int ix, int iy, double dx, double dy)
		{
			uint h = (uint)ix * 0x8da6b343u ^ (uint)iy * 0xd8163841u;
			h ^= h >> 15;
			h *= 0x2c1b3c6du;
			h ^= h >> 12;
			h *= 0x297a2d39u;
			h ^= h >> 15;
			double a = (h & 0xffff) * (2.0 * Math.PI / 65536.0);
			return Math.Cos(a) * dx + Math.Sin(a) * dy;
		}
	}
}
