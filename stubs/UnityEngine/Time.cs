// Stand-in for Unity's Time: frame timing, advanced by Engine.Frame.
namespace UnityEngine {
	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - Engine.levelLoadTime; } }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
	}
}
