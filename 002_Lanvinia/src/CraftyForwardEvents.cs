/*
 * Adds forwarding of OnInputChanged, with the sending UIInput, to target when the onInputChanged
 * flag is set.
 */
using UnityEngine;

public class CraftyForwardEvents : UIForwardEvents {
	public bool onInputChanged;

	private void OnInputChanged (UIInput sender)
	{
		if (onInputChanged && target != null)
			target.SendMessage("OnInputChanged", sender, SendMessageOptions.DontRequireReceiver);
	}
}
