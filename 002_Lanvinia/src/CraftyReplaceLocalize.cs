/*
 * Sets this object's UILabel to a translated format string whose placeholders are filled with the
 * translations of subKey. It refreshes on Start, on re-enable after start, and on OnLocalize when
 * the language changed.
 */
using UnityEngine;

[AddComponentMenu("NGUI/UI/Localize(My) Dynamic")]

public class CraftyReplaceLocalize : MonoBehaviour {
	public string mainKey;
	public string[] subKey;
	private string mLanguage;
	private bool mStarted = false;
	public enum LocalizeDelimeter {space, crlf, comma};
	public LocalizeDelimeter delimeter = LocalizeDelimeter.crlf;
	// Localize the widget on locale change
	void OnLocalize (LanveLio loc)
	{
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
		// An empty mainKey leaves the text empty, which then equals the key and skips formatting.
		translation = (mainKey != string.Empty) ? TmpLocalization.Get(mainKey) : translation;
		 
		// Formatting is skipped when the looked-up text equals the key itself.
		if(translation != mainKey) {
			if (subKey != null) 
			{	
				string[] subTranslations = new string[subKey.Length];
				for(int i = 0; i < subKey.Length; i++) {
					subTranslations[i] = TmpLocalization.Get(subKey[i]);
				}
				// The string array serves as the format arguments: a main text "Found {0} near
				// {1}" with subkeys giving "Gold" and "River" yields "Found Gold near River".
				translation = string.Format(translation,subTranslations);
			}
		}
		if (lbl != null) lbl.text = translation;
		mLanguage = TmpLocalization.currentLanguage;
	}
}
