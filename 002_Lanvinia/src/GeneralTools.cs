using System;

public static class GeneralTools {
	/// <summary>
	/// Random.Range(min, max) with a fixed seed, so the same seed gives the same value; the shared
	/// generator's state is put back afterwards.
	/// </summary>
	public static int getSeededRandom(int min, int max, int seed) {
		int oldseed = UnityEngine.Random.seed;
		UnityEngine.Random.seed = seed;
		int res = UnityEngine.Random.Range(min, max);
		UnityEngine.Random.seed = oldseed;
		return res;
	}

	/// <summary>
	/// The number in s, or def when s holds none.
	/// </summary>
	public static int ConvertDefault(string s, int def) {
		try {
			return Convert.ToInt32(s);
		} catch (Exception) {
			return def;
		}
	}
}
