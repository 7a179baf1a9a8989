/*
 * Interior for the plain house ids "simple_house" and "simple_house_door". Entering fires the
 * first house quest trigger of the location. Once the entry animation finishes, a dialog shows
 * town-specific text chosen by the town's getlost setting, and closing it leaves the house. The
 * same text key also selects an optional voiceover. Leave clears the entering flag before
 * returning to the last UI.
 */
using PRIVIVAN.Model;
using UnityEngine;

public class SimpleHouseController : InsideSceneController {

	public override string getLocationCap() {
		return LanveLio.Loca("text_bldtype_house",MCP.mInst.currentLocation.displayname);
	}

	public override bool handles(string which) {
		if(which == "simple_house") return true;
		if(which == "simple_house_door") return true;
		return false;
	}

	public override void setMenu() {
		rmControl=new RadialMenu.Entry[] { new RadialMenu.Entry(string.Empty,"leave","text_leavehouse") };
	}

	protected override void enterPrepare() {
		base.enterPrepare();
		QuestDefinition.HouseTrigger[] ht=QuestDefinition.getHouseTriggers("house",MCP.mInst.currentLocation.intname,string.Empty,false);
		if(ht.Length>0) {
			MCP.cp.setQuestState(ht[0].triggers,1);
			MCP.mInst.currentLocation.engine.Execute(ht[0].script);
		}
	}

	public override void Open(GameObject scene) {
		music=string.Empty;
		base.Open(scene);
	}

	public override void animDone() {
		base.animDone();
		Debug.Log("Calling AnimDone, entering is "+entering,this);
		// The base animation callback also runs when leaving, and the dialog is only wanted on the
		// way in.
		if(!entering) return;
		MCP.mInst.setActiveUI(MCP.UIType.character);
		string town=MCP.mInst.currentLocation.intname;
		// Voiceover is allowed when there is no inhabitant or the inhabitant id starts with "m".
		// The null/empty test runs first, so Substring never sees an empty string.
		bool canVoiceover=string.IsNullOrEmpty(cInhabitant) || cInhabitant.Substring(0,1)=="m";
		// The UI is already switched to character before this check, so an open dialog only
		// suppresses the town text and voiceover.
		if(Dialog._i.isVisible) return;
		LanveLio Loca=LanveLio.instance;
		string town_name=Loca.Get("text_bldtype_house",MCP.mInst.currentLocation.displayname);
		Debug.Log("Retrieving Towninfo for "+town);
		// Example: town "abc" with getlost 2 gives the key "abc_2". That key is used for the
		// dialog text and for the voiceover path "townsamples/abc_2".
		string definition_string=string.Format("{0}_{1}",town,GlobalSettings.town.towninfo[town].getlost);
		string dialog_text=Loca.Get(definition_string);
		Dialog.show(dialog_text,string.Empty,town_name,delegate(int resid) { Leave(); },true);

		if(canVoiceover) {
			MCP.HandleVoiceover(string.Format("townsamples/{0}",definition_string),MCP.VoiceoverType.direct);
		}
	}

	public override void Leave() {
		// Reset first so the animation callback fired by leaving does not show the dialog again.
		entering=false;
		MCP.mInst.setLastActiveUI();
		LeaveNow();
	}
}
