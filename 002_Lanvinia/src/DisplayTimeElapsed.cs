using UnityEngine;

public class DisplayTimeElapsed : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	/// <summary>
	/// Seconds since the level loaded, drawn with immediate-mode GUI on every OnGUI call.
	/// </summary>
	void OnGUI() {
		GUILayout.Label("" + Time.timeSinceLevelLoad);
	}
}
