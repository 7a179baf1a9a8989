/*
 * Runs a dungeon location: it loads the dungeon definition, builds a trigger object for each
 * trigger on each floor, registers stairs, and creates or reuses a DungeonState that loadState
 * then pushes into the scene's chests and doors. After that it registers global functions with the
 * script engine and runs the dungeon script's InitDungeon. At run time, trigger, door and chest
 * events first go to script hooks through enginereturn, and the built-in fallback runs only when
 * the hook does not report them handled: a fight, a stair confirmation, or a radial menu leading
 * to lockpick, foramen or run-in checks. Two fields are shared across calls: dio, the selected
 * door or chest, and wasstair, which swallows the trigger fired on arrival at a stair. State keys
 * use a single-digit floor prefix, as in "2_name".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class DungeonView : LocationView {
    /// <summary>
    /// LateUpdate compares this against a squared distance, so 16 means a selected object is
    /// dropped once the party is more than 4 units away from it.
    /// </summary>
    public static float clickDist = 16.0f;


    /// <summary>
    /// Filled by loadDD from intname. Every floor lookup, fight lookup and script call goes through
    /// it.
    /// </summary>
    public Dungeondefinition dd;
    /// <summary>
    /// Instantiated once per active definition trigger. initDungeon resizes its collider as a
    /// BoxCollider and reads a TriggerView from it.
    /// </summary>
    public GameObject triggerprefab;
    /// <summary>
    /// Assigned at the end of initialization. Holds the trigger, chest, door, itemset and
    /// specialstate maps that script calls and click handlers read and write.
    /// </summary>
    public DungeonState ds;
    public bool skipDebugMover;

    /// <summary>
    /// Maps a floor number to its "floor N" child object. Only the currentLevel setter uses it, to
    /// show one floor at a time in the "dngship" dungeon.
    /// </summary>
    Dictionary<int,GameObject> golevel;

    /// <summary>
    /// Generated triggers are keyed "&lt;floor&gt;_&lt;name&gt;", while Stair components are keyed
    /// by their own GameObject name. Stairs are stored here as TriggerView entries, so script and
    /// stair code find both kinds through one lookup.
    /// </summary>
    Dictionary<string, TriggerView> triggers;
    
    /// <summary>
    /// The door or chest the player last clicked and is acting on. It is set by doorClicked and
    /// chestClicked, used by ShowDioContext and the execute methods, and cleared after a successful
    /// action or when the party walks away.
    /// </summary>
    DungeonInteractionObject dio = null;
    
    /// <summary>
    /// Set just before the party is moved onto a target stair. The triggerEntered fired on arrival
    /// then counts as handled and resets the flag instead of asking again, which stops the party
    /// from bouncing between two stairs.
    /// </summary>
    bool wasstair = false;

    /// <summary>
    /// Time of the last penetrizzel check. It keeps LateUpdate to one check every half second, and
    /// switchTriggeredParty sets it to 0 to force an immediate check.
    /// </summary>
    float lastPenetrizzelCheck;
    /// <summary>
    /// Last value applied to the fog of war, so the minimap is only touched when the party effect
    /// changes.
    /// </summary>
    int lastPenetrizzelP;

    /// <summary>
    /// Script hook names whose InvalidOperationException is not logged in enginereturn. It is only
    /// created in InitEngine.
    /// </summary>
    List<string> suppressIOException;
    
    int _clevel = 0;

    /// <summary>
    /// Switching floors is validated against the definition: an unknown floor throws
    /// NotSupportedException before anything changes. Only "dngship" hides the other floors, so
    /// golevel must already be filled when this setter runs for that dungeon. Every other dungeon
    /// keeps all floors active.
    /// </summary>
    public int currentLevel
    {
        get { return _clevel; }
        set {
            if (!dd.level.ContainsKey(value))
                throw new System.NotSupportedException("floor " + value + " not found in Dungeon!");
            if (dd.intname == "dngship")
            {
                foreach (int k in golevel.Keys)
                    golevel[k].SetActive(k == value);
            }
            _clevel = value;
        }
    }
    /// <summary>
    /// Reads the definition of the current floor. Fight and lock data for clicks and triggers
    /// always come from this floor.
    /// </summary>
    public Dungeonlevel currentLevelData { get { return (dd.level[_clevel]); } }
	/// <summary>
	/// Looks up the "floor N" child by name each time it is read. Any exception is logged and
	/// turned into null, which the door setters treat as "not ready yet".
	/// </summary>
	public GameObject currentLevelGO {
		get {
			try {
				return MCP.findInChildren(gameObject, "floor " + currentLevel ,true);
			}
			catch (System.Exception e) {
                UnityEngine.Debug.LogWarning("didnt find Level " + currentLevel.ToString());
				return null;
			}
		}
	}
    /// <summary>
    /// Strips a "dng" prefix and replaces it with "d" before the localisation lookup, so an intname
    /// of "dng12" looks up "d12_0". Other names look up intname + "_0".
    /// </summary>
    public override string displayname 
		{ get { 
			if (intname.Substring(0,3) == "dng")
				return LanveLio.instance.Get("d" + intname.Substring(3) + "_0");
			else
				return LanveLio.instance.Get(intname + "_0");
		} }

    /// <summary>
    /// Base engine setup must run first; this then adds the dungeon-specific global functions the
    /// script can call. The suppress list is built here, so enginereturn depends on this method
    /// having run.
    /// </summary>
    protected override void InitEngine()
    {
        base.InitEngine();

        engine.SetGlobalFunction("setDungeonObjectState", new DoubleString(setDungeonObjectState));
        engine.SetGlobalFunction("getDungeonObjectState", new SingleStringReturn(getDungeonObjectState));
        engine.SetGlobalFunction("setDoorState", new StringInt(setDoorState));
        engine.SetGlobalFunction("forceDoorState", new StringInt(forceDoorState));
        engine.SetGlobalFunction("getDoorState", new StringIntOut(getDoorState));
        engine.SetGlobalFunction("lookAtTrigger", new SingleString(lookAtTrigger));
        engine.SetGlobalFunction("lookAtDIO", new SingleString(lookAtDIO));
        engine.SetGlobalFunction("teleportToTrigger", new StringInt(teleportToTrigger));
        engine.SetGlobalFunction("moveToTrigger", new StringInt(moveToTrigger));
        engine.SetGlobalFunction("setTriggerState", new StringInt(setTriggerState));
        engine.SetGlobalFunction("getTriggerState", new StringIntOut(getTriggerState));
        engine.SetGlobalFunction("activateStair", new StringInt(activateStair));
        suppressIOException = new List<string>();
        suppressIOException.AddRange( new string[] { "doorClicked", "chestOpened", "chestClicked" } );
    }

    #region Interface for Script

    /// <summary>
    /// Turns the party towards pos for duration seconds of real time, comparing only the horizontal
    /// direction because both heights are set to 0. Each frame slerps by speed * deltaTime clamped
    /// to 1: at 60 fps with speed 6 that is about 0.1, so roughly a tenth of the remaining angle is
    /// closed per frame.
    /// </summary>
    IEnumerator lookAtPosition(Vector3 pos, float duration = 0.5f, float speed = 6.0f)
    {
        float endTime = Time.realtimeSinceStartup + duration;
        Transform pt = MCP.mInst.currentPartyTrans;
        while (endTime > Time.realtimeSinceStartup)
        {
            Vector3 partypos = pt.position;
            pos.y = 0;
            partypos.y = 0;
            Vector3 lookdir = pos - partypos;
            Quaternion lookRot = Quaternion.LookRotation(lookdir);
            pt.rotation = Quaternion.Slerp(pt.rotation, lookRot, Mathf.Clamp01(speed * Time.deltaTime));
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Shows the teleport effect 1.5 units in front of the party and locks movement for the 3
    /// seconds of the effect. The party is moved at the halfway point. Movement lock is restored
    /// from WindowManager.lockmove, not simply cleared, so a window opened meanwhile keeps the
    /// party locked.
    /// </summary>
    IEnumerator teleportToPosition(LocationState ls)
    {
		GameObject effectPrefab = (GameObject) Resources.Load("dungeon/teleport", typeof(GameObject));
        GameObject effect = (GameObject) Object.Instantiate(effectPrefab);
        Transform t = effect.transform;
        t.parent = MCP.mInst.currentPartyTrans;
        t.localPosition = Vector3.forward * 1.5f;

        MCP.lockMovement = true;
        yield return new WaitForSeconds(1.5f);
        MCP.mInst.placePlayerAt(ls);
        yield return new WaitForSeconds(1.5f);
        MCP.lockMovement = WindowManager.lockmove;
    }

    /// <summary>
    /// which must be a full "&lt;floor&gt;_&lt;name&gt;" key. The first character is parsed as the
    /// floor, so floors above 9 cannot be addressed this way. currentLevel changes at once, before
    /// the delayed placement.
    /// </summary>
    public virtual void teleportToTrigger(string which, int rotation)
    {
        if (triggers.ContainsKey(which))
        {
            LocationState loc = new LocationState();
            loc.rotation = rotation;
            loc.coords = triggers[which].transform.position;
            currentLevel = System.Convert.ToInt32(which.Substring(0, 1));
            loc.dlevel = currentLevel;

            // try to match the correct height
            int layermask =  1 << LayerMask.NameToLayer("DungeonFloor");
            RaycastHit rchit;
            // Casts from 40 units above the trigger down a 90 unit ray on the DungeonFloor layer,
            // covering floor heights from 40 above to 50 below the trigger. If nothing is hit, the
            // trigger's own height is kept.
            if (Physics.Raycast( loc.coords + Vector3.up * 40 , Vector3.down, out rchit, 90.0f, layermask ))
            {
                loc.coords = new Vector3(loc.coords.x, rchit.point.y, loc.coords.z);
            }

            StartCoroutine( teleportToPosition(loc));
            
        }
        else
            MCP.LogWarning("Trigger " + which + " not found in teleportToTrigger");
    }

    /// <summary>
    /// Places the party on a trigger immediately, without the teleport effect. A rotation of -1
    /// takes the trigger's own yaw. stairoffset pushes the position forward along the trigger's
    /// facing by the collider depth plus 0.6, so the party lands past the target stair's collider:
    /// a size.z of 2 moves it 2.6 units ahead.
    /// </summary>
    void moveToTriggerInternal(string which, int rotation, bool stairoffset = false)
    {
        if (triggers.ContainsKey(which))
        {
            Transform tt = triggers[which].transform;
            LocationState loc = new LocationState();
            
            if (rotation == -1) {
                loc.rotation = tt.eulerAngles.y;    // take from trigger
            }
            else {
                loc.rotation = rotation;
            }
            loc.coords = tt.position;

            if (stairoffset)
            {
                BoxCollider bc = triggers[which].collider as BoxCollider;
                if (bc != null)
                    loc.coords += (tt.rotation * new Vector3(0, 0, bc.size.z + 0.6f) );
            }

            // Same single-digit floor parsing as teleportToTrigger. The floor is switched before
            // placement, so currentLevelData matches the new position.
            currentLevel = System.Convert.ToInt32(which.Substring(0, 1));
            loc.dlevel = currentLevel;
            // try to match the correct height
            int layermask =  1 << LayerMask.NameToLayer("DungeonFloor");
            RaycastHit rchit;
            if (Physics.Raycast( loc.coords + Vector3.up * 40 , Vector3.down, out rchit, 90.0f, layermask ))
            {
                loc.coords = new Vector3(loc.coords.x, rchit.point.y, loc.coords.z);
            }

            Debug.Log("moveToTrigger " + which + ", Moving to coordinates " + loc.coords);
            MCP.mInst.placePlayerAt(loc);
        } 
        else
            MCP.LogWarning("Trigger " + which + " not found in teleportToTrigger");
    }
	
	/// <summary>
	/// Script-facing entry point. It never applies the stair offset.
	/// </summary>
	public virtual void moveToTrigger(string which, int rotation)
    {
        moveToTriggerInternal(which, rotation);
    }


	void Awake() { }

    /// <summary>
    /// Script passes a bare trigger name; the current floor prefix is added here, so only triggers
    /// on the active floor can be looked at.
    /// </summary>
    public virtual void lookAtTrigger(string which)
    {
        string twhich = currentLevel.ToString() + "_" + which;
        if (triggers.ContainsKey(twhich))
        {
            Vector3 lookpos = triggers[twhich].transform.position;
            StartCoroutine( lookAtPosition(lookpos) );
        }
        else
            MCP.LogWarning("Trigger " + twhich + " not found in lookAtTrigger");
    }
    /// <summary>
    /// Accepts either "N_name" or a bare name through getDIO. The object is matched by GameObject
    /// name.
    /// </summary>
    public virtual void lookAtDIO(string which)
    {
        DungeonInteractionObject which2 = getDIO(which);
        if (which2 != null)
        {
            Vector3 lookpos = which2.transform.position;
            StartCoroutine( lookAtPosition(lookpos) );
        }
        else
            MCP.LogWarning("lookAtDIO: " + which + " not found");
    }

    /// <summary>
    /// The int from script is cast straight to LockableState, so script values must follow the
    /// enum's numbering. The currentLevelGO check also applies to floor-prefixed door ids.
    /// </summary>
    public void setDoorState(string doorid, int state)
    {
        GameObject go = currentLevelGO;
        if (go != null)
        {
            Door d1 = getDoor(doorid);
            if (d1 != null)
                d1.setDoorState((LockableState)state);
            else
                errorLog("setDoorState: Unknown Dungeon Doorid " + doorid + ", new state " + state);
        }
        else
            errorLog("setDoorState: Not ready yet for dungeon access, currentlevel " + currentLevel);
    }
    /// <summary>
    /// Same lookup and checks as setDoorState, but ends in Door.forceDoorState.
    /// </summary>
    public void forceDoorState(string doorid, int state)
    {

        GameObject go = currentLevelGO;
        if (go != null)
        {
            Door d1 = getDoor(doorid);
            if (d1 != null)
                d1.forceDoorState((LockableState)state);
            else
                errorLog("forceDoorState: Unknown Dungeon Doorid " + doorid + ", new state " + state);
        }
        else
            errorLog("forceDoorState: Not ready yet for dungeon access, currentlevel " + currentLevel);
    }

    /// <summary>
    /// Global fights win. An RPGException from the base version is taken to mean "not global", and
    /// the fight is then looked up in the current floor's definition. args[0] is the fight id, and
    /// an optional args[1] overrides the fight's own arena.
    /// </summary>
    public override void startBattle(params object[] args)
    {
        try {
            base.startBattle(args);
            return;
        }
        catch (RPGException e) {
            // nothing 
        }
        string fightid = args[0].ToString();
        string arena = string.Empty;
        if (args.Length > 1)
            arena = args[1].ToString();
        // If a battle is already running and debugging is off, nothing happens. In debug mode the
        // battle is only announced.
        if (!_inbattle && !MCP.debugging)
        {
            if (currentLevelData.fight.ContainsKey(fightid))
            {
                _inbattle = true;
                FightDefinition fd = currentLevelData.fight[fightid];
                if (arena == string.Empty)
                    arena = fd.getArena();
                MCP.startBattle(arena, fd);
            }
            else
                throw new RPGException("Failed Starting battle " + fightid + ", not found neither global nor in DungeonData");
        }
        else if (MCP.debugging)
        {
            if (currentLevelData.fight.ContainsKey(fightid))
                arena = currentLevelData.fight[fightid].getArena();
            Messagebox.show("Debug-Mode: NOT starting battle " + fightid + " in arena " + arena);
        }
    }

    /// <summary>
    /// Resolves "7" to door 7 on the current floor and "2_7" to door 7 on floor 2. Only a
    /// single-digit floor prefix is recognised. The first Door with a matching doorid among the
    /// floor's active children is returned.
    /// </summary>
    Door getDoor(string dooridstring)
    {
        GameObject go;
        int doorid;
        if (!int.TryParse(dooridstring, out doorid)) {
            // try to parse from Level based
            
            if (dooridstring.Substring(1, 1) == "_")
            {
                 go= MCP.findInChildren(gameObject, "floor " + dooridstring.Substring(0, 1), true);
                if (go == null)
                {
                    Debug.LogWarning("getDoor floor " + dooridstring.Substring(0, 1) + " not found");
                    return null;
                }
                if (!int.TryParse(dooridstring.Substring(2), out doorid))
                {
                    Debug.LogWarning("getDoor " + dooridstring + " second part not parsable");
                    return null;
                }
            }
            else
            {
                Debug.LogWarning("getDoor " + dooridstring + " not parsable AND doesn't contain _ on index 1");
                return null;
            }
        }
        else  // standard parse worked => level from us
            go = currentLevelGO;

        Door[] doors = go.GetComponentsInChildren<Door>();
        foreach (Door d in doors)
        {
            if (d.doorid == doorid) { return d; }
        }
        return null;
    }

    /// <summary>
    /// Returns -1 for an unknown door, otherwise the LockableState as an int, so script can tell
    /// the two cases apart.
    /// </summary>
    public int getDoorState(string dooridstring)
    {
        Door d = getDoor(dooridstring);
        if (d == null)
        {
            errorLog("getDoorState: Unknown Dungeon Doorid: " + dooridstring);
            return -1;
        }
        return (int)d.lockstate;
    }
    /// <summary>
    /// Matches by GameObject name, not by any id. "1_lever" searches floor 1 for "lever", while a
    /// bare "lever" searches the current floor.
    /// </summary>
    protected DungeonInteractionObject getDIO(string objectname)
    {
        GameObject go;
        string doname;
        if (objectname.Substring(1, 1) == "_")
        {
            go = MCP.findInChildren(gameObject, "floor " + objectname.Substring(0, 1), true);
            doname = objectname.Substring(2);
        }
        else
        {
            go = currentLevelGO;
            doname = objectname;
        }

        DungeonInteractionObject[] dios = go.GetComponentsInChildren<DungeonInteractionObject>();
        foreach (DungeonInteractionObject d in dios)
        {
            if (d.name == doname) return d;
        }
        Debug.LogWarning("Did not find DIO " + objectname);
        return null;
    }
    /// <summary>
    /// An unknown object yields an empty string after logging, so script sees "" instead of an
    /// exception.
    /// </summary>
    public string getDungeonObjectState(string objectname)
    {
        DungeonInteractionObject d = getDIO(objectname);
        if (d != null)
        {
            return d.getState();
        }
        else
        {
            errorLog("getDungeonObjectState: Unknown DO " + objectname + "");
            return string.Empty;
        }
    }
    public void setDungeonObjectState(string objectname, string val)
    {
        DungeonInteractionObject d = getDIO(objectname);
        if (d != null)
        {
            d.setState(val);
        }
        else
        {
            errorLog("setDungeonObjectState: Unknown DO " + objectname + ", new value " + val);
        }
    }
    /// <summary>
    /// Dotted names are also sent to the global store, but they are always written to this
    /// dungeon's map as well.
    /// </summary>
    public override void setSpecialState(string valname, string val)
    {
        if (valname.Contains("."))
        {
            setGlobalSpecialState(valname, val);
        }
        if (ds.specialstate.ContainsKey(valname))
            ds.specialstate[valname] = val;
        else
            ds.specialstate.Add(valname, val);
    }
    /// <summary>
    /// Dotted names are read only from the global store. Unknown local names give an empty string.
    /// </summary>
    public override string getSpecialState(string valname)
    {
        if (valname.Contains("."))
        {
            return getGlobalSpecialState(valname);
        }

        if (ds.specialstate.ContainsKey(valname))
            return ds.specialstate[valname];
        else
            return string.Empty;
    }

	public override void UpdateMainUIView()
	{
		MainUIView.mInst.updateButtonSet(MainUIView.UIType.dungeon);
	}  

    #endregion
    // due to legacy
    public void loadDD()
    {
        // May yield null for an unknown intname; initDungeon checks for that, while the legacy
        // path does not.
        dd = Dungeondefinition.getDD(intname);
    }
    /// <summary>
    /// Older import path. Trigger start coordinates are grid cells scaled by 3 with z flipped: a
    /// start of (2,5) lands at (6,0,-15). It fills no triggers map and registers no stairs. A new
    /// state takes chest and door states from the scene objects, not from the definition.
    /// </summary>
    [System.Obsolete("Only for the last imports!")]
	public void initDungeonLegacy(ref DungeonState state, bool skipjsinit = false)
	{
        loadDD();
        dio = null;
        RenderSettings.ambientLight = Color.black;
        golevel = new Dictionary<int, GameObject>(dd.level.Count);

        currentLevel = 0;
        Debug.Log("Importing Legacy Dungeon");
        foreach (int i in dd.level.Keys)
        {
            Dungeonlevel d = dd.level[i];
            Transform flt = gameObject.transform.FindChild("floor " + i);
            try
            {
                golevel.Add(i, flt.gameObject);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Problem adding level " + i + ", because Floor " + i + " doesn't exist: " + e);
                Debug.Break();
            }
            Debug.Log("Legacy Trigger import: " + d.trigger.Count + " triggers on floor " + i);
            foreach (Dungeontrigger trig in d.trigger)
            {
                string tname = i + "_" + trig.name;
                // Names stored as inactive are one-shots already used. No trigger object is
                // created for them, so they can never fire again.
                if (state != null && state.trigger.ContainsKey(tname) && state.trigger[tname] == TriggerState.inactive)
                {
                    continue; // skip already used one shots
                }
                else
                {
                    // Adds names missing from a saved state as active, so triggers added to the
                    // definition after the save still work.
                    if (state != null && !state.trigger.ContainsKey(tname))
                        state.trigger.Add(tname, TriggerState.active);
                    else if (state != null)
                        Debug.LogWarning("Duplicate Triggername " + tname + " in DungeonLevel " + i);
                    GameObject genTrigger = (GameObject)GameObject.Instantiate(triggerprefab);
                    genTrigger.transform.parent = flt;
                    genTrigger.transform.localPosition = new Vector3(trig.start.x * 3, 0, trig.start.y * -3);
                    genTrigger.name = tname;
                    TriggerView tv = genTrigger.GetComponent<TriggerView>();
                    if (tv != null)
                    {
                        tv.oneshot = trig.oneshot;
                        if (!tv.oneshot)
                            tv.gameObject.layer = LayerMask.NameToLayer("DungeonClickable");
                        tv.msgtarget = this.gameObject;
                    }
                }

            }
        }
        // True only when no saved state was passed in. InitDungeon receives it as the first-visit
        // flag.
        bool fn = (state == null);
        if (state == null)
        {
            state = new DungeonState();
            foreach (int i in dd.level.Keys)
            {
                string pf = i.ToString() + "_";
                Dungeonlevel dl = dd.level[i];
                // Triggers
                GameObject lgo = gameObject.transform.FindChild("floor " + i).gameObject;
                foreach (Dungeontrigger dt in dl.trigger)
                    state.trigger[pf + dt.name] = TriggerState.active;
                // Chests
                Chest[] chs = lgo.GetComponentsInChildren<Chest>(true);
                foreach (Chest ch in chs)
                    state.chest[pf + ch.chestid] = ch.lockstate;
                // Doors
                Door[] dos = lgo.GetComponentsInChildren<Door>(true);
                foreach (Door d in dos)
                    state.door[pf + d.doorid] = d.lockstate;
            }
        }
        else // unmarshall deserialized Statefulness, here no dictionary recognition :(
        {
            loadState(state);
        }

        ds = state;
		// With skipjsinit the engine is neither set up nor run. enginereturn relies on InitEngine
		// having built suppressIOException.
		if (!skipjsinit) {
			InitEngine();
			try {
				engine.Execute(dd.script);
	            enginecall("InitDungeon", new object[] { fn });
			} catch (Jurassic.JavaScriptException e) {
				Debug.LogError("Error Parsing Javascript: " + e);
			}
		}
	}

    // the init function
	public void initDungeon(ref DungeonState state, bool skipjsinit = false)
	{
        // The order matters: floors and triggers are built first, then the state is created or
        // reused, loadState pushes it into the scene, and the script runs last. Floor 0 is
        // selected only at the very end.
        loadDD();
        if (dd == null)
        {
            throw new RPGException("dungeon unknown: " + intname);
        }
        dio = null;
        // The ambient light is forced to black only when dcs is null.
        if (dcs == null)
        {
            RenderSettings.ambientLight = Color.black;
        }
   
        golevel = new Dictionary<int, GameObject>(dd.level.Count);
        // Initial capacity of five entries per floor; it is only a sizing hint.
        triggers = new Dictionary<string, TriggerView>(dd.level.Count * 5);
        foreach (int i in dd.level.Keys)
        {
            Dungeonlevel dl = dd.level[i];
			GameObject goflr = MCP.findInChildren(gameObject, "floor " + i.ToString(), true);
			Transform flt = goflr.transform;
            // A duplicate floor number makes Add throw. That is logged, and Debug.Break pauses the
            // editor.
            try
            {
                golevel.Add(i, flt.gameObject);
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Problem adding level " + i + ", because Floor " + i + " doesn't exist: " + e);
                Debug.Break();
            }

            foreach (Dungeontrigger trig in dl.trigger)
            {
                string tname = i + "_" + trig.name;
                // One-shots stored as inactive get no trigger object, so a used one-shot stays
                // gone after reload.
                if (state != null && state.trigger.ContainsKey(tname) && state.trigger[tname] == TriggerState.inactive)
                {
                    continue; // skip already used one shots
                }
                else
                {
                    if (state != null && !state.trigger.ContainsKey(tname))
                        state.trigger.Add(tname, TriggerState.active);
                    GameObject genTrigger = (GameObject)GameObject.Instantiate(triggerprefab);
                    genTrigger.transform.parent = flt;
                    // Positions are floor-local: start.x maps to x and start.y to z. The collider
                    // takes its footprint from the definition size and keeps the prefab's height.
                    genTrigger.transform.localPosition = new Vector3(trig.start.x, 0, trig.start.y);
                    BoxCollider bc = genTrigger.collider as BoxCollider;
                    bc.size = new Vector3(trig.size.x, bc.size.y, trig.size.y);
                    genTrigger.name = tname;
                    TriggerView tv = genTrigger.GetComponent<TriggerView>();
                    if (tv != null)
                    {
						// Trigger names must be unique per floor, because Add throws on a second
						// identical "<floor>_<name>" key.
						triggers.Add(tname, tv);
                        tv.oneshot = trig.oneshot;
                        // Only repeatable triggers go on the DungeonClickable layer; one-shots
                        // keep the prefab's layer.
                        if (!tv.oneshot)
                            tv.gameObject.layer = LayerMask.NameToLayer("DungeonClickable");
                        tv.msgtarget = this.gameObject;
                    }
                }

            }

            // Look for Stairs and register them as triggers
            Stair[] ss = goflr.GetComponentsInChildren<Stair>(true);
            foreach (Stair s in ss)
            {
                if (!triggers.ContainsKey(s.name))
                    triggers.Add(s.name, s);
                else
                    Debug.LogWarning("Duplicate Stairtrigger name " + s.name + " in DungeonLevel " + i);
            }
        }

        #region Create State if not existing
            
            // Computed before state is replaced, because state is assigned a new DungeonState just
            // below.
            bool firstVisit = (state == null);
            if (state == null)
            {
                state = new DungeonState();
                Debug.Log("INITDUNGEON: Initializing New Dungeon State");
                foreach (int i in dd.level.Keys)
                {
                    string pf = i.ToString() + "_";
                    Dungeonlevel dl = dd.level[i];
                    // Triggers
                    GameObject lgo = MCP.findInChildren(gameObject, "floor " + i, true);
                    // Every floor is activated on a first visit. For "dngship" the final
                    // currentLevel = 0 hides all floors but the first again.
                    lgo.SetActive(true);
                    foreach (Dungeontrigger dt in dl.trigger)
                        state.trigger.Add(pf + dt.name, TriggerState.active);
                    // Chests
                    Chest[] chs = lgo.GetComponentsInChildren<Chest>(true);
                    foreach (Chest ch in chs)
                    {
                        string chid = pf + ch.chestid;
                        // A chest's starting state comes from the definition. A chest missing
                        // there starts closed. If a chest id appears twice in the scene, the first
                        // entry is kept.
                        if (dl.chest.ContainsKey(ch.chestid))
                        {
                            if (!state.chest.ContainsKey(chid))
                                state.chest.Add(chid, dl.chest[ch.chestid].state);
                            else
                                Debug.LogWarning("ChestID " + chid + " already in state, double ID in Scene!");
                        }
                        else
                        {
                            Debug.LogWarning("ChestID " + chid + " not present in Dungeondefintion");
                            if (!state.chest.ContainsKey(chid))
                                state.chest.Add(chid, LockableState.closed);
                        }
                    }
                    // Doors
                    Door[] dos = lgo.GetComponentsInChildren<Door>(true);
                    foreach (Door d in dos)
                    {
                        string doid = pf + d.doorid;
                        // A door's starting state comes from the definition, else from the door's
                        // own open flag. Duplicate ids keep the first entry and log a warning.
                        if (dl.door.ContainsKey(d.doorid))
                        {
                            if (!state.door.ContainsKey(doid))
                                state.door.Add(doid, dl.door[d.doorid].state);
                            else
                                Debug.LogWarning("DoorID " + doid + " already in state, double ID in Scene!");
                        }
                        else
                        {
                            Debug.LogWarning("Unknown DoorID " + doid + " in Dungeondefintion");
                            if (!state.door.ContainsKey(doid))
                                state.door.Add(doid, d.open ? LockableState.open : LockableState.closed);
                            else
                                Debug.LogWarning("DoorID " + doid + " already in state, double ID in Scene!");
                        }
                    }
                }

                // ItemSets
                state.itemset = new SerializableStringDictionary<ItemSet>();
                // Each definition item set gets a new ItemSet under the same key in the state.
                // showItemset and openDio read these keys.
                foreach (var s in dd.itemset)
                {
                    state.itemset[s.Key] = new ItemSet(s.Value);
                }

            }
            else
            {
                Debug.Log("INITDUNGEON: Dungeon State already exists");
            }
        #endregion

        // Runs for both new and saved states, so chests and doors always reflect ds after
        // initialization.
        loadState(state);

		ds = state;

        if (!skipjsinit)
        {
	        InitEngine();
            try
            {
                engine.Execute(dd.script);
                enginecall("InitDungeon", new object[] { firstVisit });
            }
            catch (Jurassic.JavaScriptException e)
            {
                Debug.LogError("Error Parsing Dungeon Script:\n" + e);
            }
        }
        // Always ends on floor 0. For "dngship" golevel is filled by now, so the floor toggling
        // here works.
        currentLevel = 0;
	}

    /// <summary>
    /// Applies state to the scene. Chests read state.chest directly, so every chest id must exist
    /// there with its floor prefix. A door without an entry is logged and left untouched. Doors
    /// receive the state's door dictionary itself, and both get their "N_id" internalname, which
    /// openDio uses to write chest state back.
    /// </summary>
    void loadState(DungeonState state)
    {
        foreach (int i in dd.level.Keys)
        {
            string pf = i.ToString() + "_";
            GameObject lgo = gameObject.transform.FindChild("floor " + i).gameObject;
            // Chests
            Chest[] chs = lgo.GetComponentsInChildren<Chest>(true);
            foreach (Chest ch in chs)
            {
                string chid = pf + ch.chestid;
                ch.lockstate = state.chest[chid];
                ch.internalname = chid;
            }
            // Doors
            Door[] dos = lgo.GetComponentsInChildren<Door>(true);
            foreach (Door d in dos)
            {
                string doid = pf + d.doorid;
                if (!state.door.ContainsKey(doid))
                {
                    Debug.LogError("DoorState for " + doid + " missing!");
                }
                else
                {
                    d.forceDoorState(state.door[doid]);
                    d.dds = state.door;
                    d.internalname = doid;
                }
            }
        }
    }

    // Event receivers:
    // could be also triggered by OnTrigger scripted function
    public void triggerEntered(string tname)
    {
        // Ignored during battle. Stairs always pass. Other triggers fire only when not marked
        // inactive and when they differ from cp.ap.lastTrigger, so standing inside a trigger does
        // not fire it again until triggerLeft clears that value.
        if (!_inbattle)
        {
            if (tname.ToLower().Contains("stair") || ((!ds.trigger.ContainsKey(tname) || ds.trigger[tname] != TriggerState.inactive) && cp.ap.lastTrigger != tname))
            {
				cp.ap.lastTrigger = tname;
				// The script's OnTrigger hook decides first. Any script error makes enginereturn
				// return false, which also leads to the built-in handling.
				bool handled = enginereturn<bool>("OnTrigger", tname);
				if (!handled) {
                    // smart trigger: detect combat based on name
                    string fightname = tname.Substring(2);
                    if (currentLevelData.fight.ContainsKey(fightname))
                    {
                        startBattle(tname.Substring(2));
                    }
                    else
                    {
                        if (triggers.ContainsKey(tname))
                        {
                            if (triggers[tname] is Stair)
                            {
                                // Arrival at a target stair: wasstair was set before the move, so
                                // this event is swallowed once and the flag reset.
                                if (wasstair)
                                    handled = true;
                                else
                                {
                                    handled = handleStair(triggers[tname] as Stair);
                                }

                                wasstair = false;

                                // A handled stair returns here, which skips the one-shot
                                // bookkeeping below.
                                if (handled)
                                    return;
                            }
                        }
                        if (!handled)
                            Debug.LogWarning("Unhandled trigger " + tname);
                    }
				}
            } 
            else
            {
                Debug.Log("Unsent Trigger " + tname + ": lasttrigger " + cp.ap.lastTrigger + 
                    ", containskey " + ds.trigger.ContainsKey(tname) +
                    ", state " + ds.trigger[tname]);
            }

            // Bookkeeping runs whether or not the trigger was handled. Definition one-shots become
            // inactive. Names without a definition trigger, such as stairs, are marked inactive
            // too, but the "stair" name check above lets stairs fire anyway.
            int tlevel = System.Convert.ToInt32(tname.Substring(0, 1));
            Dungeonlevel cl = dd.level[tlevel];
            Dungeontrigger dtrigger = cl.findTrigger(tname.Substring(2));
            if (dtrigger != null)
            {
                if (dtrigger.oneshot)
                {
                    ds.trigger[tname] = TriggerState.inactive;
                }
            }
            else // no dtrigger found, stair?
            {
                ds.trigger[tname] = TriggerState.inactive;
            }
		}
	}

    /// <summary>
    /// Returns true as soon as the confirmation is shown, before the player answers. Only a "yes"
    /// sets wasstair and moves the party, with the target stair's yaw and the stair offset. An
    /// unknown target returns false so the caller logs the trigger as unhandled.
    /// </summary>
    bool handleStair(Stair st)
    {
        string tgtname = st.targetStair;
        if (triggers.ContainsKey(tgtname))
        {
            Confirmbox.askNormal(LanveLio.Loca("dungeon_confirmstair", LanveLio.Loca(st.targetName)),
                delegate(bool ok)
                {
                    if (ok)
                    {
                        wasstair = true;
                        moveToTriggerInternal(tgtname, -1, true);
                    }
                }, true);
            return true;
        }
        else
        {
            Debug.LogWarning("Target stair " + tgtname + " of Stair " + st.name + " not found");
            return false;
        }

    }

    /// <summary>
    /// The script sees the door as "&lt;current floor&gt;_&lt;doorid&gt;". Only when it reports the
    /// door as unhandled does the door become the selected object and get its context menu.
    /// </summary>
    public void doorClicked(DungeonDoor which)
    {
        bool handled = enginereturn<bool>("doorClicked", currentLevel.ToString() + "_" + which.doorid);
        if (!handled)
        {
            dio = which;
            ShowDioContext();
        }
        else Debug.Log("Door " + which.internalname + " is already handled, nothing further");
    }

    /// <summary>
    /// Each click is counted in the stats before the script hook runs. There is no built-in
    /// fallback for secret doors.
    /// </summary>
    public void secretDoorClicked(SecretDoor which)
    {
        MCP.mInst.StatsController.IncrementSecretDoors();
        enginecall("doorClicked", currentLevel.ToString() + "_" + which.doorid);
    }
    
    /// <summary>
    /// Same pattern as doorClicked: script first, then selection and the context menu.
    /// </summary>
    public void chestClicked(Chest which)
    {
        bool handled = enginereturn<bool>("chestClicked", currentLevel.ToString() + "_" + which.chestid);
        if (!handled)
        {
            dio = which;
            ShowDioContext();
        }
    }

    /// <summary>
    /// Called after the chest's open animation. True tells openDio the script has taken over and
    /// the loot box is skipped.
    /// </summary>
    public bool chestOpened(Chest which)
    {
        return enginereturn<bool>("chestOpened", currentLevel.ToString() + "_" + which.chestid);
    }

    public void entranceClicked()
    {
        leaveLocation();
    }

    /// <summary>
    /// Clearing lastTrigger lets the same trigger fire again on the next entry.
    /// </summary>
    public void triggerLeft(string tname)
    {
        if (cp.ap.lastTrigger == tname)
            cp.ap.lastTrigger = string.Empty;
        enginecall("OnTriggerLeft", tname);
    }

    /// <summary>
    /// A closed door offers run-in, lockpick and foramen; a closed chest offers no run-in.
    /// brokenclosed only shows a message. Any other state opens the object directly, although
    /// openDio acts only on chests.
    /// </summary>
    void ShowDioContext()
    {
        if (dio is DungeonDoor)
        {
            if (dio.lockstate == LockableState.closed)
            {
                RadialMenu.i.Show(
                    new RadialMenu.Entry[] {
                        new RadialMenu.Entry("door_break","runin","text_runin"),
                        new RadialMenu.Entry("unlock","pick","text_picklock"),
                        new RadialMenu.Entry("magic","foramen","text_castforamen")
                    },
                    new RadialMenu.radialCallback2(this.handleMenuClick));
            }
            else if (dio.lockstate != LockableState.brokenclosed)
            {
                Debug.Log("Opening Dungeondoor Dio");
                openDio();
            }
            else
                Messagebox.show("text_brokenlockdoor");
        }
        else if (dio is Chest)
        {
            if (dio.lockstate == LockableState.closed)
            {
                RadialMenu.i.Show(
                    new RadialMenu.Entry[] {
                        new RadialMenu.Entry("unlock","pick","text_picklock"),
                        new RadialMenu.Entry("magic","foramen","text_castforamen")
                    },
                    new RadialMenu.radialCallback2(this.handleMenuClick));
            }
            else if (dio.lockstate != LockableState.brokenclosed)
                openDio();
            else
                Messagebox.show("text_brokenlockchest");
        }
        else
            Debug.LogWarning("no DIO Context available for dio " + dio);
    }

    /// <summary>
    /// The selected object is dropped when the squared distance from the party exceeds clickDist.
    /// </summary>
    void LateUpdate()
    {
        // forget the selected object once the party walked away
        if (dio != null)
        {
            Vector3 partypos = cp.ap.loc.coords;
            Vector3 diff = partypos - dio.transform.position;
            if (diff.sqrMagnitude > clickDist)
                dio = null;
        }

        // Every half second the party's penetrizzel value is added to both configured reveal
        // distances of the minimap fog: a value of 2 with a revealDist of 5 gives 7. Any
        // exception, for example before the map system exists, is swallowed.
        if (Time.realtimeSinceStartup - lastPenetrizzelCheck > 0.5f)
        {
            lastPenetrizzelCheck = Time.realtimeSinceStartup;
            try
            {
                int penetrizzel = cp.ap.getPartyEffect("penetrizzel", true);
                if (lastPenetrizzelP != penetrizzel)
                {
                    lastPenetrizzelP = penetrizzel;
                    float revealdist = penetrizzel + GlobalSettings.sys.mapsetDungeon.revealDist;
                    MCP.mInst.mapsys.itsDataModuleMinimap.itsFogOfWar.itsRevealDistance = revealdist;
                    revealdist = penetrizzel + GlobalSettings.sys.mapsetDungeon.fullRevealDist;
                    MCP.mInst.mapsys.itsDataModuleMinimap.itsFogOfWar.itsRevealedFullDistance = revealdist;
                }
            }
            catch (System.Exception) { }
        }
    }

    /// <summary>
    /// Menu ids from ShowDioContext and ShowMenu arrive here. "magic" and every other id not listed
    /// fall through to the base handler.
    /// </summary>
    public override void handleMenuClick(string id)
    {
        switch (id)
        {
            // Dio, Doors and Chests
            case "pick":
                askLockpick();
                break;
            case "foramen":
                askForamen();
                break;
            case "runin":
                askRunin();
                break;
            case "camp":
                MCP.ActivateInsideSceneNoco("rest_dungeon");
                break;
            default:
                base.handleMenuClick(id);
                break;
        }
    }

    public override void SwitchCurrentParty()
    {
        StartCoroutine(switchTriggeredParty());
    }

    

    /// <summary>
    /// Trigger colliders are switched off for two frames around the party switch, so the position
    /// change does not fire enter or leave events. Resetting lastPenetrizzelCheck makes the next
    /// LateUpdate reread the party effect, and the fog is changed only if the value differs.
    /// </summary>
    IEnumerator switchTriggeredParty()
    {

        // disable triggers
        TriggerView[] dt = GetComponentsInChildren<TriggerView>(true);
        foreach (TriggerView t in dt)
        {
            t.collider.enabled = false;
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Switch party
        mph.switchParty();

        // do the party Checks
        lastPenetrizzelCheck = 0.0f;
        
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // enable 
        foreach (TriggerView t in dt)
        {
            t.collider.enabled = true;
        }
        
    }

    /// <summary>
    /// Flyover callback for the character chooser. An empty string means the character can try,
    /// otherwise it is the reason they cannot.
    /// </summary>
    string checkLockpicThere(PlayerCharacter pc)
    {
        if (pc.hasItemEffect("enablelockpick").Count == 0)
        {
            return LanveLio.Loca("text_nolockpicks", pc.shortname);
        }
        return string.Empty;
    }
    /// <summary>
    /// The chooser calls executeLockpick with the chosen character or null. The flyover shows the
    /// skill's check and the given attribute codes.
    /// </summary>
    void askLockpick()
    {
        CharChoiceBox.showSingle("text_wholockpick", new CharChoiceBox.CallbackSingle(executeLockpick), true);
        SkillType t = SkillDefinition.skills["schloesser"];        
        CharChoiceBox.setFlyoverInfo(new string[] { "schloesser", t.getCheck(), "IN", "FF" });
        CharChoiceBox.setFlyoverCB(new CharChoiceBox.CallbackFlyover(checkLockpicThere));
    }

    /// <summary>
    /// Order: the character must be able to act, must own an "enablelockpick" item, and the best
    /// such item must not be broken. Then a "schloesser" roll is made at -lockpickmod, with +100 in
    /// debug mode.
    /// </summary>
    bool checkLockpick(PlayerCharacter pc, DungeonInteractionObjectData diod)
    {
        PlayerCharacter c = pc;
        if (!checkCanAct(c))
            return false;

        int toughmod = diod.lockpickmod;
        if (c.hasItemEffect("enablelockpick").Count == 0)
        {
            Messagebox.show(LanveLio.Loca("text_nolockpicks", c.shortname));
            return false;
        }
        Item lockpick = c.getBestWithEffect("enablelockpick");

        if (lockpick.isBroken)
        {
            Messagebox.show(LanveLio.Loca("text_lockpickbroken", c.shortname));
            return false;
        }
        
        Dice.SkillRoll sr;
        if (MCP.debugging)
            sr = c.checkSkill("schloesser", -toughmod + 100, new Item[] { lockpick });
        else
            sr = c.checkSkill("schloesser", -toughmod, new Item[] { lockpick });

        // handling outcome
        if (sr.isSuccess)
        {
            // After a successful pick, a trapped chest needs a second "sinnensch" roll at the same
            // modifier. Failing it deals trap damage and, if the chest names one, adds a durable
            // effect. A failure to add the effect is only logged.
            if (diod is DungeonChestData)
            {
                DungeonChestData dcd = diod as DungeonChestData;
                if (dcd.trapType != "none")
                {
                    Dice.SkillRoll tr = c.checkSkill("sinnensch", -toughmod, new Item[] { lockpick });
                    if (tr.isSuccess)
                    {
                        Messagebox.show(LanveLio.Loca("text_lockpicksucctrap", pc.shortname));
                    }
                    else
                    {
                        Messagebox.show(LanveLio.Loca("text_lockpicksuccfailtrap", pc.shortname));
                        c.dealDamage("Lockpick Success Trap fail", dcd.trapDamage, dcd.trapDamageType);

                        if (!string.IsNullOrEmpty(dcd.addeffect))
                        {
                            try
                            {
                                c.addDurableEffect(dcd.addeffect, false);
                            }
                            catch (System.Exception e)
                            {
                                MCP.LogError("DungeonChest: Failed to addstate for trap with state " + dcd.addeffect + ": " + e);
                            }
                        }
                    }
                }
            }

            
            DDCharacters.updateCharacterView();
            return true;
        }
        else
        {
            // A failed roll breaks the lockpick when the roll itself is a bad fail, and also when
            // a further roll of 18 or more comes up.
            bool badfail = sr.isBadFail;
            if (badfail)
                MCP.LogDiceroll("Roll was bad failure, lockpicks broken");
            else
            {
                // First check badfail chance
                int BFRoll = Dice.roll(20, 0, 1);
                if (BFRoll >= 18)
                {
                    MCP.LogDiceroll("Chance Roll was " + BFRoll + ", lockpicks broken");
                    badfail = true;
                }
            }

            string result = string.Empty;
            if (badfail)
            {
                result = LanveLio.Loca("text_lockpickbreakfail", c.shortname);
                c.breakItem(lockpick.hlpslot);
            }
            else
            {
                result = LanveLio.Loca("text_lockpickfail", c.shortname);
            }

            // A failed pick on a trapped chest always deals trap damage, with no second roll and
            // no added effect.
            if (diod is DungeonChestData)
            {
                DungeonChestData dcd = diod as DungeonChestData;
                if (dcd.trapType != "none")
                {
                    result += LanveLio.Loca("text_lockpickfailtrap", pc.shortname);
                    c.dealDamage("Lockpick Fail Trap", dcd.trapDamage, dcd.trapDamageType);
                }
            }
            Messagebox.show(result);
            DDCharacters.updateCharacterView();
            return false;
        }
    }

    /// <summary>
    /// Checks in order: can use magic, the foramen value is not below -5, and able to act. An empty
    /// string means the character may cast.
    /// </summary>
    string checkForamenThere(PlayerCharacter pc)
    {
        if (!pc.canDoMagic)
            return LanveLio.Loca("text_nomagic", pc.shortname);
        
        if (pc.spellval("foramen") < -5)
            return LanveLio.Loca("text_noforamen", pc.shortname);

        if (!pc.canAct)
            return LanveLio.Loca("text_incapacitated", pc.shortname);
        
        return string.Empty;
    }
    /// <summary>
    /// The flyover adds the spell's AE cost in front of its check and attribute codes.
    /// </summary>
    void askForamen()
    {
        CharChoiceBox.showSingle("text_whoforamen", new CharChoiceBox.CallbackSingle(executeForamen), true);
        LanveLio loca = LanveLio.instance;
        MagicSkillType t = SkillDefinition.magicskills["foramen"];
        string aecost = loca.GetAttrib("AE") + ": " + t.cost;
        CharChoiceBox.setFlyoverInfo(new string[] { "foramen", aecost, t.getCheck(), "KL", "FF" });
        CharChoiceBox.setFlyoverCB(new CharChoiceBox.CallbackFlyover(checkForamenThere));
        
    }

    /// <summary>
    /// Shows the warning but still returns the state, so callers just stop on false.
    /// </summary>
    bool checkCanAct(PlayerCharacter pc)
    {
        if (!pc.canAct)
        {
            Messagebox.showWarn(LanveLio.Loca("text_incapacitated", pc.shortname), false);
        }
        return pc.canAct;
    }

    /// <summary>
    /// Needs at least two runners, all able to act, and all problems are collected into one
    /// warning. Each runner rolls "KK" at -2 * difficulty, so difficulty 2 gives -4, or +96 in
    /// debug mode.
    /// </summary>
    bool checkRunin(List<PlayerCharacter> runners, int difficulty)
    {
        string canact = string.Empty;
        foreach (var pc in runners)
        {
            if (!pc.canAct)
            {
                canact += LanveLio.Loca("text_incapacitated", pc.shortname);
            }
        }
        if (runners.Count < 2)
        {
            canact += LanveLio.Loca("text_runinneeds2");
        }
        if (canact != string.Empty)
        {
            Messagebox.showWarn(canact, false);
            return false;
        }

        bool fail = false;
        Dice.SingleRoll[] results = new Dice.SingleRoll[runners.Count];
        for (int i = 0; i < runners.Count; i++)
        {
            if (MCP.debugging)
                results[i] = runners[i].checkAttribute("KK", -difficulty * 2 + 100);
            else
                results[i] = runners[i].checkAttribute("KK", -difficulty * 2);
            if (!results[i].isSuccess)
                fail = true;
        }

        // If anyone failed, the whole attempt fails: auto or critical successes take no damage,
        // successes take half (integer division, 3 becomes 1) and failures take full difficulty.
        // If all succeeded, plain successes still take half and only auto or critical successes
        // take none.
        for (int i = 0; i < runners.Count; i++)
        {
            if (fail)
            {
                if (results[i].res == Dice.RollResult.autosuccess ||
                    results[i].res == Dice.RollResult.criticalsuccess)
                {
                    MCP.LogDiceroll(string.Format("Door runin, no damage for {0}, critical success",
                        runners[i].shortname));
                }
				else
				if (results[i].isSuccess) {
					runners[i].dealDamage("Door runin, half Damage for success", difficulty / 2, Damagetype.physical );
				} else {
					runners[i].dealDamage("Door runin, full Damage for failure", difficulty, Damagetype.physical );
				}
            }
            else
            {
                if (results[i].res == Dice.RollResult.success)
				{
					runners[i].dealDamage("Door runin, half Damage for success", difficulty / 2, Damagetype.physical );
				}
				else
				{
					MCP.LogDiceroll(string.Format("Door runin, no damage for {0}, auto or critical success",
																runners[i].shortname));
				}
            }
        }
        DDCharacters.updateCharacterView();
        
        if (fail)
        {
            // The failure message always names the first two runners, which the count check above
            // guarantees exist.
            Messagebox.show(LanveLio.Loca("text_runinfail", runners[0].shortname, runners[1].shortname));
        }
        return !fail;
    }

	/// <summary>
	/// After the availability checks, the cost is computed with the caster's spellcostmod and must
	/// not exceed current AE. The roll uses -difficulty plus the character's foramen check
	/// modifier, with +100 in debug mode.
	/// </summary>
	bool checkForamen(PlayerCharacter pc, int difficulty)
    {
        if (!checkCanAct(pc))
            return false;
        
        string foramencheck = checkForamenThere( pc );
        if (foramencheck != string.Empty)
        {
            Messagebox.show(foramencheck);
            return false;
        }
        if (!pc.canDoMagic)
        {
            Messagebox.show(LanveLio.Loca("text_nomagic", pc.shortname));
            return false;
        }
        int aecost = pc.magicskills["foramen"].calculateCost(pc.getEffect("spellcostmod"));
        if (aecost > pc.attr("cAE", false))
        {
            // Notenough AE
            Messagebox.show(LanveLio.Loca("text_notenoughae", pc.shortname, pc.attr("cAE", false), aecost));
            return false;
        }


        int modifier = pc.getCheckModifier("foramen", new List<ItemEffect>());
        if (MCP.debugging) modifier += 100;

		// The voice-over is chosen by the spell's langid and the caster's gender, and plays before
		// the roll result is known.
		VoiceoverSoundControl.i.HandleVOSpell(pc.magicskills["foramen"].type.langid,
                                              (pc.geschlecht==Gender.m));
        Dice.SkillRoll r = pc.checkSpell("foramen", -difficulty + modifier, 0, aecost);
        DDCharacters.updateCharacterView();
        if (r.isSuccess)
        {
            return true;
        }
        else
        {
            if (r.isBadFail)
            {
                Messagebox.show(LanveLio.Loca("text_foramenbadfail", pc.shortname));
            }
            else
            {
                Messagebox.show(LanveLio.Loca("text_foramenfail", pc.shortname));
            }
            return false;
        }
    }

    #region dungeon interaction
    /// <summary>
    /// The chooser calls executeRunin with the chosen characters; checkRunin rejects fewer than
    /// two.
    /// </summary>
    void askRunin()
    {
        CharChoiceBox.showMulti("text_whorunin", new CharChoiceBox.CallbackMulti(executeRunin), 2, true);
        CharChoiceBox.setFlyoverInfo(new string[] { "LE", "RS", "KK"});
    }

    public override void battleEnded()
    {
        base.battleEnded();
    }
    #endregion
    
    /// <summary>
    /// A null character means the chooser was cancelled. A door or chest missing from the floor
    /// definition is checked against a default DungeonInteractionObjectData.
    /// </summary>
    void executeLockpick(PlayerCharacter pc)
    {
        if (pc == null)
            return;
        DungeonInteractionObjectData diod = new DungeonInteractionObjectData();
        if (dio is Chest)
        {
            Chest ch = dio as Chest;
            if (currentLevelData.chest.ContainsKey(ch.chestid))
                diod = currentLevelData.chest[ch.chestid];
        }
        else if (dio is DungeonDoor)
        {
            DungeonDoor d = dio as DungeonDoor;
            if (currentLevelData.door.ContainsKey(d.doorid))
                diod = currentLevelData.door[d.doorid];
        }
        // On success a door is opened through setDoorState and any other object by setting its
        // lockstate. The selection is cleared and the pick counted.
        if (checkLockpick(pc, diod))
        {
            if (dio is Door)
                (dio as Door).setDoorState(LockableState.open);
            else
                dio.lockstate = LockableState.open;
            openDio();
            dio = null;

            MCP.mInst.StatsController.IncrementLockPicks();
        }
    }

    /// <summary>
    /// A chest or door without definition data uses a modifier of 0.
    /// </summary>
    void executeForamen(PlayerCharacter pc)
    {
        int foramenmod = 0;
        if (dio is Chest)
        {
            Chest c = dio as Chest;
            if (currentLevelData.chest.ContainsKey(c.chestid))
                foramenmod = currentLevelData.chest[c.chestid].foramenmod;
        }
        else if (dio is DungeonDoor)
        {
            DungeonDoor d = dio as DungeonDoor;
            if (currentLevelData.door.ContainsKey(d.doorid))
                foramenmod = currentLevelData.door[d.doorid].foramenmod;
        }
        if (checkForamen(pc, foramenmod))
        {
            // Doors get the extra true argument and openDio plays the magical variant for chests.
            if (dio is Door)
                (dio as Door).setDoorState(LockableState.open, true);
            else
                dio.lockstate = LockableState.open;
            openDio(true);
            dio = null;
        }
    }

    /// <summary>
    /// A door without definition data uses a run-in difficulty of 2. Run-in is only offered for
    /// doors, so dio is cast straight to Door.
    /// </summary>
    void executeRunin(List<PlayerCharacter> pcs)
    {
        int runindiff = 2;

        if (dio is DungeonDoor)
        {
            DungeonDoor d = dio as DungeonDoor;
            if (currentLevelData.door.ContainsKey(d.doorid))
                runindiff = currentLevelData.door[d.doorid].runindiff;
        }

        if (checkRunin(pcs, runindiff))
        {
            (dio as Door).setDoorState(LockableState.brokenopen);
            openDio();
            dio = null;
        }
    }

    // Item Sets 
    public override void showItemset(string setname)
    {                
        // Shows the loot. On close the set is replaced by whatever LootController leaves as
        // remainder, so taken items stay taken. Both empty and unknown sets show the empty
        // message, but only unknown ones are logged.
        if (ds.itemset.ContainsKey(setname) && ds.itemset[setname].entry.Count > 0)
		{          
            LootController.show(ds.itemset[setname], false, delegate() {
                // Clear remainder
                ds.itemset[setname].entry.Clear();
                ds.itemset[setname].entry.AddRange(LootController.remainder.entry);
            } );
		}
		else
		{
            if (!ds.itemset.ContainsKey(setname))
                errorLog("Itemset unknown: " + setname);
			Messagebox.show("text_itemsetempty");
		}
	}

    // Handling of DIO
    void openDio(bool wasmagical = false)
    {
        // Chests only. The lockstate is written to ds.chest under the "N_id" internalname set by
        // loadState, before the animation plays.
        if (dio is Chest)
        {
            Chest ch = dio as Chest;
            ds.chest[ch.internalname] = ch.lockstate;
            // before showing Lootcontroller, play the opening animation
            Debug.Log("Playing Open Chest");
            ch.playOpen(wasmagical, delegate()
            {
                // Once the animation finishes, the script's chestOpened hook may take over;
                // otherwise the default loot handling runs.
                if (chestOpened(ch))
                    return;

                Debug.Log("Handling default chest opening reaction");
                // show lootbox if there is a set for the chest
                string setname = string.Format("chest_{0}_{1}", currentLevel, ch.chestid);
                if (ds.itemset.ContainsKey(setname) && ds.itemset[setname].entry.Count > 0)
                {
                    LootController.show(ds.itemset[setname], false, delegate()
                    {
                        // Clear remainder
                        ds.itemset[setname].entry.Clear();
                        ds.itemset[setname].entry.AddRange(LootController.remainder.entry);
                        // The chest closes again only after a loot box has been shown and closed.
                        // An empty chest stays open.
                        ch.TrggerClose();
                    });
                }
                else
                {
                    Messagebox.show("text_chestempty");
                }
            });
        }
        else
            Debug.Log("Not a Chest, but " + dio.GetType());
    }

    /// <summary>
    /// Reloads the dungeon XML and reruns the script with firstVisit false. Triggers, state and the
    /// registered global functions are left as they are.
    /// </summary>
    public override void reevaluateScript()
    {
        MCP.LoadXML<DungeondefinitionLoader>();
        dd = Dungeondefinition.getDD(intname);
        try
        {
            engine.Execute(dd.script);
            enginecall("InitDungeon", new object[] { false }); // give no firstvisit 
        }
        catch (Jurassic.JavaScriptException e)
        {
            Debug.LogError("Error Parsing Javascript:\n" + e);
        }
    }

    public override void leaveLocation()
    {
        // "script" in exitloc.dungeon means the exit runs dd.exitscript, not a location load.
        if (dd.exitloc.dungeon == "script")
        {
            engine.Execute(dd.exitscript);
        }
        else
        {
            MCP.mInst.LoadLocation(dd.exitloc);
        }
    }

    public override void printSpecialStates()
    {
        // Uses errorLog so the dump shows up in the same channel as script errors.
        errorLog("Total " + ds.specialstate.Count + " keys");
        foreach (string key in ds.specialstate.Keys)
        {
            errorLog(key + " = " + ds.specialstate[key]);
        }
    }

    /// <summary>
    /// which is a triggers key naming a stair. wasstair is set before both branches. doforce &gt; 0
    /// moves to the target stair at once, while other values ask the player first.
    /// </summary>
    public void activateStair(string which, int doforce)
    {
        if (!triggers.ContainsKey(which))
        {
            debugLog("activateStair: Unknown trigger " + which);
            return;
        }
        if (!(triggers[which] is Stair))
        {
            debugLog("activateStair: trigger " + which + " is not a stair");
            return;
        }
        wasstair = true;
        if (doforce > 0)
        {
            moveToTriggerInternal( (triggers[which] as Stair).targetStair, -1, true);
        }
        else
        {
            handleStair(triggers[which] as Stair);
        }
    }
    
    //return 1 if state active, 0 if state used, -1 if trigger unknown
    public int getTriggerState(string which)
    {
        // Keys need the full "<floor>_<name>" form used in ds.trigger.
        if (ds.trigger.ContainsKey(which))
        {
            return (ds.trigger[which] == TriggerState.active) ? 1 : 0;
        }
        else
        {
            debugLog("getTS: Trigger " + which + " not found");
            return -1;
        }
    }

    // 1 setting the trigger active, other values set used
    public void setTriggerState(string which, int valto)
    {
        // Only existing keys change; this cannot create a trigger entry.
        if (ds.trigger.ContainsKey(which))
        {
            if (valto == 1)
                ds.trigger[which] = TriggerState.active;
            else
                ds.trigger[which] = TriggerState.inactive;
        }
        else
            debugLog("setTS: Trigger " + which + " not found");
    }

    /// <summary>
    /// Updates Visual Effects CAMERA
    /// </summary>
    public override void updateQuality()
    {
        // Reads the graphic_effects bit mask from player prefs, defaulting to 0x7f, and switches
        // each camera effect on its own bit. A missing effect component throws and is skipped, so
        // the others are still set. Global fog depends only on quality level 3 or higher.
        base.updateQuality();
        
        Camera cam = MCP.mInst.partycam;
        int gef = PlayerPrefs.GetInt("graphic_effects", 0x7f);
        try { cam.GetComponent<AntialiasingAsPostEffect>().enabled = ((gef & SettingsScreen.GraphicSettings2.fsaa) > 0); }
        catch (System.Exception e) { }
        try { cam.GetComponent<SSAOEffect>().enabled = ((gef & SettingsScreen.GraphicSettings2.ssao) > 0); }
        catch (System.Exception e) { }
        try { cam.GetComponent<DepthOfFieldScatter>().enabled = ((gef & SettingsScreen.GraphicSettings2.dof) > 0); }
        catch (System.Exception e) { }
        try { cam.GetComponent<Vignetting>().enabled = ((gef & SettingsScreen.GraphicSettings2.vig) > 0); }
        catch (System.Exception e) { }
        try { cam.GetComponent<Bloom>().enabled = ((gef & SettingsScreen.GraphicSettings2.bloom) > 0); }
        catch (System.Exception e) { }			
        
        int qual = QualitySettings.GetQualityLevel();
        try { cam.GetComponent<GlobalFog>().enabled = (qual >= 3); }
        catch (System.Exception e) { }
    }

	/// <summary>
	/// Every failure returns default(T), so a bool hook that errors or is missing reads as false
	/// and the built-in fallback runs. The log string drops its leading separator: parameters "1_3"
	/// and true log as "1_3, True". InvalidOperationException is not logged for the optional hooks
	/// in suppressIOException.
	/// </summary>
	public override T enginereturn<T>(string funcname, params object[] param)
	{
		T ret = default(T);

		string logstring = string.Empty;
		foreach (var item in param)
			logstring += ", " + item.ToString();
		if (param.Length > 0)
			logstring = logstring.Substring(2);
		try
		{
			ret = engine.CallGlobalFunction<T>(funcname, param);
		}
		catch (Jurassic.JavaScriptException e)
		{
			errorLog("Call to " + funcname + "( " + logstring + " ) execution error: " + e);
		}
        catch (System.InvalidOperationException e)
		{
            if (!suppressIOException.Contains(funcname))
			errorLog("Call to " + funcname + "( " + logstring + " ) Invalid Operation: " + e);
		}
		catch (System.Exception e)
		{
			Debug.LogError("Error calling " + funcname + "( " + logstring + " ): ");
			Debug.LogException(e);
		}
		return ret;
       }

	/// <summary>
	/// Dungeon main menu. "camp" is handled here, while "questbook" and "magic" go to the base
	/// handler.
	/// </summary>
	public override void ShowMenu() {
		RadialMenu.i.Show(
			new RadialMenu.Entry[] {
				new RadialMenu.Entry("camp","camp","text_formcamp"),
				new RadialMenu.Entry("questbook","questbook","text_questbook"),
				new RadialMenu.Entry("magic","magic","text_usemagic")
			},
			new RadialMenu.radialCallback2(this.handleMenuClick));

	}
}
