using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN.Model;
using Jurassic.Library;

/// <summary>
/// Door animation driven by one Animation component; open, close and crash clips may share a name,
/// in which case closing plays the open clip backwards.
/// </summary>
public class DungeonDoor : Door {

	public AnimationClip 	toopen;
	public AnimationClip 	toclose;
	public AnimationClip 	tocrash;
	public ParticleSystem	magicOpen;
	public ParticleEmitter	crashOpen;
	
	public Animation anim;				// We'll have separate animation clips open / close.
	// Map icons
	public KGFMapIcon 		doorOpen;
	public KGFMapIcon 		doorClosed;
	
	// Use this for initialization
	void OnEnable () {
		// Re-applies the stored state whenever the object is enabled, so a reloaded dungeon shows
		// doors in their saved pose without replaying transitions.
		forceDoorState (lockstate);
	}
	
	/// <summary>
	/// Jumps straight to the end pose of the state without effects and without writing to the save
	/// data; used for restoring, not for player actions.
	/// </summary>
	public override void forceDoorState(LockableState which) {
		if (which == LockableState.open)
			anim[toopen.name].time = toopen.length;		// reset open door to final state.
		
		switch (which) {
			case LockableState.open :
				anim[toopen.name].speed = 1.0f;
    			anim.Play(toopen.name);
				break;
			case LockableState.locked:
			case LockableState.closed:
			case LockableState.Magic:
				// Shared clip: playing it at speed -1 from time 0 lands on the closed pose.
				if(toclose.name == toopen.name) {
					anim[toclose.name].time = 0.0f;
					anim[toclose.name].speed = -1.0f;
				}
				else
					anim[toclose.name].time = 1.0f;	// else: reset close animation to start time.				
				
        		anim.Play(toclose.name);
				break;
			// Any other state, such as brokenopen, shows the crash clip at its last frame.
			default:
				anim[tocrash.name].time = tocrash.length;
        		anim.Play(tocrash.name);
				break;
		}
		lockstate = which;
		updateMapIcon();
	}
	
	void updateMapIcon(){
		// brokenopen counts as open on the minimap; either icon may be missing.
		if(lockstate == LockableState.open || lockstate == LockableState.brokenopen){
			if (doorOpen != null)
				doorOpen.SetVisibility(true);
			if (doorClosed != null)
				doorClosed.SetVisibility(false);			
		} else {
			if (doorOpen != null) 
				doorOpen.SetVisibility(false);
			if (doorClosed != null)
				doorClosed.SetVisibility(true);						
		}
	}
	
	// magic support for opening doors.
	IEnumerator playMagicOpen(){
		magicOpen.Play();
		yield return new WaitForSeconds(1.5f);
		anim.Play(toopen.name);
	}
	
	/// <summary>
	/// Animated transition for player actions; also records the new state in the save data. Setting
	/// the current state again does nothing.
	/// </summary>
	public override void setDoorState(LockableState which, bool wasmagical = false) {
		if (which == lockstate)
			return; // No change.
		
		switch (which) {
			case LockableState.open :
				
				// Undo the reversed speed a shared clip may still carry from a close.
				if(toclose.name == toopen.name)
					anim[toopen.name].speed = 1.0f;
				
				anim[toopen.name].time = 0.0f;		// reset open to start
				anim.Stop();
				// Magic open is only used when a particle system is assigned; otherwise it falls
				// back to the plain animation.
				if(wasmagical && magicOpen != null) {					// play magic open
					StartCoroutine( playMagicOpen() );
				} else
    				anim.Play(toopen.name);
				
				break;
			case LockableState.locked:
			case LockableState.closed:
			case LockableState.Magic:
			
			// Shared clip is played backwards from time 1.0 to reach the closed pose.
			if(toclose.name == toopen.name) {				// could be same animation
					anim[toclose.name].time = 1.0f;
					anim[toclose.name].speed = -1.0f;
			}
			else
				anim[toclose.name].time = 0.0f;				// else: reset close animation to start time.			
			
    			anim.Play(toclose.name);

				break;
			case LockableState.brokenopen:
				anim[tocrash.name].time = 0.0f;			// reset to start
				if(crashOpen != null) crashOpen.Emit();
				anim.Play(tocrash.name);
					
				break;
		}
		lockstate = which;
		updateMapIcon();

		// update dungeon data for save
		dds[internalname] = which;
	}

	/// <summary>
	/// Only reacts to the left mouse button; the party must be within clickDist, compared as a
	/// squared distance, otherwise the click goes to the main UI.
	/// </summary>
	public void OnClick() {
		if (UICamera.currentTouchID != -1)
			return;
		
		Vector3 pPos = MCP.cp.ap.loc.coords;
		if ((pPos - transform.position).sqrMagnitude <= DungeonView.clickDist)
			 (MCP.mInst.currentLocation as DungeonView).doorClicked(this);
		else
			MainUIView.mInst.OnClick();
	}
}
