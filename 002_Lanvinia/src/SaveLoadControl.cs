using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using PRIVIVAN;
using PRIVIVAN.Model;

using UnityEngine;

/// <summary>
/// Save/load window: lists save files from the local or Steam Cloud folder, shows details of the
/// picked entry and runs load, save, quick save and quick load; the static methods reach the scene
/// object through i.
/// </summary>
public class SaveLoadControl : WindowControl
{
	/// <summary>
	/// The save game path.
	/// </summary>
	public string savePath = "/data/";
	/// <summary>
	/// The game prefab for the list of games
	/// </summary>
	public GameObject gamePrefab;
	/// <summary>
	/// The separator prefab.
	/// </summary>
	public GameObject sepPrefab;
	/// <summary>
	/// the currently selected saveGameInfo
	/// </summary>
	public SaveGameInfo selGameInfo;
	/// <summary>
	/// The content panel.
	/// </summary>
	public CraftyDraggablePanel content;
	/// <summary>
	/// The content panel.
	/// </summary>
	public CraftyScroll scrollContent;
	/// <summary>
	/// The action button.
	/// </summary>
	public UICraftyImageButton action;
	/// <summary>
	/// The save game name input
	/// </summary>
	public UIInput saveGameName;
	/// <summary>
	/// object to enable/disable SteamCloud Checkbox / Handling
	/// </summary>
	public GameObject steamCloudObject;
	/// <summary>
	/// the checkbox for steamcloud to enable it
	/// </summary>
	public UICheckbox cbSteamCloud;
	/// <summary>
	/// The instance
	/// </summary>
	public static SaveLoadControl i;
	/// <summary>
	/// The games.
	/// </summary>
	List<Game> games;
	/// <summary>
	/// The isload variable.
	/// </summary>
	bool isLoad = true;
	/// <summary>
	/// The ispause variable.
	/// </summary>
	bool isPause = false;
	/// <summary>
	/// Denotes if this game can use steamcloud
	/// </summary>
	private bool steamCloud = false;

	/// <summary>
	/// p, if this save game should be stored / loaded from the steam cloud
	/// </summary>
	/// <value><c>true</c> if this instance is using use steamcloud; otherwise, <c>false</c>.</value>
	public bool UseSteamCloud
	{
		get { return steamCloud; }
	}
	
	/// <summary>
	/// Called when a game object is created.
	/// </summary>
	private void Start () {
		// The static helpers (showLoad, showSave, QuickSave, QuickLoad, continueMenuGame) all go
		// through i, so they fail until Start has run on this object.
		i = this;
		InitSteamcloudSetting ();
	}
	
	void Update () {
	}

	/// <summary>
	/// Fills the game list with existing gamefiles
	/// </summary>
	/// <param name="autoAsFirst">If set to <c>true</c> auto gets to first position.</param>
	private void fillGameList(bool autoAsFirst = true)
	{
		List<string> saves = new List<string> ();

		// Steam Cloud and local are exclusive: with cloud on, local saves and the bundled saves
		// are not listed.
		if (steamCloud) {			
			saves.AddRange (Directory.GetFiles (GlobalSettings.SteamCloudPath, "*.dsa1save"));
		} else {
			// Save/Load lokal.
			string[] tempList = Directory.GetFiles(GlobalSettings.SavegamePath, "*.dsa1save");
			foreach(string s in tempList){
				saves.Add(s);
			}

			// Added for dummy saveGame.
			tempList= Directory.GetFiles(GlobalSettings.GetDataPath(ContentType.Core), "*.dsa1save");
			foreach(string s in tempList){
				saves.Add(s);
			}
		}
		        
		games = new List<Game>(saves.Count);
		foreach(var game in saves) {
			// Compares the full path by exact string, so the data path must be built the same way
			// as the one returned by Directory.GetFiles for the skip to match.
			if (game == (GlobalSettings.GetDataPath(ContentType.Core)+"start.dsa1gime")) {
				// ignore "start" placeholder for new game
				continue;
			}

			// The file write time is the sort key and the date shown in the list.
			var dt = File.GetLastWriteTime(game);

			var g = new Game(Path.GetFileNameWithoutExtension(game), game, dt);
			games.Add(g);
		}
		// Newest first. With autoAsFirst, "auto" is pushed ahead only when it is the left
		// argument, so the comparison is not symmetric and its final place can depend on the sort.
		games.Sort(delegate(Game x, Game y)
		           {
				if (autoAsFirst) {
					if (x.name == "auto") {
						return -1;
					}
				}
		                return y.dt.CompareTo(x.dt);
		           });
	}

	/// <summary>
	/// Displays the game list.
	/// </summary>
	private void displayGameList() {
		// clear current list
		var l = content.GetComponentsInChildren<Transform>();
		foreach (var i in l) {
			if (content.transform != i) {
				Destroy(i.gameObject);
			}
		}
		
		content.ResetPosition();
		// count is the last index; for an empty list it is -1 and the loop below does nothing.
		var count = games.Count - 1;
		for (var i = 0; i <= count; i++) {
			var go = NGUITools.AddChild(content.gameObject, gamePrefab);
			// Rows are 53 units apart; each separator sits 51 units below its row, e.g. row 2 at
			// -106 and its separator at -157. No separator follows the last row.
			go.transform.localPosition = Vector3.down * (i * 53f);

			if(i != count) {
				// Add Separator
				var g2 = NGUITools.AddChild(content.gameObject, sepPrefab);
				g2.transform.localPosition = Vector3.down * (i * 53f + 51f);
			}
			
			SaveGameEntry sge = go.GetComponent<SaveGameEntry>();

			var currentGame = games[i];
			string date = string.Format ("{0} - {1}", currentGame.dt.ToString(LanveLio.cultureinfo.DateTimeFormat.ShortDatePattern), currentGame.dt.ToString(LanveLio.cultureinfo.DateTimeFormat.ShortTimePattern));
			// The list index i becomes the entry id that OnClick later uses to index games, so
			// games must not be refilled or reordered between display and click.
			sge.setEntry(currentGame.name, date, i);
			sge.slc = this;
		}
		content.ResetPosition();

		scrollContent.ScrollTo (1f);
		scrollContent.updateScrollContent ();
	}
	
	/// <summary>
	/// Do show load.
	/// </summary>
	private void doShowLoad() {
		// The Steam Cloud flag is read again every time the window opens, so the list below comes
		// from the folder currently chosen.
		InitSteamcloudSetting ();
		showWindow();
		NGUITools.SetActive(saveGameName.gameObject, false);
		selGameInfo.hideGame();
		isLoad = true;
		action.targetLabel.text = LanveLio.Loca("text_loadgame");
		// Load stays disabled until an entry with readable game data is picked in OnClick.
		action.isEnabled = false;

		fillGameList ();
		displayGameList();
	}

	private void InitUseSteamcloud() {
		// Without a Steam interface the saved preference is ignored and local storage is always
		// used.
		if (Steamworks.SteamInterface != null) {
			steamCloud = (PlayerPrefs.GetInt ("useSteamCloud", 0) == 1);
		} else {
			steamCloud = false;
		}
	}

	private void InitSteamcloudSetting() {
		InitUseSteamcloud ();
		cbSteamCloud.isChecked = steamCloud;
		steamCloudObject.SetActive (Steamworks.SteamInterface != null);
	}

	/// <summary>
	/// Do show save.
	/// </summary>
	private void doShowSave() {
		InitSteamcloudSetting ();
		showWindow();
		NGUITools.SetActive(saveGameName.gameObject, true);
		saveGameName.text = MCP.mInst.loadGameName;
		selGameInfo.hideGame();
		isLoad = false;
		action.targetLabel.text = LanveLio.Loca("text_savegame");
		action.isEnabled = true;

		fillGameList ();
		displayGameList();
	}

	/// <summary>
	/// Shows a loadGame screen.
	/// </summary>
	public static void showLoad(bool frompause = true) {
		i.isPause = frompause;
		i.doShowLoad();
	}
	
	/// <summary>
	/// Shows a saveGame screen.
	/// </summary>
	public static void showSave() {
		// always from pause
		i.isPause = true;
		i.doShowSave();
	}
	

	/// <summary>
	/// load savegame list AFTER changing Checkbox OnSteamCloudChange
	/// </summary>
	public void OnSteamcloudChange(bool newstate) {
		steamCloud = newstate;
		// Keeps the choice across sessions; InitUseSteamcloud reads it back each time the window
		// opens.
		PlayerPrefs.SetInt ("useSteamCloud", newstate ? 1 : 0);
		fillGameList (true);
		displayGameList ();
	}

	/// <summary>
	/// Raises the click event.
	/// </summary>
	/// <param name="id">The identifier.</param>
	public void OnClick(int id) {
		var componentsInChildren = content.GetComponentsInChildren<SaveGameEntry>();
		foreach (var saveGameEntry in componentsInChildren) {
			saveGameEntry.selectEntry(saveGameEntry.id == id);
			if (saveGameEntry.id == id) {
				// Parses the file only on first selection; loadGameData returns at once once
				// gameloaded is set.
				games[id].loadGameData(null);
				if (games[id].gameloaded) {
					// now show game infos on the right
					// only show action if this has game data
					selGameInfo.setGame(games[id]);
					action.isEnabled = true;
				} else {
					selGameInfo.hideGame();
					// An unreadable entry can still be overwritten when saving but never loaded.
					action.isEnabled = !isLoad;
				}
				
				if (!isLoad) {
					// in saveGame: set chosen game in savename field
					saveGameName.text = games[id].name;
				}
			}
		}
	}

	public void OnScroll(float delta) {
		scrollContent.OnScroll(delta);
	}

	/// <summary>
	/// Continues the menu game.
	/// </summary>
	public static void continueMenuGame() {
		var loadgameslist = i;
		// Sorts without putting "auto" first, so games[0] is the newest save; with no save files
		// this index throws.
		loadgameslist.fillGameList(false);
		loadMenuGame(i.games[0].path, null);
	}
	
	/// <summary>
	/// Loads the menu game.
	/// </summary>
	/// <param name="path">Path of the game file.</param>
	public static void loadMenuGame(string path, DifficultySetting diff = null) {
		// LoadGameComm carries the path and difficulty into the next scene, so it is kept alive
		// with DontDestroyOnLoad before startGame.
		GameObject load=GameObject.FindGameObjectWithTag("LoadGameComm");
		if (load == null) {
			Messagebox.show("Panic: Load game Comm not found!");
			return;
		}
			
		LoadGameComm lgc=load.GetComponent<LoadGameComm>();
		lgc.gamepath=path;
		if (diff != null) {
			lgc.diff = diff;
			lgc.useDifficulty = true;
		} else {
			lgc.useDifficulty = false;
		}
		DontDestroyOnLoad (load);
		
		i.GetComponent<MainMenuControl>().startGame();
	}
	
	/// <summary>
	/// Raises the action click event.
	/// </summary>
	public void OnActionClick() {
		if (isLoad) {
			Close(true);
			if (MCP.mInst != null) {
				// Inside a running game the party is loaded directly; from the main menu the path
				// goes through LoadGameComm.
				MCP.LoadGameStatic(selGameInfo.g.loadGame ());
				MCP.mInst.loadGameName=selGameInfo.g.name;
			} else {
				loadMenuGame(selGameInfo.g.path, null);
				return;
			}
		} else {
			// Save
			if (saveGameName.text.Length > 2) {
				// set gamename for pause button
				MCP.mInst.loadGameName = saveGameName.text;
				if(!checkGameExists(saveGameName.text)) {
					// An empty name is passed, so the file name given to SaveGame comes from
					// MCP.mInst.loadGameName set above, not from this argument.
					doExecuteSave(string.Empty);
				} else {
					Confirmbox.askNormal("text_confirmoverwrite", delegate(bool ok) { 
						if (ok) {
							doExecuteSave(string.Empty);
						} 
					}, true);
				}
			}
		}
	}

	/// <summary>
	/// Checks if the specified game does exist.
	/// </summary>
	/// <param name="gamename">Gamename.</param>
	private bool checkGameExists(string gamename) {
		if (steamCloud) {
			return File.Exists (GlobalSettings.SteamCloudPath + "/" + gamename + ".dsa1save");
		} else {
			return File.Exists (GlobalSettings.SavegamePath + "/" + gamename + ".dsa1save");
		}
	}

	/// <summary>
	/// Runs as a coroutine so the "saving" message can draw before SaveGame blocks the frame.
	/// </summary>
	private void doExecuteSave(string sgn = "")
	{
		StartCoroutine (doExecuteSaveCo (sgn));
	}

	private IEnumerator doExecuteSaveCo(string sgn = "") {
		Messagebox.show("text_savinggame", false);
		// Waits three frames so the message box is on screen before the save starts.
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		yield return new WaitForEndOfFrame ();
		MCP.mInst.SaveGame (sgn);
		// A quick save does not open the save window; a normal save redraws it so the new file
		// shows in the list.
		if (sgn != "quick") {
			doShowSave ();
		}
		Messagebox.show ("text_gamesaved", false);
	}
	
	/// <summary>
	/// Do quicksave function incl. QS filename.
	/// </summary>
	public static void QuickSave() {
		i.doExecuteSave("quick");
	}

	/// <summary>
	/// Do quickload function incl. QS filename
	/// </summary>
	public static void QuickLoad() {
		string savefile = GlobalSettings.SavegamePath + "/quick.dsa1save";
		if (i.steamCloud) {
			savefile = GlobalSettings.SteamCloudPath + "/quick.dsa1save";
		}

		if (File.Exists(savefile)) {
		
			Confirmbox.askNormal("text_reallyquickload", delegate(bool ok) {
				if (!ok) {
					return;
				}
				// If the Game constructor throws, the catch closes the stream, logs and returns
				// without loading.
				FileStream s = new FileStream(savefile, FileMode.Open, FileAccess.Read, FileShare.Read);
				Game game = null;
				try {
					var  dt = File.GetLastWriteTime(savefile);
					game = new Game(Path.GetFileNameWithoutExtension(savefile), savefile, dt, s);
					s.Close();
				} catch (Exception e) {
					// MCP.mInst is checked before LogError because it may be absent here.
					if (MCP.mInst) {
						MCP.LogError("Failed loading file " + savefile + " for Loadgame list:\n" + e);
					}
					if (s != null) {
						s.Close();
					}
					return;
				}
				
				// Load the game
				Party party = game.loadGame();
				if (party != null) {
					MCP.LoadGameStatic(party);
				}
				}, true);
		}
	}

	/// <summary>
	/// Close the window this instance.
	/// </summary>
	private void Close(bool forceNoPause=false) {
		hideWindow();
		if (isPause && !forceNoPause) {
			PauseMenu.show();
		}
	}

	/// <summary>
	/// Closes the dialog. (onclick event handler)
	/// </summary>
	public void CloseDialog() {
		Close (false);
	}

	/// <summary>
	/// function required by windowcontrol, isn't it?
	/// </summary>
	public override void closeWindow ()
	{
		Close (false);
	}
	/// <summary>
	/// Game entry item of the list.
	/// </summary>
	public class Game {
		public string name;
		public string path;
		public DateTime dt;

		public bool gameloaded;
		public List<string> membernames;
		public long igtime;
		public string location;

		public Game(string n, string _path, DateTime changed, Stream str) {
			name = n;
			path = _path;
			dt = changed;
			loadGameData(str);
		}
		
		public Game(string n, string _path, DateTime changed) {
			name = n;
			path = _path;
			dt = changed;
			this.gameloaded = false;
		}
		
		/// <summary>
		/// Deserializes the whole Party. Saves older than CURRENTVERSION are read a second time as
		/// raw XML so fields the serializer no longer maps can be brought over.
		/// </summary>
		public Party loadGame() {
			FileStream sr = new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.Read);
			XmlSerializer serializer = new XmlSerializer(typeof(Party));
			
			Party party = null;
			party = (Party)serializer.Deserialize(sr);
			if (party.savedVersion < Party.CURRENTVERSION) {
				// may need to fix xml parts
				XmlDocument doc = new XmlDocument();
				// No resolver, so external entities and DTDs named in a save file are not fetched.
				doc.XmlResolver = null;
				// Rewinds the same stream the serializer already read.
				sr.Seek(0, SeekOrigin.Begin);
				doc.Load(sr);
				if (party.savedVersion < 136) {
					Journey.FixAllJourneyXML(party, doc.DocumentElement);
				}
				if (party.savedVersion < 135) {
					// Before version 135 the time was a float currentTime; -1 marks "not found"
					// and keeps the deserialized value.
					float oldTime = XmlTools.tryGetChildFloat(doc.DocumentElement, "currentTime", -1, true);
					if (oldTime > -1) {
						party.currentTime = oldTime;
					}
					Debug.LogError("Oldversionsave Timestamp set to " + party.ctime.ToString());
				}
			}
			sr.Close();
			
			return party;
		}
		
		/// <summary>
		/// Reads only the summary for the details panel: member short names, in-game time and
		/// location. Errors are logged and leave gameloaded false, so the next call tries again.
		/// </summary>
		public void loadGameData(Stream str=null) {
			if (gameloaded) {
				return;
			}
			
			try {
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				if(str != null){
					doc.Load(str);
				} else {
					doc.Load(path);
				}
				var root = doc.DocumentElement;
				
				var nl = root.SelectNodes("partypart/PartyPart/character/PlayerCharacter/shortname");
				membernames = new List<string>(nl.Count);
				foreach(XmlNode cn in nl) {
					membernames.Add(cn.InnerText);
				}
				
				int version = XmlTools.tryGetChildInt(root, "savedVersion", 0, true);
				if (version < 135) {
					// Old saves stored days as a float; times 86400 gives seconds, e.g. 1.5 days
					// becomes 129600.
					igtime = (long)(XmlTools.tryGetChildFloat(root, "currentTime", 0, true) * DSATime.oneDay);
				} else {
					igtime = XmlTools.tryGetChildLong(root, "ctime/timestamplong", 0, true);
				}
				var loc = root.SelectSingleNode("partypart/PartyPart/loc/dungeon");
				if (loc != null) {
					location = loc.InnerText;
				} else {
					// "???" is shown when the save has no dungeon location.
					location = "???";
				}
				gameloaded = true;
			} catch (Exception e) {
				Debug.Log("Error loading " + path);
				Debug.LogException(e);
			}
		}
	}
}
