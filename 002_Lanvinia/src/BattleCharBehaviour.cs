/*
 * Drives one combat character's on-screen behaviour on a tile-based battle map: it takes commands
 * from the battle controller (follow a tile path, turn, melee, shoot, cast, get hit) and plays
 * them through the Animator and CharacterController. The charState string is the state machine
 * shared by all of it: public commands set an entry state, FixedUpdate dispatches to the handle*
 * methods that advance it step by step, and "none" means idle. Completion is reported back through
 * the private Visual* wrappers, which first snap any unfinished path to its goal tile. The
 * controller's visual time factor scales animator speed, turn and run rates, and above set
 * thresholds shortens or skips animation and snaps the character straight to tiles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using PRIVIVAN.Model;

/// <summary>
/// Start and TryFetchBattleAccessory read these three components with GetComponent, so they are
/// required on the same GameObject.
/// </summary>
[RequireComponent(typeof(CharacterController), typeof(HighlightableObject), typeof(BattleCharAccessory))]
public class BattleCharBehaviour : MonoBehaviour {

    /// <summary>
    /// Up to three clip variants per reaction; playsound picks at random among the variants that
    /// are assigned, and the idlebreak clip plays when the idle-break animation starts.
    /// </summary>
    [System.Serializable]
    public class BCBAudioSettings {
        public AudioClip walk;
        public AudioClip run;
        public AudioClip idlebreak;
        public AudioClip idle;
        public AudioClip gethit;
        public AudioClip gethit2;
        public AudioClip gethit3;
        public AudioClip parry;
        public AudioClip parry2;
        public AudioClip parry3;
        public AudioClip die;
        public AudioClip die2;
        public AudioClip die3;  
        public AudioClip attack;
        public AudioClip attack2;
        public AudioClip attack3;
    }

    /// <summary>
    /// Battle model of this character; position is read as the tile the body is pulled back to when
    /// idle, and is written when a path reaches its final tile.
    /// </summary>
    public BattleCharacter data;
    private HighlightableObject ho;

    /// <summary>
    /// Set by the iscurrent setter; used to restore the "current" highlight when a hover highlight
    /// is switched off.
    /// </summary>
    private bool _iscurrent;
    /// <summary>
    /// Shared by both highlight and highlight_target, so either setter can switch off the other's
    /// colour.
    /// </summary>
    private bool _isflyover;
    /// <summary>
    /// Backing store of charState. Values used here include none, current, target, turn, turnDone,
    /// rotateFollow, run, attackGo, attackRun, attackShoot, attackCast, attackEffect and dead.
    /// </summary>
    public string _charstateint = "none";

    private Color colflyover = new Color(0, 1f, 0, 0.5f);
    private Color coltarget = new Color(1f, 0, 0, 0.5f);
    private Color colcurrent = new Color(0f, 0f, 1f, 0.5f);

    /// <summary>
    /// Remaining path; element 0 is the tile currently being run to and is removed as it is
    /// reached, and null means no movement.
    /// </summary>
    private List<Tile> pathToFollow;
    /// <summary>
    /// Set from attackMelee's argument and reset to false whenever a melee attack run ends or is
    /// aborted.
    /// </summary>
    public bool divertAttack;

    public Transform IKBlock;

    public string vischar;

    public IBattleController bc;

    /// <summary>
    /// Yaw offset in degrees between the model's facing and the transform's rotation; added in
    /// facingToDestination and syncFacing and subtracted in angleToFacing.
    /// </summary>
    public float facingDelta;

    public BattleCharUI ui;

    public string charState {
        get {
            return _charstateint;
        }
        set {
            _charstateint = value;
        }
    }

    /// <summary>
    /// Tile point currently being turned towards or run to; set by followPath and turnTowards and
    /// read by handleTurning.
    /// </summary>
    private Point dest;
    /// <summary>
    /// Base turn rate in degrees per second while running; followPath adds addRotSpeed to it.
    /// </summary>
    private float rotationSpeed = 350f;
    /// <summary>
    /// Extra angle passed to turnTowards; facingToDestination adds it to the result, and
    /// handleTurning resets it to 0 once a turn is done.
    /// </summary>
    private float tempDelta;

    private string destResponse;
    public ActionChoice chosenaction;

    private Animator anim;

    /// <summary>
    /// The idle break fires after idlemindelay plus a random share of idlevardelay, so between 30
    /// and 60 seconds of idling.
    /// </summary>
    private float idlemindelay = 30f;

    private float idlevardelay = 30f;

    private bool isRanged;

    private float nextIdleBreak;

    /// <summary>
    /// Rotation the Mecanim turn should end at; computed when the turn starts from idle and used by
    /// MatchTarget once the Turn state is entered.
    /// </summary>
    private Quaternion targetRot;
    /// <summary>
    /// Keeps MatchTarget to a single call per turn: false when a turn starts, true once it has been
    /// issued.
    /// </summary>
    private bool turnSettingDone;

    /// <summary>
    /// Prefab, offset and delay chosen by playGetHit and read later by the InstantiateParticle
    /// coroutine.
    /// </summary>
    private GameObject particle;
    private Vector3 particleOffset;
    private float particleDelay;    

    //--- Attack Handling -----------------
    public BattleAttackInfo PreviousAttack { get; private set; }
    /// <summary>
    /// Spell looked up in attackCast; handleAttackCast reads its visual and anim fields.
    /// </summary>
    private MagicSkillType castingSpell;

    /// <summary>
    /// False when the attack result string was "miss"; chooses the hit or fail effect and whether
    /// the target reacts on impact.
    /// </summary>
    private bool attackSuccess;
    /// <summary>
    /// Effect object of the running ranged or magic attack; effectDone clears it and effcont when
    /// the effect reports it has finished.
    /// </summary>
    private GameObject attackEffect;
    private EffectControl effcont;
    private Transform effectOrigin;
    /// <summary>
    /// One of "melee", "missile" or "magic", set by the attack commands and read by
    /// handleAttackEffect.
    /// </summary>
    private string attackType;
    //------------------

    public BCBAudioSettings audioset;


    /// <summary>
    /// Zero leaves movement to the Animator; a positive value also moves the CharacterController
    /// forward by this speed in followPath.
    /// </summary>
    public float customMoveSpeed = 0f;
    /// <summary>
    /// Zero uses the Mecanim turn animation with MatchTarget; a positive value rotates the
    /// transform directly at this many degrees per second.
    /// </summary>
    public float customTurnSpeed = 0f;

    static private Dictionary<string, int> ne;
    static private Dictionary<string, int> nf;

    /// <summary>
    /// Hashes compared with AnimatorStateInfo.nameHash, so they must match the Animator
    /// Controller's layer and state names exactly.
    /// </summary>
    static int idleState = Animator.StringToHash("Base Layer.BattleIdle");
    /// <summary>
    /// While the animator is in any of these states, FixedUpdate clears the GetHit parameter so the
    /// hit reaction does not start again.
    /// </summary>
    static int[] hitstates = new int[] {
                                   Animator.StringToHash("GetHit.hitfront"), 
                                   Animator.StringToHash("GetHit.blockinghit"),
                                   Animator.StringToHash("GetHit.blocking"),
                                   };
    static int attack1 = Animator.StringToHash("Attack.attack1");
    static int attack2 = Animator.StringToHash("Attack.attack2");
    static int shoot = Animator.StringToHash("Attack.shoot");

    /// <summary>
    /// Gets or sets the animator speed. The speed never drops below normal speed.
    /// </summary>
    private float MecanimSpeed
    {
        get
        {
            return mecanimSpeed;
        }
        set
        {
            // The setter clamps values below 1 up to 1, so a visual time factor of 0.5 still plays
            // at normal speed.
            mecanimSpeed = value;
            if (mecanimSpeed < 1f)
            {
                mecanimSpeed = 1f;   // !! Do not slow down the speed. !!
            }
        }
    }
    private float mecanimSpeed = 1f;
    /// <summary>
    /// Reads bc on every access, so it is only usable after Initialize has set the controller.
    /// </summary>
    private bool IsFastVisualSpeed {
        get {
            return bc.IsFastVisualSpeed;
        }
    }
    /// <summary>
    /// Gets a value indicating whether to skip character motion to tile position.
    /// </summary>
    private bool SkipMoveToTile {
        // Example: factor 3 with auto battle skips, factor 3 without auto battle animates, and
        // factor 5 always skips.
        get {
            if (bc == null) {
                return true;   // set before initialized
            }
            bool shouldSkip = (bc.VisualsTimeFactor > 2f && bc.IsAutoBattleEnabled) || bc.VisualsTimeFactor > 4;
            return shouldSkip;
        }
    }
    /// <summary>
    /// Root motion setting found on the Animator at Start; FixedUpdate switches root motion off
    /// while tiles are skipped and restores this value otherwise.
    /// </summary>
    private bool InitialRootMotion { get; set; }

    private float VisualTimeFactor
    {
        get {
            return bc.VisualsTimeFactor;
        }
    }

    /// <summary>
    /// Last logged state hash and state name, kept so the log only gets a line when they change.
    /// </summary>
    private int laststatehash = -1;
    private string lastcharstate = String.Empty;

    // For Debug/Safety to detect a hanging character
    private Tile LastPathGoal { get; set; }
    /// <summary>
    /// False from setFollowPath until OnActionFinished; FixedUpdate only runs followPath while it
    /// is false.
    /// </summary>
    private bool LastPathGoalReached { get; set; }

    // Use this for initialization
    void Start()
    {
        ho = GetComponent<HighlightableObject>();
        _iscurrent = false;
        _isflyover = false;
        charState = "none";

        anim = GetComponentInChildren<Animator>();
        // Stored before anything changes applyRootMotion, so FixedUpdate can restore the
        // Animator's own setting.
        InitialRootMotion = anim.applyRootMotion;
        cc = GetComponent<CharacterController>();
        TryFetchBattleAccessory();

        PreviousAttack = null;
        // Starts as reached so FixedUpdate does not treat the character as moving before the first
        // setFollowPath.
        LastPathGoalReached = true;

        log = new StringBuilder(0xffff);

        // First idle break after 30 to 60 seconds; setState, turnTowards and each finished idle
        // break draw a new delay.
        nextIdleBreak = idlemindelay + UnityEngine.Random.value * idlevardelay;
    }

    /// <summary>
    /// Order matters: data must be set before setEquipment reads it, and syncFacing turns the body
    /// to data.facing after the controller is known.
    /// </summary>
    public void Initialize(BattleCharacter battleCharacter, BattleController battleController, Transform effectspawn) {
        data = battleCharacter;
        setEquipment();
        effectSpawnParent = effectspawn;
        bc = battleController;
        setVisChar(battleCharacter.visualCharResource);

        syncFacing();
    }
    private CharacterController cc;
    private BattleCharAccessory bca;
    /// <summary>
    /// Fetches the accessory on demand because setEquipment can run from Initialize before Start
    /// has run.
    /// </summary>
    private void TryFetchBattleAccessory()
    {
        if (bca == null)
        {
            bca = GetComponent<BattleCharAccessory>();
        }
    }
    
    /// <summary>
    /// Lets the highlighter pick up materials again after the visible equipment has changed.
    /// </summary>
    public void syncHighlighting() {
        if (ho != null) {
            ho.ReinitMaterials();
        }
    }

    /// <summary>
    /// Stored by setFollowPath and passed to the controller with the move-done report when the path
    /// ends.
    /// </summary>
    bool escapeWhenArrived = false;

    /// <summary>
    /// Handles the turning of the Character to the desired Facing direction.
    /// Sets FastVisualSpeed to quick-turn. 
    /// </summary>
    /// <param name="nextstate">The state to set after turning is done.</param>
    private void handleTurning(string nextstate)
    {
        // At fast visual speed the body snaps to face dest at once and the state moves on within
        // the same call.
        if (IsFastVisualSpeed) {
            anim.SetFloat("Direction", 0f);
            anim.SetBool("doTurn", false);
            SetLookatRotation(this.dest);
            charState = nextstate;
            tempDelta = 0;
            log.AppendFormat("handleTurning {0}: IsFastVisual, so settting without turning, Direction/doTurn 0, charState {1}\n", 
                Time.frameCount, charState);
            return;
        }
        
        // Signed angle still to turn; handleTurning is called every FixedUpdate, so this shrinks
        // as the body turns.
        float deltaF = facingToDestination(dest);
        AnimatorStateInfo a = anim.GetCurrentAnimatorStateInfo(0);

        if (laststatehash != a.nameHash) {
            log.AppendFormat("handleTurning {0}: In Statehash {1}\n", Time.frameCount, a.nameHash);
            laststatehash = a.nameHash;
        }

        // Mecanim branch: the turn is played by the Turn animation and corrected by MatchTarget.
        if (customTurnSpeed == 0) {
			
            // Within 6 degrees the turn counts as done and the character moves to nextstate.
            if (Mathf.Abs(deltaF) <= 6) {
                anim.SetFloat("Direction", 0f);
                anim.SetBool("doTurn", false);
                charState = nextstate;
                tempDelta = 0;
                log.AppendFormat("handleTurning {0}: Mecanim Turn done, charState is {1}\n", Time.frameCount, charState);
            } else if (a.nameHash == idleState) {
                anim.SetBool("doTurn", true);
                anim.SetBool("IdleBreak", false);
                anim.SetFloat("Direction", deltaF);
                // Target rotation is the current rotation plus deltaF about the up axis, computed
                // once at the start of the turn.
                targetRot = transform.rotation * Quaternion.AngleAxis(deltaF, Vector3.up);

                turnSettingDone = false;
                log.AppendFormat("handleTurning {0}: Mecanim Turn starting from idle State, deltaf is {1}, charState is {2}\n", 
                    Time.frameCount, deltaF, charState);
            } else if (a.IsName("Base Layer.Turn") && turnSettingDone == false) {
                turnSettingDone = true;
                anim.SetBool("doTurn", false);
                log.AppendFormat("handleTurning {0}: Mecanim Turn commencing\n", Time.frameCount);
                // The mask has no position weight and full rotation weight, so only the root's
                // rotation is pulled to targetRot, from the current normalized time up to 0.90 of
                // the clip.
                anim.MatchTarget(Vector3.one, targetRot, AvatarTarget.Root, new MatchTargetWeightMask(Vector3.zero, 1.0f), a.normalizedTime, 0.90f);
            }
        } else {
            // Custom turn: the transform itself is rotated each step until within the same 6
            // degree tolerance.
            if (Mathf.Abs(deltaF) <= 6) {
                anim.SetBool("doTurn", false);
                anim.SetFloat("Direction", 0f);
                charState = nextstate;
                tempDelta = 0;
                log.AppendFormat("handleTurning {0}: customTurn done (Speed {1}), deltaF, switchting to charState {2}\n", 
                    Time.frameCount, customTurnSpeed, charState);
            } else {
                anim.SetBool("doTurn", true);
                anim.SetFloat("Direction", deltaF);
                // Example: speed 180, fixed step 0.02 s and time factor 2 give 7.2 degrees per
                // step in the direction of deltaF.
                float frot = Mathf.Sign(deltaF) * customTurnSpeed * Time.deltaTime * bc.VisualsTimeFactor;
                transform.Rotate(Vector3.up, frot);
                log.AppendFormat("handleTurning {0}: customTurn active (Speed {1}), deltaF {2}\n", 
                    Time.frameCount, customTurnSpeed, deltaF);
            }
        }
    }

    private float addRotSpeed = 0f;
    private float lastDist = 0;
    /// <summary>
    /// Runs one step of movement along pathToFollow. From an idle-like state it aims at the first
    /// tile and chooses a turn or a run; while running it steers towards dest, drops tiles once
    /// close to them, and on the final tile ends the move and reports it.
    /// </summary>
    private void followPath() {

        float deltaF;
        // Entry step: only taken from an idle-like state, so a move that is already running is not
        // restarted.
        if (charState == "none" || charState == "target" || charState == "current") {
            dest = pathToFollow[0].LocationStraight;
            if (IsFastVisualSpeed) {
                SetLookatRotation(this.dest);
                log.AppendFormat("followPath starting {0}: Setting LookAt Rotation directly, FastVisualSpeed, charState {1}\n",
                Time.frameCount, charState);
            }
            deltaF = facingToDestination(dest);

            // Only an exact zero angle goes straight to "run"; any other value turns first through
            // handleTurning.
            if (deltaF != 0) {
                charState = "rotateFollow";
            } else {
                charState = "run";
            }
            log.AppendFormat("followPath starting {0}: DeltaF is {1}, charstate is {2}\n", Time.frameCount, deltaF, charState);
            // Reset the steering aids for the new path.
            lastDist = 0;
            addRotSpeed = 0f;
        } 
        if (charState == "rotateFollow" || charState == "run") {
            if (charState == "rotateFollow") {
                handleTurning("run");
            } else {
                // While running the heading is corrected each step, limited to (rotationSpeed +
                // addRotSpeed) degrees per second times the time factor; at 350, 0.02 s and factor
                // 1 that is at most 7 degrees.
                deltaF = facingToDestination(dest);
                float totalRotSpeed = rotationSpeed + addRotSpeed;
                float frot = Mathf.Sign(deltaF) * totalRotSpeed * Time.deltaTime * bc.VisualsTimeFactor;
                // The last bit of the turn is clamped to the remaining angle so the heading does
                // not overshoot and swing back and forth.
                if (Mathf.Abs(deltaF) < Mathf.Abs(frot))
                    frot = deltaF;

                if (charState != "run") {

                    charState = "run";
                }
                log.AppendFormat("followPath turn/run {0}: DeltaF is {1}, charstate is {2}\n", Time.frameCount, deltaF, charState);
                transform.Rotate(Vector3.up, frot);
            }
        }
        if (charState == "run") {
            // Distance on the ground plane between the body and dest in world units, found by
            // scaling tile coordinates by TILE_SIZE.
            Vector2 remdist = new Vector2((float)dest.X * TacticalMap.TILE_SIZE, (float)dest.Y * TacticalMap.TILE_SIZE)
                - new Vector2(transform.localPosition.x, transform.localPosition.z);
            float remdistm = remdist.magnitude;
            float mod = 1;
            // If the distance did not shrink since the last step, the body is probably circling
            // the tile, so the turn rate rises by 5 degrees per second for each such step.
            if (lastDist != 0 && lastDist <= remdistm && IsFastVisualSpeed == false) {
                addRotSpeed += 5;
            }
            lastDist = remdistm;
            //if we reach the tile before the last one, act as it we reached it.
            if (pathToFollow.Count > 1 && remdistm < 0.7f) {
                // Drop the reached tile and aim at the next, so the character moves on without
                // slowing down at each corner.
                pathToFollow.RemoveAt(0);
                dest = pathToFollow[0].LocationStraight;
            }

            // if we're really close to the end, set our position exactly to the tile, 
            // and also reduce the speed near the end        
            if (pathToFollow.Count <= 1 && remdistm < 1f) {
                // The model position is set to the goal tile as soon as the body is within 1 unit
                // of it.
                data.position = pathToFollow[0].LocationStraight;
                // At fast visual speed the animator Speed falls with the remaining distance, so
                // 0.5 units left gives Speed 0.5.
                if (IsFastVisualSpeed)
                    mod = remdistm;
                else
                    mod = 1;

                // Within 0.2 units the move is over: state and path are cleared before
                // VisualMoveDone, which also snaps the body to LastPathGoal.
                if (remdistm < 0.2f) {
                    charState = "none";
                    pathToFollow = null;
                    VisualMoveDone(escapeWhenArrived, this);
                    mod = 0;
                    anim.SetFloat("Speed", 0f);
                }
            }

            // When skipping, the body jumps to dest each step and the animator Speed is not set
            // here.
            if (SkipMoveToTile) {
                // Immediately set position to next path tile, 
                // when visual speed up is greater than 2.
                transform.localPosition = new Vector3((float)dest.X * TacticalMap.TILE_SIZE, transform.localPosition.y,
                    (float)dest.Y * TacticalMap.TILE_SIZE);

            } else {
                anim.SetFloat("Speed", mod);
                if (customMoveSpeed > 0) {
                    // Faster Mecanim Animation for this character
                    float charmoodSpeed = anim.GetFloat("CustomSpeed");

                    // sets the direction.. since that is constant..  
                    Vector3 fwd = transform.TransformDirection(Vector3.forward);

                    // ...lets just travel forward
                    cc.SimpleMove(fwd * mod * customMoveSpeed * charmoodSpeed * bc.VisualsTimeFactor);
                }
            }
        }
    }

    /// <summary>
    /// Sets LookAt rotation to the current entity. Gets angle from <see cref="facingToDestination"/> method,
    /// and does a transform rotation to face towards the destination.
    /// <param name="lookatDest">Tile Position to lookat.</param>
    /// </summary>
    private void SetLookatRotation(Point lookatDest)
    {
        // Rotating by the signed angle from facingToDestination turns the body to face the tile in
        // a single step.
        if (lookatDest != null)
        {
            float deltaF = facingToDestination(lookatDest);
            transform.Rotate(Vector3.up, deltaF);
        }
    }

    /// <summary>
    /// Only changes the state when the character is idle-like, so it cannot break into a running
    /// move, turn or attack; the idle break timer is restarted in any case.
    /// </summary>
    public void setState(string which = "target") {
        nextIdleBreak = idlemindelay + UnityEngine.Random.value * idlevardelay;
        if (charState == "none" || charState == "current" || charState == "target") {
            charState = which;
        }
    }

    /// <summary>
    /// Starts a turn towards poi with an extra delta angle. From an idle-like state it reports the
    /// turn as done at once when within 2 degrees, otherwise it stores dest and delta and enters
    /// "turn", which FixedUpdate finishes through handleTurning.
    /// </summary>
    public void turnTowards(Point poi, float delta = 0) {
        if (charState == "none" || charState == "current" || charState == "target") {

            // At factor 4 or more the body is snapped first, so the check below usually finds
            // almost no angle left and reports done at once.
            if (VisualTimeFactor >= 4) {
                // Set LookAt rotation directly, turn animation will not be shown.
                SetLookatRotation(poi);
            }
            nextIdleBreak = idlemindelay + UnityEngine.Random.value * idlevardelay;
            float deltaF = facingToDestination(poi) + delta;
            if (Mathf.Abs(deltaF) < 2) {
                VisualTurnDone(this);
            } else {
                dest = poi;
                tempDelta = delta;
                charState = "turn";
            }
        }
    }

    /// <summary>
    /// Starts a melee attack: resets the three event flags, picks attack variant 1 or 2 (the upper
    /// bound of the integer Range is excluded) and goes to "attackRun".
    /// </summary>
    private void handleAttackGo()
    {
        eventWasInAttack = false;
        eventHitDone = false;
        eventBlockDone = false;
        anim.SetInteger("Attack", UnityEngine.Random.Range(1, 3));
        charState = "attackRun";

        // Above factor 8 the attack is ended at once and reported as done without playing it.
        if (VisualTimeFactor > 8) {
            // If play speed is to much greater 8 (Autobattle/Fastmoves) abort attack animation directly
            AbortAttackRun();
        } else {
            StartCoroutine(dirtyhackResetAttack());
        }
    }

    /// <summary>
    /// Timeout for a melee attack run: waits numLoops + 1 times 0.125 s, about 10.1 s at normal
    /// speed or 0.25 s at fast visual speed, ends early once the state has left "attackRun", then
    /// calls AbortAttackRun.
    /// </summary>
    private IEnumerator dirtyhackResetAttack()
    {
        int numLoops = 1;
        if (IsFastVisualSpeed == false) {
            numLoops = 80;
        }

        for (int i = numLoops; i >= 0; --i)
        {
            yield return new WaitForSeconds(0.125f);
            if (charState != "attackRun")
            {
                break;
            }
        }

        AbortAttackRun();
    }

    /// <summary>
    /// Only acts while still in "attackRun", so a timeout after the attack has already finished
    /// does nothing.
    /// </summary>
    private void AbortAttackRun()
    {
        if (charState == "attackRun") {
            charState = "none";
            anim.SetInteger("Attack", 0);
            anim.SetFloat("Speed", 0);
            anim.SetFloat("Direction", 0);
            anim.SetBool("doTurn", false);
            VisualMoveDone(false);
            divertAttack = false;
        }
    }

    /// <summary>
    /// Watches the animator during a melee attack run: once inside an attack state it clears the
    /// Attack trigger, and it reports hit and block when the clip's AttackHit and AttackBlock
    /// curves pass 0.9. The run ends when the animator is back in idle after all three events.
    /// </summary>
    private void handleAttackRun()
    {
        AnimatorStateInfo a = anim.GetCurrentAnimatorStateInfo(0);

        if (a.nameHash == attack1 ||
            a.nameHash == attack2 ||
            a.nameHash == shoot) {
            // This will only run at least one time inside an Attack Animation.
            eventWasInAttack = true;

            int curAttack = anim.GetInteger("Attack");
            // Attack is still non-zero only on the first step inside the attack state; clearing it
            // here keeps the attack from starting again. Value 3 belongs to the shoot attack,
            // which has no attack sound here.
            if (curAttack != 0) {
                if (curAttack != 3) {
                    playsound("attack");
                }

                anim.SetInteger("Attack", 0);
                // Fix Rotation issue after attack (Only a little)
                anim.SetFloat("Direction", 0);
                VisualAttackStarted();
            }

            // Each event is reported once per attack; the flags stop later steps from reporting it
            // again.
            if (eventHitDone == false && anim.GetFloat("AttackHit") > 0.9f) {
                VisualGetHit();
                eventHitDone = true;
            }

            if (eventBlockDone == false && anim.GetFloat("AttackBlock") > 0.9f) {
                VisualBlock();
                eventBlockDone = true;
            }
        }

        // Back in IDLE Action - AND 
        // After an Attack Animation. (eventWasInAttack is true)
        if (eventWasInAttack &&
            eventHitDone &&
            eventBlockDone &&
            a.nameHash == idleState) {
            
            charState = "none";
            anim.SetInteger("Attack", 0);
            VisualMoveDone(false);
            divertAttack = false;
        }
    }

    /// <summary>
    /// Starts a spell: on success takes the spell's effect and cast animation id, on failure the
    /// "failed" effect with cast id 1, attaches the effect to the right hand unless it is a placed
    /// effect, and moves on to "attackEffect".
    /// </summary>
    private void handleAttackCast() {
        int castId = 1;  // 1 -> Normal Cast Animation

        if (attackSuccess) {
            attackEffect = BattleEffectManager.getEffect(castingSpell.visual);
            attackEffect.transform.parent = effectSpawnParent;
            castId = castingSpell.anim;
        } else {
            attackEffect = BattleEffectManager.getEffect("failed");
            castId = 1;
        }

        effcont = attackEffect.GetComponent<EffectControl>();
        effectOrigin = anim.GetBoneTransform(HumanBodyBones.RightHand);
        if (effcont is PlacedEffectControl) { //making the effect itself hidden is handled by the placedeffectcontrol itself in that case
            attackEffect.SetActive(false);
        } else {
            attackEffect.transform.position = effectOrigin.position;
            attackEffect.transform.parent = effectOrigin;
        }
        // Random.Range(0, 4) yields 0 to 3, so the follow camera starts on one successful normal
        // cast in four.
        if (attackSuccess && castId == 1 && UnityEngine.Random.Range(0, 4) == 0) //cast always uses the casters eye cam
            bc.ActivateFollowCam(attackEffect.transform);

        log.AppendFormat("handleAttackCast {0}: setting cast to {1}\n", Time.frameCount, castId);
        anim.SetInteger("cast", castId);
        anim.SetBool("doTurn", false);
        anim.SetFloat("Direction", 0);
        charState = "attackEffect";
    }

    /// <summary>
    /// Starts a shot: the arrow effect starts at a child tagged "missile", if one exists, or else
    /// at the right hand (humanoids) or the character root (other rigs), and the animator gets
    /// Attack 3.
    /// </summary>
    private void handleAttackShoot() {
        attackEffect = BattleEffectManager.getEffect("arrow");
        effcont = attackEffect.GetComponent<EffectControl>();

        GameObject go = null;
        if (anim.isHuman) {
            go = MCP.findTagInChildren(anim.GetBoneTransform(HumanBodyBones.RightHand), "missile");
            if (go == null) {
                effectOrigin = anim.GetBoneTransform(HumanBodyBones.RightHand);
            } else {
                effectOrigin = go.transform;
            }
        } else {
            go = MCP.findTagInChildren(this.transform, "missile");
            if (go == null) {
                go = this.gameObject;
            }
            effectOrigin = go.transform;
        }
        attackEffect.transform.position = effectOrigin.position;
        attackEffect.transform.rotation = effectOrigin.rotation;

        // Follow camera on one successful shot in four.
        if (attackSuccess && UnityEngine.Random.Range(0, 4) == 0)
            bc.ActivateFollowCam(attackEffect.transform);

        log.AppendFormat("handleAttackShoot {0}: setting Attack to 3\n", Time.frameCount);
        anim.SetInteger("Attack", 3);
        anim.SetBool("doTurn", false);
        anim.SetFloat("Direction", 0);
        charState = "attackEffect";
    }

    /// <summary>
    /// Waits for the projectile release in the cast or shoot animation, starts the effect towards
    /// the controller's target, and aborts the attack when speed-up is high, the target is missing
    /// or the effect is gone while the animator is idle. In the normal case the attack is reported
    /// done by the effect's own callbacks.
    /// </summary>
    private void handleAttackEffect()
    {
        bool doesAbortAnim = false; // Is set to true, when our effect got partially lost.
        if (VisualTimeFactor >= 4) {
            // Effect Animation will lost control because of the speed-up factor.
            doesAbortAnim = true;
        }

        if (effcont != null && !doesAbortAnim) {
            // The projectileFly curve above 0.9 marks the release; the isActive check keeps the
            // effect from being started twice.
            if (!effcont.isActive && anim.GetFloat("projectileFly") > 0.9f) {
                if (attackSuccess) {
                    effcont.transform.parent = effectSpawnParent;
                }
                Transform t = bc.targetTransform;

                if (attackType == "missile") {
                    audio.PlayOneShot(bc.GetAudioClip(BattleGeneralAudio.RANGEDFLY));
                }

                if (attackType == "missile" && !attackSuccess) {
                    bc.handleRangedFail();
                    if (t != null) {
                        // A missed missile is aimed half a unit to the target's left, in the
                        // target's own frame, so it flies past.
                        effcont.StartEffect(t.position + t.rotation * (Vector3.left * 0.5f), this, bc.VisualsTimeFactor);
                    } else
                    {
                        doesAbortAnim = true;
                    }
                } else {
                    if (attackType == "magic" && !attackSuccess) {
                        audio.PlayOneShot(bc.GetAudioClip(BattleGeneralAudio.MAGICFAIL));
                        ui.communicateMessage(LanveLio.Loca("fighttxt_spellfail"));
                    }
                    if (t != null) {
                        // Hits and all spells use the effect's own offset from the target.
                        effcont.StartEffect(t.position + t.rotation * effcont.effOffset, this, bc.VisualsTimeFactor);
                    } else
                    {
                        doesAbortAnim = true;
                    }
                }

                // Clear the animation parameters so the cast or shot does not repeat while the
                // effect is flying.
                anim.SetInteger("Attack", 0);
                anim.SetInteger("cast", 0);
                anim.SetFloat("Direction", 0);
                anim.SetBool("doTurn", false);
            } else if (!effcont.isActive) {
                //update the arrow location until fly is finished (hand turns/moves after shot)
                attackEffect.transform.position = effectOrigin.position;
            }
        } else {
            if (anim.GetCurrentAnimatorStateInfo(0).nameHash == idleState) {
                // When our current animator state is idle, our effect is lost completely.
                doesAbortAnim = true;
            }
        }

        // Reset the animator to idle and report the move done, so the controller does not wait for
        // an effect that will not report back.
        if (doesAbortAnim) {
            anim.SetInteger("cast", 0);
            anim.SetInteger("Attack", 0);
            anim.SetFloat("Direction", 0);
            anim.SetBool("doTurn", false);
            anim.SetFloat("Speed", 0);

            charState = "none";
            VisualMoveDone(false);
        }
    }

    /// <summary>
    /// Runs once per FixedUpdate while charState starts with "attack"; states without a case here
    /// do nothing.
    /// </summary>
    private void handleAttack() {
        switch (charState) {
            case "attackGo":
                handleAttackGo();
                break;
            case "attackRun":
                handleAttackRun();
                break;
            case "attackShoot":  // Used by Animation and Mecanim Animator
                handleAttackShoot();
                break;
            case "attackCast":    // Used by Mecanim Anims
                handleAttackCast();
                break;
            case "attackEffect":
                handleAttackEffect();
                break;
        }
    }

    /// <summary>
    /// Called by an effect when it reaches the target; effects that are not this attack's current
    /// one are ignored, and the target reacts only when the attack succeeded.
    /// </summary>
    public void effectImpact(EffectControl sec) {
        if (effcont == sec) {
            if (attackSuccess)
                VisualGetHit();
            anim.SetInteger("cast", 0);
            anim.SetInteger("Attack", 0);
        }
    }

    /// <summary>
    /// Drops this character's references once its own effect has finished, which also lets
    /// handleAttackEffect see the effect as gone.
    /// </summary>
    public void effectDone(EffectControl sec) {
        if (effcont == sec) {
            effcont = null;
            attackEffect = null;
        }
    }

    /// <summary>
    /// Per physics step: clears finished hit triggers, then runs exactly one branch in order: path
    /// following, attack, turn, turn done, idle break countdown or idle break start. After that it
    /// pulls a drifted idle body back onto its tile and applies the animator speed.
    /// </summary>
    private void FixedUpdate()
    {
        AnimatorStateInfo animatorStateInfo = anim.GetCurrentAnimatorStateInfo(0);

        //check if we're in "dying"-state
        if (animatorStateInfo.IsName("GetHit.death"))
        {
            anim.SetInteger("GetHit", 0);
            return;
        }
        
        foreach (int hitstate in BattleCharBehaviour.hitstates)
        {
            if (animatorStateInfo.nameHash == hitstate)
            {
                anim.SetInteger("GetHit", 0);
                break;
            }
        }

        // Speed is reset to 1 each step and raised to the time factor only in the branches that
        // play movement, turns or attacks.
        MecanimSpeed = 1;   // Reset Animator Speed to normal Speed
        anim.applyRootMotion = SkipMoveToTile ? false : InitialRootMotion;   // Update Root motion
        // Check whether Character should follow path
        if (pathToFollow != null && !LastPathGoalReached)
        {
            // Mecanim Speed
            MecanimSpeed = VisualTimeFactor;
            // A pending path takes priority over every other state.
            followPath();
        } else if (charState.Length >= 6 && charState.Substring(0, 6) == "attack")
        {
            // Mecanim Speed
            MecanimSpeed = VisualTimeFactor;
            if (lastcharstate != charState) {
                log.AppendFormat("Update {0}: handling Attack {1}\n", Time.frameCount, charState);
                lastcharstate = charState;
            }
            handleAttack();
        } else if (charState == "turn")
        {
            MecanimSpeed = VisualTimeFactor;   // Mecanim Speed
            handleTurning("turnDone");
        } else if (charState == "turnDone")
        {
            charState = "none";
            log.AppendFormat("Update {0}: Reporting TurnDone\n", Time.frameCount);
            VisualTurnDone(this);
        } else if (charState == "none" && anim.GetBool("IdleBreak") == false)
        {
            nextIdleBreak -= Time.deltaTime;
            if (nextIdleBreak <= 0)
            {
                anim.SetBool("IdleBreak", true);
            }
        } else if (anim.GetBool("IdleBreak") && animatorStateInfo.IsName("Base Layer.idlebreak"))
        {
            // Clearing the flag once the idlebreak state is entered plays it once and draws a new
            // delay of 30 to 60 seconds.
            anim.SetBool("IdleBreak", false);
            nextIdleBreak = idlemindelay + (float)UnityEngine.Random.value * idlevardelay;
            if (audioset.idlebreak)
            {
                audio.PlayOneShot(audioset.idlebreak);
            }
        }
        // Position crooked Tile Positions to Tile.
        if (data != null)
        {
            if (charState.Contains("attack") ||
                charState.Contains("turn") ||
                charState.Contains("rotate") ||
                charState == "none" ||
                charState == "current")
            {
                if (pathToFollow == null)
                {
                    // Offset on the ground plane between the body and the model's tile, in world
                    // units.
                    Vector3 vec = new Vector3(this.transform.localPosition.x - data.position.X * TacticalMap.TILE_SIZE,
                                              0,
                                              this.transform.localPosition.z - data.position.Y * TacticalMap.TILE_SIZE);
                    if (vec.sqrMagnitude > 0.001f)
                    {
                        if (SkipMoveToTile) {
                            // Immediately set position to Tile Location
                            transform.localPosition = new Vector3((float)data.position.X * TacticalMap.TILE_SIZE, transform.localPosition.y,
                                (float)data.position.Y * TacticalMap.TILE_SIZE);
                        } else {
                            // Each step removes twice the step time as a fraction of the offset:
                            // at 0.02 s that is 4 percent, so the body eases in until the squared
                            // offset is under 0.001, about 0.03 units.
                            this.transform.localPosition -= (vec * Time.deltaTime * 2f);
                        }
                    }
                }
            }
        }

        UpdateAnimationSpeed(MecanimSpeed);
    }

    /// <summary>
    /// Only writes the Animator speed when it changes.
    /// </summary>
    void UpdateAnimationSpeed(float newSpeed)
    {
        if (anim.speed != newSpeed)
        {
            anim.speed = newSpeed;
        }
    }

    //-----------------------------------external commands

    public void attackMelee(bool isblocked = false) {
        divertAttack = isblocked;
        charState = "attackGo";
        attackType = "melee";
    }

    public void attackRanged(string result) {

        charState = "attackShoot";
        attackType = "missile";
        // Any result other than "miss" counts as a hit.
        attackSuccess = result != "miss";
    }

    /// <summary>
    /// An unknown spell id is logged and the command is dropped without changing state, so the
    /// character stays as it was.
    /// </summary>
    public void attackCast(string spellid, string result) {
        try {
            castingSpell = SkillDefinition.magicskills[spellid];
        } catch (Exception e) {
            Debug.Log("error finding Spell " + spellid + " in MagicSkills: " + e.ToString());
            return;
        }

        if (IsFastVisualSpeed == false) {
            // The voice-over is skipped at fast visual speed; the second argument is true only for
            // a player character whose gender is Gender.w, and false for every NPC.
            VoiceoverSoundControl.i.HandleVOSpell(castingSpell.langid, !data.isnpc ? ((PlayerCharacter)(data.chara)).geschlecht == Gender.w : false);
        }
        
        attackSuccess = result != "miss";
        charState = "attackCast";
        attackType = "magic";
    }

    /// <summary>
    /// Write-only: a change switches the constant highlight to the "current" colour or off; setting
    /// the same value again does nothing.
    /// </summary>
    public bool iscurrent {
        set {
            if (_iscurrent != value) {
                _iscurrent = value;
                if (ho != null) {
                    if (_iscurrent) {
                        ho.ConstantOn(colcurrent);
                    } else {
                        ho.ConstantOff();
                    }
                }
            }
        }
    }
    /// <summary>
    /// Hover highlight in the fly-over colour; switching it off falls back to the "current" colour
    /// if the character is current.
    /// </summary>
    public bool highlight {
        set {
            if (_isflyover != value) {
                _isflyover = value;
                if (ho != null) {
                    if (_isflyover) {
                        ho.ConstantOn(colflyover);
                    } else
                        if (_iscurrent)
                        ho.ConstantOn(colcurrent);
                    else
                        ho.ConstantOff();
                }
            }
        }
    }
    /// <summary>
    /// Same as highlight but with the target colour, and it shares the same flag.
    /// </summary>
    public bool highlight_target {
        set {
            if (_isflyover != value) {
                _isflyover = value;
                if (ho != null) {
                    if (_isflyover) {
                        ho.ConstantOn(coltarget);
                    } else
                        if (_iscurrent)
                        ho.ConstantOn(colcurrent);
                    else
                        ho.ConstantOff();
                }
            }
        }
    }

    /// <summary>
    /// Returns the signed yaw in degrees to pass to Rotate to face dest, with facingDelta and
    /// tempDelta added. The from-to rotation between the vector from dest to the body and the
    /// reversed forward gives a yaw of 0 to 360, folded to about -180 to 180: 90 becomes -90 and
    /// 270 becomes 90.
    /// </summary>
    private float facingToDestination(Point dest) {
        Vector3 desiredForward = transform.localRotation * Vector3.forward * -1;
        Vector3 towards = transform.localPosition -
            new Vector3((float)dest.X * TacticalMap.TILE_SIZE, transform.localPosition.y, (float)dest.Y * TacticalMap.TILE_SIZE);
        Quaternion q = Quaternion.identity;
        q.SetFromToRotation(towards, desiredForward);

        float deltaF = q.eulerAngles.y + facingDelta + tempDelta;
        if (deltaF < 180)
            return -deltaF;
        else
            return 360 - deltaF;
    }

    /// <summary>
    /// Builds a list of the assigned clip variants for the reaction and plays one at random; parry
    /// and attack fall back to the controller's general clip, and any other reaction with no clip
    /// only logs a warning.
    /// </summary>
    private void playsound(string which) {
        List<AudioClip> lst = new List<AudioClip>();

        switch (which) {
            case "dead":
                if (audioset.die)
                    lst.Add(audioset.die);
                if (audioset.die2)
                    lst.Add(audioset.die2);
                if (audioset.die3)
                    lst.Add(audioset.die3);
                break;
            case "gethit":
                if (audioset.gethit)
                    lst.Add(audioset.gethit);
                if (audioset.gethit2)
                    lst.Add(audioset.gethit2);
                if (audioset.gethit3)
                    lst.Add(audioset.gethit3);
                break;
            case "parry":
                if (audioset.parry)
                    lst.Add(audioset.parry);
                if (audioset.parry2)
                    lst.Add(audioset.parry2);
                if (audioset.parry3)
                    lst.Add(audioset.parry3);
                break;
            case "attack":
                if (audioset.attack)
                    lst.Add(audioset.attack);
                if (audioset.attack2)
                    lst.Add(audioset.attack2);
                if (audioset.attack3)
                    lst.Add(audioset.attack3);
                break;
        }

        if (lst.Count == 0) {
            if (which == "parry")
                lst.Add(bc.GetAudioClip(BattleGeneralAudio.PARRY));
            else if (which == "attack")
                lst.Add(bc.GetAudioClip(BattleGeneralAudio.ATTACK));
            else {
                Debug.LogWarning("No Sound for " + which + " of " + gameObject.name + " defined, and no default available");
                return;
            }
        }

        // The upper bound of the integer Range is excluded, so each listed clip has the same
        // chance.
        audio.PlayOneShot(lst[UnityEngine.Random.Range(0, lst.Count)]);
    }

    /// <summary>
    /// Hides the body after the delay instead of destroying it.
    /// </summary>
    private IEnumerator removeBody(float delay) {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Plays a hit reaction. A grounded hit is a death: GetHit becomes 1 unless it is already 1 or
    /// 3, collision and hover are turned off and the state becomes "dead". With a battledisappear
    /// effect the body hides after that value divided by the time factor (4 at factor 2 gives 2 s),
    /// with no sound or particle.
    /// </summary>
    public void playGetHit(int gethit, bool grounded = false, bool useparticle = true) {
        anim.SetInteger("GetHit", gethit);
        anim.SetInteger("grounded", grounded ? 1 : 0);

        if (grounded) {
            if (gethit != 1 && gethit != 3)
                anim.SetInteger("GetHit", 1);
            
            cc.enabled = false;
            bc.OnCharacterHover(this, false);
            charState = "dead";
            if (data.chara.getEffect("battledisappear") > 0) {
                StartCoroutine(removeBody(data.chara.getEffect("battledisappear") / bc.VisualsTimeFactor));
                return;
            }
        }

        // Sound follows the outcome: death sound when dead, parry sound for GetHit 2, hit sound
        // otherwise.
        if (charState == "dead")
            playsound("dead");
        else if (gethit == 2)
            playsound("parry");
        else
            playsound("gethit");

        //add particle
        if (!useparticle)
            return;
        // GetHit 1 or 3 spawns blood, large blood on death, at once; other values spawn sparks
        // higher up after 0.3 s.
        if (gethit == 1 || gethit == 3) {
            if (grounded == false) {
                particle = Resources.Load("battle/particle/BloodEffect") as GameObject;
            } else {
                particle = Resources.Load("battle/particle/LargeBloodEffect") as GameObject;
            }
            particleOffset = new Vector3(0, 1.0f, 0.3f);
            particleDelay = 0;
        } else {
            //instantiate sparks
            particle = Resources.Load("battle/particle/Sparks") as GameObject;
            particleOffset = new Vector3(0, 1.30f, 0.5f);
            particleDelay = 0.3f;                
        }
        
        StartCoroutine(InstantiateParticle());
    }

    /// <summary>
    /// Spawns the particle chosen by playGetHit under the effect parent at the body's world
    /// position plus the offset, after the optional delay.
    /// </summary>
    private IEnumerator InstantiateParticle()
    {
        if (particleDelay > 0)
        {
            yield return new WaitForSeconds(particleDelay);
        }
        GameObject go = (GameObject)UnityEngine.Object.Instantiate(particle);
        go.transform.parent = effectSpawnParent;
        go.transform.position = this.transform.position + particleOffset;
        go.transform.rotation = Quaternion.identity;
    }

    /// <summary>
    /// Each facing step is 45 degrees, so facing value 2 gives 90.
    /// </summary>
    public float facingToAngle(FaceDir fd) {
        int res = (int)fd * 45;
        return (float)res;
    }

    public FaceDir angleToFacing(float angle) {        
        float dist = 360;
        int ff = -1;
        float relativeAngle = transform.localRotation.eulerAngles.y - facingDelta;
        if (relativeAngle < 0) {
            relativeAngle += 360;
        }

        for (int i = 0; i <= 8; i++) {
            float d = Mathf.Abs((float)(i * 45) - relativeAngle);
            if (d < dist) {
                dist = d;
                ff = i;
            }
        }
        return ((FaceDir)ff);
    }

    /// <summary>
    /// Turns the body to the model's facing, keeping the x and z Euler angles; facingDelta is added
    /// so model and visual stay aligned.
    /// </summary>
    public void syncFacing() {
        Quaternion q = transform.localRotation;
        Vector3 v = q.eulerAngles;
        v.y = this.facingToAngle(data.facing) + this.facingDelta;
        q.eulerAngles = v;
        transform.localRotation = q;
    }

    /// <summary>
    /// Starts a move along p; FixedUpdate runs it through followPath. It records the goal tile for
    /// the end-of-action snap and restarts a 20 second timeout.
    /// </summary>
    public void setFollowPath(List<Tile> p, bool doescape = false) {

        // Set position to final path position on very high speed (autobattle, fast visuals)
        if (VisualTimeFactor > 8 && p != null && p.Count > 0) {
            List<Tile> newTiles = new List<Tile>();
            newTiles.Add(p[p.Count - 1]);
            p = newTiles;
        }

        pathToFollow = p;
        escapeWhenArrived = doescape;

        LastPathGoalReached = false;
        // Set LastPathGoal only if pathToFollow is valid. We need this for CHARAKTER POSITION - SANIFY CHECKS - below.
        if (p != null && p.Count > 0)
        {
            // Last tile of the path, used by OnActionFinished and ResetCharacterPosition to snap
            // the body.
            LastPathGoal = p[p.Count - 1];
        } else
        {
            LastPathGoal = null;
        }

        StopCharacterResetCoroutine();
        // Started by name because StopCoroutine with a string only stops coroutines that were
        // started with that same string.
        StartCoroutine("ResetCharacterPosition", 20.0f);
    }

    private void StopCharacterResetCoroutine()
    {
        StopCoroutine("ResetCharacterPosition");
    }

    /// <summary>
    /// Force a character reset to their TargetTile. Will be invoked when the character is hanging in motion.
    /// </summary>
    /// <param name="delayTime"></param>
    /// <returns></returns>
    private IEnumerator ResetCharacterPosition(float delayTime)
    {
        yield return new WaitForSeconds(delayTime);
        // Snaps the body to the goal only if no action has reported finished within the delay.
        if (!LastPathGoalReached)
        {
            // Character seems to hang in position. Call Code which is executed when an action (move/turn/attack)
            // should automatically finish.
            SetCharacterPosToTile(LastPathGoal);
            Debug.LogWarning("ResetCharacterPosition(delayTime: " + delayTime + ", targetTile: " + LastPathGoal + ") " +
                "- Character seems to hang. Emergency Reset!");
        }
    }

    /// <summary>
    /// Input callbacks; each one forwards to the battle controller.
    /// </summary>
    public void OnHover(bool isIn) {
        bc.OnCharacterHover(this, isIn);
    }

    public void OnClick() {
        bc.OnCharacterClick(this);
    }

    void OnDrag(Vector2 delta) {
        bc.ForwardBAV("Drag", delta);
    }
    /// <summary>
    /// Only the release of a press ends a drag.
    /// </summary>
    void OnPress(bool isDown) {
        if (!isDown)
            bc.ForwardBAV("DragEnd", Vector2.zero);
    }
    void OnScroll(float delta) {
        bc.ForwardBAV("Scroll", new Vector2(delta, 0.0f));
    }

    public void setVisChar(string res) {
        vischar = res;
    }

    /// <summary>
    /// Sets up visible equipment: player characters get their stored setup plus inventory weapon
    /// and shield; NPCs get a generated look and a weapon for their attack type.
    /// </summary>
    public void setEquipment()
    {
        this.TryFetchBattleAccessory();

        if (!data.isnpc) {
            PlayerCharacter pc = (PlayerCharacter)data.chara;
            Item weapon = pc.inventory["weapon"];
            Item shield = pc.inventory["shield"];

            Debug.Log("Charsetup " + pc.shortname + ": " + pc.charsetup);
            // Passed by ref, so the accessory can write the setup back into the player character.
            bca.setHero(ref ((PlayerCharacter)data.chara).charsetup, weapon, shield);
        } else {
            bca.generateWithSanity();
            setNPCWeapon();
        }
    }

    public void UpdatePlayerCharacterWeapon() {
        if (!data.isnpc) {
            PlayerCharacter pc = (PlayerCharacter)data.chara;
            Item weapon = pc.inventory["weapon"];
            bca.SetWeapon(weapon);
        }
    }

    /// <summary>
    /// Chooses a display weapon from the NPC's current attack type with a random variation of 0 to
    /// 99; other types get a random item from the six listed classes.
    /// </summary>
    public void setNPCWeapon() {
        this.TryFetchBattleAccessory();

        int variation = UnityEngine.Random.Range(0, 100);

        if (data.npc.currentWeapon == cAttackType.unarmed) {
            bca.unsetWeapon(true);
        } else if (data.npc.currentWeapon == cAttackType.ranged) {
            bca.setItemDispclass(ItemClass.schusswaffen, bca.rightHand, variation);
        } else if (data.npc.currentWeapon == cAttackType.throwing) {
            bca.setItemDispclass(ItemClass.wurfwaffen, bca.rightHand, variation);
        } else if (data.npc.currentWeapon == cAttackType.magic) {
            bca.setItemDispclass(ItemClass.zauberstaebe, bca.rightHand, variation);
        } else {
            ItemClass[] options = {ItemClass.aexte, ItemClass.hiebwaffen, ItemClass.stichwaffen,
                                  ItemClass.schwerter, ItemClass.speere, ItemClass.zweihaender};

            bca.setItemDispclass(options[UnityEngine.Random.Range(0, options.Length)], bca.rightHand, variation);
        }
    }

    /// <summary>
    /// Plays a named effect on this character, placed at the body position plus the effect's own
    /// offset and running at the current visual speed.
    /// </summary>
    public void playEffect(string which) {

        GameObject go = BattleEffectManager.getEffect(which);
        EffectControl ec = go.GetComponent<EffectControl>();
        go.transform.parent = effectSpawnParent;
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        ec.StartEffect(this.transform.position + ec.effOffset, this, bc.VisualsTimeFactor);
    }

    public void SetPreviousAttack(BattleAttackInfo battleAttackInfo)
    {
        PreviousAttack = battleAttackInfo;
    }

    public override string ToString()
    {
        // Before Initialize there is no data, so the default text is used.
        if (data == null)
        {
            return base.ToString();
        }

        return "BattleCharBehaviour, cname: " + data.cname;
    }

    // Event Method defined in battleidle.anim:
    /// <summary>
    /// Event Method, will be called at the end of the idle animation. Broadcasted via Animation Event.
    /// </summary>
    public void OnBattleIdleAnimEnd()
    {
        if (bc == null)
        {
            return;
        }

        // Fallback when idle ends while the controller still waits on this attacker or target: the
        // turn is reported done again.
        if (bc.IsCurrentAttacker(this) && !bc.IsAttackerReady)
        {
            Debug.LogWarning("OnBattleIdleAnimEnd() - IsAttacker - bc.VisualTurnDone(this)");
            VisualTurnDone(this);
        }

        if (bc.IsCurrentTarget(this) && !bc.IsDefenderReady)
        {
            Debug.LogWarning("OnBattleIdleAnimEnd() - IsTarget - bc.VisualTurnDone(this)");
            VisualTurnDone(this);
        }
    }


    /// <summary>
    /// Per-character trace of state changes, written with Time.frameCount and printed by
    /// DumpBattlecharLog.
    /// </summary>
    private StringBuilder log;

    public void DumpBattlecharLog()
    {
        Debug.Log("BattleChar log " + data.cname + ", " + name + ":\n" + log.ToString());
    }

    public void ClearBattlecharLog()
    {
        // Removing the whole length empties the trace and keeps its buffer.
        log.Remove(0, log.Length);
    }

    /// <summary>
    /// Per-attack flags set by handleAttackRun and reset by handleAttackGo; the run ends only once
    /// all three are true and the animator is idle again.
    /// </summary>
    bool eventHitDone = false;
    bool eventBlockDone = false;
    bool eventWasInAttack = false;

    /// <summary>
    /// Parent for spawned effects and particles; given to Initialize.
    /// </summary>
    Transform effectSpawnParent;

    /// <summary>
    /// If a path is still pending, stops the timeout, marks the goal reached and snaps the body to
    /// the goal tile, so any finished action ends an unfinished move.
    /// </summary>
    private void OnActionFinished()
    {
        if (!LastPathGoalReached)
        {
            Debug.LogWarning("OnActionFinished Setting Position to End");
            StopCharacterResetCoroutine();

            LastPathGoalReached = true;
            SetCharacterPosToTile(LastPathGoal);
        }
    }

    /// <summary>
    /// Moves the body to the tile keeping its height and resets the movement and attack parameters;
    /// a null tile does nothing.
    /// </summary>
    private void SetCharacterPosToTile (Tile tile)
    {
        if (tile != null)
        {
            transform.localPosition = new Vector3((float)tile.X * TacticalMap.TILE_SIZE, transform.localPosition.y,
                (float)tile.Y * TacticalMap.TILE_SIZE);

            anim.SetInteger("cast", 0);
            anim.SetInteger("Attack", 0);
            anim.SetFloat("Direction", 0);
            anim.SetBool("doTurn", false);
            anim.SetFloat("Speed", 0);
        }
    }

    /// <summary>
    /// Each Visual* wrapper calls OnActionFinished before reporting to the controller, so the body
    /// stands on its goal tile when the controller goes on.
    /// </summary>
    private void VisualMoveDone(bool escapeWhenArrived = false, BattleCharBehaviour who = null)
    {
        OnActionFinished();
        bc.VisualMoveDone(escapeWhenArrived, who);
    }

    private void VisualTurnDone(BattleCharBehaviour who)
    {
        OnActionFinished();
        bc.VisualTurnDone(who);
    }

    private void VisualAttackStarted()
    {
        OnActionFinished();
        bc.VisualAttackStarted();
    }

    private void VisualGetHit()
    {
        OnActionFinished();
        bc.VisualGetHit();
    }

    private void VisualBlock()
    {
        OnActionFinished();
        bc.VisualBlock();
    }
}
