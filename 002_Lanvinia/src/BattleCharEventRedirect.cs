/*
 * Forwards the Animator's OnBattleIdleAnimEnd animation event to the assigned BattleCharBehaviour,
 * and logs an error in Awake when none is assigned and warnings are on.
 */
using UnityEngine;

[RequireComponent (typeof(Animator))]
public class BattleCharEventRedirect : MonoBehaviour {
	public BattleCharBehaviour battleCharBehaviour;
	public bool doWarnNull=true;

	public void Awake() {
		if (battleCharBehaviour==null && doWarnNull) {
			Debug.LogError("battleCharBehaviour == null. Make sure to assign this in the inspector.");
		}
	}

	public void OnBattleIdleAnimEnd() {
		if (battleCharBehaviour!=null) {
			battleCharBehaviour.OnBattleIdleAnimEnd();
		}
	}

} // BattleCharEventRedirect
