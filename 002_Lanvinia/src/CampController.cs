/*
 * Runs the rest scene for camps in the wild, in towns, in dungeons and in hostel rooms, and for
 * camp battles. Open picks the camp type from the scene name and gathers a script to run on
 * entering from journey or building events; setMenu and initController then build the radial menu
 * and the modifiers. Menu clicks start chains of dialog callbacks for guard, hunt, herbs, skill,
 * magic, talk, sleep and leave. These chains share selectedChar and mark each chosen character's
 * campDuty, and hunt, herbs, magic and skill are refused once their counter reaches two. Sleep can
 * hand control to the script handlers OnSleep and OnGuard; wakeup then either starts a camp battle
 * or calls regenerateAfterSleep. That method restores LE, AE and AU, may cause frostbite in
 * winter, and ends in finalizeRegenerate, which runs the remaining scripts and leaves the scene.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using PRIVIVAN;
using PRIVIVAN.Model;

public class CampController : InsideSceneController {
	/// <summary>
	/// IDs of the characters on each of the three night watches of this camp; -1 marks an empty
	/// watch. initController resets all three.
	/// </summary>
	private int[] guardnow = new int[] {-1, -1, -1};
	/// <summary>
	/// 1-based number of the watch currently being asked for in the guard dialog chain; askGuard
	/// sets it to 1 and setGuard moves it past 3 to end the chain.
	/// </summary>
	private int guardpos;
	/// <summary>
	/// Use counters for hunting, skills, magic and herbs in this camp. The ask steps refuse an
	/// action once its counter equals 2, and initController sets all four to 0.
	/// </summary>
	private int foodCnt;
	private int skillCnt;
	private int magicCnt;
	private int herbsCnt;
	/// <summary>
	/// Hours chosen in the sleep dialog (2 to 24). It is split into three equal watches for the
	/// OnGuard chain and divided by 12 to scale regeneration.
	/// </summary>
	private int sleepTime;
	private GameObject houseobj;
	/// <summary>
	/// True for hostel room scenes; leaving a room goes back to the hostel scene, and sleeping in a
	/// room never rolls for an attack.
	/// </summary>
	private bool isRoom;
	/// <summary>
	/// battle is never picked from a scene name; Open switches a nature camp to battle when the
	/// journey's current event name contains "fightcamp".
	/// </summary>
	public enum Type {dungeon, town, nature, room_1, room_2, room_3, battle};
	public Type tp;
	public LandRouteType lrt;
	/// <summary>
	/// Keys read through getMod: skill, magic, rest, hunt, water and herb. A missing key counts as
	/// 0.
	/// </summary>
	public Dictionary<string,int> modifiers;
	/// <summary>
	/// Whether the real on-enter script defines these handlers, recorded before Open appends empty
	/// stubs. hasOnSleep is cleared after its first call.
	/// </summary>
	private bool hasOnGuard;
	private bool hasOnSleep;
	private bool hasOnLeave;
	/// <summary>
	/// Time at which sleep began; regenerateAfterSleep uses it to find the first hour of the
	/// temperature window for the frost check.
	/// </summary>
	private float goneToSleepAt;
	/// <summary>
	/// Character acting in the flow now running; it is shared by the chained dialog callbacks, so
	/// choosing a character in another flow overwrites it.
	/// </summary>
	private PlayerCharacter selectedChar;
	/// <summary>
	/// Whole rations left after feeding the party; finalizeFood offers them as loot.
	/// </summary>
	private int availableFoodRations;
	/// <summary>
	/// Script passed in by recoverAfterBattle; when it is not empty, finalizeRegenerate executes
	/// it.
	/// </summary>
	private string afterbattlescript=string.Empty;
	/// <summary>
	/// Script executed when the entering animation ends. Open appends empty OnGuard, OnSleep and
	/// OnLeave functions when they are absent, so the engine can always find those names.
	/// </summary>
	private string onenterscript=string.Empty;
	/// <summary>
	/// Rituals in menu order; menu entry n maps to mrlist[n-2] because cast spell and meditate take
	/// entries 0 and 1.
	/// </summary>
	private List<MagicRitual> mrlist;
	private MagicRitual.Level chosenlevel;
	/// <summary>
	/// Visible sicknesses of patient, rebuilt on each call of executeTreatSickness; the index
	/// chosen in the sickness dialog points into this list.
	/// </summary>
	private List<DurableEffect> sicks = new List<DurableEffect>();
	private PlayerCharacter patient;
	
	/// <summary>
	/// Number (1 to 3) of the watch whose OnGuard handler was called most recently.
	/// </summary>
	public int currentGuardCallback;
	
	/// <summary>
	/// Keeps the building object for returning to the hostel, and caches its BuildingData in bd
	/// when it is not null; a null value leaves bd as it was.
	/// </summary>
	public override GameObject house {
		set {
			houseobj=value;
			if (houseobj!=null) {
				bd=value.GetComponent<BuildingData>();
			}
		}
	}
	
	/// <summary>
	/// Open-air camps get a -2 regeneration modifier and take regeneratele and regenerateae bonuses
	/// from character effects.
	/// </summary>
	private bool IsOpenAirCamp() {
		return (tp == Type.nature || tp == Type.town || tp == Type.dungeon);
	}
		
	/// <summary>
	/// Builds the caption of a hostel room. In a town the hostel caption comes from intname plus
	/// "_" plus bd.ut2, and the state comes from building state "hostel_"+ut1. Elsewhere both come
	/// from the map's hostel name. The room caption is picked by bstate.val1 and formatted into the
	/// same template, so in a town one formatted text is nested inside another.
	/// </summary>
	private string hostelLocationName()
	{
		var cloca = LanveLio.instance;
		string thecap;
		const string onlocbase = "text_insidelocation";
		string fullstring = cloca.Get(onlocbase);
		string onename;
		BuildingState bstate;
		if (MCP.mInst.currentLocation is TownView)
		{
			String intname = MCP.mInst.currentLocation.intname;
			try {
				// Convert.ToInt32 throws when ut2 is not a number, and the catch then uses the
				// generic hostel caption.
				int id = Convert.ToInt32(bd.ut2);
				thecap = cloca.Get(intname+"_"+id);
			} catch (Exception) {
				thecap = cloca.Get("text_bldtype_hostel");
			}
			
			// A missing bd or building state falls back to a new BuildingState, so val1 below
			// takes that object's default value.
			if (bd!=null) {
				if ( MCP.cp.hasBuildingState(intname,"hostel_"+bd.ut1)) {
					bstate = MCP.cp.townstate[intname].bldstate["hostel_"+bd.ut1];
				} else {
					bstate = new BuildingState();
					Debug.LogError("No buildingstate named hostel_"+bd.ut1+" found");
				}
			} else {
				bstate = new BuildingState();
				Debug.LogError("BuildingData for Hostel is null!");
			}
			string townname = cloca.Get(MCP.mInst.currentLocation.displayname);
			onename = string.Format(fullstring,thecap,townname);
		}
		else
		{
			String hostelname = MCP.mInst.map.getHostelname ();
			thecap = cloca.Get (hostelname);
			bstate = MCP.cp.getBuildingState("map", hostelname);
			onename=cloca.Get(hostelname);
		}
		
		// val1 picks the room entry and has to be a valid index into GlobalSettings.hostel.rooms.
		int res = bstate.val1;
		string restcap =  cloca.Get(GlobalSettings.hostel.rooms[res].cap);
		
		return string.Format(fullstring,restcap,onename);
	}
	
	
	
	/// <summary>
	/// battle and nature both fall through to the nature caption; room types use the hostel name.
	/// </summary>
	public override string getLocationCap() {
		switch (tp) {
		case Type.dungeon: return LanveLio.Loca("text_camptype_dungeon");
		case Type.town: return LanveLio.Loca("text_camptype_city");
		case Type.room_1:
		case Type.room_2:
		case Type.room_3:
			return hostelLocationName();
		default:
			return  LanveLio.Loca("text_camptype_nature");
		}
	}
		
	/// <summary>
	/// Sets isRoom, tp and the on-enter script before base.Open runs, so later steps that read tp
	/// see this camp's type.
	/// </summary>
	public override void Open(GameObject scene) {
		isRoom=false;
		afterbattlescript=string.Empty;
		
		switch (scene.name) {
		case "rest_town": tp = Type.town; break;
		case "rest_dungeon": tp = Type.dungeon; break;
		case "rest_room1": isRoom = true; tp = Type.room_1; break;
		case "rest_room2": isRoom = true; tp = Type.room_2; break;
		case "rest_room3": isRoom = true; tp = Type.room_3; break;
		default: tp = Type.nature; break;
		}
		
		if (tp==Type.nature) {
			var mp=MCP.mInst.map;
			Journey j=mp.currentJourney;
			
			// lrt is set only here, for nature and battle camps; other camp types keep the value
			// from an earlier camp. It drives the hunt, water and herb rules.
			lrt=j.getCurrentLandroutetype();
			if (j.currentevent!=null && !string.IsNullOrEmpty(j.currentevent.rName) && j.currentevent.rName.Contains("fightcamp")) {
				tp=Type.battle;
			}
			
			// A script on the journey's current event wins. Otherwise campNature events for the
			// start, the destination and ALL are gathered, and each script event overwrites the
			// last, so the last one in that order is used.
			if ((j.currentevent!=null) && (!string.IsNullOrEmpty(j.currentevent.script))) {
				onenterscript=j.currentevent.script;
			} else {
				List<BuildingEvent> evlist=BuildingEvent.getEvents(j.from,"campNature");
				evlist.AddRange(BuildingEvent.getEvents(j.to,"campNature"));
				evlist.AddRange(BuildingEvent.getEvents("ALL","campNature"));
				
				Debug.Log("CampController Nature open generic: Found "+evlist.Count+" Elements of type 'campNature' for ALL, "+j.from+", "+j.to);
				if (evlist.Count>0) {
					foreach (BuildingEvent ev in evlist) {
						if (ev.type==BuildingEvent.Type.script) {
							onenterscript=ev.data;
						}
					}
				} else {
					onenterscript=string.Empty;
				}
			}
			
		} else {
			onenterscript=string.Empty;
			List<BuildingEvent> evlist=new List<BuildingEvent>();
			// Other camp types: towns use campStreet events, hostel rooms use campHostel events of
			// the town (or of ALL when the location is not a TownView), dungeons use campDungeon
			// events of ALL.
			if (tp!=Type.dungeon) {
				// The as cast yields null when the current location is not a TownView, and the
				// hostel branch checks for that.
				TownView tv = MCP.mInst.currentLocation as TownView;
				if(tp==Type.town) {
					// we're at a town
					evlist.AddRange(tv.GetBuildingEvents("campStreet"));
					Debug.Log("CampController Town open: Found "+evlist.Count+" Elements of type 'campStreet' for ALL, "+tv.intname);
				} else {
					if (tv!=null) { // we're in a hostel
						evlist.AddRange(tv.GetBuildingEvents("campHostel"));
						Debug.Log("CampController Hostel open: Found "+evlist.Count+" Elements of type 'campHostel' for ALL, "+tv.intname);
					} else {
						evlist.AddRange(BuildingEvent.getEvents("ALL","campHostel"));
						Debug.Log("CampController Hostel without a town: Found "+evlist.Count+" Elements of type 'campHostel' for ALL");
					}
				}
					
				
			} else {
				evlist.AddRange(BuildingEvent.getEvents("ALL","campDungeon"));
				Debug.Log("CampController Dungeon open: Found "+evlist.Count+" Elements of type 'campDungeon' for ALL");
			}
				
			if (evlist.Count>0) {
				List<string> altlw=new List<string>();
				// The first unique script event is taken at once; non-unique scripts are gathered,
				// and one of them is drawn when no unique one exists. For example, with two such
				// scripts Random.Range(0,2) returns 0 or 1, as the int overload excludes the upper
				// bound.
				foreach (BuildingEvent ev in evlist) {
					if (ev.type==BuildingEvent.Type.script) {
						if (ev.unique) {
							onenterscript=ev.data;
							break;
						} else {
							altlw.Add(ev.data);
						}
					}
				}
				
				if (onenterscript==string.Empty && altlw.Count>0) {
					onenterscript=altlw[UnityEngine.Random.Range(0,altlw.Count)];
				}
			} else {
				onenterscript=string.Empty;
			}
		}
		
		// These flags are taken before the stubs are appended, so they are true only for handlers
		// the real script defines.
		hasOnGuard=onenterscript.Contains("function OnGuard");
		hasOnSleep=onenterscript.Contains("function OnSleep");
		hasOnLeave=onenterscript.Contains("function OnLeave");
		// Each opening of a camp removes the durable effect dumpfsch_infection from MCP.cp.
		MCP.cp.removeDurableEffect("dumpfsch_infection",true);
		
		if (!hasOnGuard) {
			onenterscript+="\nfunction OnGuard(){}\n";
		}
		if (!hasOnSleep) {
			onenterscript+="\nfunction OnSleep(){}\n";
		}
		if (!hasOnLeave) {
			onenterscript+="\nfunction OnLeave(){}\n";
		}
		
		music="rest";
		
		base.Open(scene);
	}
	
	public override bool handles(string which) {
		if (which=="rest_dungeon" || which=="rest_town" || which=="rest_nature" || which=="rest_room1" || which=="rest_room2" || which=="rest_room3")
			return true;
		return false;
	}
	
	/// <summary>
	/// Nature and town camps use the open-air UI; dungeon, room and battle camps use the roofed
	/// one.
	/// </summary>
	public override void setMenu() {
		if (tp==Type.nature || tp==Type.town)
			MCP.mInst.setActiveUI(MCP.UIType.openaircamp);
		else
			MCP.mInst.setActiveUI(MCP.UIType.roofedcamp);
		
		if (tp == Type.nature) {
			// A journey break with reason camp_force builds the nature menu without the leave
			// entry.
			if (MCP.mInst.map.currentJourney!=null && MCP.mInst.map.currentJourney.breakReason=="camp_force") {
				rmControl=new RadialMenu.Entry[]{
					new RadialMenu.Entry("sleep","sleep","camp_sleep"),
					new RadialMenu.Entry("guard","guard","camp_guard"),
					new RadialMenu.Entry("hunt","hunt","camp_food"),
					new RadialMenu.Entry("herbs","herbs","camp_herbs"),
					new RadialMenu.Entry("talent","skill","text_useskill"),
					new RadialMenu.Entry("magic","magic","text_usemagic"),
					new RadialMenu.Entry("talk","lagerpalaver","text_lagerpalaver")
				};
			} else {
				// The try catches the exception thrown when currentJourney is null, because the
				// message reads its breakReason.
				try{
					Debug.Log ("Journey is "+MCP.mInst.map.currentJourney+", breakreason is "+MCP.mInst.map.currentJourney.breakReason);
				}catch(Exception){Debug.Log ("Journey is "+MCP.mInst.map.currentJourney+", breakreason unreadable");}
				rmControl=new RadialMenu.Entry[]{
					new RadialMenu.Entry("sleep","sleep","camp_sleep"),
					new RadialMenu.Entry("guard","guard","camp_guard"),
					new RadialMenu.Entry("hunt","hunt","camp_food"),
					new RadialMenu.Entry("herbs","herbs","camp_herbs"),
					new RadialMenu.Entry("talent","skill","text_useskill"),
					new RadialMenu.Entry("magic","magic","text_usemagic"),
					new RadialMenu.Entry("talk","lagerpalaver","text_lagerpalaver"),
					new RadialMenu.Entry("cancel","leave","camp_cancel")
				};
			}
		} else {
			switch (tp) {
			// A battle camp offers only fight, skill and magic.
			case Type.battle:
				rmControl=new RadialMenu.Entry[]{
					new RadialMenu.Entry("fight","fight","camp_fight"),
					new RadialMenu.Entry("talent","skill","text_useskill"),
					new RadialMenu.Entry("magic","magic","text_usemagic"),
				};
				break;
			case Type.room_1:
			case Type.room_2:
			case Type.room_3:
				rmControl=new RadialMenu.Entry[]{
					new RadialMenu.Entry("sleep","sleep","camp_sleep"),
					new RadialMenu.Entry("talent","skill","text_useskill"),
					new RadialMenu.Entry("magic","magic","text_usemagic"),
					new RadialMenu.Entry("exitroom","leave","camp_leaveroom")
				};
				break;
			case Type.dungeon:
				rmControl=new RadialMenu.Entry[]{
					new RadialMenu.Entry("sleep","sleep","camp_sleep"),
					new RadialMenu.Entry("guard","guard","camp_guard"),
					new RadialMenu.Entry("talent","skill","text_useskill"),
					new RadialMenu.Entry("magic","magic","text_usemagic"),
					new RadialMenu.Entry("talk","lagerpalaver","text_lagerpalaver"),
					new RadialMenu.Entry("cancel","leave","camp_cancel")
				};
				break;
			// The default case covers town camps, which have no hunt, herbs or talk.
			default:
				rmControl=new RadialMenu.Entry[]{
					new RadialMenu.Entry("sleep","sleep","camp_sleep"),
					new RadialMenu.Entry("guard","guard","camp_guard"),
					new RadialMenu.Entry("talent","skill","text_useskill"),
					new RadialMenu.Entry("magic","magic","text_usemagic"),
					new RadialMenu.Entry("cancel","leave","camp_cancel")
				};
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Clears the watches and the four use counters, then builds modifiers. Nature camps take the
	/// map's modifiers. Room types take entries 0 to 2 of the hostel room table, mapping talent to
	/// skill, magic to magic and regen to rest. Town and dungeon camps start empty.
	/// </summary>
	public override void initController() {
		guardnow=new int[]{-1, -1, -1};
		foodCnt = 0;
		skillCnt = 0;
		magicCnt = 0;
		herbsCnt = 0;
		
		if (tp==Type.nature) {
				modifiers=MCP.mInst.map.getModifiers();
		} else {
			modifiers=new Dictionary<string, int>();
			
			GlobalSettings.HostelSettings.Room mod = null;
			switch (tp) {
			case Type.room_1: mod=GlobalSettings.hostel.rooms[0]; break;
			case Type.room_2: mod=GlobalSettings.hostel.rooms[1]; break;
			case Type.room_3: mod=GlobalSettings.hostel.rooms[2]; break;
			}
			
			if (mod!=null) {
				modifiers.Add("skill",mod.talent);
				modifiers.Add("magic",mod.magic);
				modifiers.Add("rest",mod.regen);
			}
		}
		
		// skill falls back to the rest value: a map that gives rest 1 and no skill yields skill 1.
		// In town or dungeon camps both are absent, so skill is 0.
		if (!modifiers.ContainsKey("skill")) {
			modifiers.Add("skill",getMod("rest"));
		}
	}
	
	/// <summary>
	/// The click ids are the second field of the radial entries; both the cancel and exitroom
	/// entries send "leave".
	/// </summary>
	public override void handleMenuClick(string clickid) {
		switch (clickid) {
		case "fight": startBattle(); break;
		case "guard": askGuard(); break;
		case "hunt": askFood(); break;
		case "herbs": askHerbs(); break;
		case "skill": askSkill(); break;
		case "magic": askMagic(); break;
		case "lagerpalaver": startLagerpalaver(); break;
		case "sleep": askSleep(); break;
		case "leave": Leave(); break;
		}
	}
	
	/// <summary>
	/// Away from the map, a script OnLeave that returns true stops the leave, and the script is
	/// then left to call LeaveNow. On the map, OnLeave runs as afterRestCallback instead, which
	/// animDone registers.
	/// </summary>
	public override void Leave() {
		if (hasOnLeave && !(MCP.mInst.currentLocation is MapView)) {
			var r = MCP.mInst.currentLocation.enginereturn<bool>("OnLeave");
			if (r)   //dont leave yet, script will call leaveNow
				return;
		}
		
		base.Leave();
	}
	
	public override void LeaveNow() {
		
		MCP.cp.resetBusy();
		
		if (!isRoom)
			base.LeaveNow();
		else {
			ins.StopAnimation();
			todo="";
			timetowait=0f;
			NGUITools.SetActive(ins.gameObject,false);
			
			MCP.ActivateInsideSceneNoco("hostel",houseobj,null,"");
		}
	}

	/// <summary>
	/// Runs the on-enter script only while entering; a JavaScript error from the script engine is
	/// logged with the script text and not passed on.
	/// </summary>
	public override void animDone() {
		base.animDone();
		try {
			if (entering && !string.IsNullOrEmpty(onenterscript)) {
				Debug.Log("Entering Camp with onenterscript "+onenterscript);
				MCP.mInst.currentLocation.engine.Execute(onenterscript);
			}

			// On the map, OnLeave becomes the after-rest callback so that finalizeRegenerate calls
			// it; an existing callback is kept and only a warning is logged.
			if (entering && hasOnLeave && MCP.mInst.currentLocation is MapView){	//just in case was not already set: set callback to OnLeave when entering, so OnLeave is called after resting
				if (string.IsNullOrEmpty(MCP.mInst.map.afterRestCallback)) {
					MCP.mInst.map.afterRestCallback="OnLeave";
				} else {
					Debug.LogWarning("Current Camp has OnLeave callback, but afterRestCallback is already set to "+MCP.mInst.map.afterRestCallback);
				}
			}
		} catch(Jurassic.JavaScriptException jse) {
			Debug.LogError("Error Executing onenterscript:\n"+onenterscript);
			Debug.LogException(jse);
		}
	}
	
	/// <summary>
	/// An ID of -1, or one no member of the party has, gives the "no guard" text.
	/// </summary>
	private string getGuardName(Party p,int id) {
		if (id==-1) return LanveLio.Loca("camp_noguard");
		PlayerCharacter pc=p.ap.getByID(id);
		if (pc!=null) return pc.shortname;
		return LanveLio.Loca("camp_noguard");
	}
	
	
	
	//////////////////////////////////////////////
	/// Guard
	private void askGuard() {
		// Starts the guard chain at watch 1. If this camp already has guards, the player confirms
		// choosing anew. Otherwise, if the party's last guard list has entries, the player picks
		// between choosing anew and reusing it. With neither, choosing starts at once.
		var l = LanveLio.instance;
		var p = MCP.cp;
		
		guardpos=1;
		if (guardnow[0]!=-1 || guardnow[1]!=-1 || guardnow[2]!=-1) {
			Confirmbox.askNormal(l.Get("camp_newguard",getGuardName(p,guardnow[0]),getGuardName(p,guardnow[1]),getGuardName(p,guardnow[2])),askGuardReset);
		} else {
			if (p.guardlist[0]!=-1 || p.guardlist[1]!=-1 || p.guardlist[2]!=-1) {
				Confirmbox.askNormal(l.Get("camp_oldguard",getGuardName(p,p.guardlist[0]),getGuardName(p,p.guardlist[1]),getGuardName(p,p.guardlist[2])),askGuardLastSet);
			} else {
				askGuardReally();
			}
		}
	}
	
	/// <summary>
	/// Yes clears the campDuty of the current guards so they can be chosen again; guardnow itself
	/// is overwritten watch by watch as setGuard goes on. No leaves everything unchanged.
	/// </summary>
	private void askGuardReset(bool doit) {
		if (doit) {
			for (int i=0;i<3;i++) {
				if (guardnow[i]!=-1)
					MCP.cp.ap.getByID(guardnow[i]).campDuty="";
			}
			askGuardReally();
		}
	}
	
	/// <summary>
	/// Copies the party's saved watches into this camp without setting campDuty, so these
	/// characters stay free for other actions and get no guard reduction in regenerateAfterSleep.
	/// </summary>
	private void useLastGuard() {
		for (int i=0; i<3;i++) {
			guardnow[i]=MCP.cp.guardlist[i];
		}
	}
	
	/// <summary>
	/// Yes chooses new guards; no reuses the party's last list.
	/// </summary>
	private void askGuardLastSet(bool doit) {
		if (doit) {
			askGuardReally();
		} else useLastGuard();
	}
	
	/// <summary>
	/// Lists the watches chosen so far, then asks for watch guardpos. With guardpos 3 it prints
	/// lines "1." and "2." and asks for the third watch.
	/// </summary>
	private void askGuardReally() {
		var p = MCP.cp;
		string msg="";
		
		int i=1;
		for(;i<guardpos;i++) {
			msg+=string.Format("{0}. {1}\n",i,getGuardName(p,guardnow[i-1]));
		}
		msg+=LanveLio.Loca("camp_whoshallguard",i);
		
		
		CharChoiceBox.showSingle(LanveLio.Loca("camp_whoguard",msg),setGuard);
	}

	/// <summary>
	/// A character already busy with another duty leaves this watch at -1 and moves on. A character
	/// whose duty is already guard is accepted, so one character can take several watches. After
	/// the third watch the choice is saved as the party's guard list.
	/// </summary>
	private void setGuard(PlayerCharacter pc) {
		if (!string.IsNullOrEmpty(pc.campDuty) && pc.campDuty!="guard") {
			guardnow[guardpos-1]=-1;
			guardpos++;
			// When a watch is still open, the message callback reopens the chooser and the method
			// returns. At the last watch the message has no callback, and the method falls through
			// to saving.
			if (guardpos<=3) {
				Messagebox.show("camp_justoneoption",askGuardReally);
				return;
			}
			else Messagebox.show("camp_justoneoption");
		} else {
			guardnow[guardpos-1]=pc.id;
			guardpos++;
			pc.campDuty="guard";
		}
			
		
		if (guardpos<=3)
			askGuardReally();
		else {
			for (int i=0;i<3;i++)
				MCP.cp.guardlist[i]=guardnow[i]; // save last used guard
		}
	}
	
	
	////////////////////////////
	// food
	private string checkNotBusy(PlayerCharacter pc) {
		// Flyover text for the character chooser; an empty string means the character has no camp
		// duty yet.
		if (!string.IsNullOrEmpty(pc.campDuty))
			return LanveLio.Loca("camp_duty",LanveLio.Loca("camp_duty_"+pc.campDuty));
		return string.Empty;
	}
	
	/// <summary>
	/// Refuses any character who already has a camp duty (guard included) or cannot act, and shows
	/// the reason.
	/// </summary>
	private bool checkGeneralCanAct(PlayerCharacter pc) {
		if (!string.IsNullOrEmpty(pc.campDuty)) {
			Messagebox.show("camp_justoneoption");
			return false;
		}
		if (!pc.canAct) {
			Messagebox.show(LanveLio.Loca("text_incapacitated",pc.shortname));
			return false;
		}
		
		return true;
	}
	
	
	private void displayLogMessage(string msg) {
		MCP.LogDiceroll(msg,ConsoleLogType.PartyDefault);
	}
	
	/// <summary>
	/// Missing keys and a null dictionary both give 0.
	/// </summary>
	private int getMod(string name) {
		if (modifiers!=null && modifiers.ContainsKey(name)) {
			return modifiers[name];
		} else return 0;
	}
	
	private void askFood() {
		// executeFood runs with the chosen character; the flyover lists the skills and attributes
		// the hunt rolls use.
		CharChoiceBox.showSingle("camp_whofood",executeFood);
		
		CharChoiceBox.setFlyoverInfo("orientierung","sinnensch","wildnisleben","tierkunde","faehrtens","KL","IN","GE");
		CharChoiceBox.setFlyoverCB(checkNotBusy);
	}
	
	/// <summary>
	/// Winter gives -4. Freshwater adds 2, wilderness and road add nothing, and other route types
	/// subtract 2; the hunt modifier is always added. A winter road with hunt 1 gives -4+0+1 = -3.
	/// </summary>
	private int getFoodModifier() {
		int mod=(MCP.cp.ctime.season==DSATime.WINTER)?-4:0;
		switch (lrt) {
		case LandRouteType.WILDERNESS: return mod+getMod("hunt");
		case LandRouteType.road: return mod+getMod("hunt");
		case LandRouteType.freshwater: return mod+2+getMod("hunt");
		default: return mod-2+getMod("hunt");
		}
	}
	
	/// <summary>
	/// Wilderness returns 99, which searchForWater treats as water found without a roll. Road gives
	/// -3, freshwater -2 and other types +4, each plus the water modifier.
	/// </summary>
	private int getWaterModifier() {
		switch (lrt) {
			case LandRouteType.WILDERNESS: return 99;
			case LandRouteType.road: return -3+getMod("water");
			case LandRouteType.freshwater: return -2+getMod("water");
			default : return 4+getMod("water");
		}
	}
	
	
	/// <summary>
	/// Counter and duty are set before the two hours pass; finalizeFood runs once the time has
	/// advanced.
	/// </summary>
	private void executeFood(PlayerCharacter pc) {
		if (!checkGeneralCanAct(pc))
			return;
		if (foodCnt==2)
			Messagebox.show("camp_nomorethan2");
		else {
			selectedChar=pc;
			foodCnt++;
			pc.campDuty="food";
			TimeController.advanceTime(2*DSATime.oneHour,finalizeFood);			
			
		}
	}
	
	
	/// <summary>
	/// On success every party member's thirst drops by the full maximum thirst, and the party
	/// refills its water-type items.
	/// </summary>
	private string searchForWater() {
		string dialog;
		
		PlayerCharacter pc=selectedChar;
		int thirstmod=getWaterModifier();
		// The default roll is never read on the 99 path, because the check below short-circuits on
		// thirstmod first.
		Dice.SkillRoll w=new Dice.SkillRoll();
		
		if (thirstmod!=99) {
			w=pc.checkMetaSkill("wassersuche",
		                              new string[] {
			"orientierung",
			"sinnensch",
			"wildnisleben"
		},
		                              new string[] {
			"KL",
			"IN",
			"IN"
		}, thirstmod);
			
		}
		
		if (thirstmod==99 || w.isSuccess) {
			dialog=LanveLio.Loca("camp_waterfound",pc.shortname);
			foreach (PartyPart pp in MCP.cp.partypart) {
				foreach (PlayerCharacter cp in pp.character) {
					cp.modifyThirst(-GlobalSettings.charset.maxThirst);
				}
			}
			
			MCP.cp.ap.fillUsesType("water");
			
		} else {
			dialog=LanveLio.Loca("camp_waterfailed",pc.shortname);
		}
		
		return dialog;
	}
	
	
	/// <summary>
	/// On a successful roll, restskill sets how much food was found. That amount feeds the party
	/// first, and what is left becomes whole rations.
	/// </summary>
	private string searchForFood() {
		PlayerCharacter pc=selectedChar;
		availableFoodRations = 0;
		int foodmod=getFoodModifier();
		MCP.LogDiceroll("Base Food modifier "+foodmod,ConsoleLogType.Default);
		
		
		// Hunting without a ranged weapon, or with one that is not ready, adds
		// camp.huntNorangedModifier.
		if (!pc.isRangedWeapon || !pc.checkWeaponReady(false)) {
			foodmod+=GlobalSettings.camp.huntNorangedModifier;
			MCP.LogDiceroll("Not Ranged weapon or ranged weapon not ready, final mod "+foodmod,ConsoleLogType.Default);
		}
		
		Dice.SkillRoll a=pc.checkMetaSkill("nahrungssuche",
		                               new string[] {
			"wildnisleben",
			"tierkunde",
			"faehrtens"
		},new string[] {"KL","IN","GE"},foodmod);
		
		string dialog;
		if (a.isSuccess) {
			int found=0;
			dialog=LanveLio.Loca("camp_foodfound",pc.shortname);
			// Rations found = floor((restskill+1)*1.5); restskill 0 gives 1 and restskill 3 gives
			// 6.
			availableFoodRations=Mathf.FloorToInt((a.restskill+1)*1.5f);
			
			Item rit=new Item(GlobalSettings.camp.rationItemid);
			
			
			string logmsg="Successfully found food, restskill is "+a.restskill;
			
			found=0;
			foreach (PartyPart pp in MCP.cp.partypart) {
				foreach (PlayerCharacter p in pp.character) {
					found+=p.attr("hunger");
				}
			}
			
			logmsg+="\nCurrent total party hunger "+found;
			
			
			// rval is the hunger change of one ration, defaulting to -10 when the ration item has
			// no eat effect that modifies hunger.
			ItemEffect ie=rit.baseitem.getSpecificEffect("eat","modifyattr","hunger");
			int rval=-10;
			if (ie!=null) {
				rval=ie.mod;
			}
			
			logmsg+="\nRation Hungermod is "+rval;
			
			// Total hunger the food can remove: 6 rations with rval -10 give 60.
			int valLeft=rval*-availableFoodRations;
			// When the party's total hunger fits, the whole party is sated and that total is taken
			// from the remaining food value.
			if (found<=valLeft) {
				logmsg+="\nTotal Hunger "+found+" <= "+valLeft+", sating Party completely";
				foreach (PartyPart pp in MCP.cp.partypart) {
					foreach (PlayerCharacter p in pp.character) {						
						p.modifyHunger(-found);
					}
				}
				valLeft-=found;
			}
			else {
				logmsg+="\nTotal Hunger "+found+" > "+valLeft+", sating partly";
				int total=valLeft;
	
				foreach (PartyPart pp in MCP.cp.partypart) {
					foreach (PlayerCharacter p in pp.character) {	
						// Otherwise each character gets a share of the food value in proportion to
						// their own hunger. The share is capped by that hunger and by the value
						// still left. With total 60, party hunger 100 and a character at 30,
						// ceil(30/100*60) = 18, so the change is -18 and valLeft falls to 42.
						int change=-Mathf.Min(p.attr("hunger"),valLeft,Mathf.CeilToInt(p.attr("hunger")*1.0f/found*total));
						logmsg+=string.Format("\nSating {0} CHunger {1}, HungerLeft {2} Modification {3}",p.ToString(),p.attr("hunger"),valLeft,change);
		
						p.modifyHunger(change);
						valLeft+=change;
					}
				}
				
				
				
			}
			
			// The leftover becomes whole rations by integer division when it is more than one
			// ration's value: valLeft 25 with rval -10 gives 2. A leftover of exactly 10 takes the
			// else branch and gives 0.
			if (valLeft>-rval) {
				availableFoodRations=valLeft/-rval;			
				logmsg+="\nRemaining Ration value "+valLeft+", making "+availableFoodRations+" Rations";
				dialog+="\n"+LanveLio.Loca("camp_foodrations",availableFoodRations);
			} else {
				availableFoodRations=0;
				logmsg+="\nRemaining Ration value "+valLeft+" not enough to make a full ration with "+(-rval);
			}
			
			
			Debug.Log(logmsg);
			
		
		} else {
			dialog=LanveLio.Loca("camp_foodfailed",pc.shortname);
		}
		
		return dialog;
	}
	
	
	/// <summary>
	/// Water is searched before food. Closing the message releases TimeController.holdQueue,
	/// refreshes the character view and, if rations are left, records them in the stats and offers
	/// them as loot.
	/// </summary>
	private void finalizeFood() {
		string dialog=searchForWater();
		dialog+="\n"+searchForFood();
		
		Messagebox.show(dialog,()=>{
			TimeController.holdQueue=false;
			DDCharacters.updateCharacterView();
			if (availableFoodRations>0) {
				MCP.mInst.StatsController.IncrementProvisionsHunted(availableFoodRations);
				ItemSet food=new ItemSet();
				food.AddItem(new Item(GlobalSettings.camp.rationItemid),availableFoodRations);
				LootController.show(food,true,()=>{});
			}
		});
	}	
	
	///////////////////////////////////////////////////////
	///// Herbs
	
	private void askHerbs() {
		// askHerbsDuration runs with the chosen character; the flyover lists the skills and
		// attributes the herb roll uses.
		CharChoiceBox.showSingle("camp_whoherbs",askHerbsDuration);
		CharChoiceBox.setFlyoverInfo("wildnisleben","pflanzenk","KL","IN","FF");
		CharChoiceBox.setFlyoverCB(checkNotBusy);
	}
	
	
	/// <summary>
	/// selectedChar is set before the checks; the input box then asks for 1 to 5 hours.
	/// </summary>
	private void askHerbsDuration(PlayerCharacter pc) {
		selectedChar=pc;
		if (!checkGeneralCanAct(pc))
			return;
		if (herbsCnt==2)
			Messagebox.show("camp_nomorethan2");
		else {
			CraftyInputBox.Show("camp_herbshowlong",1,5,1,executeHerbs);
		}
	}
	
	/// <summary>
	/// Counter and duty change only when the box is confirmed, and finalizeHerbs runs after the
	/// chosen hours have passed.
	/// </summary>
	private void executeHerbs(bool doit,int howlong) {
		if (doit) {
			PlayerCharacter pc=selectedChar;
			herbsCnt++;
			pc.campDuty="herbs";
		
			TimeController.advanceTime(howlong*DSATime.oneHour,()=>{finalizeHerbs(howlong);});
			
		}
	}
	
	private void finalizeHerbs(int howlong) {
		PlayerCharacter pc = selectedChar;
		
		// Longer searches are easier: 3 hours in summer with no herb modifier gives -6+3 = -3, and
		// winter makes it -7.
		int mod=-6+howlong+getMod("herb");
		if (MCP.cTime.season==DSATime.WINTER) mod-=4;
		
		Dice.SkillRoll a=pc.checkMetaSkill("kraeutersuche",
		                               new string[] {
			"pflanzenk",
			"pflanzenk",
			"wildnisleben"
		},new string[] {"KL","IN","FF"},mod);
		
		// Herbs are found only while the party has a journey; without one the failure message is
		// shown.
		if (a.isSuccess && MCP.cp.journey!=null) {
			var cs = GlobalSettings.camp;
			GlobalSettings.CampSettings.HerbList hl = null;
		
			// The herb table is keyed by the land route type set in Open.
			if (cs.findableHerbs.ContainsKey(lrt)) {
				hl=cs.findableHerbs[lrt];
			} else {
				Debug.LogError("LandRouteType "+lrt.ToString()+" not in findableHerbs Settings!");
				displayLogMessage("LandRouteType "+lrt.ToString()+" not in findableHerbs Settings!");
				Messagebox.show(LanveLio.Loca("camp_herbsfailed",pc.shortname));
				return;
			}
			
			
			Dictionary<int,Item> founditems = new Dictionary<int, Item>();
			
			
			Debug.Log("LandRouteType "+lrt.ToString()+" found herbs!");
			hl.dumpWeightedList();
			
			// One weighted draw per point: max(1, restskill+1) draws, so restskill 2 gives 3
			// herbs. Repeated draws of an item ID raise the count of one stack.
			int count=Mathf.Max(1,a.restskill+1);
			
			for (int c=0;c<count;c++) {
				int itemid = hl.getWeightedItemid();
				if (founditems.ContainsKey(itemid)) {
					founditems[itemid].count++;
				} else {
					Item item = new Item(itemid);
					item.count=1;
					founditems.Add(itemid,item);
				}
			}
			
			string foundmsg="";
			
			foreach(Item i in founditems.Values) {
				foundmsg+=string.Format ("{0}x {1}\n",i.count,i.name);
				
				// A NotImplementedException from addToInventory is reported as a full inventory
				// and stops adding the remaining stacks.
				try {
					pc.addToInventory(i);
				} catch (System.NotImplementedException) {
					foundmsg+=LanveLio.Loca("text_inventoryfull",pc.shortname);
					break;
				}
			}
		
			// Both messages release holdQueue when closed, which lets queued time continue.
			Messagebox.show(LanveLio.Loca("camp_herbsfound",pc.shortname,foundmsg),()=>{
					TimeController.holdQueue=false;}
			);		
		} else {
			Messagebox.show(LanveLio.Loca("camp_herbsfailed",pc.shortname),()=>{
					TimeController.holdQueue=false;}
			);		
		}
		
		
	}
	
	
	///////////////////////////////////
	/// Magie
	
	private string checkNotBusyAndMagic(PlayerCharacter pc) {
		// Flyover text that also tells when a character cannot use magic; an empty string means
		// the character can be chosen.
		if (!string.IsNullOrEmpty(pc.campDuty))
			return LanveLio.Loca("camp_duty",LanveLio.Loca("camp_duty_"+pc.campDuty));
		if (!pc.canDoMagic)
			return LanveLio.Loca("text_nomagic",pc.shortname);
		return string.Empty;
	}
		
	
	
	private void askMagic() {
		// askMagicType runs with the chosen character.
		CharChoiceBox.showSingle("text_whousemagic",askMagicType);
		CharChoiceBox.setFlyoverCB(checkNotBusyAndMagic);
	}
	
	
	/// <summary>
	/// Entries 0 and 1 get no tooltip. A ritual's help key is its langid with "magic_" replaced by
	/// "help_", and a lookup that returns the key unchanged counts as missing.
	/// </summary>
	string RitualTooltipCallback(int id) {
		if (id>=2) {
			string l= (mrlist[id-2].langid).Replace("magic_","help_");
			var lj=LanveLio.Loca(l);
			if (lj!=l) {
				return lj;
			} else  Debug.Log("Didn't find langkey for "+l);
		}
		
		return string.Empty;
	}
		
	/// <summary>
	/// The choice list is cast spell, meditate, then each ritual of the character's class, while
	/// mrlist is filled in the same order.
	/// </summary>
	private void askMagicType(PlayerCharacter pc) {
		if (!checkGeneralCanAct(pc))
			return;
		if (magicCnt==2)
			Messagebox.show("camp_nomorethan2");
		else {
			selectedChar=pc;
			List<string> choices=new List<string>();
			
			choices.Add(LanveLio.Loca("text_castspell"));
			choices.Add(LanveLio.Loca("magic_meditate"));
			
			mrlist=new List<MagicRitual>();
			
			if (pc.klasse.magicritual.Count>0) {
				foreach (MagicRitual mr in pc.klasse.magicritual.Values) {
					mrlist.Add(mr);
					choices.Add(mr.name);
				}
			}
			
			
			MultiChoiceBox.show(pc.longname,"text_usemagic",choices.ToArray(),executeMagicType);
			MultiChoiceBox.setTooltipCallback(RitualTooltipCallback);
		}	
	}
	
	/// <summary>
	/// The spell and ritual paths mark duty and counter through spellcastDone; meditation does it
	/// inside askMeditate.
	/// </summary>
	private void executeMagicType(int which) {
		switch (which) {
		case 0:	// spell
			MCP.mInst.currentLocation.askWhichSpell(selectedChar,true,spellcastDone);
			break;
		case 1: // meditate
			askMeditate();
			break;
		default: // ritual
			checkRitual(mrlist[which-2]);
			break;
		}
	}
	
	/// <summary>
	/// Meditation moves points from current LE to current AE. It is limited by LE above 6 and by
	/// missing AE: cLE 15, AE 30 and cAE 22 give limits 9 and 8, so the maximum is 8 and the
	/// proposed value is 4.
	/// </summary>
	private void askMeditate() {
		int normale=selectedChar.attr(Character.cLE)-6;
		int normalae=selectedChar.attr(Character.AE)-selectedChar.attr(Character.cAE);
		
		int MaximumMedidate=Mathf.Min(normale,normalae);
		
		if (normale<=0) {
			Messagebox.show(LanveLio.Loca("camp_meditatenotenoughle",selectedChar.shortname));
			return;
		}
		if (normalae<=0) {
			Messagebox.show(LanveLio.Loca("camp_meditatenoaeneeded",selectedChar.shortname));
			return;
		}
		
		// A value of 0 changes nothing. Otherwise duty and counter are set at once, and the points
		// move after two hours.
		CraftyInputBox.Show("camp_meditatehowmuch",0,MaximumMedidate,1,MaximumMedidate/2,(bool success,int val)=>{
			if (success && val>0) {
				selectedChar.campDuty="magic";
				magicCnt++;
				TimeController.advanceTime(DSATime.oneHour*2,()=>{
					selectedChar.attribs[Character.cAE].val+=val;
					selectedChar.attribs[Character.cLE].val-=val;
					TimeController.holdQueue=false;
					DDCharacters.updateCharacterView();
				});
				
			}
		});
	}
	
	/// <summary>
	/// Gathers the ritual levels whose item the character holds at the matching level; the first
	/// missing item is kept for the message. A held item of another level counts as neither
	/// available nor missing.
	/// </summary>
	private void checkRitual(MagicRitual mr) {
		if (selectedChar.klasse.magicritual.Count==0) {
			Messagebox.show(LanveLio.Loca("ritual_dontknowany",selectedChar.shortname));
			return;
		}
		
		List<MagicRitual.Level> avail=new List<MagicRitual.Level>();
		int missing=-1;
		foreach (MagicRitual.Level l in mr.level) {
			string inv=selectedChar.findInventoryItemWithId(l.itemid);
			if (inv!=string.Empty) {
				if (selectedChar.inventory[inv].level==l.level) {
					avail.Add(l);
				} 
			} else if (missing==-1)  {
				missing=l.itemid;
			}
		}
		
		// No level available shows the missing item, or that no ritual is known. One level runs at
		// once; several are offered for choice.
		if (avail.Count==0) {
			if (missing!=-1)
				Messagebox.show(LanveLio.Loca("ritual_itemmissing",selectedChar.shortname,LanveLio.Loca("item_"+missing+"_sin")));
			else
				Messagebox.show(LanveLio.Loca("ritual_dontknowany",selectedChar.shortname));
		} else if (avail.Count==1) {
			executeRitual(avail[0]);
		} else {
			List<string> alten=new List<string>(avail.Count);
			foreach (MagicRitual.Level l in avail) {
				alten.Add(l.name);
			}
			MultiChoiceBox.show(selectedChar.shortname,"ritual_which",alten.ToArray(),(int id)=>{executeRitual(avail[id]);});
		}
	}
	
	/// <summary>
	/// Success and failure both take two hours and then count through spellcastDone. The
	/// RPGException messages blockeffect, ritualitemmissing and notenoughae show a message without
	/// using time or counting; any other message does both.
	/// </summary>
	private void executeRitual(MagicRitual.Level l) {
		try {
			bool succ=selectedChar.executeRitual(l,getMod("magic"));
			if (succ)
				Messagebox.show(LanveLio.Loca(l.langid+"_success",selectedChar.shortname));
			else
				Messagebox.show(l.mr.langid+"_failed");
			TimeController.advanceTime(DSATime.oneHour*2,spellcastDone);
		} catch (RPGException e) {
			if (e.Message=="blockeffect")
				Messagebox.show(LanveLio.Loca("ritual_cannotrepeat",selectedChar.shortname));
			else if (e.Message=="ritualitemmissing")
				Messagebox.show(LanveLio.Loca("ritual_itemmissing",selectedChar.shortname,LanveLio.Loca("item_"+e.data[0].ToString()+"_sin")));
			else if (e.Message=="notenoughae")
				Messagebox.show(LanveLio.Loca("ritual_notenoughae",l.cost,selectedChar.shortname,selectedChar.attr(Character.cAE)));
			else {
				Messagebox.show(LanveLio.Loca("ritual_"+e.Message));
				TimeController.advanceTime(DSATime.oneHour*2,spellcastDone);
			}
		}
		DDCharacters.updateCharacterView();
	}
	
	/// <summary>
	/// Callback that closes a magic action: it sets the duty and raises the counter.
	/// </summary>
	private void spellcastDone() {
		selectedChar.campDuty="magic";
		magicCnt++;
	}
	
	
	////////////////////////////////////
	/// Skill
	
	
	private void askSkill() {
		// askWhichSkill runs with the chosen healer; the flyover lists the healing and alchemy
		// skills and their attributes.
		CharChoiceBox.showSingle("text_whoskill",askWhichSkill);	
		CharChoiceBox.setFlyoverInfo("heilenwunde","heilengift","heilenkrankh","alchimie","MU","KL","CH","IN","FF");
		CharChoiceBox.setFlyoverCB(checkNotBusy);
	}
	
	/// <summary>
	/// The order of these four options matches ids 0 to 3 in executeSkill.
	/// </summary>
	private void askWhichSkill(PlayerCharacter pc) {
		selectedChar=pc;
			
		MultiChoiceBox.show(pc.longname,"text_whichskill",new string[] {SkillDefinition.getSkillLoca("heilenwunde"),SkillDefinition.getSkillLoca("heilengift"),SkillDefinition.getSkillLoca("heilenkrankh"),SkillDefinition.getSkillLoca("alchimie")},executeSkill);
	}
	
	
	/// <summary>
	/// The duty and ability checks apply to the healer, not to the patient.
	/// </summary>
	private void executeSkill(int id) {
		if (!checkGeneralCanAct(selectedChar))
			return;
		if (skillCnt==2)
			Messagebox.show("camp_nomorethan2");
		else {
			switch (id) {
			case 0: checkWound();break;
			case 1: checkPoison();break;
			case 2: checkSickness();break;
			case 3: checkAlchemy();break;
			}
		}
	}
	
	///////////////////////////////////////////////
	///// Wounds
	
	private void checkWound() {
		// executeTreatWound runs with the chosen patient.
		CharChoiceBox.showSingle("text_whowounds",executeTreatWound,true,true);
	}
	
	/// <summary>
	/// A character cannot treat themselves, and an unhurt patient is refused.
	/// </summary>
	private void executeTreatWound(PlayerCharacter patient) {
		if (selectedChar.id==patient.id) {
			Messagebox.show(LanveLio.Loca("camp_treat_canttreatself",selectedChar.shortname));
			return;
		}
		if (patient.attr(Character.LE)==patient.attr(Character.cLE)) {
			Messagebox.show(LanveLio.Loca("camp_treatwound_nothurt",patient.shortname));
			return;
		}
		
		// Treating again is refused only when preventheal_wound is exactly 1 and the patient's
		// currentle effect equals current LE.
		if (patient.getEffect("preventheal_wound")==1 && patient.getEffect("currentle")==patient.attr("cLE")) {
            Messagebox.show(LanveLio.Loca("camp_treat_toosoon",patient.shortname));
            return;
        }
		
		// healattempt is removed, and the healer is counted and marked busy before the roll, so a
		// failed roll still uses up the action.
		patient.removeDurableEffect("healattempt");
		finalizeSkilluse();
		
		// A patient with LE above 0 gets normal wound care; at 0 or below the dying branch runs.
		if (patient.attr(Character.cLE)>0) {
			GlobalSettings.CampSettings.HealingEffect.Tool usedtool=null;
			// The first "wunde" healing tool found in the healer's inventory is used. Its modifier
			// joins the roll, and one of it is used up whatever the result.
			foreach(GlobalSettings.CampSettings.HealingEffect.Tool tool in GlobalSettings.camp.healing["wunde"].tools) {
				if ((selectedChar.findInventoryItemWithId(tool.itemid))!=string.Empty) {
					usedtool=tool;
					break;
				}
			}
			Dice.SkillRoll a;
			if (usedtool!=null) {
				MCP.LogDiceroll(string.Format("Using tool {0} for healing with mod {1}, effect {2}",usedtool.itemid,usedtool.mod,usedtool.effect),ConsoleLogType.PartyDefault);
				a=selectedChar.checkSkill("heilenwunde",usedtool.mod+getMod("skill"));
				//remove healing item!
				selectedChar.removeItemFromInventory(usedtool.itemid,1,true);
			} else {
				MCP.LogDiceroll(string.Format("No tools for Healing available"),ConsoleLogType.Default);
				a=selectedChar.checkSkill("heilenwunde",getMod("skill"));
			}
			
			if (a.isSuccess) {
				// heal damage;
				int heilung=Mathf.Max(1,a.restskill);
				int itemheal = 0;
				if (usedtool!=null) itemheal=Dice.roll(usedtool.effect);
				
				int sum=heilung+itemheal;
				
				int healed=0;
				
				if (a.res==Dice.RollResult.criticalsuccess) {
					sum*=2;
					healed= Mathf.Min(patient.attr(Character.LE)-patient.attr(Character.cLE),sum);
					MCP.LogDiceroll(string.Format("Critical success, healing double: base {0} tool {1} = sum {2} x2 = max {3} = final {4}",heilung,itemheal,heilung+itemheal,sum,healed),ConsoleLogType.SkillSuccess);
				} else {
					healed=Mathf.Min(patient.attr(Character.LE)-patient.attr(Character.cLE),sum);
					MCP.LogDiceroll(string.Format("Successfully healed: base {0} tool {1} = max {2} = final {3}",heilung,itemheal,sum,healed),ConsoleLogType.SkillSuccess);
				}
				
				Messagebox.show(LanveLio.Loca("camp_treatwound_success",patient.shortname,selectedChar.shortname,healed));
				patient.healDamage(healed,true);
			} else {
				// A critical failure gives the patient wundfieber; any failure still calls
				// healDamage with 0.
				if (a.res==Dice.RollResult.criticalfailure) {
					Messagebox.show(LanveLio.Loca("camp_treatwound_criticalfail",patient.shortname,selectedChar.shortname));
					MCP.mInst.StatsController.SetAchievementUnlocked("ACH_HEALING_ILLNESS");
					patient.addDurableEffect("wundfieber",true);
				} else {
					Messagebox.show(LanveLio.Loca("camp_treatwound_fail",patient.shortname,selectedChar.shortname));
				}
				patient.healDamage(0,true);
			}
			
			TimeController.advanceTime(DSATime.oneHour);
		}
		else {
			// The modifier is twice the negative LE: at cLE -3 it is -6. Success heals -cLE+1
			// points, so -3 rises to 1. This branch takes a quarter hour.
			int diff=patient.attr(Character.cLE)*2;
			
			var a = selectedChar.checkSkill("heilenwunde",diff);
			if (a.isSuccess) {
				Messagebox.show(LanveLio.Loca("camp_treatdying_success",patient.shortname,selectedChar.shortname));
				patient.healDamage(patient.attr(Character.cLE)*-1+1,true);
			} else {
				Messagebox.show(LanveLio.Loca("camp_treatdying_fail",patient.shortname,selectedChar.shortname));
			}
			
			TimeController.advanceTime(DSATime.oneHour*.25f);
		}
		
		DDCharacters.updateCharacterView();
		
	}
	
	
	
	////////////////////////////////////////////
	/// Vergiftungen
	
	private void checkPoison() {
		CharChoiceBox.showSingle("text_whopoison",executeTreatPoison,true,true);
	}
	
	/// <summary>
	/// Only the first visible poison is treated. Its healdiff lowers the roll, and the skill
	/// modifier raises it.
	/// </summary>
	private void executeTreatPoison(PlayerCharacter patient) {
		if (selectedChar.id==patient.id) {
			Messagebox.show(LanveLio.Loca("camp_treat_canttreatself",selectedChar.shortname));
			return;
		}
		
		List<DurableEffect> toheal=new List<DurableEffect>();
		foreach (DurableEffect d in patient.durableEffect) {
			if (d.type==DurableEffectBase.Type.poison && !d.hidden)
				toheal.Add(d);
		}
		
		if (toheal.Count==0) {
			Messagebox.show (LanveLio.Loca("camp_treatpoison_nonethere",patient.shortname));
			return;
		}
		
		DurableEffect poison=toheal[0];
		
		if (patient.getEffect("preventheal_poison")>0) {
			Messagebox.show(LanveLio.Loca("camp_treat_toosoon",patient.shortname));
			return;
		}
		
		// The attempt marker, the skill counter and two hours of time are all applied before the
		// roll, so failure still uses them up.
		patient.addDurableEffect("healattempt_poison",false);
		finalizeSkilluse();
		TimeController.advanceTime(DSATime.oneHour*2);
		Dice.SkillRoll a=selectedChar.checkSkill("heilengift",-poison.healdiff + getMod("skill"));
		if (a.isSuccess) {
			patient.removeDurableEffect(poison.intname);
			Messagebox.show(LanveLio.Loca("camp_treatpoison_success",selectedChar.shortname,patient.shortname));
		} else {
			Messagebox.show(LanveLio.Loca("camp_treatpoison_fail",selectedChar.shortname,patient.shortname));
		}
		
		DDCharacters.updateCharacterView();
	}
	
	
	////////////////////////////////////
	/// Sickness
	
	private void checkSickness() {
		CharChoiceBox.showSingle("camp_treatsickness_who",executeTreatSickness,true,true);
	}
	
	private System.Collections.IEnumerator executeTreatSicknessDelayed(PlayerCharacter pc) { //fix for confirmbox buttons still being shown when it closes
		yield return new WaitForEndOfFrame();
		executeTreatSickness(pc);
	}
	
	/// <summary>
	/// Treatment has two stages. The first sickness not yet known must be identified: a success
	/// marks it known after 15 minutes, and a failure takes 30 minutes. Both then offer to go on,
	/// which runs this method again for the same patient. Once every visible sickness is known, one
	/// is chosen and treated.
	/// </summary>
	private void executeTreatSickness(PlayerCharacter pc) {
		patient=pc;
		if (selectedChar.id==patient.id) {
			Messagebox.show(LanveLio.Loca("camp_treat_canttreatself",selectedChar.shortname));
			return;
		}
		
		sicks.Clear();
		foreach (DurableEffect d in patient.durableEffect) {
			if (d.type==DurableEffectBase.Type.sickness && !d.hidden)
				sicks.Add(d);
		}
		
		if (sicks.Count==0) {
			Messagebox.show(LanveLio.Loca("camp_treatsickness_notsick",patient.shortname));
			return;
		}
		
		DurableEffect treatableSickness=null;
		foreach(DurableEffect d in sicks) {
			if (!d.known) {
				treatableSickness=d;
				break;
			}
		}
		
		if (treatableSickness!=null) {
			Dice.SkillRoll a=selectedChar.checkSkill("heilenkrankh",getMod("skill"));
			if (a.isSuccess) {
				treatableSickness.known=true;
				TimeController.advanceTime(DSATime.oneHour*.25f,()=>{
					Confirmbox.askNormal(LanveLio.Loca(string.Format("sickness_description_{0}",treatableSickness.langid),patient.shortname)+"\n"+LanveLio.Loca("sickness_trytoheal"),new Confirmbox.Callback(
						(bool ok)=>{
							if (ok) 
								StartCoroutine(executeTreatSicknessDelayed(patient));
						}
					),true);
					DDCharacters.updateCharacterView();
				});
		
			} else {
				TimeController.advanceTime(DSATime.oneHour*.5f,()=>{
					Confirmbox.askNormal(LanveLio.Loca("camp_treatsickness_idfailed",selectedChar.shortname,patient.shortname)+"\n"+LanveLio.Loca("feature7_59"),new Confirmbox.Callback(
						(bool ok)=>{
							if (ok) 
								StartCoroutine(executeTreatSicknessDelayed(patient));
						}
					),true);
				});
			}
			
			return;
		}
		
		// With several sicknesses the dialog lists their langids, and the chosen index points into
		// sicks.
		if (sicks.Count>1) {
			List<string> which=new List<string>();
			foreach(DurableEffect d in sicks) {
				which.Add(d.langid);
			}
			Dialog.show("sickness_whichone","",SkillDefinition.getSkillLoca("heilenkrankh"),which.ToArray(),executeTreatSicknessReally,false);
		} else {
			executeTreatSicknessReally(0);
		}
	}
	
	/// <summary>
	/// Refuses an index beyond the current list, which can happen if sicks was rebuilt after the
	/// dialog opened.
	/// </summary>
	private void executeTreatSicknessReally(int which) {
		if (sicks.Count<=which) {
			Debug.LogWarning(string.Format("Sickness-Really which {0} is >= sicks-Count {1}",which,sicks.Count));
			return;
		}
		
		DurableEffect d=sicks[which];
		
		// Sicknesses with healdiff above 10, or with no entry in the healing settings, cannot be
		// treated in camp.
		if (d.healdiff>10 || !GlobalSettings.camp.healing.ContainsKey(d.intname)) {
			Messagebox.show(LanveLio.Loca("camp_treatsickness_cantheal"));
			return;
		}
		
		if (patient.getEffect("preventheal_sick")>0) {
			Messagebox.show(LanveLio.Loca("camp_treat_toosoon",patient.shortname));
			return;
		}
		
		
		int diff=-d.healdiff + getMod("skill");
		List<GlobalSettings.CampSettings.HealingEffect.Tool> tlist=GlobalSettings.camp.healing[d.intname].tools;
		List<int> founditems=new List<int>(2);
		foreach (GlobalSettings.CampSettings.HealingEffect.Tool t in tlist) {
			if (selectedChar.findInventoryItemWithId(t.itemid)!=string.Empty) {
				founditems.Add(t.itemid);
				if (founditems.Count>=2)
					break;
			}
		}
		
		// With more than two tools listed, any one of them is enough; with two or fewer, all are
		// needed. Tools [A, B] while holding only A give the "requires all" message. At most two
		// found tools are counted.
		if ((tlist.Count>2 && founditems.Count<1) 
			||(tlist.Count<=2 && founditems.Count!=tlist.Count)) {
			string errormsg="camp_treatsickness_requireall";
			List<string> lnames=new List<string>();
			if (tlist.Count>2) {
				errormsg="camp_treatsickness_requiresome";
			} 
						
			foreach (GlobalSettings.CampSettings.HealingEffect.Tool t in tlist) {
				Item i=new Item(t.itemid);
				lnames.Add(i.name);
			}
			Messagebox.show(LanveLio.Loca(errormsg,string.Join(", ",lnames.ToArray())));
			return;
		} //else - all is fine and we continue with our healing
		
		// The attempt marker, the counter and two hours are applied before the roll, and the found
		// tools are used up whatever the result.
		patient.addDurableEffect("healattempt_sick",false);
		finalizeSkilluse();
		TimeController.advanceTime(DSATime.oneHour*2);
		Dice.SkillRoll a=selectedChar.checkSkill("heilenkrankh",diff);
		foreach (int id in founditems) {
			selectedChar.removeItemFromInventory(id,1,true);
		}
		if (a.isSuccess) {
			patient.removeDurableEffect(d.intname);
			Messagebox.show(LanveLio.Loca("camp_treatsickness_success",selectedChar.shortname,patient.shortname));
			selectedChar.awardXP("Doctor",5);
		} else {
			// A bad failure deals 2W6 damage to the patient.
			if (a.isBadFail) {
				Messagebox.show(LanveLio.Loca("camp_treatsickness_badfail",selectedChar.shortname,patient.shortname));
				patient.dealDamage("Bad Healer",new Dice("2W6"),Damagetype.ignorers,true);
			} else {
				Messagebox.show(LanveLio.Loca("camp_treatsickness_fail",selectedChar.shortname,patient.shortname));
			}
			 
		}
			
		
		DDCharacters.updateCharacterView();
			
		
	}
	//////////////////////////////////////////
	/// Alchemy
	
	private void checkAlchemy() {
		// Needs at least one known recipe and an item with the enablealchemy effect. The phrases
		// keep the index order of knownRecipes, which executeAlchemy relies on.
		if (MCP.cp.knownRecipes.Count==0) {
			Messagebox.show("camp_norecipesknown");
			return;
		}
		
		if (selectedChar.hasItemEffect("enablealchemy").Count==0) {
			Messagebox.show(LanveLio.Loca("camp_noalchemyequip",selectedChar.shortname));
			return;
		}
		
		string[] phrases = new string[MCP.cp.knownRecipes.Count];
		for (int i=0; i < MCP.cp.knownRecipes.Count;i++) {
			string r =MCP.cp.knownRecipes[i];
			phrases[i]=LanveLio.Loca(GlobalSettings.alchemy.recipe[r].name);
		}
		
		MultiChoiceBox.show(selectedChar.longname,LanveLio.Loca("text_whichrecipe",selectedChar.shortname),phrases,executeAlchemy);
		
	}
	
	/// <summary>
	/// Checks every ingredient count first and lists the shortfall. A recipe needing 3 of an item
	/// with 1 held lists "2x" of it.
	/// </summary>
	private void executeAlchemy(int which) {
		string recipename=MCP.cp.knownRecipes[which];
		GlobalSettings.AlchemySettings.Recipe r=GlobalSettings.alchemy.recipe[recipename];
		
		List<string> missing=new List<string>();
		
		foreach (ItemSet.ItemEntry i in r.ingredients.entry) {
			int c=selectedChar.getItemCount(i.item.itemid,true);
			if (c<i.item.count) {
				missing.Add(string.Format("{0}x {1}",i.item.count-c,i.item.name));
			}
		}
		if (missing.Count>0) {
			Messagebox.show(LanveLio.Loca("camp_missingingredients",r.locaname,selectedChar.shortname,string.Join("\n",missing.ToArray())));
			return;	//missing ingredients -> too bad
		}
		
		// The ingredients are used up whether the roll succeeds or not; a bad failure deals 2W6
		// damage to the alchemist.
		Dice.SkillRoll x=selectedChar.checkSkill("alchimie",r.difficulty + getMod("skill"));
		
		foreach (ItemSet.ItemEntry i in r.ingredients.entry) {
			selectedChar.removeItemFromInventory(i.item.itemid,i.item.count,true);
		}
		if (x.isSuccess) {
			foreach (ItemSet.ItemEntry i in r.result.entry) {
				selectedChar.addToInventory(new Item(i.item));
			}
			Messagebox.show(LanveLio.Loca("camp_alchemysuccess",selectedChar.shortname,r.locaname));
			MCP.mInst.StatsController.IncrementPoisonsCooked();
		} else if (x.isBadFail) {
			int h=selectedChar.dealDamage("Alchemy Accident",new Dice("2W6"),Damagetype.ignorers,true);
			Messagebox.show(LanveLio.Loca("camp_alchemybadfail",selectedChar.shortname,r.locaname,h));
		} else {
			Messagebox.show(LanveLio.Loca("camp_alchemyfailed",selectedChar.shortname,r.locaname));
		}
		
		// The counter and duty are set only after the recipe's duration in hours has passed.
		TimeController.advanceTime(DSATime.oneHour*r.duration,finalizeSkilluse);
		
			
		
	}
	
	
	///////////////////////////////////
	
	private void finalizeSkilluse() {
		// Closes a skill action: it marks the healer busy and raises the skill counter.
		selectedChar.campDuty="skill";
		skillCnt++;
	}
	
	//////////////////////////////////
	/// Sleep
	private void askSleep() {
		// The proposed sleep length aims for hour five of a day. When the gap is not positive, a
		// whole unit, one day, is added. The box then allows 2 to 24 hours and proposes the
		// rounded-up hour count.
		var p = MCP.cp;
		
		float sleeptillfrac=DSATime.oneHour*5;
		
		float todo=sleeptillfrac+p.ctime.dateFraction-p.ctime.timestamp;
		if (todo<=0)
			todo+=1;
		int i=Mathf.CeilToInt(todo/DSATime.oneHour);
		
		var t = LanveLio.Loca("camp_confirmsleep")+"\n"+LanveLio.Loca("camp_sleephowlong");
		
		CraftyInputBox.Show(t,2,24,1,i,reallySleep);
		
	}
	
	/// <summary>
	/// Rooms are never attacked. A forcecampfight name on the journey's current event always starts
	/// a fight. Otherwise a roll against camp.attackProb decides, but only when the difficulty
	/// allows rest battles and the party lacks the protectrestbattle effect.
	/// </summary>
	private void wakeup() {
		
		var numdice=new Dice(100,0,1);
		
		var p = MCP.cp;
		
		string forced=string.Empty;
		if (MCP.cp.journey!=null && MCP.cp.journey.currentevent!=null && !string.IsNullOrEmpty(MCP.cp.journey.currentevent.forcecampfight)) {
			forced=MCP.cp.journey.currentevent.forcecampfight;
		}
				
		
		FightDefinition def=null;
		bool restbattle=p.ap.getPartyEffect("protectrestbattle")==0 && MCP.cp.diff.RestBattle;
		if (!isRoom)
		 if ((!string.IsNullOrEmpty(forced)) ||
		     (restbattle && numdice.roll()<=GlobalSettings.camp.attackProb))  {			// attacked in camp
			
			// A forced name missing from the repo falls back to a random fight by prefix. The
			// prefix is camp_road, camp_town or camp_ plus the dungeon's intname, and dngthorwal
			// adds _unten from level 2 down and _oben above that.
			if (!string.IsNullOrEmpty(forced) && GlobalFight.repo.ContainsKey(forced)) {
				def=GlobalFight.repo[forced];
			} else {
				string prefix="camp_road";
				if (MCP.mInst.currentLocation is TownView) {
					prefix="camp_town";
				} else if (MCP.mInst.currentLocation is DungeonView) {
					string intname=MCP.mInst.currentLocation.intname;
					prefix="camp_"+MCP.mInst.currentLocation.intname;
					if (intname=="dngthorwal") {
						int level=(MCP.mInst.currentLocation as DungeonView).currentLevel;
						if (level>=2) prefix+="_unten";
						else prefix+="_oben";
					}
				}
				
				try {
					Debug.Log("Choosing random fight with prefix "+prefix+" and avgLevel: "+p.ap.avgLevel);
					def=GlobalFight.getRandomFight(prefix,p.ap.avgLevel);
				} catch(RPGException) {
					Debug.LogWarning("No fights found with prefix "+prefix+" and level "+p.ap.avgLevel+", not starting a fight");
					def=null;
				}
				
			}
			
		}
		
		if (def!=null) {
			// One of the three watches is drawn at random, and only a staffed watch whose guard
			// can act helps. On a plain success awakechars is 1 plus restskill; on any other
			// success it is 7. A failure gives 1, and a bad failure gives 0 with no forced awake
			// character.
			int guard=Dice.roll(3);
			def.awakechars=0;
			if (guardnow[guard-1]!=-1) {
				PlayerCharacter pc = p.ap.getByID(guardnow[guard-1]);
				if (pc.canAct) {
					string[] sks;
					if (this.tp==Type.town) { // terminology-fix
						sks=new string[] {"selbstbeh","selbstbeh","selbstbeh",
						             "sinnensch","sinnensch","sinnensch","sinnensch",
						             "gassenwissen","verstecken","schleichen"};
					} else {
						sks=new string[] {"selbstbeh","selbstbeh","selbstbeh",
						             "sinnensch","sinnensch","sinnensch","sinnensch",
						             "wildnisleben","verstecken","schleichen"};
					}
					Dice.SkillRoll sr=pc.checkMetaSkill("Wache halten",sks,new string[] {"MU","IN","KK"},0);
					def.forceawake=pc.uniqueid;
					if (sr.isSuccess) {
						def.awakechars=1;
						if (sr.res==Dice.RollResult.success)
							def.awakechars+=sr.restskill;
						else def.awakechars+=6;
					} else {
						if (!sr.isBadFail) 
							def.awakechars=1;
						else def.forceawake=string.Empty;
					}
				}
			}
			afterbattlescript=string.Empty;
			// Capped to the party size.
			def.awakechars=Mathf.Min(def.awakechars,MCP.cp.ap.character.Count);
			MCP.startBattle(def.getArena(),def);
		} else  {
			regenerateAfterSleep();
		}
		
		
	}
	
	/// <summary>
	/// Used by the fight entry of the battle menu; it reads the fight name from the journey's
	/// current event.
	/// </summary>
	public void startBattle() {
		string forcefight=MCP.cp.journey.currentevent.forcecampfight;
		FightDefinition def=GlobalFight.repo[forcefight];
		MCP.startBattle(def.getArena(),def);
	}
	
	/// <summary>
	/// Keeps the script for later. Non-battle camps regenerate, and finalizeRegenerate then runs
	/// the script; battle camps turn off the UI and run it at once. During game over nothing runs.
	/// </summary>
	public void recoverAfterBattle(string script) {
		Debug.Log("Recover after battle, script is \n"+script);
		afterbattlescript=script;
		if (MCP.commencingGameover) { 
			Debug.LogWarning("Commencing gameover, not executing script");
			return;
		}
		if (tp!=Type.battle) {
			Debug.Log("Camptype is NOT battle, regenerating");
			regenerateAfterSleep();
		} else {
			Debug.Log("Camptype is battle, deactivating ui and executing:\n"+afterbattlescript);
			MCP.mInst.setActiveUI(MCP.UIType.none);
			MCP.mInst.currentLocation.engine.Execute(afterbattlescript);
		}
	}
	
	/// <summary>
	/// Opens the lagerpalaver dialog at node "1"; when it ends, movement is locked and the dialog
	/// cleared.
	/// </summary>
	private void startLagerpalaver() {
		GeneralDialog hw=new GeneralDialog("lagerpalaver",MCP.cp.ap,(string act) =>{
			MCP.lockMovementScene=true;
			MCP.mInst.currentLocation.SetCurrentDlg(null);
		}, MCP.mInst.currentLocation);
		
		MCP.mInst.currentLocation.SetCurrentDlg(hw);
		
		hw.start("1");
	}
	
	private void reallySleep(bool doit,int howlong) {
		if (doit) {
			// With no watch set in this camp, the party's last guard list is reused when it has
			// any entry.
			if (guardnow[0]==-1 && guardnow[1]==-1 && guardnow[2]==-1 && MCP.cp.guardlist!=null) {
				if (MCP.cp.guardlist[0]!=-1 || MCP.cp.guardlist[1]!=-1 || MCP.cp.guardlist[2]!=-1) {
					useLastGuard();
				}
			}
			// The same character on all three watches unlocks an achievement.
			if (guardnow[0] != -1 && guardnow[0] == guardnow[1] && guardnow[0] == guardnow[2]) {
				MCP.mInst.StatsController.SetAchievementUnlocked("ACH_NIGHTWATCH_3");
			}
			sleepTime=howlong;
			// The game is saved before the OnSleep handler and before time advances.
			MCP.mInst.SaveGame("camp");
			
			// OnSleep runs at most once per camp; a false result stops here, and time does not
			// advance.
			if (hasOnSleep) {
				var r = MCP.mInst.currentLocation.enginereturn<bool>("OnSleep");
				hasOnSleep=false;
				if (!r)		//not advancing time and stuff, script has to call back
					return;
			}
			
			goneToSleepAt=MCP.currentTime;
			
			// Without OnGuard, all sleep hours pass in one step; with it, three watch callbacks
			// each take a third.
			if (!hasOnGuard) {
				TimeController.advanceTime(DSATime.oneHour*sleepTime,()=>{wakeup();});
			} else {
				handleGuardCallbacks(1);
			}
		}
	}
	
	/// <summary>
	/// Calls the next watch after the end of the frame rather than from inside the time callback.
	/// </summary>
	public System.Collections.IEnumerator handleGuardCo(int when) {
		yield return new WaitForEndOfFrame();
		handleGuardCallbacks(when);
	}
	
	/// <summary>
	/// Each watch lasts sleepTime/3 hours, so 8 hours give 2.67. OnGuard receives the watch number,
	/// its length, and the guard's ID and short name, or -1 and an empty name when nobody who can
	/// act holds it. True advances the time and then calls the next watch, or wakeup after the
	/// third; false locks the movement scene and ends the chain here.
	/// </summary>
	private void handleGuardCallbacks(int when) {
		Debug.Log("HandleGuardCallbacks( "+when+" )");
		float gmul=sleepTime/3f;
		
		LocationView l=MCP.mInst.currentLocation;
		
		currentGuardCallback=when;
		
		object[] ru=null;
		
		if (guardnow[when-1]!=-1) {
			PlayerCharacter pc=MCP.cp.ap.getByID(guardnow[when-1]);
			if (pc!=null && pc.canAct)
				ru=new object[] {when, (double)gmul, guardnow[when-1],pc.shortname};
		}
		if (ru==null)
			ru=new object[] {when,(double)gmul,-1,string.Empty};
		
		var r=l.enginereturn<bool>("OnGuard",ru);
		
		if (r) {
			TimeController.advanceTime(gmul*DSATime.oneHour,()=>{
				if (when<3) 
					StartCoroutine(handleGuardCo(when+1));
				else wakeup();
			});
		} else {
			MCP.lockMovementScene=true;
		}
			
		
		
	}

	/// <summary>
	/// Maps an hour counted from the start of sleep to a watch by rounded thirds. With 8 hours the
	/// borders are round(2.67) = 3 and round(5.33) = 5, so hours 0 to 3 are watch 1, 4 and 5 are
	/// watch 2, and later hours are watch 3.
	/// </summary>
	private bool hasGuardAt(int i) {
		float gmul = sleepTime / 3f;
		PlayerCharacter pc = null;
		if (i <= Mathf.RoundToInt(gmul)) {
			if (guardnow[0] != -1) pc = MCP.cp.ap.getByID(guardnow[0]);
		} else if (i <= Mathf.RoundToInt(gmul * 2)) {
			if (guardnow[1] != -1) pc = MCP.cp.ap.getByID(guardnow[1]);
		} else {
			if (guardnow[2] != -1) pc = MCP.cp.ap.getByID(guardnow[2]);
		}
		if (pc != null)
			return pc.canAct;
		else return false;
	}
		
	/// <summary>
	/// Returns at once during game over. Otherwise it works out the frost modifier, then
	/// regenerates each living character and collects their after-sleep messages.
	/// </summary>
	private void regenerateAfterSleep() {
		if (MCP.commencingGameover) return;
		var p = MCP.cp;
		var imslEffects = new List<string>();
		
		int freezemod=99;
		
		// Winter frost applies to nature and town camps. The temperature array holds 48 hourly
		// values starting at the beginning of the previous day, with time counted in days. At
		// current time 2.25 after sleeping from 1.9, tdate is 1 and hours 21 to 30 are checked,
		// from 21:00 yesterday to 6:00 today.
		if (tp==Type.nature || tp==Type.town) {
			if (MCP.cTime.season==DSATime.WINTER) {
				var temp=MCP.cp.get48hTemp();
				var tdate = Mathf.Floor(p.currentTime)-1;
				int idstart=Mathf.Max(0,Mathf.FloorToInt((goneToSleepAt-tdate)/DSATime.oneHour));
				int idend=Mathf.Min(47,Mathf.FloorToInt((p.currentTime-tdate)/DSATime.oneHour));
				
				
				string st="Freeze-Log for camp type "+tp+"\n";
				int mod=0;
				for(int i=idstart;i<=idend;i++) {
					int fmod=hasGuardAt(i-idstart)? GlobalSettings.camp.freezemodguard : 0;
					// A guard on duty in that hour shifts both limits by camp.freezemodguard. Each
					// hour at or below freezemod2 adds 2, and each hour at or below freezemod1
					// adds 1.
					if (temp[i]<=GlobalSettings.camp.freezemod2+fmod) {
						st+=string.Format("Adding +2 for Temp {3} <= {0} at {1} o'clock {2}\n",GlobalSettings.camp.freezemod2+fmod,i%24,i<24?"yesterday":"today",temp[i]);
						mod+=2;
					} else if (temp[i]<=GlobalSettings.camp.freezemod1+fmod) {
						st+=string.Format("Adding +1 for Temp {3} <= {0} at {1} o'clock {2}\n",GlobalSettings.camp.freezemod1+fmod,i%24,i<24?"yesterday":"today",temp[i]);
						mod++;
					} else {
						st+=string.Format("Not adding for Temp {3} > {0} at {1} o'clock {2}\n",GlobalSettings.camp.freezemod1+fmod,i%24,i<24?"yesterday":"today",temp[i]);
					}
				}
				
				st+=string.Format("Freezemod Total is {0} for {1} hours of sleep",mod,idend-idstart);
				Debug.Log (st);
				
				// Integer division: a total of 5 gives -2 and a total of 1 gives 0, which still
				// triggers the check; 99 means no frost check.
				if (mod>0) freezemod=mod/-2;
			}
		}
		
		
		foreach (PlayerCharacter pc in p.ap.character) {
			if (pc.isDead) {
				continue;
			}
			
			// Each watch held lowers the multiplier by 0.33, and only when campDuty is guard: two
			// watches give 0.34.
			float guardmult=1;
			if (pc.campDuty=="guard") {
				for (int gx=0;gx<3;gx++) {
					if (pc.id==guardnow[gx]) {
						guardmult-=0.33f;
					}
				}
			}
			
			if (pc.attr(Character.cLE) < pc.attr(Character.LE)
			    || (pc.canDoMagic && pc.attr(Character.cAE) < pc.attr(Character.AE)
			    || pc.attr(Character.cAU) < pc.attr(Character.AU))) {
				
				
				int regenLE = 0;
				int regenAE = 0;
				
				if (IsOpenAirCamp()) {
					foreach (Effect ce in pc.effect) {
						if (ce.effects.ContainsKey("regeneratele")) {
							regenLE += ce.effects["regeneratele"];
						}
						if (ce.effects.ContainsKey("regenerateae")) {
							regenAE += ce.effects["regenerateae"];
						}
					}
				}
				
				// Scales every regeneration by sleep length: 6 hours give 0.5.
				float sTimeDiv12=(float)sleepTime/12;
				
				int regenMod = IsOpenAirCamp() ? -2 : 0;
				regenMod += getMod ("rest");
				
				Dice w = new Dice(6);
				
				if (pc.attr(Character.cLE) < pc.attr(Character.LE) && pc.canRegenerate) {
					int roll=w.roll ();
					int regsum=roll + regenLE + regenMod;
					int remaining = pc.attr (Character.LE) - pc.attr (Character.cLE);
					
					int rval = 0;
					
					if (regsum>0) {
						// A d6 roll of 4, effects 1 and regenMod -2 give 3; with guardmult 0.67
						// over 8 hours this is 3*0.67*0.667 = 1.34, rounded to 1 and capped by
						// missing LE.
						rval=Mathf.Max(0,Mathf.RoundToInt(regsum*guardmult*sTimeDiv12));
					} 
					
					if (rval>0) {
						rval=Mathf.Min(rval,remaining);
						displayLogMessage (LanveLio.Loca ("camp_regeneratele",pc.shortname,rval));
					}
					
					MCP.LogDiceroll(string.Format("{0} LE ({6}/{7}) regen: roll {1} + Effects {2} + BaseMod {3} = sum {5} x guardmult {9} x sleeptime {10:F2} = finalregen {8}",pc.shortname,roll,regenLE,regenMod,roll+regenLE+regenMod,regsum,pc.attr(Character.cLE),pc.attr(Character.LE),rval,guardmult,sTimeDiv12));
					
					pc.healDamage(rval);
				} else if (!pc.canRegenerate) {
						MCP.LogDiceroll(string.Format("{0} cannot regenerate LE because of {1}",pc.shortname,pc.getRegenerateBlock()),ConsoleLogType.PartyInfo);
				
				}
				if (pc.canDoMagic && pc.attr(Character.cAE) < pc.attr(Character.AE) && pc.canRegenerate) {
					int roll=w.roll ();
					int regsum=roll + regenAE + regenMod;
					int remaining = pc.attr (Character.AE) - pc.attr (Character.cAE);
					
					int rval = 0;
					if (regsum>0) {
						rval = Mathf.Max(0,Mathf.RoundToInt(regsum*guardmult*sTimeDiv12));
					}
					
					if (rval>0) {
						rval=Mathf.Min(rval,remaining);
						displayLogMessage (LanveLio.Loca ("camp_regenerateae",pc.shortname,rval));
					}
					
					MCP.LogDiceroll(string.Format("{0} AE ({6}/{7}) regen: roll {1} + Effects {2} + BaseMod {3} = sum {4} x guardmult {8} x sleeptime {9:F2} = finalregen {7}",pc.shortname,roll,regenLE,regenMod,regsum,pc.attr(Character.cAE),pc.attr(Character.AE),rval,guardmult,sTimeDiv12));
					
					pc.attribs[Character.cAE].val+=rval;
					
				} else if (!pc.canRegenerate) {
						MCP.LogDiceroll(string.Format("{0} cannot regenerate AE because of {1}",pc.shortname,pc.getRegenerateBlock()),ConsoleLogType.PartyDefault);
				
				}
				// Stamina regains a base of 2 per hour slept plus the same modifiers: 8 hours with
				// regenMod -2 give 14*1*0.667 = 9.33, rounded to 9.
				if (pc.attr(Character.cAU) < pc.attr(Character.AU)) {
					int regsum=2*sleepTime + regenLE + regenMod;
					int rval=0;
					int remaining=pc.attr(Character.AU)-pc.attr(Character.cAU);
					if (regsum>0) {
						rval=Mathf.Min(remaining,Mathf.Max(0,Mathf.RoundToInt(regsum*guardmult*sTimeDiv12)));
					}
					
					MCP.LogDiceroll(string.Format("{0} AU ({1}/{2}) regen: base {3} + Effects {5} + BaseMod {6} = sumregen {7} x guard {4} x sleeptime {9:F2} = effective {8}",pc.shortname,pc.attr(Character.cAU),pc.attr(Character.AU),2*sleepTime,guardmult,regenLE,regenMod,regsum,rval,sTimeDiv12));
					
					pc.attribs[Character.cAU].val+=rval;
				}
				
			} 
			
					
			// A failed KO check, modified by the frost value and protectcold, adds erfrierungen.
			if (freezemod!=99) {
				var r=pc.checkAttribute(Character.KO,freezemod+pc.getEffect("protectcold"));
				if (!r.isSuccess) {
					pc.addDurableEffect("erfrierungen");
				}
			}
			
			// Each returned key is localized with the character's short name and shown in one
			// message list.
			string[] iml=pc.effectsAfterSleep();
			foreach(string ima in iml) {
				imslEffects.Add(string.Format(LanveLio.Loca(ima,pc.shortname)));
			}

		}
		
		
		if (imslEffects.Count>0) {
			Messagebox.show(imslEffects.ToArray(),finalizeRegenerate);
		} else {
			finalizeRegenerate();
		}
	}
	
	/// <summary>
	/// An after-battle script first continues the journey when on the map, then runs. The
	/// after-rest callback runs next, and holdQueue is released. The camp is left unless a dialog
	/// is still visible, in which case only the busy state is reset.
	/// </summary>
	private void finalizeRegenerate() {
		if (afterbattlescript!=string.Empty) {
			if (MCP.mInst.currentLocation is MapView) {
				(MCP.mInst.currentLocation as MapView).mc.currentJourney.continueJourney(true);
			}
			MCP.mInst.currentLocation.engine.Execute(afterbattlescript);
		}
		
		if (!string.IsNullOrEmpty(MCP.mInst.map.afterRestCallback)) {
			MCP.mInst.currentLocation.enginecall(MCP.mInst.map.afterRestCallback);
		}
		
		

		TimeController.holdQueue=false;
		DDCharacters.updateCharacterView();		
		if (!Dialog._i.isVisible)
			Leave();
		else
			MCP.cp.resetBusy(); //if there is a dialog (Mork 8 decision paths) don't leave location
	}
}
