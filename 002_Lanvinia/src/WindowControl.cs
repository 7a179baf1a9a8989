using UnityEngine;

/// <summary>
/// Base of the game's windows: showing puts the window on top of WindowManager's stack, hiding
/// takes it off. closeWindow is what Escape and the close buttons do; Return goes to the topmost.
/// </summary>
public class WindowControl : MonoBehaviour {
	public UIPanel window;
	protected bool visible;

	public bool isVisible {
		get { return visible; }
	}

	public virtual void showWindow() {
		NGUITools.SetActive(window.gameObject, true);
		visible = true;
		WindowManager.wm.push(this);
	}

	public void hideWindow() {
		NGUITools.SetActive(window.gameObject, false);
		visible = false;
		WindowManager.wm.pop(this);
	}

	public virtual void closeWindow() {
		hideWindow();
	}

	public virtual void HandleReturn() {
	}

	void Update() {
		if (visible && WindowManager.TopmostWindow == this && !UICamera.inputHasFocus && Input.GetKeyDown(KeyCode.Return))
			HandleReturn();
	}
}
