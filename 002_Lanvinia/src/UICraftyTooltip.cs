using UnityEngine;

/// <summary>
/// The one tooltip of the UI, shown through the static methods: a headline and a text, placed at
/// a given world position or else at the mouse. A null or empty headline hides it.
/// </summary>
public class UICraftyTooltip : MonoBehaviour {
	public Camera uiCamera;
	public UILabel headline;
	public UILabel text;

	private static UICraftyTooltip mInst;

	void Awake() {
		mInst = this;
	}

	void OnDestroy() {
		mInst = null;
	}

	void Start() {
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		NGUITools.SetActiveChildren(gameObject, false);
	}

	private void SetText(string head, string txt) {
		headline.text = head;
		text.text = txt;
	}

	public static void ShowText(string head, string txt) {
		if (mInst == null) return;
		Vector3 pos = mInst.uiCamera != null ? mInst.uiCamera.ScreenToWorldPoint(Input.mousePosition) : mInst.transform.position;
		ShowText(head, txt, pos);
	}

	public static void ShowText(string head, string txt, Vector3 worldPos) {
		if (mInst == null) return;
		bool show = !string.IsNullOrEmpty(head);
		NGUITools.SetActiveChildren(mInst.gameObject, show);
		if (!show) return;
		mInst.SetText(head, txt);
		worldPos.z = mInst.transform.position.z;
		mInst.transform.position = worldPos;
	}

	public static void UpdateText(string head, string txt) {
		if (mInst != null) mInst.SetText(head, txt);
	}
}
