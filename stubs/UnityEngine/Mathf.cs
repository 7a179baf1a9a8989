// Stand-in for Unity's Mathf: float math with Unity's rules (Sign(0) is 1, Round rounds half to even).
using System;

namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Rad2Deg = 180f / PI;
		public const float Deg2Rad = PI / 180f;
		public const float Epsilon = float.Epsilon;
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Atan(float f) { return (float)Math.Atan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		/// <summary>
		/// Clamps to [-1, 1] first, so Asin(1.0001f) gives PI/2 here; Unity passes the value
		/// straight to Math.Asin, which gives NaN for it.
		/// </summary>
		public static float Asin(float f) { return (float)Math.Asin(Clamp(f, -1f, 1f)); }
		public static float Acos(float f) { return (float)Math.Acos(f); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int i) { return Math.Abs(i); }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		/// <summary>
		/// An empty array throws here, as v[0] is read; Unity's Min returns 0 for no values.
		/// </summary>
		public static int Min(params int[] v) { int m = v[0]; foreach (int i in v) if (i < m) m = i; return m; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Floor(float f) { return (float)Math.Floor(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static bool Approximately(float a, float b) { return Abs(b - a) < Max(1E-06f * Max(Abs(a), Abs(b)), Epsilon * 8f); }
		public static float PerlinNoise(float x, float y) {
			int xi = FloorToInt(x), yi = FloorToInt(y);
			float xf = x - xi, yf = y - yi, u = Fade(xf), v = Fade(yf);
			float a = Lerp(Grad(Hash(xi, yi), xf, yf), Grad(Hash(xi + 1, yi), xf - 1, yf), u);
			float b = Lerp(Grad(Hash(xi, yi + 1), xf, yf - 1), Grad(Hash(xi + 1, yi + 1), xf - 1, yf - 1), u);
			return Clamp01((Lerp(a, b, v) + 1f) * 0.5f);
		}
		static float Fade(float t) { return t * t * t * (t * (t * 6 - 15) + 10); }
		static int Hash(int x, int y) { unchecked { int h = x * 374761393 + y * 668265263; h = (h ^ (h >> 13)) * 1274126177; return h ^ (h >> 16); } }
		static float Grad(int h, float x, float y) { switch (h & 3) { case 0: return x + y; case 1: return -x + y; case 2: return x - y; default: return -x - y; } }
	}
}
