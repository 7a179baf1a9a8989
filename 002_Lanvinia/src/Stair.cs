/*
 * Repeatable trigger on the DungeonClickable layer. A left click within click range of the party
 * acts as entering it; farther clicks go to the main UI.
 */
using UnityEngine;

public class Stair : TriggerView {

	public string targetStair = string.Empty;
	public string targetName = "dungeon_1";
	
	

	// Use this for initialization
	void Start () {
		oneshot = false;
		gameObject.layer = LayerMask.NameToLayer("DungeonClickable");
	}
	
	protected override void OnClick() {
		if (UICamera.currentTouchID != -1)
			return;
		
		Vector3 pPos = MCP.cp.ap.loc.coords;
		if ((pPos - transform.position).sqrMagnitude <= DungeonView.clickDist)
			OnTriggerEnter();
		else
			base.OnClick();
	}
}
