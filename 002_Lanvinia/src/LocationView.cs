/*
 * Hosts one Jurassic JavaScript engine per location and serves as the C# side of every location
 * script. InitEngine binds the public methods below to global script functions. Scripts call those
 * functions with plain values or JS objects, and the results usually come back later by calling a
 * named global script function through enginecall. Scripts and the engine share the party in cp,
 * the active dialog in currentDlg, the picked item in chosenItem and the interval list. InitEngine
 * must run before activateInterval or OnEnable can use that list. Casting a spell is a chain of UI
 * callbacks that all share the execspell object.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;
using static PRIVIVAN.Dice;
using MagicEffect = PRIVIVAN.Model.MagicEffect;

/// <summary>
///  Base class for all Locations Views
///  LocationViewTravelMap, MapView, TownView, DungeonView
/// </summary>
public abstract partial class LocationView : MonoBehaviour {
  /// <summary>
  /// Name of the Location, also is the internal Reference (intname) to a Location,Dungeon,Town
  /// </summary>
  [InspectorHint("Name of this individual location, also has to match the xml id; eg. 'trolpass' , '4_1'; shown in mission log"), DeveloperComment]
  public string intname;
  /// <summary>
  /// The Javascript Engine that belongs to this location
  /// </summary>
  [DeveloperComment]
  public ScriptEngine engine;

  /// <summary>
  /// True from a successful startBattle until battleEnded runs. While it is set, startBattle
  /// ignores further battle requests unless debugging is on.
  /// </summary>
  protected bool _inbattle;
  /// <summary>
  /// The location will emit mapPhoto when revisited
  /// </summary>
  [InspectorHint("The settings of the map-photo that will be shown when re-visiting the location (fow of war fully visible)"), DeveloperComment]
  public MapPhotoData mapPhoto;
  /// <summary>
  /// When a story has advanced to the quest with this id, this Location will become accessible
  /// </summary>
  [InspectorHint("when group in quest < acceptid, location will not be over map or travelmap enterable (not done for dungeons,towns, be careful); set to -1 to always allow access"), DeveloperComment]
  public int requiredid;
  /// <summary>
  /// A list of all parties (given by id) who are within this locations interaction area
  /// </summary>
  [DeveloperComment]
  public List<string> partiesInRange;
  /// <summary>
  /// The player party
  /// </summary>
  [DeveloperComment]
  public Party cp;
  /// <summary>
  /// Whether the inside scene of this location is active
  /// </summary>
  [DeveloperComment]
  public bool insideSceneActive;
  /// <summary>
  /// The multiple Party Handler script if multiple parties are active
  /// </summary>
  protected MultiPartyHandling mph;

  /// <summary>
  /// Set by the chooseItemDlg callback and read by removeChosenItem. chooseItemDlg resets it to
  /// null, so removeChosenItem only works after the player has actually picked an item.
  /// </summary>
  protected ItemSet.ItemEntry chosenItem;
  /// <summary>
  /// Name of the script function that chooseItemDlg calls back. The callback delegate reads this
  /// field when it fires, so a second chooseItemDlg before the first one closes redirects both
  /// results to the newer name.
  /// </summary>
  protected string callbackname;
  /// <summary>
  /// One repeating script timer. nextcall and interval are in MCP.currentTime units. The
  /// constructor schedules the first call one interval after creation.
  /// </summary>
  public class IntervalEntry {
    public float nextcall;
    public string name;
    public float interval;
    public bool needremoval;
    public IntervalEntry (string n, float i) {
      name = n; interval = i;
      didCall();
    }
    /// <summary>
    /// Strictly less-than, so an entry due exactly now fires on the next check.
    /// </summary>
    public bool needsCall { get { return nextcall<MCP.currentTime; } }
    /// <summary>
    /// The next due time counts from the moment of the call, not from the old due time. Example:
    /// interval 10, due at 100, called at 103, next due at 113, so lateness is never made up.
    /// </summary>
    public void didCall() { nextcall = MCP.currentTime + interval; }
  }
  /// <summary>
  /// Created at the end of InitEngine. activateInterval and deactivateInterval index it directly,
  /// so they need the engine set up first.
  /// </summary>
  protected List<IntervalEntry> intervals;
  /// <summary>
  /// The dialog that scripts are currently steering. startDialogue* and SetCurrentDlg set it,
  /// DialogDone clears it, and setInsideScene, SetDialogHeadline and getNumberDlg act on it.
  /// </summary>
  protected GeneralDialog currentDlg;
  protected DungeonCameraSetup dcs;
  public GeneralDialog cdlg {
    get {
      return currentDlg;
    }
  }
  /// <summary>
  /// Syncs the parties at once, so the handler holds current party data before any split or
  /// distance check uses it.
  /// </summary>
  public void setMPH(MultiPartyHandling _mph) {
    mph = _mph;
    mph.syncParties();
  }
  public void SetCurrentDlg(GeneralDialog gd) {
    currentDlg = gd;
  }
  public delegate void CastSpellDoneCB();
  /// <summary>
  /// Raised when a showMessage box is confirmed or a script-started dialog ends, so waiting code
  /// can go on.
  /// </summary>
  public event CastSpellDoneCB scriptMessageDisplayClosed;

  /// <summary>
  /// partiesInRange is created here, so clearPIR and updatePIR depend on Start having run.
  /// </summary>
  private void Start() {
    partiesInRange = new List<string>();
    dcs = GetComponentInChildren<DungeonCameraSetup>();
  }
  /// called whenever this script becomes active; restarts the interval calls
  private void OnEnable() {
    // Unity stops this behaviour's coroutines when its GameObject is deactivated. This restarts
    // the interval loop if entries are still pending. The null check covers activation before
    // InitEngine.
    if (intervals!=null && intervals.Count>0)
      StartCoroutine(IntervalsCaller());
  }
  // abstract methods
  public abstract void setSpecialState(string valname, string val);
  public abstract string getSpecialState(string valname);
  public abstract void UpdateMainUIView();

  // virtual functions

  /// <summary>
  /// Display name of this location in the MissionLog
  /// </summary>
  public virtual string displayname {
    // The display name is the localized text for the key intname + "_0". For example, intname
    // "4_1" looks up "4_1_0".
    get {
      return LanveLio.instance.Get(intname + "_0");
    }
  }
  /// Called when this location view became active; sets the ddmenu
  public virtual void setMenu() { Debug.LogWarning("Call to setMenu obsolete", this); updatePartypartManagement(); }
  /// turns on/of the camera for the inside scene; 
  public virtual void activateInsideScene(bool active) {
    // The party object is hidden while the inside scene shows, and shown again when it closes.
    MCP.mInst.currentParty.SetActive(!active);
    insideSceneActive = active;
  }
  /// clears the list of parties in interaction range with this location
  public virtual void clearPIR() { partiesInRange.Clear(); }
  /// updates the list of parties with one party entry
  public virtual void updatePIR(string partyid, bool inRange) {
    // Keeps the list free of duplicates. Adding a present id or removing an absent one changes
    // nothing, but the right-hand UI is refreshed either way.
    if (inRange && !partiesInRange.Contains(partyid))
      partiesInRange.Add(partyid);
    else if (!inRange && partiesInRange.Contains(partyid))
      partiesInRange.Remove(partyid);
    updatePartypartManagement();
  }
  /// Function that is called, when any active in-scene battle was ended
  public virtual void battleEnded() {
    // Clears the battle flag before re-checking distances, so a party that comes into range can
    // trigger further interaction.
    _inbattle = false;
    if (mph != null)
      mph.RecheckPartyDistances(); //anyone in near?
    UpdateMainUIView();
  }
  /// controls the options available for player Party Parties Management
  public virtual void updatePartypartManagement() {
    // Only the number of parties in range is passed on, not their ids.
    MainUIView.mInst.updateRightside(partiesInRange.Count);
  }
  /// resets and repopulates the right-hand-side dropdown menu InfoView (i.e. maps,locations,status,party-management)
  public virtual void ShowMenu() {
    Debug.LogWarning("called ShowMenu, not implemented yet");
  }
  /// Handler for all right hand side menu entrys
  public virtual void handleMenuClick(string id) {
    MainUIView.mInst.HandleRMClick(id);
  }
  /// Called when player selected that he wants to use magic
  public virtual void handleUseMagic() {
    // Starts a fresh CastingData, dropping any half-finished cast. The chosen character then goes
    // to askWhichSpell.
    execspell = new CastingData();
    CharChoiceBox.showSingle("text_whousemagic", delegate(PlayerCharacter pc) {
      askWhichSpell(pc);
    }, true, false, false);
  }
  /// called to switch the current player party
  public virtual void SwitchCurrentParty() {
    MCP.mInst.mph.switchParty();
  }

  #region magic stuff
  /// <summary>
  /// Holds the state of one cast while the UI dialogs run in turn. A setting of -99 means no spell
  /// setting has been chosen yet, and targetSelected checks for exactly that value.
  /// </summary>
  protected class CastingData {
    public PlayerCharacter caster, target;
    public MagicSkill ms;
    public int setting;
    public CastSpellDoneCB cb;
    public bool cbset;
    public CastingData() {
      caster = null;
      target = null;
      ms = null;
      setting = -99;
      cbset = false;
      cb = null;
    }
  }
  /// <summary>
  /// Reports why a character can't cast in a message box and returns false. Being unable to act is
  /// checked before the lack of magic.
  /// </summary>
  protected virtual bool canCast(PlayerCharacter pc) {
    if (!pc.canAct) {
      Messagebox.show(LanveLio.Loca("text_incapacitated", pc.shortname));
      return false;
    }
    if (!pc.canDoMagic) {
      Messagebox.show(LanveLio.Loca("text_nomagic", pc.shortname));
      return false;
    }
    return true;
  }
  protected CastingData execspell;
  /// asks which spell the given character is going to cast
  public virtual void askWhichSpell(PlayerCharacter pc, bool usecb = false, CastSpellDoneCB cb = null) {
    // A refused caster ends the chain here, and execspell stays as it was.
    if (!canCast(pc))
      return;
    // Reuses the existing execspell when one is present, so a setting already stored in it
    // survives.
    if (execspell == null)
      execspell = new CastingData();
    execspell.caster = pc;
    execspell.cbset = usecb;
    // The callback is stored only when usecb is set. execCastSpell later calls cb only when cbset
    // is true.
    if (usecb)
      execspell.cb = cb;
    try {
      // The chosen spell name comes back through spellSelected. If selection cannot start, the
      // RPGException message is shown instead.
      SpellSelection.choose(execspell.caster, spellSelected);
    } catch (RPGException e) {
      Messagebox.show(e.Message);
    }
  }
  /// special handle to use the itemlist for Analues , the item to be analyzed must not be identified
  public virtual void CastNPCAnalues(string callbackname) {
    // Lists items that are not identified. When there are none, it falls back to a selection in
    // which unidentified items are flagged. The effect is applied with no caster roll. The script
    // callback receives 1 if new information was gained, 0 if not, and -1 if the player cancelled.
    ItemSet items = MCP.cp.ap.getInventoryIdentified(false);
    if (items.entry.Count==0) {
      items = MCP.cp.ap.getInventorySelection(false); // get a selection, which has unindentified itmes flagged red
    }
    ChooseItem.ShowIS(new string[] { "spelltxt_analues" }, delegate(bool ok, ItemSet.ItemEntry which, int who) {
      if (ok) {
        var eff = new MagicEffect.Analues(0, null); //niveau etc not important
        eff.analysewhat = which;
        eff.applyEffect(new SkillRoll(), null);
        enginecall(callbackname, eff.gotAddInfo?1:0);
      } else
        enginecall(callbackname, -1);
    }, items);
  }
  /// <summary>
  /// Stores the target and prepares the spell with the caster's spell value, the same way
  /// targetSelected does, but does not go on to settings or execution.
  /// </summary>
  protected virtual void AnaluesTargetSelected(PlayerCharacter pc) {
    execspell.target = pc;
    execspell.ms.prepare(execspell.caster.spellval(execspell.ms.skillname),execspell.caster);
  }
  protected virtual void spellSelected(string spellname) {
    // An empty name means the player cancelled, so nothing else runs and execspell stays set.
    if (!string.IsNullOrEmpty(spellname)) {
      execspell.ms = execspell.caster.magicskills[spellname];
      // Spells with range 0 target the caster directly. Any positive range asks the player to pick
      // a target.
      if (execspell.ms.range > 0)
        CharChoiceBox.showSingle(LanveLio.Loca("text_whotargetmagic", execspell.ms.type.getLoca()),
          targetSelected, true, true);
      else
        targetSelected(execspell.caster);
    }
  }
  protected virtual void onSettingChosen(bool success, int val) {
    // A cancelled setting dialog ends the chain without casting.
    if (success) {
      execspell.setting = val;
      execspell.ms.setSpellSetting(val);
      execCastSpell();
    }
  }
  /// callback from spell selection
  protected virtual void targetSelected(PlayerCharacter pc) {
    execspell.target = pc;
    execspell.ms.prepare(execspell.caster.spellval(execspell.ms.skillname), execspell.caster);
    // Settings are asked for only if the effect needs them and none was chosen before. A stored
    // setting other than -99 goes straight to the cast.
    if (execspell.ms.eff.needSettings && execspell.setting == -99) {
     if (execspell.ms.skillname == "chsteigern") {
        // For chsteigern the choice index into MagicEffect.Attributo.order becomes the setting.
        // execCastSpell also passes it as the check modifier.
        string[] all = MagicEffect.Attributo.order;
        List<string> mct = new List<string>(all.Length);
        foreach (string s in all) {
          mct.Add(LanveLio.LocaAttrib(s));
        }
        MultiChoiceBox.show(execspell.ms.type.getLoca(), LanveLio.Loca(execspell.ms.eff.settingsText), mct.ToArray(), delegate(int id) {
          onSettingChosen(true, id);
        });
      } else if (execspell.ms.skillname == "analues") {
        // For analues the chosen item is stored on the effect, and the chooser's who value is
        // passed on as the setting.
        ItemSet items = MCP.cp.ap.getInventoryIdentified(false);
        if (items.entry.Count == 0) {
          items = MCP.cp.ap.getInventorySelection(false); // get a selection, which has unindentified itmes flagged red
        }
        ChooseItem.ShowIS(new string[] { "spelltxt_analues" }, delegate(bool ok, ItemSet.ItemEntry which, int who) {
          if (ok) {
            (execspell.ms.eff as MagicEffect.Analues).analysewhat = which;
            onSettingChosen(true, who);
          }
        }, items);
      } else
        CraftyInputBox.Show(execspell.ms.eff.settingsText, execspell.ms.eff.setMin, execspell.ms.eff.setMax, 1, onSettingChosen);
    } else
      execCastSpell();
  }
  protected virtual void execCastSpell() {
    if (execspell == null)
      return;
    // Set only when the player is offered a retry. It keeps execspell alive after this call so
    // that the retry can run execCastSpell again with the same data.
    bool wasInAEProblem = false;
    int settingmod = 0;
    if (execspell.ms.skillname == "chsteigern")
      settingmod = execspell.setting;
    try {
      // The target's modifier and, for chsteigern, the chosen setting both go into the roll. The
      // trailing 0 is passed as the cost argument.
      SkillRoll sr = execspell.caster.checkSpell(execspell.ms.skillname, execspell.ms.getModifier(execspell.target), settingmod, 0);
      VoiceoverSoundControl.i.HandleVOSpell(execspell.ms.type.langid, execspell.caster.geschlecht == Gender.w);
      if (sr.isSuccess) {
        // The setting is applied again before exec, so a retried cast uses the same choice.
        execspell.ms.setSpellSetting(execspell.setting); //set custom setting based on choice above
        execspell.ms.exec(sr, execspell.target, execspell.caster);
        // After a successful OdemArcanum cast, the result itemset is shown, or a notice appears
        // when it is empty.
        if (execspell.ms.eff is MagicEffect.OdemArcanum) {
          ItemSet found = (execspell.ms.eff as MagicEffect.OdemArcanum).result;
          if (found.entry.Count==0)
            Messagebox.show("spelltxt_nounknownmagicitems");
          else
            ChooseItem.ShowIS(new string[] { "spelltxt_magicitemsfound" }, null, found);
        }

        // After a successful Analues cast, the item info opens only when the spell found
        // additional information.
        if (execspell.ms.eff is MagicEffect.Analues) {
          MagicEffect.Analues analues=(execspell.ms.eff as MagicEffect.Analues);
          if (analues.gotAddInfo)
            Messagebox.show("spelltxt_analuessucc", delegate {
              ItemInfo.Show(analues.analysewhat.item);
            });
          else
            Messagebox.show("spelltxt_analuesnomoreinfo");
        }
      } else {
        // With a script callback there is no retry prompt, only a failure message. Without a
        // callback the player may try again.
        if (execspell.cbset)
          Messagebox.show("fighttxt_spellfail");                
        else {
          wasInAEProblem = true;
          // Yes calls execCastSpell recursively with the same caster, target and setting. No
          // clears execspell.
          Confirmbox.askNormal("text_spellfailed_again", delegate(bool ok) {
            if (ok)
              execCastSpell();
            else
              execspell = null;
          },true);
        }
      }
      // Characters and dungeon light are refreshed after every attempt, success or failure.
      DDCharacters.updateCharacterView(false);
      DungeonLightControl.updateDungeonLight();
      // The script callback runs after success and after failure. An RPGException skips it.
      if (execspell.cbset)
        execspell.cb();
    } catch (RPGException e) {
      // For the AE shortage exception, entries 0 and 2 of e.data are put into the localized
      // warning. Any other RPGException shows its raw message.
      if (e.Message.Contains("Not enough AE"))
        Messagebox.showWarn(LanveLio.Loca("text_notenoughae",
          execspell.caster.shortname, e.data[0], e.data[2]), false);
      else
        Messagebox.showWarn(e.Message, false);
    }
    // Clears the cast state unless a retry question is still open.
    if (!wasInAEProblem)
      execspell = null;
  }

  #endregion magic stuff
  /// <summary>
  /// Result object returned to scripts by rollCheck. The defaults are overwritten by the RollCheck*
  /// helpers and by rollCheck itself. The id default of -3 only stays if no helper sets it.
  /// </summary>
  public class Dings : ObjectInstance {
    public Dings(ScriptEngine engine) : base(engine) {
      this["result"] = "success";
      this["ok"] = true;
      this["badfail"] = false;
      this["name"] = "xy";
      this["id"] = -3;
      this["resrem"] = 0;
    }
  }
  /// <summary>
  /// Script view of a building state. getBuildingState returns these defaults unchanged when no
  /// lookup is possible.
  /// </summary>
  public class BldState : ObjectInstance {
    public BldState(ScriptEngine engine) : base(engine) {
      this["val1"] = 0;
      this["val2"] = 0;
      this["val3"] = 0.0;
      this["valname"] = "noname";
      this["time"] = 0.0;
      this["expires"] = 0.0;
    }
  }
  /// <summary>
  /// Script view of the active party's position, filled by GetLocation.
  /// </summary>
  public class LocState : ObjectInstance {
    public LocState(ScriptEngine engine) : base(engine) {
      this["dungeon"] = "none";
      this["level"] = 0;
      this["x"] = 0.0;
      this["y"] = 0.0;
      this["z"] = 0.0;
      this["rot"] = 0.0;
    }
  }
  /// <summary>
  /// Script view of a general state, filled by GetGeneralState. The items field stays null unless
  /// the state holds items.
  /// </summary>
  public class JSGenState : ObjectInstance {
    public JSGenState(ScriptEngine engine) : base(engine) {
      this["val"] = 0;
      this["sval"] = string.Empty;
      this["fval"] = 0.0f;
      this["time"] = new DSATime();
      this["items"] = null;
    }
  }
  /// <summary>
  /// Script view of one item. ItemToJSItem overwrites most fields. An id of -1 marks an empty or
  /// unknown slot for callers of getEquipped.
  /// </summary>
  public class JSItem : ObjectInstance {
    public JSItem(ScriptEngine engine) : base(engine) {
      this["id"] = -1;
      this["name"] = string.Empty;
      this["count"] = 0;
      this["expires"] = 0.0;
      this["isMagical"] = false;
      this["isBroken"] = false;
      this["isPersonal"] = false;
      this["isStackable"] = false;
      this["isTwohanded"] = false;
      this["skill"] = string.Empty;
      this["recognized"] = true;
      this["varusestype"] = string.Empty;
      this["armor"] = 0;
      this["damage"] = string.Empty;
      this["AT"] = 0;
      this["PA"] = 0;
      this["BF"] = 0;
      this["kkfrom"] = 0;
      this["kkevery"] = 0;
      this["kkmod"] = 0;
      this["uses"] = 0;
      this["level"] = 0;
      this["canuse"] = 0;
      this["val"] = 0;
      this["weight"] = 0;
      this["totalweight"] = 0;
    }

  }

  /// called by scripts when the location shall be left
  public virtual void leaveLocation() {
  }

  #region quest related (solely)
  /// returns 1 if the given hint is known to the party
  public virtual int getHintKnown(string which) {
    // Returns 1 or 0 rather than a bool, so scripts get a number.
    return cp.tipKnown(which)?1:0;
  }
  /// rounds a floating point to int (usually used if value came from a slider)
  public virtual int round(double i) {
    // Mathf.RoundToInt rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
    return Mathf.RoundToInt((float)i);
  }
  /// returns a value between 0.0 and 1.0 representing the time of day
  public virtual double getDateTime() { return MCP.cTime.timeFraction; }
  /// returns the current day in the month
  public virtual int getDateDay() { return Mathf.FloorToInt(MCP.cTime.dateFraction); }
  /// returns the weekday
  public virtual int getDateWeekday() { return MCP.cTime.weekday; }
  /// returns the season
  public virtual int getDateSeason() { return MCP.cTime.season; }
  /// sets the mission log entry to the corresponding step (step 0 the intro, e.g quest started)
  public virtual void setQuestState(string questname, int step) {
    cp.setQuestState(questname, step);
  }
  /// sets the state of the quest only if the new step is higher than the current one
  public virtual void setQuestStateInconly(string questname, int step) {
    // Only moves a quest forward. Example: at step 3, a request for step 2 or step 3 changes
    // nothing and step 5 sets 5. An unknown quest is logged but not created.
    QuestState qs = cp.getQuestState(questname);
    if (qs != null && qs.step < step)
      cp.setQuestState(questname, step);
    else if (qs == null)
      errorLog("setQuestState: Unknown Quest " + questname);
  }
  /// gets the step the given quest is in (0 returned if quest is unknown)
  public virtual int getQuestState(string questname) {
    // An unknown quest returns 0 just like a known quest at step 0. Only the log tells the two
    // apart.
    QuestState qs=cp.getQuestState(questname);
    if (qs!=null)
      return qs.step;
    errorLog("getQuestState: Unknown Quest " + questname);
    return 0;
  }
  #endregion

  #region player control
  /// gives an item to the player inventory, may fail if full
  public virtual void giveItem(int itemid, int amount) {
    // An amount of 0 is treated as 1. Negative amounts give nothing. Each loop pass builds one
    // stack of at most itemsPerStack. Example: 25 items with 10 per stack are handed out as 10, 10
    // and 5.
    if (amount == 0)
      amount = 1;
    while (amount > 0) {
      Item item = new Item(itemid);
      if (item.isStackable) {
        item.count = amount > item.baseitem.itemsPerStack ? item.baseitem.itemsPerStack : amount;
      } else
        item.count = 1;
      bool added = false;
      // Characters are tried in party order. A NotImplementedException from addToInventory moves
      // on to the next character, and the first one that accepts ends the search.
      for (int i = 0; i < cp.ap.character.Count; i++) {
        try {
          // Each character gets its own copy, so later stacks do not share an instance with this
          // one.
          var ni = new Item(item);
          cp.ap.character[i].addToInventory(ni);
          amount -= item.count;
          added = true;
          break;
        } catch (NotImplementedException) { }
      }
      // Once no character accepts a stack, the remaining amount is logged and not retried.
      if (!added) {
        errorLog("giveItem: no more slots available in active party Inventory! failed to give " + amount + "x " + item.name);
        break;
      }
    }
  }
  /// same as giveItem, but you can directly specifiy a character
  public virtual void giveItemTo(int itemid, int amount, int who) {
    // who -1 means the whole active party and goes through giveItem.
    if (who == -1) { // active party
      giveItem(itemid, amount);
      return;
    }
    if (amount == 0)
      amount = 1;
    while (amount > 0) {
      Item item = new Item(itemid);
      if (item.isStackable) {
        item.count = amount > item.baseitem.itemsPerStack ? item.baseitem.itemsPerStack : amount;
      } else
        item.count = 1;
      // The index is wrapped to the party size. Example: who 7 in a party of 6 goes to character
      // 1.
      who = who % cp.ap.character.Count; // neg overflow not covered intentionally
      bool added = false;
      // Both paths break, so each stack gets exactly one attempt at this single character. After a
      // NotImplementedException the outer check logs the remainder and stops.
      while (amount > 0) {
        try {
          cp.ap.character[who].addToInventory(item);
          amount -= item.count;
          added = true;
          break;
        } catch (NotImplementedException) {
          Debug.LogWarning("Failed adding " + item + " to inventory of " + cp.ap.character[who] + ", NotImplementedException");
          break;
        }
      }
      if (!added) {
        errorLog("giveItemTo: no more slots available in active party Inventory! failed to give " + amount + "x " + item.name);
        break; // could not give
      }
    }
  }
  /// <summary>
  /// message, callback and max are required, and each missing one logs a warning and returns false.
  /// min falls back to 0 and step to 1 when absent or unparsable. Example: {message:"m",
  /// callback:"f", max:"5"} gives min 0, max 5, step 1.
  /// </summary>
  bool parseParamsNumber(ObjectInstance param, out string msg, out string cb, out int min, out int max, out int step) {
    min = 0; max = 0; step = 0; cb = string.Empty; msg = string.Empty;
    if (param["message"] == null) {
      Debug.LogWarning("getNumber(Dlg): 'message' must be given"); return false;
    }
    if (param["callback"] == null) {
      Debug.LogWarning("getNumber(Dlg): 'callback' must be given"); return false;
    }
    if (param["max"] == null) {
      Debug.LogWarning("getNumber(Dlg): 'max' must be given"); return false;
    }
    msg = param["message"].ToString();
    cb = param["callback"].ToString();
    if (!int.TryParse(param["max"].ToString(), out max)) {
      Debug.LogWarning("getNumber: 'max' parsing failed!"); return false;
    }
    if (param["min"] == null || !int.TryParse(param["min"].ToString(), out min))
      min = 0;
    if (param["step"] == null || !int.TryParse(param["step"].ToString(), out step))
      step = 1;
    Debug.Log("ParseForGetNumber Complete");
    return true;
  }
  /// prompts the user to choose a number between min and max by displaying the CraftyInputbox
  /// calls the callback with the number that was input, or -1 if canceled
  public virtual void getNumber(ObjectInstance param) {
    string cb = string.Empty, msg = string.Empty;
    int max, min, step;
    if (parseParamsNumber(param, out msg, out cb, out min, out max, out step)) {
      CraftyInputBox.Show(msg, min, max, step, delegate(bool success, int val) {
        if (success)
          enginecall(cb, val);
        else
          enginecall(cb, -1);
      });
    }
  }
  /// same as getnumber, but calls a Dialog callback
  public virtual void getNumberDlg(ObjectInstance param) {
    string cb = string.Empty, msg = string.Empty;
    int max, min, step;
    if (parseParamsNumber(param, out msg, out cb, out min, out max, out step)) {
      Debug.Log("Showing CIB with: " + msg + ", " + cb + ", " + min + ", " + max + ", " + step);
      CraftyInputBox.Show(msg, min, max, step, delegate(bool success, int val) {
        currentDlg.callback("getNumberDlg", cb, success, val);
      });
    } else {
      Debug.LogWarning("Call to getNumberDlg failed");
    }
  }
  /// gets the total amount of money the party has
  public virtual int getWealth() {
    return cp.ap.totalWealth;
  }
  /// travels immediately to the location, no travel map is displayed (use this in specfic circumstances only, where travel time makes no sense)
  public virtual void jumpToLocation(ObjectInstance param) {
    // With x, y and z present, an exact position is built. Coordinates that fail to parse become
    // 0, a missing rot keeps the party's current rotation, and a missing lvl means level 0.
    // Without coordinates, only a change of location by name is possible.
    if (param["where"] == null) {
      errorLog("jumpToLocation: 'where' must be given"); return;
    }
    string where = param["where"].ToString();
    if (param["x"] != null && param["y"] != null && param["z"] != null) {
      LocationState jumpcoords = new LocationState();
      float x, y, z;
      if (!float.TryParse(param["x"].ToString(), out x))
        x = 0.0f;
      if (!float.TryParse(param["y"].ToString(), out y))
        y = 0.0f;
      if (!float.TryParse(param["z"].ToString(), out z))
        z = 0.0f;
      jumpcoords.coords = new Vector3(x, y, z);
      if (param["rot"] == null || !float.TryParse(param["rot"].ToString(), out x))
        jumpcoords.rotation = cp.ap.loc.rotation;
      else
        jumpcoords.rotation = x;
      int lvl;
      jumpcoords.dungeon = where;
      if (param["lvl"] == null || !int.TryParse(param["lvl"].ToString(), out lvl))
        jumpcoords.dlevel = 0;
      else
        jumpcoords.dlevel = lvl;
      // Targeting the current location teleports in place, and any other name loads that location.
      if (jumpcoords.dungeon != intname)
        MCP.mInst.LoadLocation(jumpcoords);
      else
        MCP.mInst.placePlayerAt(jumpcoords, true); // to old location, teleport only
    } else {
      if (where != intname)
        MCP.mInst.LoadLocation(where);
      else
        errorLog("jumpToLocation: 'where' " + where + " is already reached");
    }
  }
  /// change the current amount of money
  public virtual int changeWealth(int amount) {
    // Returns 1 if the change was applied and 0 if the party rejected it. The rejection reason is
    // shown to the player.
    try {
      cp.ap.changeWealth(amount);
      return 1;
    } catch (RPGException e) {
      showMessage(e.Message);
      return 0;
    }
  }
  /// returns the direction of travel in degree of a whole, 0 at north
  public virtual int getRotation() {
    // Rotation is floored to whole degrees, so 359.7 gives 359.
    return Mathf.FloorToInt(cp.ap.loc.rotation);
  }
  /// splits the active party, the given character leaves the rest of the party
  public virtual void splitLeaveCharacter(int leavingid) {
    // The leaving index must be below the party size. The other characters form the remaining
    // party, which goes to the multi-party handler, so setMPH must have run.
    if (leavingid < cp.ap.character.Count) {
      List<PlayerCharacter> restparty = new List<PlayerCharacter>(6);
      for (int i = 0; i < cp.ap.character.Count; i++)
        if (i != leavingid)
          restparty.Add(cp.ap.character[i]);
      mph.splitPartyExecute(restparty);
      setMenu();
    } else
      errorLog("splitLeaveCharacter( " + leavingid + " ) not possible, charcount is " + getPartyCount());
  }
  /// gets a static info determined by the group configuration
  public virtual int GetPartyEffect(string type) {
    // Reads the effect from MCP.cp rather than from this view's cp field.
    return MCP.cp.ap.getPartyEffect(type, true);
  }
  /// Shows the CharChoiceBox to select a single character for a given purpose (for example give something to)
  /// If player cancels callback is not called, unless it is callbackName includes 'always'
  public virtual void chooseSingleCharacter(string message, string callbackName) {
    // Case-insensitive substring test. Example: the callback name "pickAlways" contains "always",
    // so it is called with -1 even when the player cancels.
    bool always = callbackName.ToLower().Contains("always");

    CharChoiceBox.showSingle(message, delegate(PlayerCharacter choice) {
      // The picked character is mapped back to its index in the active party by id. -1 means
      // cancelled or not found.
      int ep = -1;
      if (choice != null) {
        for (int i = 0; i < cp.ap.character.Count; i++) {
          if (cp.ap.character[i].id == choice.id) {
            ep = i;
            break;
          }
        }
      }
      if (ep > -1 || always)
        enginecall(callbackName, ep);
    }, false, false, always);
  }
  /// returns the rope length provided by the active party (charid -1) or by a character
  public virtual int findRopeLength(int charid) {
    // charid -1 asks the whole active party, and any other value indexes one character directly
    // without wrapping.
    int ropeLength = 0;
    if (charid == -1) {
      ropeLength = cp.ap.getPartyEffect("providerope", false);
    } else
      ropeLength = cp.ap.character[charid].getEffect("providerope");
    return ropeLength;
  }
  /// returns 1 if a character of the given class has an item of at least the required level equipped
  public virtual int findRitualEnchantment(string cclass, int level) {
    // Searches every inventory slot of each character whose class matches, and returns 1 at the
    // first item at or above the level. Empty slots are skipped.
    int found = 0;
    foreach (PlayerCharacter pc in cp.ap.character) {
      if (pc.klasse.cclass == cclass) {
        foreach (Item i in pc.inventory.Values) {
          if (i != null && i.level >= level)
            return 1;
        }
      }
    }
    return found;
  }
  /// automatically saves the game
  public virtual void autoSave() { MCP.mInst.SaveGame("auto"); }
  /// short for cp.ap.character.Count
  public virtual int getPartyCount() { return cp.ap.character.Count; }
  /// gets the total character count of all party parts combined
  public virtual int GetTotalPartyCount() {
    // Adds up the characters of every party part, not just the active one.
    int count = 0;
    foreach (PartyPart pp in cp.partypart) {
      count += pp.character.Count;
    }
    return count;
  }
  /// Not Implemented, Create new Itemset Definition, or don't use
  public virtual void showItemset(string setname) {
    errorLog("showItemset: Not Implemented");
  }
  /// <summary>
  /// Builds an ItemSet from one of three script forms. items is an array of item objects, list is
  /// an array of ids with count 1 each, and doublelist holds id,count pairs. Every loop stops at
  /// the first missing element. Example: doublelist [12,3,40,1] gives item 12 three times and item
  /// 40 once. Returns null, with a log entry, if none of the three is given.
  /// </summary>
  ItemSet JStoItemset(ObjectInstance param) {
    int i = 0, id;
    ItemSet items = new ItemSet();
    ObjectInstance atlist = (ObjectInstance)param["items"];
    if (atlist != null) {
      while (atlist[i] != null) {
        if (atlist[i] is ObjectInstance) {
          Item item = JSItemToItem(atlist[i] as ObjectInstance);
          if (item != null)
            items.AddItem(item, item.count);
        }
        ++i;
      }
      return items;
    } else {
      atlist = (ObjectInstance)param["list"];
      bool usecounts = false;
      if (atlist==null) { //optionally use list, then all counts are 1, "doublelist" then take pairs of id-counts
        atlist = (ObjectInstance)param["doublelist"];
        if (atlist == null) {
         errorLog("Missing required parameter 'list' or 'doublelist'");
          return null;
        }
        usecounts = true;
      }
      string unknownids = string.Empty;
      while (atlist[i] != null) {
        if (int.TryParse(atlist[i].ToString(), out id)) {
          try {
            Item ni = new Item(id);
            // In doublelist mode, a count that fails to parse falls back to adding 1.
            if (usecounts && int.TryParse(atlist[i+1].ToString(), out id))
              items.AddItem(ni, id);
            else
              items.AddItem(ni,1);
          } catch (UnityEngine.MissingReferenceException) {
            // Unknown ids are collected and logged once at the end, and the other ids are still
            // added.
            unknownids += "Itemid " + id + " unknown\n";
          }
        } else {
          unknownids += "Failed to Int-Parse " + param[i] + "\n";
        }
        i++;
        // In doublelist mode the index moves by two per pair, so counts are never read as ids.
        if (usecounts) // skip counts
          i = i + 1;
      }
      if (unknownids != string.Empty)
        errorLog(unknownids);
    }
    return items;
  }
  /// Display an itemset (json parameters). The function is non blocking (asynchrounes),
  /// the cb will be called when the player has finished loot.
  public virtual void showItemsetList(ObjectInstance param) {
    // Unlike most callbacks here, cb is a script source string passed to engine.Execute, not a
    // function name. It runs when the loot window closes.
    ItemSet items = JStoItemset(param);
    string callback = string.Empty;
    if (param["cb"] != null)
      callback = param["cb"].ToString();
    if (callback == string.Empty) { 
      LootController.show(items, true);
    } else {
      LootController.show(items, true, delegate() {
        engine.Execute(callback);
      });
    }
  }

  public virtual int findInventoryItem(int itemid) {
    // Counts the item across the whole active party.
    return cp.ap.getItemCount(itemid, true);
  }

  public virtual int findInventoryItemAt(int charid, int itemid) {
    // The character index is wrapped to the party size.
    return cp.ap.character[charid%cp.ap.character.Count].getItemCount(itemid, true);
  }

  /// Removes the given count of an item from the active party
  public virtual int removeInventoryItem(int itemid, int cnt) {
    // Returns the requested count on success and 0 on any failure. RPGExceptions are shown to the
    // player, and other exceptions are only logged.
    try {
      cp.ap.removeInventoryItem(itemid, cnt, false);
      return cnt;
    } catch (RPGException e) {
      Debug.LogWarning("RPGEx removing items from inventory: " + e.Message);
      Messagebox.show(e.Message);
    } catch (Exception e) {
      Debug.LogError("error removing items from inventory");
      Debug.LogException(e);
    }
    return 0;
  }
  /// adds a durable effect to the party effects/character effects, given by "which"
  public virtual void addEffect(ObjectInstance param) {
    // who -1 targets the active party, -2 the whole group, and 0 or more one character wrapped to
    // the party size. Other negative values add nothing, but the view is still refreshed.
    if (param["which"] == null || param["who"] == null) {
      errorLog("addEffect: 'which' and 'who' must be given"); return;
    }
    string which = param["which"].ToString();
    int who = System.Convert.ToInt32(param["who"]);
    if (who == -1) {
      cp.ap.addDurableEffect(which, false);
    } else if (who == -2) {
      cp.addDurableEffect(which, false);
    } else if (who >= 0) {
      int eindex = who % cp.ap.character.Count;
      cp.ap.character[eindex].addDurableEffect(which, true);
    }
    DDCharacters.updateCharacterView(false);
  }
  /// removes a durable effect of the given who, which can be given by name or by type
  public virtual void removeEffect(ObjectInstance param) {
    if (param["which"] == null || param["who"] == null) {
      errorLog("removeEffect: 'which' and 'who' must be given"); return;
    }
    int who = System.Convert.ToInt32(param["who"].ToString());
    string which = param["which"].ToString();
    if (who == -2) {
      cp.removeDurableEffect(which);
    } else if (who == -1) {
      cp.ap.removeDurableEffect(which);
    } else if (who >= 0) {
      int eindex = who % cp.ap.character.Count;
      if (param["type"] != null && who >= 0) { // for ids use type!
        try { 
          var type = (DurableEffectBase.Type)(int)Enum.Parse(typeof(DurableEffectBase.Type), which);
          cp.ap.character[eindex].removeDurableEffectByType(type);
        } catch (Exception) {
          cp.ap.character[eindex].removeDurableEffect(which);
        }
      } else 
        cp.ap.character[eindex].removeDurableEffect(which);
    }
    DDCharacters.updateCharacterView(false);
  }
  /// checks if a character or the party (who -1) has a durable effect; -1 returned if parameters are missing; id can be type or name
  public virtual int hasEffect(ObjectInstance param) {
    if (param["which"] == null || param["who"] == null) {
      errorLog("removeEffect: 'which' and 'who' must be given"); return -1;
    }
    int who = System.Convert.ToInt32(param["who"].ToString());
    string which = param["which"].ToString();
    bool hasEffect = false;
    if (who >= 0) {
      int ep = who % cp.ap.character.Count;
      if (param["type"] != null) { // for type
        try {
          var type = (DurableEffectBase.Type)(int)Enum.Parse(typeof(DurableEffectBase.Type), which);
          hasEffect = cp.ap.character[ep].hasDurableEffectOfType(type);          
        } catch (Exception) {
          hasEffect = cp.ap.character[ep].hasDurableEffect(which);
        }
      } else { // for custom
        hasEffect = cp.ap.character[ep].hasDurableEffect(which);
      }
    } else if (who == -1) {
      bool use_custom = false;
      var type = DurableEffectBase.Type.other;
      // use_custom becomes true only when which parses as a type, and then the party check is by
      // type. Otherwise it checks by name.
      if (param["type"] != null) { 
        try {
          type = (DurableEffectBase.Type)(int)Enum.Parse(typeof(DurableEffectBase.Type), which);
          use_custom = true;
        } catch (Exception) { use_custom = false; }
      }
      foreach (PlayerCharacter pc in cp.ap.character) {
        if (use_custom)
          hasEffect |= pc.hasDurableEffectOfType(type);
        else
          hasEffect |= pc.hasDurableEffect(which);
        if (hasEffect)
          break;
      }
    }
    return hasEffect?1:0;
  }
  /// performs a trap, which can be prevented by a skill test
  public virtual void releaseTrap(ObjectInstance param) {
    // amount is a dice code and reason is required. The first character of the active party rolls
    // sinnensch with preventmod, which defaults to -2. On success nothing else happens. On failure
    // the reason is shown and the dice damage is dealt to the active party with the mandatory flag
    // set.
    Dice d = new Dice(6);
    if (param["amount"] == null) {
      errorLog("releaseTrap: Either amount Code (amount) must be given"); return;
    }
    d.parse(param["amount"].ToString());
    if (param["reason"] == null) {
      errorLog("releaseTrap: reason is null, but mandatory"); return;
    }
    string reason = param["reason"].ToString();
    int preventmod = -2;
    
    if (param["preventmod"] != null) {
      try { preventmod = Convert.ToInt32(param["preventmod"].ToString()); } catch (Exception) { }
    }
    Damagetype type = Damagetype.ignorers;
    if (param["type"] != null) {
      try {  type = (Damagetype)(int)Enum.Parse(typeof(Damagetype), param["type"].ToString()); } catch (Exception) { }
    }
    SkillRoll sr = cp.ap.character[0].checkSkill("sinnensch", preventmod);
    if (sr.isSuccess) {
      showMessage(LanveLio.Loca("text_preventtrap",cp.ap.character[0].shortname));
    } else {
      // With a caption, the reason opens in a Dialog, and closing it clears currentDlg. Without
      // one, a plain message box is used.
      if (param["caption"]!=null) {
        string caption = param["caption"].ToString();
        Dialog.show(reason, string.Empty, caption, delegate(int resid) {
          DialogDone();
        });
      } else
        showMessage(reason);
      cp.ap.dealDamage(reason, d, type, true);
      MCP.mInst.StatsController.SetAchievementUnlocked("ACH_TRAP");
      DDCharacters.updateCharacterView(false);
    }
  }

  /// <summary>
  /// Runs once per frame until no entries remain and then ends. activateInterval starts it again.
  /// Removal happens here, not in deactivateInterval, so an OnInterval handler that deactivates
  /// timers does not shift indices under a running scan.
  /// </summary>
  protected virtual System.Collections.IEnumerator IntervalsCaller() {
    while (intervals.Count > 0) {
      int i = 0;
      while (i < intervals.Count) {
        IntervalEntry ie = intervals[i];
        if (ie.needremoval)
          intervals.RemoveAt(i);
        else {
          if (ie.needsCall) {
            // The next due time is set before the script runs, so a handler that loops back into
            // this scan cannot fire the same entry twice.
            ie.didCall(); // set before,so recursive stuff is no problem
            enginecall("OnInterval", ie.name);
          }
          i++;
        }
      }
      yield return new WaitForEndOfFrame();
    }
  }

  /// Sets an interval with name callback OnInterval(name), starts calling every x minutes
  public virtual void activateInterval(string intervalname, int everyXminutes) {
    // The loop is started only for the first entry. A deactivated entry that hasn't been swept yet
    // still counts, so no second loop starts.
    bool start = (intervals.Count == 0);
    // Minutes become game time through DSATime.oneMinute. Example: 30 minutes give an interval of
    // 30 * oneMinute.
    intervals.Add(new IntervalEntry(intervalname, (DSATime.oneMinute * everyXminutes)));
    if (start)
      StartCoroutine(IntervalsCaller());
  }
  /// removes a prior registered name from the interval calling list
  public virtual void deactivateInterval(string intervalname) {
    // Marks every entry with that name, so duplicates all stop at the next sweep.
    for (int i = 0; i < intervals.Count; i++) {
      if (intervals[i].name == intervalname)
        intervals[i].needremoval = true;
    }
  }
  /// the current game time
  public virtual double getTime() { return MCP.currentTime; }
  /// uniform random numbers (inclusive)
  public virtual int rollRandom(int lower, int upper) {
    // The int overload of Random.Range excludes the upper bound, so the +1 makes it inclusive.
    // Example: rollRandom(1,6) calls Range(1,7) and returns 1 to 6.
    return UnityEngine.Random.Range(lower, upper + 1);
  }
  /// adds or subtracts from the grace of a god, "all" for all gods
  public virtual void modifyGodGrace(string god, int delta) {
    // Any name other than "all" must parse as a GodChoice. An unknown name throws out to the
    // script.
    if (god == "all")
      cp.modifyAllGodState(delta);
    else
      cp.modifyGodState((GodChoice)(int)Enum.Parse(typeof(GodChoice), god), delta);
  }
  /// get the short name of a specific character of the active party
  public virtual string getName(int i) {
    return cp.ap.character[i % cp.ap.character.Count].shortname;
  }

  /// get the gender of a party character
  public virtual string getGender(int i) {
    // Any gender other than m is reported as "female".
    return cp.ap.character[i % cp.ap.character.Count].geschlecht == Gender.m ? "male" : "female";
  }
  /// gets a localized string With {0},{1}..use only when you dont' know the count of xmlparams
  public virtual string getLangString(string which, ObjectInstance param) {
    // Array elements of param are read until the first missing one and passed as format arguments.
    // Example: a text "{0} has {1}" with ["x", 5] gives "x has 5".
    string cont = LanveLio.instance.Get(which);
    List<object> lp = new List<object>();
    int i = 0;
    while (param[i] != null) {
      lp.Add(param[i++].ToString());
    }
    cont = string.Format(cont, lp.ToArray());
    return cont;
  }
  /// gives an award of experience to the active party (who=-1), the group (who=-2) or a character (who>=0)
  public virtual void awardXP(string reason, int who, int amount) {
    // The reason is tagged with the location. Example: intname "4_1" and reason "door" give "[4_1]
    // door".
    reason = string.Format("[{0}] {1}", intname, reason);
    if (who == -1) {// active party
      cp.ap.awardXP(reason, amount, false, true);
    } else if (who == -2)
      cp.awardXP(reason, amount);//group
    else if (who >= 0) {
      int aw = who % cp.ap.character.Count;
      cp.ap.character[aw].awardXP(reason, amount);
    }
  }
  /// Deals damage, optionally mandatory;
  /// who: -2 grp, -1 party, else character
  public virtual void dealDamage(ObjectInstance param) {
    // The who and mandatory rules are those of addEffect. Defaults are reason "Trap", type
    // ignorers, who -1 and mandatory false. Convert.ToBoolean of a missing value gives false.
    Dice d = new Dice(6);
    if (param["amount"] == null) {
      errorLog("dealDamage: Amount-code (amount) must be given"); return;
    }
    d.parse(param["amount"].ToString());
    string reason = "Trap";
    if (param["reason"] != null)
      reason = param["reason"].ToString();
    Damagetype type = Damagetype.ignorers;
    if (param["type"] != null) {
      try {
        type = (Damagetype)(int)Enum.Parse(typeof(Damagetype), param["type"].ToString());
      } catch (Exception) { }
    }
    int who=-1;
    if (param["who"] != null) {
      try {
        who = Convert.ToInt32(param["who"]);
      } catch (Exception) { } 
    }
    bool mandatory=false;
    try {
      mandatory = Convert.ToBoolean(param["mandatory"])==true;
    } catch (Exception) { }
    if (who == -2) {
      cp.dealDamage(reason, d, type, mandatory);
    } else if (who == -1) { // active party
      cp.ap.dealDamage(reason, d, type, mandatory);
    } else if (who >= 0) {
      int dp = who % cp.ap.character.Count;
      cp.ap.character[dp].dealDamage(reason, d, type, mandatory);
    }
    DDCharacters.updateCharacterView(false);
  }

  /// Heals damage points;
  /// who: -2 grp, -1 party, else character;
  public virtual void healDamage(ObjectInstance param) {
    // Party and group heal with the dice themselves. A single character gets one roll of the dice
    // as a fixed amount.
    Dice d=new Dice(6);
    if (param["amount"]==null) {
      errorLog("dealDamage: Amount-code (amount) must be given"); return;
    }
    d.parse(param["amount"].ToString());
    int who = -1;
    if (param["who"] != null) {
      try {
        who = Convert.ToInt32(param["who"]);
      } catch (Exception) { }
    }
    if (who == -2) {
      cp.healDamage(d);
    } else if (who == -1) { // active party
      cp.ap.healDamage(d);
    } else if (who >= 0) {
      int dp = who % cp.ap.character.Count;
      cp.ap.character[dp].healDamage(d.roll(), true, false);
    }
    DDCharacters.updateCharacterView(false);
  }
  #endregion

  /// writes a msg to the logfile + console
  public virtual void debugLog(string msg) {
    MCP.Log(msg);
  }
  /// writes a colored msg to the logfile + console : types: UNDISTINGUISHABLE SKILLAUTOSUCCESS  SKILLROLLFAILURE SKILLROLLSUCCESS
  /// SPECIALATTACK  SPECIALDEFENSE PCATTACK PCEVADE DAMAGECOMBAT DAMAGEOTHER MODIFIER XPAWARD MONSTERHP MONSTERHPOOC NOT_AVAILABLE
  public virtual void debugLog(string msg, string logtype) {
    // An unknown log type name falls back to UNDISTINGUISHABLE instead of failing.
    ConsoleLogType lt = ConsoleLogType.UNDISTINGUISHABLE;
    try {
      lt = (ConsoleLogType)(int)Enum.Parse(typeof(ConsoleLogType), logtype);
    } catch {}
    MCP.LogDiceroll(msg, lt);
  }
  /// logs an error message
  public virtual void errorLog(string msg) {
    UnityEngine.Debug.LogWarning(msg);
  }
  /// shows a default message with OK and raises scriptMessageDisplayClosed when ok is pressed
  public virtual void showMessage(string message) {
    // The box's OK raises scriptMessageDisplayClosed, so code can wait for the player to read it.
    Messagebox.show(message, delegate {
      if (scriptMessageDisplayClosed != null)
        scriptMessageDisplayClosed();
    },false);
  }
  /// starts the battle with the given id, optionally in the given arena
  public virtual void startBattle(params object[] args) {
    // args[0] is the battle id and optional args[1] the arena, which otherwise comes from the
    // fight definition. An unknown id throws RPGException to the script. In debug mode only a
    // notice is shown and _inbattle stays false.
    string bid=args[0].ToString();
    string arenaid=string.Empty;
    if (args.Length>1)
      arenaid=args[1].ToString();
    if (!_inbattle && !MCP.debugging) {
      if (GlobalFight.repo.ContainsKey(bid)) {
        FightDefinition fd = GlobalFight.repo[bid];
        if (arenaid==string.Empty)
          arenaid=fd.getArena();
        MCP.startBattle(arenaid, fd);
        _inbattle = true;
      } else {
        throw new RPGException("Battle with id " + bid +  " not found in GlobalFight.repo");
      }
    } else if (MCP.debugging) {
      if (GlobalFight.repo.ContainsKey(bid))
        arenaid=GlobalFight.repo[bid].getArena();
      Messagebox.show("Debug-Mode: NOT starting battle " + bid + " in arena " + arenaid);
    }
  }

  /// Shows a customizable dialogue window
  public virtual void showDialogue(string cbname, ObjectInstance settings) {
    // Buttons come from btcap1 upward, at most six, stopping at the first gap. Example: btcap1,
    // btcap2 and btcap4 give two buttons. The result reaches OnDialogResult(cbname, resid), and
    // then currentDlg is cleared.
    string text = settings["text"] != null ? settings["text"].ToString() : string.Empty;
    string image = settings["image"] != null ? settings["image"].ToString() : string.Empty;
    string caption = settings["caption"] != null ? settings["caption"].ToString() : string.Empty;
    List<string> buttons=new List<string>();
    for (int i = 1; i <= 6; i++) {
      string key = "btcap"+i.ToString();
      if (settings[key] != null)
        buttons.Add(settings[key].ToString());
      else
        break;
    }
    if (buttons.Count == 0)
      Dialog.show(text, image, caption,
        delegate(int resid) {
          enginecall("OnDialogResult", cbname, resid);
          DialogDone();
        });
    else
      Dialog.show(text, image, caption,
          buttons.ToArray(),
          delegate(int resid) {
            enginecall("OnDialogResult", cbname, resid);
            DialogDone();
          });
  }

  /// <summary>
  /// For "best" or "worst" the scan starts from character 0 and skips others that can't act. Strict
  /// comparisons keep the earlier character on ties. Example: values 5, 8, 8 make character 1 the
  /// best. A non-numeric who means character 0. The chosen roller must be able to act.
  /// </summary>
  bool RollCheckSkill(string which, string who, int mod, ref PlayerCharacter pc, ref RollResult sr, ref Dings erg) {
    if (!SkillDefinition.skills.ContainsKey(which)) {
      debugLog("rollCheck failed, unknown skill " + which); return false;
    }
    //worst or best calc
    int roller = 0;
    if (who == "best" || who == "worst") {
      bool worst = (who == "worst");
      int bestskill = cp.ap.character[0].skillval(which);
      roller = 0;
      for (int i = 1; i < cp.ap.character.Count; i++) {
        if (!cp.ap.character[i].canAct)
          continue;
        int val = cp.ap.character[i].skillval(which);
        if ((!worst && bestskill < val) || (worst && bestskill > val)) {
          bestskill=val;
          roller = i;
        }
      }
    } else if (!int.TryParse(who, out roller)) {
      roller = 0;
    }
    pc = cp.ap.character[roller];
    if (!pc.canAct) {
      errorLog("rollCheck: actorchar '" + pc.shortname + "' can't act");
      return false;
    }
    var res = pc.checkSkill(which, mod);
    // resrem carries the rest skill points left by the roll.
    sr = res.res;
    erg["ok"] = res.isSuccess;
    erg["badfail"] = res.isBadFail;
    erg["resrem"] = res.restskill;
    erg["id"] = roller;
    return true;
  }

  /// <summary>
  /// Besides listed skills, which accepts "currentweapon", which uses the current AT or PA value,
  /// and "evade". Only type "wskillpa" rolls parade, and every other type rolls attack. No resrem
  /// is set for weapon checks.
  /// </summary>
  bool RollCheckWeapon(string which, string type, string who, int mod, ref PlayerCharacter pc, ref RollResult sr, ref Dings erg) {
    if (which != "currentweapon" && which != "evade" && !SkillDefinition.skills.ContainsKey(which)) {
      debugLog("rollCheck failed, unknown weapon skill " + which); return false;
    }
    //worst or best calc
    bool use_AT = type != "wskillpa";
    int roller = 0;
    if (who == "best" || who == "worst") {
      bool worst = (who == "worst");
      int bestskill;
      if (which=="currentweapon")
        bestskill = use_AT ? cp.ap.character[0].currat : cp.ap.character[0].currpa;
      else
        bestskill = cp.ap.character[0].weaponskillval(which, use_AT);
      roller = 0;
      for (int i = 1; i < cp.ap.character.Count; i++) {
        if (!cp.ap.character[i].canAct)
          continue;
        int val;
        if (which == "currentweapon") {
          val = use_AT ? cp.ap.character[i].currat : cp.ap.character[i].currpa;
        } else
          val = cp.ap.character[i].weaponskillval(which, use_AT);
        if ((!worst && bestskill < val) || (worst && bestskill > val)) {
          bestskill=val;
          roller = i;
        }
      }
    } else if (!int.TryParse(who, out roller)) {
      roller = 0;
    }
    pc = cp.ap.character[roller];
    if (!pc.canAct) {
      errorLog("rollCheck: actorchar '" + pc.shortname + "' can't act");
      return false;
    }
    SingleRoll sing;
    if (which == "currentweapon")
      sing=pc.checkWeapon(use_AT ? "AT" : "PA", mod, true);
    else
      sing=pc.checkWeapon(which, mod, use_AT);
    sr = sing.res;
    erg["ok"] = sing.isSuccess;
    erg["badfail"] = sing.isBadFail;
    erg["id"] = roller;
    return true;
  }

  /// <summary>
  /// A spell needs a numeric character index, which is wrapped to the party size. best and worst
  /// are refused. cost and setting default to 0 and must parse if given. The roll is refused if the
  /// caster's cAE is below cost or the spell value is below -5.
  /// </summary>
  bool RollCheckSpell(string which, string who, int mod, ObjectInstance param, ref PlayerCharacter pc, ref RollResult sr, ref Dings erg) {
    if (!SkillDefinition.magicskills.ContainsKey(which)) {
      debugLog("rollCheck failed, unknown spell " + which); return false;
    }
    if (who == "best" || who == "worst") {
      errorLog("rollCheck: type spell doesn't work with best or worst"); return false;
    }
    int roller;
    if (!int.TryParse(who, out roller)) {
      errorLog("rollCheck: type spell needs a character, failed to parse '" + who + "'"); return false;
    }
    pc = cp.ap.character[roller % cp.ap.character.Count];
    if (!pc.canDoMagic) {
      errorLog("rollCheck: type spell needs character with magic, char '" + pc.shortname + "' can't"); return false;
    }
    if (!pc.canAct) {
      errorLog("rollCheck: casterchar '" + pc.shortname + "' can't act"); return false;
    }
    if (!pc.magicskills.ContainsKey(which)) {
      errorLog("rollCheck: spell " + which + " not known (to caster?)"); return false;
    }
    int cost = 0;
    if (param["cost"] != null && !int.TryParse(param["cost"].ToString(), out cost)) {
      errorLog("rollCheck: type spell needs valid parameter cost, or not at all, failed to parse '" + param["cost"].ToString() + "'"); return false;
    }
    if (pc.attr("cAE") < cost) {
      errorLog("rollCheck: type spell cost " + cost + " > cAE " + pc.attr("cAE"));
      // A cost of -1 never triggers the player warning here, only the log entry.
      if (cost!=-1) //-1: System decides cost 
        Messagebox.showWarn(LanveLio.Loca("text_notenoughae", pc.shortname, pc.attr("cAE"), cost));
      return false;
    }
    if (pc.spellval(which) < -5) {
      errorLog("rollCheck: caster cannot speak spell,");
      Messagebox.showWarn(LanveLio.Loca("text_notenoughae", pc.shortname, pc.attr("cAE"), cost));
      return false;
    }
    int setting = 0;
    if (param["setting"] != null && !int.TryParse(param["setting"].ToString(), out setting)) {
      errorLog("rollCheck: type spell needs valid parameter setting, or not at all, failed to parse '" + param["setting"].ToString() + "'"); return false;
    }

    SkillRoll res = pc.checkSpell(which, mod, setting, cost);
    sr = res.res;
    erg["ok"] = res.isSuccess;
    erg["badfail"] = res.isBadFail;
    erg["resrem"] = res.restskill;
    erg["id"] = roller;
    // The character view is refreshed because the check may have spent AE.
    DDCharacters.updateCharacterView(false);
    return true;
  }

  /// <summary>
  /// Whether an attribute exists is checked against character 0's attributes. Choosing the roller
  /// follows the same best, worst or index rules as RollCheckSkill.
  /// </summary>
  bool RollCheckAttribute(string which, string who, int mod, ref PlayerCharacter pc, ref RollResult sr, ref Dings erg) {
    if (!cp.ap.character[0].attribs.ContainsKey(which)) {
      debugLog("rollCheck failed, unknown attribute " + which); return false;
    }
    //worst or best calc
    int roller = 0;
    if (who == "best" || who == "worst") {
      bool worst = (who == "worst");
      int bestskill = cp.ap.character[0].attr(which);
      roller = 0;
      for (int i = 1; i < cp.ap.character.Count; i++) {
        if (!cp.ap.character[i].canAct)
          continue;
        int val = cp.ap.character[i].attr(which);
        if ((!worst && bestskill < val) || (worst && bestskill > val)) {
          bestskill=val;
          roller = i;
        }
      }
    } else if (!int.TryParse(who, out roller)) {
      roller = 0;
    }
    pc = cp.ap.character[roller];
    if (!pc.canAct) {
      errorLog("rollCheck: actorchar '" + pc.shortname + "' can't act");
      return false;
    }
    SingleRoll sres = pc.checkAttribute(which, mod);
    sr = sres.res;
    erg["ok"] = sres.isSuccess;
    erg["badfail"] = sres.isBadFail;
    erg["id"] = roller;
    return true;
  }

  /// An immediate (non blocking) check, returns an object with ok (boolean), badfail, name (name of actor), result and
  /// id (index of roller), or null if something goes wrong (missing parameters, who can't act, who has no magic if type spell).
  /// who can be "best", "worst" or a character index; type can be "skill" "wskill" "wskillat" "wskillpa" "spell", anything else checks an attribute;
  /// mod is an optional modifier for the check
  public virtual Dings rollCheck(ObjectInstance param) {
    // Only which is required. who defaults to "0", type to "skill" and mod to 0. "currentweapon"
    // always takes the weapon path whatever the type. Types other than skill, wskill, wskillat,
    // wskillpa and spell roll an attribute. Any helper failure returns null to the script.
    if (param["which"] == null) {
      errorLog("rollCheck: Missing Parameter which"); return null;
    }
    string which = param["which"].ToString();
    string who = param["who"] != null ? param["who"].ToString() : "0";
    string type = "skill";
    int mod = 0;
    if (param["type"] != null)
      type = param["type"].ToString();
    if (param["mod"] != null)
      mod = System.Convert.ToInt32(param["mod"]);
    RollResult sr = default(RollResult);
    Dings erg = new Dings(engine);
    PlayerCharacter pc=null;
    if (type == "skill" && which != "currentweapon") {
      if (!RollCheckSkill(which, who, mod, ref pc, ref sr, ref erg))
        return null;
    } else if (which == "currentweapon" || type == "wskill" || type == "wskillat" || type == "wskillpa") {
      if (!RollCheckWeapon(which, type, who, mod, ref pc, ref sr, ref erg))
        return null;
    } else if (type == "spell") {
      if (!RollCheckSpell(which, who, mod, param, ref pc, ref sr, ref erg))
        return null;
    } else if (!RollCheckAttribute(which, who, mod, ref pc, ref sr, ref erg)) {
      return null;
    }
    // result is the roll's text form, and name is the roller's short name.
    erg["result"] = sr.ToString();
    erg["name"] = pc.shortname;
    return erg;
  }

  #region Item related
  /// shows a draggable item chooser, who,itemon and itemtype are only needed when a specific item is used on something
  public virtual void chooseItemDlg(ObjectInstance param) {
    // action is the first text line, and desc1 and desc2 are appended when given. needchar and
    // showequipped are cast to bool directly, so scripts must pass real booleans. The callback
    // gets itemid, name and who only on confirm, and nothing on cancel.
    chosenItem = null;
    if (param["action"] == null) {
      errorLog("chooseItem: Missing Parameter action"); return;
    }
    if (param["callback"] == null) {
      errorLog("chooseItem: Missing Parameter callback"); return;
    }
    this.callbackname = param["callback"].ToString();
    List<string> action = new List<string>(3);
    bool needchar = false;
    bool showequipped = false;
    action.Add(param["action"].ToString());
    if (param["desc1"] != null)
      action.Add(param["desc1"].ToString());
    if (param["desc2"] != null)
      action.Add(param["desc2"].ToString());
    if (param["needchar"] != null && (bool)param["needchar"] == true)
      needchar = true;
    if (param["showequipped"] != null && (bool)param["showequipped"] == true)
      showequipped = true;
    string itemon=string.Empty;
    string itemtype = string.Empty;
    if (param["itemon"] != null)
      itemon = param["itemon"].ToString();
    if (param["itemtype"] != null)
      itemtype = param["itemtype"].ToString();
    ChooseItem.ShowSpecific(action.ToArray(),
      delegate(bool ok, ItemSet.ItemEntry which, int who) {
        if (ok) {
          chosenItem = which;
          enginecall(callbackname, which.item.itemid, which.item.name, who);
        }
      }, itemon, itemtype, !showequipped, needchar);
  }
  /// removes the chosen item from the inventory, number is amount to remove; only valid to call after the chooseItem callback
  public virtual void removeChosenItem(int amount) {
    // The chosen entry's count is overwritten with amount before removal, so only that many are
    // taken from the character given by originpc.
    chosenItem.item.count=amount;    
      MCP.cp.ap.character[chosenItem.originpc].removeItemFromInventory(chosenItem);
  }
  #endregion
  /// Calls a global function of the javascript engine (this.engine); execution errors are logged
  public virtual void enginecall(string funcname, params object[] param) {
    // expanded only serves the log text, and Substring(2) drops the leading ", ". Example:
    // ("OnInterval", "rain") gives "rain". Script errors are logged. InvalidOperationException is
    // ignored for OnDialogResult and OnTimePassed and logged for other names. Other exceptions
    // reach the caller.
    string expanded = string.Empty;
    foreach (object o in param) {
      expanded += ", " + o.ToString();
    }
    if (param.Length > 0)
      expanded = expanded.Substring(2);
    try {
      engine.CallGlobalFunction(funcname, param);
    } catch (JavaScriptException e) {
      errorLog("Call to " + funcname + "( " + expanded + " ) execution error: " + e);
    } catch (InvalidOperationException e) {
      if (funcname == "OnDialogResult" || funcname == "OnTimePassed") // not important, as these functions most times shut down dialogue anyways
        return;
      Debug.LogWarning("Call to " + funcname + "( " + expanded + " ) Invalid Operation: " + e);
    }
  }
  /// The return type call to engine, see void enginecall for more info
  public virtual T enginereturn<T>(string funcname, params object[] param) {
    // Any failure is logged and default(T) is returned, so a failed int call gives 0.
    T ret = default(T);
    string expanded = string.Empty;
    foreach (object o in param) {
      expanded += ", " + o.ToString();
    }
    if (param.Length > 0)
      expanded = expanded.Substring(2);
    try {
      ret = engine.CallGlobalFunction<T>(funcname, param);
    } catch (JavaScriptException e) {
      errorLog("Call to " + funcname + "( " + expanded + " ) execution error: " + e);
    } catch (InvalidOperationException e) {
      errorLog("Call to " + funcname + "( " + expanded + " ) Invalid Operation: " + e);
    } catch (Exception e) {
      Debug.LogError("Error calling " + funcname + "( " + expanded + " ): ");
      Debug.LogException(e);
    }
    return ret;
  }
  /// Creates a new javascript engine and registers all functions available to the scripts
  protected virtual void InitEngine() {
    // Each delegate type wrapped around a method fixes the parameter and return types used for the
    // script call. Some methods are bound under two names, for example startdlg and startDialogue.
    // The interval list is created last, so interval functions work only after this runs.
    engine = new ScriptEngine();
    engine.EnableExposedClrTypes = true;
    // special states
    engine.SetGlobalFunction("setSpecialState", new DoubleString(this.setSpecialState));
    engine.SetGlobalFunction("getSpecialState", new SingleStringReturn(this.getSpecialState));
    // battle,alerts
    engine.SetGlobalFunction("showMessage", new SingleString(this.showMessage));
    engine.SetGlobalFunction("startBattle", new VarParams(this.startBattle));
    engine.SetGlobalFunction("rollCheck", new FreeParams(this.rollCheck));
    // named stuff
    engine.SetGlobalFunction("getName", new SingleIntStringReturn(this.getName));
    engine.SetGlobalFunction("getGender", new SingleIntStringReturn(this.getGender));
    engine.SetGlobalFunction("getLangString", new LangStringReturn(this.getLangString));
    // dialog related
    engine.SetGlobalFunction("showDialogue", new StringAndFree(this.showDialogue));
    // timed stuff and xp awards
    engine.SetGlobalFunction("awardXP", new StringDoubleInt(this.awardXP));
    engine.SetGlobalFunction("dealDamage", new FreeParamsIn(this.dealDamage));
    engine.SetGlobalFunction("healDamage", new FreeParamsIn(this.healDamage));
    engine.SetGlobalFunction("setHunger", new SingleInt(this.setPartyHunger));
    engine.SetGlobalFunction("setThirst", new SingleInt(this.setPartyThirst));
    engine.SetGlobalFunction("passTime", new DoubleAndString(this.passTime));
    engine.SetGlobalFunction("getTime", new GetDouble(this.getTime));
    engine.SetGlobalFunction("activateInterval", new StringInt(this.activateInterval));
    engine.SetGlobalFunction("deactivateInterval", new SingleString(this.deactivateInterval));
    // let player choose item
    engine.SetGlobalFunction("chooseItem", new FreeParamsIn(this.chooseItemDlg));
    engine.SetGlobalFunction("removeChosenItem", new SingleInt(this.removeChosenItem));
 
    //inventory management temp items
    engine.SetGlobalFunction("giveItem", new DoubleInt(this.giveItem));
    engine.SetGlobalFunction("giveItemTo", new TripleInt(this.giveItemTo));
    engine.SetGlobalFunction("showItemset", new SingleString(this.showItemset));
    engine.SetGlobalFunction("showItemsetList", new FreeParamsIn(this.showItemsetList));
    // gamelog and debug stuff
    engine.SetGlobalFunction("debugLog", new SingleString(this.debugLog));
    engine.SetGlobalFunction("debugLog", new DoubleString(this.debugLog));
    engine.SetGlobalFunction("errorLog", new SingleString(this.errorLog));
    // god grace
    engine.SetGlobalFunction("modifyGodGrace", new StringInt(this.modifyGodGrace));
    
    engine.SetGlobalFunction("rollRandom", new DoubleIntOut(this.rollRandom));
    
    engine.SetGlobalFunction("leaveLocation", new NoParam(this.leaveLocation));
    engine.SetGlobalFunction("releaseTrap", new FreeParamsIn(this.releaseTrap));
    // inventory helpers
    engine.SetGlobalFunction("findInventoryItem", new IntInOut(this.findInventoryItem));
    engine.SetGlobalFunction("findInventoryItemAt", new DoubleIntOut(this.findInventoryItemAt));
    engine.SetGlobalFunction("findRopeLength", new IntInOut(this.findRopeLength));
    engine.SetGlobalFunction("removeInventoryItem", new DoubleIntOut(this.removeInventoryItem));
    engine.SetGlobalFunction("getPartyCount", new GetInt(this.getPartyCount));
    engine.SetGlobalFunction("addEffect", new FreeParamsIn(this.addEffect));
    engine.SetGlobalFunction("removeEffect", new FreeParamsIn(this.removeEffect));
    engine.SetGlobalFunction("hasEffect", new FreeParamsIntReturn(this.hasEffect));
    // party wealth helpers
    engine.SetGlobalFunction("getWealth", new GetInt(this.getWealth));
    engine.SetGlobalFunction("changeWealth", new IntInOut(this.changeWealth));

    engine.SetGlobalFunction("getNumber", new FreeParamsIn(this.getNumber));
    engine.SetGlobalFunction("getNumberDlg", new FreeParamsIn(this.getNumberDlg));
    engine.SetGlobalFunction("autoSave", new NoParam(this.autoSave));
    engine.SetGlobalFunction("saveJourney", new NoParam(this.saveJourney));
    engine.SetGlobalFunction("continueJourney", new NoParam(this.continueJourney));
    engine.SetGlobalFunction("getRotation", new GetInt(this.getRotation));
    engine.SetGlobalFunction("splitLeaveCharacter", new SingleInt(this.splitLeaveCharacter));
    engine.SetGlobalFunction("chooseSingleCharacter", new DoubleString(this.chooseSingleCharacter));
    engine.SetGlobalFunction("jumpToLocation", new FreeParamsIn(this.jumpToLocation));
    //-STATES//
    engine.SetGlobalFunction("getQuestState", new StringIntOut(this.getQuestState));
    engine.SetGlobalFunction("setQuestState", new StringInt(this.setQuestState));
    engine.SetGlobalFunction("setQuestStateInconly", new StringInt(this.setQuestStateInconly));
    engine.SetGlobalFunction("setBuildingState", new StringAndFree(this.setBuildingState));
    engine.SetGlobalFunction("getBuildingState", new BuildingStateOut(this.getBuildingState));

    engine.SetGlobalFunction("getDateWeekday", new GetInt(this.getDateWeekday));
    engine.SetGlobalFunction("getDateSeason", new GetInt(this.getDateSeason));
    engine.SetGlobalFunction("getDateDay", new GetInt(this.getDateDay));
    engine.SetGlobalFunction("getDateTime", new GetDouble(this.getDateTime));
    engine.SetGlobalFunction("round", new DoubleToInt(this.round));
    engine.SetGlobalFunction("getHintKnown", new StringIntOut(this.getHintKnown));
    // debug
    engine.SetGlobalFunction("printSpecialStates", new NoParam(this.printSpecialStates));
    // new dialog system
    engine.SetGlobalFunction("startdlg", new SingleString(this.startDialogue));
    engine.SetGlobalFunction("startDialogue", new SingleString(this.startDialogue));
    engine.SetGlobalFunction("startDialogueCallback", new DoubleString(this.startDialogueCallback));
    engine.SetGlobalFunction("startDialogueAt", new DoubleString(this.startDialogueAt));
    // travel map calls
    engine.SetGlobalFunction("setJourneyState", new FreeParamsIn(this.setJourneyState));
    engine.SetGlobalFunction("addMappiece", new SingleInt(this.addMappiece));
    engine.SetGlobalFunction("getMappieceCount", new GetInt(this.getMappieceCount));
    engine.SetGlobalFunction("setInsideScene", new SingleString(this.setInsideScene));
    engine.SetGlobalFunction("setDialogueImage", new SingleString(this.setDialogueImage));
    // Dialog system
    engine.SetGlobalFunction("hasCompanion", new StringIntOut(this.hasCompanion));
    engine.SetGlobalFunction("addCompanion", new SingleString(this.addCompanion));
    engine.SetGlobalFunction("removeCompanion", new SingleString(this.removeCompanion));
    engine.SetGlobalFunction("removeCharacter", new SingleInt(this.removeCharacter));
    engine.SetGlobalFunction("showTrader", new StringAndFree(this.ShowTrader));
    engine.SetGlobalFunction("gameover", new SingleString(this.gameover));
    engine.SetGlobalFunction("isAlive", new DoubleIntOut(this.isAlive));
    engine.SetGlobalFunction("getPartyLevel", new StringIntOut(this.getPartyLevel));
    engine.SetGlobalFunction("findRitualEnchantment", new StringIntInOut(this.findRitualEnchantment));
    engine.SetGlobalFunction("callControlFunction", new SingleString(this.CallControlFunction));
    engine.SetGlobalFunction("callControlFunctionString", new DoubleString(this.CallControlFunctionString));
    engine.SetGlobalFunction("getCharAttribute", new StringDoubleIntOut(this.GetCharAttribute));
    engine.SetGlobalFunction("getCharSkill", new StringIntInOut(this.GetCharSkill));
    engine.SetGlobalFunction("getCharSpell", new StringIntInOut(this.GetCharSpell));
    engine.SetGlobalFunction("getCharClass", new SingleIntStringReturn(this.GetCharClass));
    engine.SetGlobalFunction("getCharSchool", new IntInOut(this.GetCharSchool));
    engine.SetGlobalFunction("getCharUniqueId", new SingleIntStringReturn(this.GetCharUniqueId));
    engine.SetGlobalFunction("isCompanion", new IntInOut(this.GetIsCompanion));
    engine.SetGlobalFunction("modifyCharSkill", new StringDoubleIntOut(this.ModifyCharSkill));
    engine.SetGlobalFunction("modifyCharSpell", new StringDoubleIntOut(this.ModifyCharSpell));
    engine.SetGlobalFunction("modifyCharAttribute", new StringDoubleIntOut(this.ModifyCharAttribute));
    // modifying and realtime stats
    engine.SetGlobalFunction("incrementStatFloat", new StringDouble(this.IncrementStatFloat));
    engine.SetGlobalFunction("incrementStatInt", new StringInt(this.IncrementStatInt));
    engine.SetGlobalFunction("getStatFloat", new StringDoubleOut(this.GetStatFloat));
    engine.SetGlobalFunction("getStatInt", new StringIntOut(this.GetStatInt));
    engine.SetGlobalFunction("setAchievement", new SingleString(this.SetAchievement));
    engine.SetGlobalFunction("getEquipped", new GetEquippedItem(this.GetEquipped));
    engine.SetGlobalFunction("getModifier", new StringIntInOut(this.GetModifier));
    engine.SetGlobalFunction("getCharEffect", new StringIntInOut(this.GetCharEffect));
    engine.SetGlobalFunction("getCharEffects", new IntArrayOut(this.GetCharEffects));
    engine.SetGlobalFunction("getGodGrace", new StringIntOut(this.GetGodGrace));
    engine.SetGlobalFunction("getLocation", new GetLocationTemplate(this.GetLocation));
    engine.SetGlobalFunction("modifyInventoryItem", new FreeParamsIn(this.ModifyInventoryItem));
    engine.SetGlobalFunction("breakInventoryItem", new StringInt(this.BreakInventoryItem));
    engine.SetGlobalFunction("damageCurrentWeapon", new FreeParamsIn(this.DamageCurrentWeapon));
    engine.SetGlobalFunction("replaceItem", new TripleInt(this.ReplaceItem));
    engine.SetGlobalFunction("generateRandomName", new StringIntStringReturn(this.GenerateRandomName));
    engine.SetGlobalFunction("getTotalPartyCount", new GetInt(this.GetTotalPartyCount));
    engine.SetGlobalFunction("fillUsesType", new SingleString(this.FillUsesType));
    engine.SetGlobalFunction("canAct", new IntInOut(this.CanCharacterAct));
    engine.SetGlobalFunction("setHeadline", new SingleString(this.SetDialogHeadline));
    engine.SetGlobalFunction("setInhabitant", new SingleString(this.SetSceneInhabitant));
    engine.SetGlobalFunction("castNpcAnalues", new SingleString(this.CastNPCAnalues));
    engine.SetGlobalFunction("hasHuntingWeapon", new IntInOut(this.hasHuntingWeapon));
    engine.SetGlobalFunction("setGeneralState", new StringAndFree(this.SetGeneralState));
    engine.SetGlobalFunction("getGeneralState", new StringGenstateOut(this.GetGeneralState));
    engine.SetGlobalFunction("showItemContainer", new FreeParamsIn(this.ShowItemContainer));
    engine.SetGlobalFunction("getPartyEffect", new StringIntOut(this.GetPartyEffect));
    intervals = new List<IntervalEntry>();
  }

  /// prints the special states (not implemented)
  public virtual void printSpecialStates() {
    errorLog("printSpecialStates: not Implemented");
  }
  /// starts the dialogue with the given name, OnDialogResult is called when it ends
  public virtual void startDialogue(string name) {
    // Dialogs started this way report to OnDialogResult(name, act).
    startDialogueCallback(name, "OnDialogResult");
  }
  /// starts the dialogue with the given name, the given callback is called when it ends
  public virtual void startDialogueCallback(string name, string cbname) {
    // The new dialog becomes currentDlg and starts at entry "1". When it ends it calls cbname, if
    // not empty, with the dialog name and the final action, then raises scriptMessageDisplayClosed
    // and clears currentDlg.
    GeneralDialog dlg = new GeneralDialog(name, MCP.cp.ap, delegate(string act) {
      if (cbname != string.Empty)
        enginecall(cbname, name, act);
      if (scriptMessageDisplayClosed != null)
        scriptMessageDisplayClosed();
      DialogDone();
    }, MCP.mInst.currentLocation);
    SetCurrentDlg(dlg);
    dlg.start("1");
  }
  /// starts (or continues) the dialogue with the given name at the given entry
  public virtual void startDialogueAt(string name, string entry) {
    // Reuses currentDlg when it already runs the named dialog, so the jump keeps that dialog's
    // state. A newly made dialog here calls no script function when it ends.
    if (currentDlg == null || currentDlg.dlg.id != name) {
      GeneralDialog dlg = new GeneralDialog(name, MCP.cp.ap, delegate(string act) {
        if (scriptMessageDisplayClosed != null)
          scriptMessageDisplayClosed();
        DialogDone();
      }, MCP.mInst.currentLocation);
      SetCurrentDlg(dlg);
    }
    currentDlg.start(entry);
  }
  /// called when a dialog was closed
  public virtual void DialogDone() {
    // After this, setInsideScene, SetDialogHeadline and getNumberDlg no longer find a dialog.
    currentDlg = null;
  }


  protected delegate int GetDouble_Unused();
  protected delegate double GetDouble();
  /// <summary>
  /// These delegate types give the script signatures for InitEngine. Their parameter and return
  /// types decide how script arguments are converted.
  /// </summary>
  protected delegate int FreeParamsIntReturn(ObjectInstance param);
  protected delegate LocState GetLocationTemplate();
  protected delegate void DoubleString(string param1, string param2);

  protected delegate void FreeParamsIn(ObjectInstance param);
  protected delegate int StringDoubleIntOut(string s1, int i1, int i2);
  protected delegate void StringDoubleInt(string s1, int i1, int i2);
  protected delegate void StringDouble(string s1, double d1);
  protected delegate void StringInt(string s1, int i1);
  protected delegate int StringIntInOut(string s1, int i1);

  protected delegate void DoubleAndString(string p, double i1);
  protected delegate void DoubleInt(int i1, int i2);
  protected delegate int DoubleIntOut(int i1, int i2);
  protected delegate int IntInOut(int i1);
  protected delegate void NoParam();
  protected delegate string SingleIntStringReturn(int param);
  protected delegate string StringIntStringReturn(string param, int param2);
  protected delegate void SingleInt(int i1);
  protected delegate void SingleString(string param);
  protected delegate void StringAndFree(string pstring, ObjectInstance param);
  protected delegate BldState BuildingStateOut(string param);
  protected delegate JSGenState StringGenstateOut(string param);
  protected delegate double StringDoubleOut(string i1);
  protected delegate int GetInt();
  protected delegate int StringIntOut(string i1);
  protected delegate string StringReturn();
  protected delegate string SingleStringReturn(string param);
  protected delegate string LangStringReturn(string param, ObjectInstance param2);
  protected delegate void TripleInt(int i1, int i2, int i3);
  protected delegate void TripleString(string param1, string param2, string param3);
  protected delegate int DoubleToInt(double i1);
  protected delegate ArrayInstance IntArrayOut(int i1);
  protected delegate JSItem GetEquippedItem(string param, int whoparam);
  protected delegate Dings FreeParams(ObjectInstance param);

  /// <summary>
  /// A params array lets scripts call startBattle with one or two arguments.
  /// </summary>
  protected delegate void VarParams(params object[] args);
}
