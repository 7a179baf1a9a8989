/*
 * Map button that asks its assigned MapView to pause on click and shows the localized pause
 * tooltip while hovered.
 */
using UnityEngine; 

public class MapPauseButton : MonoBehaviour {

	public MapView map;
	
	// Use this for initialization
	void Start() {
	}
	
	void OnClick() {
	    map.askPause();
	}
	
	void OnTooltip(bool isIn) {
        if (isIn) {
            UICraftyTooltip.ShowText(LanveLio.Loca("maptext_pause"), string.Empty);
        } else {
            UICraftyTooltip.ShowText(null, string.Empty);
        }
	}
    
}
