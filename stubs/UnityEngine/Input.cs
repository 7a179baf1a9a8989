// Stand-in for Unity's Input, Screen and Cursor: no keys, buttons or axes are pressed; the screen holds its size; the cursor is not drawn.
namespace UnityEngine {
	/// <summary>
	/// Every key, button and axis reads as released or zero here; Unity reads the devices.
	/// </summary>
	public static class Input {
		public static bool anyKeyDown { get { return false; } }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetButton(string buttonName) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetButtonUp(string buttonName) { return false; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyDown(string name) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
	}

	public enum KeyCode { None = 0, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32, A = 97, D = 100, S = 115, W = 119, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304 }

	public struct Resolution { public int width, height; }

	public static class Screen {
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static bool fullScreen, showCursor = true, lockCursor;
		static Screen() { width = 1024; height = 768; }
		public static Resolution[] resolutions { get { return new Resolution[] { new Resolution { width = width, height = height } }; } }
		/// <summary>
		/// Applies at once here; Unity changes the resolution when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}
}

namespace UnityEngine {
	public enum CursorMode { Auto, ForceSoftware }
	public static class Cursor {
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
