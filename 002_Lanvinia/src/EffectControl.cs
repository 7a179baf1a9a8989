/*
 * Base for battle effects: it keeps the casting character and the visual time factor, and state is
 * 0 while idle and positive once an effect runs, as isActive reports.
 */
using UnityEngine;

public class EffectControl : MonoBehaviour {
	protected BattleCharBehaviour origin;
	public Vector3 effOffset = Vector3.zero;
	protected int state = 0;
	protected float timeFactor;
	public bool isActive { get { return state > 0; } }

	public virtual void StartEffect(Vector3 destination, BattleCharBehaviour caster, float visualTimeFactor){
		origin = caster;
		timeFactor = visualTimeFactor;
	}
}
