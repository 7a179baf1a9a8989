/*
 * Shows only the entries of localizeGameobject whose object name equals the current language code
 * and hides the rest. It runs on Start, on re-enable after start, and on OnLocalize when the
 * language differs from the one last applied.
 */
using UnityEngine;

public class CraftyGameobjectLocalize : MonoBehaviour {
	public GameObject[] localizeGameobject;
	private string mLanguage;
	private bool mStarted = false;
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
	private void Localize ()
	{	
		LanveLio TmpLocalization = LanveLio.instance;
		mLanguage = TmpLocalization.currentLanguage;
		foreach(GameObject go in localizeGameobject) {
			// Every entry must be non-null, or this loop throws.
			go.SetActive(go.name == mLanguage);
		}
		
	}
}
