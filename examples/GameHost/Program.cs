// The engine's part for the game, a host: builds what a loaded level's scene holds (the game level's MCP object with what its fields
// hold and the dialog window, the main menu, the intro, a town, dungeon, travel map or fight's arena) and a battle character's prefab,
// loads the game level and runs frames until the game has started.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Edelweiss.DecalSystem;
using PRIVIVAN.Model;
using UnityEngine;

public static class GameHost {
	static Transform under;
	public static Messagebox box;

	static GameObject Node(string name, Transform parent = null, bool active = true) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent ?? under;
		go.SetActive(active);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component {
		return Node(name, parent).AddComponent<T>();
	}

	// A portrait slot of the party bar, with the parts its view shows.
	static void Slot(Transform bar) {
		CharacterView v = Add<CharacterView>("CharacterSlot", bar);
		Transform t = v.transform;
		v.cname = Add<UILabel>("Name", t);
		v.gameObject.AddComponent<UICraftyColorTint>().target = v.cname;
		v.charimg = Add<UITexture>("Picture", t);
		v.health = Add<UIFilledSprite>("LE", t);
		v.magic = Add<UIFilledSprite>("AE", t);
		v.charfg = Add<UIPanel>("Foreground", t);
		v.charhl = Add<UIPanel>("Highlight", t);
		v.peMode = Node("PEMode", t);
		v.charbgover = Node("Background", t);
		v.stance = Add<UISprite>("Stance", t);
		v.statDead = Add<UISprite>("Dead", t);
		v.statDisplay = new UISprite[6];
		for (int i = 0; i < 6; i++) v.statDisplay[i] = Add<UISprite>("State" + i, t);
	}

	// A music player with its two sources, which it crossfades, and a town tune, its fallback for every list.
	static MusicControl Music(string name) {
		MusicControl m = Add<MusicControl>(name);
		m.audio1 = Add<AudioSource>("Source1", m.transform);
		m.audio2 = Add<AudioSource>("Source2", m.transform);
		m.musicTown = new[] { new AudioClip { name = "town", length = 60f } };
		return m;
	}

	// A loaded level's scene, which has no file here: the game level holds MCP's object, the main menu its menu and the intro its
	// control; the other levels are places, which need the game's data.
	static void Level(string level) {
		if (level == "game") Build();
		else if (level == "mainmenu") Menu();
		else if (level == "intro") Intro();
		else Scene(level);
	}

	// A level's scene, which has no file here: a town (an end of a travel route) holds its view on an object tagged TownDungeon,
	// with its weather system and the signpost where the party enters; its serialized list is empty, not null.
	static void Scene(string level) {
		if (level == "travelmap2d") Map();
		Arena(level);
		if (Dungeondefinition.repo.ContainsKey(level)) Dungeon(level);
		if (!TravelRoute.repo.Values.Any(r => r.fromTown == level || r.toTown == level)) return;
		GameObject go = new GameObject(level) { tag = "TownDungeon" };
		TownView town = go.AddComponent<TownView>();
		town.intname = level;
		town.partiesInRange = new List<string>();
		town.usws = Add<UniStormWeatherSystem>("Weather", go.transform);
		town.weathersys = town.usws.gameObject;
		town.usws.sun = Node("Sun", town.weathersys.transform);
		Signpost entry = Add<Signpost>("Entry", go.transform);
		entry.triggertyp = PRIVIVAN.TriggerType.wegweiser;
		Add<KGFMapIcon>("Icon", entry.transform);
	}

	// The main menu's scene: the menu on its object (the load screen beside it is built by the run) and the object tagged
	// LoadGameComm, which hands a chosen save on to the game level.
	static void Menu() {
		new GameObject("MainMenu").AddComponent<MainMenuControl>();
		new GameObject("LoadGameComm") { tag = "LoadGameComm" }.AddComponent<LoadGameComm>();
	}

	// The intro's scene: its control with the source that plays its tune, going on to the main menu.
	static void Intro() {
		IntroControl intro = new GameObject("Intro").AddComponent<IntroControl>();
		intro.gameObject.AddComponent<AudioSource>();
		intro.MusicUpdated = intro.MusicLegacy = new AudioClip { name = "intro", length = 60f };
	}

	// A dungeon's scene: its view on an object tagged TownDungeon, a floor object per level of its definition with its doors and chests
	// (their animations and the parts that a chest's layouts show) and the entrance where the party comes in.
	static void Dungeon(string level) {
		GameObject go = new GameObject(level) { tag = "TownDungeon" };
		go.AddComponent<DungeonView>().intname = level;
		foreach (Dungeonlevel dl in Dungeondefinition.repo[level].level.Values) {
			Transform floor = Node("floor " + dl.level, go.transform).transform;
			foreach (int id in dl.door.Keys) {
				GameObject d = Node("Door", floor, false);
				DungeonDoor door = d.AddComponent<DungeonDoor>();
				door.doorid = id;
				door.anim = d.AddComponent<Animation>();
				door.toopen = door.toclose = door.tocrash = new AnimationClip { name = "door" };
				d.SetActive(true);
			}
			foreach (int id in dl.chest.Keys) {
				Chest chest = Add<Chest>("Chest", floor);
				chest.chestid = id;
				chest.gameObject.AddComponent<Animation>();
				chest.chestMaterials = new List<Material> { new Material() };
				Transform hinge = Node("cp_lid_hinge", chest.transform).transform;
				for (int i = 1; i <= 5; i++) {
					Add<MeshRenderer>("cp_chest_0" + i, chest.transform);
					Add<MeshRenderer>("cp_chest_0" + i + "_lid", hinge);
				}
			}
		}
		Add<Entrance>("Entrance", go.transform);
	}

	// The travel map's scene: its view on an object tagged TravelMap, with its camera and the party's land and sea markers, a path
	// along each travel route (named as the route, from its start town to its end) and a town at each end, ready for clicks.
	static void Map() {
		GameObject go = new GameObject("travelmap2d") { tag = "TravelMap" };
		MapView mv = go.AddComponent<MapView>();
		mv.mapCam = Add<Camera>("MapCam", go.transform);
		mv.landChar = Node("LandChar", go.transform);
		mv.seaChar = Node("SeaChar", go.transform);
		mv.mappaths = TravelRoute.repo.Values.Select(r => {
			MapPathView p = Add<MapPathView>(r.name, go.transform);
			p.townFrom = r.fromTown;
			p.townTo = r.toTown;
			p.type = r.type;
			p.gameObject.AddComponent<StrudeMeshCreate>();
			p.gameObject.AddComponent<iTweenPath>().nodes = new List<Vector3> { Vector3.zero, Vector3.forward * r.distance };
			return p;
		}).ToArray();
		foreach (string town in mv.mappaths.SelectMany(p => new[] { p.townFrom, p.townTo }).Distinct()) {
			MapTownView t = Add<MapTownView>("tv_" + town, go.transform);
			t.mv = mv;
			t.intname = town;
			t.isReady = true;
			t.selLight = Add<Light>("Light", t.transform).gameObject;
			t.questMarkerPrefab = new GameObject("QuestMarker");
		}
	}

	// A fight's arena (a level that a fight, global or a dungeon's, names): its view on an object tagged InsideScene, a grid of tiles at
	// their grid points (named as the view looks them up, placed before they wake), two start zones, the escape fields, the path marker's
	// parts, the terrain, the main camera under the point it looks at and the action camera. There is no arena art.
	static void Arena(string level) {
		IEnumerable<FightDefinition> fights = GlobalFight.repo.Values.Concat(Dungeondefinition.repo.Values.SelectMany(d => d.level.Values).SelectMany(l => l.fight.Values));
		if (!fights.Any(f => f.arena.Split(',').Any(a => a.Trim() == level))) return;
		GameObject go = new GameObject(level) { tag = "InsideScene" };
		BattleArenaView bav = go.AddComponent<BattleArenaView>();
		Transform t = go.transform;
		bav.tileparent = Node("Tiles", t);
		for (int x = 0; x < 8; x++)
			for (int y = 0; y < 8; y++) {
				GameObject tile = Node(string.Format("coll_{0:d2}_{1:d2}", x, y), bav.tileparent.transform, false);
				tile.transform.localPosition = new Vector3(x, 0f, y);
				tile.AddComponent<MiniTileView>().globalpos = new Vector2(x, y);
				tile.SetActive(true);
			}
		bav.startZoneCenter = new[] { new Point(1, 1), new Point(6, 6) };
		bav.startZoneSize = 1;
		bav.escapeField = new[] { new Point(0, 7), new Point(7, 0) };
		bav.charparent = Node("Characters", t);
		bav.pathholder = Add<DS_Decals>("Path", t).transform;
		bav.pathmarker = Node("PathMarker", t, false);
		bav.pathmarker.AddComponent<DS_DecalProjector>();
		bav.lineren = Add<LineRenderer>("Line", t);
		bav.lineren.gameObject.AddComponent<HighlightableObject>();
		Add<Terrain>("Terrain", t);
		bav.maincamLookat = Node("LookAt", t).transform;
		Add<Camera>("Camera", bav.maincamLookat).tag = "MainCamera";
		Camera action = Add<Camera>("ActionCam", t);
		action.tag = "ActionCam";
		action.gameObject.AddComponent<SmoothFollowCS>();
	}

	// A battle character's prefab, its art missing: its behaviour (which brings its controller, highlight and accessories) with its
	// sounds, its audio source and its animator with root motion; a prefab's serialized lists and arrays are empty, not null, but for
	// the one skin that a hero's look is given.
	static void BattleChar(GameObject go) {
		go.AddComponent<BattleCharBehaviour>().audioset = new BattleCharBehaviour.BCBAudioSettings();
		go.AddComponent<AudioSource>();
		go.AddComponent<Animator>().applyRootMotion = true;
		BattleCharAccessory bca = go.GetComponent<BattleCharAccessory>();
		bca.mainmats = new[] { new Material() };
		foreach (FieldInfo f in typeof(BattleCharAccessory).GetFields())
			if (f.GetValue(bca) == null && typeof(IList).IsAssignableFrom(f.FieldType)) f.SetValue(bca, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
	}

	// The host's start: each loaded level gets its scene and the battle prefabs their scripts; then the game level loads.
	public static void Start() {
		Engine.LevelLoaded += Level;
		Resources.prefabs["battle/"] = BattleChar;
		Application.LoadLevel("game");
	}

	// MCP's battle controller, its sounds, its initiative row with its slots, its buttons and BP label in the combat UI (the main UI's
	// first right button is its auto battle toggle), the parent of the characters' heads-up displays, and their prefab with the prefabs
	// of the messages it shows, kept out of the scene under an inactive object as prefabs are.
	static void Battle(MCP mcp, MainUIView ui) {
		BattleController bc = mcp.battle = Add<BattleController>("Battle");
		bc.audioset = new BattleController.BCAudioSettings();
		Transform t = mcp.UICombat.transform;
		bc.iv = Add<InitiativeView>("Initiative", t);
		bc.iv.iniview = new IniBattleCharView[4];
		for (int i = 0; i < bc.iv.iniview.Length; i++) {
			IniBattleCharView v = bc.iv.iniview[i] = Add<IniBattleCharView>("Slot" + i, bc.iv.transform);
			v.cname = Add<UILabel>("Name", v.transform);
			v.charimg = Add<UITexture>("Picture", v.transform);
			v.health = Add<UIFilledSprite>("LE", v.transform);
			v.magic = Add<UIFilledSprite>("AE", v.transform);
			v.charfg = Add<UIPanel>("Foreground", v.transform);
			v.charbg = Add<UIPanel>("Background", v.transform);
		}
		bc.buttonEnqueueCharacter = Add<UICraftyImageButton>("Secure", t);
		bc.buttonRepeatAttack = Add<UICraftyImageButton>("Repeat", t);
		bc.bplabel = Add<UILabel>("BP", t);
		bc.buttonAutoBattle = ui.icButton1;
		bc.charHUD = Node("HUD", t);
		Transform prefabs = Node("Prefabs", bc.transform, false).transform;
		BattleCharUI hud = Add<BattleCharUI>("CharHUD", prefabs);
		hud.charname = Add<UILabel>("Name", hud.transform);
		hud.lblCharHealth = Add<UILabel>("Health", hud.transform);
		hud.barCharHealth = Add<UIFilledSprite>("Bar", hud.transform);
		hud.AEmod = Add<UILabel>("AEmod", prefabs).gameObject;
		hud.LEmod = Add<UILabel>("LEmod", prefabs).gameObject;
		hud.Message = Add<UILabel>("Message", prefabs).gameObject;
		bc.prefabHUD = hud.gameObject;
	}

	// MCP's object stays inactive while its children are built and its fields set; activating it runs the Awakes.
	public static MCP Build() {
		GameObject main = new GameObject("MCP");
		main.SetActive(false);
		under = main.transform;
		Add<Camera>("UICamera");
		MCP mcp = main.AddComponent<MCP>();
		main.AddComponent<AudioListener>();
		main.AddComponent<LanveLio>();
		mcp.currentParty = Node("Party");
		mcp.currentParty.AddComponent<CharacterController>();
		mcp.currentParty.AddComponent<CraftyMouseLook>();
		mcp.currentParty.AddComponent<CraftyInputController>();
		mcp.partycam = Add<Camera>("TownCam", mcp.currentParty.transform);
		mcp.partycam.gameObject.AddComponent<UICamera>();
		mcp.partycam.gameObject.AddComponent<CraftyMouseLook>();
		Add<Camera>("DungeonCam", mcp.currentParty.transform).gameObject.AddComponent<UICamera>().gameObject.SetActive(false);
		mcp.mapsys = new GameObject("Minimap").AddComponent<KGFMapSystem>();
		mcp.lblVersion = Add<UILabel>("Version");
		mcp.devPanel = Node("DevPanel", null, false).AddComponent<UIPanel>();
		mcp.devInfoLabel = Add<UILabel>("DevInfo", mcp.devPanel.transform);
		mcp.loadingScreen = Add<UIPanel>("LoadingScreen");
		mcp.texLoading = Add<UITexture>("LoadingTexture", mcp.loadingScreen.transform);
		mcp.lblLoading = Add<UILabel>("LoadingLabel", mcp.loadingScreen.transform);
		mcp.UIBottom = Node("UIBottom", null, false);
		mcp.UICompass = Node("UICompass", null, false);
		mcp.UICombat = Node("UICombat", null, false);
		mcp.UIMap = Node("UIMap", null, false);
		mcp.UITimeMinimap = Node("UITimeMinimap");
		TimeDisplayCombiElement clock = mcp.UITimeMinimap.AddComponent<TimeDisplayCombiElement>();
		clock.timeDisp = Add<UISprite>("Hand", clock.transform);
		clock.coverSprite = Add<UISprite>("Cover", clock.transform);
		clock.mapControlParent = Node("MapControls", clock.transform);
		clock.mapControlButtons = new UICraftyImageButton[0];
		MainUIView ui = Add<MainUIView>("MainUI");
		ui.icButton1 = Add<UICraftyImageButton>("Right1", ui.transform);
		ui.icButton2 = Add<UICraftyImageButton>("Right2", ui.transform);
		ui.icButton3 = Add<UICraftyImageButton>("Right3", ui.transform);
		ui.icLeftButton1 = Add<UICraftyImageButton>("Left1", ui.transform);
		ui.icLeftButton2 = Add<UICraftyImageButton>("Left2", ui.transform);
		ui.icLeftButton3 = Add<UICraftyImageButton>("Left3", ui.transform);
		// The party bar's portrait slots, as the scene holds them: room for six heroes and the spare slots kept for companions and hirelings.
		mcp.UIChars = Add<DDCharacters>("UIChars");
		for (int i = 0; i < 7; i++) Slot(mcp.UIChars.transform);
		mcp.map = Add<MapController>("Map");
		mcp.mph = Add<MultiPartyHandling>("Parties");
		mcp.weatherstuff = Node("Weather", null, false);
		mcp.locationLabel = Add<UILabel>("Location");
		mcp.timeCont = Add<TimeController>("Time");
		mcp.musicHD = Music("MusicHD");
		mcp.musicLegacy = Music("MusicLegacy");
		mcp.musicLegacy.gameObject.SetActive(false);
		mcp.footstepsc = Add<FootstepSoundControl>("Footsteps");
		mcp.footstepsc.playa = mcp.footstepsc.gameObject.AddComponent<AudioSource>();
		mcp.voiceoversc = Add<VoiceoverSoundControl>("Voiceover");
		mcp.lockRotationButton = Add<UICraftyImageButton>("LockRotation");
		CraftyConsole console = Add<CraftyConsole>("Console");
		console.igconsole = Node("Window", console.transform, false);
		console.consoleout = Add<UILabel>("Output", console.transform);
		console.consolein = Add<UIInput>("Input", console.transform);
		box = Add<Messagebox>("Messagebox");
		box.window = Add<UIPanel>("Window", box.transform);
		box.text = Add<UILabel>("Text", box.transform);
		// The dialog window that talk, and a dungeon's hint, show their texts and choices in.
		Dialog d = Add<Dialog>("Dialog");
		Transform t = d.transform;
		d.window = Add<UIPanel>("Window", t);
		d._text = Add<UILabel>("Text", t);
		d._headline = Add<UILabel>("Headline", t);
		d._image = Add<UITexture>("Image", t);
		d._imagebg = Add<UITexture>("ImageBg", t);
		d.pnlMain = Add<UISprite>("Main", t);
		d.pnlaMain = Add<UIAnchor>("Anchor", t);
		d.btChoice = new UICraftyImageButton[7];
		d.btChoiceText = new UILabel[7];
		for (int i = 0; i < 7; i++) {
			d.btChoice[i] = Add<UICraftyImageButton>("choice" + (i + 1), t);
			d.btChoice[i].target = Add<UISprite>("Background", d.btChoice[i].transform);
			d.btChoiceText[i] = Add<UILabel>("Caption", d.btChoice[i].transform);
		}
		Battle(mcp, ui);
		main.SetActive(true);
		return mcp;
	}

	// The game has started once the party is loaded and the main UI is active (its compass shows in the main UI only).
	public static bool Started { get { return MCP.cp != null && MCP.mInst.UICompass.activeSelf; } }

	public static bool Run(int maxFrames) {
		for (int i = 0; i < maxFrames && !Started; i++) Engine.Frame();
		return Started;
	}
}

static class Program {
	static int Main() {
		GameHost.Start();
		bool started = GameHost.Run(3000);
		Console.WriteLine("--- after " + Time.frameCount + " frames");
		if (MCP.cp != null) {
			Console.WriteLine("party loaded: " + MCP.cp.ap.character.Count + " characters (" + string.Join(", ", MCP.cp.ap.character.ConvertAll(c => c.shortname)) + ") in " + MCP.mInst.currentLocation);
		}
		Console.WriteLine("texts (" + LanveLio.instance.currentLanguage + ") " + LanveLio.instance.MDictionary.Count + ", skills " + SkillDefinition.skills.Count
			+ ", durable effects " + DurableEffect.repo.Count + ", monsters " + NPCDefinition.repo.Count + ", items " + ItemDefinition.repo.Count
			+ ", classes " + CharacterClass.repo.Count + ", dialog partners " + GeneralDialog.dialog.Count + ", quests " + QuestDefinition.quest.Count
			+ ", trader towns " + TraderData.townTraderData.Count + ", random dialog areas " + RandomDialog.data.Count + ", global fights " + GlobalFight.repo.Count
			+ ", wonder gods " + WonderDefinition.repo.Count + ", travel routes " + TravelRoute.repo.Count + ", dungeons " + Dungeondefinition.repo.Count
			+ ", route events " + TravelRoute.fullEventList.Count + ", building event towns " + BuildingEvent.repo.Count);
		if (!string.IsNullOrEmpty(GameHost.box.text.text)) Console.WriteLine("message box: " + GameHost.box.text.text);
		Console.WriteLine("main UI active: " + started);
		return started ? 0 : 1;
	}
}
