/*
 * Swaps this object's Renderer shared material to the one listed for the current language on each
 * OnLocalize.
 */
using UnityEngine;

public class CraftyMaterialLocalize : MonoBehaviour {
	[System.Serializable]
	public class MatLang
	{
		public string lang;
		public Material mat;
	}
	public MatLang[] MaterialToLang;

	void OnLocalize (LanveLio loc)
	{
		try {
			Debug.Log ("Localizing Material, using " + loc.currentLanguage);
			Localize(loc.currentLanguage);
		} catch(System.Exception exc) {
			Debug.Log ("Language problem, using default\n"+exc.ToString());
			try {
				Localize (MaterialToLang[0].lang);	
			} catch(System.Exception) {}
		}
	}

	private void Localize (string langcode)
	{	
		foreach(MatLang x in MaterialToLang) {
			// All matching entries are applied in turn, so with duplicate codes the last one wins.
			if(x.lang != langcode) continue;
			Renderer rn = GetComponent<Renderer>();
			if(rn != null)
				rn.sharedMaterial = x.mat;
			else
				Debug.LogWarning("No Renderer found, cannot localize material",this.gameObject);
		}
	}
}
