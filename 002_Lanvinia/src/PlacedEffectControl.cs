/*
 * A SimpleEffectControl that is activated and moved to the destination before its timers run.
 */
using UnityEngine;

public class PlacedEffectControl : SimpleEffectControl {

	public override void StartEffect(Vector3 destination, BattleCharBehaviour caster, float visualTimeFactor) {
		// Activation comes first, since Unity cannot start coroutines on an inactive object.
		this.gameObject.SetActive(true);
		base.StartEffect (destination, caster, visualTimeFactor);
		transform.position = destination;
	}

}
