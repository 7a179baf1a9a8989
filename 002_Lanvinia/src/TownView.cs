/*
 * Runs a town scene. It registers town functions with the script engine and routes building
 * triggers to dialogues, scripted events, quest house triggers or default scene loads. It also
 * schedules and rolls timed random street encounters, blends colour grading over the day, and
 * steps water reflection quality with the frame rate. initState supplies the town state and sets
 * up the engine. loadComplete schedules the first encounter time, which LateUpdate then checks
 * every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using PRIVIVAN;
using PRIVIVAN.Model;

public class TownView : LocationView {

	/// <summary>
	/// Used by executeEvents for debug output.
	/// </summary>
	private static Logger log = new Logger(typeof(TownView));
	public UniStormWeatherSystem usws;
	/// <summary>
	/// World-unit distance from the party beyond which water drops to Simple mode, used only while
	/// waterFallback is on.
	/// </summary>
	public float waterFallbackDistance = 25.0f;

	public Transform sunShaftsSun;
	public GameObject weathersys;
	public bool waterFallback = false;
	
	public TownState ts;
	/// <summary>
	/// Starts empty in Start and is replaced wholesale by readTraders with the town's shared
	/// dictionary.
	/// </summary>
	public Dictionary<int, TraderData> trader; // id => trader data
	
	private Water[] waterlist;
	private int mintipsid;
	private int maxtipsid;
	/// <summary>
	/// The last building trigger entered. Scripts read it through GetCurrentTriggerData, and
	/// UpdatePlacementByTrigger consumes it and clears it.
	/// </summary>
	private BuildingData currentTrigger;
	/// <summary>
	/// Game time of the next encounter roll; -1 means nothing is scheduled, so LateUpdate skips the
	/// check.
	/// </summary>
	private long nextRandomEncounter = -1;
	/// <summary>
	/// Keeps the AutoadaptQuality loop alive; the loop exits on its next tick once this is false.
	/// </summary>
	private bool autoadaptActive = true;
	/// <summary>
	/// Assigned in updateQuality; while null, LateUpdate skips the day-time colour blending.
	/// </summary>
	AmplifyColorEffect ace;
	private List<InteractiveCloth> flags;
	private List<PlanarReflection> pReflectionList;
	/// <summary>
	/// Current water reflection level, 0 to 4, as set by setReflectionLevel.
	/// </summary>
	private int reflectionLevel;
	
	// Use this for initialization
	void Start () {
		this.mintipsid = 0;
		this.maxtipsid = 0;
		this.trader = new Dictionary<int, TraderData> ();
		// Includes inactive children, so water that is switched on later still gets distance
		// fallback.
		this.waterlist = GetComponentsInChildren<Water> (true);
	}
	
	public void OnEnable() {
		// Starts the once-per-second frame-rate check whenever the component is enabled and
		// auto-adapt is on.
		if (autoadaptActive) {
			StartCoroutine (AutoadaptQuality ());
		}
	}

	public void initTemples() {
		// get all temple objects
		Temple[] temples = GetComponentsInChildren<Temple>(true);
		foreach(Temple t in temples) {
			t.setTempleGod();
		}
	}

	public void readTraders() {
		string cleanedname = this.intname;
		// When the town has no entry, the previous trader dictionary stays in place.
		if(PRIVIVAN.Model.TraderData.townTraderData.ContainsKey(cleanedname)) {
			TownTraderData towndata = PRIVIVAN.Model.TraderData.townTraderData[cleanedname];
			this.trader = towndata.TraderData;
		} else {
			Debug.LogWarning("Failed to load trader data for town '"+cleanedname+"'. The town is not present in the TraderData.townTraderData dictionary.");
		}
	}
	
	public void initState(TownState state) {
		this.ts = state;
		// The state must be assigned first, since the engine's special-state calls read this.ts.
		InitEngine();
	}
	
	protected override void InitEngine() {
		base.InitEngine();
		engine.SetGlobalFunction("getTownTip", new StringReturn(getTownTip));
		engine.SetGlobalFunction("getCurrentTriggerData", new SingleStringReturn(GetCurrentTriggerData));
	}
	
	/// <summary>
	/// Returns one field of the current trigger by key, or empty when no trigger is stored. Unknown
	/// keys fall back to ut1, and "langid" joins the town name and ut1, e.g. town "X" with ut1
	/// "smith" gives "X_smith".
	/// </summary>
	public string GetCurrentTriggerData(string which) {
		
		if(this.currentTrigger == null) {
			return string.Empty;
		}
		switch(which) {
		case "ut1":
			return(this.currentTrigger.ut1);
		case "ut2":
			return(this.currentTrigger.ut2);
		case "ut3":
			return(this.currentTrigger.ut3);
		case "trigger":
			return(this.currentTrigger.trigger);
		case "triggertyp":
			return(this.currentTrigger.triggertyp.ToString());
		case "comment":
			return(this.currentTrigger.comment);
		case "langid":
			return(intname + "_" + this.currentTrigger.ut1);
		default:
			return(this.currentTrigger.ut1);
		}
	}

	/// <summary>
	/// Collects cloths, inactive ones included, on the first call only. Every call then disables
	/// all cached cloths.
	/// </summary>
	public void UpdateWavingFlags() {
		if (this.flags == null) {
			this.flags = new List<InteractiveCloth>();
			this.flags.AddRange(this.GetComponentsInChildren<InteractiveCloth> (true));
		}
		foreach (InteractiveCloth ic in this.flags) {
			ic.enabled = false;
		}
	}

	void LateUpdate() {
		// Example: with the distance at 25, water 30 units from the party switches to Simple, and
		// water 10 units away switches to Refractive.
		if (this.waterFallback && MCP.cp != null) {
			Vector3 pp = MCP.cp.ap.loc.coords;
			foreach (Water w in this.waterlist) {
				Vector3 dist = w.transform.position - pp;
				if (dist.magnitude > this.waterFallbackDistance) {
					w.m_WaterMode = Water.WaterMode.Simple;
				} else {
					w.m_WaterMode = Water.WaterMode.Refractive;
				}
			}
		}
		// Rolls only while time runs, an instance exists and a time is scheduled;
		// rollRandomEncounter always reschedules, so this fires once per interval.
		if (MCP.mInst != null && ! TimeController.timePaused && this.nextRandomEncounter != -1 && MCP.currentTimeL > this.nextRandomEncounter) {
			this.rollRandomEncounter();
		}

		// amplify color blending
		if (!TimeController.timePaused && this.ace != null) {
			float time = MCP.cTime.timeFraction;
			float tod_dawn = 0.167f;
			float tod_amcolend = 0.2916f;
			float tod_amcolstart = 0.7083f;
			float tod_dusk = 0.875f;
			// timeFraction is the fraction of the day. Before dawn and after dusk the grading is
			// fully applied; it fades out from dawn, is off through midday and fades back in
			// toward dusk.
			if(time < tod_dawn || time > tod_dusk) {
				this.ace.BlendAmount = 1.0f;
			} else {
				if(time >= tod_dawn && time <= tod_amcolend) {
					// Example: at 0.2 the blend is 1 - 0.033/0.1246, about 0.73.
					this.ace.BlendAmount = 1.0f -(time - tod_dawn)/(tod_amcolend-tod_dawn);
				} else  {
					if(time < tod_amcolstart) {
						this.ace.BlendAmount = 0.0f;
					} else {
						if(time >= tod_amcolstart && time <= tod_dusk) {
							// Example: at 0.8 the blend is 0.0917/0.1667, about 0.55.
							this.ace.BlendAmount = (time - tod_amcolstart)/(tod_dusk-tod_amcolstart);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// The interval roll is in minutes and is scaled to game time. Without town info the next check
	/// is pushed a whole day ahead, so LateUpdate does not retry every frame.
	/// </summary>
	private void rerollRandomEncounterTime() {
		if (GlobalSettings.town.towninfo.ContainsKey(this.intname)) {
			GlobalSettings.TownSettings.Town ts = GlobalSettings.town.towninfo[this.intname];
			this.nextRandomEncounter = MCP.currentTimeL + (ts.randomEventInterval.roll() * DSATime.oneMinuteLong);
			Debug.Log ("Next Random Encounter Roll at " + nextRandomEncounter + " with an interval of "+ts.randomEventInterval+" Minutes");
		} else {
			this.nextRandomEncounter = MCP.currentTimeL + DSATime.oneDay;
			Debug.LogWarning("Do not roll random encounters, no towninfo key found for "+this.intname);
		}
	}

	private void rollRandomEncounter() {
		if (GlobalSettings.town.towninfo.ContainsKey(this.intname)) {
			GlobalSettings.TownSettings.Town ts = GlobalSettings.town.towninfo[this.intname];
			int countEvents = this.GetBuildingEvents("randomStreet").Count;
			// An encounter may start only when movement is unlocked, time is neither paused nor
			// advancing, no window is open and no dialogue is running.
			if(!MCP.lockMovement && !MCP.lockMovementScene && !TimeController.timePaused && !TimeController.advancingTime && WindowManager.OpenCount == 0 && this.currentDlg == null) {
				// Only a roll of exactly 1 counts as a hit.
				if(ts.randomEventProb.roll() == 1) {
					Debug.Log ("Starting Random Encounter, roll met, got "+countEvents+" events available");
					this.startRandomEncounter();
				} else {
					Debug.Log ("Random Encounter roll missed, got "+countEvents+" events available");
				}
			} else {
				Debug.Log ("Random Encounter Prereq not met (WOCnt "+WindowManager.OpenCount+"/Timecont "+(TimeController.timePaused && TimeController.advancingTime)+"/Locked "+(MCP.lockMovement && MCP.lockMovementScene)+"/Currentdlg "+(!(this.currentDlg == null))+"), got "+countEvents+" events available");
			}
		}
		// Reschedules after every check, hit, miss or blocked, so the next attempt is a full
		// interval away.
		this.rerollRandomEncounterTime();
	}

	public List<BuildingEvent> GetBuildingEvents(string cap) {
		// Town-specific events come first, followed by events registered for every town under
		// "ALL".
		List<BuildingEvent> ret = PRIVIVAN.Model.BuildingEvent.getEvents (this.intname, cap);
		ret.AddRange(PRIVIVAN.Model.BuildingEvent.getEvents("ALL", cap));
		return ret;
	}

	private void startRandomEncounter() {
		List<BuildingEvent> compTe = this.GetBuildingEvents ("randomStreet");
		if (compTe.Count > 0) {
			// Picks uniformly; the integer Range excludes its upper bound, so every index up to
			// Count-1 is possible.
			ExecuteBuildingEvent (compTe[UnityEngine.Random.Range(0, compTe.Count)]);
		}
	}

	public override void ShowMenu()
	{
		// Clicks on these entries come back through handleMenuClick.
		RadialMenu.i.Show (new RadialMenu.Entry[]{
			new RadialMenu.Entry("camp", "camp", "text_formcamp"),
			new RadialMenu.Entry("questbook", "questbook", "text_questbook"),
			new RadialMenu.Entry("magic", "magic", "text_usemagic")
		}, this.handleMenuClick, -1f, -1f, -1f);
	}
	
	private void loadHouse(string s, GameObject house) {
		MCP.ActivateInsideSceneNoco (s, house, null);
	}

	// NOTE: events passed via triggerdata!
	private void ExecuteBuildingEvent(BuildingEvent be, BuildingData obj = null) {
		// Marks the event as known for the party, then either opens its data as a dialogue or runs
		// it as a story script.
		Debug.Log ("Executing BuildingEvent "+be.buildingid+" / "+be.data);
		be.markknown(MCP.cp, this.intname);
		if(be.type == BuildingEvent.Type.dialog) {
			this.ExecuteDialogue(be.data, obj);
		} else {
			engine.Execute (be.data); // execute story directly			
		}
		
	}

	/// <summary>
	/// Tries this town's building events for the building id, using only the first match. It then
	/// tries a quest house trigger matched by trigger type name and current location, which
	/// advances that quest to its step after atstep and runs its script. True tells the caller the
	/// default trigger action must be skipped.
	/// </summary>
	private bool executeEvents(string bldid, TriggerType tt, BuildingData obj = null) {
		List<BuildingEvent> compTe = PRIVIVAN.Model.BuildingEvent.getEvents (this.intname, bldid);
		if(compTe.Count > 0) {
			log.DebugJG("executeBuildingEvent: "+compTe[0].buildingid + ", data = "+compTe[0].data);
			this.ExecuteBuildingEvent(compTe[0], obj);
			return(true);
		}
		QuestDefinition.HouseTrigger[] hts = QuestDefinition.getHouseTriggers(tt.ToString(), MCP.mInst.currentLocation.intname, string.Empty);
		if(hts.Length > 0) {
			MCP.cp.setQuestState(hts[0].triggers, hts[0].atstep+1);
			log.DebugJG("questId = "+hts[0].triggers+", questScript = "+hts[0].script);
			MCP.mInst.currentLocation.engine.Execute(hts[0].script);
			return(true);	
		}
		
		return(false);
	}
	
	private void startByTrigger(TriggerType tt, GameObject obj)
	{
		// Maps each trigger type to an inside scene or a route map. The tt_ types use their enum
		// name as the scene name, and any other type only logs a warning.
		switch (tt) {
		case TriggerType.tempel:
			loadHouse("temple", obj);
			return;
		case TriggerType.taverne:
		case TriggerType.taverneundherberge:
			loadHouse("tavern", obj);
			return;
		case TriggerType.stadtgrenze:
			MCP.mInst.LoadMap(this.intname, "landroutes");
			return;
		case TriggerType.wegweiser:
			MCP.mInst.LoadMap(this.intname, "landroutes");
			return;
		case TriggerType.hafen:
			MCP.mInst.LoadMap(this.intname, "searoutes");
			return;
		case TriggerType.schmied:
			loadHouse("blacksmith", obj);
			return;
		case TriggerType.herberge:
		case TriggerType.lager:
			loadHouse("hostel", obj);
			return;
		case TriggerType.heiler:
			loadHouse("healer", obj);
			return;
		case TriggerType.haus:
			loadHouse("simple_house_door", obj);
			return;
		case TriggerType.handel_gemischt:
			loadHouse("trader_gen", obj);
			return;
		case TriggerType.handel_waffen:
			loadHouse("trader_weap", obj);
			return;
		case TriggerType.handel_kraeuter:
			loadHouse("trader_herbs", obj);
			return;
		case TriggerType.tt_church:
		case TriggerType.tt_spo:
		case TriggerType.tt_sto:
			loadHouse(tt.ToString(), obj);
			break;
		default:
			Debug.LogWarning("Unhandled Standard Trigger "+tt.ToString(), obj);
			break;
		}
	}

	/// <summary>
	/// Stores the trigger first so scripts started below can read it. A trigger that names a
	/// dialogue partner opens that dialogue. Otherwise scripted or quest events run, and the type's
	/// default action happens only if none of them handled it.
	/// </summary>
	public void enteredTrigger(BuildingData obj) {
		this.currentTrigger = obj;
		if(obj.trigger != string.Empty && GeneralDialog.hasPartner(obj.trigger)) {
			this.ExecuteDialogue(obj.trigger, obj);
		} else {
			bool szenehandler = false;
			if(obj != null) {
				szenehandler = executeEvents(obj.ut1, obj.triggertyp, obj);
			}
			if(! szenehandler) {
				this.startByTrigger(obj.triggertyp, obj.gameObject);
			}
		}
	}

	
	private void ExecuteDialogue(string which, BuildingData obj) {
		// The callback reads the dialogue result. "lh_tavern" loads the tavern scene, and
		// "sbt_hafen" parses to the harbour trigger and opens the sea routes. A name that fails to
		// parse is ignored, and DialogDone runs for every result.
		this.currentDlg = new GeneralDialog(which, cp.ap, delegate(string act) {
			Debug.Log ("Result of call to Dialogue "+which+": " + act);
			// handle action
			if(act.Length > 3 && act.Substring(0,3) == "lh_") {
				this.loadHouse(act.Substring(3), obj != null ? obj.gameObject : null);
			} else if (act.Length > 4 && act.Substring(0,4) == "sbt_") {
				try {
					TriggerType tt = (TriggerType)System.Enum.Parse(typeof(TriggerType), act.Substring(4));
					this.startByTrigger(tt, obj != null ? obj.gameObject : null);
				} catch {
					// nothing to do..
				}
			}
			this.DialogDone();
		}, this);
		this.currentDlg.start();
	}

	public override void handleMenuClick(string id)
	{
		// Only "camp" is handled here; every other id goes to the base class and is not logged.
		bool isCustom = false;
		switch (id)
		{
		case "camp":
			loadHouse("rest_town", null);
			break;
		default:
			isCustom = true;
			base.handleMenuClick(id);
			break;
		}
		if(!isCustom) {
			Debug.Log("TownView Menu Button "+id.ToString()+" clicked");
		}
	}

	public override void setSpecialState(string valname, string val)
	{
		// Dotted names are also forwarded to global state. Every name is then added to or
		// overwritten in the town's own specialstate.
		if (valname.Contains("."))
		{
			setGlobalSpecialState(valname, val);
		}
		if (ts.specialstate.ContainsKey(valname))
		{
			ts.specialstate[valname] = val;
		}
		else
		{
			ts.specialstate.Add(valname, val);
		}
	}
	
	public override string getSpecialState(string valname)
	{
		// Dotted names are read only from global state; unknown local names give an empty string.
		if (valname.Contains("."))
		{
			return getGlobalSpecialState(valname);
		}
		if (ts.specialstate.ContainsKey(valname))
		{
			return ts.specialstate[valname];
		}
		else
		{
			return string.Empty;
		}
	}

	public override void UpdateMainUIView ()
	{
		MainUIView.mInst.updateButtonSet(MainUIView.UIType.town);
	}
	
	/// <summary>
	/// Resets the cached bound to -1 on each call and sets it only when the town has tips;
	/// getTownTip reads the field afterwards.
	/// </summary>
	private int minTipsId() {
		this.mintipsid = -1;
		if(GlobalSettings.town.towninfo.ContainsKey(this.intname)) {
			GlobalSettings.TownSettings.Town ti = GlobalSettings.town.towninfo[this.intname];
			if(ti.hastips) {
				this.mintipsid = ti.mintipid;
			}
		}
		return this.mintipsid;
	}
	
	private int maxTipsId() {
		this.maxtipsid = -1;
		if(GlobalSettings.town.towninfo.ContainsKey(this.intname)) {
			GlobalSettings.TownSettings.Town ti = GlobalSettings.town.towninfo[this.intname];
			if(ti.hastips) {
				this.maxtipsid = ti.maxtipid;
			}
		}	
		return this.maxtipsid;
	}
	
	public string getTownTip() {
		// first, check for a Quest dependant tip
		
		// find applicable Quest Triggers (randomly chose one)
		QuestDefinition.TipTrigger[] ts = QuestDefinition.getTipTriggers(this.intname);
		
		int tipid = -1;
		string rtipid = string.Empty;
		string debuginfo = "Checking tips trigger array, count "+ts.Length;
		if(ts.Length > 0) {
			QuestDefinition.TipTrigger t = ts[UnityEngine.Random.Range(0,ts.Length)];
			// Set ausgelöst für den Trigger
			cp.setQuestState(t.triggers, 1);
			// Get the tip id and rtipid (full language key name)
			tipid = t.id;
			// An id of -1 means the trigger carries a full text key instead of a numbered tip.
			if(tipid == -1) {
				rtipid = t.textid;
			}
			debuginfo += "\nfound Tips Trigger for id "+tipid+"/"+rtipid;
		} else {
			debuginfo += "\nno Tips triggers, checking all tips from "+this.minTipsId()+" to "+this.maxTipsId();
			// get random tip
			if(this.minTipsId() > -1 && this.maxTipsId() > -1) {
				// The calls in the condition have just refreshed both fields. Adding one makes the
				// range inclusive, e.g. bounds 3 and 7 give 3 through 7.
				tipid = UnityEngine.Random.Range(mintipsid, maxtipsid+1);
			}
		}
		Debug.Log(debuginfo);
		
		// get tip text
		if(tipid > -1 && string.IsNullOrEmpty(rtipid)) {
			rtipid = string.Format("{0}_{1}", this.intname, tipid);
			cp.addTip(tipid, this.intname);
			return LanveLio.Loca(rtipid);
		} else if (!string.IsNullOrEmpty(rtipid)) {
			return LanveLio.Loca(rtipid);
		}
		return string.Empty;
	}

	public bool hasHarbor() {
		// Without the include-inactive flag, only active signposts are checked.
		Signpost[] sp = GetComponentsInChildren<Signpost>();
		foreach(Signpost s in sp) {
			if(s.triggertyp == PRIVIVAN.TriggerType.hafen) {
				return(true);
			}
		}
		return(false);
	}

	public void UpdateMapIcons() {
		// Each building refreshes its normal icon, then shows a quest marker only if an active
		// quest's current step points at its ut1.
		QuestDefinition[] q = cp.getActiveQuestsByTown(this.intname, true);
		BuildingData[] bs = GetComponentsInChildren<BuildingData> ();
		foreach(BuildingData b in bs) {
			b.UpdateMapIcon();
			bool found = false;
			foreach(QuestDefinition qd in q) {
				if(b.ut1 == qd.currentstep.bld) {
					b.SetQuestMapIcon(true, string.Empty);
					found = true;
					break;
				}
			}
			if(!found) {
				b.SetQuestMapIcon(false, string.Empty);
			}
		}
	}

	/// <summary>
	/// Places the party just outside the box collider of the building it left, once, then clears
	/// the trigger. Example: a trigger at (10,0,10) with no rotation, box centre (0,0,2) and size z
	/// 3 gives (10,0,12) plus 3.6 forward, which is (10,0,15.6), facing the trigger's yaw.
	/// </summary>
	public void UpdatePlacementByTrigger() {
		if(currentTrigger != null) {
			if(currentTrigger.triggertyp == TriggerType.schmied
			   || currentTrigger.triggertyp == TriggerType.tt_spo
			   || currentTrigger.triggertyp == TriggerType.tt_sto
			   || currentTrigger.triggertyp == TriggerType.tt_church) {
				return;
			}
			
			BoxCollider bc = currentTrigger.collider as BoxCollider;
			if(bc == null) {
				return;
			}
			Transform tt = currentTrigger.transform;
			
			// Debug lines stay visible in the scene view for 30 seconds.
			Debug.DrawLine(tt.position, (tt.position + (tt.rotation * Vector3.forward)), Color.green, 30.0f);
			Debug.DrawLine(tt.position, (tt.position + (tt.rotation *bc.center)), Color.yellow, 30.0f);

			LocationState dest = new LocationState();
			dest.coords = tt.position + (tt.rotation *bc.center);
			if(currentTrigger.triggertyp == TriggerType.schmied) {
				dest.coords = dest.coords + (tt.rotation * new Vector3(-bc.size.x-0.6f,0 ,0f));
				dest.rotation = tt.eulerAngles.y-90f;
			} else {
				dest.coords = dest.coords + (tt.rotation * new Vector3(0,0 ,bc.size.z+0.6f));
				dest.rotation = tt.eulerAngles.y;
				if(currentTrigger.triggertyp == TriggerType.tempel) {
					// rotate if on SE side
					if(bc.size.z < 0) {
						dest.rotation += 180;
					}
				}
			}

			Debug.DrawLine(tt.position + (tt.rotation * bc.center), dest.coords, Color.red, 30.0f);
			RaycastHit hit;
			// Snaps to the ground within 90 units below; otherwise the unsnapped height is kept.
			if(Physics.Raycast(dest.coords, Vector3.down, out hit, 90.0f)) {
				dest.coords = new Vector3(dest.coords.x, hit.point.y, dest.coords.z);
			}
			MCP.mInst.placePlayerAt(dest, true);
			currentTrigger = null;

		}
	}

	/// <summary>
	/// Without reflections it only records the level. Level 0 disables reflections, 1 reflects
	/// weather and terrain without occlusion culling, 2 adds rocks, and 3 adds town houses and big
	/// props. Level 4 keeps the level-3 mask but turns occlusion culling off, and any other value
	/// is treated as 3.
	/// </summary>
	private void setReflectionLevel(int which) {
		if (pReflectionList == null || pReflectionList.Count == 0) {
			this.reflectionLevel = which;
			return;
		}

		int mask = 0;
		bool useOC = true;

		switch (which) {
		case 0:
			this.reflectionLevel = 0;
			break;
		case 1:
			mask = LayerDefines.createLayerMask(new string[]  {"WeatherSystem", "Terrain"});
			useOC = false;
			this.reflectionLevel = 1;
			break;
		case 2:
			mask = LayerDefines.createLayerMask(new string[]  {"WeatherSystem", "Terrain", "Rocks"});
			this.reflectionLevel = 2;
			break;
		default:	
 		case 3:
 		case 4:
			mask = LayerDefines.createLayerMask(new string[]  {"WeatherSystem", "Terrain", "Rocks", "TownHouse", "PropsBig"});
			this.reflectionLevel = 3;
			break;
		}
		if (which == 4) {
			this.reflectionLevel = 4;
			useOC = false;
		}
		foreach (PlanarReflection pr in pReflectionList) {
			if (this.reflectionLevel == 0) {
				pr.enabled = false;
			} else {
				pr.enabled = true;
				pr.reflectionMask = mask;
				pr.UseOcclusionCulling = useOC;
			}
		}
	}
	
	/// <summary>
	/// Measures frames over real time each second. Below 15 fps it steps reflections down, and
	/// above 20 fps it steps them up to at most 4. Between the two it leaves them alone, e.g. 30
	/// frames in 1.5 s is exactly 20 fps and changes nothing.
	/// </summary>
	IEnumerator AutoadaptQuality() {
		while(true) {
			int lastFrameCount = Time.frameCount;
			float lastTime = Time.realtimeSinceStartup;
			yield return new WaitForSeconds(1f);
			
			if(! autoadaptActive) {
				break;
			}
			
			float timeSpan = Time.realtimeSinceStartup - lastTime;
			int frameCount = Time.frameCount - lastFrameCount;
			float fps = frameCount / timeSpan;
			
			if(fps < 15.0f) {
				if(this.reflectionLevel > 0) {
					this.setReflectionLevel(this.reflectionLevel-1);
				}
			} else if(fps > 20.0f && this.reflectionLevel < 4) {
				this.setReflectionLevel(this.reflectionLevel+1);
			}
		}
		yield break;
	}

	public override void updateQuality() {
		base.updateQuality();
		int qLevel = QualitySettings.GetQualityLevel();
		//setOcean quality:
		WaterBase[] waters = GetComponentsInChildren<WaterBase>();
		// The list is rebuilt on each call, so setReflectionLevel acts only on waters present now.
		this.pReflectionList = new List<PlanarReflection> ();
		foreach(WaterBase w in waters) {
			// Quality level 3 and up gives high water, 2 gives medium and below that low;
			// reflections and specular lighting need level 2.
			if(qLevel >= 3) {
				w.waterQuality = WaterQuality.High;
			} else if (qLevel >=2){
				w.waterQuality = WaterQuality.Medium;
			} else {
				w.waterQuality = WaterQuality.Low;
			}
			PlanarReflection pr = w.GetComponent<PlanarReflection>();
			if(pr != null) {
				pr.enabled = qLevel >= 2;
				pr.UseOcclusionCulling = qLevel <3;
				this.pReflectionList.Add(pr);
			}
			SpecularLighting sl = w.GetComponent<SpecularLighting>();
			if(sl != null) {
				sl.enabled = qLevel >= 2;
			}
		}

		// reflection level
		if (qLevel < 2) {
			setReflectionLevel(0);
		} else if (qLevel >= 3) {
			this.setReflectionLevel(3);
		} else {
			this.setReflectionLevel(2);
		}

		// Weatherassets
		usws.sun.gameObject.SetActive(QualitySettings.shadowDistance > 0.0f);

		Camera partycam = MCP.mInst.partycam;

		// GetComponent returns null for a missing effect, so the empty catch skips effects the
		// camera lacks.
		try {
			partycam.GetComponent<GlobalFog>().enabled = qLevel >= 3;
		} catch {}

		try {
			partycam.GetComponent<SunShafts>().enabled = qLevel >= 2;
		} catch {}

		try {
			// Stored before enabling; when the effect is missing, ace stays null and LateUpdate
			// skips blending.
			ace = partycam.GetComponent<AmplifyColorEffect>();
			ace.enabled = qLevel >= 1;
		} catch{}

		
		// The setting is a bit set; each effect below is on when its bit is present.
		int grflags = PlayerPrefs.GetInt ("graphic_effects", 15);
		try {
			partycam.GetComponent<AntialiasingAsPostEffect>().enabled = (grflags & SettingsScreen.GraphicSettings2.fsaa) > 0;
		} catch {}
		try {
			partycam.GetComponent<SSAOEffect>().enabled = (grflags & SettingsScreen.GraphicSettings2.ssao) > 0;
		} catch {}
		try {
			partycam.GetComponent<DepthOfFieldScatter>().enabled = (grflags & SettingsScreen.GraphicSettings2.dof) > 0;
		} catch {}
		try {
			partycam.GetComponent<Vignetting>().enabled = (grflags & SettingsScreen.GraphicSettings2.vig) > 0;
		} catch {}
		try {
			partycam.GetComponent<Bloom>().enabled = (grflags & SettingsScreen.GraphicSettings2.bloom) > 0;
		} catch {}

		try {
			// Tonemapping is paired with HDR rendering on the party camera.
			if((grflags & SettingsScreen.GraphicSettings2.tonemap) > 0) {
				partycam.hdr = true;
				partycam.GetComponent<Tonemapping>().enabled = true;
			} else {
				partycam.hdr = false;
				partycam.GetComponent<Tonemapping>().enabled = false;
			}
		} catch {}

		int waterReflectRefract = PlayerPrefs.GetInt ("waterreflect", (int)SettingsScreen.WaterReflectRefract.Auto );
		// Checked before the flag is reassigned, so a new loop starts only when switching into
		// Auto. Any other setting clears the flag, and the running loop then ends on its next
		// tick.
		if (! this.autoadaptActive && waterReflectRefract == (int)SettingsScreen.WaterReflectRefract.Auto) {
			this.autoadaptActive = true;
			StartCoroutine (AutoadaptQuality ());
		}
		this.autoadaptActive = waterReflectRefract == (int)SettingsScreen.WaterReflectRefract.Auto;
		if (waterReflectRefract == (int)SettingsScreen.WaterReflectRefract.Off) {
			this.setReflectionLevel(0);
		}

		// Sound volume
		this.usws.globalSoundVolume = PlayerPrefs.GetInt ("volume_sound", 10) / 10.0f;
	}

	/// <summary>
	/// Gets the opening hours from globalsettings.xml for the current town and building type.
	/// </summary>
	/// <returns>The opening hours struct</returns>
	/// <param name="buildingType">Building type, e.g. TempleLibrary (compare trigger type of building).</param>
	public OpeningHours GetOpeningHours(string buildingType)
	{
		// Init empty town hours with 0-24  and no days
		OpeningHours ret = new OpeningHours();
		
		// Check if town has a settings node (empty = default settings)
		if (GlobalSettings.town.towninfo.ContainsKey(this.intname))
		{
			GlobalSettings.TownSettings.Town town = GlobalSettings.town.towninfo[this.intname];
			
			// Check whether the passed building type has a settings node. If not, use default.
			if (!town.openingHours.ContainsKey(buildingType))
			{
				// A building type without its own entry uses the town's "default" entry.
				buildingType = "default";
			}
			
			if (town.openingHours.ContainsKey(buildingType))
			{
				GlobalSettings.TownSettings.Town.OpeningHourIds hourIds = town.openingHours[buildingType];

				// Load the opening hour definition from the settings
				GlobalSettings.OpeningHours.OpeningHour openHours = null;
				if (GlobalSettings.openingHours.openingHours.ContainsKey(hourIds.hourTemplate))
				{
					openHours = GlobalSettings.openingHours.openingHours[hourIds.hourTemplate];
				}
				else
				{
					Debug.LogError("Failed to load hour definition with id '"+hourIds.hourTemplate+"' " +
					               "from xml settings. Check for correct spelling of the id.");
					// A misspelled template id falls back to the global "default" hour template.
					openHours = GlobalSettings.openingHours.openingHours["default"];
				}

				// Load the opening day definition from the settings
				GlobalSettings.OpeningDays.OpeningDay dayInMonth = null;
				if (GlobalSettings.openingDays.openingDays.ContainsKey(hourIds.dayTemplate))
				{
					dayInMonth = GlobalSettings.openingDays.openingDays[hourIds.dayTemplate];
				}
				else
				{
					Debug.LogError("Failed to load day definition with id '"+hourIds.dayTemplate+"' " +
					               "from xml settings. Check for correct spelling of the id.");
					dayInMonth = GlobalSettings.openingDays.openingDays["default"];
				}
				
				// Convert into OpeningHours struct
				List<OpeningHours.Weekday> openWeekdays = new List<OpeningHours.Weekday>();
				// Copies each open weekday into a new entry for the returned struct.
				dayInMonth.weekdaysOpen.ForEach(item => openWeekdays.Add(new OpeningHours.Weekday(){
					DayOfWeek = item.DayOfWeek,
					TimeInMonth = item.TimeInMonth,
				}));
				
				ret = new OpeningHours()
				{
					HourMin = openHours.hourMin,
					HourMax = openHours.hourMax,
					Days = openWeekdays,
					Loca = dayInMonth.loca,
				};
			}
			else
			{
				// Reached only when the town defines neither the type nor "default"; the empty
				// struct is returned.
				Debug.LogError("Couldn't find opening hour definition for building type '"+buildingType+"'.");
			}
		}
		
		return ret;
	}

	public override void leaveLocation() {
		if(MCP.mInst.currentControl != null) {
			// Leaving is delegated to whichever control is active, if any.
			MCP.mInst.currentControl.Leave();
		}
	}

	public override void loadComplete ()
	{
		base.loadComplete ();
		// Skipped when a saved game is loading. A leaving companion's script takes precedence over
		// the first enter-town event.
		if (! MCP.mInst.loadingGame) {
			if (MCP.cp.checkCompanionLeave ()) {
				string leaveId = MCP.cp.cCompanion;
				CompanionState cs = MCP.cp.getCompanionState (leaveId);
				engine.Execute(cs.conf.onleave);
			} else {
				// Enter Town Event
				List<BuildingEvent> compTe = this.GetBuildingEvents("enterTown");
				if(compTe.Count > 0) {
					this.ExecuteBuildingEvent(compTe[0]);
				}
			}
		}
		
		// Always schedules the first encounter roll, which LateUpdate waits for.
		this.rerollRandomEncounterTime();
	}
}
