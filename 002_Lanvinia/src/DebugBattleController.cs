/*
 * Implements IBattleController for a scene holding one BattleCharBehaviour, so that turning it
 * towards a target Transform can be exercised. Start registers this controller with the mover.
 * Setting followTarget makes Update issue one turn, and VisualTurnDone sets the flag again, so
 * each finished turn starts the next. The other members log, return fixed values or throw
 * NotImplementedException.
 */
using UnityEngine;
using System;
using PRIVIVAN.Model;

public class DebugBattleController : MonoBehaviour, IBattleController {
	public BattleCharBehaviour mover;
	public Transform target;
	public bool followTarget = false;

	void Start() {
		// The mover calls back through bc, so this assignment routes its callbacks such as
		// VisualTurnDone here.
		mover.bc = this;
	}

	void Update() {
		if(followTarget) {
			// The flag is cleared first so that only one turn is issued per frame in which it is
			// set.
			followTarget = false;
			// The target's x and z are rounded to the integer grid point the mover expects.
			Point to = new Point(Mathf.RoundToInt(target.position.x),Mathf.RoundToInt(target.position.z));
			mover.turnTowards(to, 0);
		}
	}

	public AudioClip GetAudioClip(BattleGeneralAudio which) {
		throw new NotImplementedException();
	}

	public void handleRangedFail ()
	{
		throw new NotImplementedException ();
	}

    public void OnCharacterHover(Component bcbc, bool isIn)
    {
		throw new NotImplementedException ();
    }

    public void OnCharacterClick(Component bcbc)
    {
		throw new NotImplementedException ();
    }

	/// <summary>
	/// Both return false, so no component is ever treated as the current attacker or target.
	/// </summary>
	public bool IsCurrentAttacker(Component bcbc) { return false; }
	public bool IsCurrentTarget(Component bcbc) { return false; }
	public void VisualTurnDone (Component bcbc)
	{
		// Re-arms Update, so the mover keeps tracking the target after every completed turn.
		followTarget = true;
		Debug.Log("VisualTurnDone");
	}

	public void VisualMoveDone (bool escapeWhenArrived, Component whoc)
	{
		throw new NotImplementedException ();
	}

	public void VisualAttackStarted ()
	{
		throw new NotImplementedException ();
	}

	public void VisualGetHit ()
	{
		throw new NotImplementedException ();
	}

	public void VisualBlock ()
	{
		throw new NotImplementedException ();
	}

	public void ForwardBAV (string which, Vector2 delta)
	{
		throw new NotImplementedException ();
	}

	public bool IsAttackerReady
	{
		get { throw new NotImplementedException (); }
	}

   	public bool IsDefenderReady
   	{
       	get { throw new NotImplementedException (); }
   	}

	public float VisualsTimeFactor
   	{
     	// A factor of 1 leaves visual timings unscaled.
     	get { return 1f; }
   	}

	public void execWait(){
		Debug.Log("Exec Wait");
	}

	/// <summary>
	/// The exec methods only log; the two bool ones report success without acting.
	/// </summary>
	public bool execMoveCharacterTo(Tile tile, bool doescape) {
		Debug.Log("Exec MoveCharTo");
		return true;
	}

	public bool execAttackCharacterAt(BattleCharacter target) {
		Debug.Log("Exec AttackCharAt");
		return true;
	}

	public void execCastSpellAt(BattleCharacter target) {
		Debug.Log("Exec CastSpellAt");
	}

	public void ActivateFollowCam(Transform t) {
		Debug.Log("Activate Follow Cam");
	}

	public Transform targetTransform
	{
		get {throw new NotImplementedException();}
	}

	public bool IsFastVisualSpeed {
		get { return false; } 
	}

	public bool IsAutoBattleEnabled {
		get { return false; }
	}
}
