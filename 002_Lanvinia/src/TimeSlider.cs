using UnityEngine;

public class TimeSlider : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	void OnGUI()
	{
		// Debug control: game speed from 1x to 20x; it runs every GUI event and leaves timeScale
		// at least 1.
		Time.timeScale = GUI.HorizontalSlider(new Rect(25, 25, 100, 30), Time.timeScale, 1.0f, 20.0f);
	}
}
