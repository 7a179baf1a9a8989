using UnityEngine;

using PRIVIVAN;

/// <summary>
/// Steam Controller. for now only used to set Language.
/// </summary>
public class SteamController : MonoBehaviour
{
	/// <summary>
	/// reads the current steam language setting and sets it to the DSA wrapper lang property
	/// </summary>
	public void Setup ()
	{
		// Without Steam the language stays as set elsewhere; with Steam, every language other than
		// "german" is mapped to English.
		if (Steamworks.SteamInterface != null) {
			string sl = Steamworks.SteamInterface.Apps.GetCurrentGameLanguage ();
			Debug.Log ("SteamController: Steam Interface available for Language Choice, retrieved lang " + sl);
			if (sl == "german") {
				LanveLio.globalChosenLanguage = "de";
			} else {
				LanveLio.globalChosenLanguage = "en";				
			}
		} else {
			Debug.Log ("SteamController: Steam Interface NOT available for Language Choice");
		}
	}

	/// <summary>
	/// starts steam & checks for updates
	/// </summary>
	private void InitializeSteam ()
	{
	}
}
