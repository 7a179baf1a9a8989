/*
 * Drives the on-screen side of a turn-based battle arena in Unity. It spawns character models from
 * Resources or asset bundles onto board tiles and links tile views to the battle board. It runs a
 * camera rig: a pivot turned by tilt, rotate, pan and zoom input from keyboard axes and NGUI
 * events, plus an action camera that slows time while active. It also draws move and line-of-sight
 * paths as terrain decals and a line renderer. Start runs first and caches cameras, decal objects
 * and the terrain; initializeBattle and initBoard are then called from outside, or from Start
 * itself in debug scenes. The On* handlers only set speed, zoom and drag fields, and Update
 * applies them each frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;
using Edelweiss.DecalSystem;
using UnityEngine;

public class BattleArenaView : MonoBehaviour {
	/// <summary>
	/// Tilt speed in degrees per second from the "Arena_Tilt" axis (40 times the axis); Update sets
	/// it to 0 once doTilt reports a cap.
	/// </summary>
	private float tiltspeed_keyboard;
	/// <summary>
	/// Plus or minus 40 degrees per second while a tilt button is held, set by OnTilt.
	/// </summary>
	private float tiltspeed_button;
	public GameObject charparent, tileparent, pathmarker;
	public LineRenderer lineren;
	public Transform pathholder;
	public BattleController bc;
	private Color originalAmbient;
    /// <summary>
    /// Camera pivot: local x angle is the tilt, y angle the heading, local position the looked-at
    /// point; fightcam sits at local z = -zoom under it.
    /// </summary>
    public Transform maincamLookat;
    private Transform pathparent;
    private Camera actioncam;
    private Vector3 camtgt;
    private float timestarted = 0f;
    private float dist = 0f;
    /// <summary>
    /// rotspeed is the degrees added to the heading per frame; rotinc is the speed when the current
    /// ramp began, incstart/decstart are the ramp start times, rottgt is the held-button target of
    /// plus or minus 3.
    /// </summary>
    private float rotspeed = 0f, incstart = 0f, decstart = 0f, rotinc = 0f, rottgt = 0f;
    private bool pressedrotplus = false, pressedrotminus = false;
    /// <summary>
    /// Update consumes a non-zero value once and resets it to 0; handleKeyboardInput only writes
    /// while it is 0, so a pending NGUI scroll is not overwritten.
    /// </summary>
    private float msw = 0; //scrollwheel state
    /// <summary>
    /// Set by OnDragPosition, cleared by OnDragEnd; while set, tile clicks, hover and camera
    /// focusing are ignored.
    /// </summary>
    private bool dragging=false;
    /// <summary>
    /// True while the focusCameraOnField tween runs; Update returns after the action-camera step,
    /// so rotate, tilt and zoom wait.
    /// </summary>
    private bool animating;
    public string intname; //interactive name
    private Logger log = new Logger(typeof(BattleArenaView));
    public WallBehaviour[] wb;
	public bool isDebug;    //is separate scene
	/// <summary>
	/// Bounds for the camera distance behind the pivot; zpostarget is clamped into them.
	/// </summary>
	public float maxzoomin = 12f;
	public float maxzoomout = 30f;
	/// <summary>
	/// Bounds in degrees for the pivot's x angle, enforced by doTilt.
	/// </summary>
	public float tiltmin = 30f;
	public float tiltmax = 60f;
	public Color ambient = new Color(0.4f, 0.4f, 0.4f);
	/// <summary>
	/// Copied into bs.escape by initBoard and drawn as magenta cubes by OnDrawGizmos.
	/// </summary>
	public Point[] escapeField;
    /// <summary>
    /// Copied into bs.startposition; each is drawn as a cube of side 1+2*startZoneSize, e.g. 4
    /// gives 9 tiles.
    /// </summary>
    public Point[] startZoneCenter;
    public bool showZones = false;
    /// <summary>
    /// Target camera distance, always positive; fightcam local z is its negative.
    /// </summary>
    private float zpostarget = 5f;
    /// <summary>
    /// timeScale reached two real seconds after the action camera turns on.
    /// </summary>
    public float actioncamTimefactor = 0.7f;

    private DS_Decals decalsobj;
    private Edelweiss.DecalSystem.DecalsMesh decalsm;
    private DecalsMeshCutter decalsmc;
    private Terrain terr;
    public int requiredid;
    /// <summary>
    /// Tile under the pointer, set by OnTileHover and shown in the dev label.
    /// </summary>
    private Point ctile;
    private Matrix4x4 m_TerrainToDecalsMatrix;

    public int startZoneSize = 4;
    
	/// <summary>
	/// Caches the decal object, decal mesh, cutter and terrain, and forces the arena ambient light.
	/// In debug scenes it creates its own controller and runs setup without a battle state;
	/// otherwise every child camera stays off until initializeBattle turns them on.
	/// </summary>
	private void Start(){
		lineren.gameObject.SetActive(false);
		decalsobj = pathholder.GetComponent<DS_Decals>();
		if(decalsobj!=null){
			decalsm = new Edelweiss.DecalSystem.DecalsMesh(decalsobj);
			decalsmc = new DecalsMeshCutter();
		}
		terr = gameObject.GetComponentInChildren<Terrain>();
		if(decalsm==null || decalsobj==null || terr==null){
			Debug.LogError("Arena Error: Decals Object/Mesh/Terrain Missing ("+decalsobj+"/"+decalsm+"/"+terr+")");
		}
		m_TerrainToDecalsMatrix = Matrix4x4.TRS(terr.transform.position, 
            Quaternion.identity, Vector3.one)
            * decalsobj.transform.worldToLocalMatrix;
		// Saved so closeBattle can restore the scene's ambient light.
		originalAmbient = RenderSettings.ambientLight;
		RenderSettings.ambientLight = ambient;
		StartCoroutine(ForceRendersettings());
        // Passing true includes inactive cameras, so an inactive ActionCam is still found by
        // initializeBattle.
        camlist = GetComponentsInChildren<Camera>(true);
		if(isDebug){
            bc = gameObject.AddComponent<BattleController>();
			bc.fightcam = GameObject.FindWithTag("MainCamera");
			Debug.Log("Fightcam is "+bc.fightcam);
			// dummy data for debugging in BattleArena
			StartCoroutine(initializeBattle(null, bc));
			// Both initializeBattle and initBoard skip every use of bs when isDebug is set, so
			// null is passed.
			initBoard(null);
		}else{
			foreach (Camera mcam in camlist) {
				mcam.gameObject.SetActive(false);
			}
		}
    }
    /// <summary>
    /// Re-applies the arena ambient at the end of five consecutive frames, overriding anything that
    /// writes ambientLight during those frames.
    /// </summary>
    IEnumerator ForceRendersettings()
    {
		for (int i = 0; i < 5; i++) {
	        yield return new WaitForEndOfFrame();
	        RenderSettings.ambientLight = ambient;
		}
    }
    /// <summary>
    /// Hides the first child UIRoot for five seconds after the current frame ends, then shows it
    /// again.
    /// </summary>
    IEnumerator ToggleBG(){
        yield return new WaitForEndOfFrame();
        UIRoot ur = GetComponentInChildren<UIRoot>();

        ur.gameObject.SetActive(false);
        yield return new WaitForSeconds(5);
        ur.gameObject.SetActive(true);
        
    }
	/// <summary>
	/// Stores the pivot's x angle and the camera distance (negated local z, so positive) under the
	/// keys initializeBattle reads back, then restores the ambient light.
	/// </summary>
	public void closeBattle(){
        PlayerPrefs.SetFloat("Arena_Last_Tilt", maincamLookat.localRotation.eulerAngles.x);
        PlayerPrefs.SetFloat("Arena_Last_Zoom", -bc.fightcam.transform.localPosition.z);
		RenderSettings.ambientLight = originalAmbient;
	}
	/// <summary>
	/// Outside debug, takes the controller, keeps the camera tagged ActionCam as actioncam and
	/// enables the others, then waits for all characters to spawn before applying quality settings.
	/// Tilt and zoom come from PlayerPrefs with defaults 45 and 15; a saved zoom of 20 puts
	/// fightcam at local (0,0,-20).
	/// </summary>
	public IEnumerator initializeBattle(PRIVIVAN.Model.BattleState bs, BattleController _bc)
    {
        Debug.Log("BAV Checkpoint 0");
        if(!isDebug) {
            bc = _bc;
            foreach (Camera mcam in camlist) {
                if (mcam.tag == "ActionCam") {
                    actioncam = mcam;
                } else {
                    mcam.gameObject.SetActive(true);
                }
            }
            yield return StartCoroutine(initVisualCharacters(bs));
            updateQuality();
        }

        Debug.Log("BAV Checkpoint 1");
        float tilt = PlayerPrefs.GetFloat("Arena_Last_Tilt", 45f);
        float zoom = PlayerPrefs.GetFloat("Arena_Last_Zoom", 15f);
        Debug.Log("BAV Checkpoint 2");
        Quaternion origcamrot = maincamLookat.localRotation;
        // Only the x angle is replaced, so the current heading is kept.
        origcamrot.eulerAngles = new Vector3(tilt, origcamrot.eulerAngles.y, origcamrot.eulerAngles.z);
        maincamLookat.localRotation = origcamrot;
        Debug.Log("BAV Checkpoint 3");
        bc.fightcam.transform.localPosition = Vector3.back * zoom;
        // Keeps the scroll target in step with the restored distance, so the next scroll starts
        // from it and not from the initial 5.
        zpostarget = zoom;
        Debug.Log("BAV Checkpoint 4");
        // Walls are gathered here and updateCamAngle runs once, so each wall picks its element for
        // the restored heading.
        wb = GetComponentsInChildren<WallBehaviour>();
        updateCamAngle();
    }
    /// <summary>
    /// Does nothing unless bc.actioncam is set. The action camera starts at fightcam's pose so the
    /// switch has no visible jump, and SmoothFollowCS then follows target. Resetting timestarted
    /// restarts the slow-motion ramp in Update.
    /// </summary>
    public void activateFollowCam(Transform target)
    {
        if(!bc.actioncam) return;
        actioncam.gameObject.SetActive(true);
        actioncam.transform.position = bc.fightcam.transform.position;
        actioncam.transform.rotation = bc.fightcam.transform.rotation;
        bc.fightcam.SetActive(false);
        SmoothFollowCS sfc = actioncam.GetComponent<SmoothFollowCS>();
        sfc.enabled = true;
        sfc.target = target;
        timestarted = Time.realtimeSinceStartup;
    }
    /// <summary>
    /// target is in arena-local coordinates and is turned into a world point for LookAt in Update.
    /// SmoothFollowCS is disabled so ControlActionCam alone moves the camera.
    /// </summary>
    public void activateActionCam(Vector3 target, Vector3 pos)
    {
        if(!bc.actioncam) return;
        actioncam.gameObject.SetActive(true);
        SmoothFollowCS sfc = actioncam.GetComponent<SmoothFollowCS>();
        sfc.enabled = false;
        actioncam.transform.position = bc.fightcam.transform.position;
        actioncam.transform.rotation = bc.fightcam.transform.rotation;
        bc.fightcam.SetActive(false);
        camtgt = transform.TransformPoint(target);
        timestarted = Time.realtimeSinceStartup;
        StartCoroutine(ControlActionCam(pos, camtgt));
    }
    /// <summary>
    /// Tweens the camera toward pos over 0.5 s and waits 0.5 s of real time, so slowed timeScale
    /// does not stretch the wait. It then orbits camtgt around world up until the camera is
    /// deactivated.
    /// </summary>
    IEnumerator ControlActionCam(Vector3 pos, Vector3 camtgt){
        TweenPosition.Begin(actioncam.gameObject, 0.5f, pos);
        float dtout = Time.realtimeSinceStartup+0.5f;
        while(dtout > Time.realtimeSinceStartup){
            yield return new WaitForEndOfFrame();
        }
        
        while(actioncam.gameObject.activeSelf){
             // deltaTime is scaled, so the orbit slows with timeScale: at 0.7 it turns 56 degrees
             // per real second.
             actioncam.transform.RotateAround(camtgt, Vector3.up, 80 * Time.deltaTime);
             yield return new WaitForEndOfFrame();
        }
    }
    /// <summary>
    /// Passes the pivot heading (0 to 360 degrees) to every wall in wb.
    /// </summary>
    private void updateCamAngle(){
        float cam_curr_hor_angle = maincamLookat.localRotation.eulerAngles.y;
        foreach (WallBehaviour item in wb)
        {
            item.updateUsedWallElement(cam_curr_hor_angle);
        }
    }
    /// <summary>
    /// Resetting timeScale to 1 undoes the slow-motion ramp Update applied.
    /// </summary>
    public void deactivateActionCam()
    {
        actioncam.gameObject.SetActive(false);
        bc.fightcam.SetActive(true);
        Time.timeScale = 1;
    }
    // this method overwrites most of the preset field in the scene to write visibility checks into each tile
	public void initBoard(PRIVIVAN.Model.BattleState bs){
        // Each tile view gets a back-reference to this view, shows rays only in debug, and runs
        // its obstacle check before its tile is collected.
        MiniTileView[] myTileViews = tileparent.GetComponentsInChildren<MiniTileView>();
        Tile[] myTiles = new Tile[myTileViews.Length];
        for (int i = 0; i < myTileViews.Length; i++)
        {
            myTiles[i] = myTileViews[i].tile;
            myTileViews[i].bav = this;
            myTileViews[i].showRays = isDebug;
            myTileViews[i].checkObstacle(); // only needed for setup
        }
        // only exe this if in non-debug mode
        if (!isDebug) {
            // Neighbours are resolved against bs.board, so the board must be built from the tiles
            // first.
            bs.initializeBoard(myTiles);
            foreach (Tile t in myTiles)
            {
                t.FindNeighbours(bs.board);
            }
            // The inspector arrays are copied into new lists rather than assigned.
            bs.startposRadius = startZoneSize;
            bs.startposition = new List<Point>();
            bs.startposition.AddRange(startZoneCenter);
            bs.escape = new List<Point>();
            bs.escape.AddRange(escapeField);
        }
		// Disables every collider under the arena except terrain colliders, triggers, character
		// controllers, walls and colliders on the Default layer.
		Collider[] colliders = GetComponentsInChildren<Collider>();
		int defaultlay = LayerMask.NameToLayer("Default");
		foreach (Collider c in colliders) {
			if(c is TerrainCollider) continue;
			if(c.isTrigger) continue;
			if(c is CharacterController) continue;
			if(c.gameObject.GetComponent<WallBehaviour>()!=null) continue;
			if(c.gameObject.layer == defaultlay) continue;
			c.enabled=false;
		}	
	}
    //This is called when spawning an enemy or the player
    public delegate void SpawnCharacterFinalizeDelegate(BattleCharBehaviour spawnedBattleCharBehaviour);
        
    /// <summary>
    /// Lowers the pending-bundle counter that initVisualCharacters waits on, and sets up the HUD
    /// for the spawned character.
    /// </summary>
    private void InitVisualFinalize(BattleCharBehaviour bcb) {
        bundlecount--;
        bc.InitCombatHUD(bcb.data);
    }
    /// <summary>
    /// Number of bundled spawns still running; each InitVisualFinalize call lowers it by one.
    /// </summary>
    int bundlecount = 0;
	/// <summary>
	/// Characters already in bc.forvisual are skipped. Bundled ones load in parallel coroutines
	/// that call InitVisualFinalize when done. Local ones spawn at once, with
	/// SpawnNewCharacterLocal setting up the HUD itself. With three bundled characters the counter
	/// goes to 3 and the loop waits until all three finalize calls bring it to 0.
	/// </summary>
	public IEnumerator initVisualCharacters(PRIVIVAN.Model.BattleState bs) {
        bundlecount = 0;
        foreach(BattleCharacter bchar in bs.chars) {
			// skip if already initialized
			if(bc.forvisual.ContainsKey(bchar.uniqueid))continue;
            if (CharacterIsBundled(bchar))
            {
                Debug.Log("Loading Bundled Character for "+bchar.chara.shortname+", vischar " + bchar.visualCharResource);
                bundlecount++;

				StartCoroutine(SpawnNewCharacterBundled(bs, bchar, false, false, this.InitVisualFinalize));
			}else 
			{
				this.SpawnNewCharacterLocal(bs, bchar, false, false, null);
			}
		}
        // hold execution until all resources are loaded
        while (bundlecount > 0)
        {
            yield return new WaitForEndOfFrame();
        }
        // needs to be done in a coroutine, because order of Start calls from multiple gameobjects is not fixed
		StartCoroutine(reinitHighlight(bs));
	}
    /// <summary>
    /// Only the segment after the last '/' is looked up, e.g. "battle/barbarian_accessory" checks
    /// "barbarian_accessory".
    /// </summary>
    public bool CharacterIsBundled(PRIVIVAN.Model.BattleCharacter bchar)
    {
        string lastPart = KGFUtility.GetLastPart(bchar.visualCharResource, '/');
        return PRIVIVAN.Model.ContentInfoLoader.Instance.IsAssetInAssetBundle(lastPart, PRIVIVAN.Model.AssetType.Battle);
        
    }
    /// <summary>
    /// Loads the prefab from Resources and falls back to the barbarian prefab if loading fails. It
    /// then sets up the HUD and invokes finalizeSpawn when one is given.
    /// </summary>
    public void SpawnNewCharacterLocal(PRIVIVAN.Model.BattleState bs, PRIVIVAN.Model.BattleCharacter bchar, 
        bool startinvisible, bool inithighlight, SpawnCharacterFinalizeDelegate finalizeSpawn)
    {
        GameObject vischarprefab = Resources.Load(bchar.visualCharResource) as GameObject;
        if (vischarprefab == null)
        {
            Debug.LogError("Failed Loading resource " + bchar.visualCharResource + ", falling back to barbarian");
            vischarprefab = Resources.Load("battle/barbarian_accessory", typeof(GameObject)) as GameObject;
        }
      BattleCharBehaviour bcb = SpawnCharacterExecute(vischarprefab, bs,  bchar, startinvisible, inithighlight);
      bc.InitCombatHUD(bchar);
      if (finalizeSpawn != null)
            finalizeSpawn(bcb);
    }
    /// <summary>
    /// When the asset is in a bundle, waits for MCP.mInst to load that bundle and takes the prefab
    /// from TempAssetBundle before spawning and calling finalizeSpawn.
    /// </summary>
    public IEnumerator SpawnNewCharacterBundled(PRIVIVAN.Model.BattleState bs, PRIVIVAN.Model.BattleCharacter bchar, 
        bool startinvisible, bool inithighlight, SpawnCharacterFinalizeDelegate finalizeSpawn)
    {
        GameObject vischarprefab = null; 
        string resname = bchar.visualCharResource;
        string lastPart = KGFUtility.GetLastPart(resname, '/');
        log.DebugJG("SpawnNewCharacter(resname: " + resname + ")");
        if (PRIVIVAN.Model.ContentInfoLoader.Instance.IsAssetInAssetBundle(lastPart, PRIVIVAN.Model.AssetType.Battle))
        {
            log.DebugJG("Loading asset from assetbundle started.");
            yield return StartCoroutine(MCP.mInst.LoadAssetBundleForAsset(lastPart, PRIVIVAN.Model.AssetType.Battle));
            vischarprefab = MCP.mInst.TempAssetBundle.Load(lastPart) as GameObject;
            log.DebugJG("Loading asset from assetbundle finished.");
        }
		BattleCharBehaviour bcb = SpawnCharacterExecute(vischarprefab, bs,  bchar, startinvisible, inithighlight);
        if (finalizeSpawn != null)
            finalizeSpawn(bcb);
        
    }

    /// <summary>
    /// Places the instance at board X as x and board Y as z, one unit per tile, and registers it in
    /// bc.forvisual under its unique id. Highlighting and hiding are optional for spawns made after
    /// setup.
    /// </summary>
    private BattleCharBehaviour SpawnCharacterExecute(GameObject vischarprefab, PRIVIVAN.Model.BattleState bs, 
        PRIVIVAN.Model.BattleCharacter bchar, bool startinvisible, bool inithighlight)
    {
        GameObject vischarobject = (GameObject)Instantiate(vischarprefab,
            new Vector3(bchar.position.X * 1.0f, 0, bchar.position.Y * 1.0f), Quaternion.identity);
        // Setting parent keeps the world position, so x and z stay at the tile coordinates while y
        // is replaced in local space below.
        vischarobject.transform.parent = charparent.transform;
        if (bchar.isnpc)
            vischarobject.name = "NPC " + bchar.chara.shortname + "(" + bchar.visualCharResource + ")";
        else
            vischarobject.name = "P " + bchar.chara.shortname;
        Vector3 lpos = vischarobject.transform.localPosition;
        // Stands the model 0.03 above the tile elevation, e.g. elevation 1.5 gives local y 1.53.
        lpos.y = bs.board[bchar.position].elevation + 0.03f;
        vischarobject.transform.localPosition = lpos;
        BattleCharBehaviour visbchar = vischarobject.GetComponent<BattleCharBehaviour>();
        visbchar.Initialize(bchar, bc, transform);
        if (bc != null) {
            bc.forvisual.Add(bchar.uniqueid, visbchar);
        }
        if (inithighlight)
            visbchar.syncHighlighting();
        if (startinvisible)
            visbchar.gameObject.SetActive(false);
        return visbchar;
    }
	/// <summary>
	/// Finds the first model whose data is this character and refreshes its equipment; if none
	/// matches, nothing happens.
	/// </summary>
	public void UpdateCharacterEquip(BattleCharacter bchar) {
		BattleCharBehaviour[] chars = charparent.GetComponentsInChildren<BattleCharBehaviour>();
		foreach (BattleCharBehaviour ch in chars) {
			if(ch.data == bchar) {
				ch.setEquipment();
				break;
			}
		}
	}
	/// <summary>
	/// Waits two frames, then syncs highlighting for every character and marks the one equal to
	/// bs.curChar as current.
	/// </summary>
	private IEnumerator reinitHighlight(PRIVIVAN.Model.BattleState bs){
        // to ensure highlighting happens after bcb and pin initialization
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        foreach (BattleCharacter chara in bs.chars) {
			BattleCharBehaviour vis = bc.forvisual[chara.uniqueid];// visualization of character
            vis.syncHighlighting();
            if(chara.Equals(bs.curChar))vis.iscurrent = true;
		}
	}
    private Camera[] camlist;
    
    // returns true if the rotation is capped
    private bool doTilt(float delta){
        Quaternion q = maincamLookat.localRotation;
        q.eulerAngles += Vector3.left * delta;
        bool cap=false;
        if(q.eulerAngles.x > tiltmax){
            q.eulerAngles = new Vector3(tiltmax, q.eulerAngles.y, q.eulerAngles.z);
            cap=true;
        }
        if(q.eulerAngles.x < tiltmin){
            q.eulerAngles = new Vector3(tiltmin, q.eulerAngles.y, q.eulerAngles.z);
            cap=true;
        }
        maincamLookat.localRotation = q;
        return cap;
    }
    /// <summary>
    /// Adds delta degrees to the heading with no limit.
    /// </summary>
    private void doRotate(float delta){
        Quaternion q = maincamLookat.localRotation;
        q.eulerAngles += Vector3.up * delta;
        maincamLookat.localRotation = q;
    }
    /// <summary>
    /// Tilt speed is rewritten from its axis every frame, so releasing the key stops it. Rotation
    /// keys only apply while no rotate button is held, and decstart is renewed while a key is down,
    /// so after release Update ramps from the last speed to 0. Move axes pan 25 units of input per
    /// frame.
    /// </summary>
    private void handleKeyboardInput(){
        // tilt input with delta time
        float keytilt = Input.GetAxis("Arena_Tilt");
            tiltspeed_keyboard = 40f * keytilt;
        // rotate input with acceleration
        if(!pressedrotplus && !pressedrotminus){
            rotspeed = 3f*Input.GetAxis("Arena_Rotate");
            rotinc = rotspeed;
            if(Input.GetAxis("Arena_Rotate")!=0)
                decstart = Time.realtimeSinceStartup;
        }
        // move
        Vector2 delta = Vector2.zero;
        delta.x += 25f*Input.GetAxis("Arena_Move_LR");
        delta.y += 25f*Input.GetAxis("Arena_Move_UD");
        if(delta!=Vector2.zero){
            movePosition(delta);
        }
        // zoom
        if(msw==0){
            // Update multiplies this by 25, so a full axis value changes the zoom target by 2.5.
            msw = 0.1f*Input.GetAxis("Arena_Zoom");
        }
    }
    /// <summary>
    /// Per-frame zoom step while a zoom button is held: -0.1 in, +0.1 out.
    /// </summary>
    float zoomingamount=0f;
	/// <summary>
	/// Writes the dev label, ramps timeScale toward actioncamTimefactor while the action camera is
	/// active and aims it at camtgt. Unless a focus tween is running, it then applies the rotation
	/// ramp, tilt speeds, scroll zoom and button zoom.
	/// </summary>
	void Update () {
        handleKeyboardInput();
        string devtext = "Looking at: "+maincamLookat.localPosition.ToString()
            +"\nRottgt: "+rottgt
			+"\nAnim "+animating
            +" dragging "+dragging;
        if(ctile!=null) devtext+= "\nCTile: "+ctile;

        if(MCP.mInst!=null)
        	MCP.mInst.devInfoLabel.text = devtext;
        if (actioncam!=null) {
            // Lerp clamps its factor at 1, so after two seconds timeScale stays at the factor; at
            // one second with 0.7 it is 0.85.
            if (actioncam.gameObject.activeInHierarchy && Time.timeScale != actioncamTimefactor){
                Time.timeScale = Mathf.Lerp(1, actioncamTimefactor, (Time.realtimeSinceStartup - timestarted)/2f);
            }
            actioncam.transform.LookAt(camtgt);
        }
        if (animating) {
            return;
        }
        // rotation handling
        if(pressedrotplus || pressedrotminus){
            // Held button: ramps from the speed at press to plus or minus 3 over 0.5 s, e.g. from
            // 0 it reaches 1.5 after 0.25 s.
            rotspeed = Mathf.Lerp(rotinc, rottgt, (Time.realtimeSinceStartup-incstart)/0.5f);
        }else if(Mathf.Abs(rotspeed)>0){
            // Released: ramps from the speed at release to 0 over 0.25 s.
            rotspeed = Mathf.Lerp(rotinc, 0, (Time.realtimeSinceStartup-decstart)/0.25f);
        }
        if(rotspeed!=0){
            doRotate(rotspeed);
            updateCamAngle();
        }
        // tilt handling
        if(tiltspeed_keyboard!=0 && doTilt(tiltspeed_keyboard*Time.deltaTime)){
            tiltspeed_keyboard=0;
        }
        if(tiltspeed_button!=0 && doTilt(tiltspeed_button*Time.deltaTime)){
            tiltspeed_button=0;
        }        // zoom handling
		if(msw!=0){
            // Positive scroll shortens the distance: 15 with msw 0.1 becomes 12.5, kept within 12
            // to 30, and is tweened over 0.3 s.
            zpostarget = Mathf.Clamp(zpostarget -msw*25f, maxzoomin, maxzoomout);
            TweenPosition.Begin(bc.fightcam, 0.3f, Vector3.back*this.zpostarget);
            msw=0;
        }
        if(zoomingamount!=0){
            // Button zoom moves the camera directly each frame; once the clamp stops any change
            // the step is reset to 0.
            this.zpostarget = Mathf.Clamp(-bc.fightcam.transform.localPosition.z + zoomingamount, maxzoomin, maxzoomout);
            if (zpostarget != -bc.fightcam.transform.localPosition.z) {
				bc.fightcam.transform.localPosition = Vector3.back * this.zpostarget;
			} else {
                zoomingamount=0;
            }
        }

		// The Pause key pauses the editor.
		if(Input.GetKeyDown(KeyCode.Pause)){
			Debug.Break();
		}
	}

   // used by NGUI
    public void DirectRotate(float delta) {
        doRotate(delta*3f);
        updateCamAngle();
    }
    public void OnTileClick(Tile globaltile){
        // Clicks are ignored while dragging, so releasing a pan does not select a tile.
        if(bc!=null && !dragging)
            bc.OnTileClick(globaltile);
    }
    public void OnTileTooltip(Tile globaltile, bool show){
        if (bc != null) {
            // Hiding is always forwarded; showing only when not dragging.
            if(!dragging || !show)
                bc.OnTileTooltip(globaltile, show);
        }
    }
    public void OnTileHover(Tile globaltile, bool isIn){
        if (bc != null && !dragging) {
            bc.OnTileHover(globaltile, isIn);
            
        }
		// ctile is tracked even while dragging.
		if(isIn){
			ctile = new Point(globaltile.X, globaltile.Y);
		}else{
			ctile = null;
		}
    }
    public void OnScroll(float delta) {
        this.msw = delta;
    }
    public void OnZoom(bool isIn, bool isDown) {
        if (isDown) {
            zoomingamount = isIn ? -0.1f : 0.1f;
        } else {
            zoomingamount=0;
        }
    }
    /// <summary>
    /// Left aims for +3, right for -3, each ramping from the current speed. A release only stops
    /// rotation if it matches the held direction.
    /// </summary>
    public void OnRotate (bool isLeft, bool isdown) {
        if (isdown) {
            if(isLeft){
                pressedrotplus=true;
                pressedrotminus=false;
                rottgt = 3.0f;
                rotinc = rotspeed;
                incstart = Time.realtimeSinceStartup;
            }else{
                pressedrotplus=false;
                pressedrotminus=true;
                rottgt = -3.0f;
                rotinc = rotspeed;
                incstart = Time.realtimeSinceStartup;
            }
        }else{
            if(isLeft && pressedrotplus){
                pressedrotplus=false;
                rotinc = rotspeed;
                decstart = Time.realtimeSinceStartup;
            }else if(!isLeft && pressedrotminus){
                pressedrotminus=false;
                rotinc = rotspeed;
                decstart = Time.realtimeSinceStartup;
            }
        }
    }
    /// <summary>
    /// Up gives -40, which doTilt turns into a growing x angle.
    /// </summary>
    public void OnTilt (bool isUp, bool isDown) {
        if (isDown) {
            tiltspeed_button = 40f;
            if (isUp) {
                tiltspeed_button *= -1;
            }
        } else {
            tiltspeed_button=0;
        }
    }
    
    public void OnPress(bool isDown) {
        if(!isDown) OnDragEnd();
    }
    public void OnDragEnd() {
        dragging=false;
    }
    /// <summary>
    /// NGUI touch id -2 is the right mouse button, which rotates: 30 pixels become 2 and then 6
    /// degrees. Other drags pan.
    /// </summary>
    public void OnDrag (Vector2 delta) {
        if(UICamera.currentTouchID != -2)
            OnDragPosition(delta);
        else
            DirectRotate(delta.x/15f);
    }
    private void movePosition (Vector2 delta) {
        // Pan speed grows with zoom: at distance 14 the factor is 4, so 100 pixels move the pivot
        // 2 units. Rotating by the heading keeps panning aligned with the screen.
        float mouselfact = -bc.fightcam.transform.localPosition.z/7f*2f;
		Vector3 tg = new Vector3(delta.x / -200f*mouselfact, 0, delta.y / -200f*mouselfact);
        Quaternion trans = Quaternion.Euler(0,maincamLookat.localRotation.eulerAngles.y, 0);
        tg = trans * tg;
        maincamLookat.localPosition += tg;
    }
    public void OnDragPosition (Vector2 delta) {
		dragging=true;
        movePosition(delta);
    }
    /// <summary>
    /// Ignored while dragging, rotating (rotinc non-zero) or already animating. Tweens the pivot to
    /// the tile over 0.5 s, and the finish callback clears animating.
    /// </summary>
    public void focusCameraOnField(Point coordinates){
    	if(dragging || rotinc!=0 || animating) return;
    	animating = true;
		Vector3 tg = new Vector3(coordinates.X, 0, coordinates.Y);
		Vector3 diff = tg - maincamLookat.localPosition;
		TweenPosition tp = TweenPosition.Begin(maincamLookat.gameObject, 0.5f, maincamLookat.localPosition+diff);
		tp.onFinished = (tween)=>{animating=false;};
    }

    // draws and undraws the path with decals
    public void DrawPath(IEnumerable<Tile> path, Tile origin, int maxbp){
        undrawPath();
        if(path is Path<Tile>){
            Path<Tile> p = path as Path<Tile>;
	        
            pathparent = new GameObject().transform;
            pathparent.name="pp cost "+p.TotalCost;
            pathparent.parent = this.pathholder;
            pathparent.localPosition = Vector3.zero;
            pathparent.localScale = Vector3.one;
	        m_TerrainToDecalsMatrix = decalsobj.transform.worldToLocalMatrix * Matrix4x4.TRS(terr.transform.position,
	            Quaternion.identity, Vector3.one);
	        do{
	            Tile last = p.LastStep;
	            if(last.X == origin.X && last.Y == origin.Y)break;
	            // get correct elevation
	            Transform tform = this.tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}", last.X, last.Y));
	            
	            GameObject dp = (GameObject)GameObject.Instantiate(pathmarker);
	            dp.SetActive(true);
	            KGFUtility.SetChildrenActiveRecursively(dp, true);
	            dp.transform.parent = pathparent;
	            // Collider children are named by two-digit coordinates, e.g. (3,12) is
	            // "coll_03_12"; the marker sits 0.2 above that collider.
	            dp.transform.localPosition = new Vector3(last.X, tform.localPosition.y+0.2f, last.Y);
	            DS_DecalProjector dproj = dp.GetComponent<DS_DecalProjector>();
                dproj.uv1RectangleIndex = (p.TotalCost>maxbp)?1:2;
	            WrappedDecalProjector wdproj = new WrappedDecalProjector(dproj);
	            // Each marker's projector is projected onto the terrain, cut against its planes
	            // and offset before the next step is added.
	            decalsm.AddProjector(wdproj);
	            decalsm.Add(terr, m_TerrainToDecalsMatrix);
	            decalsmc.CutDecalsPlanes(decalsm);
	            decalsm.OffsetActiveProjectorVertices();
	            p = p.PreviousSteps;
	            
	        }while(p!=null);
	        decalsobj.UpdateDecalsMeshes(decalsm);
        }
	}
    /// <summary>
    /// Decals are cleared only when a path parent exists, but the mesh is always pushed and the
    /// line renderer always hidden.
    /// </summary>
    public void undrawPath(){
    	if(pathparent!=null){
 			decalsm.ClearAll();
        	GameObject.Destroy(pathparent.gameObject);
        }
        decalsobj.UpdateDecalsMeshes(decalsm);
		lineren.gameObject.SetActive(false);
	}
    /// <summary>
    /// Marks the steps like DrawPath, using rectangle 3 when blocked and 2 otherwise, then draws a
    /// line one unit above the tiles from origin toward finaldest. When blocked, the line only
    /// reaches the tile at lt.LocationStraight.
    /// </summary>
    public void DrawLOS(IEnumerable<Tile> path, Point origin, Point finaldest, bool isBlocked){
        undrawPath();
        if(path is Path<Tile>){
            Path<Tile> p = path as Path<Tile>;
	        
            pathparent = new GameObject().transform;
            pathparent.name="LOS steps "+p.TotalCost;
            pathparent.parent = this.pathholder;
            pathparent.localPosition = Vector3.zero;
            pathparent.localScale = Vector3.one;
            Tile lt = p.LastStep;
            
	        m_TerrainToDecalsMatrix = decalsobj.transform.worldToLocalMatrix * Matrix4x4.TRS(terr.transform.position,
	            Quaternion.identity, Vector3.one);
	        do{
	            Tile last = p.LastStep;
	            if(last.X == origin.X && last.Y == origin.Y)break;
	            // get correct elevation
	            Transform tform = this.tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}", last.X, last.Y));
	            
	            GameObject dp = (GameObject)GameObject.Instantiate(pathmarker);
	            dp.SetActive(true);
	            KGFUtility.SetChildrenActiveRecursively(dp, true);
	            dp.transform.parent = pathparent;
	            dp.transform.localPosition = new Vector3(last.X, tform.localPosition.y+0.2f, last.Y);
	            DS_DecalProjector dproj = dp.GetComponent<DS_DecalProjector>();
                dproj.uv1RectangleIndex = isBlocked?3:2;
	            WrappedDecalProjector wdproj = new WrappedDecalProjector(dproj);
	            decalsm.AddProjector(wdproj);
	            decalsm.Add(terr, m_TerrainToDecalsMatrix);
	            decalsmc.CutDecalsPlanes(decalsm);
	            decalsm.OffsetActiveProjectorVertices();
	            p = p.PreviousSteps;
	            
	        }while(p!=null);
	        decalsobj.UpdateDecalsMeshes(decalsm);
	        // pointing line renderer
	        Transform tform2 = this.tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}", finaldest.X, finaldest.Y));
            Vector3 ddest = new Vector3(finaldest.X, tform2.localPosition.y+1.0f, finaldest.Y);
	        tform2 = this.tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}", origin.X, origin.Y));
            Vector3 dorig = new Vector3(origin.X, tform2.localPosition.y+1.0f, origin.Y);
            
            Vector3 diffvec = ddest-dorig;
            float dist = diffvec.magnitude;
            if(isBlocked){
                tform2 = this.tileparent.transform.Find(string.Format("coll_{0:d2}_{1:d2}", lt.LocationStraight.X, lt.LocationStraight.Y));
                Vector3 dbest = tform2.localPosition+Vector3.up-dorig;
                dist = dbest.magnitude;
            }
            diffvec.Normalize();
            // The line is cut into whole segments: a length of 5.5 gives 5 segments of 1.1 and 6
            // vertices.
            diffvec *= (dist/Mathf.Floor(dist));
            int verticelc = Mathf.FloorToInt(dist);
            lineren.SetVertexCount(verticelc+1);
            for (int i = 0; i < verticelc; i++) {
                lineren.SetPosition(i, dorig);
                dorig += diffvec;
            }
            lineren.SetPosition(verticelc, dorig);
            lineren.gameObject.SetActive(true);
            lineren.GetComponent<HighlightableObject>().ConstantOnImmediate(Color.green);

        }
    }
    /// <summary>
    /// Only with showZones set, draws start zones in cyan and escape tiles in magenta, offset from
    /// the arena's world position.
    /// </summary>
    private void OnDrawGizmos(){
        if(showZones){
            Gizmos.color = new Color(Color.cyan.r, Color.cyan.g, Color.cyan.b, 0.3f);
            foreach (Point point in startZoneCenter) {
                Gizmos.DrawCube(new Vector3(transform.position.x+point.X, transform.position.y, transform.position.z+point.Y), new Vector3(1+startZoneSize*2, 0.2f, 1+startZoneSize*2));
            }
            Gizmos.color = new Color(Color.magenta.r, Color.magenta.g, Color.magenta.b, 0.3f);
            foreach(Point point in escapeField){
                Gizmos.DrawCube(new Vector3(transform.position.x+point.X, transform.position.y, transform.position.z+point.Y), new Vector3(1, 0.3f, 1));
            }
        }
    }
    /// <summary>
    /// Reads the "graphic_effects" bitmask (default 127) and enables each camera effect whose bit
    /// is set. A missing effect component throws inside its own try, so the remaining effects are
    /// still set.
    /// </summary>
    public void updateQuality () {
		GameObject cam = bc.fightcam;
		int gfx = PlayerPrefs.GetInt("graphic_effects", 127);
		try{
			cam.GetComponent<AntialiasingAsPostEffect>().enabled = (gfx & SettingsScreen.GraphicSettings2.fsaa) > 0;
		}catch(Exception){}
		try{
			cam.GetComponent<SSAOEffect>().enabled = (gfx & SettingsScreen.GraphicSettings2.ssao) > 0;
		}catch(Exception){}
		try{
			cam.GetComponent<DepthOfFieldScatter>().enabled = (gfx & SettingsScreen.GraphicSettings2.dof) > 0;
		}catch(Exception){}
		try{
			cam.GetComponent<Bloom>().enabled = (gfx & SettingsScreen.GraphicSettings2.bloom) > 0;
		}catch(Exception){}
	    bc.updateOptions(false);		
	}
}
