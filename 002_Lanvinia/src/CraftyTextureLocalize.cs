/*
 * Swaps the UITexture's main texture for the one paired by index with the current language, then
 * refreshes any TweenColor on the same object.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftyTextureLocalize : MonoBehaviour 
{
	public List<Texture> tex;
	public List<string> lang;
	
	void OnLocalize (LanveLio loc)
	{
		try {
			Debug.Log ("Localizing Logo, using " + loc.currentLanguage);
			Localize(loc.currentLanguage);
		} catch(System.Exception exc) {
			Debug.Log ("Language problem, using default\n"+exc.ToString());
			try {
				Localize (lang[0]);	
			} catch(System.Exception) {}
		}
	}
	
	private void Localize (string langcode)
	{	
		// lang and tex are matched by index, so tex must hold at least as many entries as lang.
		int intLang = lang.IndexOf(langcode);
		if(intLang >=0 && tex[intLang] != null) {
			GetComponent<UITexture>().mainTexture = tex[intLang];
			TweenColor[] tclist = GetComponents<TweenColor>();
			foreach(TweenColor tc in tclist) {
				tc.updateMMat();
			}
		}
	}
	void Start () 
	{
	}
	
	
	void Update () {
	
	}
}
