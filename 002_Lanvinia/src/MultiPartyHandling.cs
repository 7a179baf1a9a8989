using UnityEngine;
using PRIVIVAN.Model;
using System.Collections.Generic;

public class MultiPartyHandling : MonoBehaviour {
	public GameObject otherPartyPrefab;
	
	private Dictionary<string,OtherPartyBehaviour> oppList;
	private MCP mc;
	
	// Use this for initialization
	void Start () {
		mc = MCP.mInst;
		// list of Other parties!
		oppList = new Dictionary<string,OtherPartyBehaviour>();
	}
	
	/// <summary>
	/// Rebuilds the partiesInRange list: every part except the active part within 3 units of the
	/// active part counts as in range.
	/// </summary>
	public void RecheckPartyDistances() {
		mc.currentLocation.clearPIR();
		Party party = MCP.cp;
		if(party.partypart.Count>1) {
			float maxDist = 3f;
			Vector3 del; Vector3 cadel = party.ap.loc.coords;
			for(int i=0;i<party.partypart.Count;i++) {
				if(i == party.activeParty) continue;
				del = party.partypart[i].loc.coords - cadel;
				if(del.magnitude <= maxDist) {
					mc.currentLocation.partiesInRange.Add(party.partypart[i].guid);
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys all Myself GameObjects and clears the OPPList.
	/// Removes all entries in the locations PartiesInRange and checks for distance again, all others
	/// Spawns new ones for their respective partyparts
	/// 
	/// MakeSure Party.RegroupParty is called somewhere before!
	/// </summary>
	public void syncParties() {
		// destroy old myselfs
		if(oppList.Count > 0) {
			// Destroyed objects can throw when touched, so the exception is swallowed and the loop
			// goes on to the rest.
			foreach(string c in oppList.Keys) {
				try {
					if(oppList[c] != null && oppList[c].gameObject != null) {
						GameObject.Destroy(oppList[c].gameObject);
					}
				} catch(MissingReferenceException) {}
			}
			oppList.Clear();
		}
		
		mc.currentLocation.clearPIR();
		Party party = MCP.cp;
		if(party.partypart.Count>1) {
			for(int i=0;i<party.partypart.Count;i++) {
				// The active part is the player's own rig, so only the other parts get a prefab
				// object.
				if(party.activeParty == i) continue;
				GameObject g = (GameObject)GameObject.Instantiate(otherPartyPrefab);
				OtherPartyBehaviour opb = g.GetComponent<OtherPartyBehaviour>();
				opb.partyid = party.partypart[i].guid;
					
				oppList.Add(opb.partyid,opb);
				
				g.transform.position = party.partypart[i].loc.coords;
				g.transform.rotation = Quaternion.Euler(0,party.partypart[i].loc.rotation,0);
			}
			RecheckPartyDistances();
		}
		DungeonLightControl.updateDungeonLight();
		DDCharacters.reorganizeDDChars();
	}
	
	/// <summary>
	/// The selected characters become a new part at the player's current position. The remaining
	/// characters are passed to createPartyPart, so which group the player keeps depends on that
	/// method.
	/// </summary>
	public void splitPartyExecute(List<PlayerCharacter> leaving) {
		if(leaving.Count>0) {
			Party party = MCP.cp;
			List<PlayerCharacter> all = party.ap.character;
			List<PlayerCharacter> remaining = new List<PlayerCharacter>();
			for(int i=0;i<all.Count;i++) if(!leaving.Contains(all[i])) remaining.Add(all[i]);
			
			// now we make a new partypart, move the one guy there
			GameObject g = (GameObject)GameObject.Instantiate(otherPartyPrefab);
			OtherPartyBehaviour opb = g.GetComponent<OtherPartyBehaviour>();
			opb.partyid = party.createPartyPart(remaining);
			
			Transform tmp = mc.currentParty.transform;
			oppList.Add(opb.partyid,opb);
			
			g.transform.position = tmp.position;
			g.transform.rotation = tmp.rotation;
			
			DDCharacters.reorganizeDDChars();
			// make my myself forceful enter this location (me) since I don't move!
			opb.OnTriggerEnter(null);
			
			DungeonLightControl.updateDungeonLight();
		}
	}
	
	/// <summary>
	/// Split the party. Displays a multi-choice of all Party Members that we'd like to split off into a new Party.
	/// </summary>
	public void splitParty() {
        // At most Count - 1 can be picked, so at least one character stays in the current group.
        CharChoiceBox.showMulti("text_515", new CharChoiceBox.CallbackMulti(splitPartyExecute), MCP.cp.ap.character.Count - 1, true);
	}
	
	/// <summary>
	/// Raycast from p1's loc up to p2's loc. Return true if there are no hits!
	/// </summary>
	/// <returns><c>true</c>, if raycast succeeds, <c>false</c> otherwise.</returns>
	/// <param name="p1">P1.</param>
	/// <param name="p2">P2.</param>
	private bool CheckRaycast(PartyPart p1, PartyPart p2) {
		// Both points are lifted one unit so the ray does not graze the floor; any collider
		// between them blocks the reunite.
		Vector3 v1 = p1.loc.coords + Vector3.up;
		Vector3 v2 = p2.loc.coords + Vector3.up;
		Vector3 del = v2 - v1;
		Debug.Log("Reunite check, testing "+v1+" to "+del+" for a length of "+del.magnitude);
		RaycastHit h;
		if(Physics.Raycast(v1,del,out h,del.magnitude)) {
			Debug.Log("Reunite check: Hit something, hitinfo: "+h.ToString()+" denying reunite");
			Debug.DrawLine(v1,v1+del,Color.red,20f);
			return false;
		} else {
			Debug.DrawLine(v1,v1+del,Color.green,20f);
		}
		return true;
	}
	
	/// <summary>
	/// Reunites the party.
	/// </summary>
	public void uniteParty() {
		// Parts blocked by geometry keep their characters and only raise a single warning at the
		// end.
		if(mc.currentLocation.partiesInRange.Count>0) {
			Party party = MCP.cp;
			string gg = party.ap.guid;
			int denyCount = 0;
			foreach(string s in mc.currentLocation.partiesInRange) {
				if(s == gg) continue;
				PartyPart pp = party.byGUID(s);
				if(!CheckRaycast(party.ap, pp)) {
					// Bad! We got somethign in between us! Can't unite! EVIL!
					denyCount++;
				} else {
					foreach(PlayerCharacter pc in pp.character) {
						party.ap.character.Add(pc);
					}
					pp.character.Clear();
				}
			}
			
			// remove 0 char partyparts
			for(int i = party.partypart.Count - 1; i>=0; i--) {
				if(party.partypart[i].character.Count == 0) {
					string guid = party.partypart[i].guid;
					OtherPartyBehaviour tmp = oppList[guid];
					tmp.OnTriggerExit(null);
					GameObject.Destroy(tmp.gameObject);
					oppList.Remove(guid);
					party.partypart.RemoveAt(i);
				}
			}
			
			// Removing parts moves indices, so activeParty is found again by the active part's
			// guid.
			for(int i=0;i<party.partypart.Count;i++) {
				if(party.partypart[i].guid == gg) {
					party.activeParty = i;
					break;
				}
			}
			
			DDCharacters.reorganizeDDChars();
			
			DungeonLightControl.updateDungeonLight();
			
			if(denyCount>0) {
				Messagebox.showWarn("text_reuniteproblem");
			}
		}
	}
	
	/// <summary>
	/// Moves to the next part and wraps to 0. The marker of the target part is reused for the part
	/// that is left behind, and the two positions are swapped.
	/// </summary>
	public void switchParty() {
		Party party = MCP.cp;
		if(party.partypart.Count>1) {
			int o1 = party.activeParty;
			int o2 = (party.activeParty+1);
			if(o2>=party.partypart.Count) o2 = 0;
			string guid = party.partypart[o2].guid;
			OtherPartyBehaviour opb = oppList[guid];
			Transform targo = opb.transform;
			Transform me = mc.currentParty.transform;
			
			// switch positions!
			Vector3 oV = targo.position;
			Quaternion oQ = targo.rotation;
			targo.position = me.position;
			targo.rotation = me.rotation;
			me.position = oV;
			me.rotation = oQ;
			
			// Exit is fired under the old id and enter under the new one, so partiesInRange
			// follows the change of owner.
			opb.OnTriggerExit(null);
			// old party is leaving (also for us if we go one single-party a room, meh)
			opb.partyid = party.partypart[o1].guid;
			party.activeParty = o2;
			opb.OnTriggerEnter(null);
			
			// update the list!
			oppList.Remove(guid);
			oppList.Add(opb.partyid, opb);
			
			DDCharacters.reorganizeDDChars();
			DungeonLightControl.updateDungeonLight();
		}
	}
}
