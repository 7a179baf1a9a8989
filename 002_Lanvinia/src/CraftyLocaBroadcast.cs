/*
 * Relays an OnLocalize call to everything under UIRoot, to each extra receiver and its children,
 * and to the map view reached through MCP.mInst when both links are present.
 */
using UnityEngine;

public class CraftyLocaBroadcast : MonoBehaviour {
	public GameObject[] additionalReceivers;
	public void UIRootLocalize(LanveLio sender) {
		UIRoot.Broadcast ("OnLocalize", sender);
		// Entries must be non-null; receivers without OnLocalize are skipped silently.
		if(additionalReceivers.Length > 0) {
			foreach(GameObject go in additionalReceivers) {
				go.BroadcastMessage ("OnLocalize", sender, SendMessageOptions.DontRequireReceiver);
			}
		}

		// for localisation of the MapView
		if(MCP.mInst != null)
		if(MCP.mInst.map.mv != null)
			MCP.mInst.map.mv.BroadcastMessage ("OnLocalize", sender, SendMessageOptions.DontRequireReceiver);
}
}
