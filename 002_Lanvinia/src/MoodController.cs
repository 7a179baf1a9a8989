/*
 * Routes a group of scene ids to one plain interior: ids with the "simple_house-" or
 * "simple_house_door-" prefix, plus a fixed list of mood ids. For prefixed ids, the text after the
 * prefix is kept and applied as the inhabitant when the scene opens. On entry, the first house
 * quest trigger for the current location is marked and its script runs. Leaving returns to the
 * previous UI. From the map view, the light and fog settings are restored here instead of in the
 * base finalize.
 */
using PRIVIVAN.Model;
using UnityEngine;

public class MoodController : InsideSceneController {
	/// <summary>
	/// Written by handles and read by Open, so handles must run for an id before Open for that id
	/// takes effect.
	/// </summary>
	string moodSceneData=string.Empty;

	public override string getLocationCap() {
		return string.Empty;
	}

	public override GameObject house {
		// The house object is ignored, so this controller never sets bd.
		set {/*nothing*/}
	}

	public override bool handles(string which) {
		// Cleared first so a plain mood id does not reuse a suffix left over from an earlier call.
		moodSceneData=string.Empty;
		// Example: "simple_house-abc" is 16 characters, longer than 13, so the data becomes "abc".
		// The bare prefix with nothing after it falls through to the switch and is rejected.
		if(which.Length>13&&which.Substring(0,13)== "simple_house-") {
			Debug.Log("SimpleHouse handling "+which);
			moodSceneData=which.Substring(13);
			return true;
		}
		// "simple_house_door-" never matches the 13-character test above, because its 13th
		// character is '_' rather than '-'.
		if(which.Length>18&&which.Substring(0,18)== "simple_house_door-") {
			Debug.Log("SimpleHouse handling "+which);
			moodSceneData=which.Substring(18);
			return true;
		}
		switch(which) {
			case "mood":
			case "mood_bear":
			case "mood_boars":
			case "mood_bordell":
			case "hetmann":
			case "dramosch":
			case "mood_deers":
			case "mood_desert":
			case "mood_ship1":
			case "mood_ship2":
			case "mood_pathway":
			case "mood_deer_stream":
			case "mood_orkland":
			case "mood_leichenfund":
			case "mood_furt":
			case "mood_house":
			case "mood_villagers":
			return true;
			default: return false;
		}
	}

	public override void setMenu() {
		rmControl=new RadialMenu.Entry[] { new RadialMenu.Entry(string.Empty,"leave",string.Empty) };
	}

	protected override void enterPrepare() {
		base.enterPrepare();
		// Only the first matching trigger is used, and its state is set to 1 before its script
		// runs.
		QuestDefinition.HouseTrigger[] ht=QuestDefinition.getHouseTriggers("house",MCP.mInst.currentLocation.intname,string.Empty,false);
		if(ht.Length>0) {
			MCP.cp.setQuestState(ht[0].triggers,1);
			MCP.mInst.currentLocation.engine.Execute(ht[0].script);
		}
	}

	public override void Open(GameObject scene) {
		music=string.Empty;
		MCP.mInst.setActiveUI(MCP.UIType.character);
		base.Open(scene);
		// Only prefixed ids leave data here; mood ids open with no inhabitant applied.
		if(!string.IsNullOrEmpty(moodSceneData)) {
			Debug.Log("SimpleHouse currData not empty, setting "+moodSceneData);
			this.applyInhabitant(moodSceneData);
		} else {
			Debug.Log("SimpleHouse currData empty");
		}
	}

	public override void initController() {
		base.initController();
	}

	public override void Leave() {
		MCP.mInst.setLastActiveUI();
		LeaveNow();
	}

	public override void leaveFinalize() {
		// On the map there is no location finalize to return to, so pending actions and scene
		// lighting are reset here and the travel map UI is activated.
		if(MCP.mInst.currentLocation is MapView) {
			todo=string.Empty;
			timetowait=0f;
			debugInfo=string.Empty;
			RenderSettings.ambientLight=beforeAmbilight;
			RenderSettings.fog=beforeFog;
			Debug.Log("Leaving MoodScene onto map");
			MCP.mInst.setActiveUI(MCP.UIType.travelmap);
		} else {
			Debug.Log("Leaving MoodScene onto Location "+MCP.mInst.currentLocation);
			base.leaveFinalize();
		}
	}

}
