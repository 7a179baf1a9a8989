// Stand-in for Unity's Random: one global generator with a settable seed; int Range excludes the maximum, float Range includes it.
namespace UnityEngine {
	public static class Random {
		static int _seed = System.Environment.TickCount;
		static System.Random rng = new System.Random(_seed);
		public static int seed { get { return _seed; } set { _seed = value; rng = new System.Random(value); } }
		public static float value { get { return Range(0f, 1f); } }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static float Range(float min, float max) { return min + (max - min) * (float)(rng.Next(0, 16777217) / 16777216.0); }
	}
}
