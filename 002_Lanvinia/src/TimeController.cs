using System;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;

/// <summary>
/// Moves the party's in-game clock each frame at the speed of the mode, or as fast as allowed while
/// a set amount is being advanced; queues and shows the messages this produces and runs hourly and
/// daily location triggers.
/// </summary>
public class TimeController : MonoBehaviour
{
	/// <summary>
	/// Time controller mode ("speed"). Normal, Landtravel or Seatravel. Travel speed changes correspondingly.
	/// </summary>
	public enum Mode {
		standard = 0,
		landtravel=1,
		seatravel=2
	}

	/// <summary>
	/// Forward declaration of the callback delegate
	/// </summary>
	public delegate void Callback();

	/// <summary>
	/// The paused variable. Also referenced by Game. 
	/// </summary>
	private static bool _paused = false;
	/// <summary>
	/// Check if time is paused
	/// </summary>
	public static bool timePaused {
		get { return _paused; }
		set { 
			// While advancing, a pause request is stored in wasPaused and takes effect only when
			// the advance ends, so the advance cannot be cut short.
			if (advancingTime) {
				wasPaused = value;
			} else {
				_paused = value;
			}
			Debug.Log("TimeController.paused set to " + value);
		}
	}

	/// <summary>
	/// The time mode. Also beeing checked by game.
	/// </summary>
	public static TimeController.Mode timeMode = TimeController.Mode.standard;
	/// <summary>
	/// Message queue for pending messages.
	/// </summary>
	public static List<WhoWhat> messageQueue;
	/// <summary>
	/// Flag if the message queue shouldn't be shown to the user. (maybe a loop is checking for min/max?)
	/// </summary>
	public static bool holdQueue = false;
	/// <summary>
	/// have amount of seconds to advance time when it's paused.
	/// </summary>
	private static int advanceTimeBySeconds = 0;
	/// <summary>
	/// Settings saved for current game (for different time speeds)
	/// </summary>
	private static GlobalSettings.TimeSettings settings;

	/// <summary>
	/// The callback to call when advancing time is done
	/// </summary>
	private static Callback cbAdvanceDone;
	/// <summary>
	/// The was paused variable, is also checked by game.
	/// </summary>
	private static bool wasPaused = false;

	/// <summary>
	/// Game should use this.
	/// </summary>
	public static Party cp = null;

	/// <summary>
	/// secondfraction caching (needed with lowfps)
	/// </summary>
	private float secondfraction;
	/// <summary>
	/// compare last update time so changes can be detected
	/// </summary>
	private DSATime timeLastUpdateFixed = new DSATime();

	private int updateDevlabelInterval = 10;

	/// <summary>
	/// unrounded eased temperature, so small per-frame steps add up
	/// </summary>
	private float temperatureEased;
	
	/// <summary>
	/// Raised when hour changed. 
	/// Also used by MapView for time based controls.
	/// </summary>
	public static event Callback OnHourChanged;
	
	/// <summary>
	/// Initializes time.
	/// </summary>
	public static void initTime(Party p) {
		cp = p;
		timePaused = true;
		settings = GlobalSettings.time;
		timeMode = Mode.standard;
	}

	/// <summary>
	/// Advances time by the given amount of days
	/// </summary>
	/// <param name="amount"></param>
	/// <param name='cb'>callback called after done</param>
	public static void advanceTime(float amount, Callback cb = null) {
		// With a callback the message queue is held back, so messages stay queued until something
		// clears holdQueue.
		holdQueue = cb != null;
		wasPaused = timePaused;
		timePaused = false;
		// Days to whole seconds, rounded down; e.g. 0.25 becomes 21600. An amount under 1/86400
		// day gives 0; then the pause state is restored and the callback runs at once.
		advanceTimeBySeconds = Mathf.FloorToInt(amount * 86400f);
		cbAdvanceDone = cb;
		if (advanceTimeBySeconds <= 0) {
			timePaused = wasPaused;
			cbAdvanceDone = null;
			if (cb != null) {
				cb();
			}
		}
	}

	/// <summary>
	/// Gets a value indicating whether this <see cref="TimeController"/> is currently advancing time.
	/// </summary>
	/// <value><c>true</c> if advancing time; otherwise, <c>false</c>.</value>
	public static bool advancingTime {
		get {
			return advanceTimeBySeconds > 0;
		}
	}

	/// <summary>
	/// Start is called when the script instance is first enabled.
	/// </summary>
	void Start () {
		cp = null;
		timePaused = true;
		messageQueue = new List<WhoWhat>();
	}
	
	void Update () {
		// nothing to do here without party.
		if (cp == null) {
			return;
		}

		// don't update time when time is stopped
		if (timePaused) {
			return;
		}

		int advanceSeconds = 0;
		// an amount was given to be advanced (always run at max speed then)
		bool wasAdvancing = false;
		if (advanceTimeBySeconds > 0) {
			// never show fraction time here.
			secondfraction = 0;
			// advance as much as the set speed allows
			advanceSeconds = Mathf.Min(advanceTimeBySeconds, Mathf.FloorToInt(Time.deltaTime * settings.passTimeFactor));
			advanceTimeBySeconds -= advanceSeconds;
			if (advanceTimeBySeconds <= 0) {
				advanceTimeBySeconds = 0;
				// reset paused time always.
				timePaused = wasPaused;
				// need to call callback here.
				wasAdvancing = true;
			}
		} else {
			float timeamount = 0;
			switch (timeMode) {
			case Mode.landtravel:
				timeamount = Time.deltaTime * settings.landTravelTimeFactor;
				break;
			case Mode.seatravel:
				timeamount = Time.deltaTime * settings.seaTravelTimeFactor;
				break;
			default:
				timeamount = Time.deltaTime * settings.normalTimeFactor;
				break;
			}
			// Above one game second per frame the rounding remainder is kept, so it can be
			// negative (2.7 gives 3 and -0.3). Below that, fractions add up over frames so slow
			// speeds or high frame rates still move the clock.
			if (timeamount >= 1) {
				advanceSeconds = Mathf.RoundToInt(timeamount);
				secondfraction = timeamount - advanceSeconds;
			} else {
				secondfraction += timeamount;
				// only round
				if (secondfraction >= 1) {
					advanceSeconds = Mathf.FloorToInt(secondfraction);
					secondfraction -= advanceSeconds;
				}
			}
		}

		List<WhoWhat> newMessages = cp.advanceCurrentTime(advanceSeconds);
		if (newMessages != null) {
			messageQueue.AddRange(newMessages);
		}
		
		if (Time.frameCount % updateDevlabelInterval == 0 && MCP.debugging) {
			MCP.mInst.devInfoLabel.text = cp.ctime.date + "\n" + cp.ctime.time + "\n" + cp.currentTime + "\n" + cp.ctime.timeFraction + "\n" + cp.ctime.timeFractionLong;
		}

		// gameover timeout normal
		if (!cp.ignoreTimeout && cp.currentTime > GlobalSettings.time.endtime) {
			MCP.mInst.StatsController.SetAchievementUnlocked("ACH_ORCS");
			MCP.mInst.gameover("gameover_timeout");
		}

		TimeDisplayElement.setDayTime(cp.ctime.timeFraction);
		syncWeatherSystem();

		// cleanup: no info update messages or not adjacent ones
		for(int i = messageQueue.Count - 1; i >= 0; i--) {
			if (messageQueue[i].who == null) {
				if (messageQueue[i].what == "charupdate" || messageQueue[i].what == "itemupdate") {
					messageQueue.RemoveAt(i);
					DDCharacters.updateCharacterView();
					DungeonLightControl.updateDungeonLight();
				}
			}
		}

		if (!holdQueue && messageQueue.Count > 0) {
			DDCharacters.updateCharacterView();
			displayMessageQueue();
		}

		// The callback runs after the messages of the last step are queued, and only on the frame
		// the advance ends.
		if (wasAdvancing) {
			if (cbAdvanceDone != null) {
				cbAdvanceDone();
			}
			// reset callback: done!
			cbAdvanceDone = null;
		}

		// check for location specific timed events (no time paused for those)
		checkTimedTriggers();
	}

	/// <summary>
	/// Checks triggers at specific times (daily-(hh), hourly) for map locations / buildings. Aggregates this
	/// since the last check!
	/// </summary>
	private void checkTimedTriggers() {
		// don't check if paused or advancing time
		if (timePaused) {
			return;
		}
		if (advanceTimeBySeconds > 0) {
			return;
		}
		LocationView loc = MCP.mInst.currentLocation;
		string location = loc.intname;
		// On the map, triggers run only while a journey is moving.
		if (loc is MapView && !(loc as MapView).mc.currentJourney.moving) {
			// no trigger check while no journey active
			return;
		}
		Party p = MCP.cp;
		// check for triggers since last cp.lastTrigger, consider that only one hour can be changed at time.
		int lastHour = p.lastTimedTrigger.hour;
		if (lastHour == p.ctime.hour && p.lastTimedTrigger.dateFraction == p.ctime.dateFraction) {
			return;
		}
		List<string> hourlist = null;
		// 82800 is 23 hours: below that only the passed hours are checked, otherwise every other hour of the day
		if (p.ctime.timestamplong - p.lastTimedTrigger.timestamplong < 82800) {
			while (lastHour != p.ctime.hour) {
				if (hourlist == null) {
					hourlist = new List<string>();
				}
				// "D2" gives two digits, so the event name matches "daily_05".
				hourlist.Add(lastHour.ToString("D2"));
				lastHour++;
				if (lastHour >= 24) {
					lastHour = 0;
				}
			}
		} else {
			int hour = lastHour + 1;
			if (hour >= 24) {
				hour = 0;
			}
			while (hour != lastHour) {
				if (hourlist == null) {
					hourlist = new List<string>();
				}
				hourlist.Add(hour.ToString("D2"));
				hour++;
				if (hour >= 24) {
					hour = 0;
				}
			}
		}
		// set last triggertime
		p.lastTimedTrigger.timestamplong = p.ctime.timestamplong;
		
		// no check if nothing to do
		if (hourlist != null) {
			// execute daily/hourly for each of the hours.
			List<BuildingEvent> events = new List<BuildingEvent>();
			// Hourly events are added once per check, not once per passed hour; daily ones once
			// per passed hour.
			events.AddRange(BuildingEvent.getEvents(location, "hourly"));
			events.AddRange(BuildingEvent.getEvents("ALL", "hourly"));
			foreach(string hour in hourlist) {
				string pattern = "daily_" + hour;
				events.AddRange(BuildingEvent.getEvents(location, pattern));
				events.AddRange(BuildingEvent.getEvents("ALL", pattern));
			}
			// go through all events
			foreach(BuildingEvent be in events) {
				// execute code directly without js/dbj distinctions
				string code = be.data;
				try {
					// A script error is logged and the remaining events still run.
					loc.engine.Evaluate(code);
				} catch (Exception e) {
					Debug.LogWarning("Error Executing timed trigger " + be.townid + "/" + be.buildingid + ", code: " + code + "\n"
					                 + "ERROR: " + e.Message + "\n" + e.StackTrace);
				}
			}
		}
	}
	
	/// <summary>
	/// Fixeds Update, used for evaluating hour change (triggers)
	/// </summary>
	public void FixedUpdate() {
		if (cp == null) {
			return;
		}
		
		if (timePaused) {
			return;
		}
		// Compares with the time seen on the last physics step, so OnHourChanged fires once per
		// hour change even when several hours pass between two steps.
		if (cp.ctime.hour != timeLastUpdateFixed.hour && OnHourChanged != null) {
			OnHourChanged();
		}
		timeLastUpdateFixed.timestamplong = cp.ctime.timestamplong;
	}

	/// <summary>
	/// Displays messages from queue 
	/// </summary>
	private void displayMessageQueue() {
		// Also called back from the message box, so an empty queue ends the chain here.
		if (messageQueue.Count == 0) {
			DDCharacters.updateCharacterView();
			// update Food and Drink display in Partyview
			return;
		}

		List<WhoWhat> newlist = new List<WhoWhat>(1);
		newlist.Add(messageQueue[0]);
		messageQueue.RemoveAt (0);
		foreach(WhoWhat m in messageQueue) {
			// Collects all queued messages of the first entry's character into one box; each is
			// removed from the queue afterwards.
			if (m.who == newlist[0].who) {
				// same char, remove and add him to current message box
				newlist.Add(m);
			}
		}
		string msg = string.Empty;
		LanveLio cl = LanveLio.instance;
		foreach(WhoWhat m in newlist) {
			messageQueue.Remove(m);
			msg += cl.Get(m.what, m.who.shortname);
		}

		// Now show that messagebox
		Messagebox.show(msg, delegate() { 
			displayMessageQueue();
		});
	}

	/// <summary>
	/// Synchronizes weather information from calendar week to the ws system/values
	/// </summary>
	/// <param name="initial">If set to <c>true</c> reset weatherspeed for a starting/loading world.</param>
	public void syncWeatherSystem(bool initial = false) {
		// Only towns have a weather system; elsewhere this does nothing.
		if (MCP.mInst.currentLocation is TownView) {
			TownView tv = (MCP.mInst.currentLocation as TownView);
			DSATime ctime = cp.ctime;
			tv.usws.startTime = ctime.timeFraction;
			tv.usws.setTime(ctime.earthMonth, ctime.earthDay, ctime.hour, ctime.minute);

			WeatherForecast wf = MCP.cp.weather;
			// On start or load the weather value is computed from the season and the system is
			// settled with updateWS(200); afterwards temperature eases toward the target by
			// Time.deltaTime each frame.
			if (initial) {
				wf.calcUWSvalue(ctime.season);
			}

			tv.usws.weatherForecaster = wf.uwsValue;

			if (initial) {
				tv.usws.updateWS(200);
				tv.usws.temperature = Mathf.RoundToInt(wf.getTempF(ctime.timeFraction));
			} else {
				if (Mathf.RoundToInt(temperatureEased) != tv.usws.temperature) {
					temperatureEased = tv.usws.temperature;
				}
				temperatureEased = Mathf.Lerp(temperatureEased, wf.getTempF(ctime.timeFraction), Time.deltaTime);
				tv.usws.temperature = Mathf.RoundToInt(temperatureEased);
			}

		}
	}
}
