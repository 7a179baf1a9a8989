/*
 * Drives the travel map scene. It moves the map camera, shows the party marker along a route
 * spline, highlights routes and destination towns, and exposes journey functions to the location's
 * script engine. Each frame the camera eases toward camTarget, which scroll, drag, axis input and
 * CenterCam move within clampCurrent. When a town is selected in directfly mode, a two-phase
 * fly-in runs first and the selection then goes to the MapController. When no MCP instance exists,
 * Start builds its own controller, UI root and debug text so the scene runs standalone; otherwise
 * it uses the shared map state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using KGTools;
using PRIVIVAN;
using PRIVIVAN.Model;
using Ez.Pooling;
using Jurassic;
using Jurassic.Library;
using Telmevik;
using UnityEngine;

/// <summary>
/// zoomlevel 0.0 fully zoomed out, 1.0 fully zoomed in
/// </summary>
public class MapView : LocationView {
    /// <summary>
    /// Offset from the look-ahead point back to the marker, so it points against the direction of
    /// travel.
    /// </summary>
    public Vector3 lastmovement { get; private set; }
    /// <summary>
    /// Internal name of the town picked for a directfly fly-in; empty means no fly-in is pending.
    /// </summary>
    public string seltown { get; private set; }
    public Camera mapCam;
    public string currentLocation;
    public MapController mc;
    public float zoomLevel;
    public Vector3 camTarget;
    public MapPathView[] mappaths;
    public MapState ms;

    /// <summary>
    /// Allowed camera x range is -326 to 323 (x + width) and z range is 51 to 560 (y + height).
    /// </summary>
    public Rect clampRectangle = new Rect(-326,51,649,509);

    public GameObject landChar;
    public GameObject seaChar;

    public Vector3 camOrigin = new Vector3(22, 700, 311);

    /// <summary>
    /// Falls back to "directfly" when no MapController is attached yet.
    /// </summary>
    public string mapmode {
        get {
            if (mc != null) {
                return mc.mapmode;
            }
            return "directfly";
        }
    }
    
    /// <summary>
    /// World units the camera moves per unit of drag delta.
    /// </summary>
    public float dragZoomFactor = 5f;

    public Rect clampCurrent;
    public float minHeight = 250f;
    Transform camt;
    /// <summary>
    /// Rotation with 90 degrees of pitch, so the camera looks straight down; set in Start.
    /// </summary>
    Quaternion lookdown;

    /// <summary>
    /// Camera offset from the current town when the map opens; open picks a close or an overhead
    /// value from the graphics_mapzoom preference.
    /// </summary>
    private Vector3 offTownPosition;

    /// <summary>
    /// Seconds left before standard camera easing resumes; open resets it to zero.
    /// </summary>
    private float moveDelay;


    /// <summary>
    /// Fly-in path: waypoint is the approach point, targetwp is where the camera stops, and target
    /// is the point it looks at in the second phase.
    /// </summary>
    private Vector3 waypoint;
    private Vector3 targetwp;
    private Vector3 target;
    private Vector3 updateManipulation = Vector3.zero;
    private bool axisManipulation;
    /// <summary>
    /// True while the fly-in is in its first phase, heading for waypoint.
    /// </summary>
    private bool tgtWaypoint;
    /// <summary>
    /// Realtime deadline of the current fly-in phase, or zero when none is running; startedat is
    /// when that phase began.
    /// </summary>
    private float timetoreach;
    private float startedat;

    private Transform dispChar;

    private Journey journey;
    private GUIText dbgtext;
    public GameObject dbgTooltip;

    /// <summary>
    /// True while a fly-in phase deadline is set.
    /// </summary>
    public bool animating { get { return timetoreach > 0f; } }

    public StrudeMeshCreate currentRoad { get { return mc.currentRoad; } }

    public MapPathSpline currentSpline { get { return mc.currentPath.spline; } }

    Rect getClampRect() {
        return clampRectangle;
    }

    /// <summary>
    /// Camera and rotation setup has to run before open or Update use camt and lookdown.
    /// </summary>
    void Start() {
        intname = "map";
        seltown = String.Empty;
        camt = mapCam.transform;

        clampCurrent = getClampRect();

        camTarget = new Vector3(camOrigin.x, camOrigin.y, camOrigin.z);
        
        lookdown = Quaternion.identity;
        lookdown.eulerAngles = new Vector3(90, 0, 0);

        offTownPosition = new Vector3(-40f, 20f, -40f);

        LoadLocaForStandalone = false;

        // Without an MCP instance the scene builds its own controller and NGUI root, so it can run
        // standalone with empty mapmode and a debug text label.
        if (MCP.mInst == null) {
            mc = gameObject.AddComponent<MapController>();
            mc.mv = this;
            mc.mapmode = string.Empty;
            GameObject go = NGUITools.AddChild(mapCam.gameObject, new GameObject());
            go.AddComponent<UIRoot>();
            go.AddComponent<UIPanel>();
            go.AddComponent<LanveLio>();
            // Localization is loaded later in LateUpdate, after all Start calls have run.
            LoadLocaForStandalone = true;

            mapCam.GetComponent<UICamera>().tooltipDelay = 0.1f;
            go.transform.localPosition = new Vector3(0f, 0f, 4f);
            go.layer = LayerMask.NameToLayer("User Interface");
            NGUITools.AddChild(go, dbgTooltip);
            dbgtext = mapCam.gameObject.AddComponent<GUIText>();
            MCP.LoadXML<TravelRouteLoader>();
            MCP.LoadXML<TravelRouteEventsLoader>();

        } else {
            // Inside the full game the script engine is set up, and the map state is taken from
            // the shared MCP object.
            InitEngine();
            cp = MCP.cp;
            ms = cp.mapstate;
        }
    }

    /// <summary>
    /// Registers journey helpers as global functions in the Jurassic script engine, cast to
    /// delegate types so scripts can call them by name.
    /// </summary>
    protected override void InitEngine() {
        base.InitEngine();

        engine.SetGlobalFunction("forceRouteEvent", (DoubleString)forceRouteEvent);
        engine.SetGlobalFunction("forceCamp", (SingleString)forceCamp);
        engine.SetGlobalFunction("getJourneyState", (GetJState)GetJourneyState);
        engine.SetGlobalFunction("getCurrentRoute", (StringReturn)getCurrentRoute);
        engine.SetGlobalFunction("getCurrentRouteType", (StringReturn)getCurrentRouteType);
        engine.SetGlobalFunction("turnAround", (NoParam)turnAround);
        engine.SetGlobalFunction("consumeHuntingAmmo", (DoubleInt)consumeHuntingAmmo);
    }

    void OnEnable() {
        if (journey != null) {
            StartCoroutine(updateSituation());
        }
    }

    delegate JourneyState GetJState();

    /// <summary>
    /// Empty string when no journey is active.
    /// </summary>
    public string getCurrentRoute() {
        if (journey != null) {
            return journey.routeName;
        }
        return String.Empty;
    }

    /// <summary>
    /// Land routes report the journey's current land sub-type; any other route type reports its own
    /// enum name.
    /// </summary>
    public string getCurrentRouteType() {
        if (journey != null)
        {
            if (journey.route.type == RouteType.land)
            {
                return journey.getCurrentLandroutetype().ToString();
            }
            return journey.route.type.ToString();
        }
        return String.Empty;
    }

    /// <summary>
    /// who is a party index, and indices outside 0 to party count minus one are ignored. Only
    /// ranged weapons use ammo. A weapon with a needammo effect draws from a provideammo item, and
    /// without a provideammo effect nothing is consumed. Any other ranged weapon spends its own
    /// stack count.
    /// </summary>
    public void consumeHuntingAmmo(int who, int amount) {
        if (who < 0 || who >= getPartyCount()) {
            return;
        }
        
        PlayerCharacter pc = MCP.cp.ap.character[who];

        if (!pc.isRangedWeapon) {
            return;
        }

        Item currWeapon = pc.inventory["weapon"];
        List<ItemEffect> requireammo = pc.hasItemEffect("needammo");
        if (requireammo.Count > 0) {
            if (pc.hasItemEffect("provideammo").Count > 0) {
                //Provided Ammo is in the shield Slot
                //hack: The shield becomes the ammo slot.
                if (pc.inventory["shield"].count >= amount) {
                    pc.inventory["shield"].count -= amount;
                    if (pc.inventory["shield"].count == 0) {
                        pc.inventory["shield"] = null;
                    }
                } else {
                    //Search other slots for ammo to consume;
                    foreach (string key in pc.inventory.Keys) {
                        Item ammo = pc.inventory[key];
                        if (ammo == null) {
                            continue;
                        }
                        // Only items whose equip effect provides the ammo kind named by the first
                        // needammo effect count. For example, taking 5 from stacks of 3 and 4
                        // removes 3, then 2.
                        if (ammo.baseitem.hasSpecificEffect("equip", "provideammo", requireammo[0].which)) {
                            int take = Mathf.Min(ammo.count, amount);
                            pc.removeItemFromInventory(ammo.itemid, take, false);
                            amount -= take;
                            if (amount <= 0) {
                                break;
                            }
                        }
                    }
                }
            }
        } else {
            // Each of the amount units lowers the count only when checkBF returns true, so fewer
            // than amount may be spent.
            for (int i = 0; i < amount; ++i) {
                if (currWeapon.checkBF()) {
                    currWeapon.count--;
                }
            }
            if (currWeapon.count <= 0) {
                pc.inventory["weapon"] = null;
            }
            // The inventory is checked after the weapon slot may have been cleared.
            pc.sanitycheck();
        }
    }

    /// <summary>
    /// Sets up the two-phase fly-in. The waypoint lies 150 units short of the town along the
    /// horizontal camera-to-town line and 15 below it; the stop point is 30 short and 5 above. The
    /// first phase gets up to 5 seconds.
    /// </summary>
    void selectTownDirectfly(MapTownView mtv) {
        Vector3 towards = mtv.transform.localPosition - camt.localPosition;
        towards.y = 0;

        waypoint = mtv.transform.localPosition + (towards.normalized * -150) + (Vector3.up * -15);
        targetwp = mtv.transform.localPosition + (towards.normalized * -30) + (Vector3.up * 5); ;
        tgtWaypoint = true;

        startedat = Time.realtimeSinceStartup;
        timetoreach = Time.realtimeSinceStartup + 5;
        target = mtv.transform.localPosition + (Vector3.up * 8);
        
        // After LookAt points the label's forward axis at the waypoint, the yaw is turned by 180
        // degrees so it faces away from the waypoint instead.
        mtv.flyText.transform.LookAt(waypoint);

        Vector3 eulerangle = mtv.flyText.transform.localRotation.eulerAngles;
        eulerangle.y += 180;

        Quaternion newangle = Quaternion.identity;
        newangle.eulerAngles = eulerangle;
        mtv.flyText.transform.localRotation = newangle;


        mtv.flyText.text = mtv.townname;
        // The label starts fully transparent and tweens to white over 2 seconds, so the town name
        // fades in.
        mtv.flyText.renderer.material.color = new Color(0f, 0.2f, 0.2f, 0f);
        TweenColor.Begin (mtv.flyText.gameObject, 2f, Color.white);
        seltown = mtv.intname;
    }

    /// <summary>
    /// Only directfly animates first. In the other modes the controller gets the town at once.
    /// </summary>
    public void selectTown(MapTownView mtv) {
        if (mapmode == "directfly") {
            selectTownDirectfly(mtv);
        } else {
            mc.selectTown(mtv.intname, false);
        }
    }

    /// <summary>
    /// Shows the land or sea marker and keeps it as dispChar. The trail is cleared before
    /// placement, so the jump to the route position draws no line. The coroutine then refreshes the
    /// location label once per second.
    /// </summary>
    public void beginJourney(Journey j,bool land=true) {
        if (land) {
            landChar.SetActive(true);
            dispChar = landChar.transform;
        } else {
            seaChar.SetActive(true);
            dispChar = seaChar.transform;            
        }
        journey = j;

        clearTrail();
        placeCharacter(dispChar);
        StartCoroutine(updateSituation());
    }

    public void clearTrail() {
        if (dispChar != null) {
            StartCoroutine(clearTrailCo(dispChar));
        }
    }

    /// <summary>
    /// Zero trail time drops the existing trail points. After two end-of-frame waits, a very long
    /// time lets the trail build up again for the whole journey.
    /// </summary>
    IEnumerator clearTrailCo(Transform go) {
        TrailRenderer tr = go.GetComponentInChildren<TrailRenderer>();
        if (tr == null) {
            yield break;
        }
        tr.time = 0f;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        tr.time = 1000000000f;
        yield break;
    }

    /// <summary>
    /// Builds a comma-joined label from the movement type, an optional forced-march note, the
    /// weather, and a temperature description for the current time of day.
    /// </summary>
    void updateDescriptionText() {
        LanveLio cl = LanveLio.instance;
        WeatherForecast weather = MCP.cp.weather;
        List<string> parts = new List<string>();
        parts.Add(cl.Get(journey.getMovementType()));
        if (journey.forcedmarch) {
            parts.Add(cl.Get("maptext_forcedmarch"));
        }
        parts.Add(cl.Get(weather.getWeatherDesc()));
        parts.Add(cl.Get(weather.getTempDesc(weather.getTemp(MCP.cTime.timeFraction))));
        MCP.mInst.locationLabel.text = parts.JoinToString(", ");
    }

    /// <summary>
    /// Runs until the object is disabled, because Unity stops coroutines then; OnEnable restarts it
    /// while a journey exists.
    /// </summary>
    IEnumerator updateSituation() {
        while (true) {
            updateDescriptionText();
            yield return new WaitForSeconds(1.0f);
        }
    }

    public void updateJourneyPos() {
        placeCharacter(dispChar);
    }

    /// <summary>
    /// Places the marker on the spline at percOnRoute and aims it 0.01 further along the travel
    /// direction. Near an end, where that would leave 0 to 1, the end tangent is extrapolated
    /// instead. For example, with travelDir 1 and percOnRoute 0.995, 1.005 is out of range, so the
    /// target becomes pos plus twice the difference between points 1 and 0.99.
    /// </summary>
    void placeCharacter(Transform t) {

        Vector3 pos = currentSpline.getPointOnPath(Mathf.Clamp01(journey.percOnRoute));
        float delta = 0.01f * journey.travelDir;
        Vector3 target;
        if (journey.percOnRoute + delta <= 0 || journey.percOnRoute + delta >= 1) {
            // Forward travel extrapolates past the end at 1; any other direction extrapolates past
            // the start at 0.
            float x = journey.travelDir == 1 ? 1 : 0;
            Vector3 b4 = currentSpline.getPointOnPath(x - delta);
            Vector3 at = currentSpline.getPointOnPath(x);
            Vector3 dir = (at - b4)*2;
            target = pos + dir;
        } else {
            target = currentSpline.getPointOnPath(journey.percOnRoute + delta);
        }
        lastmovement = pos - target;
        t.localPosition = pos;
        t.LookAt(target);
        Debug.DrawRay(pos, (target-pos)*20, Color.green);
    }

    public void close() {
        mapCam.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resets the view for a fresh visit: no marker, no pending fly-in. The camera is put at the
    /// current town's view object, found by its "tv_" name prefix.
    /// </summary>
    public void open() {
        mapCam.gameObject.SetActive(true);
        landChar.SetActive(false);
        seaChar.SetActive(false);
        seltown = String.Empty;
        ReapplyCameraSetup();
        GameObject go = GameObject.Find("tv_" + currentLocation);
        moveDelay = 0f;
        // The overhead height of 475 matches the eased height at zoomLevel 0.5 with the default
        // minHeight, which CenterCam sets right after.
        if (PlayerPrefs.GetInt("graphics_mapzoom", 1) == 1) {
            offTownPosition = new Vector3(-40f, 20f, -40f);
        } else {
            offTownPosition = new Vector3(0f, 475f, 0f);            
        }
        if (go != null) {
            go.GetComponent<MapTownView>().selected = true;
            camt.localPosition = go.transform.localPosition + offTownPosition;
            camt.LookAt(go.transform.localPosition);
            // dispChar temporarily points at the town, so CenterCam centres on it.
            dispChar = go.transform;
            CenterCam();
        } 
        // Flags land or sea destinations depending on whether the map is in searoutes mode.
        highlightDestinations(currentLocation, (mapmode == "searoutes"), true);
    }

    /// <summary>
    /// Phase one flies toward the waypoint. Within 50 units of it, phase two starts with a 2 second
    /// limit and turns toward the town while moving to the stop point. Once a deadline passes,
    /// timetoreach becomes zero, and the next frame hands the town to the controller.
    /// </summary>
    void handleDirectFlyUpdate() {
        if (seltown != String.Empty) {
            if (timetoreach != 0f) {
                // phase 1 > look at waypoint and move towards it
                // phase 2 > look at target and move towards it;
                Vector3 tgt;
                Vector3 rot;
                Quaternion q;
                if (tgtWaypoint) {
                    tgt = waypoint;
                    rot = (waypoint - camt.localPosition);
                    q = Quaternion.identity;
                                                      
                    if (rot.magnitude < 50) {
                        tgtWaypoint = false;
                        startedat = Time.realtimeSinceStartup;
                        timetoreach = Time.realtimeSinceStartup + 2;
                    }
                } else {
                    tgt = targetwp;
                    rot = (target - camt.localPosition);
                    q = Quaternion.identity;
                }

                q.SetLookRotation(rot);

                // agg grows by 1 every 30 seconds and is added to the lerp factor, so the approach
                // speeds up; 3 seconds in, at 60 fps, the factor is about 0.117.
                float agg = ((Time.realtimeSinceStartup - startedat) / 30f);
                camt.localRotation = Quaternion.Slerp(camt.localRotation, q, Time.deltaTime * 3);
                camt.localPosition = Vector3.Lerp(camt.localPosition, tgt, Time.deltaTime + agg);
                if (timetoreach < Time.realtimeSinceStartup) {
                    timetoreach = 0;
                }
            } else {
                //Jump to new Map
                if (mc != null) {
                    mc.selectTown(seltown, false);
                }
            }
        }
    }

    /// <summary>
    /// While moveDelay counts down the camera holds still. Afterwards each axis and the rotation
    /// move a deltaTime fraction of the remaining gap toward camTarget and straight down, so they
    /// slow as they close in.
    /// </summary>
    void handleStandardCamUpdate() {
        if (moveDelay > 0) {
            moveDelay -= Time.deltaTime;
        } else {
            Vector3 target = camt.localPosition;
            target.x = Mathf.Lerp(target.x, camTarget.x, Time.deltaTime);
            target.y = Mathf.Lerp(target.y, camTarget.y, Time.deltaTime);
            target.z = Mathf.Lerp(target.z, camTarget.z, Time.deltaTime);
            camt.localPosition = target;
            if (camt.localRotation != lookdown) {
                camt.localRotation = Quaternion.Slerp(camt.localRotation, lookdown, Time.deltaTime);
            }
        }
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    public void Update() {
        // Update manipulation basically allows the input axes to move the camera in this scene
        if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0) {
            // Axis input drives the manipulation while held; releasing the axes clears it, while a
            // value set by SetUpdateManipulation is kept.
            updateManipulation = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            axisManipulation = true;
        } else if (axisManipulation) {
            updateManipulation = Vector3.zero;
            axisManipulation = false;
        }

        // Free camera control runs whenever no directfly fly-in is pending.
        if (seltown == String.Empty || mapmode != "directfly") {
            if (updateManipulation != Vector3.zero) {
                HandleUpdateManip();
            }
            handleStandardCamUpdate();
        } else if (mapmode == "directfly") {
            handleDirectFlyUpdate();
        }
    }

    /// <summary>
    /// Axis input only sets x and z, so zoom here changes only through a y value given to
    /// SetUpdateManipulation. Pan speed runs from 80 units per second when zoomed out to 200 when
    /// zoomed in.
    /// </summary>
    private void HandleUpdateManip() {
        zoomLevel = zoomLevel + updateManipulation.y * Time.deltaTime;
        zoomLevel = Mathf.Clamp(zoomLevel, 0f, 1f);

        camTarget.x = camTarget.x + updateManipulation.x * Mathf.Lerp(80f, 200f, zoomLevel) * Time.deltaTime;
        camTarget.z = camTarget.z + updateManipulation.z * Mathf.Lerp(80f, 200f, zoomLevel) * Time.deltaTime;
        // Height goes from 700 at zoomLevel 0 down to minHeight at 1.
        camTarget.y = Mathf.Lerp(700f, minHeight, zoomLevel);

        camTarget.x = Mathf.Clamp(camTarget.x, clampCurrent.x, clampCurrent.xMax);
        camTarget.z = Mathf.Clamp(camTarget.z, clampCurrent.y, clampCurrent.yMax);
    }

    /// <summary>
    /// Set in Start for standalone runs and cleared after one load.
    /// </summary>
    bool LoadLocaForStandalone { get; set; }

    /// <summary>
    /// This shouldn't be here. >V<
    /// </summary>
    public void LateUpdate()
    {
        if (LoadLocaForStandalone) 
        {
            LanveLio.mInst.Load("de");
            LoadLocaForStandalone = false;
        }
    }

    /// <summary>
    /// OnScroll is called by the controller when there's a scrollwheel event.
    /// </summary>
    /// <param name="delta">Delta.</param>
    public void OnScroll(float delta) {
        // Scroll changes zoom only through the target height, clamped to 0 to 1; position is then
        // held within clampCurrent.
        if (seltown == String.Empty || mapmode != "directfly") {
            zoomLevel += delta;
            zoomLevel = Mathf.Clamp(zoomLevel, 0f, 1f);
            camTarget.y = Mathf.Lerp(700f, minHeight, zoomLevel);

            camTarget.x = Mathf.Clamp(camTarget.x, clampCurrent.x, clampCurrent.xMax);
            camTarget.z = Mathf.Clamp(camTarget.z, clampCurrent.y, clampCurrent.yMax);
            clampCurrent = getClampRect();
        }
    }

    /// <summary>
    /// OnDrag is called by the controller when there's has been a drag command.
    /// </summary>
    /// <param name="delta">Delta.</param>
    public void OnDrag(Vector2 delta) {
        // Moves against the drag direction; a drag of (2, -1) shifts camTarget by -10 in x and +5
        // in z. x and z are applied to the camera at once, while height keeps easing.
        if (seltown == String.Empty || mapmode != "directfly") {
            camTarget.x += -delta.x * dragZoomFactor;
            camTarget.z += -delta.y * dragZoomFactor;

            camTarget.x = Mathf.Clamp(camTarget.x, clampCurrent.x, clampCurrent.xMax);
            camTarget.z = Mathf.Clamp(camTarget.z, clampCurrent.y, clampCurrent.yMax);
            Vector3 curr = camt.localPosition;
            curr.x = camTarget.x;
            curr.z = camTarget.z;
            camt.localPosition = curr;
        }
    }

    /// <summary>
    /// The map object is hidden while an inner scene is active. On return, a controller in pause
    /// mode is told the pause has ended.
    /// </summary>
    public override void activateInsideScene(bool active) {
        gameObject.SetActive(!active);
        if (!active && mc.mapmode == "pause") {
            mc.endPause();
        }
    }

    public override void setMenu() {
        MCP.mInst.setActiveUI(MCP.UIType.travelmap);
    }

    /// <summary>
    /// Called on town hover. In directfly or standalone mode all sea routes (blue) and land routes
    /// (red) from the town are shown. In landroutes or searoutes mode only routes of that kind that
    /// touch currentLocation are shown, in red. Hover-out hides the whole set.
    /// </summary>
    public void highlightRoads(string town, bool isIn) {
        if (mapmode == "directfly" || mapmode == string.Empty) {
            MapPathView[] paths = mc.getDestinationsMPV(town, true);
            MapPathView[] lands = mc.getDestinationsMPV(town, false);
            if (isIn) {
                foreach (MapPathView mpv in paths) {
                    mpv.GetComponent<MeshRenderer>().enabled = true;
                    mpv.GetComponent<HighlightableObject>().ConstantOn(Color.blue);
                }
                foreach (MapPathView mpv in lands) {
                    mpv.GetComponent<MeshRenderer>().enabled = true;
                    mpv.GetComponent<HighlightableObject>().ConstantOn(Color.red);
                }
            } else {
                foreach (MapPathView mpv in paths) {
                    mpv.GetComponent<MeshRenderer>().enabled = false;
                    mpv.GetComponent<HighlightableObject>().Off();
                }
                foreach (MapPathView mpv in lands) {
                    mpv.GetComponent<MeshRenderer>().enabled = false;
                    mpv.GetComponent<HighlightableObject>().Off();
                }
            }
            // Standalone mode writes the town's localized name to the debug label.
            if (mapmode == string.Empty) {
                dbgtext.text = LanveLio.Loca(town + "_0");
            }
        } else {
            if (mapmode == "landroutes") {
                MapPathView[] lands = mc.getDestinationsMPV(town, false);
                if (isIn) {
                    foreach (MapPathView mpv in lands) {
                        if (mpv.townFrom == currentLocation || mpv.townTo == currentLocation) {
                            mpv.GetComponent<MeshRenderer>().enabled = true;
                            mpv.GetComponent<HighlightableObject>().ConstantOn(Color.red);
                        }
                    }
                } else {
                    foreach (MapPathView mpv in lands) {
                        mpv.GetComponent<MeshRenderer>().enabled = false;
                        mpv.GetComponent<HighlightableObject>().Off();
                    }
                }
            } else if (mapmode == "searoutes") {
                MapPathView[] seas = mc.getDestinationsMPV(town, true);
                if (isIn) {
                    foreach (MapPathView mpv in seas) {
                        if (mpv.townFrom == currentLocation || mpv.townTo == currentLocation) {
                            mpv.GetComponent<MeshRenderer>().enabled = true;
                            mpv.GetComponent<HighlightableObject>().ConstantOn(Color.red);
                        }
                    }
                } else {
                    foreach (MapPathView mpv in seas) {
                        mpv.GetComponent<MeshRenderer>().enabled = false;
                        mpv.GetComponent<HighlightableObject>().Off();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Marks the far end of each route from town as a land or sea target. With dohl false, both
    /// flags on those towns are cleared. Quest markers are then set for towns of interest and are
    /// never cleared here.
    /// </summary>
    public void highlightDestinations(string town, bool searoutes = false, bool dohl = true) {
        MapPathView[] paths = mc.getDestinationsMPV(town, searoutes);
        
        MapTownView[] towns = GetComponentsInChildren<MapTownView>();
        foreach (MapPathView mpv in paths) {
            string dest = mpv.townFrom == town ? mpv.townTo : mpv.townFrom;
            if (dohl) {
                foreach (MapTownView mtv in towns) {
                    if (mtv.intname == dest) {
                        if (searoutes) {
                            mtv.seatarget = true;
                        } else {
                            mtv.landtarget = true;
                        }
                        break;
                    }
                }
            } else {
                foreach (MapTownView mtv in towns) {
                    if (mtv.intname == dest) {
                        mtv.seatarget = false;
                        mtv.landtarget = false;
                        break;
                    }
                }
            }
        }
        // update quest marker

        List<string> pois = MCP.cp.getTownsOfInterest();
        foreach (MapTownView mtv in towns) {
            if (pois.Contains(mtv.intname)) {
                mtv.quest = true;
            }
        }
    }



    /// <summary>
    /// val is in hours and becomes a day fraction, so 6 hours advances 0.25. When time has passed,
    /// the controller is told first, then the script's OnTimePassed runs with passName.
    /// </summary>
    public override void passTime(string passName, double val) {
        TimeController.advanceTime((float)val / 24f, delegate {
            mc.passTimeDone();
            enginecall("OnTimePassed", new string[] { passName });
        });
    }

    /// <summary>
    /// Names with a dot are also forwarded to global state; every name is stored in the map state,
    /// added or overwritten.
    /// </summary>
    public override void setSpecialState(string valname, string val) {
        if (valname.Contains(".")) {
            setGlobalSpecialState(valname, val);
        }
        if (ms.specialstate.ContainsKey(valname)) {
            ms.specialstate[valname] = val;
        } else {
            ms.specialstate.Add(valname, val);
        }
    }

    /// <summary>
    /// The base class applies the script values, then the journey is halted.
    /// </summary>
    public override void setJourneyState(ObjectInstance param) {
        base.setJourneyState(param);
        
        journey.stopMoving();
    }

    /// <summary>
    /// Dotted names read global state only. Unknown local names give an empty string.
    /// </summary>
    public override string getSpecialState(string valname) {
        if (valname.Contains(".")) {
            return getGlobalSpecialState(valname);
        }
        if (ms.specialstate.ContainsKey(valname)) {
            return ms.specialstate[valname];
        }
        return string.Empty;
    }


    /// <summary>
    /// The journey buttons are enabled only during a land journey, and button 2 mirrors forced
    /// march. If the checks throw, the exception is logged along with which link in journey.route
    /// was null.
    /// </summary>
    public override void UpdateMainUIView() {
        MainUIView.mInst.updateButtonSet(MainUIView.UIType.map);
        bool enableButtons = false;
        try
        {
            if (journey != null && journey.route != null && journey.route.type == RouteType.land)
            {
                enableButtons = true;
                MainUIView.mInst.icButton2.isDown = journey.forcedmarch;
                Debug.LogWarning("Setting Journey Buttons to " + enableButtons + " with journey " + journey + ", route " + journey.route + " route type " + journey.route.type);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            if (journey == null)
            {
                Debug.LogWarning("Journey = null");
            }
            else if (journey.route == null)
            {
                Debug.LogWarning("Journey.route is null");
            }
            else
            {
                Debug.LogWarning("Unexcepted error");
            }
        }
               
        MainUIView.mInst.icButton1.isEnabled = enableButtons;
        MainUIView.mInst.icButton2.isEnabled = enableButtons;

    }

    public override void updatePartypartManagement() {

    }

    public void setForcedMarch(bool doenable) {
        if (journey != null) {
            journey.forcedmarch = doenable;
            updateDescriptionText();
        } else {
            Debug.LogError("Cannot set forced march because journey == null.");
        }

    }

    public void userBreak() {
        journey.userBreak(true);
    }

    public void turnAround() {
        journey.turnAround();
    }

    /// <summary>
    /// Response index 1 turns the party around and clears the trail, so the reversal draws no line.
    /// Index 2 makes camp through userBreak, and index 0 simply continues.
    /// </summary>
    public void askPause() {
        LanveLio instance = LanveLio.instance;
        Dialog.show(instance.Get("maptext_pause_ask", new object[] { instance.Get(journey.from + "_0"), instance.Get(journey.to + "_0") }), String.Empty, "maptext_pause", new string[] { "maptext_resp_continue", "maptext_resp_turnaround", "maptext_resp_camp", }, delegate(int resid) {
            if (resid == 1) {
                turnAround();
                clearTrail();
            }
            if (resid == 2) {
                userBreak();
            }
        }, false);

    }

    /// <summary>
    /// Both branches jump the same way; a given "where" also ends travel and closes the map.
    /// </summary>
    public override void jumpToLocation(ObjectInstance param) {
        if (param["where"] == null) {
            base.jumpToLocation(param);
        } else {
            base.jumpToLocation(param);
            mc.endTravelAndClose();
        }
    }

    
    /// <summary>
    /// The callback name is not used; the dialogue always starts at entry "1".
    /// </summary>
    public override void startDialogueCallback(string name, string cbname) {
        mc.showDialogue(name, "1");
    }

    public override void startDialogueAt(string name, string entry) {
        mc.showDialogue(name, entry);
    }

    /// <summary>
    /// Returns null to scripts when no journey is active. Multiplying by 1.0 stores the numbers as
    /// doubles, and dir is true only for forward travel.
    /// </summary>
    public JourneyState GetJourneyState() {
        if (journey == null) {
            return null;
        }
        JourneyState jst = new JourneyState(engine);
        jst["type"] = journey.getMovementType();
        jst["pos"] = journey.percOnRoute * 1.0;
        jst["dir"] = (journey.travelDir == 1);
        jst["moving"] = journey.moving;
        jst["route"] = journey.routeName;
        jst["speed"] = journey.travelSpeed * 1.0;
        return jst;
    }

    public class JourneyState : ObjectInstance {

        /// <summary>
        /// Default values that GetJourneyState overwrites.
        /// </summary>
        public JourneyState(ScriptEngine engine): base(engine){
            this["type"] = "maptext_rt_sea";
            this["pos"] = 0.0;
            this["dir"] = false;
            this["moving"] = true;
            this["route"] = "routename";
            this["speed"] = 0.0;
        }
    }

    public void forceRouteEvent(string route,string name) {
        mc.currentJourney.forceCurrentEvent(route, name);
    }
    
    public void forceCamp(string callbackafter) {
        mc.forceCamp(callbackafter);
    }

    public void SetUpdateManipulation(Vector3 m) {
        updateManipulation = m;
    }

    /// <summary>
    /// Centres on dispChar's world position at zoomLevel 0.5, which is height 475 with the default
    /// minHeight, clamped to clampCurrent.
    /// </summary>
    public void CenterCam() {
        camTarget.x = dispChar.position.x;
        camTarget.z = dispChar.position.z;
        zoomLevel = 0.5f;
        camTarget.y = Mathf.Lerp(700f, minHeight, zoomLevel);
        
        camTarget.x = Mathf.Clamp(camTarget.x, clampCurrent.x, clampCurrent.xMax);
        camTarget.z = Mathf.Clamp(camTarget.z, clampCurrent.y, clampCurrent.yMax);
    }

    public bool inBattle {
        get { return _inbattle; }
    }

    public override void ReapplyCameraSetup() {
        RenderSettings.ambientLight = new Color(0.22f, 0.22f, 0.22f);
        RenderSettings.fog = false;
    }
    
    /// <summary>
    /// Leaving only has an effect when the active controller is a camp.
    /// </summary>
    public override void leaveLocation() {
        if (MCP.mInst.currentControl is CampController) {
            MCP.mInst.currentControl.Leave();
        }
    }
}


/// <summary>
/// Reports to the current location when something enters or leaves this party's trigger, keyed by
/// partyid; an empty id only logs.
/// </summary>
public class OtherPartyBehaviour : MonoBehaviour {
    public string partyid = string.Empty;
    
    public void OnTriggerEnter(Collider other) {
        if( partyid != String.Empty) {
            MCP.mInst.currentLocation.updatePIR(partyid, true);
        }
        Debug.Log("Entering Trigger of party with id " + partyid);
    }
    
    public void OnTriggerExit(Collider other) {
        if (partyid != String.Empty) {
            MCP.mInst.currentLocation.updatePIR(partyid, false);
        }
        Debug.Log("Exiting Trigger of party with id " + partyid);
    }

}
