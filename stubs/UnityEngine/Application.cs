// Stand-in for Unity's Application: the running program's data folder and platform; levels load at the end of Engine's frame.
using System;

namespace UnityEngine {
	public static class Application {
		public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); } }
		public static RuntimePlatform platform { get { return Environment.OSVersion.Platform == PlatformID.Unix ? RuntimePlatform.LinuxPlayer : RuntimePlatform.WindowsPlayer; } }
		public static bool isEditor { get { return false; } }
		public static bool runInBackground;
		public static int targetFrameRate = -1;
		public static string loadedLevelName = "";
		public static void LoadLevel(string name) { Engine.LoadLevel(name, false); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.LoadLevel(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.LoadLevel(name, true); }
		public static void CancelQuit() { }
		/// <summary>
		/// Writes no file, unlike Unity, which saves an image of the game view.
		/// </summary>
		public static void CaptureScreenshot(string filename) { }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, XBOX360 = 10, PS3 = 9, Android = 11, LinuxPlayer = 13 }
}
