using UnityEngine;

/// <summary>
/// Shows the localized tipHeadline and tipText as tooltip while the mouse is over this object.
/// </summary>
public class UICraftyTooltipEvent : MonoBehaviour {
	public string tipHeadline;
	public string tipText = string.Empty;

	void OnTooltip(bool isIn) {
		if (isIn) UICraftyTooltip.ShowText(LanveLio.Loca(tipHeadline), LanveLio.Loca(tipText));
		else UICraftyTooltip.ShowText(null, string.Empty);
	}
}
