/*
 * A door shown as a bridge tile: when closed it is fully transparent, and opening fades it in over
 * two seconds before swapping to the standard material. Trigger entries are reported to msgTarget
 * with sendname while the bridge isn't open. Exits are reported while it isn't open, plus one more
 * after opening, and then no more. Each state change is saved in dds under internalname.
 */
using UnityEngine;
using PRIVIVAN.Model;

public class IllusionBridge : Door {
	
	public GameObject bridgeTile;
	public GameObject msgTarget; // Who gets messages about triggers triggered....
	public string sendname;
	public Material StandardMaterial;
	public Material TransparentMaterial;
	
	private bool leftfired;
	
	// Triggers...
	void OnTriggerEnter(Collider other) {
		if(lockstate != LockableState.open) {
		msgTarget.SendMessage("triggerEntered",sendname); } // Send the object name.
	}
	void OnTriggerExit(Collider other) {
		
			if(!leftfired) {
		msgTarget.SendMessage("triggerLeft",sendname);  // Send the object name.
				if(lockstate == LockableState.open) {
					leftfired = true; // only happens if the door was unlocked.
				}
			} 
	}
	
	// Use this for initialization
	void Start () {
		leftfired = false;
	}
	
	public override void forceDoorState(LockableState which) {
		if (which == LockableState.open) {
			bridgeTile.renderer.sharedMaterial = StandardMaterial;

		}
		else {
			bridgeTile.renderer.sharedMaterial = TransparentMaterial;
			
			Color iMatcolor = Color.white;
			iMatcolor.a = 0.0f;
			// This writes alpha 0 into the shared transparent material, so every renderer using
			// that material turns invisible too.
			bridgeTile.renderer.sharedMaterial.color = iMatcolor;
		}
		lockstate = which;
	}
	public override void setDoorState(LockableState which, bool wasmagical = false) {
		if (which == lockstate)
			return; // No change.
		if (which == LockableState.open) {
			TweenColor tween = null;
			MeshRenderer meshrend = bridgeTile.GetComponent<MeshRenderer>();
			// Fades the shared transparent material up to full alpha. The finish callback then
			// restores the standard material.
			meshrend.sharedMaterial = TransparentMaterial;
			Color newcol = meshrend.sharedMaterial.color;
			newcol.a = 1.0f;
			tween = TweenColor.Begin(bridgeTile, 2f, newcol);
			tween.onFinished = delegate(UITweener t) {
				bridgeTile.renderer.sharedMaterial = StandardMaterial;
			};
		}

		// States other than open only update lockstate and the saved data; the bridge keeps its
		// current look.
		lockstate = which;

		// update dungeon data for save
		dds[internalname] = which;
	}
}
