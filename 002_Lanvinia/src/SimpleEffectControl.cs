/*
 * Runs a timed effect with two coroutines whose waits are divided by the time factor. After
 * impactDuration the caster's effectImpact is called; after effectDuration the object is destroyed
 * and effectDone is reported. Each coroutine adds one to state. Example: timeFactor 2 gives 0.5 s
 * and 1.5 s with the default durations.
 */
using System;
using System.Collections;
using UnityEngine;

public class SimpleEffectControl : EffectControl {
	public float impactDuration = 1f;
	public float effectDuration = 3f;

	public override void StartEffect(Vector3 destination, BattleCharBehaviour caster, float visualTimeFactor) {
		base.StartEffect (destination, caster, visualTimeFactor);
		state = 1;
		StartCoroutine(delayImpact());
		StartCoroutine(delayDone());
	}

	IEnumerator delayImpact() {
		yield return new WaitForSeconds(impactDuration / this.timeFactor);
		state++;
		origin.effectImpact(this);
	}

	IEnumerator delayDone() {
		yield return new WaitForSeconds(effectDuration / this.timeFactor);
		state++;
		// The two steps are wrapped separately, so a failure in Destroy still lets effectDone be
		// reported.
		try{
			Destroy(gameObject);
		} catch (Exception e) {
			Debug.LogException(e);
		}
		try {
			origin.effectDone(this);
		} catch(Exception e) {
			Debug.LogException(e);
		}
	}
	void OnDisable () {
        // A started effect that gets disabled is destroyed and reset to idle.
        if(state > 0)
        {
            Destroy(this.gameObject);
            state = 0;
        }
	}
}
