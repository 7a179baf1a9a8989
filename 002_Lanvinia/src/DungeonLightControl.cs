/*
 * Shows exactly one light object for the party, picked by active effect: magic light beats lamp,
 * and lamp beats torch. With none of these it shows the no-light object, and haslight records
 * whether any light burns. Awake registers the instance that the static updateDungeonLight calls.
 * In dungeons the minimap follows haslight; elsewhere it follows whether the location has a map
 * photo.
 */
using UnityEngine;

public class DungeonLightControl : MonoBehaviour {
	
	public Light torch;
	public Light lamp;
	public Light magic1;
	public Light nolight;
	public static DungeonLightControl mInst;
	public static bool haslight = false;
	
	void Awake() {
		mInst = this;
	}
	
	public static void updateDungeonLight() {
		if(mInst != null) {
			mInst.updateLight();
		}
	}
	
	void updateLight() {
		if(MCP.mInst == null){
			return;
		}
		if(MCP.cp == null){
			return;
		}
		int curlight = -1;
		if(MCP.cp.ap.getPartyEffect("magiclight",false) > 0)
			curlight = 2;
		else if(MCP.cp.ap.getPartyEffect("lamplight",false) > 0)
			curlight = 1;
		else if (MCP.cp.ap.getPartyEffect("torchlight",false) > 0)
			curlight = 0;
		
		nolight.gameObject.SetActive(curlight == -1);
		torch.gameObject.SetActive(curlight == 0);
		lamp.gameObject.SetActive(curlight == 1);
		magic1.gameObject.SetActive(curlight == 2);
		haslight = curlight != -1;
		
		if(MCP.mInst.currentLocation is DungeonView)
			MCP.mInst.MinimapEnabled(haslight);
		else
			MCP.mInst.MinimapEnabled(MCP.mInst.currentLocation.mapPhoto != null);
	}
}
