using UnityEngine;

/// <summary>
/// The main menu: applies the stored settings and starts the game scene.
/// </summary>
public class MainMenuControl : MonoBehaviour {
	public string gameLevel = "game";

	void Start() {
		ApplySettings();
	}

	/// <summary>
	/// Settings the menu itself uses; the game applies the rest when it starts.
	/// </summary>
	public static void ApplySettings() {
		AudioListener.volume = PlayerPrefs.GetInt("volume_master", 10) / 10f;
		NGUITools.soundVolume = PlayerPrefs.GetInt("volume_sound", 10) / 10f;
		Application.runInBackground = PlayerPrefs.GetInt("app_runinbackground", 0) == 1;
	}

	public void startGame() {
		Application.LoadLevel(gameLevel);
	}
}
