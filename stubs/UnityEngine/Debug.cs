// Stand-in for Unity's Debug: writes messages to the console; drawing helpers draw nothing.
using System;

namespace UnityEngine {
	public static class Debug {
		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception e) { Console.Error.WriteLine(e); }
		public static void LogException(Exception e, Object context) { Console.Error.WriteLine(e); }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		/// <summary>
		/// Does not pause, unlike Unity, which pauses the editor.
		/// </summary>
		public static void Break() { }
	}
}
