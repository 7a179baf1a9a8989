using UnityEngine;
using System;
using System.Collections.Generic;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;

public partial class LocationView {
  ///sets the additional mappieces
  public virtual void addMappiece(int i) {
    bool alreadyHad = false;
    if (i == 0)
      MCP.cp.schickmap.addRandomPiece();
    else if (i < 10) {
      alreadyHad = MCP.cp.schickmap.hasMappart[i - 1];
      MCP.cp.schickmap.hasMappart[i - 1] = true;
    } else if (i == 10) // falschspiel map piece
      MCP.cp.schickmap.setFalsePiece();
    if (!alreadyHad)
      MCP.cp.awardXP("Found Map Piece", 30);
    MainquestMapDisplay.show();
  }

  /// sets the inside scene that is displayed in the next shown dialog
  public virtual void setInsideScene(string which) {
    if (currentDlg != null) {
      debugLog("Setting InsideScene to " + which + "!");
      currentDlg.insideScene = which;
    } else {
      debugLog("No currentdlg defined!");
    }
  }
  /// sets the image of the dialog window, even if was not newly rendered
  public virtual void setDialogueImage(string which) {
    if (currentDlg != null) {
      currentDlg.dialogueImage = which;
    } else if (Dialog._i.isVisible) { // Show doesn't regard weather we are in an old dlg
      Dialog._i.SetImage(which);
    }
  }
  /// gets the state of a specific building from either the current location (has only one param reuqired) or the building within
  /// a given location; the format is loc.name like saldor.schaefer
  public virtual BldState getBuildingState(string name) {
    // A name without a dot means a building of this location, which works only in a town.
    if (!name.Contains(".") && !(this is TownView)) {
      debugLog("Can't set Buildingstate of " + name + ", not in town");
      return new BldState(engine);
    }
    BuildingState bs;
    if (!name.Contains(".")) {
      bs = MCP.cp.getBuildingState(this.intname, name);
    } else {
      // "loc.building" names another location's building; for example saldor.schaefer.
      string[] strs = name.Split('.');
      bs = MCP.cp.getBuildingState(strs[0], strs[1]);
    }
    BldState ret=new BldState(engine);
    ret["val1"] = bs.val1;
    ret["val2"] = bs.val2;
    ret["val3"] = bs.val3*1.0;
    ret["valname"] = bs.valname;
    if (bs.time != null)
      ret["time"] = bs.time.timestamp*1.0;
    if (bs.expires != null)
      ret["expires"] = bs.expires.timestamp * 1.0;
    return ret;
  }
  /// same as getBuildingState, the state of a specific building can be set
  public virtual void setBuildingState(string name, ObjectInstance param) {
    if (!name.Contains(".") && !(this is TownView)) {
      debugLog("Can't set Buildingstate of " + name + ", not in town");
      return;
    }
    BuildingState bs;
    if (!name.Contains(".")) {
      bs = MCP.cp.getBuildingState(this.intname, name);
    } else {
      string[] strs = name.Split('.');
      bs = MCP.cp.getBuildingState(strs[0], strs[1]);
    }
    int val;
    if (param["val1"] != null && int.TryParse(param["val1"].ToString(), out val)) {
      bs.val1 = val;
    }
    if (param["val2"] != null && int.TryParse(param["val2"].ToString(), out val)) {
      bs.val2 = val;
    }
    float fval;
    if (param["val3"] != null && float.TryParse(param["val3"].ToString(), out fval)) {
      bs.val3 = fval;
    }
    // time and expires are game timestamps.
    if (param["time"] != null && float.TryParse(param["time"].ToString(), out fval)) {
      bs.time = new DSATime(fval);
    }
    if (param["expires"] != null && float.TryParse(param["expires"].ToString(), out fval)) {
      bs.expires = new DSATime(fval);
    }
    if (param["valname"] != null)
      bs.valname = param["valname"].ToString();
  }
  /// Shows a trader interface from within a Script
  public virtual void ShowTrader(string tradername, ObjectInstance param) {
    var trader = MCP.mInst.getTravelTrader();
    if (trader != null) {
      trader.specialtrader = tradername;
      if (param["cb"] != null)
        trader.jscallback = param["cb"].ToString();
      trader.initController();
      float buymult;
      // The value given as sellmult sets the trader's sell multiplier.
      if (param["sellmult"] != null && float.TryParse(param["sellmult"].ToString(), out buymult)) {
        trader.tdata_sellmult = buymult;
      }
      trader.OpenSell();
    } else
      UnityEngine.Debug.LogWarning("showTravelTrader: Couldn't find TraderMarketplace controller");
  }

  /// returns 1 if the given companion is present, which="any" checks for any companion
  public virtual int hasCompanion(string which) {
    if (MCP.cp.cCompanion == which)
      return 1;
    // "any" counts any companion; an empty name means that there is none.
    if (which == "any" && MCP.cp.cCompanion != string.Empty)
      return 1;
    return 0;
  }
  /// adds the companion with given id, unless a companion is already present
  public virtual void addCompanion(string which) {
    try {
      // Only one companion at a time.
      if (hasCompanion("any") > 0) {
        errorLog("Can't add Companion " + which + ", already has companion " + MCP.cp.cCompanion);
        return;
      }
      var pc = MCP.cp.addCompanion(which);
      DDCharacters.AddCharacter(pc);
      DDCharacters.reorganizeDDChars();
    } catch (Exception e) {
      Debug.LogWarning("Error adding Character: " + e.ToString());
    }
  }
  /// removes a companion given by companion intname
  public virtual void removeCompanion(string which) {
    var pc = MCP.cp.removeCompanion(which);
    DDCharacters.RemoveCharacter(pc);
    DDCharacters.reorganizeDDChars();
  }
  /// removes any character of the active party
  public virtual void removeCharacter(int which) {
    try {
      var pc = MCP.cp.ap.character[which % MCP.cp.ap.character.Count];
      MCP.cp.ap.removeCharacter(pc);
      DDCharacters.RemoveCharacter(pc);
      DDCharacters.reorganizeDDChars();
    } catch (Exception e) {
      Debug.LogException(e);
    }
  }

  /// returns the count of found map pieces
  public virtual int getMappieceCount() { return MCP.cp.schickmap.gotPieces; }
  /// ends the game, "extro" shows the extro
  public virtual void gameover(string which) {
    if (string.IsNullOrEmpty(which))
      MCP.mInst.gameover(string.Empty);
    else if (which == "extro")
      MCP.mInst.extro();
    else
      MCP.mInst.gameover(which);
  }
  /// returns 1 if the character is alive; with onlycompletely set only the durable effect "dead" counts
  public virtual int isAlive(int who, int onlycompletely) {
    int count = MCP.cp.ap.character.Count;
    // 0 checks the dead flag; any other value checks only the "dead" durable effect.
    if (onlycompletely == 0) {
      if (MCP.cp.ap.character[who % count].isDead)
        return 0;
      return 1;
    } else {
      if (MCP.cp.ap.character[who % count].hasDurableEffect("dead"))
        return 0;
      return 1;
    }
  }
  /// gets an attribute of the character, the base value if usebase is 1
  public virtual int GetCharAttribute(string which, int who, int usebase) {
    int count = MCP.cp.ap.character.Count;
    // Base values use who wrapped by the party size as well.
    if (usebase != 1)
      return MCP.cp.ap.character[who % count].attr(which);
    return MCP.cp.ap.character[who % count].attribs[which].val;
  }
  public virtual int getPartyLevel(string which) {
    int lvl = 0;
    if (which == "avg") {
      foreach (PlayerCharacter pc in MCP.cp.ap.character) {
        lvl += pc.level;
      }
      // The average is integer division: levels 3, 4 and 4 give 3.
      return lvl / MCP.cp.ap.character.Count;
    } else if (which == "max") {
      foreach (PlayerCharacter pc in MCP.cp.ap.character) {
        lvl = Mathf.Max(pc.level, lvl);
      }
    } else if (which == "min") {
      // The minimum search starts at 99.
      lvl = 99;
      foreach (PlayerCharacter pc in MCP.cp.ap.character) {
        lvl = Mathf.Min(pc.level, lvl);
      }
    }
    return lvl;
  }
  /// gets class of the character
  public virtual string GetCharClass(int who) {
    return MCP.cp.ap.character[who % MCP.cp.ap.character.Count].klasse.cclass;
  }
  /// gets the school of a character
  public virtual int GetCharSchool(int who) {
    return MCP.cp.ap.character[who % MCP.cp.ap.character.Count].klasse.school;
  }
  /// current level of the given effect of the character
  public virtual int GetCharEffect(string which, int who) {
    return MCP.cp.ap.character[who % MCP.cp.ap.character.Count].getEffect(which);
  }
  /// gets an array of all current character effect name
  public virtual ArrayInstance GetCharEffects(int who) {
    List<string> effects=new List<string>();
    var who_pc=MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
      foreach (Effect eff in who_pc.effect)
        effects.Add(eff.intname);
    return engine.Array.New(effects.ToArray());
  }
  /// returns 1 if the character is a companion, 0 otherwise
  public virtual int GetIsCompanion(int who) {
    return MCP.cp.ap.character[who % MCP.cp.ap.character.Count].isCompanion ? 1 : 0;
  }
  /// gets a skill or weapon skill of the character, who will automatically be modded
  public virtual int GetCharSkill(string which, int who) {
    PlayerCharacter pc = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    if (pc.skills.ContainsKey(which)) {
      return pc.skillval(which);
    } else if (pc.weaponskills.ContainsKey(which)) {
      return pc.weaponskills[which].val;
    } else {
      errorLog("Unknown (Weapon)Skill " + which + " in Character " + pc + " (" + who + ")");
      // -99 marks an unknown skill.
      return -99;
    }
  }
  /// gets a spell value of the character
  public virtual int GetCharSpell(string which, int who) {
    PlayerCharacter pc = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    if (pc.magicskills.ContainsKey(which)) {
      return pc.magicskills[which].val;
    } else {
      errorLog("Unknown Spell " + which + " in Character " + pc + " (" + who + ")");
      return -99;
    }
  }
  /// modifies a skill of the character given by who, who will automatically be modded
  /// sanitychecks are done
  public virtual int ModifyCharSkill(string which, int who, int delta) {
    PlayerCharacter pc = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    if (pc.skills.ContainsKey(which)) {
      pc.skills[which].val += delta;
      pc.sanitycheck();
      return pc.skills[which].val;
    } else if (pc.weaponskills.ContainsKey(which)) {
      pc.weaponskills[which].val += delta;
      pc.sanitycheck();
      return pc.weaponskills[which].val;
    } else {
      errorLog("Unknown Skill " + which + " in Character " + pc + " (" + who + ")");
      return -99;
    }
  }

  /// modifies a spell of the character given by who, who will automatically be modded
  /// sanitychecks are done
  public virtual int ModifyCharSpell(string which, int who, int delta) {
    PlayerCharacter pc = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    if (pc.magicskills.ContainsKey(which)) {
      pc.magicskills[which].val += delta;
      pc.sanitycheck();
      return pc.magicskills[which].val;
    } else {
      errorLog("Unknown Spell " + which + " in Character " + pc + " (" + who + ")");
      return -99;
    }
  }
  /// modifies an attribute of the character given by who
  /// sanitychecks are done
  public virtual int ModifyCharAttribute(string which, int who, int delta) {
    PlayerCharacter pc = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    if (pc.attribs.ContainsKey(which)) {
      pc.attribs[which].val += delta;
      pc.sanitycheck();
      return pc.attribs[which].val;
    } else {
      errorLog("Unknown Attribute " + which + " in Character " + pc + " (" + who + ")");
      return -99;
    }
  }

  /// increments a float stat
  public virtual void IncrementStatFloat(string which, double increment) {
    MCP.mInst.StatsController.IncrementStatFloat(which, (float)increment, true);
  }
  /// increments an integer stat
  public virtual void IncrementStatInt(string which, int increment) {
    MCP.mInst.StatsController.IncrementStatInt(which, increment, true);
  }
  /// gets the value of a float stat
  public virtual double GetStatFloat(string which) {
    return MCP.mInst.StatsController.GetStatFloat(which);
  }
  /// gets the value of an integer stat
  public virtual int GetStatInt(string which) {
    return MCP.mInst.StatsController.GetStatInt(which);
  }

  /// Sets an achievement in Steam
  public virtual void SetAchievement(string which) { 
    MCP.mInst.StatsController.SetAchievementUnlocked(which);
  }
}
