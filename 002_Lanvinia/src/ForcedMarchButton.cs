/*
 * Toggles forced march on the map from a toggle button's state and shows a localized tooltip on
 * hover.
 */
using UnityEngine;

public class ForcedMarchButton : MonoBehaviour {
    public MapView map;
    private UIToggleButton tgt;
	// Use this for initialization
	void Start () {
        // The toggle is cached once and read on every click.
        tgt = GetComponent<UIToggleButton>();
	}
    void OnClick() {
        map.setForcedMarch(tgt.down);
    }
    void OnTooltip(bool isIn) {
        if(isIn) {
            UICraftyTooltip.ShowText(LanveLio.Loca("maptext_forcedmarch"),string.Empty);
        } else {
            UICraftyTooltip.ShowText(null,string.Empty);
        }
    }
}
