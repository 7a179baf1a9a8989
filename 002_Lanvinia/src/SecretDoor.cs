/*
 * Animates a secret door between an open clip and a close clip, which may be the same clip played
 * backwards. forceDoorState snaps the animation to the given state with no effects. setDoorState
 * plays the transition, counts a secret-door stat on opening, runs the emitters for
 * emitterduration seconds and saves the state in dds under internalname. OnClick passes clicks
 * within the party's click range to the dungeon view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN.Model;

public class SecretDoor : Door {
	
	public AnimationClip 	toopen;
	public AnimationClip 	toclose;
	public Animation anim;			// We'll have separate animation clips open / close.
	public GameObject emitter;
	public GameObject emitter2;
	public float emitterduration = 5;
	
	// Use this for initialization
	void Start () {
		if (emitter != null)
			emitter.SetActive(false);
		if(emitter2 != null)
			emitter2.SetActive(false);
	}
	
	public override void forceDoorState(LockableState which) {
		if (which == LockableState.open)
			anim[toopen.name].time = toopen.length;		// reset open door to final state.
		
		switch (which) {
			case LockableState.open :
				anim[toopen.name].speed = 1.0f;
				anim.Play(toopen.name);
				break;
			default:
				if(toclose.name == toopen.name) {
					anim[toclose.name].time = 0.0f;
					anim[toclose.name].speed = -1.0f;
				}
				else
					anim[toclose.name].time = 1.0f;	// else: reset close animation to start time.
        		anim.Play(toclose.name);				
				break;
		}
		lockstate = which;
	}
	
	IEnumerator handleEmitter() {
		// emitter must exist here, which setDoorState checks before starting this coroutine;
		// emitter2 is optional.
		emitter.SetActive(true);
		if(emitter2 != null)
			emitter2.SetActive(true);
		yield return new WaitForSeconds(emitterduration);
		emitter.SetActive(false);
		if(emitter2 != null)
			emitter2.SetActive(false);
	}
	
	public override void setDoorState(LockableState which, bool wasmagical = false) {
		if (which == lockstate)
			return; // No change.
		
		switch (which) {
			case LockableState.open :
				
				// A shared clip may still have speed -1 from closing, so opening turns it forward
				// again.
				if(toclose.name == toopen.name)
					anim[toopen.name].speed = 1.0f;
				
				anim[toopen.name].time = 0.0f;		// reset open to start
				anim.Play(toopen.name);
				MCP.mInst.StatsController.IncrementStatInt("STAT_SECRETDOOR",1,true);
				break;
			default:
			
			// A shared clip closes by playing in reverse from second 1.
			if(toclose.name == toopen.name) {				// could be same animation
					anim[toclose.name].time = 1.0f;
					anim[toclose.name].speed = -1.0f;
			}
			else
				anim[toclose.name].time = 0.0f;				// else: reset close animation to start time.			
			
    			anim.Play(toclose.name);				

				break;
		}
		// Emitters run after opening and after closing alike.
		if (emitter != null)
			StartCoroutine( handleEmitter() );
		lockstate = which;

		// update dungeon data for save
		dds[internalname] = which;
	}

	public void OnClick() {
		if (UICamera.currentTouchID != -1)
			return;
		
		Vector3 pPos = MCP.cp.ap.loc.coords;
		// The squared distance avoids a square root, so DungeonView.clickDist is compared as a
		// squared range.
		if ((pPos - transform.position).sqrMagnitude <= DungeonView.clickDist)
			 (MCP.mInst.currentLocation as DungeonView).secretDoorClicked(this);
		else
			MainUIView.mInst.OnClick();
	}
}
