using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The stack of open windows, the last opened on top. Any open window locks movement.
/// </summary>
public class WindowManager {
	public static WindowManager wm = new WindowManager();
	private List<WindowControl> focusStack = new List<WindowControl>();

	public static int OpenCount {
		get { return wm.focusStack.Count; }
	}

	public static bool lockmove {
		get { return OpenCount > 0; }
	}

	public static WindowControl TopmostWindow {
		get { return OpenCount > 0 ? wm.focusStack[OpenCount - 1] : null; }
	}

	public static void CloseTopmostWindow() {
		if (OpenCount > 0)
			TopmostWindow.closeWindow();
	}

	/// <summary>
	/// Hides every window without its close handling (no questions, no callbacks).
	/// </summary>
	public static void ForceCloseAllWindows() {
		while (OpenCount > 0)
			TopmostWindow.hideWindow();
	}

	public void push(WindowControl w) {
		focusStack.Remove(w);
		focusStack.Add(w);
		MCP.lockMovement = lockmove;
	}

	public void pop(WindowControl w) {
		if (focusStack.Remove(w))
			MCP.lockMovement = lockmove;
	}

	public void dumpFocusStack() {
		string s = "WindowManager focus stack (" + focusStack.Count + "):";
		for (int i = focusStack.Count - 1; i >= 0; i--)
			s += "\n" + focusStack[i].name;
		Debug.Log(s);
	}
}
