using UnityEngine;

/// <summary>
/// Reports enter and leave events to msgtarget with this object's name.
/// </summary>
public class TriggerView : MonoBehaviour {

	public GameObject msgtarget;
	public bool alreadyshot;
	public bool oneshot = true;

	// If others invisible eg. objects - then use OnTriggerEnter for these and sendmessage to the target alone.
	protected virtual void OnTriggerEnter() {
		// A oneshot trigger fires once; otherwise it fires every time.
		if (!alreadyshot || !oneshot) {
			alreadyshot = true;
			
			msgtarget.SendMessage("triggerEntered",gameObject.name); // Send the object name.
		}
	}
	
	protected virtual void OnTriggerExit() {
		msgtarget.SendMessage("triggerLeft",gameObject.name);  // Send the object name.
	}
	
	protected virtual void OnClick() {
		MainUIView.mInst.OnClick();
	}
}
