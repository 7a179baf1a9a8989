/*
 * Radial menu button: icon gets or sets the sprite on the required UICraftyImageButton, hovering
 * shows tt localized as a tooltip, and clicking sends id to messageReceiver as OnIconClicked.
 */
using System;
using UnityEngine;

[RequireComponent(typeof (UICraftyImageButton))]
public class RadialMenuIcon : MonoBehaviour
{
	public int id = -1;
	public string tt;
	
	public GameObject messageReceiver;

	private UICraftyImageButton sp;

	public string icon
	{
		// getsprite runs first so the property works even before Awake has cached the button.
		get {
			getsprite();
			return sp.iconName;
		}
		
		set {
			getsprite();
			sp.SetIcon(value);
		}
	}

	private void getsprite()
	{
		if (sp == null) {
			sp = GetComponent<UICraftyImageButton>();
		}
	}
	
	private void Awake()
	{
		getsprite();
	}
	
	private void OnTooltip(bool isIn)
	{
		if (!String.IsNullOrEmpty(tt)) {
			if (isIn) {
				UICraftyTooltip.ShowText(LanveLio.Loca(tt), String.Empty);
			}
			else {
				// Null text hides the tooltip.
				UICraftyTooltip.ShowText(null, String.Empty);
			}
		}
	}
	
	private void OnClick()
	{
		// In NGUI, touch ID -1 is the left mouse button, so other buttons and touches are ignored.
		if (messageReceiver != null && UICamera.currentTouchID == -1) {
			messageReceiver.SendMessage("OnIconClicked", id, SendMessageOptions.RequireReceiver);
		}
	}
}
