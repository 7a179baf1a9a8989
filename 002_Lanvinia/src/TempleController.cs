/*
 * Runs a temple interior for a building that must carry a Temple component. The component supplies
 * the god id and the god state used by the caption, donations and wonders. The menu offers
 * character generation, party management, donating and praying. A donation converts money into god
 * state. Praying advances an hour, then picks a random wonder from those available for the god and
 * its current state. ForceWonder runs a named wonder from the list fetched with a very large state
 * value.
 */
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Collections.Generic;
using UnityEngine;

public class TempleController : InsideSceneController {
	protected int godid;
	GeneralState godstate;

	public override GameObject house {
		set {
			bd=value.GetComponent<Temple>();
			if(bd==null) {
				throw new MissingComponentException("TempleController needs Component Temple attached");
			}
		}
	}

	protected override VillagerAppearanceRandomize GetInhabitantAR(string gender) {
		// The inhabitant appearance comes from the scene's current setup avatar, and its
		// randomize-on-start flag is turned off.
		GameObject avatar=(ins as TempleScene).CurrentSetup.avatar;
		if(avatar==null) return null;
		VillagerAppearanceRandomize myar=avatar.GetComponent<VillagerAppearanceRandomize>();
		if(myar!=null) {
			myar.randomizeOnStart=false;
		}
		return myar;
	}

	protected override void enterPrepare() {
		base.enterPrepare();
		QuestDefinition.HouseTrigger[] ht=null;
		if(bd!=null) {
			// Triggers are looked up by the temple's ut1 when a building is set, otherwise with an
			// empty string.
			ht=QuestDefinition.getHouseTriggers("temple",MCP.mInst.currentLocation.intname,(bd as Temple).ut1,false);
		} else {
			ht=QuestDefinition.getHouseTriggers("temple",MCP.mInst.currentLocation.intname,string.Empty,false);
		}
		if(ht.Length>0) {
			MCP.cp.setQuestState(ht[0].triggers,1);
			MCP.mInst.currentLocation.engine.Execute(ht[0].script);
		}
	}

	public override string getLocationCap() {
		LanveLio Loca=LanveLio.instance;
		string pattern=Loca.Get("text_insidetemple");
		// The god's name key is "text_" plus the numeric god id, e.g. "text_3".
		string godn=Loca.Get("text_"+godid);
		string tname=Loca.Get(MCP.mInst.currentLocation.displayname);
		return string.Format(pattern,godn,tname);
	}

	public override bool handles(string which) {
		if(which=="temple") return true;
		return false;
	}

	public override void setMenu() {
		rmControl=new RadialMenu.Entry[] {
			new RadialMenu.Entry("exithouse","leave","text_temple_leave"),
			new RadialMenu.Entry("charactergenerator","charactergenerator","text_temple_chargen"),
			new RadialMenu.Entry("partymanager","partymanager","text_temple_partyman"),
			new RadialMenu.Entry("temple_spend","donate","text_temple_give"),
			new RadialMenu.Entry("pray","pray","text_temple_pray"),
		};
	}

	public override void Open(GameObject scene) {
		music="temple";
		base.Open(scene);
	}

	public override void initController() {
		base.initController();
		Temple temple=(bd as Temple);
		godid=(int)temple.templeGod;
		godstate=MCP.cp.getGodState(temple.templeGod);
		Debug.Log("TempleController: Initializing Temple controller, GodID is "+godid);
		(ins as TempleScene).setTempleType(temple.templeGod);
	}

	public override void handleMenuClick(string clickid) {
		switch(clickid) {
			case "charactergenerator":
			CharacterGenerator.show();
			break;
			case "partymanager":
			ActivatePartyMan();
			break;
			case "donate":
			AskSpend();
			break;
			case "pray":
			PrayForWonder();
			break;
			// "exithouse" and any unknown id both go to the base handler, which also receives the
			// "leave" id from the exit entry.
			case "exithouse":
			default:
			base.handleMenuClick(clickid);
			break;
		}
	}

	private void CheckToLeave() {
		if(MCP.cp.ap.character.Count==0) {
			Messagebox.showWarn("text_temple_cantleaveempty");
			return;
		} else {
			Leave();
		}
	}

	void ActivatePartyMan() {
		CharLoadScreen.show();
		DDCharacters.setPartyEditMode(true);
	}

	void AskSpend() {
		// The cap is whole wealth units of 100, at most 999. For example, totalWealth 12345 gives
		// 123. Zero or less means a warning and no input box.
		int moneymax=Mathf.Min(999,Mathf.FloorToInt(MCP.cp.ap.totalWealth/100));
		if(moneymax<=0) {
			Messagebox.showWarn("text_notenoughmoney_short");
			return;
		}
		CraftyInputBox.Show(LanveLio.Loca("text_temple_givehowmuch",LanveLio.LocaPrice(MCP.cp.ap.totalWealth,true," ")),0,moneymax,1,(success,val) => {
			if(success && val>0) {
				// Each unit given costs 100 wealth and adds 1 to the god state, so 5 costs 500.
				MCP.cp.ap.changeWealth(-(val)*100);
				godstate.val=godstate.val+val;
				MCP.mInst.StatsController.IncrementDonateTempleDucats(val);
				Messagebox.show("text_temple_givethanks");
			}
		});
	}

	void PrayForWonder() {
		TimeController.advanceTime(DSATime.oneHour,() => {
			ExecuteWonder();
			// The queue is released only after the wonder has run and shown its message.
			TimeController.holdQueue=false;
		});
	}
	void ExecuteWonder() {
		List<WonderDefinition> wonders=WonderDefinition.byGodAndState((bd as Temple).templeGod.ToString(),godstate.val,MCP.cp.ap,0.05f);
		if(wonders.Count>0) {
			//list all availabe wonders
			string all="Available wonders:";
			foreach(WonderDefinition wd in wonders) {
				all+=" "+wd.type+"/"+wd.cost+"/"+wd.threshold;
			}
			Debug.Log(all);
			// One wonder is picked uniformly at random from the available list.
			WonderDefinition chosen=wonders[Random.Range(0,wonders.Count)];
			string restext=chosen.execute(MCP.cp,godstate);
			Messagebox.show(restext);
			DDCharacters.updateCharacterView(false);
			// Only wonders with a cost above zero and a type other than "none" count as miracles
			// in the stats.
			if(chosen.cost>0 && chosen.type!="none") {
				MCP.mInst.StatsController.IncrementMiracles();
			}
			if(chosen.type=="resurrect") {
				MCP.mInst.StatsController.SetAchievementUnlocked("ACH_RESURRECT");
			}
		} else {
			// When no wonder is available, the "wonder_0" text is shown.
			Messagebox.show("wonder_0");
		}
	}

	public void ForceWonder(string which) {
		// The large state value lists every wonder for the god, whatever the current god state.
		List<WonderDefinition> wonders=WonderDefinition.byGodAndState((bd as Temple).templeGod.ToString(),999999,MCP.cp.ap,0.05f);
		if(wonders.Count==0) {
			MCP.LogDiceroll("No Wonders available");
			return;
		}
		WonderDefinition chosen=null;
		string all="Available wonders:";
		foreach(WonderDefinition wd in wonders) {
			// If several entries share the type, the last one wins.
			if(wd.type==which) chosen=wd;
			all+=" "+wd.type+"/"+wd.cost+"/"+wd.threshold;
		}
		if(chosen==null) {
			MCP.LogDiceroll("Wonder "+which+" not in List:\n"+all);
			return;
		}
		string restext=chosen.execute(MCP.cp,godstate);
		Messagebox.show(restext);
		DDCharacters.updateCharacterView(false);
	}
}
