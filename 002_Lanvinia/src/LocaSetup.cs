/*
 * Applies a saved language choice to LanveLio at load time, and logs whether one was found.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class LocaSetup : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		var cL = PlayerPrefs.GetString(GlobalSettings.languagePrefsKey, string.Empty);
		// An empty string means no choice was saved.
		if(!string.IsNullOrEmpty(cL)) {
			Debug.Log("LocaSetup: Making Pre-Choice from Usersettings: "+cL);
			LanveLio.globalChosenLanguage = cL;
		} else {
			Debug.Log("LocaSetup: Usersettings are empty");
		}
	}
}
