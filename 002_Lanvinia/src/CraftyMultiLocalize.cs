/*
 * Fills this object's UILabel with the translations of several keys joined by a chosen delimiter.
 * Localize runs on Start, on re-enable after start, and on OnLocalize when the language changed.
 */
using UnityEngine;
[AddComponentMenu("NGUI/UI/Localize(My) MultiKey")]
public class CraftyMultiLocalize : MonoBehaviour {
	private string mLanguage;
	private bool mStarted = false;
	public string[] key;
	public enum LocalizeDelimeter {space, crlf, comma};
	public LocalizeDelimeter delimeter = LocalizeDelimeter.crlf;
	// Localize the widget on locale change
	void OnLocalize (LanveLio loc)
	{
		// Compares against the language stored by the last Localize, so repeated broadcasts for
		// the same language do nothing.
		if (mLanguage != loc.currentLanguage) Localize();
	}
	// Localize the widget on enable
	void OnEnable ()
	{
		if (mStarted && LanveLio.instance != null) Localize();
	}
	// Localize the widget on start
	void Start ()
	{
		mStarted = true;
		if (LanveLio.instance != null) Localize();
	}
	public void Localize ()
	{	
		LanveLio TmpLocalization = LanveLio.instance;
		UILabel lbl = GetComponent<UILabel>();
		string translation = string.Empty;
		if (key != null) 
		{
			for(int i = 0; i < key.Length; i++) {
				translation += TmpLocalization.Get(key[i]);
				// The delimiter goes only between entries: keys A, B and C with comma give "a, b,
				// c".
				if (i != key.Length-1) {
					if (delimeter == LocalizeDelimeter.crlf) translation += "\n";
					if (delimeter == LocalizeDelimeter.space) translation += " ";
					if (delimeter == LocalizeDelimeter.comma) translation += ", ";
				}
			}
		}
		if (lbl != null) lbl.text = translation;
		// Stored even when no UILabel is found, so the next same-language broadcast is ignored.
		mLanguage = TmpLocalization.currentLanguage;
	}
}
