/*
 * Swaps a standing model for a destroyed one while an emitter effect plays. "destroy" starts the
 * timing, and "done" performs the swap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Nameless : DungeonInteractionObject {
	
	public GameObject standing;
	public GameObject destroyed;
	public GameObject emitter;
	public float replaceStat = 2f;
	public float emitterTotal = 3f;
	// Use this for initialization
	void Start () {
		emitter.SetActive(false);
		destroyed.SetActive(false);
	}
	
	IEnumerator doDestroy() {
		emitter.SetActive(true);
		// With emitterTotal 3 and replaceStat 2, the swap happens at 2 s and the emitter stops at
		// 3 s. With emitterTotal 1 and replaceStat 2, the emitter stops at 1 s and the swap
		// happens at 2 s.
		if(emitterTotal > replaceStat) {
			yield return new WaitForSeconds(replaceStat);
			setState("done");
			yield return new WaitForSeconds(emitterTotal - replaceStat);
			emitter.SetActive(false);
		} else {
			yield return new WaitForSeconds(emitterTotal);
			emitter.SetActive(false);
			if(replaceStat - emitterTotal > 0) {
			yield return new WaitForSeconds(replaceStat - emitterTotal);
			}
			setState("done");
		}
		
	}
	
	public override void setState(string newstate) {
		base.setState(newstate);
		
		if(newstate == "destroy")
			StartCoroutine(doDestroy());
		
		if(newstate == "done") {
			standing.SetActive(false);
			destroyed.SetActive(true);
		}
		
	}
}
