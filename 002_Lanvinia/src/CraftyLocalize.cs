using UnityEngine;

/// <summary>
/// Like NGUI's UILocalize: the label on this object shows the localized text of key.
/// </summary>
public class CraftyLocalize : MonoBehaviour {
	public string key;

	void Start() {
		Localize();
	}

	public void Localize() {
		UILabel lbl = GetComponent<UILabel>();
		if (lbl != null && !string.IsNullOrEmpty(key)) lbl.text = LanveLio.Loca(key);
	}
}
