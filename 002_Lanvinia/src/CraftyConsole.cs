/*
 * Runs an in-game debug console as a Unity component. A submitted line is split at its first
 * space, and the first word is looked up by reflection as a public method of this class, which
 * receives the rest as its single string argument. If that fails, the whole line goes to the
 * current location's Jurassic script engine, and then to a dialogue partner of the same name.
 * Output goes through logConsole into a label capped at 2000 characters and into consolelog0.txt,
 * which Awake rotates into numbered backups. Update handles the toggle key and input history, and
 * the needscroll counter makes LateUpdate keep scrolling to the bottom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;

public class CraftyConsole : MonoBehaviour
{
	// Rename the rolling background logs instead of deleting them.
	private const int rollingLogSize = 5;
	/// <summary>
	/// Log files are named LogFilePath + "consolelog" + n + ".txt", with n from 0 (the current log)
	/// up to rollingLogSize - 1, which is 4.
	/// </summary>
	private const string logFileNameBase = "consolelog";

	public GameObject igconsole;
	/// <summary>
	/// Number of LateUpdate calls that will still scroll the output to the bottom. toggle and
	/// logConsole set it to 3, and LateUpdate decrements it to 0.
	/// </summary>
	private int needscroll = 0;
	public UILabel consoleout;
	public CraftyScroll consolescroll;
	public UIInput consolein;
	/// <summary>
	/// Set in Awake to the most recently awakened console.
	/// </summary>
	public static CraftyConsole inst;
	/// <summary>
	/// Error report built by docompilecheck and checkRouteEvents. compilecheck resets it at the
	/// start of each run and logs it if it is not empty.
	/// </summary>
	private string compilerep = string.Empty;
	/// <summary>
	/// Every submitted line in order, duplicates included. The arrow keys browse it in Update.
	/// </summary>
	List<string> history;
	/// <summary>
	/// Index into history of the entry shown in the input field; -1 means the user is not browsing.
	/// </summary>
	int historypos;

	/// <summary>
	/// Prefixed straight onto the file names with no separator added, so the setting has to end
	/// with a path separator.
	/// </summary>
	string LogFilePath =>
		GlobalSettings.ConsoleLogPath;

	void toggle()
	{
		// Flips the console panel. On opening it schedules three scrolls and focuses the input; on
		// closing it drops the focus.
		NGUITools.SetActive(igconsole, !igconsole.activeSelf);
	
		if (igconsole.activeSelf)
		{
			needscroll = 3;
			consolein.selected = true;
		}
		else
		{
			consolein.selected = false;
		}
	}

	/// <summary>
	/// Registers the singleton, rotates the log files before anything is written this session, and
	/// forces the console closed if the panel starts active in the scene.
	/// </summary>
	public void Awake()
	{
		needscroll = 0;
		history = new List<string>();
		historypos = -1;
		inst = this;

		CreateRollingLogBackup();
		if(igconsole.activeSelf)
		{
			toggle();
		}
	}

	/// <summary>
	/// Runs from i = 4 down to 1, copying consolelog(i-1) over consolelog(i): 3→4, 2→3, 1→2, 0→1.
	/// Working from the top down means each file is copied before it is overwritten. The old
	/// consolelog4 is lost, and consolelog0 is deleted after its copy so that WriteLogToFile starts
	/// a fresh file.
	/// </summary>
	void CreateRollingLogBackup() {
		// Move all log files back by one and discard the oldest.
		for (int i = rollingLogSize - 1; i > 0; --i) {
			string thisFileName = LogFilePath + logFileNameBase + (i - 1) + ".txt";
			string nextFileName = LogFilePath + logFileNameBase + i + ".txt";
			if (File.Exists(thisFileName)) {
				File.Copy(thisFileName, nextFileName, true);
				if (i == 1) { File.Delete(thisFileName); }
			}
		}
	}

	/// <summary>
	/// Dispatches one console line. For "spawnItem 42", comm is "spawnItem" and inputdata is "42";
	/// a line with no space gives inputdata = "". The line is added to history even when it fails,
	/// and browsing resets to the newest entry.
	/// </summary>
	void OnConsoleSubmit(string inputstr)
	{
		history.Add(inputstr);
		historypos = -1;
		string comm;
		string inputdata = string.Empty;

		if(inputstr.IndexOf(" ") != -1)
		{
			comm = inputstr.Substring(0,inputstr.IndexOf(" "));
			inputdata = inputstr.Substring(comm.Length+1);
		}
		else
		{
			comm = inputstr;
		}

		//1. try to call as internal method:
		Type t = this.GetType();
		// GetMethod(string) only finds public methods, so private helpers such as toggle cannot be
		// called this way. A found method is invoked with exactly one string argument.
		MethodInfo m = t.GetMethod(comm);

		string exMsg = string.Empty;
		bool gotEx = false;
		bool gotExJS = false;
		//2. if not found, then we try to compile javascript:
		if(m != null)
		{
			try
			{
				m.Invoke(this, new object[] {inputdata});
			}
			catch(Exception ex)
			{
				exMsg = "Method: "+ex.Message;
				gotEx = true;
			}
		}
		else
		{
			// An unknown command is treated like a failed one, so it falls through to the script
			// engine without any error text of its own.
			gotEx = true;
		}

		//separate try because it could be a JS without error:
		if(gotEx)
		{
			try
			{
				// Outside debug mode the method returns here, before the input field is cleared
				// and refocused, and no error is logged.
				if (!MCP.isDebugMode) { return; };
				Jurassic.ScriptEngine e = MCP.mInst.currentLocation.engine;
				if(e != null)
				{
					// A line with no semicolon is treated as an expression and wrapped so that its
					// value is printed. For example, "party.gold" becomes "debugLog(party.gold)".
					// If the engine is null, nothing runs, and a missing method then produces no
					// message.
					if (!inputstr.Contains(";")) {
						inputstr = "debugLog(" + inputstr + ")";
					}
					e.Execute(inputstr);
				}
			}
			catch(Exception ex)
			{
				exMsg += "\nJS: "+ex.Message;
				gotExJS = true;
			}
		}

		if(gotExJS)
		{
			// Used only when the script also failed: if the first word names a dialogue partner,
			// that dialogue is started and the accumulated errors are dropped.
			if (GeneralDialog.hasPartner(comm))
			{
				if (!MCP.isDebugMode) { return; };
				MCP.mInst.currentLocation.startDialogue(comm);
				exMsg = string.Empty;
			}
		}

		// An error is reported only if every route that was tried failed. A method that was not
		// found but whose script ran cleanly logs nothing.
		if(exMsg != string.Empty)
		{
			MCP.Log("Error executing "+comm+":\n"+exMsg);
		}
			
		consolein.text = string.Empty;
		StartCoroutine(selectConsolein());
	}

	/// <summary>
	/// Waits two frames and then refocuses the input field, if it is not focused already, so the
	/// user can type the next command right away.
	/// </summary>
	IEnumerator selectConsolein()
	{
		yield return 0;
		yield return 0;
		if(!consolein.selected)
		{
			consolein.selected = true;
		}
	}

	void Update()
	{
		if(Input.GetButtonDown("ToggleConsole"))
		{
			toggle();
		}

		// Up-arrow example with history [a, b, c]: from -1 it shows c at index 2, then b, then a,
		// and it stays on a at index 0.
		if(consolein.selected && history.Count > 0 && Input.GetKeyDown(KeyCode.UpArrow))
		{
			if(historypos == -1)
			{
				historypos = history.Count-1;
			}
			else if(historypos > 0)
			{
				historypos--;
			}
		
			consolein.text = history[historypos];
		}

		// Down-arrow with the same history: from -1 it shows c. From a lower index it moves toward
		// c. On c it clears the field but keeps historypos at 2, so the next Down clears again and
		// the next Up shows b.
		if(consolein.selected && history.Count > 0 && Input.GetKeyDown(KeyCode.DownArrow))
		{
			bool doclear = false;
			if(historypos == -1)
			{
				historypos = history.Count-1;
			}
			else if(historypos < history.Count-1)
			{
				historypos++;
			}
			else
			{
				doclear = true;
			}

			if(doclear)
			{
				consolein.text = string.Empty;
			}
			else
			{
				consolein.text = history[historypos];
			}
		}
	}

	/// <summary>
	/// Creates the attribute when the node lacks it, or overwrites its value; does nothing outside
	/// debug mode.
	/// </summary>
	void setAttrib(XmlDocument doc,XmlNode node,string name,string val)
	{
		if (!MCP.isDebugMode) { return; }
		if(node.Attributes[name] == null)
		{
			XmlAttribute a = doc.CreateAttribute(name);
			a.Value=val;
			node.Attributes.Append(a);
		}
		else
		{
			node.Attributes[name].Value = val;
		}
	}

	public void setAtrrib(string inputdata)
	{
		int val;
		// Runs only when inputdata parses as an integer; refreshes the character view once after
		// the loop.
		if(Int32.TryParse(inputdata,out val))
		{
			foreach(PlayerCharacter p in MCP.cp.ap.character)
			{
				p.attribs[inputdata].val = val;
			}

			DDCharacters.updateCharacterView(false);
		}
	}


	/// <summary>
	/// StartCoroutine runs doReload synchronously up to its first yield. That clears the NPC
	/// repository and starts loadstuff before the language files are reloaded here; the rest of
	/// loadstuff continues over later frames.
	/// </summary>
	public void reloadXML(string inputdata)
	{
		try
		{
			MCP.LogError("reloading XML, please wait...");

			StartCoroutine(doReload());

			LanveLio l = LanveLio.instance;
			l.Load(l.currentLanguage);
		}
		catch(Exception e)
		{
			MCP.LogError("Error in reloadXML: "+e.Message);
		}
	}

	IEnumerator doReload()
	{
		// Nulled before loading so that loadstuff works from an empty repository.
		NPCDefinition.repo = null;

		yield return StartCoroutine(MCP.mInst.loadstuff());
		MCP.LogError("reload complete");
	}

	/// <summary>
	/// Adds the item to the first character of the active party and refreshes the character screen
	/// only while it is visible. A non-numeric id throws in Convert and is logged as an exception.
	/// </summary>
	public void spawnItem(string inputdata)
	{
		try
		{
			if (!MCP.isDebugMode) { return; };
			int itemid = System.Convert.ToInt32(inputdata);
			MCP.cp.active().character[0].addToInventory(new Item(itemid));
			if(CharacterScreen.mInst.isVisible)
			{
				CharacterScreen.mInst.syncInventory();
			}
		}
		catch(Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
	}

	public void skillCheck(string inputdata)
	{
		// The three check commands share this format: "<playerid> <name> [<modifier>]", for
		// example "0 Klettern 2", which gives pid 0, name "Klettern" and mod 2. A non-numeric id
		// or modifier throws from Convert here, outside the try block.
		string[] split = inputdata.Split(' ');
		int mod = 0;
		int pid = 0;
		string skillname = string.Empty;

		if(split.Length < 2)
		{
			MCP.LogError("skillCheck <playerid> <skillname> [<modifier>]");
			return;
		}
		else
		{
			skillname = split[1];
			pid = Convert.ToInt32(split[0]);
			if(split.Length > 2)
			{
				mod = Convert.ToInt32(split[2]);
			}
		}

		try
		{
			// The player id indexes the active party's character list, so an out-of-range id is
			// caught here and reported.
			MCP.cp.active().character[pid].checkSkill(skillname,mod);
		}
		catch(Exception ex)
		{
			MCP.LogError("Error on skillCheck: "+ex.Message);
		}
	}

	public void weaponCheck(string inputdata)
	{
		string[] split = inputdata.Split(' ');
		int mod = 0;
		int pid = 0;
		string skillname = string.Empty;

		if(split.Length < 2)
		{
			MCP.LogError("weaponCheck <playerid> <AT/PA> [<modifier>]");
			return;
		}
		else
		{
			skillname = split[1];
			pid = Convert.ToInt32(split[0]);
			if(split.Length > 2)
			{
				mod = Convert.ToInt32(split[2]);
			}
		}
		
		try
		{
			// The same format as skillCheck; the name is meant to be AT or PA according to the
			// usage text, and true is always passed as the third argument.
			MCP.cp.active().character[pid].checkWeapon(skillname,mod,true);
		}
		catch(Exception ex)
		{
			MCP.LogError("Error on weaponCheck: "+ex.Message);
		}
	}

	public void attribCheck(string inputdata)
	{
		string[] split = inputdata.Split(' ');
		int mod = 0;
		int pid = 0;
		string attribname = string.Empty;

		if(split.Length < 2)
		{
			MCP.LogError("attribCheck <playerid> <attribute> [<modifier>]");
			return;
		}
		else
		{
			attribname = split[1];
			pid = Convert.ToInt32(split[0]);
			if(split.Length > 2)
			{
				mod = Convert.ToInt32(split[2]);
			}
		}
		
		try
		{
			// The same format and indexing as skillCheck, but it calls checkAttribute.
			MCP.cp.active().character[pid].checkAttribute(attribname,mod);
		}
		catch(Exception ex)
		{
			MCP.LogError("Error on attribCheck: "+ex.Message);
		}
	}

	public void jump(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		// Any running battle is closed first. The object tagged TownDungeon is then destroyed
		// immediately, rather than at the end of the frame, before the named location loads.
		if(MCP.cp.bs != null)
		{
			MCP.mInst.battle.debugCloseBattle();
		}
		GameObject currLoc = GameObject.FindGameObjectWithTag("TownDungeon");
		DestroyImmediate(currLoc);
		MCP.mInst.LoadLocation(inputdata);
	}

	public void translate(string inputdata)
	{
		MCP.Log(LanveLio.Loca(inputdata));
	}

	public void advanceTime(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		// The default is four hours. Empty or non-numeric input keeps it, while "6" gives 6 ×
		// DSATime.oneHour.
		float timeToForward = DSATime.oneHour * 4;
		try
		{
			timeToForward = Convert.ToInt32(inputdata) * DSATime.oneHour;
		}
		catch(Exception)
		{
		}

		TimeController.advanceTime(timeToForward);
	}

	public void reloadJS(string inputdata)
	{
		MCP.mInst.currentLocation.reevaluateScript();
	}

	public void startdlg(string which)
	{
		if (!MCP.isDebugMode) { return; };
		// Starts the named dialogue at entry "1" for the active party and logs the chosen action
		// when it ends. Its parameter is not named inputdata, so help does not list it.
		GeneralDialog gm = new GeneralDialog(which, MCP.cp.ap, delegate(string act) { MCP.Log("Dialog Result: " + act); }, MCP.mInst.currentLocation);
		gm.start("1");
	}

	public void playvo(string which)
	{
		if (!MCP.isDebugMode) { return; };
		VoiceoverSoundControl.i.HandleVoiceover(which,true,false);
	}

	public void specialStates(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		MCP.mInst.currentLocation.printSpecialStates();
	}

	public void wmstack(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		WindowManager.wm.dumpFocusStack();
		// Prints the movement locks and the time-pause flag next to the window focus stack.
		MCP.LogDiceroll("LM: "+MCP.lockMovement+" / LMS: "+MCP.lockMovementScene+" / timePaused: "+TimeController.timePaused);
	}

	public void dumpeffects(string inputdata)
	{
		int id;
		if(Int32.TryParse(inputdata,out id))
		{
			// The id indexes the active party's characters; input that is not a number does
			// nothing.
			MCP.cp.ap.character[id].dumpEffects();
		}
	}

	public void routestate(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		if(MCP.mInst.map.currentJourney != null)
		{
			MCP.Log(MCP.mInst.map.currentJourney.ToString());
		}
	}

	public void revealMap(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		try
		{
			MCP.mInst.mapsys.RevealFogOfWar();
		}
		catch(Exception ex)
		{
			MCP.Log("Problem revealing map: "+ex.ToString());
		}
	}

	/// <summary>
	/// Does nothing when no journey is in progress. Otherwise the numeric id is passed on so that
	/// the journey forces that random event next.
	/// </summary>
	public void forceevent(string inputdata)
	{
		if(MCP.mInst.map.currentJourney == null)
		{
			return;
		}

		try
		{
			int eventid;
			if(!Int32.TryParse(inputdata, out eventid))
			{
				MCP.Log("Usage: forceevent eventid (both numeric)");
				return;
			}

			MCP.mInst.map.currentJourney.forceNextRandomEvent(eventid);
		}
		catch(Exception ex)
		{
			MCP.Log("Error moving Battlecam: "+ex.ToString());
		}
	}

	public void movecam(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		// Works only during a battle. It needs exactly two integers separated by single spaces;
		// for example, "movecam 4 7" focuses field (4, 7).
		if(!MCP.cp.inBattle)
		{
			return;
		}
		try
		{
			string[] cmds = inputdata.Split(new string[]{" "},StringSplitOptions.None);
			if(cmds.Length != 2)
			{
				MCP.Log("Usage: movecam x y");
				return;
			}
			int x,y;
			if(!Int32.TryParse(cmds[0], out x) || !Int32.TryParse(cmds[1],out y))
			{
				MCP.Log("Usage: movecam x y (both numeric)");
				return;
			}

			MCP.mInst.battle.bav.focusCameraOnField(new Point(x,y));
		}
		catch(Exception ex)
		{
			MCP.Log("Error moving Battlecam: "+ex.ToString());
		}
	}

	public void profilesnapshot(string inputdata)
	{
		try
		{
			int frames = 10;
			// TryParse writes 0 when it fails, so the default of 10 frames is assigned again
			// afterwards.
			if(!Int32.TryParse(inputdata, out frames))
			{
				frames = 10;
			}

			// The file name contains the frame count and the current date and time, and it is
			// placed in the console log folder.
			Profiler.logFile = LogFilePath + string.Format("skhd-profile-{0}-{1:MMddyy}-{1:HHmm}",
				frames,DateTime.Now );
			StartCoroutine(DoProfileLog(frames));
		}
		catch (Exception ex)
		{
			MCP.Log("Error doing Profile Snapshot: "+ex.ToString());
		}
	}

	IEnumerator DoProfileLog(int framedelay)
	{
		Profiler.enableBinaryLog = true;
		Profiler.enabled = true;

		// Profiles framedelay + 3 frames before switching off; the default of 10 gives 13 frames.
		for(int i = 0; i < framedelay+3; i++)
		{
			yield return new WaitForEndOfFrame();
		}
		
		Profiler.enableBinaryLog = false;
		Profiler.enabled = false;

		MCP.Log("Profile taken and saved to "+Profiler.logFile);
	}

	public void killemall(string inputdata)
	{
		if(MCP.cp.inBattle)
		{
			BattleState bs = MCP.cp.bs;
			// "npc" selects every NPC; any other text, including an empty string, selects the
			// player side.
			bool npcs = inputdata == "npc";
			foreach(BattleCharacter bc in bs.chars)
			{
				if( (npcs && bc.isnpc) || (!npcs && !bc.isnpc) )
				{
					// 1000 damage of the ignorers type is applied with the extra flag set. An
					// argument of "npc" kills the enemies; any other argument kills the player's
					// side.
					bc.chara.dealDamage("killemall",1000,Damagetype.ignorers,true);
				}
			}

			// Moves the battle on to the next character after the damage.
			MCP.mInst.battle.debugNextChar();
		}
		else
		{
			// Outside a battle the whole party takes the same damage.
			MCP.cp.dealDamage("killemall",1000,Damagetype.ignorers,true);
		}
	}

	public void framelimit(string inputdata)
	{
		int fps = 0;
		// Changes the frame rate only when the input is an integer.
		if(Int32.TryParse(inputdata,out fps))
		{
			Application.targetFrameRate = fps;
		}
	}

	public void unlockquestbook(string inputdata)
	{
		try
		{
			Party p = MCP.cp;
			foreach(QuestDefinition qd in QuestDefinition.quest.Values)
			{
				// Sets each quest to its step count, so that every quest in the definitions is
				// advanced through all of its steps.
				p.setQuestState(qd.id,qd.steps.Count);
			}
			logConsole("Questbook unlocked");
		}
		catch(Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			logConsole("error unlocking questbook: "+ex.Message);
		}
	}

	public void critfail(string inputdata)
	{
		if(MCP.cp.inBattle)
		{
			BattleState bs = MCP.cp.bs;
			int i;
			if(Int32.TryParse(inputdata,out i))
			{
				// Runs the numbered critical failure for the character whose turn it is;
				// non-numeric input does nothing.
				bs.curChar.executeCritFail(bs,i);
			}
		}
		else
		{
			logConsole("Not in Battle");
		}
	}

	public void logConsole(string txt, ConsoleLogType logtype = ConsoleLogType.Normal)
	{
		string color = string.Empty;
		// The colours are NGUI colour tags; text is closed with "[-]" only when a tag was opened.
		// Normal and any value not listed here produce plain text.
		switch(logtype)
		{
			case ConsoleLogType.Advantage: color = "[fff962]"; break;
			case ConsoleLogType.CritFail: color = "[cf2020]"; break;
			case ConsoleLogType.Damaging: color = "[ff7373]"; break;
			case ConsoleLogType.Successful: color = "[b5ff90]"; break;
			case ConsoleLogType.Healing: color = "[8dffbd]"; break;
			case ConsoleLogType.Magical: color = "[8588ff]"; break;
			case ConsoleLogType.NPC: color = "[e983ff]"; break;
		}

		string outstr = consoleout.text;
		if(color != string.Empty)
		{
			outstr = outstr + color+txt+"[-]\n";
		}
		else
		{
			outstr = outstr + txt + "\n";
		}
		
		// Only the last 2000 characters are kept; for example, 2150 characters become the text
		// from index 150 onward.
		if(outstr.Length > 2000)
		{
			outstr = outstr.Substring(outstr.Length-2000,2000);
		}

		consoleout.text = outstr;
		needscroll = 3;
		
		// Only the untagged text goes to the file.
		WriteLogToFile(txt);
	}

	public void setweather(string inputdata)
	{
		// Needs two temperatures; wind, cloud and rain are optional positional enum names, so rain
		// can only be set if wind and cloud come before it. A bad enum name is reported, and the
		// remaining values are still applied.
		string[] varlist = inputdata.Split(new string[]{" "},StringSplitOptions.RemoveEmptyEntries);
		if(varlist.Length < 2)
		{
			logConsole("usage: setweather tempnight tempday [[[wind [cloud [rain]]]");
			return;
		}

		WeatherForecast wf = MCP.cp.weather;
		int t1 = wf.tempNight;
		int t2 = wf.tempDay;
		Int32.TryParse(varlist[0],out t1);
		Int32.TryParse(varlist[1],out t2);
		wf.tempNight = t1;
		wf.tempDay = t2;

		if(varlist.Length > 2)
		{
			try
			{
				wf.wind = (WeatherForecast.Wind)Enum.Parse(typeof(WeatherForecast.Wind),varlist[2]);
			}
			catch(Exception)
			{
				logConsole("unknown wind "+varlist[2]);
			}
		}

		if(varlist.Length > 3)
		{
			try
			{
				wf.cloud = (WeatherForecast.Cloud)Enum.Parse(typeof(WeatherForecast.Cloud),varlist[3]);
			}
			catch(Exception)
			{
				logConsole("unknown cloud "+varlist[3]);
			}
		}

		if(varlist.Length > 4)
		{
			try
			{
				wf.rain = (WeatherForecast.Rain)Enum.Parse(typeof(WeatherForecast.Rain),varlist[4]);
			}
			catch(Exception)
			{
				logConsole("unknown rain "+varlist[4]);
			}
		}

		// Recomputes the derived weather value for the current season after any change.
		wf.calcUWSvalue(MCP.cp.ctime.season);
	}

	int docompilecheck(string dlg)
	{

		// "tavern_1" is always skipped, because its entries use a different syntax.
		bool isTavernDlg = (dlg == "tavern_1");
		if (!isTavernDlg && GeneralDialog.dialog.ContainsKey(dlg))
		{
			DialogPartner dp = GeneralDialog.dialog[dlg];

			Jurassic.ScriptEngine e = MCP.mInst.currentLocation.engine;
			int entries = 0;
			foreach (String key in dp.data.Keys)
			{
				DialogEntry de = dp.data[key];
				// Empty actions and the literal values "0", "128" and "255" are not executed; all
				// other actions are run and counted. The actions really run in the current
				// location's engine, so their side effects take place.
				if (!string.IsNullOrEmpty(de.action) && de.action != "0" && de.action != "128" && de.action != "255")
				{
					try
					{
						entries++;
						e.Execute(de.action);
					}
					catch (Jurassic.JavaScriptException ex)
					{
						compilerep += "\nError in " + dlg + ":" + key + ": " + ex.Message + "\nCODE:\n" + de.action + "\n=============\n";
					}
				}
			}

			return entries;
		}
		else
		{
			if (isTavernDlg)
			{
				logConsole("Skipping taverndlg, separate syntax");
			}
			else
			{
				logConsole("unknown dlg " + dlg);
			}

			return 0;
		}
	}

	void checkRouteEvents()
	{
		Jurassic.ScriptEngine e = MCP.mInst.currentLocation.engine;

		// Runs every route event script that is not empty and collects any script errors in the
		// same report.
		foreach (int id in TravelRoute.fullEventList.Keys)
		{
			RouteEvent re = TravelRoute.fullEventList[id];
			if (!string.IsNullOrEmpty(re.script))
			{
				try
				{
					e.Execute(re.script);
				}
				catch (Jurassic.JavaScriptException ex)
				{
					compilerep += "\nError in RouteEvent ID " + id + ": " + ex.Message + "\nCODE:\n" + re.script + "\n=============\n";
				}
			}
		}
	}

	public void compilecheck(string inputdata)
	{
		compilerep = string.Empty;
		int dlg = 0;
		int entries = 0;

		if (!string.IsNullOrEmpty(inputdata))
		{
			// "event" checks route events only, so the partner and entry counts stay 0. Any other
			// text filters the partners by substring against their lowercased keys, so a filter
			// with capital letters matches nothing. Empty input checks every partner.
			if (inputdata == "event")
			{
				checkRouteEvents();
			}
			else
			{
				// Allow partial filtering of Partners
				foreach (string key in GeneralDialog.dialog.Keys)
				{
					if (key.ToLower().Contains(inputdata))
					{
						dlg++;
						entries += docompilecheck(key);
					}
				}
			}
		}
		else
		{
			foreach (string key in GeneralDialog.dialog.Keys)
			{
				dlg++;
				entries += docompilecheck(key);
			}
		}

		if (compilerep != string.Empty)
		{
			logConsole(string.Format("compilation of {0} Partners and {1} Entries had errors, see errorlog", dlg, entries));
			UnityEngine.Debug.LogWarning("Compile Report:\n" + compilerep);
		}
		else
		{
			logConsole(string.Format("compilation of {0} Partners and {1} Entries had no Errors at all", dlg, entries));
		}
	}

	public void clearsteamstats(string inputdata)
	{
		// Clearing needs the exact argument "really"; an empty argument only prints the prompt,
		// and any other text does nothing.
		if (string.IsNullOrEmpty(inputdata))
		{
			logConsole("Do you really want to clear steamstats? If so, write clearsteamstats really", ConsoleLogType.Normal);
			return;
		}

		if (inputdata == "really")
		{
			MCP.mInst.StatsController.ClearStats();
		}
	}

	public void toggleoc(string inputdata)
	{
		MCP.mInst.partycam.useOcclusionCulling = !MCP.mInst.partycam.useOcclusionCulling;
	}

	void LateUpdate()
	{
		// The scroll errors are ignored so that a failure cannot break the frame. The counter
		// still counts down, giving one scroll per frame for three frames.
		if(needscroll > 0)
		{
			try
			{
				consolescroll.ScrollToBottom();
			}
			catch(Exception)
			{
			}
		}
		if(needscroll > 0)
		{
			needscroll--;
		}
	}

	public void layercull(string inputdata)
	{
		// Usage is "<layer name> <distance>". The layer is found by name and its per-layer cull
		// distance on the party camera is set.
		string[] varlist = inputdata.Split(new string[]{" "},StringSplitOptions.RemoveEmptyEntries);
		if(varlist.Length != 2)
		{
			logConsole("Usage: layercull <layer> <distance>");
			return;
		}

		int layer = LayerMask.NameToLayer(varlist[0]);
		float dist = 0;
		if(!float.TryParse(varlist[1],out dist))
		{
			logConsole("invalid layercull distance "+varlist[1]);
			return;
		}

		logConsole("setting layercull distance for layer "+layer+" ("+varlist[0]+") to "+dist);
		float[] arr = MCP.mInst.partycam.layerCullDistances;
		arr[layer] = dist;
		// The array is assigned back, because the camera only applies layer cull distances when
		// the whole array is set.
		MCP.mInst.partycam.layerCullDistances = arr;
	}

	public void settemple(string inputdata)
	{
		if (!(MCP.mInst.currentControl is TempleController))
		{
			MCP.Log("Not in a temple");
			return;
		}

		try
		{
			// The argument must be a GodChoice name, and the scene is retyped to that god.
			GodChoice god = (GodChoice)Enum.Parse(typeof(GodChoice),inputdata);
			(MCP.mInst.currentControl.ins as TempleScene).setTempleType(god);
		}
		catch (Exception ex)
		{
			MCP.Log("Error setting Templescene: " + ex.Message + "\n" + ex.StackTrace);
		}
	}

	public void forcewonder(string inputdata)
	{
		if (!(MCP.mInst.currentControl is TempleController))
		{
			MCP.Log("Not in a temple");
			return;
		}

		try
		{
			TempleController tc = MCP.mInst.currentControl as TempleController;
			tc.ForceWonder(inputdata);
		}
		catch (Exception ex)
		{
			MCP.Log("Error forcing wonder: " + ex.Message + "\n" + ex.StackTrace);
		}
	}

	// For debugging
	void addline(ref string dta, string cap, string val)
	{
		// Appends one "caption: value" line to the string that is passed by reference.
		dta += string.Format("{0}: {1}\n",cap,val);
	}

	public void checkboard(string inputdata)
	{
		BattleState bs = MCP.cp.bs;
		if(!MCP.cp.inBattle)
		{
			logConsole("no battle is currently running");
			return;
		}

		// A working copy from which matched characters are removed, so that each character is
		// paired with only one occupied tile.
		List<BattleCharacter> chars = new List<BattleCharacter>(bs.chars.Count);
		chars.AddRange(bs.chars);

		string output = string.Empty;
		foreach(Tile t in bs.board.Values)
		{
			if(t.hasCharacter)
			{
				BattleCharacter bc = null;
				for(int i = 0; i < chars.Count; i++)
				{
					BattleCharacter candidate = chars[i];
					// Takes the first character that is not grounded and stands on the tile's
					// coordinates. An occupied tile with no such character is flagged as UNKNOWN.
					if(candidate.position.X == t.LocationStraight.X && candidate.position.Y == t.LocationStraight.Y)
					{
						if(!candidate.grounded)
						{
							bc = candidate;
							chars.RemoveAt(i);
							break;
						}
					}
				}

				if(bc == null)
				{
					output += string.Format("{0}/{1}: OCCUPIED BY UNKNOWN CHAR!!\n",t.X,t.Y);
				}
				else
				{
					output += string.Format("{0}/{1}: {2}\n",t.X,t.Y,bc.chara.shortname);
				}
			}
		}

		// What remains is either grounded or stands on a position that no occupied tile accounts
		// for.
		if(chars.Count > 0)
		{
			foreach(BattleCharacter bc in chars)
			{
				if(bc.grounded)
				{
					output += string.Format("{0} is grounded\n",bc.chara.shortname);
				}
				else
				{
					output += string.Format("{0} has unoccupied position {1}/{2}\n",bc.chara.shortname,bc.position.X,bc.position.Y);
				}
			}
		}

		logConsole(output);
	}

	public void dumpbchar(string inputdata)
	{
		try
		{
			BattleController bc = MCP.mInst.battle;
			BattleState bs = MCP.cp.bs;

			if(!MCP.cp.inBattle)
			{
				logConsole("no battle is currently running");
				return;
			}

			BattleCharBehaviour bcb = bc.curVisual;
			string output = "Dump Battlechar ["+bcb.data.cname+","+bcb.data.uniqueid+"]:\n";
			addline(ref output,"Team",(bcb.data.teamnpc ? "NPC" : "Player"));
			addline(ref output,"Animator States",string.Empty);
			Animator anim = bcb.GetComponentInChildren<Animator>();
			if(anim != null)
			{
				// Each animator parameter is read with the getter for its type: IdleBreak and
				// doTurn as bools; Attack, GetHit, grounded and cast as ints; the rest as floats.
				string[] anims = new string[] {"IdleBreak","Speed","Attack","Direction","AttackHit","AttackBlock",
					"AttackDivert","doTurn","GetHit","grounded","cast","projectileFly"};
				foreach(string n in anims)
				{
					if(n == "IdleBreak" || n == "doTurn")
					{
						addline(ref output,n,anim.GetBool(n).ToString());
					}
					else if(n == "Attack" || n == "GetHit" || n == "grounded" || n == "cast")
					{
						addline(ref output,n,anim.GetInteger(n).ToString());
					}
					else
					{
						addline(ref output,n,anim.GetFloat(n).ToString());
					}
				}
			}
			else
			{
				addline(ref output,"No Animator found",string.Empty);
			}
			addline(ref output,"============","======");
			addline(ref output,"BC State",string.Empty);
			BattleCharacter data = bcb.data;
			addline(ref output,"Behaviour.charState",bcb.charState);
			addline(ref output,"ini",data.ini.ToString());
			addline(ref output,"turndone",data.turndone.ToString());
			addline(ref output,"currBP",data.currBP.ToString());
			addline(ref output,"grounded",data.grounded.ToString());
			addline(ref output,"blocksLeft",data.blocksLeft.ToString());
			addline(ref output,"rangedLeft",data.rangedLeft.ToString());
			addline(ref output,"meleeLeft",data.meleeLeft.ToString());
			addline(ref output,"uniqueid",data.uniqueid.ToString());
			addline(ref output,"weaponBroken",data.weaponBroken.ToString());
			addline(ref output,"weaponLost",data.weaponLost.ToString());
			addline(ref output,"selSpell",data.selSpell);
			addline(ref output,"lastBumblerType",data.lastBumblerType);
			addline(ref output,"selSpellSetting",data.selSpellSetting.ToString());
			addline(ref output,"chosenaction",data.chosenaction.ToString());
			addline(ref output,"needEquipUpdate",data.needEquipUpdate.ToString());
			addline(ref output,"aicontrolled",data.aicontrolled.ToString());
			addline(ref output,"isDead",data.IsDead.ToString());
			addline(ref output,"position",data.position.ToString());
			addline(ref output,"aicontrolled",data.aicontrolled.ToString());

			addline(ref output,"============","======");
			addline(ref output,"BattleState",string.Empty);
			addline(ref output,"arenaname",bs.arenaname);
			addline(ref output,"round",bs.round.ToString());
			addline(ref output,"xp",bs.xp.ToString());
			addline(ref output,"avgPartyLevel",bs.avgPartyLevel.ToString());
			
			addline(ref output,"catkResult",bs.catkResult);
			addline(ref output,"catkDamage",bs.catkDamage.ToString());
			addline(ref output,"catkNoDamageReason",bs.catkNoDamageReason);
			addline(ref output,"catkSpecial",bs.catkSpecial.ToString());
			addline(ref output,"catkDidBlock",bs.catkDidBlock.ToString());
		
			addline(ref output,"============","======");
			addline(ref output,"BattleController",string.Empty);
			addline(ref output,"timeFactor",bc.VisualsTimeFactor.ToString());
			addline(ref output,"autoBattle",bc.IsAutoBattleEnabled.ToString());
			addline(ref output,"attackerReady",bc.IsAttackerReady.ToString());
			addline(ref output,"defenderReady",bc.IsDefenderReady.ToString());
			if(bc.CurrTarget != null)
			{
				addline(ref output,"Target Name",bc.CurrTarget.data.cname.ToString());
				addline(ref output,"Target Pos",bc.CurrTarget.data.position.ToString());
				addline(ref output,"Target Charstate",bc.CurrTarget.charState);
			}
			else
			{
				addline(ref output,"Target","null");
			}

			System.GC.Collect();
			logConsole(output);
			UnityEngine.Debug.Log(output);

			// Also writes the behaviour's own log after the console dump.
			bcb.DumpBattlecharLog();
		}
		catch(Exception ex)
		{
			MCP.LogError("Failed to Dump BChar: "+ex.Message+"\n"+ex.StackTrace);
		}
	}

	public void dumpdifficulty(string inputdata)
	{
		DifficultySetting d = MCP.cp.diff;
		string dump = "Current Difficulty setting:\n";
		addline(ref dump,"CommonSickness",d.CommonSickness.ToString());
		addline(ref dump,"UncommonSickness",d.UncommonSickness.ToString());
		addline(ref dump,"Fumble",d.Fumble.ToString());
		addline(ref dump,"WeaponDestruction",d.WeaponDestruction.ToString());
		addline(ref dump,"RestBattle",d.RestBattle.ToString());
		addline(ref dump,"NecroChecks",d.NecroChecks.ToString());
		addline(ref dump,"Hunger",d.Hunger.ToString());
		addline(ref dump,"Thirst",d.Thirst.ToString());

		System.GC.Collect();
		logConsole(dump);
	}

	public void dumpdungeonstates(string inputdata)
	{
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("Dungeonstates in Savegame:");
		// Lists only the dungeon keys stored in the current save.
		foreach(string s in MCP.cp.dungeonstate.Keys)
		{
			sb.AppendLine(s);
		}

		logConsole(sb.ToString());
	}

	public void dumpitemsets(string inputdata)
	{
		// Works only when the current location is a dungeon; it lists each item set of that
		// dungeon with its string form.
		if (!(MCP.mInst.currentLocation is DungeonView))
		{
			logConsole("only in Dungeons");
			return;
		}
		DungeonView dv = MCP.mInst.currentLocation as DungeonView;
		var sb = new System.Text.StringBuilder();
		sb.AppendLine("Itemsets in current Dungeonset:");
		foreach (string s in dv.ds.itemset.Keys)
		{
			sb.AppendFormat("{0}: {1}\n", s, dv.ds.itemset[s].ToString());
		}

		logConsole(sb.ToString());
	}

	public void addloot(string inputdata)
	{
		if (!MCP.cp.inBattle)
		{
			logConsole("addloot: only in battle");
			return;
		}

		int i =- 1;
		// Adds one item with the given id to the loot of the current battle.
		if (Int32.TryParse(inputdata, out i))
		{
			MCP.cp.bs.loot.AddItem(new Item(i), 1);
		}
		else
		{
			logConsole("addloot usage: addloot <itemid>");
		}
	}

	public void endbattle(string inputdata)
	{
		if (!MCP.cp.inBattle)
		{
			logConsole("endbattle: only in battle");
			return;
		}

		int i = -1;
		if (Int32.TryParse(inputdata, out i))
		{
			// Ends the battle with the result code, where 0 is defeat and 1 is victory, as the
			// usage line says.
			MCP.mInst.battle.debugEndBattle(i);
		}
		else
		{
			logConsole("endbattle usage: endbattle <0/1>\n0 = defeat, 1 = victory");
		}
	}

	public void testbplimit(string inputdata)
	{
		string[] split = inputdata.Split(new char[] { ' ' });
		if (split.Length != 2)
		{
			logConsole("testbplimit usage: testbplimit <kk> <invweight>");
			return;
		}

		int llp;
		int iw;
		if (!Int32.TryParse(split[0], out llp) || !Int32.TryParse(split[1], out iw))
		{
			logConsole("testbplimit usage: testbplimit <kk> <invweight>\nBoth parameters are integer");
			return;
		}

		// Looks up the BP limit and AU usage for the two integers and prints them.
		GlobalSettings.SystemSettings.BPLimit bplims = GlobalSettings.sys.GetBPLimit(llp, iw);

		logConsole(string.Format("BPLimit for {0},{1}: BP {2}, AUUsage {3}",llp,iw, bplims.bp, bplims.AUUsage));
	}

	public void help(string inputdata)
	{
		if (!MCP.isDebugMode) { return; };
		MethodInfo[] m = this.GetType().GetMethods();
		logConsole("Available console commands:\n");
		List<string> allcommands = new List<string>();
		foreach(MethodInfo mi in m)
		{
			ParameterInfo[] pi = mi.GetParameters();
			// Lists only commands declared on this class that take one parameter named inputdata.
			// Commands such as startdlg and playvo, whose parameter is named which, can still be
			// called but are not listed.
			if(mi.DeclaringType == this.GetType() && pi.Length == 1 && pi[0].Name == "inputdata")
			{
				allcommands.Add(mi.Name);
			}
		}
		allcommands.Sort();
		logConsole(allcommands.JoinToString("\n"));
	}

	public void stats(string inputdata)
	{
		string[] split = inputdata.Split(new char[] { ' ' });
		StatsController sc = MCP.mInst.StatsController;
		int count = 1;
		float amount = 1f;
		// The first word picks the statistic; hunt, bargain and temple also read a second word as
		// the amount, and unlock reads it as the achievement name. The count and amount start at
		// 1, but TryParse resets them to 0 when the second word is not a number.
		switch(split[0])
		{
			case "carouse":
				sc.IncrementFailCarouse();
				break;
			case "hunt":
				Int32.TryParse(split[1], out count);
				sc.IncrementProvisionsHunted(count);
				break;
			case "miracles":
				sc.IncrementMiracles();
				break;
			case "doors":
				sc.IncrementSecretDoors();
				break;
			case "bargain":
				float.TryParse(split[1], out amount);
				sc.IncrementBargainDucats(amount);
				break;
			case "temple":
				float.TryParse(split[1], out amount);
				sc.IncrementDonateTempleDucats(amount);
				break;
			case "ai":
				sc.IncrementAIBattles();
				break;
			case "testrun":
				sc.CompleteTestRun();
				break;
			case "statrun":
				sc.StatsTestRun();
				break;
			case "unlock":
				sc.SetAchievementUnlocked(split[1]);
				break;
			default:
				logConsole("unknown command");
				break;
		}
	}

	public void testRandomFights(string inputdata)
	{
		string prefix = inputdata;
		if (string.IsNullOrEmpty(prefix))
		{
			// With no argument, the camp_road prefix is used.
			prefix = "camp_road";
		}

		try
		{
			// Only selects a fight for the party's average level and reports how many fights were
			// candidates; no fight is started.
			GlobalFight.getRandomFight(prefix, MCP.cp.ap.avgLevel);
			logConsole("Chose random fight with prefix " + prefix + " and avgLevel: " + MCP.cp.ap.avgLevel + ", selection had " + GlobalFight.lastChoiceCount);
		}
		catch (RPGException ex)
		{
			logConsole("No fights found with prefix " + prefix + " and level " + MCP.cp.ap.avgLevel + ", not starting a fight\n" + ex.Message);
		}
	}

	private void WriteLogToFile(object message)
	{
		// Opens consolelog0.txt in append mode for each message and closes it again, so every line
		// is written out as it is logged.
		using (StreamWriter sw = new StreamWriter(LogFilePath + logFileNameBase + "0" + ".txt", true))
		{
			// Each line is stamped with the real clock and, while a party exists, the in-game
			// time.
			sw.WriteLine("(" + DateTime.Now +
			             (MCP.cp != null ? "|" + MCP.cTime.time : string.Empty) + ") - " + message);
		}
	}
}
