/*
 * Runs a turn-based battle scene in Unity. It sets up the arena and the shared BattleState, turns
 * player clicks into moves, attacks and spells, drives AI turns, and tears the scene down with
 * rewards or defeat handling. Control loops through stateHandling, which either unlocks input for
 * a player character or starts an AI coroutine. Each action then waits for the visual characters
 * to call back through VisualTurnDone, VisualAttackStarted, VisualBlock, VisualGetHit and
 * VisualMoveDone, before advanceIni moves the initiative queue and stateHandling runs again. The
 * exchange's actors, the atready/defready flags, attackResponse and lastMove are shared between
 * these steps and are set by an exec method before the callbacks read them. initBattleScreen must
 * run first; once checkBattleEnd fires, EndBattleDelayed, endBattle and handleBattleFinalize
 * release the scene and null the state.
 */
using UnityEngine;
using System.Collections;
using PRIVIVAN;
using PRIVIVAN.Model;
using Logger = PRIVIVAN.Model.Logger;
using System.Collections.Generic;

/// <summary>
/// Public fields are assigned in the Unity inspector, except bav and forvisual, which
/// initBattleScreen binds or creates, and fightcam, which it replaces when the arena holds a
/// MainCamera.
/// </summary>
public class BattleController : MonoBehaviour, IBattleController {
    public GameObject scene;
    public FightDefinition data;
    public GameObject fightcam;
    /// <summary>
    /// When true, initBattleScreen builds a fresh BattleState, loot, teams and initiative; when
    /// false it reuses MCP.cp.bs as it stands and only rebuilds the visuals.
    /// </summary>
    public bool isNewBattle;

    public GameObject charHUD;
    public GameObject prefabHUD;
    /// <summary>
    /// Serializable so Unity shows and stores these clips as one nested group on the component;
    /// GetAudioClip maps BattleGeneralAudio values onto them.
    /// </summary>
    [System.Serializable]
    public class BCAudioSettings {
        public AudioClip walk;
        public AudioClip run;
        public AudioClip spellFail;
        public AudioClip attackFail;
        public AudioClip attackParry;
        public AudioClip attackOk;
        public AudioClip rangedAttack;
        public AudioClip victory;
        public AudioClip defeat;
    }
    public BCAudioSettings audioset;

    public InitiativeView iv;
    public BattleArenaView bav;

    public UICraftyImageButton buttonEnqueueCharacter;
    public UICraftyImageButton buttonRepeatAttack;
    public UICraftyImageButton buttonAutoBattle;

	/// <summary>
	/// The pair acting in the current exchange; stateHandling clears both at the start of every
	/// turn, and execAttackCharacterAt or execSpellCharacterAt set them.
	/// </summary>
	protected BattleCharBehaviour currentTarget;
	protected BattleCharBehaviour currentAttacker;
	/// <summary>
	/// Whether attacker and defender have finished turning towards each other; VisualTurnDone sets
	/// them and starts the attack animation only once both are true.
	/// </summary>
	protected bool atready, defready;
    
    /// <summary>
    /// Raw lock; the public inputlocked property also reports locked while auto battle is on. It
    /// starts locked, so no input is taken before the first stateHandling.
    /// </summary>
    protected bool _inputlocked = true;
    /// <summary>
    /// Lets endBattle run its teardown only once per battle; updateOptions also uses it to decide
    /// whether to show the speed-change notice.
    /// </summary>
    private bool inBattle = false;
    public bool IsCharacterActiveInRound(BattleCharBehaviour bcb) {
        return bcb.Equals(currentTarget) || bcb.Equals(currentAttacker);
    }
    /// <summary>
    /// The argument must be a BattleCharBehaviour; the as-cast yields null for any other component
    /// type.
    /// </summary>
    public bool IsCurrentAttacker(Component bcbc) {
        return (bcbc as BattleCharBehaviour).Equals(currentAttacker);
    }
    public bool IsCurrentTarget(Component bcbc) {
        return (bcbc as BattleCharBehaviour).Equals(currentTarget);
    }
    public bool IsAttackAndDefenseReady() {
        return defready && atready;
    }
    public bool IsAttackerReady { get { return atready; } }
    public bool IsDefenderReady { get { return defready; } }
    public BattleCharBehaviour CurrTarget { get { return currentTarget; } }

    /// <summary>
    /// Kind of the last action, "move", "attack" or "spell"; VisualMoveDone branches on it for
    /// weapon aftermath, escapes and summons. It can also be set from outside through
    /// externalLastMove.
    /// </summary>
    protected string lastMove = string.Empty;
    public string externalLastMove { set { lastMove = value; } }

    public UILabel bplabel;
	/// <summary>
	/// Movement-point cost previewed next to the current BP in bplabel; 0 means no preview is
	/// shown.
	/// </summary>
	protected int cbpcost = 0;
	/// <summary>
	/// Result string copied from bs.catkResult; the Visual* callbacks read it and reset it to empty
	/// once they have played the matching reaction.
	/// </summary>
	protected string attackResponse = string.Empty;

    protected BattleState bs;
    /// <summary>
    /// Visual behaviour per character, keyed by BattleCharacter.uniqueid; it is created in
    /// initBattleScreen and cleared in endBattle, so lookups only work between the two.
    /// </summary>
    public Dictionary<int,BattleCharBehaviour> forvisual;
    /// <summary>
    /// Both camera options are read from PlayerPrefs in updateOptions.
    /// </summary>
    public bool actioncam;
    public bool movetocharcam = true;

    /// <summary>
    /// Set by VisualBlock on a bumbled parry; VisualMoveDone then rebuilds the initiative view and
    /// clears it again.
    /// </summary>
    bool needIniUpdate = false;
    bool enqueueAtEndEnabled = false;
    bool repeatLastAttackEnabled = false;

    /// <summary>
    /// Gets or sets a value indicating whether input gets locked or not.
    /// Note that this is extended with IsAutoBattleEnabled property, so inputlocked
    /// != _inputlocked
    /// </summary>
    public bool inputlocked
    {
      // Example: with _inputlocked false but auto battle on, this still reports locked, so the
      // click and hover handlers ignore the player while the AI plays for the party.
      get { return _inputlocked || IsAutoBattleEnabled; }
      private set { _inputlocked = value; }
    }

    /// <summary>
    /// Stays true while no party member has been seen with an RS attribute above 0; it only ever
    /// turns false, and on victory endBattle unlocks ACH_ARMOR_0 if it is still true.
    /// </summary>
    private bool gotZeroArmor = true;

    /// <summary>
    /// Visual behaviour of the character currently at the head of the initiative; bs and forvisual
    /// must both be set.
    /// </summary>
    public BattleCharBehaviour curVisual { get { return forvisual[bs.curChar.uniqueid]; } }
    public Transform targetTransform {
        get {
            if (currentTarget != null) {
                return currentTarget.transform;
            }
            return null;
        }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether the current character is
    /// allowed to enqueue at the end of the current round.
    /// </summary>
    public bool EnqueueAtEndEnabled {
        get { return enqueueAtEndEnabled; }
        set {
            enqueueAtEndEnabled = value;
            // Keeps the button state in step with the flag; the setter needs
            // buttonEnqueueCharacter to be assigned.
            buttonEnqueueCharacter.isEnabled = value;
        }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether the current character is
    /// allowed to repeat its last attack.
    /// </summary>
    public bool RepeatLastAttackEnabled {
        get { return repeatLastAttackEnabled; }
        set {
            repeatLastAttackEnabled = value;
            buttonRepeatAttack.isEnabled = value;
        }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether auto battle is enabled or not.
    /// </summary>
    public bool IsAutoBattleEnabled { get; set; }
    
    /// <summary>
    /// Gets or sets a value indicating whether any of the AIs is currently
    /// executing its move.
    /// </summary>
    public bool IsAIRoundInProgress { get; set; }
    
    AudioSource jsource;
    private static Logger log = new Logger(typeof(BattleController));
    
    /// <summary>
    /// Gets or sets the battle speed for regular mode.
    /// </summary>
    float BattleSpeed { get; set; }
    
    /// <summary>
    /// Gets or sets the battle speed for auto mode.
    /// </summary>
    float BattleSpeedAuto { get; set; }

    /// <summary>
    /// Speed multiplier for the battle visuals, taken from BattleSpeed or BattleSpeedAuto by
    /// UpdateAutoBattleStateVariables.
    /// </summary>
    public float VisualsTimeFactor { get; private set; }

    public bool IsFastVisualSpeed {
        // True for any factor other than 1, e.g. 2, 4, 8 or 100.
        get { return !Mathf.Approximately(VisualsTimeFactor, 1f); }
    }

    /// <summary>
    /// Lets highlightCurChar move the camera to the first acting character even when auto battle is
    /// on; StatsAIBattleStarted below makes the AI-battle statistic count at most once per new
    /// battle.
    /// </summary>
    private bool InitialCamFocus { get; set; }
    private bool StatsAIBattleStarted { get; set; }

    /// <summary>
    /// Any value not matched by a case falls through to the defeat clip.
    /// </summary>
    public AudioClip GetAudioClip(BattleGeneralAudio which) {
        switch (which) {
            case BattleGeneralAudio.walk:
                return audioset.walk;

            case BattleGeneralAudio.run:
                return audioset.run;

            case BattleGeneralAudio.spellFail:
                return audioset.spellFail;

            case BattleGeneralAudio.attackFail:
                return audioset.attackFail;

            case BattleGeneralAudio.attackParry:
                return audioset.attackParry;

            case BattleGeneralAudio.attackOk:
                return audioset.attackOk;

            case BattleGeneralAudio.rangedAttack:
                return audioset.rangedAttack;

            case BattleGeneralAudio.victory:
                return audioset.victory;

            case BattleGeneralAudio.defeat:
                return audioset.defeat;
        }

        return audioset.defeat;
    }
    /// <summary>
    /// Leaves part of the party asleep at battle start. data.awakechars is how many stay awake; a
    /// guard named by forceawake counts as one of them and is taken out of the candidates together
    /// with characters that cannot act. The first awakeneeded of the remaining candidates stay
    /// awake and the rest sleep. Example: awakechars 2, a guard set and four able characters:
    /// awakeneeded drops to 1, removing the guard leaves three, one more stays awake and two sleep.
    /// </summary>
    private void AddSleepingEffect() {
        List<PlayerCharacter> plist = new List<PlayerCharacter>();
        plist.AddRange(MCP.cp.ap.character);
        int awakeneeded = data.awakechars;
        if (data.forceawake != string.Empty) {
            awakeneeded--;
            for (int i = 0; i < plist.Count; i++) {
                if (plist[i].uniqueid == data.forceawake) {
                    MCP.LogDiceroll(string.Format("{0} is guarding, only {1} more Chars awake", plist[i].shortname, awakeneeded), ConsoleLogType.INFO);
                    plist.RemoveAt(i);
                    // Stepping i back after RemoveAt makes the loop check the element that moved
                    // into slot i.
                    i--;
                    continue;
                } else if (plist[i].canAct == false) {
                    plist.RemoveAt(i);
                    i--;
                    continue;
                }
            }
        }
        // If there are no more candidates than awake places, nobody is put to sleep.
        if (plist.Count > awakeneeded) {
            while ((plist.Count > 0) && (awakeneeded > 0)) {
                awakeneeded--;
                plist.RemoveAt(0);
            }
        } else {
            plist.Clear();
        }
        // If the sleepers would number exactly MCP.cp.ap.activeCount, the first one is taken off
        // the list and stays awake.
        if ((plist.Count > 0) && (plist.Count == MCP.cp.ap.activeCount)) {
            plist.RemoveAt(0);
        }
        foreach (PlayerCharacter p in plist) {
            // An RPGException for one character is swallowed so the loop goes on with the next.
            try {
                DurableEffect de = p.addDurableEffect("stillsleeping", true);
                // A null effect ends the whole method, so the characters later in the list are not
                // put to sleep either.
                if (de == null) {
                    return;
                }
                float sleepduration = Dice.roll("1W4");
                de.effectDuration = sleepduration;
                MCP.LogDiceroll(string.Format("{0} left asleep for {1} Rounds", p.shortname, sleepduration), ConsoleLogType.INFO);
            } catch (RPGException) { }
        }
    }
    /// <summary>
    /// Coroutine that prepares a battle: resets per-battle flags, hides the exploration scene,
    /// finds the arena camera, creates or reuses the BattleState, and waits for the arena to build
    /// its visuals before logging the initiative and scheduling the first turn. It must be run with
    /// StartCoroutine, and bs and forvisual cannot be used until it has set them.
    /// </summary>
    public IEnumerator initBattleScreen() {
        MainUIView.mInst.updateButtonSet(MainUIView.UIType.battle);
        inBattle = true;

        needIniUpdate = false;
        EnqueueAtEndEnabled = false;
        RepeatLastAttackEnabled = false;
        IsAIRoundInProgress = false;

        buttonAutoBattle.isDown = false;
        InitialCamFocus = true;

        MainUIView.mInst.updateButtonSet(MainUIView.UIType.battle);

        // PlayerPrefs.GetInt returns 0 for a missing key, which maps to speed 1.0; a stored
        // regular index of 2 gives 4.0.
        BattleSpeed = GetSpeedupFromDropDownIndex(PlayerPrefs.GetInt("battle_speed"), false);
        BattleSpeedAuto = GetSpeedupFromDropDownIndex(PlayerPrefs.GetInt("battle_speed_auto"), true);
        // Reads the auto-battle button, which was just set up, so VisualsTimeFactor starts at
        // BattleSpeed.
        UpdateAutoBattleStateVariables();
        forvisual = new Dictionary<int,BattleCharBehaviour>();
        // The party, the location and any current controller are hidden for the battle; endBattle
        // shows them again.
        MCP.mInst.currentParty.SetActive(false);
        MCP.mInst.currentLocation.gameObject.SetActive(false);
        if (MCP.mInst.currentControl != null) {
            MCP.mInst.currentControl.ins.gameObject.SetActive(false);
        }

        // Takes the first child camera tagged MainCamera, inactive ones included; if none matches,
        // fightcam keeps its previous value.
        Camera[] cams = scene.GetComponentsInChildren<Camera>(true);
        foreach (Camera cam in cams) {
            if (cam.tag == "MainCamera") {
                fightcam = cam.gameObject;
                break;
            }
        }

        fightcam.SetActive(true);
        MCP.mInst.setActiveUI(MCP.UIType.combat);

        MCP.mInst.updateMasterSettings();
        MCP.lockMovementScene = true;

        bav = scene.GetComponent<BattleArenaView>();
        bav.bc = this;

        // Event handlers are attached only to a newly created BattleState; a reused state is not
        // subscribed again here.
        if (isNewBattle) {
            MCP.cp.bs = new BattleState();
            MCP.cp.bs.OnWeaponBroken += bs_OnWeaponBroken;
            MCP.cp.bs.OnSupplyEnemiesSpawned += bs_OnSupplyEnemiesSpawned;
            MCP.cp.bs.pcai.OnWeaponChanged += pcai_OnWeaponChanged;
            StatsAIBattleStarted = false;
        }
        bs = MCP.cp.bs;

        bav.initBoard(bs);

        // Starts true and turns false as soon as any party member has RS above 0.
        gotZeroArmor = true;
        foreach (PlayerCharacter pc in MCP.cp.ap.character) {
            if (pc.attr("RS") > 0) {
                gotZeroArmor = false;
                break;
            }
        }

        if (isNewBattle) { // only once
            // Loot is created and rolled only once, when the battle is new.
            bs.loot = new ItemSet(data.loot);
            bs.loot.rollChanceAndPrice(0, 0, -1);

            // In the battle named finalfight the party is split: characters carrying the item with
            // id 181 go into group 1, the others get the endbattle_spectator effect and go into
            // group 0, and the monsters form group 2. Any other battle adds all characters and
            // monsters with -1.
            if (data.name != "finalfight") {
                bs.initializeChars(MCP.cp.ap.character, -1);
                bs.initializeOpps(data.monster, -1);
                // An awakechars value of -1 skips the sleeping setup.
                if (data.awakechars > -1) {
                    AddSleepingEffect();
                }
            } else {
                List<PlayerCharacter> watchers = new List<PlayerCharacter>();
                List<PlayerCharacter> grb = new List<PlayerCharacter>();
                foreach (PlayerCharacter pc in MCP.cp.ap.character) {
                    if (pc.findInventoryItemWithId(181) != string.Empty) {
                        grb.Add(pc);
                    } else {
                        pc.addDurableEffect("endbattle_spectator", true);
                        watchers.Add(pc);
                    }
                }
                bs.initializeChars(watchers, 0);
                bs.initializeChars(grb, 1);
                bs.initializeOpps(data.monster, 2);
            }
            bs.initializeAI();
            bs.rollInitiative();
        }

        // Waits for the arena to finish building its visual characters before the initiative view
        // is set up and the order is logged.
        yield return StartCoroutine(bav.initializeBattle(bs, this));

        if (isNewBattle) {
            // For a reused battle the initiative view is not rebuilt here.
            iv.initIni(bs, this);
        }
        currentAttacker = null;
        currentTarget = null;
        string outlist = string.Empty;
        // initiativequeue holds indexes into bs.chars. Each entry gets a leading ", " and
        // Substring(2) drops the first separator, giving e.g. "A(14), B(9)".
        foreach (int i in bs.initiativequeue) {
            outlist += ", "+bs.chars[i].cname + "(" + bs.chars[i].ini.ToString()+ ")";
        }
        MCP.LogDiceroll("Initiative Order: " + outlist.Substring(2), ConsoleLogType.INFO);
        // Started without waiting, so initBattleScreen finishes before the first turn begins.
        StartCoroutine(delayedStart());
	}
    /// <summary>
    /// Counts broken weapons in the statistics whenever the battle state reports one.
    /// </summary>
    private void bs_OnWeaponBroken() {
        MCP.mInst.StatsController.IncrementWeaponsBroken();
    }

    /// <summary>
    /// The notice is only shown when the player is not on auto battle.
    /// </summary>
    private void bs_OnSupplyEnemiesSpawned() {
        if (!IsAutoBattleEnabled) {
            Messagebox.show("battletext_supplies_spawned", false);
        }
    }

    /// <summary>
    /// Keeps the 3D model's weapon in step when the party AI switches weapons.
    /// </summary>
    private void pcai_OnWeaponChanged(BattleCharacter battleCharacter) {
        UpdateVisualCharacterWeapon(battleCharacter);
    }

    /// <summary>
    /// Creates one HUD from prefabHUD under charHUD and links it both ways: the behaviour's ui
    /// field points to it, and setBattleChar gets the behaviour, both cameras and a health display
    /// mode. Enemy characters (teamnpc) use the battle_health_opp preference, all others
    /// battle_health_own. The character's entry in forvisual must already exist.
    /// </summary>
    public void InitCombatHUD(BattleCharacter battleCharacter) {
        Camera uicam = MCP.mainuicam;

        var ownHealthDisplayMode = PlayerPrefs.GetInt("battle_health_own");
        var foeHealthDisplayMode = PlayerPrefs.GetInt("battle_health_opp");

        GameObject hud = NGUITools.AddChild(charHUD, prefabHUD);
        BattleCharUI ui = hud.GetComponent<BattleCharUI>();

        // Connect HUD with correct visual character
        BattleCharBehaviour bcb = forvisual[battleCharacter.uniqueid];
        bcb.ui = ui;

        // The HUD object is named from uniqueid and short name, e.g. "7_Orc".
        hud.name = battleCharacter.uniqueid + "_" + battleCharacter.chara.shortname;
        ui.setBattleChar(bcb, uicam, fightcam.camera, (HealthDisplay)(battleCharacter.teamnpc ? foeHealthDisplayMode : ownHealthDisplayMode));
    }

    /// <summary>
    /// Runs the first stateHandling only after the end of five frames.
    /// </summary>
    IEnumerator delayedStart() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        stateHandling();
    }

	/// <summary>
	/// Starts each turn: settles deaths from the previous exchange, checks for the end of the
	/// battle, clears the exchange, highlights the head of the initiative queue and hands the turn
	/// to the AI or to the player. It runs again after every action, from FinalizeVisualMoveDone,
	/// execWait, ExecMoveCurrentToQueueEnd and killemall.
	/// </summary>
	void stateHandling() {
        DDCharacters.updateCharacterView(false);
        bool attackerDied = TryHandleDeadCharacter(currentAttacker);
        bool targetDied = TryHandleDeadCharacter(currentTarget);

        // After a death the initiative view is rebuilt from bs instead of updated.
        if (attackerDied || targetDied) {
            iv.initIni(bs, this);
        }

		// When the battle is over, EndBattleDelayed has been started and no further turn is set
		// up.
		if (checkBattleEnd()) {
			return;
		}

        IsAIRoundInProgress = false;
        currentTarget = null;
        currentAttacker = null;


        highlightCurChar();

        BattleCharacter bc = bs.curChar;
        // Under auto battle party characters are handed to the AI as well, and the player's
        // buttons stay disabled while it plays.
        if (bc.aicontrolled || IsAutoBattleEnabled) {
            inputlocked = true;
            EnqueueAtEndEnabled = false;
            RepeatLastAttackEnabled = false;
            StartCoroutine(handleAIMove(bc.teamnpc));
        } else {
            inputlocked = false;
            // Moving to the end needs the character's permission and at least one other queued
            // character; with a queue of one the option stays off.
            EnqueueAtEndEnabled = bc.AllowEnqueueAtEnd && bs.InitiativeQueueCount > 1;
            // Repeating is offered only if this visual has stored an earlier attack.
            RepeatLastAttackEnabled = (curVisual.PreviousAttack != null);
        }

        // Clears any cost preview left over from the last turn and redraws the BP label.
        showBPCost (0);
		updateBPDisplay ();
	}

    /// <summary>
    /// Returns true, and lets bs handle the death, only for a non-null character whose data is
    /// grounded.
    /// </summary>
    private bool TryHandleDeadCharacter(BattleCharBehaviour battleCharBehaviour) {
        bool retVal = false;

        if (IsCharacterDead(battleCharBehaviour)) {
            bs.handleDeadCharacter(battleCharBehaviour.data);
            retVal = true;
        }

        return retVal;
    }

    private bool IsCharacterDead(BattleCharBehaviour battleCharBehaviour) {
        return battleCharBehaviour != null && battleCharBehaviour.data.grounded;
    }

    /// <summary>
    /// Marks only the character whose bs.chars index equals initiativequeue[0] as current, with
    /// state "current"; every other character loses its highlights and gets state "none".
    /// </summary>
    private void highlightCurChar() {
        for (int i = 0; i < bs.chars.Count; i++) {
            BattleCharacter bc = bs.chars[i];
            BattleCharBehaviour bv = forvisual[bc.uniqueid];
            bv.iscurrent = (bs.initiativequeue[0] == i) ? true : false;
            bv.highlight = false;
            bv.highlight_target = false;
            if (bs.initiativequeue[0] == i) {
                // With movetocharcam on, the camera moves to each new acting character; under auto
                // battle only the first focus after initBattleScreen happens.
                if ((movetocharcam) && (!IsAutoBattleEnabled || InitialCamFocus))
                {
                    bav.focusCameraOnField (bc.position);
                    InitialCamFocus = false;
                }
                bv.setState ("current");
			} else {
				bv.setState ("none");
			}
        }
    }

    /// <summary>
    /// Runs the think coroutine of the matching team AI for the current character; the in-progress
    /// flag is cleared again by the next stateHandling.
    /// </summary>
    IEnumerator handleAIMove(bool teamNPC = true) {
        IsAIRoundInProgress = true;
        if (teamNPC) {
            yield return bs.npcai.think(bs.curChar, this, "NPC");
        } else {
            yield return bs.pcai.think(bs.curChar, this, "Player");
        }
    }

    /// <summary>
    /// Characters without a visual entry are ignored.
    /// </summary>
    private void UpdateVisualCharacterWeapon(BattleCharacter battleCharacter) {
        
        if (forvisual.ContainsKey(battleCharacter.uniqueid)) {
            forvisual[battleCharacter.uniqueid].UpdatePlayerCharacterWeapon();    
        }
    }

    /// <summary>
    /// Advances the initiative queue once the pause menu is closed, then refreshes visuals, the
    /// initiative view and HUD values, does the per-round work, and finally calls
    /// finalizeAdvanceIni, which is stateHandling or FinalizeVisualMoveDone.
    /// </summary>
    IEnumerator advanceIni(System.Action finalizeAdvanceIni) {
        while (PauseMenu.inst.isVisible) {
            yield return new WaitForEndOfFrame();
        }

        // Read again before advancing, so a toggle of auto battle takes effect with the next
        // character's turn, the visual speed included.
        UpdateAutoBattleStateVariables();

        int cbattleround = bs.round;
        // The return value tells whether the initiative view needs a full rebuild; otherwise it is
        // only updated.
        bool multiupdate = bs.advanceIni();
        yield return StartCoroutine(bav.initVisualCharacters(bs));
        if (multiupdate) {  
            iv.initIni(bs, this);
        } else {
            iv.updateIni(bs, this);
        }
        DDCharacters.updateCharacterView(false);
        foreach (BattleCharBehaviour bcb in forvisual.Values) {
            CheckVisualUpdates(bcb);
        }

        // Runs only when the round number grew; on every even round, e.g. 2, 4 or 6, all
        // characters' battle logs are cleared.
        if (bs.round > cbattleround) {
            if (bs.round %2 == 0) {
                foreach (BattleCharBehaviour bcb in forvisual.Values) {
                    bcb.ClearBattlecharLog();
                }
            }
            // The armor check is repeated only while it still holds, since it can only turn false.
            if (gotZeroArmor) { // check if someone still has armor, if no just skip
                foreach (PlayerCharacter pc in MCP.cp.ap.character) {
                    if (pc.attr("RS") > 0) {
                        gotZeroArmor = false;
                        break;
                    }
                }
            }
        }

        if (finalizeAdvanceIni != null) {
            finalizeAdvanceIni();
        }
    }
	
	/// <summary>
	/// Collects the tiles of a path from its last step backwards and stops at the step without a
	/// predecessor, so the starting tile is left out. Example: a path start, A, B gives [B, A];
	/// callers reverse it for walking order.
	/// </summary>
	public List<Tile> revertPath(Path<Tile> p) {
		List<Tile> retval = new List<Tile>();
		while((p.LastStep != null)&&(p.PreviousSteps != null)) {
			retval.Add(p.LastStep);
			p = p.PreviousSteps;
		}
		return retval;
	}
	
	/// <summary>
	/// For a party character the label shows the current BP and, when a preview cost is set, the
	/// cost in brackets: 5 BP and cost 3 give "5 (3)". A cost above the BP is wrapped in NGUI
	/// colour markup. NPC turns get an empty label.
	/// </summary>
	void updateBPDisplay() {
		if (!bs.curChar.isnpc) {
			string outval = bs.curChar.currBP.ToString();
			if (cbpcost != 0) {
				if (cbpcost > bs.curChar.currBP) {
					outval += "[FF80C0]";
				}
				outval += " ("+cbpcost.ToString()+")";
				if (cbpcost > bs.curChar.currBP) {
					outval += "[-]";
				}
			}
			this.bplabel.text = outval;
		} else {
			this.bplabel.text = string.Empty;
		}
	}
	
	void showBPCost(int cost) {
		cbpcost = cost;
		updateBPDisplay();
	}
	
	/// <summary>
	/// A tile counts as an escape only if it lies in the arena's escape field and a path to it
	/// exists whose total cost the current BP cover; anything else is handled as an ordinary move.
	/// </summary>
	bool checkEscape(Tile tile) {
		// can we escape?
		if (!bav.escapeField.ContainsItem(tile.LocationStraight)) {
			return false;
		}
		
		Path<Tile> path;
        path = bs.calculatePath (bs.curChar.position, tile.LocationStraight);
		if (path == null) {
			return false;
		}
		
		if (path.TotalCost > bs.curChar.currBP) {
			return false;
		}
		
		return true;
	}
    
	/// <summary>
	/// A click on an occupied tile is handled as a click on that character. An escape tile asks for
	/// confirmation first and the answer is passed as doescape, so declining still walks there
	/// without fleeing.
	/// </summary>
	public void OnTileClick(Tile tile) {
        if (inputlocked) {
            return;
        }

        bav.undrawPath();
		BattleCharacter bc = bs.getByPosition(tile);
		if (bc != null) {
			OnCharacterClick(forvisual[bc.uniqueid]);
		} else {
			if (!checkEscape(tile)) {
				execMoveCharacterTo(tile,false);
			} else {
                Confirmbox.askNormal(LanveLio.Loca("fighttxt_reallyflee", bs.curChar.cname), delegate(bool ok) {
                    execMoveCharacterTo(tile,ok);
                    return;
                });
            }
		}
	}

    /// <summary>
    /// Walks the current character towards a tile as far as its BP allow and charges the cost of
    /// the part walked. Returns true whenever a path exists, even if no step is taken, and false
    /// only when calculatePath returns null.
    /// </summary>
    public bool execMoveCharacterTo(Tile tile, bool doescape = false) {
        Path<Tile> path = bs.calculatePath(bs.curChar.position, tile.LocationStraight);
		if (path != null) {
			// Shorten the path until the remaining BP suffice
			while(path.TotalCost > bs.curChar.currBP) {
				path = path.PreviousSteps;
			}
			List<Tile> steps = revertPath(path);
            // revertPath yields the destination first; reversing gives walking order.
            steps.Reverse();
			if (steps.Count > 0) {
				Debug.Log("execMove Following Path of length "+steps.Count.ToString());
                // Input stays locked until the walk ends and VisualMoveDone unlocks it.
                inputlocked = true;
                EnqueueAtEndEnabled = false;
                RepeatLastAttackEnabled = false;
                curVisual.setFollowPath(steps, doescape);
				// BP are deducted when the walk starts, before the visual reaches the tile.
				bs.curChar.currBP -= path.TotalCost;
                bs.OnCurrentBattleCharacterMoved();
				lastMove = "move";
            }
            else if ( doescape == true ) {
                // Already standing on the exit: the escape is completed at once through
                // VisualMoveDone, without walking.
                Debug.Log ("Already at exit position, just escaping");
                lastMove = "move";
                VisualMoveDone(true, curVisual);
            }
            else {
				Debug.Log("Found Path Length is zero, not following");
            }
            return true;
		}
		Debug.Log("Failed to find a path to "+tile.LocationStraight.ToString()+", returning false");
		return false;
	}

    /// <summary>
    /// Coroutine for a summoning spell: counts statistics, spawns the summoned character, gives it
    /// a HUD and then calls methodFinishedCallback.
    /// </summary>
    private IEnumerator handleMagicSpawn(System.Action methodFinishedCallback) {
        // The resource name decides which summon statistic is counted; a name containing both
        // ghost and skeleton counts both.
        string visResource = bs.spawn.visualCharResource;
        if (visResource.Contains("ghost")) {
            MCP.mInst.StatsController.IncrementSummonGhosts();
        }

        if (visResource.Contains("skeleton")) {
            MCP.mInst.StatsController.IncrementSummonSkeleton();
        }

        // Bundled characters spawn through a coroutine that is awaited, others spawn directly.
        // Both get handleMagicSpawnCallback, which stores the spawned behaviour in currentTarget,
        // and the HUD below is attached to currentTarget.
        if (bav.CharacterIsBundled(bs.spawn)) {
            yield return StartCoroutine(bav.SpawnNewCharacterBundled(bs, bs.spawn, true, true, handleMagicSpawnCallback));    
        } else {
            bav.SpawnNewCharacterLocal(bs, bs.spawn, true, true, handleMagicSpawnCallback);
        }

        // The HUD camera is found here by the User Interface layer, while InitCombatHUD uses
        // MCP.mainuicam.
        Camera uicam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("User Interface"));
        GameObject hud = NGUITools.AddChild(charHUD, prefabHUD);
        HealthDisplay hd;

        // Enemy summons use the opponent health preference and party summons the own one, as in
        // InitCombatHUD.
        if (bs.spawn.teamnpc) {
            hd = (HealthDisplay)PlayerPrefs.GetInt("battle_health_opp");
        }
        else {
            hd = (HealthDisplay)PlayerPrefs.GetInt("battle_health_own");
        }

        BattleCharUI ui = hud.GetComponent<BattleCharUI>();
        currentTarget.ui = ui;

        ui.setBattleChar(currentTarget, uicam, fightcam.camera, hd);

        // Called last, so the finaliser sees the summoned character as currentTarget.
        if (methodFinishedCallback != null) {
            methodFinishedCallback();
        }
    }

    private void handleMagicSpawnCallback(BattleCharBehaviour spawnedBattleCharBehaviour) {
        currentTarget = spawnedBattleCharBehaviour;
    }

	/// <summary>
	/// Calculates a spell of the current character on a target and starts its visual exchange. For
	/// an AI caster every exception is rethrown; for a player caster it is shown or logged, the
	/// spell choice is cleared and the turn stays open with its BP.
	/// </summary>
	public void execSpellCharacterAt(BattleCharacter tgt) {
		currentAttacker = curVisual;
		currentTarget = forvisual[tgt.uniqueid];
		currentTarget.setState("target");
        currentTarget.highlight_target = false;
        try {
            bs.calculateSpell(currentAttacker.data, currentTarget.data, bs.curChar.selSpell, bs.curChar.selSpellSetting);
        } catch (RPGException rpge) {
            if (currentAttacker.data.aicontrolled)
                throw;
            if (rpge.Message.Contains("Not enough AE"))
                Messagebox.showWarn(LanveLio.Loca("text_notenoughae", currentAttacker.data.chara.shortname, rpge.data[0], rpge.data[2]), false);
            else
                Messagebox.showWarn(rpge.Message, false);
            currentAttacker.data.selSpell = string.Empty;
            return;
        } catch (System.Exception e) {
            if (currentAttacker.data.aicontrolled)
                throw;
            Debug.LogWarning("Error Executing execSpellCharacterAt, Unknown Exception");
            Debug.LogException(e);
            currentAttacker.data.selSpell = string.Empty;
            return;
        }
		// Spending all BP means a cast always ends the turn once its visuals are done.
		bs.curChar.currBP = 0;
        
        // Extra handling to handle spawns in "attack"-ish way
        if (bs.catkResult == "spawn") {
            // A summon first spawns and binds the new character; the finaliser then treats it as
            // the target.
            StartCoroutine(handleMagicSpawn(execSpellCharacterAtFinalize));
        } else {
            execSpellCharacterAtFinalize();
        }
    }

    /// <summary>
    /// The target never turns for a spell, so defready is set at once. A spell on another character
    /// turns the caster, and VisualTurnDone fires when that turn ends; a spell on the caster itself
    /// skips the turn and calls VisualTurnDone directly.
    /// </summary>
    private void execSpellCharacterAtFinalize() {
        defready = true;
        attackResponse = bs.catkResult;
        inputlocked = true;
        EnqueueAtEndEnabled = false;
        RepeatLastAttackEnabled = false;

        lastMove = "spell";

        if (currentAttacker.data.uniqueid != currentTarget.data.uniqueid) {
            atready = false;
            // An offset of -33 is passed for ranged characters and 0 otherwise, the same values as
            // in execAttackCharacterAt.
            currentAttacker.turnTowards(currentTarget.data.position, (bs.curChar.isRanged ? -33.0f : 0.0f));
        } else { // playerMagic on self
            atready = true;
            VisualTurnDone(currentAttacker);
        }
    }

    /// <summary>
    /// Shows a failure message over the attacker chosen by bs.catkNoDamageReason; only the default
    /// branch checks that the attacker and its ui exist.
    /// </summary>
    public void handleRangedFail() {
        switch (bs.catkNoDamageReason) {
            case "immunetomundane":
            {
                currentAttacker.ui.communicateMessage(LanveLio.Loca("fighttxt_immunetomundane"));
                break;
            }

            default:
            {
                if ((currentAttacker != null) && (currentAttacker.ui != null)) {
                    currentAttacker.ui.communicateMessage(LanveLio.Loca("fighttxt_rangedfail"));
                }
                break;
            }
        }
    }

	/// <summary>
	/// Calculates a melee or ranged attack on the target (melee when chosenaction is melee), keeps
	/// the result in attackResponse, locks input and starts the turning exchange. Always returns
	/// true.
	/// </summary>
	public bool execAttackCharacterAt(BattleCharacter tgt) {
		currentAttacker = curVisual;
		currentTarget = forvisual[tgt.uniqueid];
		currentTarget.setState("target");
        currentTarget.highlight_target = false;
		bs.calculateAttack(currentAttacker.data,currentTarget.data,
            bs.curChar.chosenaction == ActionChoice.melee,false);

        if (!currentAttacker.data.isnpc) {
            // Party attackers wielding the weapon with item id 11 unlock ACH_BATTLE_AXE.
            var weapon = currentAttacker.data.pc.inventory["weapon"];
            if ((weapon != null) && (weapon.itemid == 11)) {
                MCP.mInst.StatsController.SetAchievementUnlocked("ACH_BATTLE_AXE");
            }
        }
		
        attackResponse = bs.catkResult;		
        inputlocked = true;
        EnqueueAtEndEnabled = false;
        RepeatLastAttackEnabled = false;

        lastMove = "attack";

		Debug.Log ("ExecAttack response is "+attackResponse);

		// Both flags are cleared before anyone turns, so VisualTurnDone cannot start the attack
		// until both sides have reported.
		atready = false;
		defready = false;

		currentAttacker.turnTowards (currentTarget.data.position, (bs.curChar.isRanged ? -33.0f : 0.0f));
		// well, if no block, it won't happen
		if (bs.catkDidBlock) {
			defready = false;
			currentTarget.turnTowards (currentAttacker.data.position);
		} else { // I don't need to turn to defend mwuahaha
			defready = true;
			VisualTurnDone (currentTarget);
		}
		return true;
	} // end execAttack
	
    /// <summary>
    /// Executes the wait command for the current battle character (may called
    /// from outside).
    /// </summary>
	public void execWait() {
		// Spending all BP marks the turn as used before the initiative advances and the next turn
		// starts.
		bs.curChar.currBP = 0;
        StartCoroutine(advanceIni(stateHandling));
	}

    /// <summary>
    /// Moves the current battle character to the end of the initiative queue.
    /// </summary>
    public void ExecMoveCurrentToQueueEnd() {
        // Does nothing unless the option is on; if bs refuses the move, neither the view nor the
        // turn changes.
        if (EnqueueAtEndEnabled) {
            bool ok = bs.EnqueueCurrentAtEnd();
            if (ok == true) {
                iv.initIni(bs, this);
                stateHandling();
            }
        }
    }

    /// <summary>
    /// Executes the 'repeat attack' command for the current battle character.
    /// </summary>
    public void ExecRepeatLastAttack() {
        // If RepeatAttack fails, or no attack is stored, repeating is switched off and the stored
        // attack dropped until a new one is recorded.
        if (RepeatLastAttackEnabled) {
            bool success = false;
            if (curVisual.PreviousAttack != null) {
                success = RepeatAttack(curVisual.PreviousAttack);
            }

            if (!success) {
                RepeatLastAttackEnabled = false;
                curVisual.SetPreviousAttack(null);
            }
        }
    }

    /// <summary>
    /// Turning auto battle on asks whether the AI may use magic. While the question is open, button
    /// and flag are forced off so stateHandling and advanceIni do not hand turns to the AI yet.
    /// Either answer turns auto battle back on, stores the answer in pcai.UseMagic and, if no AI
    /// move is running, starts one for the current character. Turning it off only clears the flag.
    /// </summary>
    public void ExecAutoBattle() {
        IsAutoBattleEnabled = buttonAutoBattle.isDown;
        if (IsAutoBattleEnabled) {
            // The subsequent should-use-magic question is irrelevant now,
            // so force deactivate auto battle for now:
            buttonAutoBattle.isDown = false;
            IsAutoBattleEnabled = buttonAutoBattle.isDown;
            Confirmbox.askNormal("battletext_usemagic", delegate(bool res) {
                bs.pcai.UseMagic = res;

                // Re-enable auto battle now that we know if we're allowed to use magic:
                buttonAutoBattle.isDown = true;
                IsAutoBattleEnabled = buttonAutoBattle.isDown;
            
                if (!IsAIRoundInProgress) {
                    var bc = bs.curChar;
                    StartCoroutine(handleAIMove(bc.teamnpc));
                }
            }, true);
        }
    }

    /// <summary>
    /// Visual Logic signals that a character turn is done now.
    /// </summary>
    /// <param name="bcbc">should be the current target or attacker.</param>
    public void VisualTurnDone(Component bcbc) {
        // Each side reports after turning; the attack animation starts in the call that finds both
        // flags set.
        BattleCharBehaviour bcb = bcbc as BattleCharBehaviour;

        if (bcb.Equals(currentTarget)) {
			defready = true;
		}

        if (bcb.Equals(currentAttacker)) {
			atready = true;
		}
        Debug.Log("VisualTurnDone("+bcb+") atready = "+atready+", defready = "+defready);
		if (atready && defready) {
            // Camera path for the optional action cam: from a point 1 up and 1 ahead of the
            // attacker to one 2 to the left, 1 up and 0.5 ahead, both rotated with the attacker.
            Vector3 camFrom = currentAttacker.transform.localPosition;
            Vector3 camTo = camFrom + currentAttacker.transform.localRotation*new Vector3(-2,1,.5f);
            camFrom += currentAttacker.transform.localRotation*new Vector3(0,1,1);
            // The action cam is only for hitting melee attacks by party characters without a
            // ranged weapon or magic, and only when enabled; Random.Range(0,4) returns 0 to 3, so
            // 1 in 4 such attacks use it.
            if ((attackResponse != "miss")&&(!currentAttacker.data.isnpc)&&(!currentAttacker.data.pc.isRangedWeapon)&&(!currentAttacker.data.pc.canDoMagic)&&(Random.Range(0,4)==0)&&(actioncam)) {
				// 25% chance to display an actioncam
                bav.activateActionCam(camFrom,camTo);
			}
            // The animation follows the chosen action; melee is told whether the result is a
            // block.
            if (currentAttacker.data.chosenaction == ActionChoice.magic) {
                currentAttacker.attackCast(currentAttacker.data.selSpell,bs.catkResult);
            } else if (currentAttacker.data.chosenaction == ActionChoice.ranged) {
                currentAttacker.attackRanged(bs.catkResult);
            } else {
                currentAttacker.attackMelee(attackResponse == "block");
			}
        }
    }

    /// <summary>
    /// Syncs one visual with its data: checkValueModification returns the shown HP change, a
    /// negative change plays a hit, and a grounded character not yet in state "dead" plays the
    /// dying hit. Queued visualMessages are then shown and cleared, so each appears once.
    /// </summary>
    public void CheckVisualUpdates(BattleCharBehaviour who) {
        BattleCharacter bc = who.data;
        int vhp = who.ui.checkValueModification();
        if ((bc.grounded) && (who.charState != "dead")) {
			who.playGetHit(1,true,true);
        } else if (vhp < 0) {
            who.playGetHit(1, false, true);
        }
        foreach (string s in who.data.visualMessages) {
            who.ui.communicateMessage(s);
        }
        who.data.visualMessages.Clear();
    }

    /// <summary>
    /// Closes an action for the given visual, or for the current character when called without one:
    /// applies weapon aftermath, escape, summon visibility and HUD values, then advances the
    /// initiative when BP are spent or keeps the same character's turn. Both paths end in
    /// FinalizeVisualMoveDone and stateHandling.
    /// </summary>
    public void VisualMoveDone(bool escapeWhenArrived = false, Component whoc = null) {
        BattleCharBehaviour who = whoc as BattleCharBehaviour;
        bav.deactivateActionCam();
		inputlocked = false;
        BattleCharacter bc;
        if (who == null) {
            bc = bs.curChar;
            who = forvisual[bc.uniqueid];
        } else {
            bc = who.data;
        }
        Debug.Log("VisualMoveDone(" + bc + ") escape = " + escapeWhenArrived);
        // After an attack the weapon may have changed, so the model's equipment is refreshed when
        // needEquipUpdate is set.
        if (lastMove == "attack") {
            bc.weaponPostAttackHandling(bs);
                if (bc.needEquipUpdate) {
                    if (bc.isnpc) {
                        forvisual[bc.uniqueid].setNPCWeapon();
                    } else {
                        forvisual[bc.uniqueid].setEquipment();
                    }
                }
        }

		if (bc.grounded) {
			who.playGetHit(1,true,true);
		}
		// apply escape...
		if ((lastMove=="move")&&(escapeWhenArrived == true)) {
			// Escaping hides the visual, removes the character from play through bs and ends its
			// turn.
			who.gameObject.SetActive(false);
			bs.handleEscape(bc);
			who.ui.communicateMessage(LanveLio.Loca("fighttxt_escaped",bs.curChar.cname));
			bc.currBP = 0;
			if (!bc.isnpc) {
                // ACH_ESCAPE_BATTLE is unlocked only when every member of the party AI's team is a
                // non-NPC marked escaped.
                bool enoughEscaped = true;
                foreach (BattleCharacter bchar in bs.pcai.teamList) {
                    if (bchar.isnpc || !bchar.pc.escaped) {
                        enoughEscaped = false;
                        break;
                    }
                }
                if (enoughEscaped) {
                    MCP.mInst.StatsController.SetAchievementUnlocked("ACH_ESCAPE_BATTLE");
                }
			}
		}
        // A summoned character is made visible when the casting exchange ends.
        if ((lastMove == "spell") && (bs.catkResult == "spawn")) {
            forvisual[bs.spawn.uniqueid].gameObject.SetActive(true);
        }
		who.ui.checkValueModification ();
        // The target's HUD values are refreshed as well; the equipment check here also covers
        // actions other than attacks.
        if (currentTarget != null) {
            currentTarget.ui.checkValueModification();
            if (bc.needEquipUpdate) {
				if (bc.isnpc) {
					forvisual[bc.uniqueid].setNPCWeapon();
				} else {
					forvisual[bc.uniqueid].setEquipment();
				}
            }
        }
        if (needIniUpdate) {
            iv.initIni(bs, this);
            needIniUpdate = false;
        }
		// With BP left, e.g. 2 after a move costing 3 from 5, the same character acts again; at 0
		// or below the initiative advances first.
		if (bs.curChar.currBP <= 0) {
            StartCoroutine(advanceIni(FinalizeVisualMoveDone));
		} else {
			updateBPDisplay ();
            FinalizeVisualMoveDone();
		}
    }

    /// <summary>
    /// Clears the exchange result before the next turn starts.
    /// </summary>
    private void FinalizeVisualMoveDone() {
        attackResponse = string.Empty;
        stateHandling();
    }

	/// <summary>
	/// Visual callback for block results: plays the defender's reaction for block, blockHit and the
	/// Bumbler and Die variants and consumes attackResponse. Only blockHitBumbler schedules an
	/// initiative rebuild, and the Die variants play the dying hit. Other results are left for
	/// VisualGetHit.
	/// </summary>
	public virtual void VisualBlock() {
		Debug.Log ("BC.VisualBlock " + attackResponse, bs.curChar.visual);
		if (attackResponse == "block") {
            currentTarget.ui.communicateMessage(LanveLio.Loca("fighttxt_parry"));
			currentTarget.playGetHit(2);
			attackResponse = string.Empty;
		} else if ((attackResponse == "blockHit") || (attackResponse == "blockHitBumbler")) {
			currentTarget.playGetHit(3);
			if (attackResponse == "blockHitBumbler") {
				currentTarget.ui.communicateMessage(LanveLio.Loca("fighttxt_pabumbler"));
                needIniUpdate = true;
			}
			attackResponse = string.Empty;
		} else if ((attackResponse == "blockHitDie") || (attackResponse == "blockHitBumblerDie")) {
            currentTarget.playGetHit(3, true);
			if (attackResponse == "blockHitBumblerDie") {
				currentTarget.ui.communicateMessage(LanveLio.Loca("fighttxt_pabumbler"));
			}
			attackResponse = string.Empty;
		}
	}

	/// <summary>
	/// Plays the target's reaction to a hit result. hit and hitDie also play attackOk on the
	/// attacker, suffer plays the reaction without it. spawn shows the summon, puts it 2 units
	/// lower and tweens it back up over 2 seconds; attackResponse then stays "spawn" until
	/// FinalizeVisualMoveDone clears it.
	/// </summary>
	public virtual void VisualGetHit() {
        Debug.Log("BC.VisualGetHit " + attackResponse, bs.curChar.visual);
        DDCharacters.updateCharacterView(false);

		if (attackResponse == "hit") {
			currentTarget.playGetHit(1);
			attackResponse = string.Empty;
            currentAttacker.audio.PlayOneShot(audioset.attackOk);
		} else if (attackResponse == "hitDie") {
			currentTarget.playGetHit(1, true);
			attackResponse = string.Empty;
            currentAttacker.audio.PlayOneShot(audioset.attackOk);
        } else if (attackResponse == "suffer") {
            currentTarget.playGetHit(1, false, false);
            attackResponse = string.Empty;
        } else if (attackResponse == "spawn") {
            currentTarget.gameObject.SetActive(true);
            Vector3 rise = currentTarget.transform.localPosition;
            currentTarget.transform.localPosition = rise + Vector3.down * 2.0f;
            TweenPosition.Begin(currentTarget.gameObject, 2.0f, rise);
        }
    }

	/// <summary>
	/// When the attack animation starts, announces why no damage was done, if there is a reason,
	/// and plays break or loss effects for both sides. The weapon flags are reset as they are used,
	/// so each effect plays once.
	/// </summary>
	public virtual void VisualAttackStarted() {
		if (!string.IsNullOrEmpty(bs.catkNoDamageReason)) {
            switch (bs.catkNoDamageReason) {
                case "miss": {                    
                    currentAttacker.ui.communicateMessage(LanveLio.Loca("fighttxt_attackfail"));
                    break;
                }

                case "block": {
                    break;
                }

                case "armor": {
                currentAttacker.ui.communicateMessage(LanveLio.Loca("fighttxt_attackarmor"));
				    break;
                }

                case "atbumbler": {
                    currentAttacker.ui.communicateMessage(LanveLio.Loca("fighttxt_atbumbler"));
                    break;
                }

                case "immunetomundane": {
                    currentAttacker.ui.communicateMessage(LanveLio.Loca("fighttxt_immunetomundane"));
                    break;
                }

                default: {
                    Debug.Log("bs.catkNoDamageReason unknown: " + bs.catkNoDamageReason);
                    break;
                }
            }

		}

        if (currentAttacker.data.weaponBroken) {
            currentAttacker.data.weaponBroken = false;
            currentAttacker.playEffect("weaponbreak");
        }
        if (currentAttacker.data.weaponLost) {
            currentAttacker.data.weaponLost = false;
            currentAttacker.playEffect("weaponlose");
        }
        if (currentTarget.data.weaponBroken) {
            currentTarget.data.weaponBroken = false;
            currentTarget.playEffect("weaponbreak");
        }
        if (currentTarget.data.weaponLost) {
            currentTarget.data.weaponLost = false;
            currentTarget.playEffect("weaponlose");
        }
	}

    /// <summary>
    /// Previews a move while the player hovers tiles: the path and its BP cost on entering a tile,
    /// an empty path on leaving it.
    /// </summary>
    public void OnTileHover(Tile tile, bool isIn) {
        if (inputlocked) {
            return;
        }

        bool peekchar = true;
        showBPCost (0);
		if (isIn) {
			Tile curTile = bs.board[bs.curChar.position];
            Path<Tile> path;
		    path = bs.calculatePath (curTile.LocationStraight, tile.LocationStraight);
            // With a path the cost is previewed and the tile is not handled as a character hover;
            // the path is drawn even when calculatePath returned null, together with the current
            // BP.
            if (path != null) {
				showBPCost(path.TotalCost);
                peekchar = false;
			} 
                bav.DrawPath(path, curTile, bs.curChar.currBP);
		} else {
			bav.DrawPath (new List<Tile> (), null, 0);
		}
		// Without a path, hovering an occupied tile is handled as a hover on the character
		// standing there.
		if (peekchar) {
			BattleCharacter bc = bs.getByPosition (tile);
			if (bc != null) {
				OnCharacterHover(forvisual[bc.uniqueid],isIn);
			}
		}
    }

    public void OnTileTooltip(Tile tile, bool isIn) {}

	/// <summary>
	/// Debug end: -1 picks 0 or 1 at random, since the integer upper bound is exclusive; 1 forces
	/// victory, anything else flee-or-die. It only acts while MCP.cp.inBattle.
	/// </summary>
	public void debugEndBattle(int forceresult=-1) {
		if(MCP.cp.inBattle) {
			if (forceresult == -1) {
				forceresult = Random.Range(0,2);
			}
			if (forceresult == 1) {
				bs.result = BattleResult.victory;
			} else {
				bs.result = BattleResult.fleeordie;
			}
			StartCoroutine(EndBattleDelayed(2.5f));
		}
	}
	
	/// <summary>
	/// stateHandling stops on a true result, after the delayed end has been started.
	/// </summary>
	bool checkBattleEnd() {
		if (bs.battleOver()) {
			StartCoroutine(EndBattleDelayed(2.5f));
			return true;
		} 
		return false;
	}
	/// <summary>
	/// Debug helper: lets bs kill one side, then runs stateHandling so the battle end is detected.
	/// </summary>
	public void killemall(bool npc=true) {
		bs.killemall(npc);
		stateHandling();
	}
	
    /// <summary>
    /// Plays a clip on the AudioSource of the camera rendering the User Interface layer, adding one
    /// if it has none; the source is cached in jsource for later calls and uses NGUI's sound volume
    /// and normal pitch.
    /// </summary>
    void PlayJingle(AudioClip clip){
 
     if(jsource==null){
     Camera uiCam = NGUITools.FindCameraForLayer(LayerMask.NameToLayer("User Interface"));
       jsource = uiCam.GetComponent<AudioSource>();
 
       if(jsource==null)
        jsource = uiCam.gameObject.AddComponent<AudioSource>();
     }
    
     jsource.volume = NGUITools.soundVolume;
     jsource.pitch = 1f;
     jsource.PlayOneShot(clip);
    }
    
	/// <summary>
	/// Locks input through the raw field, shows the victory or defeat message, plays the matching
	/// jingle if one is assigned, then waits delay seconds (2.5 from its callers) before endBattle.
	/// Any non-victory result shows the defeat message, but only fleeordie plays the defeat jingle.
	/// </summary>
	IEnumerator EndBattleDelayed(float delay) {
		_inputlocked = true;
        EnqueueAtEndEnabled = false;
        RepeatLastAttackEnabled = false;

		DDCharacters.updateCharacterView (false);
		if (bs.result == BattleResult.victory) {
			Messagebox.show("fighttxt_victory",false);
		} else {
			Messagebox.show("fighttxt_defeat",false);
		}
        if (bs.result == BattleResult.victory){
        if(audioset.victory != null)
        {
         Debug.Log("Playing Victory Jingle");
         PlayJingle(audioset.victory);
        }
        }
        if (bs.result == BattleResult.fleeordie){
        if(audioset.defeat != null)
        {
         Debug.Log("Playing Defeat Jingle");
    	 PlayJingle(audioset.defeat);
        }
        }
        yield return new WaitForSeconds(delay);
		endBattle(false);
	}
	
	/// <summary>
	/// Tears the battle down once, guarded by inBattle: brings back the location or controller,
	/// destroys the arena and every HUD, then finalizes. force skips rewards and result handling
	/// and finalizes as forced. Victory checks achievements, awards XP and shows loot if there is
	/// any; other results check for party death.
	/// </summary>
	public void endBattle(bool force=false) {
		if (inBattle) {
			inBattle = false;
		fightcam.SetActive(false);
		bav.closeBattle();
		if (MCP.mInst.currentControl == null) {
                Debug.Log("Currentcontrol is null, activating CurrentLocation");
                // The party object is shown again only when the location is not a MapView.
                MCP.mInst.currentParty.SetActive(!(MCP.mInst.currentLocation is MapView));
				MCP.mInst.currentLocation.gameObject.SetActive(true);
				MCP.lockMovementScene = false;
		} else {
                Debug.Log("Currentcontrol is NOT null, reactivating");
				MCP.mInst.currentControl.ins.gameObject.SetActive(true);
		}
		Debug.Log("Destroying Battle");
		GameObject.Destroy(scene);
      foreach (BattleCharBehaviour bcb in forvisual.Values) {
         GameObject.Destroy(bcb.ui.gameObject);
      }
      forvisual.Clear();

		if (force) {
			handleBattleFinalize(true);
			return;
		}
		if (MCP.cp.bs.result == BattleResult.victory) { 
            if (gotZeroArmor == true) { // check if someone still has armor, if no just skip
                foreach (PlayerCharacter pc in MCP.cp.ap.character) {
                    if (pc.attr("RS") > 0) {
                        gotZeroArmor = false;
                        break;
                    }
                }
                if (gotZeroArmor)
                    MCP.mInst.StatsController.SetAchievementUnlocked("ACH_ARMOR_0");
			}

            // ACH_KILL_NOBODY needs every NPC team member to still have cLE above 0; one at 0 or
            // below prevents it.
            bool noNPCLE = true;
            foreach (BattleCharacter bc in bs.npcai.teamList) {
                if (bc.chara.attr("cLE") <= 0) {
                    noNPCLE = false;
                    break;
                }
            }
            if (noNPCLE) {
                MCP.mInst.StatsController.SetAchievementUnlocked("ACH_KILL_NOBODY");
            }
            
			MCP.cp.bs.awardxp (data.name, data.extraAP);
			// With loot, finalizing waits for the loot dialog's callback; without loot it happens
			// at once. The item loop only logs levels.
			if (bs.loot.entry.Count > 0) {
				foreach (ItemSet.ItemEntry e in bs.loot.entry) {
					Item i = e.item;
					if (i.level > 0) { Debug.Log ("Found Item with Level "+i.level); }
				}
				LootController.show (MCP.cp.bs.loot, true, delegate() {
					handleBattleFinalize(false);
				});
			} else {
                handleBattleFinalize(false);
            }
		} else {
            // Any non-victory result, fleeing included, runs the party-death check.
            MCP.mInst.checkPartyDeath(true);
            handleBattleFinalize(false);
        }
        }
        else { Debug.Log("Not in Battle"); }
	}
	/// <summary>
	/// Tells the location the battle ended and hands control back: with no controller,
	/// resetController plus the post-battle script; a camp controller recovers with the script; any
	/// other controller just runs the script. A forced finish with a controller present only logs a
	/// warning. The battle state is dropped in every case.
	/// </summary>
	public void handleBattleFinalize(bool forced=false) {
        Debug.Log("Finalizing Battle, forced is "+forced);
        MCP.mInst.currentLocation.battleEnded(); // notify location that battle has ended
        if (MCP.mInst.currentControl == null) {
            Debug.Log("CurrentControl is null, using resetController");
            MCP.mInst.resetController();
            executePostBattleScript();
        } else if (!forced) {
            if (MCP.mInst.currentControl is CampController) {
                Debug.Log("CurrentControl is CampController, using recoverAfterBattle"); 
				MCP.mInst.currentControl.setMenu();
                (MCP.mInst.currentControl as CampController).recoverAfterBattle(getPostBattleScript());
            } else {
                Debug.Log("CurrentControl is NOT null, using executePostBattleScript");
                executePostBattleScript();
			}
		} else {
            Debug.LogWarning("Neither unforced nor CurrentControl null ?!");
		}
		// Both references are dropped, so nothing that reads bs may run after this.
		MCP.cp.bs = null;
		bs = null;
		DDCharacters.updateCharacterView(false);
	}
	
    /// <summary>
    /// Prepends a declaration of battleresult holding the result's enum name, e.g. "var
    /// battleresult = 'victory';\n", to the battle's script; an empty script stays empty. It reads
    /// MCP.cp.bs, so it must run before handleBattleFinalize clears it.
    /// </summary>
    private string getPostBattleScript() {
		if (data.script == string.Empty) { return string.Empty; }
		return "var battleresult = '"+MCP.cp.bs.result.ToString()+"';\n"+data.script;
	}

    /// <summary>
    /// Runs the script in the current location's engine; any exception is logged instead of passed
    /// on.
    /// </summary>
    private void executePostBattleScript() {
        if (data.script != string.Empty) {
		    try {
                Debug.Log("Executing PostBattleScript for "+data.name+":\n"+getPostBattleScript());
                MCP.mInst.currentLocation.engine.Execute(getPostBattleScript());
			} catch (System.Exception e) {
				MCP.LogError("Error executing Post-Battle-Script: "+e.Message);
			}
        } else {
            Debug.Log("No PostBattleScript found for Battle "+data.name);
        }
	}
	
	/// <summary>
	/// Debug helpers that reuse the normal end and wait paths.
	/// </summary>
	public void debugCloseBattle() {
        endBattle(false);
    }

	public void debugNextChar() {
		execWait();
	}
	
	/// <summary>
	/// The sender's name picks the direction: zoomIn zooms in, any other name zooms out; press
	/// starts the zoom and release stops it.
	/// </summary>
	public void OnZoomPress(GameObject sender) {
		bav.OnZoom(sender.name == "zoomIn",true);
	}
	public void OnZoomRelease(GameObject sender) {
        bav.OnZoom(sender.name == "zoomIn", false);
    }
    /// <summary>
    /// Same press and release pattern for rotation, with rotLeft as the left direction.
    /// </summary>
    public void OnRotatePress(GameObject sender) {
        bav.OnRotate(sender.name == "rotLeft", true);
    }
    public void OnRotateRelease(GameObject sender) {
        bav.OnRotate(sender.name == "rotLeft", false);
    }
	
	/// <summary>
	/// Recentres the arena camera on the acting character.
	/// </summary>
	public void OnCenter() {
		bav.focusCameraOnField(curVisual.data.position);
	}
    /// <summary>
    /// Same pattern for tilting, with btTiltUp as the up direction.
    /// </summary>
    public void OnTiltPress(GameObject sender) {
        bav.OnTilt(sender.name == "btTiltUp", true);
    }
    public void OnTiltRelease(GameObject sender) {
        bav.OnTilt(sender.name == "btTiltUp", false);
    }
	
    /// <summary>
    /// Shows hover feedback for a character: HUD details always, and during a player turn
    /// highlights, attack cost and line of sight.
    /// </summary>
    public void OnCharacterHover(Component bcbc, bool isIn) {
        BattleCharBehaviour bcb = bcbc as BattleCharBehaviour;
        // The HUD's fixed data follows the hover even while input is locked; everything after this
        // runs only during a player turn.
        bcb.ui.setFixeddataVisible(isIn);
        if (inputlocked) {
            return;
        }

        showBPCost(0);
		if (!isIn) {
            bcb.highlight = false;
			bcb.highlight_target = false;
			bcb.setState("none");
			bav.undrawPath();
			return;
		}
        BattleCharacter who = bcb.data;
        if (who == bs.curChar) {
            bcb.highlight = true;
		} else if (bs.curChar.canAttack(who)) {
			bcb.setState("none");
            bool notToHitCalc = true;
            // Pure melee characters need no line of sight: a valid target is highlighted, enemies
            // as target and party members as ally, and a cost of 3 BP is previewed.
            if ((!bs.curChar.isRanged) && (!bs.curChar.pc.canDoMagic)) {
                if (who.isnpc) {
                    bcb.highlight_target = true;
                } else {
                    bcb.highlight = true;
                }
				showBPCost(3);
            } else {
                // draw LOS from the current character to the defender
                Point defenderpos = who.position;
                Path<Tile> losResult;
                losResult = bs.calculateLOS(bs.curChar.position, defenderpos);
                // Line of sight holds when the LOS path ends on the defender's tile; only then is
                // the target highlighted and the 3 BP cost shown.
                if (losResult.LastStep.LocationStraight.X == defenderpos.X && losResult.LastStep.LocationStraight.Y == defenderpos.Y) {
                    if (who.isnpc) {
                        bcb.highlight_target = true;
                    } else {
                        bcb.highlight = true;
                    }
                    showBPCost(3);
                    notToHitCalc = false; // we have LOS don't indicate otherwise
                }
                // notToHitCalc stays true when line of sight fails and is passed to DrawLOS with
                // the LOS path minus its last step.
                bav.DrawLOS(losResult.PreviousSteps, bs.curChar.position, defenderpos, notToHitCalc);
            }
        }
	}

    public void OnCharacterTooltip(BattleCharBehaviour bcb, bool isIn) {
    }

    /// <summary>
    /// Leads through spell casting step by step and calls itself again from each dialog callback:
    /// choose a spell, prepare it, check range, prepare again, check the target class, ask for a
    /// setting, then cast. A selSpellSetting of -99 marks a spell whose setting has not been asked
    /// yet. Any failed check warns, clears selSpell and returns, so the next attempt starts again
    /// with spell selection.
    /// </summary>
    private void HandleCastMagic(BattleCharBehaviour bcb) {
        BattleCharacter bc = bs.curChar;
        if (!bc.chara.canDoMagic) {
            return;
        }

        // Ask for a spell if none is selected yet
        if (string.IsNullOrEmpty(bc.selSpell)) {
            SpellSelection.choose(bc.pc, delegate(string spellid) {
                bc.selSpell = spellid;
                MagicSkill ms = bc.pc.magicskills[bc.selSpell];
                try {
                    ms.prepare(bc.pc.spellval(bc.selSpell), bc.pc);
                    bc.selSpellSetting = -99;
                    HandleCastMagic(bcb);
                } catch (RPGException rpge) {
                    bc.selSpell = string.Empty;
                    Messagebox.showWarn(rpge.Message, false);
                }
            }, true);
            return;
        }

        // A spell is selected, check the requirements:
        if (!string.IsNullOrEmpty(bc.selSpell)) {
            MagicSkill ms = bc.pc.magicskills[bc.selSpell];

            // Check if target is out of range
            Point tgt = bcb.data.position;
            int dist = bs.calculateDistance(bc.position, tgt);
            int skillrange = ms.range;
            // Example: distance 5 with spell range 4 is refused; a distance equal to the range is
            // allowed.
            if (dist > skillrange) {
                Messagebox.showWarn(LanveLio.Loca("battletext_targetoutofrange", dist, skillrange), false);
                bc.selSpell = string.Empty;
                bav.undrawPath();
                return;
            }

            try {
                ms.prepare(bc.pc.spellval(bc.selSpell), bc.pc);
            } catch (RPGException rpge) {
                Messagebox.showWarn(LanveLio.Loca(rpge.Message), false);
                bc.selSpell = string.Empty;
                bav.undrawPath();
                return;
            }

            // NPCType.None accepts any target; otherwise the target's class, Player for party
            // characters, must match exactly.
            if (ms.eff.needTargetClass != NPCType.None) {
                NPCType tgtType = bcb.data.isnpc ? bcb.data.npc.def.npcclass : NPCType.Player;
                if (tgtType != ms.eff.needTargetClass) {
                    Messagebox.showWarn(
                            LanveLio.Loca("spelltxt_targetclass",
                                LanveLio.Loca(string.Format("spelltxt_targetclass_{0}", (int)ms.eff.needTargetClass))),
                            false);
                    bc.selSpell = string.Empty;
                    bav.undrawPath();
                    return;
                }
            }

            // Ask for the setting if the spell needs one
            if (ms.eff.needSettings) {
                Debug.Log("Spell " + bc.selSpell + " needs settings");
                // The answer replaces -99 and the method runs again; cancelling leaves the spell
                // selected but not cast.
                if (bc.selSpellSetting == -99) {
                    CraftyInputBox.Show(ms.eff.settingsText, ms.eff.setMin, ms.eff.setMax, 1, delegate(bool success, int val) {
                        if (success) {
                            bc.selSpellSetting = val;
                            HandleCastMagic(bcb);
                        }
                    });
                    return;
                }
            } else {
                Debug.Log("Spell " + bc.selSpell + " doesn't need settings, " + ms.eff.setMin + " - " + ms.eff.setMax);
            }
        }

        // The cast is stored as the previous attack so ExecRepeatLastAttack can replay it.
        if (bc.selSpell != string.Empty) {
            bc.chosenaction = ActionChoice.magic;
            bav.undrawPath();
            BattleAttackInfo attackInfo = new BattleAttackInfo { Attacker = curVisual, Defender = bcb, ActionChoice = ActionChoice.magic };
            curVisual.SetPreviousAttack(attackInfo);
			execSpellCharacterAt(bcb.data);
		}
    }

    /// <summary>
    /// Choice ids are 0-based and the text keys 1-based: id 0 reads battletext_stance_1_help.
    /// </summary>
    private string BattleStanceTooltipCallback(int id) {
        return LanveLio.Loca(string.Format("battletext_stance_{0}_help", id + 1));
    }

    /// <summary>
    /// Only the character whose turn it is may change stance; the chosen id 0 to 2 is stored as
    /// stance 1 to 3.
    /// </summary>
    public void OnCharacterStanceClick(PlayerCharacter basechar) {
        if (inputlocked) {
            return;
        }

        if (basechar.bc == null || bs.curChar.uniqueid != basechar.bc.uniqueid) {
            Messagebox.showWarn(LanveLio.Loca("battletext_stance_onlyonturn", basechar.shortname), false);
            return;
        }

        MultiChoiceBox.show(basechar.longname,
                            LanveLio.Loca("battletext_stance_whichone", basechar.shortname),
                            new[] {
                                "battletext_stance_1",
                                "battletext_stance_2",
                                "battletext_stance_3"
                            },
                            delegate(int id) {
                                basechar.bc.SetBattleStance(id + 1);
                                DDCharacters.updateSingleCharacter(basechar.longname, false);
                            });
        MultiChoiceBox.setTooltipCallback(BattleStanceTooltipCallback);
    }

    /// <summary>
    /// Casts the spell already selected for the current character, without the dialog checks of
    /// HandleCastMagic; selSpell and selSpellSetting must be set beforehand.
    /// </summary>
    public void execCastSpellAt(BattleCharacter tgt) {
        BattleCharacter bc = bs.curChar;
        bc.chosenaction = ActionChoice.magic;
        bav.undrawPath();
        execSpellCharacterAt(tgt);
    }

    /// <summary>
    /// The attack type follows the weapon: ranged characters shoot, all others strike in melee. The
    /// attack is stored for repeating before it runs.
    /// </summary>
    private void ReallyHandleAttack(BattleCharBehaviour bcb) {
		BattleCharacter bc = bs.curChar;
        ActionChoice action = bs.curChar.isRanged ? ActionChoice.ranged : ActionChoice.melee;
        bc.chosenaction = action;
        BattleAttackInfo attackInfo = new BattleAttackInfo { Attacker = curVisual, Defender = bcb, ActionChoice = action };
        curVisual.SetPreviousAttack(attackInfo);
        execAttackCharacterAt(bcb.data); // bcb.data is target char
    }

    /// <summary>
    /// Attacking a party member needs confirmation, with no as the default, and unlocks
    /// ACH_ATTACK_PARTY once confirmed.
    /// </summary>
    private void HandleAttack(BattleCharBehaviour bcb) {
        if (!bcb.data.isnpc) {
            Confirmbox.askWarning("battletext_attackfriend", delegate(bool ok) {
                if (ok) {
                    MCP.mInst.StatsController.SetAchievementUnlocked("ACH_ATTACK_PARTY");
                    ReallyHandleAttack(bcb);
                }
            }, false); // default no
        } else {
            ReallyHandleAttack(bcb);
        }
    }

    /// <summary>
    /// Replays a stored attack with the same checks as a fresh click: attack allowed, BP, line of
    /// sight, defender alive, then weapon and distance for the action type. Most failures show a
    /// message and return false; a melee or ranged target out of reach returns false without one.
    /// For a party-member target HandleAttack only opens the confirmation, and true is returned
    /// without waiting for the answer.
    /// </summary>
    private bool RepeatAttack(BattleAttackInfo attackInfo) {
        if (attackInfo == null) {
            log.Error(Logger.User.Dev, "attackInfo == null");
            return false;
        } else if (attackInfo.Attacker == null) {
            log.Error(Logger.User.Dev, "attackInfo.Attacker == null");
            return false;
        } else if (attackInfo.Defender == null) {
            log.Error(Logger.User.Dev, "attackInfo.Defender == null");
            return false;
        }

        // Can only repeat if defender is alive:
        BattleCharacter attacker = attackInfo.Attacker.data;
        BattleCharacter defender = attackInfo.Defender.data;

        if (!CheckCanAttack(attacker, defender)) {
            Messagebox.show("battletext_repeat_failed", false);
            return false;
        }
        if (!CheckMovementPoints(attacker)) {
            Messagebox.showWarn("battletext_notenoughbp", false);
            return false;
        }
        if (!CheckLineOfSightIfRangedOrMagic(attacker, defender)) {
            Messagebox.show("battletext_nolos", false);
            return false;
        }
        if (defender.IsDead) {
            Messagebox.show("battletext_repeat_failed", false);
            return false;
        }
 
        bool success = false;
        string errorMessage = string.Empty;
        bool weaponReady = false;

        switch (attackInfo.ActionChoice) {
            case ActionChoice.melee: {
                weaponReady = CheckWeaponReady(attacker, out errorMessage);
                if (weaponReady) {
                    if (CheckDistanceMelee(attacker, defender)) {
                        HandleAttack(attackInfo.Defender);
                        success = true;
                    }
                } else {
                    Messagebox.showWarn(errorMessage, false);
                    return false;
                }
                break;
            }

            case ActionChoice.ranged: {
                weaponReady = CheckWeaponReady(attacker, out errorMessage);
                if (weaponReady) {
                    if (CheckDistanceRanged(attacker, defender)) {
                        HandleAttack(attackInfo.Defender);
                        success = true;
                    }
                } else {
                    Messagebox.showWarn(errorMessage, false);
                    return false;
                }
                break;
            }

            case ActionChoice.magic: {
                if (CheckCanDoMagic(attacker)) {
                    HandleCastMagic(attackInfo.Defender);
                    success = true;
                } else {
                    Messagebox.show("battletext_repeat_failed", false);
                }
                break;
            }

            default: {
                Messagebox.show("battletext_repeat_failed", false);
                break;
            }
        }

        return success;
    }

    /// <summary>
    /// Skip requested from outside the arena; ignored while input is locked.
    /// </summary>
    public void OnExternalSkipCharacter() {
        if (inputlocked) {
            return;
        }

        execWait();
    }

	/// <summary>
	/// Handles a click on a character during a player turn. Any earlier spell choice and action are
	/// cleared first. Clicking the acting character opens its radial menu; clicking another runs
	/// the attack checks and offers magic and a weapon attack where possible.
	/// </summary>
	public void OnCharacterClick(Component bcbc) {
        BattleCharBehaviour bcb = bcbc as BattleCharBehaviour;
        if (inputlocked == false) {
			BattleCharacter bc = bs.curChar;
            bs.curChar.selSpell = string.Empty;
            bs.curChar.chosenaction = ActionChoice.none;
            bav.undrawPath();
            if (bc == bcb.data) {
                List<RadialMenu.Entry> enlist = new List<RadialMenu.Entry>();
                enlist.Add(new RadialMenu.Entry("market", "inventory", "battletext_ttopeninventory"));
				// The magic entry needs magic ability and more than 2 current AE; the callback
				// checks this again when it is chosen.
				if((bc.chara.canDoMagic)&&(bc.chara.attr("cAE") > 2)) {
                    enlist.Add(new RadialMenu.Entry("magic", "magic", "text_castspell"));
                }
                enlist.Add(new RadialMenu.Entry("sleep", "skipturn", "battletext_ttwait"));
                enlist.Add(new RadialMenu.Entry("guard", "secure", "tooltip_battle_wait_til_end"));
                if (!bc.isRanged) {
                    enlist.Add(new RadialMenu.Entry("hero_kill", "stance", LanveLio.Loca("battletext_stance_flyover",
                        LanveLio.Loca("battletext_stance_" + bc.pc.battleStance.ToString()))));
                }
                float customx = -1.0f;
                // A custom value of 60 is passed for five entries and -1 otherwise; e.g. a
                // magic-capable melee character gets all five entries.
                if (enlist.Count > 4) {
					customx = 60.0f;
				}
                RadialMenu.i.Show(enlist.ToArray(), 
                    delegate(string actionid) {
                        if (string.IsNullOrEmpty(actionid)) {
                            return;
                        }
                        switch (actionid) {
                            case "inventory": {
                                MCP.ShowCharacter(bc.pc);
                                break;
                            }

                            case "magic": {
                                if ((bc.chara.canDoMagic) && (bc.chara.attr("cAE") > 2)) {
                                    HandleCastMagic(bcb);
                                }
                                break;
                            }

                            case "skipturn": {
                                execWait();
                                break;
                            }

                            case "secure": {
                                ExecMoveCurrentToQueueEnd();
                                break;
                            }

                            case "stance": {
                                OnCharacterStanceClick(bc.pc);
                                break;
                            }
                        }
                    }, customx);
			} else {
				// Ok, char was clicked, find out what to do
				BattleCharacter cur = bs.curChar;
				BattleCharacter tgt = bcb.data;

                if (!CheckCanAttack(cur, tgt)) {
					return;
				}
                if (!CheckMovementPoints(cur)) {
                    Messagebox.showWarn("battletext_notenoughbp", false);
					return;
				}
                if (!CheckLineOfSightIfRangedOrMagic(cur, tgt)) {
                    Messagebox.show("battletext_nolos", false);
                    return;
                }

				// Can Attack? Then isRanged or not?
                List<RadialMenu.Entry> enlist = new List<RadialMenu.Entry>();
				string errorMessage = string.Empty;
                bool weaponReady = CheckWeaponReady(cur, out errorMessage);

                if (CheckCanDoMagic(cur)) {
                    enlist.Add (new RadialMenu.Entry ("magic", "castspell", "text_castspell"));
				}

                // Ranged reach is tried before melee, so at most one attack entry is added,
                // labelled by the reach that fits. With no ready weapon and no magic option, the
                // weapon's error message is shown.
                if (weaponReady) {
                    if (CheckDistanceRanged(cur, tgt)) {
                        enlist.Add (new RadialMenu.Entry ("fight", "attack", "battletext_ranged"));
				} else {
                        if (CheckDistanceMelee(cur, tgt)) {
                            enlist.Add (new RadialMenu.Entry ("fight", "attack", "battletext_melee"));
                        }
					}
                } else if (enlist.Count == 0) {
                    Messagebox.showWarn(errorMessage, false);
                    return;
				}
                
                // A single option runs at once; otherwise the entries are offered in the radial
                // menu.
                if (enlist.Count == 1) {
                    if (enlist[0].Action == "castspell") {
                        HandleCastMagic(bcb);
					} else {
                        HandleAttack(bcb);
					}
				} else {
                    RadialMenu.i.Show(enlist.ToArray(), 
                        delegate(string actionid) {
                            if (actionid == "castspell") {
                                HandleCastMagic(bcb);
                            } else if (actionid == "attack") {
                                HandleAttack(bcb);
                            }
                        });
				}
			}
		}
	}

    /// <summary>
    /// These wrappers pass straight through to the static checks in BattleAI.
    /// </summary>
    private bool CheckCanAttack(BattleCharacter attacker, BattleCharacter defender) {
        return BattleAI.CheckCanAttack(attacker, defender);
    }

    private bool CheckCanDoMagic(BattleCharacter attacker) {
        return BattleAI.CheckCanDoMagic(attacker);
    }

    private bool CheckWeaponReady(BattleCharacter attacker, out string errorMessage) {
        return BattleAI.CheckWeaponReady(attacker, out errorMessage);
    }
    
    private bool CheckMovementPoints(BattleCharacter attacker) {
        return BattleAI.CheckMovementPoints(attacker);
    }

    /// <summary>
    /// Passes unless the attacker is ranged, or magic-capable and not directly adjacent; in those
    /// cases the LOS path must end on the defender's tile.
    /// </summary>
    private bool CheckLineOfSightIfRangedOrMagic(BattleCharacter attacker, BattleCharacter defender) {
        // If not melee, need LOS here:
        var distance = new Vector2(attacker.position.X - defender.position.X, 
                                   attacker.position.Y - defender.position.Y);
        // Example: a magic user one tile away diagonally has offset (1,1) with squared length 2,
        // so line of sight is checked; directly adjacent (1,0) gives 1 and skips it.
        if (attacker.isRanged || (attacker.chara.canDoMagic && (distance.sqrMagnitude > 1.0f))) {
            bav.undrawPath();
            Point defenderpos = defender.position;
            Path<Tile> losResult;
		    losResult = bs.calculateLOS (attacker.position, defenderpos);
            if ((losResult.LastStep.LocationStraight.X != defenderpos.X) || 
                (losResult.LastStep.LocationStraight.Y != defenderpos.Y)) {
				return false;
			}
        }
        return true;
    }

    private bool CheckDistanceRanged(BattleCharacter attacker, BattleCharacter defender) {
        return BattleAI.CheckDistanceRanged(attacker, defender);
    }

    private bool CheckDistanceMelee(BattleCharacter attacker, BattleCharacter defender) {
        return BattleAI.CheckDistanceMelee(attacker, defender);
    }

    /// <summary>
    /// Reads the camera options from PlayerPrefs, with GlobalSettings as defaults, and the two
    /// battle speeds. When called from the settings during a battle with a changed speed, a notice
    /// is shown, since VisualsTimeFactor only picks up the new speed in the next
    /// UpdateAutoBattleStateVariables. Health display modes are applied again to every visual that
    /// has a HUD.
    /// </summary>
    public void updateOptions(bool fromSettingsChanges = false) {
		actioncam = (PlayerPrefs.GetInt("battle_killcam",GlobalSettings.sys.fightActionCam?1:0)==1)?true:false;
		movetocharcam = (PlayerPrefs.GetInt("battle_movecam",GlobalSettings.sys.fightMovetoCam?1:0)==1)?true:false;

        float battleSpeed = GetSpeedupFromDropDownIndex(PlayerPrefs.GetInt("battle_speed"), false);
        float battleSpeedAuto = GetSpeedupFromDropDownIndex(PlayerPrefs.GetInt("battle_speed_auto"), true);
        if (fromSettingsChanges && inBattle && ((battleSpeed != BattleSpeed) || (battleSpeedAuto != BattleSpeedAuto))) {
            Messagebox.show("text_settings_battlespeed_delaynotice", false);
        }

        BattleSpeed = battleSpeed;
        BattleSpeedAuto = battleSpeedAuto;
        
        if ((forvisual != null)&&(forvisual.Count > 0)) {
        	var ownHealthDisplayMode = PlayerPrefs.GetInt("battle_health_own");
	        var foeHealthDisplayMode = PlayerPrefs.GetInt("battle_health_opp");
			foreach (BattleCharBehaviour bcb in forvisual.Values) {
                if (bcb.ui == null) {
                    continue;
                }

                if (bcb.data.teamnpc) {
                    bcb.ui.setupHealthDisplay((HealthDisplay)foeHealthDisplayMode, true);
                } else {
                    bcb.ui.setupHealthDisplay((HealthDisplay) ownHealthDisplayMode, true);
                }
            }
        }
    }

    /// <summary>
    /// Syncs auto battle with its button, counts the first auto battle of a new battle once in the
    /// statistics, and picks the visual speed for the mode.
    /// </summary>
    private void UpdateAutoBattleStateVariables() {
        IsAutoBattleEnabled = buttonAutoBattle.isDown;
        if (!StatsAIBattleStarted && IsAutoBattleEnabled) {
            StatsAIBattleStarted = true;
            MCP.mInst.StatsController.IncrementAIBattles();
        }

        if (IsAutoBattleEnabled) {
            VisualsTimeFactor = BattleSpeedAuto;
        } else {
            VisualsTimeFactor = BattleSpeed;
        }
    }

    /// <summary>
    /// Maps a dropdown index to a speed factor: regular indexes 0 to 2 give 1, 2 and 4; auto
    /// indexes 0 to 4 give 1, 2, 4, 8 and 100. Any other index throws ArgumentOutOfRangeException.
    /// </summary>
    private float GetSpeedupFromDropDownIndex(int index, bool autoMode) {
        var speedsRegular = new List<float> { 1.0f, 2.0f, 4.0f };
        var speedsAuto = new List<float> { 1.0f, 2.0f, 4.0f, 8.0f, 100.0f };

        if (!autoMode) {
            return speedsRegular[index];
        } else {
            return speedsAuto[index];
        }
    }

    public void ActivateFollowCam(Transform t) {
        bav.activateFollowCam(t);
    }

    /// <summary>
    /// Forwards camera input by name; ignored before bav is bound and for unknown names.
    /// </summary>
    public void ForwardBAV(string which, Vector2 delta) {
        if (bav == null) {
            return;
        }
        switch (which) {
            case "Drag": {
                bav.OnDrag(delta);
                break;
            }
            case "DragEnd": {
                bav.OnDragEnd();
                break;
            }
            case "Scroll": {
                bav.OnScroll(delta.x);
                break;
            }
        }
    }
}
