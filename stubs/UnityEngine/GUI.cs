// Stand-in for Unity's immediate-mode GUI, text components and Profiler: they hold values and draw nothing.
namespace UnityEngine {
	public class GUIContent { public string text; public GUIContent(string text) { this.text = text; } }
	public static class GUI { public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) { return value; } }
	public static class GUILayout { public static void Label(string text) { } }
	public class GUIText : Behaviour { public string text; }
	public class TextMesh : Component { public string text; }
	public class TextEditor {
		/// <summary>
		/// Copy fills this field, not the system clipboard as in Unity, and only after SelectAll.
		/// </summary>
		internal static string clipboard;
		public GUIContent content = new GUIContent("");
		bool all;
		public void SelectAll() { all = true; }
		public void Copy() { if (all) clipboard = content.text; }
	}
	public static class Profiler { public static string logFile; public static bool enableBinaryLog, enabled; }
}
