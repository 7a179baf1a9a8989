using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Popup list like NGUI's UIPopupList: a click opens one label per item below the list, a click on
/// a label selects that item. A new selection is shown in textLabel and sent to eventReceiver.
/// </summary>
public class UICraftyPopupList : MonoBehaviour {
	public UILabel textLabel;
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";
	public float itemHeight = 24f;
	public List<string> items = new List<string>();

	private string mSelection;
	private GameObject mList;

	public string selection {
		get { return mSelection; }
		set {
			if (mSelection == value) return;
			mSelection = value;
			if (textLabel != null) textLabel.text = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
		}
	}

	public int selectionIndex {
		get { return items.IndexOf(mSelection); }
		set { if (value >= 0 && value < items.Count) selection = items[value]; }
	}

	void OnClick() {
		if (mList != null) {
			Close();
			return;
		}
		mList = NGUITools.AddChild(gameObject);
		for (int i = 0; i < items.Count; i++) {
			UILabel lbl = NGUITools.AddWidget<UILabel>(mList);
			lbl.font = textLabel.font;
			lbl.text = items[i];
			lbl.cachedTransform.localPosition = new Vector3(0f, -(i + 1) * itemHeight, -1f);
			lbl.cachedTransform.localScale = textLabel.cachedTransform.localScale;
			NGUITools.AddWidgetCollider(lbl.gameObject);
			UIEventListener.Get(lbl.gameObject).onClick = OnItemClick;
		}
	}

	void OnItemClick(GameObject go) {
		selection = go.GetComponent<UILabel>().text;
		Close();
	}

	void Close() {
		Destroy(mList);
		mList = null;
	}
}
