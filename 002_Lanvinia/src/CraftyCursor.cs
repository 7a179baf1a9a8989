using UnityEngine;

/// <summary>
/// The mouse cursor: one image per CursorType (cursors, in the order of the enum); none set gives
/// the system cursor.
/// </summary>
public class CraftyCursor : MonoBehaviour {
	public enum CursorType {
		standard,
		Default,
		Enter,
		move,
		wait
	}

	public Texture2D[] cursors;
	public Vector2 hotspot = Vector2.zero;

	private static CraftyCursor mInst;
	private static CursorType current = CursorType.standard;

	void Awake() {
		mInst = this;
	}

	public static void setCursor(CursorType which) {
		if (mInst == null || which == current) return;
		current = which;
		int i = (int)which;
		Texture2D tex = (mInst.cursors != null && i < mInst.cursors.Length) ? mInst.cursors[i] : null;
		Cursor.SetCursor(tex, mInst.hotspot, CursorMode.Auto);
	}
}
