// Stand-in for UniStorm's UniStormWeatherSystem: keeps the calendar, weather and temperature it is given and turns the sun and moon with the time of day.
using UnityEngine;

public class UniStormWeatherSystem : MonoBehaviour
{
	public GameObject sun, moon, cameraThing;
	public GameObject rain, snow, butterflies, mistFog, snowMistFog, mistCloud, windyLeaves;
	public bool staticWeather, timeStopped, timeScrollBar, weatherCommandPromptUseable;
	// Time of day as a fraction (0 midnight, 0.5 noon).
	public float startTime;
	public int weatherForecaster;
	public int temperature;
	public float globalSoundVolume = 1f;
	public float monthCounter, dayCounter, hourCounter, minuteCounter;

	public void setTime(float month, float day, float hour, float minute)
	{
		monthCounter = month;
		dayCounter = day;
		hourCounter = hour;
		minuteCounter = minute;
		UpdateSky();
	}

	// Settles the system after the given number of frames; with nothing animated that is the current state.
	public void updateWS(int frames) { UpdateSky(); }

	void Update() { UpdateSky(); }

	void UpdateSky()
	{
		float angle = startTime * 360f - 90f;
		if (sun != null) sun.transform.localRotation = Quaternion.Euler(angle, 0f, 0f);
		if (moon != null) moon.transform.localRotation = Quaternion.Euler(angle + 180f, 0f, 0f);
	}
}
