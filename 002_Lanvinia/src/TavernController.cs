/*
 * Runs a tavern interior. Its radial menu offers leave, talk and skill, plus a hostel entry when
 * the building's trigger type is taverneundherberge. Per-building state stores a fill value in
 * val1, re-rolled once it expires, and a lock flag in val2. Talking runs a TavernDialog seeded
 * with a price class and the fill value, then writes both back. Earning money uses either four
 * fixed skills or configured activity scripts. Leaving can be delayed by a companion dialog or a
 * quest script, each of which calls base.Leave once it finishes.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TavernController : InsideSceneController {
	public GlobalSettings.TavernSettings settings;
	/// <summary>
	/// val1 scales skill difficulty and earnings and is passed to the dialog as its fill state.
	/// val2 is set to 1 after a lockout or after cheating or stealing.
	/// </summary>
	BuildingState bs;
	/// <summary>
	/// Index picked in whoSkill, read later by executeSkill. Values from 4 upward map to
	/// tavernActivity[index-4].
	/// </summary>
	int chosenskill;
	GameObject houseobj;
	/// <summary>
	/// When true, Leave skips the companion check. It resets each time a house object is assigned.
	/// </summary>
	public bool hadCompDlg;

	public override GameObject house {
		set {
			hadCompDlg=false;
			houseobj=value;
			bd=houseobj.GetComponent<BuildingData>();
			// The component is only required in a town view, so bd can be null elsewhere; setMenu
			// and EnterHostel check for that.
			if(bd==null&&MCP.mInst.currentLocation is TownView) {
				throw new MissingComponentException("HostelController needs Component BuildingData attached");
			}
		}
	}

	public override string getLocationCap() {
		LanveLio Loca=LanveLio.instance;
		string realname=myname;
		// When myname is "INSSC", the generic tavern type text is used as the name.
		if(realname=="INSSC") {
			realname=Loca.Get("text_bldtype_tavern");
		}
		string result=Loca.Get("text_insidelocation");
		string extra_name=Loca.Get(MCP.mInst.currentLocation.displayname);
		return string.Format(result,realname,extra_name);
	}

	public override bool handles(string which) {
		if(which=="tavern") return true;
		return false;
	}

	public override void setMenu() {
		List<RadialMenu.Entry> temp=new List<RadialMenu.Entry>();
		temp.AddRange(new RadialMenu.Entry[] {
			new RadialMenu.Entry("exithouse","leave","tavern_1_118_r1"),
			new RadialMenu.Entry("talk","talk","text_talk"),
			new RadialMenu.Entry("talent","skill","text_useskill")
		});
		if(bd!=null&&bd.triggertyp==PRIVIVAN.TriggerType.taverneundherberge)
			temp.Add(new RadialMenu.Entry("room","hostel","text_bldtype_hostel"));
		rmControl=temp.ToArray();
	}

	public override void initController() {
		base.initController();
		settings=GlobalSettings.tavern;
		defaultname=LanveLio.Loca("text_bldtype_tavern");
		bs=GetBuildingState();
		DSATime currtime=MCP.cp.ctime;
		// The fill value is re-rolled only when no expiry is stored or the stored expiry is
		// earlier than the current game time.
		if(bs.expires==null||bs.expires<currtime) {
			ResetBuildingStateFilling(bs);
		}
	}

	private void ResetBuildingStateFilling(BuildingState buildingState) {
		DSATime currtime=MCP.cp.ctime;
		buildingState.val1=Dice.roll(3);
		buildingState.val2=0;
		// The expiry is dateFractionLong times oneDay plus one more day. For example, a value of 5
		// gives 6*oneDay.
		buildingState.expires=new DSATime((currtime.dateFractionLong*DSATime.oneDay)+DSATime.oneDay);
	}

	public override void handleMenuClick(string clickid) {
		switch(clickid) {
			case "skill":
			useSkill();
			break;
			case "talk":
			startDialog();
			break;
			case "hostel":
			EnterHostel();
			break;
			case "leave":
			Leave();
			break;
			default:
			base.handleMenuClick(clickid);
			break;
		}

		Debug.Log("TavernController handleMenuClick Buttonid " + clickid.ToString());
	}


	/// <summary>
	/// Returns the companion id only when one exists for this location and the current control's
	/// bdut1, is active, has no future event pending and is not already in the party. A successful
	/// call pushes the companion's nextEvent to two timestamp units after now, so the call has a
	/// side effect.
	/// </summary>
	public static string checkForCompanion() {
		// Check if there is a Companion available
		string comp=GlobalSettings.comp.getCompanion(MCP.mInst.currentLocation.intname, MCP.mInst.currentControl.bdut1);
		if(comp==string.Empty) {
			Debug.Log("No companion available for "+MCP.mInst.currentLocation.intname+" / "+MCP.mInst.currentControl.bdut1);
			return comp;
		}
		// Check if it is available right now
		CompanionState state=MCP.cp.getCompanionState(comp);
		if(!state.active || state.nextEvent>MCP.cp.ctime) {
			Debug.Log("Companion "+comp+" unavailable :"+state.active + " / " + state.nextEvent);
			return string.Empty;
		}
		if(MCP.cp.cCompanion==comp) {
			Debug.Log("Companion "+comp+" is already in the party");
			return string.Empty;
		}
		state.nextEvent.timestamp=MCP.cp.ctime.timestamp+2f;
		return comp;
	}

	void continueLeave() {
		// Unsubscribes itself first so the leave runs once per script message.
		MCP.mInst.currentLocation.scriptMessageDisplayClosed-=continueLeave;
		base.Leave();
	}

	/// <summary>
	/// Returning true means base.Leave is deferred until the quest script's message display closes.
	/// </summary>
	bool checkForQuestevent(QuestDefinition.HouseTrigger[] ht) {
		if(ht.Length>0) {
			MCP.cp.setQuestState(ht[0].triggers,1);
			MCP.mInst.currentLocation.engine.Execute(ht[0].script);
			MCP.mInst.currentLocation.scriptMessageDisplayClosed+=continueLeave;
			return true;
		}
		return false;
	}

	public override void Leave() {
		// Detaches the tavern dialog's continuation so a closing message cannot resume the dialog
		// after leaving.
		if(gd!=null) {
			MCP.mInst.currentLocation.scriptMessageDisplayClosed-=gd.continueTavernDialog;
		}
		if(!hadCompDlg) {
			string comp=checkForCompanion();
			if(comp!=string.Empty) {
				// base.Leave runs from the dialog's end callback, not immediately.
				GeneralDialog compdlg=new GeneralDialog("npc_"+comp,MCP.cp.ap,dc => { base.Leave(); }, MCP.mInst.currentLocation);
				compdlg.start("1");
			} else if(!checkForQuestevent(QuestDefinition.getHouseTriggers("tavern",MCP.mInst.currentLocation.intname,bdut1,false))) {
				base.Leave();
			}
		} else if(!checkForQuestevent(QuestDefinition.getHouseTriggers("tavern",MCP.mInst.currentLocation.intname,bdut1,false))) {
			base.Leave();
		}
	}

	protected override void EnterFinalize() {
		base.EnterFinalize();
		// Uses the variant of the trigger lookup with true as the last argument. After the script
		// runs, the trigger state advances to atstep+1.
		QuestDefinition.HouseTrigger[] ht=QuestDefinition.getHouseTriggers("tavern",MCP.mInst.currentLocation.intname,bdut1,true);
		if(ht.Length>0) {
			MCP.mInst.currentLocation.engine.Execute(ht[0].script);
			MCP.cp.setQuestState(ht[0].triggers,ht[0].atstep+1);
		}
	}

	TavernDialog gd;
	void startDialog() {
		gd=new TavernDialog(MCP.cp.ap,endCallback,MCP.mInst.currentLocation);
		gd.initializeDialog("1");
		// Example: ut1 "7" with priceclasscount 3 gives 7%3+1 = 2, so non-negative values land in
		// 1..priceclasscount. ConvertDefault is given 1 as its default.
		gd.priceclass=GeneralTools.ConvertDefault(bd.ut1,1)%settings.priceclasscount+1;
		gd.fillstate=bs.val1;
		gd.execute();
	}

	void endCallback(string which) {
		bs.val1=gd.fillstate;
		bs.val2=gd.lockout?1:0;
		// The tavern is left after any result other than "stay", and also whenever the dialog set
		// a lockout.
		if(which!="stay" || gd.lockout)
			Leave();
		Debug.Log("Result of Dialog: "+which);
	}

	void useSkill() {
		List<string> choices=new List<string>(4);
		choices.AddRange(new string[] {
			SkillDefinition.getSkillLoca ("tanzen"),
			SkillDefinition.getSkillLoca ("falschspiel"),
			SkillDefinition.getSkillLoca ("musizieren"),
			SkillDefinition.getSkillLoca ("taschendieb")
		});
		// Configured activities are appended after the four fixed skills, so their choice ids
		// start at 4.
		foreach(GlobalSettings.TavernSettings.TavernActivity ta in settings.tavernActivity) {
			choices.Add(LanveLio.Loca(ta.caption));
		}
		MultiChoiceBox.show("text_earnmoney","text_whichskill",choices.ToArray(),whoSkill);
	}
	void whoSkill(int id) {
		string[] infoparams=null;
		string whotext=string.Empty;
		chosenskill=id;
		switch(id) {
			case 0:
			whotext="text_whodance";
			infoparams=new string[] { "tanzen","CH","GE","GE" };
			break;
			case 1:
			whotext="text_whocheat";
			infoparams=new string[] { "falschspiel","MU","CH","FF" };
			break;
			case 2:
			whotext="text_whomusic";
			infoparams=new string[] { "musizieren","KL","IN","FF" };
			break;
			case 3:
			whotext="text_whosteal";
			infoparams=new string[] { "taschendieb","MU","IN","FF" };
			break;
			default:
			whotext=settings.tavernActivity[id-4].whoQuestion;
			break;
		}
		CharChoiceBox.showSingle(whotext,executeSkill,true);
		// Only the fixed skills get a flyover of skill id and attribute codes.
		if(infoparams!=null) {
			CharChoiceBox.setFlyoverInfo(infoparams);
		}
	}

	void ExecuteTavernActivity(PlayerCharacter pc,GlobalSettings.TavernSettings.TavernActivity ta) {
		try {
			int pcid=0;
			// If the character is not found, pcid ends up equal to the party count.
			for(pcid=0;pcid<MCP.cp.ap.character.Count;pcid++) {
				if(MCP.cp.ap.character[pcid].uniqueid==pc.uniqueid)
					break;
			}
			// The party index is prepended as the script variable who, e.g. "var who = 2;"
			// followed by the activity script.
			string fullscript=string.Format("var who = {0};\n{1}",pcid,ta.script);
			MCP.mInst.currentLocation.engine.Execute(fullscript);
		} catch(Exception e) {
			Debug.LogWarning("Error executing Tavern Activity "+ta.id+":\n"+e.Message+"\n"+e.ToString());
			MCP.LogError("Error executing Tavern Activity "+ta.id+":\n"+e.Message);
		}
	}

	void executeSkill(PlayerCharacter pc) {
		string restext;
		string abbrcode=string.Empty;
		string valuecode=string.Empty;
		int basevalue=0,valuemod=0,earned=0;
		LanveLio Loca=LanveLio.instance;
		switch(chosenskill) {
			case 0:
			abbrcode="text_dance_";
			valuecode="tanzen";
			basevalue=settings.basedance;
			// A higher fill value raises the modifier: val1 3 with dancediffmod 2 passes 4 to the
			// skill check.
			valuemod=(bs.val1-1)*settings.dancediffmod;
			break;
			case 1:
			abbrcode="text_cheat_";
			valuecode="falschspiel";
			basevalue=settings.basecheat;
			valuemod=(bs.val1-1)*settings.cheatdiffmod;
			break;
			case 2:
			abbrcode="text_music_";
			valuecode="musizieren";
			basevalue=settings.basemusic;
			valuemod=(bs.val1-1)*settings.musicdiffmod;
			break;
			case 3:
			abbrcode="text_stealtavern_";
			valuecode="taschendieb";
			basevalue=settings.basesteal;
			valuemod=(bs.val1-1)*settings.stealdiffmod;
			break;
			default:
			ExecuteTavernActivity(pc,settings.tavernActivity[chosenskill-4]);
			return;
		}
		Dice.SkillRoll sr=pc.checkSkill(valuecode,valuemod);
		if(sr.isSuccess) {
			// Example: val1 2, restskill 3 and basevalue 10 give earned = 50.
			earned=(bs.val1+sr.restskill)*basevalue;
			if(valuecode=="musizieren") {
				// The stats counter receives earned divided by 100.
				MCP.mInst.StatsController.IncrementMusicDucats(earned/100f);
			}
			restext=Loca.Get(abbrcode+"ok",pc.shortname,Loca.GetPrice(earned,false," "));
		} else {
			restext=Loca.Get(abbrcode+"fail",pc.shortname);
			if(valuecode=="taschendieb") {
				MCP.mInst.StatsController.SetAchievementUnlocked("ACH_CAUGHT_STEALING");
			}
		}
		//lose an hour of time 
		TimeController.advanceTime(DSATime.oneHour,() => {
			Messagebox.show(restext,() => {
				TimeController.holdQueue=false;
			});
			// The fill value is re-rolled after every attempt.
			bs.val1=Dice.roll(3);
			// Only choices 1 and 3 set the lock flag. A failure at either also sets a ban end time
			// and leaves the tavern.
			if(chosenskill==1||chosenskill==3) {
				bs.val2=1;
				if(!sr.isSuccess) {
					//ouch. ban for some hours
					bs.BanTimeEnd=MCP.currentTime+DSATime.GetHoursAsTimeStamp(UnityEngine.Random.Range(settings.banDurationMin,settings.banDurationMax));
					Leave();
				}
			}
			if(sr.isSuccess) {
				// The money is added inside the callback, after the hour passes.
				pc.attribs["Geld"].val+=earned;
			}
		});
	}

	void EnterHostel() {
		if(bd!=null&&bd.triggertyp==PRIVIVAN.TriggerType.taverneundherberge) {
			// Pending actions are cleared before switching to the hostel scene for the same house
			// object. This scene is hidden in the activation callback.
			ins.StopAnimation();
			todo=string.Empty;
			timetowait=0f;
			MCP.ActivateInsideSceneNoco("hostel",houseobj,delegate {
				NGUITools.SetActive(ins.gameObject,false);
			},string.Empty);
		}
	}
}
