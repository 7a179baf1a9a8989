// The engine's part for the game, a host: builds MCP's object with what its fields hold, then runs frames until the game has started.
using System;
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
		mcp.partycam = Add<Camera>("TownCam", mcp.currentParty.transform);
		mcp.partycam.gameObject.AddComponent<UICamera>();
		Add<Camera>("DungeonCam", mcp.currentParty.transform).gameObject.SetActive(false);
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
		mcp.UIChars = Add<DDCharacters>("UIChars");
		Slot(mcp.UIChars.transform);
		mcp.map = Add<MapController>("Map");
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
		GameHost.Build();
		bool started = GameHost.Run(3000);
		Console.WriteLine("--- after " + Time.frameCount + " frames");
		if (MCP.cp != null) {
			Console.WriteLine("party loaded: " + MCP.cp.ap.character.Count + " characters (" + string.Join(", ", MCP.cp.ap.character.ConvertAll(c => c.shortname)) + ") at " + MCP.cp.ap.loc.dungeon);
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
