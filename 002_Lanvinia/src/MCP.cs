/*
 * Acts as the persistent master controller of the game. One instance, stored in mInst by Awake,
 * survives scene loads and owns the party in cp, the current location view, the loading screen and
 * the HUD panel visibility. Start wires callbacks for the model library, and initGameCoroutine
 * then loads settings, XML definitions and a saved game. LoadGameCoroutine continues either into
 * LoadLocationCoroutine, which loads a town or dungeon and ends in initTown or initDungeon and
 * then finalizeLoading, or into the travel map through LoadMap. Inside scenes and battles load
 * additively on top of a location, and resetController closes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;

using UnityEngine;

using ManagedSteam;
using ManagedSteam.SteamTypes;

using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// Awake overwrites mInst, so if a scene held a second MCP it would take over every static accessor
/// that goes through mInst.
/// </summary>
public class MCP : MonoBehaviour {
    /// <summary>
    /// Used by the asset bundle loaders below, for their DebugJG and Error messages.
    /// </summary>
    private Logger log = new Logger(typeof(MCP));
    #region Singleton Instance
        /// <summary>
        /// Set in Awake and read by nearly every static helper here (loading screen, battle start,
        /// inside scenes). Those helpers dereference it directly, so they fail if called before
        /// Awake has run.
        /// </summary>
        public static MCP mInst;

    #endregion Singleton Instance

    #region Constants
        /// <summary>
        /// setActiveUI only compares members and never reads these numbers. Because main is 0,
        /// lastShownUI and currentUI both start as main until the first real change.
        /// </summary>
        public enum UIType {
            main      = 0,
            character = 1,
            combat    = 2,
            travelmap = 3,
            openaircamp= 4, //a bit special
            roofedcamp = 5, //also a bit special
            none      = 6
        };

        /// <summary>
        /// Selects the VoiceoverSoundControl entry point in HandleVoiceover: dialog goes to
        /// HandleVODialogue, standard to HandleVoiceover, and any other value, here only direct, to
        /// HandleVoiceoverDirect.
        /// </summary>
        public enum VoiceoverType {
            standard,
            dialog,
            direct,
        }

        /// <summary>
        /// Parameterless callback type. It is used for OnTownLoadFinished and as the completion
        /// hook that ActivateInsideScene passes on to FinalizeLoadingSubscene.
        /// </summary>
        public delegate void loadDone();
    #endregion Constants

    #region member variables
        /// <summary>
        /// The current party.
        /// </summary>
        public static PRIVIVAN.Model.Party cp; //current party
    
        /// <summary>
        /// Locks the movement (freeze pc gameobject)
        /// </summary>
        public static bool _lockMovement;
        
        /// <summary>
        /// Locks the movement scene.
        /// </summary>
        private static bool _lockMovementScene;

        /// <summary>
        /// The currently loaded language version.
        /// </summary>
        private string loadingscreentex = "de";

        /// <summary>
        /// The active town, dungeon or travel-map view. initTown, initDungeon and startTravel
        /// replace it, and closeMap(false) destroys it and sets it to null, so code that runs after
        /// the map closes must not assume it exists.
        /// </summary>
        public LocationView currentLocation;
        public UILabel locationLabel;
        /// <summary>
        /// Inside-scene handler chosen by ActivateInsideScene and cleared to null by
        /// resetController. gameover hides its scene, and the quicksave and quickload checks test
        /// its type.
        /// </summary>
        public InsideSceneController currentControl;
        public GameObject UIBottom;
        public GameObject UITimeMinimap;
        public GameObject UICompass;
        public GameObject UICombat;
        public GameObject UIMap;
        public GameObject alwaysThereDeactivator;
        public DDCharacters UIChars;
        /// <summary>
        /// The previous distinct UI. setActiveUI moves currentUI here only when the requested type
        /// differs, so repeating the same call keeps the older history for setLastActiveUI and
        /// ShowCharacter(null).
        /// </summary>
        private UIType lastShownUI;
        private UIType currentUI;
        /// <summary>
        /// When true, initTown and initDungeon place the party at its saved cp.ap.loc instead of at
        /// an entrance. Both reset it to false after every attempt, so it only affects the location
        /// load that directly follows a game load.
        /// </summary>
        private bool usePartyLocationState;
        /// <summary>
        /// Not assigned anywhere in this class. If it is true, LoadGameCoroutine builds a random
        /// debug party instead of reading a save file.
        /// </summary>
        private bool nodeserialize;
        /// <summary>
        /// Adds log lines and extra frame waits during loading. It also makes LoadLocationCoroutine
        /// skip scene loading entirely and use whatever TownDungeon-tagged object already exists.
        /// </summary>
        public bool extraDebugMode;
        public GameObject currentParty;
        public Transform currentPartyTrans;
        public GameObject weatherstuff;
        public TimeController timeCont;
        public MultiPartyHandling mph;
        /// <summary>
        /// The last text passed to showLoadingScreen. updateLoadingProgress reuses it so the
        /// percentage line keeps naming what is being loaded.
        /// </summary>
        private string loadingWhat;
        /// <summary>
        /// Last movement vector of the travel-map view, captured in closeMap. findEntrySignpost
        /// reads its x and z to pick the town entrance on the side the party arrived from.
        /// </summary>
        private Vector3 lastMapMovement;
        public UICraftyImageButton lockRotationButton;
        public FootstepSoundControl footstepsc;
        public VoiceoverSoundControl voiceoversc;
        public MusicControl musicHD;
        public MusicControl musicLegacy;
        /// <summary>
        /// Mirrors the loading panel's state. Update ignores Escape while it is true, and
        /// FinalizeLoadingSubscene and LoadHouseSubscene use it to decide whether to hide the
        /// panel.
        /// </summary>
        private bool isLoadingScreenVisible;
        /// <summary>
        /// True from Awake, and again from each LoadGameCoroutine, until finalizeLoading or
        /// LoadMapCoroutine finishes. While it is set, Update returns at once, and
        /// LoadLocationCoroutine keeps cp.ISactive so a saved inside scene can be restored.
        /// </summary>
        private bool isLoadingGame;
        public static bool consumeClick;
        public static bool isDebugMode;
        /// <summary>
        /// Lets OnApplicationQuit pass without asking for confirmation. It is set just before the
        /// process is killed in extro, ExitGame and the confirmation callback.
        /// </summary>
        private bool reallyExit;
        /// <summary>
        /// Keeps gameover from running twice and blocks quicksave and quickload. SaveGame and
        /// LoadGameCoroutine clear it; gameover and extro set it.
        /// </summary>
        public static bool commencingGameover;
        /// <summary>
        /// Assigned in Start from the first camera found under this object, with occlusion culling
        /// turned off.
        /// </summary>
        public static Camera mainuicam;
        private string dbgFightArena;
        private string dbgDungeonSel;
        /// <summary>
        /// Debug jump targets, indexed by the DDDungeonChoice popup's selectionIndex, so the
        /// popup's item order must match these 18 entries one for one.
        /// </summary>
        private string[] dungeonList = new string[] {"dngship", "dngf046", "dngf051", "dngf061", "dngf076", "dngf094", "dngf100", "dngf108", "dngf126", "dngf129", "dngf131", "dngober", "dngprem", "dngthorwal", "dngfinal", "dwoods1", "dcrypt2", "dng_swafnir"};
        /// <summary>
        /// Name of the inside scene currently being loaded additively. ActivateInsideScene uses it
        /// to ignore a second request for the same scene, and LoadHouseSubscene clears it when that
        /// load ends or fails.
        /// </summary>
        private string lastLoadingSubscene = string.Empty;
    #endregion member variables

    #region Unity Inspector Fields: Insidescenes
        /// <summary>
        /// The inside scenes.
        /// </summary>
        public Dictionary<string, GameObject> insideScenes;
    
        /// <summary>
        /// The quest color.
        /// </summary>
        public Color questColor;

        /// <summary>
        /// The quest icon prefab.
        /// </summary>
        public GameObject questIconPrefab;

        /// <summary>
        /// The event icon prefab.
        /// </summary>
        public GameObject eventIconPrefab;

        /// <summary>
        /// The battle.
        /// </summary>
        public BattleController battle;

        /// <summary>
        /// The map controller.
        /// Global Map controller
        /// </summary>
        public MapController map;

        /// <summary>
        /// The mapsys.
        /// The kgf map system for showing the minimap
        /// </summary>
        public KGFMapSystem mapsys;
    
        /// <summary>
        /// The label loading UILabel.
        /// </summary>
        public UILabel lblLoading;

        /// <summary>
        /// The Texture Loading screen.
        /// </summary>
        public UITexture texLoading;

        /// <summary>
        /// The inside scene controllers
        /// </summary>
        public List<InsideSceneController> houseControl;

        /// <summary>
        /// The Party Camera (Town or Dungeon?)
        /// </summary>
        public Camera partycam;
    
        /// <summary>
        /// The bob camera, script which animates slight camera movements on walking.
        /// </summary>
        public BobCamera bcam;
    
        /// <summary>
        /// The Loading Screen GameObject.
        /// </summary>
        public UIPanel loadingScreen;
    
        /// <summary>
        /// The lbl version uilabel.
        /// </summary>
        public UILabel lblVersion;

        /// <summary>
        /// The developer label.
        /// </summary>
        public UILabel devLabel;

        /// <summary>
        /// The dev info label.
        /// </summary>
        public UILabel devInfoLabel;
    
        /// <summary>
        /// The dev panel.
        /// </summary>
        public UIPanel devPanel;
    #endregion Unity Inspector Fields
    
    #region Public Properties
    
        /// <summary>
        /// Gets the town cam.
        /// </summary>
        /// <value>The town cam.</value>
        public static Camera TownCam {
            // Walks the whole currentParty hierarchy on every access. findInChildren returns null
            // when no descendant is named TownCam, and reading .camera then throws.
            get {
                var go = MCP.findInChildren(MCP.mInst.currentParty, "TownCam", true);
                return go.camera;
            }
        }

        /// <summary>
        /// Gets the dungeon cam.
        /// </summary>
        /// <value>The dungeon cam.</value>
        public static Camera DungeonCam {
            // Same search as TownCam, for the dungeon camera; LoadLocationCoroutine switches
            // between the two.
            get {
                var go = MCP.findInChildren(MCP.mInst.currentParty, "DungeonCam", true);
                return go.camera;
            }
        }

    /// <summary>
    /// Not read or written anywhere in this class.
    /// </summary>
    public static string cscene = "town";
    
    /// <summary>
    /// Refreshed by updateMasterSettings from the triggerrunin preference; the default of 1 makes
    /// it true.
    /// </summary>
    public static bool buildingTriggerEnter = true;
    
    /// <summary>
    /// Raised near the end of finalizeLoading, and only when the loaded location is a TownView.
    /// Start adds a handler that calls loadComplete on the location current at raise time.
    /// </summary>
    public static event loadDone OnTownLoadFinished;
    
    #region NGUI binding properties
        /// <summary>
        /// Weather component of the current town. initTown takes it from TownView.usws and points
        /// its effect fields at children of weatherstuff.
        /// </summary>
        private UniStormWeatherSystem usws;
    #endregion
    
    /// <summary>
    /// Gets the active party leader.
    /// </summary>
    /// <value>The active party leader.</value>
    public static PlayerCharacter ActivePartyLeader {
        // The first character of cp.ap counts as the leader. A missing link anywhere in the chain,
        // or an empty character list, returns null instead of throwing.
        get {
            if(cp != null && cp.ap != null && cp.ap.character != null && cp.ap.character.Count > 0) {
                return cp.ap.character[0];
            }
            return null;
        }
    }
    
    /// <summary>
    /// Gets or sets the locking mode for keyboard/mouse input
    /// </summary>
    /// <value><c>true</c> if lock movement; otherwise, <c>false</c>.</value>
    public static bool lockMovement {
        get { return _lockMovement; }
        // Time stays paused while either lock is set, so clearing this flag resumes time only if
        // lockMovementScene is also false. Example: lockMovement=false with lockMovementScene=true
        // keeps timePaused true.
        set {
            _lockMovement = value;
            if(value || _lockMovementScene) {
                TimeController.timePaused = true;
            } else {
                TimeController.timePaused = false;
            }
        }
    }
    
    /// <summary>
    /// Gets or sets the scene locking mode
    /// </summary>
    /// <value><c>true</c> if lock movement scene; otherwise, <c>false</c>.</value>
    public static bool lockMovementScene {
        get { return _lockMovementScene; }
        // Pauses time the same way as lockMovement. In addition, while the scene lock is on, it
        // disables the UICamera on the current party camera, so clicks do not reach the 3D world
        // behind inside scenes or battles.
        set {
            _lockMovementScene = value;

            if(value || _lockMovement) {
                TimeController.timePaused = true;
            } else {
                TimeController.timePaused = false;
            }
            
            //special fix that disables the party camera ui camera when
            //shutting off movement, like in inside scenes
            if(mInst != null) {
                // partycam is switched between the town and dungeon cameras in
                // LoadLocationCoroutine, so this affects whichever one is current when the flag is
                // assigned.
                var uic = mInst.partycam.GetComponent<UICamera>();
                if(uic != null) {
                    uic.enabled = !_lockMovementScene;
                }
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="MCP"/> is on mac platform.
    /// </summary>
    /// <value><c>true</c> if is mac; otherwise, <c>false</c>.</value>
    public static bool IsMac {
        // Covers both the macOS player and the macOS editor. It enables extra inside-scene logging
        // and makes LoadLocationCoroutine skip Resources.UnloadUnusedAssets.
        get { return (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor);}
    }

    /// <summary>
    /// Gets a value indicating whether the party was loaded and is active.
    /// </summary>
    /// <value><c>true</c> if party ready; otherwise, <c>false</c>.</value>
    public static bool partyReady {
        // Used as the guard for the debug coordinate display in Update.
        get { return cp != null && cp.ap != null;}
    }

    /// <summary>
    /// Gets current game time in seconds
    /// </summary>
    /// <value>Current time.</value>
    public static float currentTime {
        // Unlike ActivePartyLeader, this and the two accessors below throw when cp is null. Start
        // hands them to MCPIF as time callbacks.
        get { return  cp.currentTime;}
    }
    
    /// <summary>
    /// Gets current long game time in seconds
    /// </summary>
    /// <value>Current time long.</value>
    public static long currentTimeL {
        get { return  cp.ctime.timestamplong;}
    }
    
    /// <summary>
    /// Gets current game time Clock
    /// </summary>
    /// <value>The cSTA.</value>
    public static DSATime cTime {
        get { return cp.ctime; }
    }
    #endregion

    #region Public Properties
        /// <summary>
        /// Changed only through MinimapEnabled. It is true when the loaded location has a map
        /// photo, and UpdateMinimapDisplay and toggleMinimapFullscreen both require it.
        /// </summary>
        public bool mapActive { get; private set; }
    
        public StatsController StatsController { get; set; }
    
        /// <summary>
        /// Treats the developer panel's active state as the debug flag, so it follows
        /// toggleDebugDisplay, not isDebugMode.
        /// </summary>
        public static bool debugging {
            get {
                //HACK NGUI Porting
                return MCP.mInst.devPanel.gameObject.activeSelf;
            }
        }
    
        /// <summary>
        /// Read-only view of isLoadingGame, which stays true until finalizeLoading or
        /// LoadMapCoroutine clears it.
        /// </summary>
        public bool loadingGame {
            get { return isLoadingGame; }
        }
    #endregion
    #region LoadGame Data Values
        /// <summary>
        /// When false, initTown skips all weather-system setup and leaves weatherstuff as it was.
        /// </summary>
        public bool uswsenabled = true;
        /// <summary>
        /// Default save name. LoadGameCoroutine replaces it with the file name from a LoadGameComm
        /// object, and SaveGame uses it when called without a name.
        /// </summary>
        public string loadGameName = "game";
        /// <summary>
        /// Copied into usePartyLocationState after a save file loads. False makes the party start
        /// at an entrance instead of at its saved position.
        /// </summary>
        public bool loadScene = true;
        /// <summary>
        /// Read from graphics_camsweep (default 1, so true) in updateMasterSettings. It turns on
        /// the full rotation pass in finalizeLoading.
        /// </summary>
        private bool doCamsweep = true;
    #endregion LoadGame Data Values
    
    #region Unity Callbacks
        
        /// <summary>
        /// Sets up what Start and the loading coroutines depend on: mInst, the cached party
        /// transform and an initialized StatsController. isLoadingGame starts true so Update
        /// ignores input until the first load completes.
        /// </summary>
        private void Awake() {
            MCP.mInst = this;
            this.isLoadingGame = true;
            this.currentPartyTrans = this.currentParty.transform;
            this.TempAssetBundle = null;
            this.StatsController = new StatsController();
            this.StatsController.Initialize();
        }
        
        private void Start() {
            // GameVersion.ver goes into the version label, and the startup log line marks whether
            // the Steam interface is present.
            this.lblVersion.text = GameVersion.ver;
            Debug.Log("STARTUP MCP VERSION " + this.lblVersion.text + ((Steamworks.SteamInterface != null) ? " Steam" :  " CE"));
            //disable loading screen now
            this.isLoadingScreenVisible = false;
        
            //Various GUI Dialogs on game init
            this.dbgDungeonSel = "dngship";
            this.dbgFightArena = "camp_1";

            //this is the main game object which
            //should live forever
            DontDestroyOnLoad(this.gameObject);
            // mapsys lives on its own GameObject, so it has to be kept across scene loads
            // separately from this one. ExitGame and extro later destroy both explicitly.
            DontDestroyOnLoad(this.mapsys.gameObject);
            // A fresh cache of loaded inside scenes, keyed by scene name without any "-" suffix.
            // LoadGameCoroutine and finalizeLoading clear it again.
            this.insideScenes = new Dictionary<string, GameObject>();
            hideLoadingScreen();

            //Set delegates to underlying dll interfaces
            MCPIF.getCurrentTime = delegate() {
                // MCPIF exposes these callbacks to code outside this class. Each reads cp or mInst
                // when called, not now, so they follow every later game load.
                return MCP.currentTime;
            };
            
            MCPIF.getCurrentTimeL = delegate() {
                return MCP.currentTimeL;
            };
            
            MCPIF.getCurrentParty = delegate () {
                return MCP.cp;
            };
            
            MCPIF.logMessageCB = delegate(string text) {
                Log(text); //General Log
            };
            
            MCPIF.logWarningCB = delegate(string text) {
                LogWarning(text);
            };
            
            MCPIF.logErrorCB = delegate(string text) {
                LogError(text);
            };
            
            MCPIF.logDiceCB = delegate(string text, ConsoleLogType logtype) {
                LogDiceroll(text, logtype);
            };
            
            MCPIF.loadCharpicTextureCB = delegate(string imagepath, PlayerCharacter target) {
                // Texture loading needs a coroutine, so the callback starts loadCharpicTexture on
                // this component instead of blocking the caller.
                StartCoroutine(loadCharpicTexture(imagepath, target));
            };
            
            // Bound as a method group, so MCPIF callers can pass doGameover=false to test for
            // death without triggering the game-over scene.
            MCPIF.checkPartyDeath = checkPartyDeath;
            
            MCPIF.showMessageCB = delegate(string text) {
                Messagebox.enqueueMessage(text);
            };
            
            MCPIF.needCharacterUpdateCB = delegate() {
                DDCharacters.updateCharacterView();
            };
            
            //show loading screen
            showLoadingScreen(string.Empty);
            
            // Once localization data is ready, the loading text is shown again in the current
            // language. Until then showLoadingScreen falls back to three dots.
            LanveLio.onLoaded = delegate() {
                showLoadingScreen(LanveLio.Loca("text_loading_game"));
            };
            
            //init
            cp = null;
            // Assigning through the properties also sets TimeController.timePaused to false and,
            // with mInst already set, enables the party camera's UICamera.
            lockMovement = false;
            lockMovementScene = false;
            
            // Hovering a map icon routes tooltip text through renderMapTooltip. Leaving an icon
            // calls it with an empty string, which hides the tooltip.
            mapsys.SetRenderToolTipMethod(renderMapTooltip);
            mapsys.EventMouseMapIconLeft += this.OnUndrawMapTooltip;
            // initGameCoroutine runs alongside the rest of Start. Its first frame waits let the
            // loading screen draw before any data is read.
            StartCoroutine(this.initGameCoroutine());

            //Small hack for loading game over the minimap at game startup
            lastMapMovement = Vector3.left;

            //detect in-editor run
            if(Application.isEditor) {
                // The editor always runs in debug mode. A built player needs the -debug
                // command-line switch, which gates the ToggleDebug key and lets QuickSave skip its
                // checks.
                MCP.isDebugMode = true;
            } else {
                //Mac OSX fix (Applying Settings for runInBackground)
                Application.runInBackground = PlayerPrefs.GetInt("app_runinbackground", Application.runInBackground ? 1 : 0) == 1;
                MCP.isDebugMode = Environment.CommandLine.Contains("-debug");
            }
            
            // Only currentLocation matters when the event fires; the handler calls loadComplete on
            // whatever view is current at that moment.
            OnTownLoadFinished += delegate() {
                if(MCP.mInst.currentLocation != null) {
                    MCP.mInst.currentLocation.loadComplete();
                }
            };

            // Takes the first camera among this object and its children.
            MCP.mainuicam = GetComponentInChildren<Camera>();
            MCP.mainuicam.useOcclusionCulling = false;
            
            // Voiceover events from the localization instance arrive through HandleVoiceoverEvent
            // and are played as the standard type.
            LanveLio.instance.HandleVoiceover += this.HandleVoiceoverEvent;
            
            // Restores the stored static-or-rotating minimap mode. lockRotationUpdate then syncs
            // the button and writes the same preference back.
            this.mapsys.SetModeStatic(PlayerPrefs.GetInt("mapsysstatic", 0) == 1);
            
            StartCoroutine(this.lockRotationUpdate());
        }
    #endregion Unity Callbacks
    
    #region Public Methods
    
    /// <summary>
    /// Checks if the party is dead.
    /// </summary>
    /// <returns><c>true</c>, if party is dead, <c>false</c> otherwise.</returns>
    /// <param name='doGameover'>
    /// Do gameover? Not to be done if CP is not the global party, and dead
    /// </param>
    public bool checkPartyDeath(bool doGameover = true) {
        // The party counts as dead when partyIsDead says so. Otherwise it is still dead unless
        // some party part has a positive activeCount; if none does, including when partypart is
        // empty, the code falls through to the same game-over path.
        if(MCP.cp.partyIsDead()) {
            if(doGameover) {
                MCP.mInst.gameover();
            }
            return true;
        } else {
            foreach(PartyPart pp in cp.partypart) {
                if(pp.activeCount > 0) {
                    return false;
                }
            }
        }
        
        if(doGameover) {
            MCP.mInst.gameover();
        }
        return true;
    }
    
    /// <summary>
    /// Executes the game over (Fall-back if party died)
    /// </summary>
    public void gameover(string exitdialog = "") {
        // A second call while the game-over scene is being set up or is shown returns here, until
        // SaveGame or LoadGameCoroutine clears the flag.
        if(commencingGameover)
            return;
        
        commencingGameover = true;
        
        Debug.Log("Executing game over");
        // The handler's own scene is hidden first. Any exception, for example from a missing ins
        // object, is ignored so the game-over scene still loads.
        if(currentControl != null) {
            try {
                NGUITools.SetActive(currentControl.ins.gameObject, false);
            } catch {
            }
        }

        // Sets the travel map controller's mode to "gameover" when the game ends on the map.
        if(currentLocation is MapView) {
            map.mapmode = "gameover";
        }
        
        // The game-over view is itself an inside scene, so the normal loader is reused. Once it is
        // open, the callback hides every HUD panel through UIType.none. Only when an exit dialog
        // key is given does a dialog appear, and closing it opens the load window.
        ActivateInsideSceneNoco("mood_desert", null, () => {
            setActiveUI(UIType.none);
            if(!string.IsNullOrEmpty(exitdialog)) {
                var gd = new GeneralDialog(exitdialog, MCP.cp.ap, (_) => {
                    //after gameover triggered, remind user to save/load
                    //to proceed, since it it not possible to use anything in
                    //this state (besides save/loading)
                    SaveLoadControl.showLoad(true);
                }, MCP.mInst.currentLocation);
        
                gd.StartAligned("1", true);
            }
        });
    }

    /// <summary>
    /// Executes extro process, resetting the party
    /// </summary>
    public void extro() {
        // Puts the party into a fixed post-ending state (clock, dungeon, position, journey, inside
        // scene and weather), saves it as afterfinal, then tears down the persistent objects while
        // the extro scene loads.
        commencingGameover = true;
        cp.ignoreTimeout = true;
        cp.ctime.timestamplong = 90374400L;
        MCP.cp.setDungeon("thorwal");
        MCP.cp.setLocation(new Vector3(-15.383f, 17.75155f, -38.373108f), 105.9533f);
        cp.journey = null;
        //remove item 181 from the party
        try {
            // Removes the party's entire count of item 181. Any exception from the inventory calls
            // is ignored so the ending continues.
            cp.ap.removeInventoryItem(181, cp.ap.getItemCount(181, true), true);
        } catch(Exception) {}
        cp.SanitizeParty();
        // Adds 5000 per character of cp.ap; for example, four characters receive 20000.
        cp.ap.changeWealth(cp.ap.character.Count * 5000);
        cp.ISactive = string.Empty;
        cp.ISid = string.Empty;
        cp.weather = null;
        //update achievement statistics
        StatsController.SetAchievementUnlocked("ACH_NO_ORCS");
        // The save runs before the level switch and the Destroy calls, while cp and the map data
        // still exist.
        SaveGame("afterfinal");
        var ao = Application.LoadLevelAsync("extro");
        Destroy(MCP.mInst.currentParty);
        Destroy(MCP.mInst.mapsys.gameObject);
        Destroy(MCP.mInst.gameObject);
        // A null operation means the level switch did not start. reallyExit is set so
        // OnApplicationQuit does not ask for confirmation, and outside the editor the process is
        // killed.
        if(ao == null) {
            //Mac-OSX fix workaround: force a quit
            MCP.mInst.reallyExit = true;
            if(!Application.isEditor) {
                var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                currentProcess.Kill();
            }
        }
    }
    
    /// <summary>
    /// Called when application is closed without Application.Quit() call
    /// (window xclick, or alt-f4)
    /// </summary>
    public void OnApplicationQuit() {
        // Any quit that has not set reallyExit is cancelled and turned into a confirmation dialog.
        // On confirm, the process is killed outside the editor; inside the editor only the flag is
        // set.
        if(!MCP.mInst.reallyExit) {
            Application.CancelQuit();
            Confirmbox.askWarning(LanveLio.Loca("text_askreallyquit"), (bool ok) => {
                if(ok) {
                    MCP.mInst.reallyExit = true;
                    if(!Application.isEditor) {
                        var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                        currentProcess.Kill();
                    }
                }
            }, true);
        }
    }

    #region PlayerIcon NGUI Load Callback
    /// <summary>
    /// Loads and sets the charpic of a character
    /// </summary>
    /// <returns>The charpic texture.</returns>
    /// <param name="imagepath">Imagepath.</param>
    /// <param name="target">Target Character</param>
    private IEnumerator loadCharpicTexture(string imagepath, PlayerCharacter target) {
        Debug.Log("loadCharpicTexture: trying to load " + imagepath + " for Character " + target);
        
        WWW loader = new WWW("file://" + imagepath);
        yield return(loader);
        // On error the character keeps its previous charpicTex and only a warning is logged. On
        // success the character view is refreshed with the new picture.
        if (string.IsNullOrEmpty(loader.error)) {
            target.charpicTex = loader.texture;
            DDCharacters.updateCharacterView(true);
        } else {
            Debug.LogWarning("loadCharpicTexture: failed loading " + imagepath + ", " + loader.error);
        }
    }
    #endregion
    
    private void OnUndrawMapTooltip(object theSender, EventArgs theEventArgs) {
        renderMapTooltip("");
    }
    
    public void renderMapTooltip(string msg) {
        // Tooltips appear only when no window is open and the time display has no cover. An empty
        // or null message hides the tooltip by passing null.
        if(WindowManager.OpenCount == 0) {
            if(TimeDisplayCombiElement.i.cover == TimeDisplayCombiElement.MapCoverType.none) {
                if(!string.IsNullOrEmpty(msg)) {
                    UICraftyTooltip.ShowText(msg, string.Empty);
                } else {
                    UICraftyTooltip.ShowText(null, string.Empty);
                }
            }
        }
    }
    #endregion LoadGame comm class
    
    #region Class Methods
    /// <summary>
    /// Starts another full initialization run. Start already runs initGameCoroutine once on its
    /// own.
    /// </summary>
    public void initGame() {
        StartCoroutine(this.initGameCoroutine());
    }
    
    /// <summary>
    /// The method does the heavy lifting of initializing the game if it is not
    /// already started.
    /// </summary>
    /// <returns>The game coroutine.</returns>
    public IEnumerator initGameCoroutine() {
        // MANUAL PRELOADING SEQUENCE (to show loading screens)
        
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        
        // SEQUENCE 1 (Global Init)
        CraftyMouseLook.updateMultipliers();
        if(extraDebugMode) {
            Debug.Log("Starting out");
        }
        // Volume, music and camera-sweep preferences are applied before any data loads, so the
        // loading phase already uses the stored settings.
        updateMasterSettings();
        
        yield return new WaitForEndOfFrame();
        
        // SEQUENCE 2 (Loading Game Data)
        if(extraDebugMode) {
            Debug.Log("Loading Stuff");
        }
        yield return new WaitForEndOfFrame();
        // Yielding on the nested coroutine waits for every definition loader to finish before the
        // save file is read.
        yield return StartCoroutine(loadstuff());
        
        yield return new WaitForEndOfFrame();
        
        // SEQUENCE 3 (InitGame/LoadSaveGame Full Data includes all above)
        if(extraDebugMode) {
            Debug.Log("Loading Game");
        }
        //again: yield needed in the end
        yield return StartCoroutine(LoadGameCoroutine());
        // LoadGameCoroutine waits on LoadLocationCoroutine, which waits on initTown or
        // initDungeon. Those only start finalizeLoading and do not wait for it, and a journey load
        // returns right after starting the map coroutine, so parts of the load may still be
        // running here.
        yield return new WaitForEndOfFrame();

        // SEQUENCE 4 (UI Settings)
        if(extraDebugMode) {
            Debug.Log("Setting active ui");
        }
        // Shows the main HUD. finalizeLoading and resetController also set it during the location
        // load.
        setActiveUI(UIType.main);
    }
    
    public static void setVolumes(){
        // Static entry point for re-reading audio and display preferences, for example after the
        // options screen changes them.
        MCP.mInst.updateMasterSettings();
    }
    
    /// <summary>
    /// Reenacts the last shown UI Window
    /// </summary>
    public void setLastActiveUI() {
        // Returns to the UI shown before the current one; see lastShownUI for when that value
        // changes.
        setActiveUI(lastShownUI);
    }
    
    private void ChangeActive(GameObject obj, bool to) {
        if(obj.activeSelf != to) {
            // setActiveUI calls this for five panels on every change; panels already in the wanted
            // state are left alone.
            obj.SetActive(to);
        }
    }
    
    /// <summary>
    /// Sets the active UI Window
    /// </summary>
    public void setActiveUI(UIType which) {
        // The time and minimap strip stays visible for main, travel map and both camp types, and
        // is hidden for character, combat and none.
        ChangeActive(UITimeMinimap,
            which == UIType.main
            || which == UIType.travelmap
            || which == UIType.openaircamp
            || which == UIType.roofedcamp
        );
        // The compass shows in main, and on the character sheet only if lastShownUI was main. Like
        // the combat check below, this reads lastShownUI as it was before this call, because it is
        // updated further down.
        ChangeActive(UICompass,
            which == UIType.main ||
            (which == UIType.character && lastShownUI == UIType.main)
        );
        // The bottom bar is hidden only for UIType.none, which gameover uses.
        ChangeActive(UIBottom, (which != UIType.none));
        
        bool isShowingCombat = (which == UIType.combat) || ((which == UIType.character) && (lastShownUI == UIType.combat));
        if(isShowingCombat) {
            Debug.Log(string.Format("Showing UICombat: which {0}, iscombat {1}, ischaracter {2} lastshown {3} iscombat {4}", which, (which == UIType.combat), (which == UIType.character), lastShownUI, (lastShownUI == UIType.combat)));
        }
        
        // Combat and travel-map panels follow their own types; the combat panel also stays on for
        // a character sheet whose lastShownUI was combat.
        ChangeActive(UICombat, isShowingCombat);
        ChangeActive(UIMap, (which == UIType.travelmap) );
        // Only a real change shifts the history. Example: currentUI=main and which=travelmap give
        // lastShownUI=main and currentUI=travelmap; calling again with travelmap changes nothing.
        if(currentUI != which) {
            lastShownUI = currentUI;
            currentUI = which;
        }
        
        // Minimap visibility depends on currentUI, so it is recomputed after the update above.
        UpdateMinimapDisplay();
    }
    
    /// <summary>
    /// Recall Sounds/Music Volumes from Settings
    /// </summary>
    public void updateMasterSettings(){
        float vi;
        // Volumes are stored as integers divided by ten, with 10 (full volume) as the default; a
        // stored 7 becomes 0.7.
        int v = PlayerPrefs.GetInt("volume_master", 10);
        if(extraDebugMode) {
            Debug.Log("Audiolistener Volume to " + v.ToString());
        }
        vi = ((float)v)/10.0f;
        AudioListener.volume = vi;

        v = PlayerPrefs.GetInt("volume_sound", 10);
        if(extraDebugMode) {
            Debug.Log("Sound Volume to " + v.ToString());
        }
        vi = ((float)v)/10.0f;
        // The NGUI sound volume is set separately because it is not driven by
        // AudioListener.volume.
        NGUITools.soundVolume = vi; //Muh, damned NGUI doesnt use the audiolistener.

        // Switches music objects only when the wrong one is active. If both music objects are
        // inactive, neither is turned on here.
        v = PlayerPrefs.GetInt("uselegacymusic", 0);
        if(v == 1 && musicHD.gameObject.activeSelf) {
            musicHD.gameObject.SetActive(false);
            musicLegacy.gameObject.SetActive(true);
        } else if(v == 0 && musicLegacy.gameObject.activeSelf) {
            musicLegacy.gameObject.SetActive(false);
            musicHD.gameObject.SetActive(true);
        }
                
        v = PlayerPrefs.GetInt("volume_music", 10);
        if(extraDebugMode) {
            Debug.Log("Music Volume to " + v.ToString());
        }
        vi = ((float)v)/10.0f;
        MusicControl.volume = vi;

        v = PlayerPrefs.GetInt("volume_voiceover", 10);
        if(extraDebugMode) {
            Debug.Log("Voiceover Volume to " + v.ToString());
        }
        vi = ((float)v)/10.0f;
        VoiceoverSoundControl.volume = vi;

        v = PlayerPrefs.GetInt("volume_footstep", 10);
        if(extraDebugMode) {
            Debug.Log("Voiceover Volume to " + v.ToString());
        }
        vi = ((float)v)/10.0f;
        FootstepSoundControl.volume = vi;
        
        // Also refreshes the building run-in trigger and the camera-sweep flag. The damage display
        // value is applied only when a party is loaded.
        buildingTriggerEnter = PlayerPrefs.GetInt("triggerrunin", 1) == 1;
        doCamsweep = PlayerPrefs.GetInt("graphics_camsweep", 1) == 1;
        if(cp != null) {
            cp.damagedisplay = PlayerPrefs.GetInt("weapondamagedisplay", 0);
        }
    }

    public void DebugRandomizeParty() {
        // Sets every attribute named in atri to 8..13 and every one in anti to 2..7; Unity's
        // integer Random.Range excludes its upper bound. Each character's attribs must hold all
        // fourteen keys.
        string[] atri = {"MU","KL","CH","FF","GE","IN","KK"};
        string[] anti = {"AG","HA","RA","GG","TA","NG","JZ"};
        foreach(var pc in MCP.cp.ap.character) {
            for(int i = 0; i < atri.Length; i++) {
                pc.attribs[atri[i]].val = UnityEngine.Random.Range(8,14);
            }
            for(int i = 0; i < anti.Length; i++) {
                pc.attribs[anti[i]].val = UnityEngine.Random.Range(2,8);
            }
            foreach(var so in pc.weaponskills.Keys) {
                var sk = pc.weaponskills[so];
                // Range(1,6) returns 1..5, so about one skill in five gets -5..5 and the rest get
                // 1..5. A positive value then gets an atbonus of 0..val-1; for example, val 3
                // allows 0, 1 or 2.
                if(UnityEngine.Random.Range(1,6) == 1) {
                    sk.val = UnityEngine.Random.Range(-5,6);
                } else {
                    sk.val = UnityEngine.Random.Range(1,6);
                }
                if(sk.val > 0) {
                    sk.atbonus = UnityEngine.Random.Range(0,sk.val);
                }
            }
            foreach(var so in pc.skills.Keys) {
                var sk = pc.skills[so];
                // Talent skills use the same split as weapon skills but get no atbonus.
                if(UnityEngine.Random.Range(1,6) == 1) {
                    sk.val = UnityEngine.Random.Range(-5,6);
                } else {
                    sk.val = UnityEngine.Random.Range(1,6);
                }
            }
        }
    }
    
    public void DebugInitMagic() {
        // Reads indexes 0, 1, 3, 4 and 5, so the party needs at least six characters. Character 0
        // gets no AE; each listed one gets AE 20..35 and cAE from 10 up to AE-1.
        MCP.cp.ap.character[0].attribs["cAE"].val = 0; //No Magi have AE
        MCP.cp.ap.character[0].attribs["AE"].val = 0;
        //Semi Copy of DSZI Settings
        int[] a = new int[] {1,3,4,5}; 
        foreach(var i in a) {
            var pc = MCP.cp.ap.character[i];
            pc.attribs["AE"].val = UnityEngine.Random.Range(20,36);
            pc.attribs["cAE"].val = UnityEngine.Random.Range(10,pc.attribs["AE"].val);
            // Spell entries are created before the loop, so every initialized spell gets a random
            // value of -19..7.
            SkillDefinition.initSpells(pc.magicskills);
            foreach(var so in pc.magicskills.Keys) {
                pc.magicskills[so].val = UnityEngine.Random.Range(-19,8);
            }
        }
    }
    #endregion Class Methods

    #region Debug Menu
    public void OnSelectionChange(string selitem) {
        // Stores the popup's text as the arena that btFight loads.
        dbgFightArena = selitem;
    }
    
    /// <summary>
    /// Raises the dungeon selection change event.
    /// </summary>
    /// <param name="selitem">Selected item (intname of dungeon)</param>
    public void OnDungeonSelectionChange( string selitem ) {
        // The selitem text is ignored. The popup's selectionIndex picks the name from dungeonList,
        // so an index beyond its 18 entries throws.
        GameObject dddo = MCP.findInChildren(MCP.mInst.devPanel.gameObject, "DDDungeonChoice");
        var pl = dddo.GetComponent<UICraftyPopupList>();
        dbgDungeonSel = dungeonList[pl.selectionIndex];
    }
    
    public void OnJumpClick(GameObject sender) {
        // Dispatches on the clicked button's GameObject name; any other name does nothing.
        switch(sender.name) {
        case "btFight":
            startDebugBattle(dbgFightArena);
            break;
        case "btQuitFight":
            MCP.mInst.battle.debugEndBattle(-1);
            break;
        case "btDungeon":
            CraftyConsole.inst.jump(dbgDungeonSel);
            break;
        }
    }

    /// <summary>
    /// Searches GameObject and its childrens for a GameObject with a given name
    /// </summary>
    /// <returns>The GameObject</returns>
    /// <param name="baseobj">GameObject to search in</param>
    /// <param name="name">Name.</param>
    /// <param name="caseSensitive">True if string Comparison should be casesensitive</param>
    public static GameObject findInChildren(GameObject baseobj, string name, bool caseSensitive = true) {
        // Depth-first in child order: each child is compared before its own subtree is searched,
        // and the first match wins, so a deep match in an earlier branch beats a shallow one in a
        // later branch. The base object itself is never compared, and the result is null when
        // nothing matches.
        var t = baseobj.transform;
        int childCount = t.childCount;
        for(int i = 0; i < childCount; i++) {
            Transform c = t.GetChild(i);
            if(c.name == name) {
                return c.gameObject;
            } else if(!caseSensitive && c.name.ToLower() == name.ToLower()) {
                return c.gameObject;
            } else {
                GameObject isin = findInChildren(c.gameObject, name, true);
                if(isin != null) {
                    return isin;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Same traversal as findInChildren, matching the tag instead of the name. It returns the first
    /// tagged descendant in pre-order, or null.
    /// </summary>
    public static GameObject findTagInChildren(Transform baseobj, string nametag) {
        var t = baseobj;
        int childCount = t.childCount;
        for(int i = 0; i < childCount; i++) {
            Transform c = t.GetChild(i);
            if(c.tag == nametag) {
                return c.gameObject;
            } else {
                GameObject isin = findTagInChildren(c, nametag);
                if(isin != null) {
                    return isin;
                }
            }
        }
        return null;
    }
    
    /// <summary>
    /// Collects every tagged descendant in pre-order. Example: children B (tagged) and C, where C
    /// has a tagged child D, give [B, D]. The base object is not included, and no match gives an
    /// empty array.
    /// </summary>
    public static GameObject[] FindTagsInChildren(Transform baseobj, string nametag) {
        var isin = new List<GameObject>();
        var t = baseobj;
        int childCount = t.childCount;
        for(int i = 0; i < childCount; i++) {
            Transform c = t.GetChild(i);
            if(c.tag == nametag) {
                isin.Add(c.gameObject);
            }

            GameObject[] isin2 = FindTagsInChildren(c, nametag);
            if(isin2.Length > 0) {
                isin.AddRange(isin2);
            }
        }
        return isin.ToArray();
    }
    #endregion Debug Menu
    
    #region Unity Callbacks
    private void Update() {
        // No input is handled while a game is loading; see isLoadingGame.
        if(isLoadingGame) {
            return;
        }
        
        // Key Commands that always work
        // Menu
        if(Input.GetKeyDown(KeyCode.Escape) && !isLoadingScreenVisible) {
            // Escape handles one thing per press, in this order: leave fullscreen minimap, else
            // close the topmost window, else toggle the pause menu. The pause menu step is skipped
            // in level-up mode or while the character generator is visible.
            if(mapsys.GetFullscreen()) {
                toggleMinimapFullscreen();
            } else if(WindowManager.OpenCount > 0) {
                //simple window like account/questbook are open, close that one instead
                WindowManager.CloseTopmostWindow();
            } else if(CharacterScreen.mInst == null || !CharacterScreen.mInst.inLevelupMode) {
                if(!CharacterGenerator.mInst.isVisible) {
                    if(PauseMenu.inst.isVisible) {
                        PauseMenu.inst.OnClosePausemenu();
                    } else {
                        PauseMenu.show();
                    }
                }
            }
        }
        #region Debug Display
        // Update Debug Display
        if(MCP.partyReady && MCP.cp.ap.loc != null && MCP.debugging) {
            // Coordinates and rotation are rounded to whole numbers for the developer label, which
            // updates only while the dev panel is active.
            var pl = MCP.cp.ap.loc;
            devLabel.text = String.Format("X: {0} Y: {1} Z: {2} rot: {3:0}\ncurrentLoc:{4}", 
                Mathf.RoundToInt(pl.coords.x), Mathf.RoundToInt(pl.coords.y), Mathf.RoundToInt(pl.coords.z), 
                Mathf.RoundToInt(pl.rotation), pl.dungeon
            );
            
        }
        #endregion Debug Display
        #region Debug Switch
        // Toggling the dev panel also changes the debugging property, which reads that panel's
        // active state.
        if(Input.GetButtonDown("ToggleDebug") && MCP.isDebugMode) {
            this.toggleDebugDisplay();
        }
        #endregion Debug Switch
        
        // These shortcuts are ignored while the scene lock is held, which location loads, inside
        // scenes and battle starts set.
        if(!lockMovementScene) {
            if(!UICamera.inputHasFocus && WindowManager.OpenCount == 0) {
                // The fullscreen toggle needs an enabled map system and no focused text input or
                // open window.
                if(Input.GetButtonDown("ToggleMinimapFullscreen") && MCP.mInst.mapsys != null && MCP.mInst.mapsys.enabled) {
                    toggleMinimapFullscreen();
                }

                if(Input.GetButtonDown("PanicButton")) {
                    QuestbookControl.dontPanic();
                }
            }
            #region Questbook Window
            // Closing works whenever the questbook is visible and no text field has focus; opening
            // also requires that no window is open.
            if(Input.GetButtonDown("ShowQuestbook")) {
                if(QuestbookControl.mInst.isVisible && !UICamera.inputHasFocus) {
                    Debug.Log("Questbook visible, closing");
                    QuestbookControl.mInst.close();
                } else if(!UICamera.inputHasFocus && WindowManager.OpenCount == 0) {
                    Debug.Log("Showing Questbook");
                    QuestbookControl.show();
                }
            }
            #endregion
            #region Character sheet window
            // The character sheet always opens on the first character of cp.ap; pressing again
            // while it is visible closes it.
            if(Input.GetButtonDown("ShowInventory")) {
                if(CharacterScreen.mInst.isVisible && !UICamera.inputHasFocus) {
                    Debug.Log("Inventory visible, switch off");
                    CharacterScreen.mInst.closeCharScreen();
                } else if(!UICamera.inputHasFocus && WindowManager.OpenCount == 0) {
                    Debug.Log("Showing Inventory");
                    //character sheet uses activeparty
                    MCP.ShowCharacter(MCP.cp.ap.character[0]);
                }
            }
            #endregion
        }
        #region Screenshot
        // Screenshot
        if (Input.GetButtonDown("CaptureScreenshot")) {
            // Tries numbers upward from 1 and uses the first file name that does not exist yet.
            // For example, with 001 and 002 present the capture is saved as 003. The d3 format
            // pads to three digits; larger numbers just get longer.
            int fn = 1;
            string fnptrn = GlobalSettings.ScreenshotPath + "nlthd_screenshot_{0:d3}.png";
            while(File.Exists(String.Format(fnptrn, fn))) {
                fn++;
            }
            string fname = String.Format(fnptrn, fn);
            Application.CaptureScreenshot(fname);
            logConsole("Captured Screenshot " + fname, ConsoleLogType.normal);
        }
        
        if (Input.GetButtonDown("CaptureCoordinates") && !isDebugMode) {
            var pl = MCP.cp.ap.loc;
            // An IMGUI TextEditor is used only to put the text on the system clipboard through
            // SelectAll and Copy.
            TextEditor te = new TextEditor();
            string txt = String.Format("X: {0} Y: {1} Z: {2} rot: {3:0}\ncurrentLoc:{4}", 
                Mathf.RoundToInt(pl.coords.x), Mathf.RoundToInt(pl.coords.y), Mathf.RoundToInt(pl.coords.z), 
                Mathf.RoundToInt(pl.rotation), pl.dungeon
            );
            te.content = new GUIContent(txt);
            te.SelectAll();
            te.Copy();
            Messagebox.show("Copyied to Clipboard:\n" + txt);
        }
        #endregion Screenshot
        
        #region Quickhandling
        if (Input.GetButtonDown("QuickSave")) { //always allow in debug mode
            // Outside debug mode, quicksave needs a living party, no game-over in progress, no
            // MoodController inside scene, no scene lock, no battle and no level-up mode.
            if(isDebugMode || (!MCP.cp.partyIsDead() && !MCP.commencingGameover && !(currentControl is MoodController) && !lockMovementScene && !MCP.cp.inBattle && !CharacterScreen.mInst.inLevelupMode)) {
                SaveLoadControl.QuickSave();
            }
        }
        
        if (Input.GetButtonDown("QuickLoad")) {
            // Quickload checks fewer conditions than quicksave: it stays allowed during battles
            // and while the scene lock is held.
            if(!MCP.cp.partyIsDead() && !MCP.commencingGameover && !(currentControl is MoodController) && !CharacterScreen.mInst.inLevelupMode) {
                 SaveLoadControl.QuickLoad();
            }
        }

        if (Input.GetKeyDown(KeyCode.Space)) {
            // Space skips the active combatant only while cp.inBattle is true.
            if(MCP.cp.inBattle) {
                battle.OnExternalSkipCharacter();
            }
        }
        
        if (Input.GetKeyDown(KeyCode.Tab)) {
            // Tab toggles the deactivator object, and mapsys is set to the deactivator's new
            // state, so both are hidden or shown together.
            alwaysThereDeactivator.SetActive(!alwaysThereDeactivator.activeSelf);
            if(mapsys) {
                mapsys.gameObject.SetActive(alwaysThereDeactivator.activeSelf);
            }
        }
        #endregion Quickhandling
    }

    private void toggleDebugDisplay() {
        // The debugging property reads this panel's state, so the coordinate display in Update
        // starts or stops with it.
        NGUITools.SetActive(devPanel.gameObject, !devPanel.gameObject.activeSelf);
    }
    #endregion Unity Callbacks
    
    
    #region Obsolete Methods
    #region Logging
    public static void LogDiceroll(string txt, ConsoleLogType logtype = ConsoleLogType.normal) {
        // Routes dice messages to the in-game console with the caller's log type.
        logConsole(txt, logtype);
    }
    
    public static void Log(string txt) {
        // Any exception from the console is swallowed with no fallback. LogWarning and LogError
        // instead fall back to Unity's own log.
        try {
            logConsole(txt);
        } catch(Exception) {
        }
    }

    public static void LogWarning(string txt) {
        try {
            logConsole(txt, ConsoleLogType.warning);
        } catch(Exception) {
            Debug.LogWarning(txt);
        }
    }
    
    public static void LogError(string txt) {
        try {
            logConsole(txt, ConsoleLogType.error);
        } catch(Exception) {
            Debug.LogError(txt);
        }
    }
    
    private static void logConsole(string txt, ConsoleLogType logtype = ConsoleLogType.normal) {
        // Every logging helper above ends here, so all of them depend on CraftyConsole.inst.
        CraftyConsole.inst.logConsole(txt, logtype);
    }

    #endregion Logging
    
    #region AwakeInitMethods
    /// <summary>
    /// Runs the definition loaders one after another, with a frame wait between them so the loading
    /// screen keeps drawing. GlobalImgRepo.loadThreaded starts after the class loader, and
    /// LoadGameCoroutine later waits for it through isReady. AbstractXMLLoader.FinalizeLoading runs
    /// only after every loader.
    /// </summary>
    public IEnumerator loadstuff() {
        LoadXML<SkillDefinitionLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<DurableEffectLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<NPCDefinitionLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<ItemDefinitionLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<CharacterClassLoader>();
        GlobalImgRepo.loadThreaded();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        LoadXML<GeneralDialogLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<QuestDefinitionLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<TraderDataLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<RandomDialogLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<GlobalSettingsLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<GlobalFightLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<WonderDefinitionLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<TravelRouteLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<DungeondefinitionLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<TravelRouteEventsLoader>();
        yield return new WaitForEndOfFrame();
        LoadXML<BuildingEventLoader>();
        yield return new WaitForEndOfFrame();
        // If a town is already shown, its traders are read again from the trader data just loaded.
        if(currentLocation != null && currentLocation is TownView) {
            (currentLocation as TownView).readTraders();
        }
        
        // GlobalSettings.sys has just been filled by GlobalSettingsLoader, so the motion blur flag
        // comes from the fresh settings.
        if(CraftyInputController.cic != null) {
            CraftyInputController.cic.runMotionBlur = GlobalSettings.sys.runMotionBlur;
        }
        AbstractXMLLoader.FinalizeLoading();
    }

    /// <summary>
    /// Creates a new loader of type T and calls its Load at once; nothing keeps the instance
    /// afterwards.
    /// </summary>
    public static void LoadXML<T>() where T: AbstractXMLLoader, new() {
        var a = new T();
        a.Load();
    }
    #endregion AwakeInitMethods
    
    #region DEBUG
    private void DebugProfilerSnapshot() {
        CraftyInputBox.Show("Wie viele Frames profilen?", 10, 100, 10, 10, delegate (bool success, int val){
            if(success) {
                // Passes the chosen frame count to the console profiler as a string, and only when
                // the box was confirmed.
                CraftyConsole.inst.profilesnapshot("" + val);
            }
        });
    }
    
    private void DebugAdvanceTime() {
        CraftyInputBox.Show("Wie viele Stunden vorspulen?", 1, 24,  1, 4, delegate(bool success, int val) {
            if(success) {
                // Advances the clock by val hours. The completion callback clears
                // TimeController.holdQueue.
                TimeController.advanceTime(DSATime.oneHour * val, delegate() {
                    TimeController.holdQueue = false;
                });
            }
        });
    }
    
    private void DebugInitParty() {
        // Replaces cp with a dummy-filled party and connects it to the UI, without calling doLoad
        // or loading a location.
        cp = new Party();
        cp.filldummydata();
        UIChars.connectPartyToUI(cp);
    }
    
    private void fillPartyInventory(Party p) {
        // Only the characters of the party's active part get items.
        PartyPart pp = p.active();
        //random each char some items and store them
        foreach(var pc in pp.character) {
            // Fills slots inventory01 to inventory10 (the D2 format pads to two digits) with
            // random item ids 1..99; stackable items get a count of 1..9.
            for(int i = 1; i <= 10; i++) {
                var ie = new Item(UnityEngine.Random.Range(1,100));
                if(ie.isStackable) {
                    ie.count = UnityEngine.Random.Range(1,10);
                }
                
                pc.inventory[string.Format("inventory{0}", i.ToString("D2"))] = ie;
            }
            // Range(1,3) returns 1 or 2, so about half of the characters get item 12 as weapon and
            // item 13, with count 25, as shield; the others get a weapon id of 1..6.
            if(UnityEngine.Random.Range(1,3) == 1) {
                var ie = new Item(12);
                pc.inventory["weapon"] =  ie;
            
                ie = new Item(13);
                ie.count= 25;
                pc.inventory["shield"] =  ie;
            } else {
                var ie = new Item(UnityEngine.Random.Range(1,7));
                pc.inventory["weapon"] = ie;
            }
        }
    }
    #endregion DEBUG
    
    #region Save/Load Part
    public static void SaveGameStatic() {
        // Static shortcut that saves under loadGameName.
        MCP.mInst.SaveGame();
    }
    
    public static void LoadGameStatic(Party loadedp = null) {
        // Starts the load without waiting for it, so the caller returns while loading continues
        // over later frames.
        MCP.mInst.StartCoroutine(MCP.mInst.LoadGameCoroutine(loadedp));
    }
    
    public void SaveGame(string sgn = "") {
        // Saving resets commencingGameover, which re-enables quicksave and quickload after a game
        // over.
        commencingGameover = false;
        // An empty name falls back to loadGameName. With the default "game", the file is
        // game.dsa1save under SavegamePath, or under SteamCloudPath when Steam Cloud is in use.
        if(sgn == String.Empty) {
            sgn = loadGameName;
        }
        string spath = GlobalSettings.SavegamePath + sgn + ".dsa1save";
        if(SaveLoadControl.i.UseSteamCloud) {
            spath = GlobalSettings.SteamCloudPath + sgn + ".dsa1save";
        }
        Debug.Log("Saving to " + spath);
        // Copies the minimap's fog-of-war into the current town or dungeon state first, so the
        // serialized party carries it.
        saveFogOfWar();
        // SavegamePath is created even when saving to the cloud path; the cloud folder is created
        // only when the cloud is in use.
        if(!Directory.Exists(GlobalSettings.SavegamePath)) {
            Directory.CreateDirectory(GlobalSettings.SavegamePath);
        }
        if(SaveLoadControl.i.UseSteamCloud && !Directory.Exists(GlobalSettings.SteamCloudPath)) {
            Directory.CreateDirectory(GlobalSettings.SteamCloudPath);
        }
        StreamWriter writer = new StreamWriter(spath);
        // cp.doSave must run before Serialize; the writer is closed once the whole party has been
        // written.
        cp.doSave(); //Because Journey does not get serialized if starting at town (currentLocation in party is TownView but serialized will be null)
        XmlSerializer x = new XmlSerializer(typeof(Party));
        x.Serialize(writer, cp);
        writer.Close();
    }
    
    /// <summary>
    /// Takes the party from the argument, from a LoadGameComm object's path, or from loadGameName
    /// in the core data folder, then continues into the location or journey it was saved in. A
    /// running battle, an open map and every window are closed first so nothing refers to the old
    /// party.
    /// </summary>
    public IEnumerator LoadGameCoroutine(Party loadedp = null) {
        commencingGameover = false;
        isLoadingGame = true;
        if(extraDebugMode) {
            Debug.Log("Activating Loading Screen for Load Game");
        }
        showLoadingScreen(LanveLio.Loca("text_loading_savedgame"));
        Debug.Log("Loading Game Coroutine starting");
        // Time is paused for the whole load; the lock properties set it again later in the
        // location load.
        TimeController.timePaused = true;
        
        yield return new WaitForEndOfFrame();
        
        if(MCP.cp != null && MCP.cp.bs != null) {
            // Ends a running battle before the party is replaced.
            battle.endBattle(true);
        }
        // Any map state (a view, a journey, or a mode containing "moving") closes the map without
        // reactivating the old location, which closeMap destroys.
        if(map.mv != null || map.currentJourney != null || map.mapmode.Contains("moving")) {
            closeMap(false);
            //reset mapcontroller in load game mode
            map.mapmode = "close";
        }
        //remove all windows that could block game loading
        WindowManager.ForceCloseAllWindows();
        
        // Cached inside scenes belong to the old location, so the cache is emptied.
        insideScenes.Clear();
        // Waits for the threaded image repository for at most 1000 frames. GlobalImgRepo.init is
        // called afterwards even when the limit ran out.
        int maxframes = 1000;
        DifficultySetting diff = null;
        while(!GlobalImgRepo.isReady && maxframes-- > 0) {
            yield return new WaitForEndOfFrame();
        }
        
        GlobalImgRepo.init();
        
        Party p;
        if(loadedp != null) {
            // A party handed in directly always starts at its saved position.
            usePartyLocationState = true;
            p = loadedp;
            MCP.cp = p;
            MCP.cp.doLoad();
        } else {
            // An object tagged LoadGameComm can carry the save path and an optional difficulty. It
            // is destroyed once read, so the next load without one falls back to loadGameName.
            GameObject lgc = GameObject.FindGameObjectWithTag("LoadGameComm");
            string savefile;
            if(lgc != null) {
                var lgco = lgc.GetComponent<LoadGameComm>();
                savefile = lgco.gamepath;
                if(lgco.useDifficulty) {
                    diff = lgco.diff;
                }
                loadGameName = Path.GetFileName(savefile);
                Debug.Log("Loading LGC savefile " + savefile);
                Destroy(lgc);
            } else {
                // Without such an object, the file is {core data path}/{loadGameName}.dsa1save;
                // with the default name this is game.dsa1save.
                savefile = string.Format("{0}/{1}.dsa1save", GlobalSettings.GetDataPath(ContentType.Core), loadGameName);
            }

            Debug.Log("Loading File "+savefile);
            yield return new WaitForEndOfFrame();
            if(!nodeserialize) {
                using(FileStream stream = new FileStream(savefile, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    XmlSerializer formatter = new XmlSerializer(typeof(Party));
                    try {
                        p = (Party) formatter.Deserialize(stream);
                        // Saves older than version 135 held currentTime in a separate XML element.
                        // The stream is rewound and parsed again as a document with no resolver,
                        // and -1 marks a missing value, which leaves the deserialized time
                        // unchanged.
                        if(p.savedVersion < 135) {
                            //used to be an attribute of party
                            XmlDocument xd = new XmlDocument();
                            xd.XmlResolver = null;
                            //HACK magic
                            stream.Seek(0, 0);
                            xd.Load(stream);
                            float ct = XmlTools.tryGetChildFloat(xd.DocumentElement, "currentTime", -1f, true);
                            if(ct > -1.0f) {
                                p.currentTime = ct;
                            }
                        }
                        
                        MCP.cp = p;
                        MCP.cp.doLoad();
                        stream.Close();
                    
                        // After a file load, loadScene decides between the saved position and an
                        // entrance.
                        usePartyLocationState = loadScene;
                    } catch (Exception fe) {
                        Debug.LogException(fe);
                        Messagebox.showWarn("PANIC: Error loading Saved File:\n"+fe.Message);
                        yield break;
                    }
                }
            } else {
                // Debug branch: a random party with magic, skills and inventory is placed at a
                // fixed spot in dngf131 and always uses that position.
                p = new Party();
                //HACK all this debug stuff
                p.filldummydata();
                MCP.cp = p;
            
                DebugInitMagic();
                DebugRandomizeParty(); 
                fillPartyInventory(MCP.cp);
                MCP.cp.doLoad();
                MCP.cp.ap.setLocation(new Vector3(25, 1.08f, -38), 227, "dngf131");//seravars cave 2
                p = MCP.cp;
                usePartyLocationState = true;
            }
            
            if(extraDebugMode) {
                yield return new WaitForEndOfFrame();
                Debug.Log("Finished Loading File "+savefile);
            }
        }
        // A difficulty from LoadGameComm replaces the one stored in the save.
        if(diff != null) {
            cp.diff = diff;
        }
        // Quest changes refresh town icons and run the matching step script through
        // OnQuestStateChanged.
        cp.queststatechanged += OnQuestStateChanged;
        
        UIChars.connectPartyToUI(cp);
        // Busy states are reset unless ISactive contains "rest". An empty ISactive always resets;
        // a resting inside scene keeps its saved busy state.
        if(cp.ISactive == String.Empty || !cp.ISactive.Contains("rest")) {
            cp.resetBusy(); //don't set always to idle (Training followed by save)
            //but restbusy MUST be idle
        }
        if(extraDebugMode) {
            Debug.Log("Calling LoadLocation for " + cp.active().loc.dungeon);
        }
        if(extraDebugMode) {
            yield return new WaitForEndOfFrame();
        }
        // The time controller is set up from the party before any location or map code runs.
        TimeController.initTime(cp);
        // Without a journey, loading continues at the party's saved dungeon or town. With one, the
        // map opens at the journey's start or end town, only land routes ask to pause, and the
        // flag is cleared because no location placement follows.
        if(cp.journey == null) {
            yield return StartCoroutine(LoadLocationCoroutine(cp.active().loc.dungeon, null));
        } else {
            usePartyLocationState = false;
            LoadMapJourney(cp.journey, cp.journey.route.type == RouteType.land);
        }
        //Check for accessing tombs in sandra catacombs and underwater
        StatsController.SyncVisitedOriginalDungeonState();
    }
    
    public IEnumerator initDungeon(LocationState spectarget = null) {
        yield return new WaitForEndOfFrame();
        //get current dungeon route
        GameObject go = GameObject.FindGameObjectWithTag("TownDungeon");

        // On any exception the whole dungeon init is restarted as a fresh coroutine, which places
        // the party at the entrance. A failure that keeps repeating therefore retries every frame
        // without end; finalizeLoading is started only by the attempt that succeeds.
        try {
            // The TownDungeon-tagged object has to carry a DungeonView. Otherwise the next line
            // throws into the outer catch, which restarts this coroutine.
            currentLocation = go.GetComponent<DungeonView>();
            locationLabel.text = currentLocation.displayname;
            weatherstuff.SetActive(false);
            
            DungeonState ds = null;
            // Dungeon state is keyed by the view's intname. When none is saved, a null ds is
            // passed by ref, and whatever initDungeon leaves in ds is stored back under the same
            // key.
            if(cp.dungeonstate.ContainsKey(currentLocation.intname)) {
                ds = cp.dungeonstate[currentLocation.intname];
                Debug.Log("MCP.INITDUNGEON: Dungeonstate for " + currentLocation.intname + " exists in savegame");
            }
            
            try {
                currentLocation.cp = cp;
                (currentLocation as DungeonView).initDungeon(ref ds);
            } catch(RPGException re) {
                Messagebox.showWarn("PANIC: " + re.Message);
                yield break;
            } catch(Exception e) {
                Messagebox.showWarn("PANIC General Exception:\n" + e.Message);
                Debug.LogException(e);
                yield break;
            }

            if(!cp.dungeonstate.ContainsKey(currentLocation.intname)) {
                cp.dungeonstate.Add(currentLocation.intname, ds);
            } else {
                cp.dungeonstate[currentLocation.intname] = ds;
            }

            // Set by the preceding game load, so a loaded game resumes at its exact spot and
            // rotation.
            if(usePartyLocationState) {
                placePlayerAt(cp.ap.loc);
            } else {
                // Without an explicit target, the first Entrance component found decides the
                // start: its position, moved 1.5 units along its forward axis, and its yaw.
                Entrance pt = go.GetComponentInChildren<Entrance>();
                LocationState loc;
                
                if(spectarget == null) {
                    loc = new LocationState();
                    loc.coords = pt.transform.position;//this is a bottomposition
                    loc.coords += pt.transform.rotation * new Vector3(0, 0f, 1.5f);//move halve a square backwards to "outside"
                    loc.rotation = pt.transform.rotation.eulerAngles.y;
                } else {
                    loc = spectarget;
                }
                if(extraDebugMode) {
                    Debug.Log("Placing Player at " + loc.coords);
                }
                // The party model gets the same coordinates and rotation, tagged with this
                // dungeon's intname, so a later save resumes here.
                cp.active().setLocation(loc.coords, loc.rotation, currentLocation.intname);
                
                // Only the entrance-based start is lifted by half the player's height; an explicit
                // spectarget is used exactly as given.
                placePlayerAt(loc, (spectarget == null));
            }
            DungeonLightControl.updateDungeonLight();
            
            // The hint dialog appears once per party; closing it sets dungeonhint so it is not
            // shown again.
            if(!cp.dungeonhint) {
                Dialog.show("text_dungeonhint","", "text_dungeonhint_hl", delegate(int resid) {
                    cp.dungeonhint = true;
                });
            }
        } catch(Exception e) {
            Debug.LogError("not init dungeon: " + e.Message + "/" + e.ToString());
            usePartyLocationState = false;
            StartCoroutine(initDungeon(spectarget));
            yield break;
        }
        // Reached only after a successful try. The flag reset mirrors the catch path, so later
        // dungeon loads start at entrances unless a game load sets it again.
        usePartyLocationState = false;
        StartCoroutine(finalizeLoading());
    }
    
    /// <summary>
    /// Restores an insidescene according to save file info
    /// </summary>
    /// <returns>Coroutine enumerator</returns>
    private IEnumerator RestoreInsideScene() {
        // The loading text here is the raw ISactive value, not a localized name.
        showLoadingScreen(cp.ISactive);
        if(cp.ISid != String.Empty) {
            BuildingData found = null;
            BuildingData[] bdlist = currentLocation.GetComponentsInChildren<BuildingData>();
            // The first building whose ut1 equals the saved ISid is taken as the scene's house.
            foreach(BuildingData bd in bdlist) {
                if(bd.ut1 == cp.ISid) {
                    found = bd;
                    break;
                }
            }
            
            if(found != null) {
                yield return StartCoroutine(ActivateInsideScene(cp.ISactive, found.gameObject));
            } else {
                Debug.LogWarning("Couldn't restore insidescene " + cp.ISactive + " BuildingDataID " + cp.ISid);
                // Without a matching building, the loading screen is hidden and the location is
                // shown with no inside scene.
                hideLoadingScreen();
            }
        } else {
            // A saved scene without an ISid is opened with no house object.
            Debug.LogWarning("no ISid Set, activating house " + cp.ISactive + " with null");
            yield return StartCoroutine(ActivateInsideScene(cp.ISactive, null));
        }
    }

    /// <summary>
    /// Final Loading steps
    /// </summary>
    /// <returns>Coroutine</returns>
    private IEnumerator finalizeLoading() {
        Debug.Log("finalizing");
        // LoadLocationCoroutine enabled this listener while the party object was inactive; with
        // the party active again, it is switched off.
        gameObject.GetComponent<AudioListener>().enabled = false;
        currentParty.SetActive(true);
        
        cp.loadingComplete();
        
        // The cache is emptied again, because inside scenes loaded with the previous location no
        // longer belong here.
        insideScenes.Clear();
        currentLocation.cp = cp;
        currentLocation.setMPH(mph);
        // true marks a loading pass, which skips the waving-flag update in towns; music, HUD and
        // camera are reset to the location's normal state.
        resetController(true);
        partycam.layerCullSpherical = true;
        currentLocation.updateQuality();
        currentLocation.UpdateMainUIView(); //get region stuff for town
        currentLocation.ReapplyCameraSetup();
        TimeController.timeMode = TimeController.Mode.standard;
        
        // Releases the scene lock that LoadLocationCoroutine set and clears any journey, since the
        // party is now standing in a location.
        lockMovementScene = false;
        cp.journey = null;
        map.resetJourney();
        setActiveUI(UIType.main);
        
        map.resetMapController();
        
        //This fixes some camera issues
        if(doCamsweep) {
            yield return new WaitForEndOfFrame();
            
            Debug.Log("Sweeping Camera");
            // Turns the party through 0 to 345 degrees in 15-degree steps, one step per frame (24
            // frames), then restores the original yaw. Only the y angle changes.
            var r = currentPartyTrans.rotation;
            var eu = r.eulerAngles;
            float beforey = eu.y;
            float roty = 0.0f;
            
            while(roty < 360.0f) {
                eu.y = roty;
                r.eulerAngles = eu;
                currentPartyTrans.rotation = r;
                yield return new WaitForEndOfFrame();
                roty += 15f;
            }
            eu.y = beforey;
            r.eulerAngles = eu;
            currentPartyTrans.rotation = r;
            yield return new WaitForEndOfFrame();
            Debug.Log("Sweep Done");
        } else {
            Debug.Log("Sweep deactivated");
        }
        
        // A saved inside scene is reopened; otherwise the loading screen is hidden here.
        if(!string.IsNullOrEmpty(cp.ISactive)) {
            yield return StartCoroutine(RestoreInsideScene());
        } else {
            hideLoadingScreen();
        }

        map.resetJourney();
        
        MCP.mInst.updateMasterSettings();
        // The event fires only for towns and only when at least one handler is subscribed.
        if(currentLocation is TownView && OnTownLoadFinished != null) {
            OnTownLoadFinished();
        }
        
        // The ignored-item warning appears only at the end of a game load, not on ordinary
        // location changes.
        if(isLoadingGame) {
            var ignoredItems = cp.DidIgnoreItems;
            if(ignoredItems > 0) {
                Messagebox.showWarn(LanveLio.Loca("text_warnignoreditems", ignoredItems));
            }
        }
        // Clearing isLoadingGame last re-enables Update's input handling only after every step
        // above, including an inside-scene restore.
        TimeDisplayElement.setDayTime(cp.ctime.timeFraction);
        //set loadingGame to false (See InsideScene Controller)
        isLoadingGame = false;
    }
    
    /// <summary>
    /// Initiailizes the town.
    /// </summary>
    /// <returns>The town.</returns>
    /// <param name="spectarget">Spectarget.</param>
    public IEnumerator initTown(LocationState spectarget = null) {
        // Like initDungeon, any exception restarts initTown as a new coroutine with
        // usePartyLocationState cleared, so the retry uses an entry signpost. A failure that keeps
        // repeating retries every frame, and finalizeLoading runs only after a successful attempt.
        yield return new WaitForEndOfFrame();
        
        GameObject go = GameObject.FindGameObjectWithTag("TownDungeon");
        try {
            currentLocation = go.GetComponent<TownView>();
            TownView currentTown = currentLocation as TownView;
            
            // The town's own weather system is activated and rewired to the shared weatherstuff
            // effects, then synced with the time controller.
            if(uswsenabled) {
                NGUITools.SetActive(currentTown.weathersys, true);
                currentTown.readTraders();
                usws = currentTown.usws;
                weatherstuff.SetActive(true);
                
                //Weather fixing
                usws.rain = findInChildren(weatherstuff, "RainSystem", true);
                // Each effect field is looked up by exact name under weatherstuff; findInChildren
                // returns null for a name that is not present.
                usws.snow = findInChildren(weatherstuff, "Snow System", true);
                usws.butterflies = findInChildren(weatherstuff, "Butterflies", true);
                usws.mistFog = findInChildren(weatherstuff, "MistCloud", true);
                usws.snowMistFog = findInChildren(weatherstuff, "Snow Dust", true);
                usws.mistCloud = findInChildren(weatherstuff, "MistCloud", true);
                usws.windyLeaves = findInChildren(weatherstuff, "Winy Leaves", true);
                // The weather runs statically with its own clock stopped and its time scrollbar
                // and command prompt off; syncWeatherSystem(true) is called once the object is
                // active.
                usws.staticWeather = true;
                usws.timeStopped = true;
                usws.timeScrollBar = false;
                usws.weatherCommandPromptUseable = false;
                usws.cameraThing = partycam.gameObject;
                
                // Sun shafts in additive blend mode follow the town's sun transform; every other
                // blend mode follows the weather system's moon.
                SunShafts[] ss = usws.cameraThing.GetComponents<SunShafts>();
                foreach(SunShafts ssx in ss) {
                    if(ssx.screenBlendMode == ShaftsScreenBlendMode.Add) {
                        ssx.sunTransform = currentTown.sunShaftsSun;
                    } else {
                        ssx.sunTransform = usws.moon.gameObject.transform;
                    }
                }
                
                usws.gameObject.SetActive(true);
                timeCont.syncWeatherSystem(true);
            }
            
            locationLabel.text = currentLocation.displayname;
            currentTown.initTemples(); //make sure TownView.activeTemple is not null
            
            currentTown.cp = cp;
            currentTown.UpdateMapIcons();
            
            // The town state comes from the party by intname and is handed to the view before the
            // party is placed.
            TownState ts = cp.getTownState(currentTown.intname);
            currentTown.initState(ts);
            
            // The saved position is used only for saves from version 131 on; older ones fall
            // through to signpost placement.
            if(usePartyLocationState && MCP.cp.savedVersion >= 131 ) {
                placePlayerAt(MCP.cp.ap.loc);
            } else {
                Signpost pt = findEntrySignpost(go);

                LocationState loc;
                
                if(spectarget == null) {
                    loc = new LocationState();
                    loc.coords = pt.getStartPos();
                    loc.rotation = pt.getStartRot();
                } else {
                    loc = spectarget;
                }
                
                // The party model gets the start coordinates and rotation with this town's
                // intname, and then the transform is moved to match.
                cp.ap.setLocation(loc.coords, loc.rotation, currentLocation.intname);
                
                placePlayerAt(loc, (spectarget == null));
            }
            //set current weatherarea
            cp.area = currentTown.hasHarbor() ? WeatherForecast.Area.overWater : WeatherForecast.Area.continental;
            // After the bump, later loads in this session take the saved-position branch above,
            // because the version check there requires 131 or more.
            if(cp.savedVersion < 131) cp.savedVersion = 131;//because if we are here, we loaded a savedversion which didn't reload ourTown
            //and needs to reposition the group according to the trigger in an entrance sign
        } catch(Exception e) {
            Debug.LogError("Error initializing Town:\n"+e.ToString());
            usePartyLocationState = false;
            StartCoroutine(initTown(spectarget));
            yield break;
        }
        usePartyLocationState = false;
        StartCoroutine(finalizeLoading());
    }
    
    /// <summary>
    /// Chooses the signpost the party enters the town by. Arrival by water prefers a harbour
    /// signpost; otherwise the signposts that match the route type are compared against the arrival
    /// direction.
    /// </summary>
    private Signpost findEntrySignpost(GameObject go) {
        Signpost[] spl = go.GetComponentsInChildren<Signpost>();
        // A town without any signpost shows a warning and throws RPGException, which initTown's
        // catch receives.
        if(spl.Length == 0) {
            Messagebox.showWarn("PANIC: No signpost in " + currentLocation.intname + "!");
            throw new RPGException("No signpost found!");
        }
        
        // After a non-land route, the first harbour signpost is returned straight away.
        if(!map.lastRouteLand) { //if we have a vessel TT, return it
            foreach(Signpost sp in spl) {
                if(sp.triggertyp == TriggerType.hafen) {
                    return sp;
                }
            }
        }
        
        //no return trigger? we can't go anywhere else
        if(spl.Length == 1) {
            return spl[0];
        }

        //figure out where we came from by comparing signpost distance
        //to the lastmapmovement vector - the shortest distance is
        //the correct transition spot
        Vector2 cent = Vector2.zero;
        List<Vector2> alllocs = new List<Vector2>(spl.Length);
        List<Signpost> allpos = new List<Signpost>(spl.Length);
        Vector2 haggis;
        // Saves up to version 131 use the party's saved x and z as the direction; newer saves use
        // the last travel-map movement.
        if(MCP.cp.savedVersion <= 131) {
            haggis = new Vector2(MCP.cp.ap.loc.coords.x, MCP.cp.ap.loc.coords.z);
        } else {
            haggis = new Vector2(lastMapMovement.x, lastMapMovement.z);
        }
        // Land arrivals skip harbour signposts and water arrivals keep only harbour signposts,
        // collecting their ground positions and summing them for the centroid.
        foreach(Signpost sp in spl) {
            if(sp.triggertyp == TriggerType.hafen && map.lastRouteLand) {
                continue;
            }
            if(sp.triggertyp != TriggerType.hafen && !map.lastRouteLand) {
                continue;
            }
            var spp = new Vector2(sp.transform.position.x, sp.transform.position.z);
            alllocs.Add(spp);
            allpos.Add(sp);
            cent += spp;
        }
        // If the route filter leaves nothing, all signposts are compared instead.
        if(alllocs.Count == 0) {
            foreach(Signpost ssp in spl) {
                var spp = new Vector2(ssp.transform.position.x, ssp.transform.position.z);
                alllocs.Add(spp);
                allpos.Add(ssp);
                cent += spp;
            }
        }
        
        if(alllocs.Count == 1) {
            return allpos[0];
        }
        
        // The centroid is pushed 1000 times the direction vector backwards, and the nearest
        // signpost to that point wins. Example: signposts at (0,10) and (0,-10), direction (0,1):
        // the centroid (0,0) becomes (0,-1000), so (0,-10), the one on the side the party came
        // from, is chosen.
        cent *= (1.0f/alllocs.Count);
        cent += (haggis*-1000f);
        
        var closestdist = (cent-alllocs[0]).sqrMagnitude;
        var closestidx = allpos[0];
        for(int i = 1; i < alllocs.Count; i++) {
            var d = (cent - alllocs[i]).sqrMagnitude;
            if(d < closestdist) {
                closestdist = d;
                closestidx = allpos[i];
            }
        }
        
        return closestidx;
    }

    /// <summary>
    /// Loads the location of a given location state
    /// </summary>
    /// <param name="spectarget">A specific location</param>
    public void LoadLocation(LocationState spectarget) {
        // Location changes are refused while the party is split into several parts, unless a load
        // is already in progress.
        if(!cp.isLoading && cp.partypart.Count > 1) {
            Messagebox.showWarn("text_multigrouplocationchange");
            return;
        }
        StartCoroutine(LoadLocationCoroutine(spectarget.dungeon, spectarget));
    }
    
    /// <summary>
    /// Load the given location / town / dungeon
    /// </summary>
    /// <param name="loc">town, or dngX</param>
    public void LoadLocation(string loc) {
        // Same split-party rule as the LocationState overload, loading by location name with no
        // explicit target.
        if(!cp.isLoading && cp.partypart.Count > 1) {
            Messagebox.showWarn("text_multigrouplocationchange");
            return;
        }
        StartCoroutine(LoadLocationCoroutine(loc));
    }
    
    /// <summary>
    /// Loads the map.
    /// </summary>
    /// <param name="cloc">Location of the map, a town TownView name</param>
    /// <param name="mapmode">Mapmode specifications</param>
    public void LoadMap(string cloc, string mapmode) {
        // Opens the map without a journey, which LoadMapCoroutine loads additively over the
        // current location.
        LoadMap(cloc, mapmode, null, false);
    }

    public void LoadMapJourney(Journey j, bool askPause = false) {
        // travelDir 1 opens the map at the route's fromTown; any other value opens it at toTown.
        // The map mode is always "loading".
        string la = (j.travelDir == 1 ? j.route.fromTown : j.route.toTown);
        string lm = "loading";
        LoadMap(la, lm, j, askPause);
    }

    private bool isLoadingMap = false;

    private void LoadMap(string location, string mapmode, Journey journey, bool askPause) {
        // isLoadingMap is cleared only at the end of LoadMapCoroutine, so a second request during
        // that coroutine is dropped with a warning.
        if(isLoadingMap) {
            Debug.LogWarning("LoadMap is already in progress from a previous invocation. Not loading again until the previous load has finished");
            return;
        }

        // A split party is refused before the flag is set, so the refusal does not block later map
        // loads.
        if(cp.partypart.Count > 1) {
            Messagebox.showWarn("text_multigrouplocationchange");
            return;
        }
        isLoadingMap = true;
        // Fog of war is copied into the current location's state before the location may be hidden
        // or replaced by the map.
        saveFogOfWar();
        map.location = location;
        map.mapmode = mapmode;
        StartCoroutine(LoadMapCoroutine(journey, askPause));
    }
    
    /// <summary>
    /// Closes the Worldmap
    /// </summary>
    /// <remarks>coroutineless because coroutine loading for asset bundle loading is screwed up</remarks>
    public void closeMap(bool reactivateLocation) {
        // Destroy takes effect at the end of the frame, so map.mv is still readable below for
        // lastmovement.
        if(map.mv != null) {
            Destroy(map.mv.gameObject);
        }
        currentParty.SetActive(true);
        // true brings the hidden location back; false keeps the map's last movement for
        // findEntrySignpost and destroys the location, leaving currentLocation null.
        if(reactivateLocation) {
            currentLocation.gameObject.SetActive(true);
            currentLocation.UpdateMainUIView();
        } else {
            if(map.mv != null) {
                lastMapMovement = map.mv.lastmovement;
            }
            if(currentLocation != null) {
                Destroy(currentLocation.gameObject);
            }
            currentLocation = null;
        }
        map.mv = null;
        this.setActiveUI(UIType.main);
        // The scene lock stays on while the party is loading and is released otherwise.
        lockMovementScene = cp.isLoading;
    }
    
    /// <summary>
    /// Starts the travel.
    /// </summary>
    /// <remarks>Basically for assigning final currentLocation view to old, no longer moving view</remarks>
    public void startTravel() {
        // The travel-map view becomes the current location; the previous view is destroyed unless
        // it already is that map view.
        if(currentLocation != null && currentLocation != map.mv) {
            Destroy(currentLocation.gameObject);
        }
        currentLocation = map.mv;
    }
    #endregion AwakeInitMethods
    
    #region Map Creation Coroutine
    /// <summary>
    /// Loads the travel map scene. Without a journey it is loaded additively and the current
    /// location is only hidden; with one it replaces the loaded scenes. Inside scenes saved during
    /// a journey event are restored here during a game load.
    /// </summary>
    private IEnumerator LoadMapCoroutine(Journey j = null, bool askPause = false) {
        showLoadingScreen(LanveLio.Loca("text_loading_map"));
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        this.setActiveUI(UIType.travelmap);
        cp.isLoading = true;
        string travelmapname = "travelmap2d";
        yield return StartCoroutine(LoadAssetBundleForAsset(travelmapname, AssetType.level));
        AsyncOperation ao;
        if(j == null) {
            ao = Application.LoadLevelAdditiveAsync(travelmapname);
        } else {
            ao = Application.LoadLevelAsync(travelmapname);
        }
        // A null operation means the level switch did not start; the else branch warns and returns
        // to the main UI.
        if(ao != null) {
            while(!ao.isDone) { 
                // Progress is reported against 0.9, so 0.45 shows 50%.
                updateLoadingProgress(ao.progress);
                yield return new WaitForEndOfFrame();
            }

            showLoadingScreen(LanveLio.Loca("text_loading_map_init"));
          
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            GameObject mainobj = GameObject.FindGameObjectWithTag("TravelMap");
            
            CraftyInputController.setMouselook(false);
            GC.Collect();
            // The location stays in memory, only inactive, so closeMap(true) can reactivate it.
            if(currentLocation != null) {
                currentLocation.gameObject.SetActive(false);
            }
            
            //always play worldmap ambient
            MusicControl.PlayAmbient("map", false);
            // The party object is hidden while the map is shown; closeMap activates it again.
            currentParty.SetActive(false);
            map.resetMapController();
            map.SetMapView(mainobj.GetComponent<MapView>());
            
            //Journey
            if(isLoadingGame) {
                Debug.Log("Mapload: checking for saved currentevent");
                // Saves from version 137 on that stopped on a journey event with an inside scene
                // reopen that scene; the journey is prepared instead of forced, and j is cleared
                // so forceJourney below is skipped.
                if(cp.savedVersion >= 137 && !string.IsNullOrEmpty(cp.ISactive) && j.currentevent != null) {
                    Debug.Log("Mapload: loading inside scene " + cp.ISactive);
                    //HACK: Manual Hack
                    j.doBreak("eventload", false);
                    map.prepareJourney(j);
                    yield return StartCoroutine(RestoreInsideScene());
                    j = null;
                } else if(cp.savedVersion < 137 && !string.IsNullOrEmpty(cp.ISactive)) {
                    Debug.Log("Mapload: Missing data for Rest Restore because of legacy saved game");
                } else {
                    Debug.Log("Mapload: Failed to restore ISactive " + cp.savedVersion + " / " + cp.ISactive + " / " + j.currentevent);
                }
            }
            if(j != null) {
              // Starts the journey on the map; askPause comes from the caller, which for a loaded
              // game depends on the route being by land.
              map.forceJourney(j, askPause);
            }
            hideLoadingScreen();
        } else {
            Messagebox.showWarn("PANIC: Failed Loading Travelmap!");
            hideLoadingScreen();
            setActiveUI(UIType.main);
        }
        // All loading flags are cleared and the bundle is released whether or not the map loaded.
        cp.isLoading = false;
        isLoadingGame = false;
        isLoadingMap = false;
        this.UnloadTempAssetBundle();
    }
    #endregion Map Creation Coroutine
    
    #region AssetBundle methods
    
    /// <summary>
    /// Holds at most one bundle at a time. Each loader sets it to null before opening a new one
    /// without unloading the old one, so UnloadTempAssetBundle has to run once the level or asset
    /// has been taken from it.
    /// </summary>
    public AssetBundle TempAssetBundle { get; private set; }
    
    /// <summary>
    /// Looks up which bundle file lists the asset and opens it synchronously. The coroutine form
    /// only lets callers yield on it; when no bundle is listed, TempAssetBundle stays null.
    /// </summary>
    public IEnumerator LoadAssetBundleForAsset(string assetName, AssetType assetType) {
        this.TempAssetBundle = null;

        var assetBundleFileUrl = ContentInfoLoader.Instance.FindAssetInAssetBundles(assetName, assetType);
        if(!string.IsNullOrEmpty(assetBundleFileUrl)) {
            log.DebugJG("Asset '" + assetName + "' found in asset bundle: " + assetBundleFileUrl + ". Loading compressed asset bundle.");

            MCP.mInst.TempAssetBundle = AssetBundle.CreateFromFile(assetBundleFileUrl);

            yield break;
        }

        Debug.Log("No Asset Bundle found for " + assetName);

        yield break;
    }
    
    /// <summary>
    /// Synchronous variant that opens the bundle and loads the named object from it. It returns
    /// null, and logs an error, when no bundle is listed, the bundle cannot be opened, or the
    /// object is missing. The bundle stays open until UnloadTempAssetBundle.
    /// </summary>
    public UnityEngine.Object LoadAssetFromUncompressed(string assetPath, AssetType assetType) {
        this.TempAssetBundle = null;
        UnityEngine.Object returnValue = null;
        
        var assetBundleFilePath = ContentInfoLoader.Instance.FindAssetInAssetBundles(assetPath, assetType);
        if(!string.IsNullOrEmpty(assetBundleFilePath)) {
            log.DebugJG("Asset '" + assetPath + "' found in asset bundle: " + assetBundleFilePath + ". Loading uncompressed asset bundle.");
            MCP.mInst.TempAssetBundle = AssetBundle.CreateFromFile(assetBundleFilePath);
            
            if(MCP.mInst.TempAssetBundle != null) {
                //NOTE fileextension already got cut off in request
                string pr = KGFUtility.RemoveFileExtension(KGFUtility.GetFileNameFromFilePath(assetPath));
                returnValue = MCP.mInst.TempAssetBundle.Load(pr);
            }
        }

        if(returnValue == null) {
            log.Error(Logger.User.Dev, "Failed to load asset '" + assetPath + "' from asset bundle file '" + assetBundleFilePath + "'.");
        }

        return returnValue;
    }
    
    public void UnloadTempAssetBundle() {
        if(this.TempAssetBundle != null) {
            // Unloading with false releases the bundle's own data while objects already loaded
            // from it stay alive.
            this.TempAssetBundle.Unload(false);
            this.TempAssetBundle = null;
        }
    }
    
    #endregion
    
    #region Kleiner Gelber Fleck Minimap and Worldmap
    
    /// <summary>
    /// Sets the current location's fog of war data to the saved game struct
    /// </summary>
    private void saveFogOfWar() {
        // Only towns and dungeons keep fog-of-war data; on the travel map, or with no location,
        // nothing is stored.
        LocationDataState las = null;
        if(currentLocation is TownView) {
            las = (currentLocation as TownView).ts;
        } else if(currentLocation is DungeonView) {
            las = (currentLocation as DungeonView).ds;
        }
        if(las != null) {
            //Save fog of war string
            las.fowData = mapsys.GetSaveString();
            //Also save fog of war size to avoid inconsitencies when updates modify the resolution
            las.fowSize = new Point(mapsys.itsDataModuleMinimap.itsFogOfWar.itsResolutionX, mapsys.itsDataModuleMinimap.itsFogOfWar.itsResolutionY);
        }
    }

    /// <summary>
    /// Called when a global quest state changes
    /// to recalculate minimap icons
    /// </summary>
    /// <param name='questid'>Which quest step for which quest</param>
    private void OnQuestStateChanged(string questid) {
        // Quest icons are recalculated only when a town is shown.
        if(currentLocation is TownView) {
            (currentLocation as TownView).UpdateMapIcons();
        }
        
        //trigger the quest step of the state, if it has one, since it is not instantly
        //done when finalizing quests
        int stepToRun = cp.queststate[questid].step -1;
        
        // The quest's step counter is one ahead of the step list index: step 3 runs
        // steps[2].script, and step 0 gives -1, which runs nothing. Script errors are logged with
        // the script text; any other failure goes to the outer catch for diagnosis.
        try {
            if(stepToRun >= 0) {
                string script = QuestDefinition.quest[questid].steps[stepToRun].script;
                if(!string.IsNullOrEmpty(script)) {
                    try {
                        currentLocation.engine.Execute(script);
                    } catch(Jurassic.JavaScriptException jse) {
                        Debug.LogWarning("Failed executing queststep " + questid + "."+stepToRun + " (" + jse.Message +"):\n" + script);
                    }
                }
            }
        } catch(Exception e) {
            // Names the likely cause: an unknown quest id, listing all known ids, or a step index
            // beyond the quest's step list.
            string what = string.Empty;
            if(!QuestDefinition.quest.ContainsKey(questid)) {
                what = "QuestID " + questid + " unknown";
                foreach(string from in QuestDefinition.quest.Keys) {
                    what = what + "\n" + from;
                }
            } else if(QuestDefinition.quest[questid].steps.Count <= stepToRun) {
                what = "Quest " + questid + " only has " + QuestDefinition.quest[questid].steps.Count.ToString() + " step entries, but trying to access " + stepToRun;
            } else {
                what = "darn, should work...";
            }
            
            Debug.LogWarning("Failed accessing queststep " + questid + "." + stepToRun + ": " + what + "\n" + e.Message);
        }
        
        // An open questbook is redrawn so it shows the new state right away.
        if(QuestbookControl.mInst.isVisible) {
            QuestbookControl.mInst.showWindow();
        }
    }
    
    /// <summary>
    /// Fills the mapsys std properties and kgf-mapsys data modules
    /// </summary>
    private void initializeMapSystem(LocationView lv) {
        //Enable Minimap
        MinimapEnabled(true);
        //Set the Minimap properties
        mapsys.itsDataModuleMinimap.itsPhoto.itsPixelPerMeter = lv.mapPhoto.pixelsPerMeter;
        // The minimap photo uses the location's pixel density and custom bounds, and the scene is
        // measured before fog of war is sized.
        mapsys.itsDataModuleMinimap.itsPhoto.itsUseCustomBounds = true;
        mapsys.itsDataModuleMinimap.itsPhoto.itsCustomBounds = lv.mapPhoto.customBounds;
        mapsys.MeasureScene();
        //set the cover for full fog of war
        MinimapFoWCover.updateCover();
        
        Vector3 size = lv.mapPhoto.customBounds.size;
        
        //mapscale was 8 earlier. With new PPM it should still be ok.
        //This needs to be at least at royal palace 20, church dngf0126 max 40
        //but all towns should be ok with 20
        //65 weird dngf046
        //350 for thorwal map 
        //dngf051 needs 8 for size, which is not compatible with dngf094 16
        // 24 for caralev map
        
        //maxres for towns and dungeons
        float maxres = lv is TownView ? 20f : 80f;
        // The fog-of-war grid is the photo size divided by the map scale, clamped to 2..maxres and
        // rounded. Example: a town 96 by 240 units with scale 8 gives 12 by 30, clamped to 12 by
        // 20; a dungeon 40 by 300 with scale 2 gives 20 by 80.
        float mapscale = lv is TownView ? 8f : 2f;
        //Determine Fog of war resolution
        Point fsize = new Point(
            Mathf.RoundToInt(Mathf.Clamp(size.x / mapscale, 2.0f, maxres)),
            Mathf.RoundToInt(Mathf.Clamp(size.z / mapscale, 2.0f, maxres))
        );
        mapsys.itsDataModuleMinimap.itsFogOfWar.itsResolutionX = fsize.X;
        mapsys.itsDataModuleMinimap.itsFogOfWar.itsResolutionY = fsize.Y;
        //Initialize fog of war
        mapsys.InitFogOfWar();
        //Reveal (restore) saved minimap data
        if(lv is TownView) {
            // Towns and dungeons use their own reveal distances from the global settings.
            mapsys.itsDataModuleMinimap.itsFogOfWar.itsRevealDistance = GlobalSettings.sys.mapsetTown.revealDist;
            mapsys.itsDataModuleMinimap.itsFogOfWar.itsRevealedFullDistance = GlobalSettings.sys.mapsetTown.fullRevealDist;

            if(cp.townstate.ContainsKey(lv.intname)) {
                var l = cp.townstate[lv.intname];
                // Saved fog is restored only if it was stored at the same grid size. On a mismatch
                // the saved string is cleared, so the location starts unrevealed and the next save
                // stores the new size.
                if(l.fowSize.X == fsize.X && l.fowSize.Y == fsize.Y) {
                    mapsys.LoadFromString(l.fowData);
                } else {
                    Debug.LogWarning("Town FoW-Data Size mismatch: " + l.fowSize.X + " != " + fsize.X + " || " + l.fowSize.Y + " != " + fsize.Y);
                    l.fowData = string.Empty;
                }
            }
        } else if(lv is DungeonView) {
            mapsys.itsDataModuleMinimap.itsFogOfWar.itsRevealDistance = GlobalSettings.sys.mapsetDungeon.revealDist;
            mapsys.itsDataModuleMinimap.itsFogOfWar.itsRevealedFullDistance = GlobalSettings.sys.mapsetDungeon.fullRevealDist;
            if(cp.dungeonstate.ContainsKey(lv.intname)) {
                var l = cp.dungeonstate[lv.intname];
                if(l.fowSize.X == fsize.X && l.fowSize.Y == fsize.Y) {
                    mapsys.LoadFromString(l.fowData);
                } else {
                    Debug.LogWarning("Dungeon FoW-Data Size mismatch: " + l.fowSize.X + " != " + fsize.X + " || " + l.fowSize.Y + " != " + fsize.Y);
                    l.fowData = string.Empty;
                }
            }
        }
    }
    
    #endregion Worldmap

    #region Dungeon and Town Coroutine

    /// <summary>
    /// Loads a town or dungeon scene behind the loading screen, checks DLC ownership, sets up the
    /// minimap and cameras, then waits for initDungeon or initTown, which start finalizeLoading.
    /// </summary>
    private IEnumerator LoadLocationCoroutine(string loc, LocationState spectarget = null) {
        lockMovementScene = true;
        
        //test translation, if not exists, cut of dng for translation lookup
        string transloc = LanveLio.Loca(loc+"_0");
        // If the "_0" lookup still begins with "dng", a second key is built from "d" plus the name
        // after its first three characters; for example "dngf046" then uses "df046_0".
        if(transloc.Substring(0,3) == "dng") {
            transloc = LanveLio.Loca("d"+loc.Substring(3)+"_0");
        }
        showLoadingScreen(transloc);
        // While the party object is hidden, this object's AudioListener is switched on;
        // finalizeLoading switches it off again.
        currentParty.SetActive(false);
        gameObject.GetComponent<AudioListener>().enabled = true;
        cp.isLoading = true;
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        GC.Collect();
        
        if(!extraDebugMode) {
            yield return StartCoroutine(LoadAssetBundleForAsset(loc, AssetType.level));
            
            AsyncOperation ao = Application.LoadLevelAsync(loc);
            if(ao != null) {
                saveFogOfWar();
                // Activation is held back so the old location's map photo can be destroyed and the
                // progress display shown before the new scene appears.
                ao.allowSceneActivation = false;
                List <GameObject> todest = new List <GameObject>();
                if(currentLocation != null && currentLocation.mapPhoto != null) {
                    todest.Add(currentLocation.mapPhoto.gameObject);
                }
                
                if(todest.Count > 0) {
                    foreach(GameObject destroya in todest) {
                        Destroy(destroya);
                    }
                }
    
                while(!ao.isDone) { 
                    // Unity stops reporting progress at 0.9 while activation is held back, so
                    // reaching 0.9 is the cue to show the activation text and release the scene.
                    if(ao.progress >= 0.9f) {
                        showLoadingScreen(LanveLio.Loca("text_loading_loc_activate", transloc));
                        yield return new WaitForEndOfFrame();
                        yield return new WaitForEndOfFrame();
                        ao.allowSceneActivation = true;
                    } else {
                        updateLoadingProgress(ao.progress);
                        yield return new WaitForEndOfFrame();
                    }
                }

                showLoadingScreen(LanveLio.Loca("text_loading_loc_init", transloc));
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                GC.Collect();
                // Unused assets are released after every location load except on macOS.
                if(IsMac == false) {
                    ao = Resources.UnloadUnusedAssets();
                    while(!ao.isDone) {
                        yield return new WaitForEndOfFrame();
                    }
                }
            } else {
                // If the level could not be started, the coroutine still continues and then finds
                // no location object, which shows the warning below.
                hideLoadingScreen();
                Messagebox.showWarn("PANIC: Failed loading " + loc);
            }
            
            this.UnloadTempAssetBundle();
        }
        
        GameObject mainobj = GameObject.FindGameObjectWithTag("TownDungeon");
        // Missing DLC content makes the location count as not found; see CheckSteamOwnership.
        bool stok = CheckSteamOwnership(mainobj);
        if(mainobj != null && stok) {
            LocationView lv = mainobj.GetComponent<LocationView>();
            // A location without a map photo disables the minimap; with one, fog of war is sized
            // and restored.
            if(lv.mapPhoto == null) {
                MinimapEnabled(false);
            } else {
                initializeMapSystem(lv);
            }
            
            // From here on, loc is the view's intname, which the dungeon statistics check below
            // receives.
            loc = lv.intname;

            GameObject towncam = TownCam.gameObject;
            GameObject dungeoncam = DungeonCam.gameObject;
        
            // Outside a game load, entering a new location ends any recorded inside scene, so a
            // later save does not reopen it.
            if(!isLoadingGame) {
                cp.ISactive = String.Empty;
                cp.ISid = String.Empty;
            }
            // Dungeons use the dungeon camera and towns the town camera; partycam and bcam are
            // switched to the active one before initialization.
            if(lv is DungeonView) {
                NGUITools.SetActive(towncam, false);
                NGUITools.SetActive(dungeoncam, true);
                partycam = dungeoncam.camera;
                bcam = partycam.GetComponent<BobCamera>();
                showLoadingScreen(LanveLio.Loca("text_loading_loc_dungeon", transloc));
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return StartCoroutine(initDungeon(spectarget));
                StatsController.CheckStatsOriginalDungeon(loc);
            } else {
                NGUITools.SetActive(towncam, true);
                NGUITools.SetActive(dungeoncam, false);
                partycam = towncam.camera;
                bcam = partycam.GetComponent<BobCamera>();
                showLoadingScreen(LanveLio.Loca("text_loading_loc_town", transloc));
                yield return new WaitForEndOfFrame();
                yield return new WaitForEndOfFrame();
                yield return StartCoroutine(initTown(spectarget));
            }
        } else {
            // A missing location object or missing DLC content only warns; the scene lock and
            // cp.isLoading stay as set above.
            hideLoadingScreen();
            if(!stok) {
                Messagebox.showWarn("PANIC: Didn't Find StosfTownDungeon tagged object at " + loc);
            } else {
                Messagebox.showWarn("PANIC: Didn't Find TownDungeon tagged object at " + loc);
            }
        }
    }
    #endregion Dungeon and Town Coroutine
    
    #region Map only while minimap enable and not fullscreen
    
    /// <summary>
    /// Updates the visibility state of the kgf minimap, depending on current ui, mapactive and fullscreenmode
    /// </summary>
    public void UpdateMinimapDisplay() {
        // The minimap shows only in the main UI while a map is active and the location is not the
        // travel map. In every other case fullscreen is left first and the time display gets a
        // weather cover on the travel map or open-air camp, and a minimap cover otherwise.
        if(mapActive && currentUI == UIType.main && !(currentLocation is MapView)) {
            mapsys.SetMinimapEnabled(true);
            TimeDisplayCombiElement.i.cover = TimeDisplayCombiElement.MapCoverType.none;
        } else {
            if(mapsys.GetFullscreen()) {
                toggleMinimapFullscreen();
            }
            mapsys.SetMinimapEnabled(false);
            
            if(currentUI == UIType.travelmap || currentUI == UIType.openaircamp) {
                TimeDisplayCombiElement.i.cover = TimeDisplayCombiElement.MapCoverType.weather;
            } else {
                TimeDisplayCombiElement.i.cover = TimeDisplayCombiElement.MapCoverType.minimap;
            }
        }
    }
    
    /// <summary>
    /// Trigger for towns and dungeons only to initialize minimap
    /// </summary>
    /// <param name="setto">True if minimap can be show</param>
    public void MinimapEnabled(bool setto) {
        // Sets whether the current location can show a minimap at all; visibility is then
        // recomputed for the current UI.
        this.mapActive = setto;
        UpdateMinimapDisplay();
    }
    #endregion Map only while minimap enable and not fullscreen
    
    /// <summary>
    /// Places the player at the specified location from location state setting: position, rotation, floorlevel
    /// </summary>
    /// <param name="loc">The LocationState</param>
    /// <param name="playersizeoffset">Optional playersizeoffset</param>
    public void placePlayerAt(LocationState loc, bool playersizeoffset = false) {
        // Moves and turns the party's transform to the given state; only the yaw changes. With the
        // offset, the position is raised by half the controller height plus 0.08, so a height of 2
        // lifts it by 1.08.
        var pcoords = loc.coords;
        if(playersizeoffset) {
            var cc = currentParty.GetComponent<CharacterController>();
            pcoords += Vector3.up*(cc.height/2.0f+0.08f);
        }

        currentPartyTrans.position = pcoords;
        var r = currentPartyTrans.rotation;
        var eu = r.eulerAngles;
        eu.y = loc.rotation;
        r.eulerAngles = eu;
        currentPartyTrans.rotation = r;

        // The floor level is stored in the party's location and, in dungeons, on the view as well.
        cp.ap.loc.dlevel = loc.dlevel;
        if(currentLocation is DungeonView) {
            (currentLocation as DungeonView).currentLevel = loc.dlevel;
        }
    }
        
    
    #region Cursor Switching
    public void onMouseOver(bool controlEnabled)
    {
        // The cursor shows movement when control is enabled and a wait cursor otherwise.
        if(controlEnabled){
            CraftyCursor.setCursor(CraftyCursor.CursorType.move);    
        }else{
            CraftyCursor.setCursor(CraftyCursor.CursorType.wait);    
        }
    }
    #endregion Cursor Switching
    
    #region Inside Scene Controller Handling
    /// <summary>
    /// Returns the handling InsideSceneController for a given insidescene type
    /// </summary>
    /// <returns>Insidescene-Handler</returns>
    /// <param name="which">Insidescene Type</param>
    private InsideSceneController getControllerFor(string which) {
        // The first handler in houseControl that accepts the type wins, so list order decides
        // between overlapping handlers. An unknown type throws NotSupportedException.
        foreach(InsideSceneController handler in houseControl) {
            if(handler.handles(which)) {
                return handler;
            }
        }
        throw new NotSupportedException("Unknown house handler " + which);
    }
    
    /// <summary>
    /// Activates the Insidescene via building object
    /// </summary>
    /// <param name="which">Insidescene Type</param>
    /// <param name="house">Buildingobject</param>
    /// <param name="cb">Callback</param>
    public static void ActivateInsideSceneNoco(string which, GameObject house = null, loadDone cb = null, string forcecontroller = "") {
        // Static entry point that runs the coroutine on mInst, for callers that cannot start
        // coroutines themselves.
        mInst.StartCoroutine(mInst.ActivateInsideScene(which, house, cb, forcecontroller));
    }
    
    /// <summary>
    /// Opens an inside scene: picks the handler (or a forced one), records the scene and building
    /// in the party for saving, then either loads the scene additively or opens a cached or
    /// scene-less handler at once.
    /// </summary>
    public IEnumerator ActivateInsideScene(string which, GameObject house, loadDone cb = null, string forcecontroller = "") {
        if(IsMac) {
            Debug.Log("Trying to activate inside Scene " + which);
        }
        // The scene lock is set first; on an unknown type the lock is released again and nothing
        // opens.
        lockMovementScene = true;
        
        try {
            if(string.IsNullOrEmpty(forcecontroller)) {
                currentControl = getControllerFor(which);
            } else {
                currentControl = getControllerFor(forcecontroller);
            }
        }catch(NotSupportedException e) {
            Messagebox.showWarn(e.Message);
            lockMovementScene = false;
            yield break;
        }
        Debug.Log("Found handler for " + which + ": " + currentControl);
        
        currentControl.house=house;
        // The full name, including any "-" suffix, is stored for save and restore; the building id
        // is stored only when the house has BuildingData.
        cp.ISactive = which;
        if(house != null) {
            var bd = house.GetComponent<BuildingData>();
            if(bd != null) {
                cp.ISid = bd.ut1;
            }
        }
        
        // The suffix after the first "-" is dropped for the scene name; for example "inn-2" loads
        // and caches "inn".
        if(which.IndexOf("-") > -1) {
            which = which.Substring(0, which.IndexOf("-"));
        }
        // Handlers that need a scene load it unless it is cached. A repeated request for a scene
        // that is still loading is ignored, and the first request finishes it.
        if(currentControl.needsSubscene && !insideScenes.ContainsKey(which)) {
            if(lastLoadingSubscene == which) {
                Debug.LogWarning("Already loading inside Scene " + which + ", ignoriing second activation");
            } else {
                if(IsMac) {
                    Debug.Log("Loading inside Scene " + which);
                }
                yield return StartCoroutine(LoadHouseSubscene(which, cb));
            }
        } else {
            FinalizeLoadingSubscene(which, cb);
        }
    }
    
    /// <summary>
    /// Hides the loading screen, switches the location into inside-scene mode and opens the handler
    /// with its cached scene object. Scene-less handlers are opened with null. The callback runs
    /// last, even when no handler is set.
    /// </summary>
    private void FinalizeLoadingSubscene(string which, loadDone cb = null) {
        if(IsMac) {
            Debug.Log("Finalizing Inside Scene " + which);
        }
        if(isLoadingScreenVisible) {
            hideLoadingScreen();
        }
        
        if(currentControl != null) {
            if(currentControl.needsSubscene) {
                // The time display is covered by the minimap cover in towns and dungeons and by
                // the weather cover on the travel map.
                currentLocation.activateInsideScene(true);
                if(!(currentLocation is MapView)) {
                    TimeDisplayCombiElement.i.SetCover(TimeDisplayCombiElement.MapCoverType.minimap);
                } else {
                    TimeDisplayCombiElement.i.SetCover(TimeDisplayCombiElement.MapCoverType.weather);
                }
                currentControl.Open(insideScenes[which]);
            } else {
                currentControl.Open(null);
            }
        } else {
            Debug.LogError("FinalizeLoadingSubscene: currentControl is null!");
        }
        if(IsMac) {
            Debug.Log("Done Finalizing Inside Scene " + which);
        }
        if(cb != null) {
            cb();
        }
    }

    /// <summary>
    /// Loads the battle arena additively, checks DLC ownership, then waits for the battle screen to
    /// initialize before playing battle music and hiding the loading screen.
    /// </summary>
    public IEnumerator LoadBattleSubscene(string which) {
        lockMovementScene = true;

        yield return new WaitForEndOfFrame();
        yield return StartCoroutine(LoadAssetBundleForAsset(which, AssetType.level));
        AsyncOperation st = Application.LoadLevelAdditiveAsync(which);
        if(st != null) {
            while(!st.isDone) {
                yield return new WaitForEndOfFrame();
            }
            GC.Collect();
            //now init battle
            battle.scene = GameObject.FindGameObjectWithTag("InsideScene");
            if(CheckSteamOwnership(battle.scene) == false) {
                hideLoadingScreen();
                Messagebox.showWarn("PANIC! Error Loading Battle StofsScene *"+which+"*");
                lockMovementScene = false;
                resetController();
                GameObject.Destroy(battle.scene);
                yield break;
            }
            battle.scene.tag = String.Empty;
            Debug.Log("Initializing Battle "+battle.data.name+" in Scene " + which);
            yield return StartCoroutine(battle.initBattleScreen());
            MusicControl.PlayAmbient("battle", false);
            hideLoadingScreen();
        } else {
            Messagebox.showWarn("PANIC! Error Loading Battle Subscene *"+which+"*");
            lockMovementScene = false;
            resetController();
            hideLoadingScreen();
        }
        
        this.UnloadTempAssetBundle();
    }

    public static void startBattle(string arena, FightDefinition fd) {
        // The loading screen is shown in battle mode, which hides the picture and shows the text
        // as is.
        MCP.showLoadingScreen(LanveLio.Loca("text_startbattle"), true);
    
        mInst.battle.isNewBattle = true;
        mInst.battle.data = fd;
        // The scene lock is set before loading so movement stops while the arena loads.
        mInst.battle.updateOptions(false);
        lockMovementScene = true;
        mInst.StartCoroutine(mInst.LoadBattleSubscene(arena));
    }
    
    public static void startDebugBattle(string arena) {
        MCP.showLoadingScreen(LanveLio.Loca("text_startbattle"), true);
        
        // A battle still in progress is ended first, so a debug battle always starts new.
        if(MCP.cp.bs != null) { //force for last fight or unfinished fight
            mInst.battle.endBattle(false);
        }
        // A "DLC:" prefix is removed, and surrounding spaces are trimmed before loading.
        if(arena.Substring(0,4) == "DLC:") {
            arena = arena.Substring(4);
        }
        mInst.battle.isNewBattle = true;
    
        // Debug battles use an empty FightDefinition.
        mInst.battle.data = new FightDefinition();
    
        lockMovementScene = true;
        mInst.StartCoroutine(mInst.LoadBattleSubscene(arena.Trim()));
    }
    
    /// <summary>
    /// Loads an inside scene additively, checks DLC ownership and caches its root object by name.
    /// The handler is opened only if this scene is still the one last requested; otherwise the
    /// loaded scene is kept hidden for later use.
    /// </summary>
    public IEnumerator LoadHouseSubscene(string which, loadDone cb = null) {
       lastLoadingSubscene = which;
        showLoadingScreen(LanveLio.Loca("text_loading_inside"));
        yield return StartCoroutine(LoadAssetBundleForAsset(which, AssetType.level));
        if(IsMac) {
            Debug.Log("Start Loading 'House Subscene' Inside Scene " + which);
        }
        AsyncOperation st = Application.LoadLevelAdditiveAsync(which);
        if(st != null) {
            while(!st.isDone) {
                yield return new WaitForEndOfFrame();
            }
            if(IsMac) {
                Debug.Log("Done loading inside scene " + which + ", Running GC.Collect");
            }
            GC.Collect();
            if(IsMac) {
                Debug.Log("Trying to find InsideScene Tag inside scene " + which);
            }
            // The scene root is found by its InsideScene tag, which is cleared once the scene is
            // accepted so the next load finds its own root.
            GameObject go = GameObject.FindGameObjectWithTag("InsideScene");
            
            // Missing DLC content releases the lock, resets the controller and destroys the loaded
            // root, so nothing from the scene stays visible.
            if(CheckSteamOwnership(go) == false) {
                hideLoadingScreen();
                Messagebox.showWarn("Error Loading StosfScene " + which);
                lockMovementScene = false;
                if(which == lastLoadingSubscene) {
                    lastLoadingSubscene = string.Empty;
                }
                resetController();
                GameObject.Destroy(go);
                yield break;
            }
            
            go.tag = String.Empty;
            insideScenes.Add(which,  go);
            if(which == lastLoadingSubscene) {
                // Finalizing opens the handler and runs the callback before the pending name is
                // cleared.
                FinalizeLoadingSubscene(which, cb);
                lastLoadingSubscene = string.Empty;
            } else {
                go.SetActive(false);
            }
        } else {
            // On a failed level load, the loading screen is hidden, the pending name is cleared,
            // and the location returns to its normal state.
            if(isLoadingScreenVisible) {
                hideLoadingScreen();
            }
            Messagebox.showWarn("Error Loading InsideScene " + which);
            Debug.Log("Error Loading InsideScene " + which);
            if(which == lastLoadingSubscene) {
                lastLoadingSubscene = string.Empty;
            }
            lockMovementScene = false;
            resetController();
        }
        
        this.UnloadTempAssetBundle();
    }
    #endregion Inside Scene Controller Handling
    
    
    /// <summary>
    /// Starts the button and preference sync below.
    /// </summary>
    private void OnLockRotationClick() {
        StartCoroutine(lockRotationUpdate());
    }
    
    private IEnumerator lockRotationUpdate() {
        // Waits until the end of the frame, then sets the button to the minimap's current static
        // mode and stores that mode for the next start.
        yield return new WaitForEndOfFrame();
        lockRotationButton.isDown = mapsys.GetModeStatic();
        PlayerPrefs.SetInt("mapsysstatic", mapsys.GetModeStatic() ? 1 : 0);
    }
    
    #region Reset controller to standard without sub-scene
    /// <summary>
    /// Returns the location to normal play after an inside scene, a battle or a load: the location
    /// leaves inside-scene mode, then music, UI type, tooltip, party camera input and the main view
    /// are updated. Any location that is neither dungeon nor travel map is treated as a TownView.
    /// </summary>
    public void resetController(bool isLoading = false) {
        if(currentLocation is TownView) {
            (currentLocation as TownView).UpdatePlacementByTrigger();
        }
        
        // Wealth above 25000 or exactly 0 unlocks an achievement each time the controller is
        // reset.
        if(cp.TotalWealth > 25000) {
            mInst.StatsController.SetAchievementUnlocked("ACH_SAVE_DUCATS_250");
        } else if(cp.TotalWealth == 0) {
            mInst.StatsController.SetAchievementUnlocked("ACH_SPEND_ALL_MONEY");
        }
        
        currentControl = null;
        currentLocation.activateInsideScene(false);
        currentLocation.updatePartypartManagement();
        currentLocation.ReapplyCameraSetup();

        // Dungeons play dungeon music with the main UI, the travel map plays map music with the
        // travel-map UI, and towns play town music, refresh map icons and, outside loading, update
        // the flags.
        if(currentLocation is DungeonView) {
            MusicControl.PlayAmbient("dungeon", false);
            setActiveUI(UIType.main);
        } else if(currentLocation is MapView) {
            MusicControl.PlayAmbient("map", false);
            setActiveUI(UIType.travelmap);
        } else {
            MusicControl.PlayAmbient("town", false);
            setActiveUI(UIType.main);
            (currentLocation as TownView).UpdateMapIcons();
            if(!isLoading) {
                (currentLocation as TownView).UpdateWavingFlags();
            }
        }
        UICraftyTooltip.ShowText(null, String.Empty);
        // Re-enables the party camera's UI input, which fullscreen minimap or inside scenes may
        // have turned off.
        setUIPartyCamActive(true);
        
        currentLocation.UpdateMainUIView();
    }
    #endregion Reset controller to standard without sub-scene

    #region KGF Related stuff
    public void MapmodeDirectfly() {
        // Switches the world map controller into "directfly" mode.
        map.mapmode = "directfly";
    }
    
    public void toggleMinimapFullscreen() {
        
        // Only works with a map system and an active minimap. While fullscreen, the party camera's
        // UI input is off so clicks go to the map; leaving fullscreen also stops any map panning.
        if(mapsys != null && mapActive) {
            bool toFullscreen = !mapsys.GetFullscreen();
            mapsys.SetFullscreen(toFullscreen);
            setUIPartyCamActive(!toFullscreen);
            if(!toFullscreen) {
                mapsys.StopMapPanning();
            }
        }
    }
    
    private IEnumerator DelayedSetMinimapTarget(GameObject which) {
        // Waits three frames before setting the minimap target.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        Debug.Log("toggleMinimap: Setting Target delayed now");
        mapsys.SetTarget(which);
    }

    public bool blockEnvironmentClicks {
        get {
            //if window is open, all clicks on the environment must be eaten, unless we are using NullColliders
            return (mapsys != null && mapsys.GetFullscreen())
                   || WindowManager.OpenCount > 0;
        }
    }
    #endregion KGF Related stuff
    
    #region Mouse Hover Handling Delegates
    public void onMouseOut(bool controlEnabled){
        CraftyCursor.setCursor(CraftyCursor.CursorType.standard);    
    }
    #endregion Mouse Hover Handling Delegates

    #region Global Cursor SHow/Hide
    public static void toggleCursor(bool enable) {
        // While movement is locked, the cursor is always shown, whatever is requested; a visible
        // cursor is never locked.
        if(lockMovement) {
            enable = true;
        }
        Screen.showCursor = enable;
        Screen.lockCursor = !enable;
    }
    #endregion Global Cursor SHow/Hide

    #region External Character Window Call
    public static void ShowCharacter(PlayerCharacter pc) {
        // Ignored during level-up. Only the portrait whose character id matches is highlighted; a
        // null character clears all highlights and returns to the last shown UI.
        if(CharacterScreen.mInst.inLevelupMode) {
            return; //Ignore attempts to open character window
        }
        var arr = DDCharacters.charViewList;
        for(int i = 0; i < arr.Count; i++) {
            if(pc != null && arr[i].basechar != null && arr[i].basechar.id == pc.id) {
                arr[i].highlight = true;
            } else {
                arr[i].highlight = false;
            }
        }
        if(pc != null) {
            CharacterScreen.mInst.ShowCharacter(pc);
            mInst.setActiveUI(UIType.character);
        } else {
            mInst.setActiveUI(mInst.lastShownUI);
        }
    }

    /// <summary>
    /// Same highlighting as ShowCharacter, without opening the sheet or changing the UI; null
    /// clears every highlight.
    /// </summary>
    public static void HighlightCharacter(PlayerCharacter pc) {
        var arr = DDCharacters.charViewList;
        for(int i = 0; i < arr.Count; i++) {
            if(pc != null && arr[i].basechar != null && arr[i].basechar.id == pc.id) {
                arr[i].highlight = true;
            } else {
                arr[i].highlight = false;
            }
        }
    }
    
    /// <summary>
    /// Sets the name highlight, not the portrait highlight, for every portrait whose id is in the
    /// array; a null array clears them all.
    /// </summary>
    public static void HighlightMultiCharacter(PlayerCharacter[] pc) {
        var arr = DDCharacters.charViewList;
        for(int i = 0; i < arr.Count; i++) {
            bool highlight = false;
            if(pc != null && arr[i].basechar != null) {
                foreach(PlayerCharacter pci in pc) {
                    if(pci.id == arr[i].basechar.id) {
                        highlight = true;
                        break;
                    }
                }
            }
            arr[i].namehighlight = highlight;
        }
    }
    #endregion External Character Window Call
   
    #region Utility Methods
	/// <summary>
	/// Builds the path from the object up to the root. For example, Leaf under Child under Root
	/// gives "/Root/Child/Leaf".
	/// </summary>
	public static string GetGameObjectPath(GameObject obj) {
	    string path = "/" + obj.name;
	    while (obj.transform.parent != null) {
	        obj = obj.transform.parent.gameObject;
	        path = "/" + obj.name + path;
	    }
	    return path;
	}
	
	/// <summary>
	/// Starts loading the main menu and destroys the three persistent objects. If the level switch
	/// does not start, it falls back to killing the process outside the editor.
	/// </summary>
	public static void ExitGame() {
        var ao = Application.LoadLevelAsync("mainmenu");
        Destroy(MCP.mInst.currentParty);
        Destroy(MCP.mInst.mapsys.gameObject);
        Destroy(MCP.mInst.gameObject);
        if(ao == null) {
            //Mac-OSX fix workaround: force a quit
            MCP.mInst.reallyExit = true;
            if(!Application.isEditor) {
                var currentProcess = System.Diagnostics.Process.GetCurrentProcess();
                currentProcess.Kill();
            }
        }
    }
    #endregion Utility Methods

    #region Loading Screen Methods

    /// <summary>
    /// Shows the loading screen with custom text
    /// </summary>
    /// <param name="what">What to display</param>
    public static void showLoadingScreen(string what, bool isBattle = false) {
        // Does nothing when no loading panel is assigned. The language-specific picture is
        // reloaded only when the panel turns on and the language has changed since the last load.
        if(mInst.loadingScreen == null) {
            return;
        }
        
        if(!mInst.loadingScreen.gameObject.activeSelf) {
            NGUITools.SetActive(mInst.loadingScreen.gameObject, true);
            if(mInst.loadingscreentex != LanveLio.instance.currentLanguage) {
                mInst.loadingscreentex = LanveLio.instance.currentLanguage;
                mInst.texLoading.mainTexture = GlobalImgRepo.Get("loadingscreen/loadingscreen_" + mInst.loadingscreentex, false);
            }
        }
        
        UICraftyTooltip.ShowText(null, String.Empty);
        mInst.loadingWhat = what;
        // Battle mode hides the picture and shows the text exactly as given; otherwise it is
        // prefixed with the localized loading word.
        mInst.texLoading.gameObject.SetActive(!isBattle);
        if(isBattle) {
            mInst.lblLoading.text = what;
        } else {
            string loadstr = LanveLio.Loca("text_loading");
            // Lookup returning its own key means localization is not ready, so three dots are
            // shown instead.
            if(loadstr == "text_loading") {
                //HACK Android caused an exception as not initialized, just fallback to ...
                mInst.lblLoading.text = "...";
            } else {
                mInst.lblLoading.text = LanveLio.Loca("text_loading") + " " + mInst.loadingWhat;
            }
        }
        MCP.mInst.isLoadingScreenVisible = true;
    }

    /// <summary>
    /// Hides the loading screen
    /// </summary>
    public static void hideLoadingScreen() {
        // Unlike showLoadingScreen, this does not check for a missing panel.
        NGUITools.SetActive(mInst.loadingScreen.gameObject, false);
        MCP.mInst.isLoadingScreenVisible = false;
    }

    /// <summary>
    /// Update the Loading percentage display
    /// </summary>
    /// <param name="progress">Progress in %</param>
    public static void updateLoadingProgress(float progress) {
        // Scales progress so Unity's 0.9 loading ceiling shows as 100%; for example, 0.45 displays
        // 50.
        mInst.lblLoading.text = string.Format("{0} {1}: {2}%", LanveLio.Loca("text_loading"), mInst.loadingWhat, Mathf.RoundToInt(progress / 0.9f * 100));
    }

    #endregion Loading Screen Methods
    
    #region Movement allowance methods
    /// <summary>
    /// Movement is allowed when no party or no cp.ap is loaded; otherwise cp.ap.canMove decides.
    /// </summary>
    public static bool canMove {
        get {
            if(cp == null) {
                return true;
            }
            if(cp.ap == null) {
                return true;
            }
            return cp.ap.canMove;
        }
    }

    /// <summary>
    /// Enables or disables the first UICamera found under the party object; without one, only a
    /// warning is logged.
    /// </summary>
    public static void setUIPartyCamActive(bool isactive) {
        UICamera uic = mInst.currentParty.GetComponentInChildren<UICamera>();
        if(uic != null) {
            uic.enabled = isactive;
        } else {
            Debug.LogWarning("No UICamera found", MCP.mInst.currentParty);
        }
    }
    
    /// <summary>
    /// Lists every character that cannot move or needs carrying, and names the first one. A single
    /// name uses a message chosen by that character's gender; several names are joined with commas
    /// into one message. With nobody listed, nothing is shown.
    /// </summary>
    public static void warnCantMove() {
        if(cp == null || cp.ap == null) {
            return;
        }
        var pp = cp.ap;
        PlayerCharacter whom = null;
        
        List<string> namlist = new List<string>();
        foreach(PlayerCharacter p in pp.character) {
            if(p.canMoveParty == false) {
                namlist.Add(p.shortname);
                if(namlist.Count == 1) {
                    whom = p;
                }
            } else if(p.needCarry == true) {
                namlist.Add(p.shortname);
                if(namlist.Count == 1) {
                    whom = p;
                }
            }
        }

        if(namlist.Count == 1) {
            string lockey = (whom.geschlecht == Gender.m) ? "text_partycantmove_single_male" : "text_partycantmove_single_female";
            Messagebox.showWarn(LanveLio.Loca(lockey, whom.shortname));
        } else if(namlist.Count > 1) {
            string namestr = KGFUtility.JoinToString<string>(namlist, ", ");
            Messagebox.showWarn(LanveLio.Loca("text_partycantmove_multi", namestr));
        }
    }

    private void HandleVoiceoverEvent(string code) {
        // Voiceover events from localization are always played as the standard type.
        HandleVoiceover(code, VoiceoverType.standard);
    }
    #endregion

    #region Trader handling
    /// <summary>
    /// Returns the first TraderMarketplace handler in houseControl, or null if there is none.
    /// </summary>
    public TraderMarketplace getTravelTrader() {
        foreach(var tsc in houseControl) {
            if(tsc is TraderMarketplace) {
                return (tsc as TraderMarketplace);
            }
        }
        return null;
    }
    
    #endregion
    
    public static void HandleVoiceover(string code, VoiceoverType tp = VoiceoverType.standard) {
        // Does nothing before Awake or when no voiceover component is assigned.
        if(mInst != null && mInst.voiceoversc != null) {
            if(tp == VoiceoverType.dialog) {
                mInst.voiceoversc.HandleVODialogue(code);
            } else if(tp == VoiceoverType.standard) {
                mInst.voiceoversc.HandleVoiceover(code);
            } else { 
                mInst.voiceoversc.HandleVoiceoverDirect(code, true);
            }
        }
    }
    #region Steam DLC Checks
    
    /// <summary>
    /// Returns true, meaning allowed, when Steam is not running, the object is missing, neither a
    /// LocationView nor an InsideScene is found below it, or its requiredid is 0. Otherwise the
    /// required DLC must be installed. A LocationView is checked before an InsideScene.
    /// </summary>
    private bool CheckSteamOwnership(GameObject go) {
        if(Steamworks.SteamInterface == null) {
            return true;
        }
        if(go == null) {
            return true;
        }
        LocationView lc = go.GetComponentInChildren<LocationView>();
        AppID aid;
        if(lc != null) {
            if(lc.requiredid != 0) {
                aid = new AppID((ulong)lc.requiredid);
            } else {
                return true;
            }
        } else {
            InsideScene isc = go.GetComponentInChildren<InsideScene>();
            if(isc != null) {
                if(isc.requiredid != 0) {
                    aid = new AppID((ulong)isc.requiredid);
                } else {
                    return true;
                }
            } else {
                return true;
            }
        }
        
        return Steamworks.SteamInterface.Apps.IsDlcInstalled(aid);
    }
    #endregion
    
    #endregion 
    #region Depcration: UIControl

	/// <summary>
	/// Sets the UI Control menu buttons
	/// </summary>
	/// <param name="menuids">List of MenuIDs</param>
	/// <param name="helptext">List of Helptexts to show</param>
	public static void setMenu(int[] menuids, string[] helptext) {
	    // Kept only for old callers; it logs a warning and changes nothing.
	    Debug.LogWarning("Call to setMenu obsolete");
	}

	/// <summary>
	/// Disables the menu button.
	/// </summary>
	/// <param name="which">Which Button.</param>
	/// <param name="dodisable">If set to <c>true</c> disable.</param>
	public static void disableMenuButton(int which, bool dodisable) {
        // Kept only for old callers; it logs a warning and leaves the button as it is.
        Debug.LogWarning("Call to disableMenuButton obsolete");
	}
    #endregion Deprecated UIControl Part
}
