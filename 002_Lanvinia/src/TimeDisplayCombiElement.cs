using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;

/// <summary>
/// combined Element showing an arrow and day background. Supports two covers and icons.
/// </summary>
public class TimeDisplayCombiElement : TimeDisplayElement
{
	/// <summary>
	/// cover flags
	/// </summary>
	public enum MapCoverType {
		none = 0,
		minimap = 1,
		weather = 2,
	}


	/// <summary>
	/// the icon sprite responsible for rotating the daytime display
	/// </summary>
	public UISprite timeDisp;

	/// <summary>
	/// cache of the icon transform
	/// </summary>
	private Transform tr;

	/// <summary>
	/// last update based on Time.
	/// </summary>
	private float lasttime;
	/// <summary>
	/// votes for tooltip on/off
	/// </summary>
	private int ttcount;
	/// <summary>
	/// flag of need to react to tooltip change
	/// </summary>
	private bool ttchange;


	/// <summary>
	/// instance!
	/// </summary>
	public static TimeDisplayCombiElement i;
	/// <summary>
	/// Map covering type: none, minimap (controls) or weather (icons)
	/// </summary>
	private MapCoverType mct = MapCoverType.none;

	/// <summary>
	/// The cover sprite.
	/// </summary>
	public UISprite coverSprite;

	/// <summary>
	/// The map control buttons.
	/// </summary>
	public UICraftyImageButton[] mapControlButtons;
	/// <summary>
	/// The map control parent: zoom, center, disable
	/// </summary>
	public GameObject mapControlParent;

	protected string help;
	/// <summary>
	/// Raises the enable event: make instance accessible
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable ();
		i = this;
	}

	/// <summary>
	/// on tooltip receive, set vote count on/off
	/// </summary>
	/// <param name="c">The ForwardEvent container</param>
	private void OnTooltip(ForwardEvent.Container c) {
		// Several sources can hold the tooltip open; it shows while at least one vote is on, and
		// the count never goes below zero.
		if (c.bvalue) {
			ttcount += 1;
		} else {
			ttcount -= 1;
		}
		if (ttcount < 0) {
			ttcount = 0;
		}
		ttchange = true;
	}

	/// <summary>
	/// Lates the update and take action on tooltip on/off
	/// </summary>
	void LateUpdate() {
		// Applied once per frame in LateUpdate, so on/off votes within one frame do not make the
		// tooltip flicker.
		if (ttchange) {
			ttchange = false;
			if (ttcount > 0) {
				// show tooltip
				OnTooltip(true);
			} else {
				// hide tooltip
				OnTooltip(false);
			}
		}
	}

	/// <summary>
	/// Sets the time in the rotating icon
	/// </summary>
	/// <param name="t">the time as a fraction</param>
	protected override void SetTimeInternal(float t)
	{
		if (tr == null) {
			tr = timeDisp.transform;
		}
		// The day fraction wraps from near 1 back to 0 at midnight, so a smaller value than last
		// time means a new day.
		if (t < lasttime) {
			DayChanged();
		}
		lasttime = t;
		// A full day is one turn, counterclockwise as t grows; e.g. t = 0.25 gives -90 degrees.
		float az = 360f * -t;
		Quaternion rot = tr.localRotation;
		rot.eulerAngles = Vector3.forward*az;
		tr.localRotation = rot;
	}

	/// <summary>
	/// Gets or sets the cover.
	/// </summary>
	/// <value>The cover.</value>
	public MapCoverType cover {
		get {
			return mct;
		}
		set {
			SetCover(value);
		}
	}

	/// <summary>
	/// Sets the cover to show 'none', the minimap, or weather sprites
	/// </summary>
	/// <param name="newmct">the new cover type</param>
	public void SetCover(MapCoverType newmct) {
		mct = newmct;
		// Without cover the map buttons are shown and usable; the minimap cover keeps them shown
		// but disabled; the weather cover hides them.
		if (mct == MapCoverType.none) {
			mapControlParent.SetActive(true);
			foreach(UICraftyImageButton b in mapControlButtons) {
				b.isEnabled = true;
			}
			coverSprite.gameObject.SetActive(false);
		}else {
			coverSprite.gameObject.SetActive(true);
			if (mct == MapCoverType.minimap) {
				mapControlParent.SetActive(true);
				foreach(UICraftyImageButton b in mapControlButtons) {
					b.isEnabled = false;
				}
				coverSprite.spriteName = "combi_empty";
				coverSprite.MakePixelPerfect();
			}else {
				mapControlParent.SetActive(false);
				UpdateWeatherSprite();
			}
		}

	}

	/// <summary>
	/// only sets the sprite by weather
	/// </summary>
	public void UpdateWeatherSprite() {
		if (MCP.mInst != null && MCP.cp != null) {
			WeatherForecast wf = MCP.cp.weather;
			help = wf.getWeatherDesc ();
			// Rain and heavy rain use the same sprite; unknown descriptions and a missing game
			// show clear weather.
			switch(help) {
			case "maptext_weather_rain":
				coverSprite.spriteName = "wetter_regen";
				break;
			case "maptext_weather_fog":
				coverSprite.spriteName = "wetter_nebel";
				break;
			case "maptext_weather_snow":
				coverSprite.spriteName = "wetter_schneefall";
				break;
			case "maptext_weather_cloudy":
				coverSprite.spriteName = "wetter_bewoelkt";
				break;
			case "maptext_weather_storm":
				coverSprite.spriteName = "wetter_sturm";
				break;
			case "maptext_weather_heavyrain":
				coverSprite.spriteName = "wetter_regen";
				break;
			case "maptext_weather_sunny":
			default:
				coverSprite.spriteName = "wetter_klar";
				break;
			}
		} else {
			coverSprite.spriteName = "wetter_klar";
		}
		coverSprite.MakePixelPerfect();
	}

	/// <summary>
	/// triggers updating relevant sprites when the day changed.
	/// </summary>
	private void DayChanged() {
		// The weather sprite is refreshed once a day, and only while the weather cover is shown.
		if (mct == MapCoverType.weather) { 
			// update weather sprite
			UpdateWeatherSprite();
		}
	}
}
