/*
 * Converts between game items and script item objects and gives scripts access to equipped items,
 * modifiers, god grace, position and inventory changes. JSItemToItem turns script objects into
 * items for itemset building. ItemToJSItem turns items into script objects for getEquipped and
 * general states. Character indexes are wrapped to the party size, except in BreakInventoryItem,
 * which range-checks and rejects. Inventory changes end with sanitycheck or a refresh of the
 * character view.
 */
using UnityEngine;
using System;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;

public partial class LocationView {
  /// <summary>
  /// Only id may be missing, and then null is returned. count, level, uses, isBroken, isMagical,
  /// recognized, varusestype and BF are cast directly, so a JSItem from ItemToJSItem, which holds
  /// them all, converts back. Other data such as name and weight comes from the base item looked up
  /// by id.
  /// </summary>
  public virtual PRIVIVAN.Model.Item JSItemToItem(ObjectInstance jsi) {
    if (jsi["id"] == null)
      return null;
    return new Item((int)jsi["id"]) { count = (int)jsi["count"], level = (int)jsi["level"], uses = (int)jsi["uses"],
      isBroken = (bool)jsi["isBroken"], isMagical = (bool)jsi["isMagical"], recognized = (bool)jsi["recognized"], varusestype=(string)jsi["varusestype"],
      BF=(int)jsi["BF"]
    };
  }
  /// <summary>
  /// A null item gives a default JSItem with id -1. Weapon base items fill AT, PA, the KK fields,
  /// damage and skill. kkmod is filled only when a character is given, because it depends on that
  /// character's KK. Armor base items fill AT, PA and armor.
  /// </summary>
  public virtual JSItem ItemToJSItem(Item itm, PlayerCharacter pc = null) {
    if (itm == null)
      return new JSItem(engine);
    JSItem erg = new JSItem(engine);
    erg["id"] = itm.itemid;
    erg["name"] = itm.name;
    erg["count"] = itm.count;
    if (itm.expires != null)
      erg["expires"] = itm.expires.timestamp*1.0;
    erg["isMagical"] = itm.isMagical;
    erg["isBroken"] = itm.isBroken;
    erg["isPersonal"] = itm.isPersonal;
    erg["isStackable"] = itm.isStackable;
    erg["isTwohanded"] = itm.baseitem.twohanded;
    erg["uses"] = itm.uses;
    erg["level"] = itm.level;
    erg["canuse"] = itm.baseitem.canusegrid;
    erg["val"] = itm.baseitem.val;
    erg["weight"] = itm.baseitem.weight;
    erg["totalweight"] = itm.weight;
    erg["BF"] = itm.BF;
    erg["varusestype"] = itm.varusestype;
    erg["recognized"] = itm.recognized;
    if (itm.baseitem is WeaponDefinition) {
      WeaponDefinition wpn = itm.baseitem as WeaponDefinition;
      erg["AT"] = wpn.at;
      erg["PA"] = wpn.pa;
      erg["kkfrom"] = wpn.kkfrom;
      erg["kkevery"] = wpn.kkevery;
      if (pc != null)
        erg["kkmod"] = wpn.kkmod(pc.attr("KK"));
      erg["damage"] = wpn.damage.ToString();
      erg["skill"] = wpn.skill;
    }
    if (itm.baseitem is ArmorDefinition) {
      ArmorDefinition arm = itm.baseitem as ArmorDefinition;
      erg["AT"] = arm.at;
      erg["PA"] = arm.pa;
      erg["armor"] = arm.armor;
    }
    return erg;
  }

  /// gets info about the item equipped in the given inventory slot of the given character.
  /// warning. result must be checked for null or not an object
  public virtual JSItem GetEquipped(string which, int who) {
    // Both an empty slot and an unknown slot return a default JSItem with id -1, and only the
    // unknown slot is logged. Scripts should test the id.
    PlayerCharacter pp = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    if (pp.inventory.ContainsKey(which)) {
      Item i = pp.inventory[which];
      if (i == null)
        return new JSItem(engine);
      return ItemToJSItem(i, pp);
    }
    errorLog("Unknown Attribute " + which + " in Character " + pp + " (" + who + ")");
    return new JSItem(engine);
  }
  /// gets the modifier for a skill check, given the current attribs
  /// the modifier is without battle and other effects
  public virtual int GetModifier(string which, int who) {
    PlayerCharacter pp = MCP.cp.ap.character[who % MCP.cp.ap.character.Count];
    // An empty ItemEffect list means no extra item effects go into the modifier.
    return pp.getCheckModifier(which, new System.Collections.Generic.List<ItemEffect>());
  }
  /// get the current grace of a god
  public virtual int GetGodGrace(string name) {
    // Unknown god names return -99 instead of throwing.
    try {
      var god = (GodChoice)(int)Enum.Parse(typeof(GodChoice), name);
      var ret = MCP.cp.getGodState(god);
      return ret.val;
    } catch (Exception) {
      errorLog("Unknown God " + name);
      return -99;
    }
  }

  /// gets the location state of the active party
  public virtual LocState GetLocation() {
    LocState ret = new LocState(engine);
    LocationState ls = MCP.cp.ap.loc;
    ret["dungeon"] = ls.dungeon;
    ret["level"] = ls.dlevel;
    ret["x"] = ls.coords.x * 1.0;
    ret["y"] = ls.coords.y * 1.0; 
    ret["z"] = ls.coords.z * 1.0; 
    ret["rot"] = ls.rotation * 1.0;
    return ret;
  }
  /// Modifies the item in a given inventory slot of a character: uses, level, BF, broken state,
  /// moving it to another slot or character, or deleting it.
  /// who and slot are required
  public virtual void ModifyInventoryItem(ObjectInstance param) {
    // who must be a non-negative number and is wrapped to the party size. slot must exist and hold
    // an item. The steps then run in order: uses delta, setlevel, setbf, break, move, delete. An
    // invalid value stops the remaining steps, but the earlier ones stay applied.
    int who = -3; string slot = string.Empty;
    if (param["who"] != null) {
      if (!int.TryParse(param["who"].ToString(), out who)) {
        debugLog("ModifyInventoryItem: missing mandatory numeric parameter who"); return;
      }
      if (who < 0) {
        debugLog("ModifyInventoryItem: parameter who cannot be negative"); return;
      }
      who %= cp.ap.character.Count;
    } else {
      debugLog("ModifyInventoryItem: missing mandatory parameter who"); return;
    }
    PlayerCharacter pc = cp.ap.character[who];
    if (param["slot"] != null) {
      slot = param["slot"].ToString();
      if (!pc.inventory.ContainsKey(slot)) {
        debugLog("ModifyInventoryItem: unknown inventory slot '" + slot + "'"); return;
      }
    } else {
      debugLog("ModifyInventoryItem: Missing mandatory parameter slot"); return;
    }
    Item itm = pc.inventory[slot];
    if (itm == null) {
      debugLog("ModifyInventoryItem: Slot '" + slot + "' of Character '" + pc.shortname + "' is empty, nothing to modify");
      return;
    }
    int custarg;
    if (param["modifyuses"] != null) {
      if (!int.TryParse(param["modifyuses"].ToString(), out custarg)) {
        debugLog("ModifyInventoryItem: Invalid parameter format for 'modifyuses', needs to be delta-number"); return;
      }
      itm.uses += custarg;
      // Uses are capped at the usestype effect's mod. Example: uses 3, modifyuses 5 and a cap of 6
      // give 6. No lower bound is applied.
      if (itm.baseitem.hasEffect("usestype")) { // check usestype
        ItemEffect eff = itm.baseitem.getSpecificEffect("data", "usestype", string.Empty);
        if (itm.uses > eff.mod)
          itm.uses = eff.mod;
      }
    }
    if (param["setlevel"] != null) {
      if (!int.TryParse(param["setlevel"].ToString(), out custarg)) {
        debugLog("ModifyInventoryItem: Invalid parameter format for 'setlevel', needs to be number"); return;
      }
      itm.level = custarg;
    }
    if (param["setbf"] != null) {
      if (!int.TryParse(param["setbf"].ToString(), out custarg)) {
        debugLog("ModifyInventoryItem: Invalid parameter format for 'setbf', needs to be number"); return;
      }
      itm.BF = custarg;
    }
    // Only the exact string "true" breaks the item.
    if (param["break"] != null && param["break"].ToString() == "true") {
      itm.isBroken = true;
    }
    if (param["movetoslot"] != null) {
      string targetslot = param["movetoslot"].ToString();
      if (!pc.inventory.ContainsKey(targetslot)) {
        debugLog("ModifyInventoryItem: unknown inventory slot '" + targetslot + "' for movetoslot"); return;
      }
      PlayerCharacter targetpc = pc;
      // An invalid movetowho is logged and ignored, so the move stays within the same character.
      if (param["movetowho"] != null) {
        int targetwho;
        if (!int.TryParse(param["movetowho"].ToString(), out targetwho)) {
          debugLog("ModifyInventoryItem: paremter movetowho needs to be numeric, ignoring");
        } else if (targetwho < 0) {
          debugLog("ModifyInventoryItem: parameter movetowho cannot be negative, ignoring");
        } else {
          targetwho %= cp.ap.character.Count;
          targetpc = cp.ap.character[targetwho];
        }
      }
      if (targetpc == pc) {
        try {
          pc.moveInventoryItem(slot, targetslot);
        } catch (Exception e) {
          debugLog("ModifyInventoryItem: failed to move item from " + slot + " to " + targetslot + ": " + e.Message);
        }
      } else {
        // When moving to another character, the item is removed from its slot and handed to that
        // character's addToInventory, which decides where it lands. Failures are logged.
        try {
          Item moved = pc.inventory[slot];
          ItemSet.ItemEntry me = new ItemSet.ItemEntry();
          me.item = moved;
          me.originslot = slot;
          pc.removeItemFromInventory(me);
          targetpc.addToInventory(moved);
        } catch (Exception e) {
          debugLog("ModifyInventoryItem: failed to move item from " + pc.shortname + "." + slot + " to " + targetpc.shortname + "." + targetslot + ": " + e.Message);
        }
      }
    }
    // Deletes whatever sits in the original slot at this point, which after a move may differ from
    // the item that was modified.
    if (param["delete"] != null) {
      ItemSet.ItemEntry ae=new ItemSet.ItemEntry();
      ae.originslot=slot;
      ae.item=pc.inventory[slot];
      pc.removeItemFromInventory(ae);
    }
      // sanitycheck runs when every step has finished. The character screen is redrawn only if it
      // is showing.
      pc.sanitycheck();
    if (CharacterScreen.mInst.isVisible)
      CharacterScreen.mInst.UpdateAll(0.0f);
  }
  /// breaks the item in the specified slot of the given character, levels and stuff are ignored, the item is just broken!
  public virtual void BreakInventoryItem(string slot, int who) {
    // Unlike most calls, who is range-checked instead of wrapped, so 0 to party count - 1 are the
    // only accepted values.
    if (who < 0 || who >= getPartyCount()) {
      errorLog("BreakInventoryItem: Invalid parameter for 'who', needs to be between 0 and " + getPartyCount());
      return;
    }
    PlayerCharacter pc = cp.ap.character[who];
    if (!pc.inventory.ContainsKey(slot)) {
      errorLog("BreakInventoryItem: Unknown inventory slot '" + slot + "'"); return;
    } 
    if (pc.inventory[slot]==null) {
      errorLog("BreakInventoryItem: No Item found on Slot '" + slot + "'"); return;
    }
    pc.breakItem(slot);
  }
  /// Damages the current weapon,
  /// to apply the action on the active party pass -1 for who, -2 for the group,
  /// to apply the damage only on melee weapons supply meleeonly
  /// the amount parameter gives the amount of damage, the reason is embedded in the message
  public virtual void DamageCurrentWeapon(ObjectInstance param) {
    // Defaults are amount 1, reason "Bad Behaviour", who -1 and mandatory and meleeonly false.
    // bool.TryParse accepts "true" and "false" in any case. The who rules match dealDamage. The
    // weapons-broken stat is counted only when a single character is targeted.
    int amount = 1;
    if (param["amount"]!=null)
      int.TryParse(param["amount"].ToString(), out amount);
    string reason = "Bad Behaviour";
    if (param["reason"]!=null)
      reason=param["reason"].ToString();
    int who = -1;
    if (param["who"]!=null) {
      try {
        who = Convert.ToInt32(param["who"]);
      } catch (Exception) { }
    }
    bool mandatory=false;
    if (param["mandatory"]!=null)
      bool.TryParse(param["mandatory"].ToString(), out mandatory);
    bool meleeonly = false;
    if (param["meleeonly"] != null)
      bool.TryParse(param["meleeonly"].ToString(), out meleeonly);
    if (who == -2) {
      cp.DamageWeapon(reason,amount,meleeonly, mandatory);
    } else if (who == -1) { // active party
      cp.ap.DamageWeapon(reason,amount,meleeonly, mandatory);
    } else if (who >= 0) {
      int dp = who % cp.ap.character.Count;
      cp.ap.character[dp].DamageWeapon(reason,amount,meleeonly, mandatory);
      MCP.mInst.StatsController.IncrementWeaponsBroken();
    }
    DDCharacters.updateCharacterView(false);
  }
  /// <summary>
  /// who -1 searches the whole active party. Any other value picks one character by absolute value
  /// wrapped to the party size, so -2 means character 2. Matching items get the new id in place,
  /// and executeOnSpawn runs on each.
  /// </summary>
  public virtual void ReplaceItem(int who, int fromId, int toId) {
    if (who == -1) {
      foreach (var pc in cp.ap.character) {
        foreach (Item i in pc.inventory.Values) {
          if (i != null &&  i.itemid == fromId) {
            i.itemid = toId;
            i.executeOnSpawn();
          }
        }
        pc.sanitycheck();
      }
    } else {
      PlayerCharacter pc = cp.ap.character[Mathf.Abs(who) % cp.ap.character.Count];
      foreach (Item i in pc.inventory.Values) {
        if (i != null && i.itemid == fromId) {
          i.itemid = toId;
          i.executeOnSpawn();
        }
      }
      pc.sanitycheck();
    }
    DDCharacters.updateCharacterView(false);
  }
}
