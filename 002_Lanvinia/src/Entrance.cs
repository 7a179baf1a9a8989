/*
 * Left clicks within click range of the party send entranceClicked to parent objects, and other
 * left clicks go to the main UI. Hovering shows a localized tooltip.
 */
using UnityEngine;
using DSA.General;

public class Entrance : MonoBehaviour {
	
	public void OnClick() {
		if (UICamera.currentTouchID != -1)
			return;
		
		Vector3 pPos = MCP.cp.ap.loc.coords;
		if ((pPos - transform.position).sqrMagnitude <= DungeonView.clickDist)
			SendMessageUpwards("entranceClicked");
		else
			MainUIView.mInst.OnClick();
	}
	
	public void OnTooltip(bool enter){
		if(enter)
			UICraftyTooltip.ShowText(LanveLio.Loca("text_entrance"),string.Empty);
		else
			UICraftyTooltip.ShowText(null, string.Empty);
	}
}
