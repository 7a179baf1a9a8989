/*
 * Combat-time wrapper around a Character. It tracks board position and occupied tiles, facing,
 * initiative, movement points and per-round attack and block counts. It also decides whether an
 * attack is in range, and it resolves weapon breakage, weapon loss and fumble outcomes on a 2W6
 * table. The full constructor links both ways by setting the character's bc back to this wrapper.
 * Changes to grounded or death set a flag that tells the caller to rerun updateOccupation, which
 * writes tile blocking onto the board. Fields marked XmlIgnore are left out of saved battles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object=System.Object;
using Random=UnityEngine.Random;
using System.Xml.Serialization;
using Common;
using ExtensionMethods;
using TelriRix;

namespace PRIVIVAN.Model {
  public class BattleCharacter {
    /// <summary>
    /// Board points this character occupies; setPosition keeps exactly one entry, the current
    /// position.
    /// </summary>
    private List<Point> occ;
    private Character _char;
    private Point pos;
    public FaceDir facing;
    /// <summary>
    /// A number added to an NPC's shortname in cname to tell apart several NPCs of the same kind. A
    /// value of 0 means no number is shown.
    /// </summary>
    public int mid;
    public int ini;
    public bool turndone;
    public int currBP;
    private bool _grounded;
    private bool _needOccUpdate;
    public int blocksLeft;
    public int rangedLeft;
    public int meleeLeft;
    public int uniqueid;
    
    private string bcres;
    
    public bool weaponBroken;
    public bool weaponLost;
    
    public List<string> visualMessages;
    
    // not serialized elements of BattleCharacter are marked with XmlIgnore-Attribute and will be removed frorm saved battle games
    
    [XmlIgnoreAttribute]
    public UnityEngine.Object visual;
    
    [XmlIgnoreAttribute]
    public string selSpell;
    
    [XmlIgnoreAttribute]
    public string lastBumblerType;
    
    [XmlIgnoreAttribute]
    public int selSpellSetting;
    
    [XmlIgnoreAttribute]
    public ActionChoice chosenaction;

    [XmlIgnoreAttribute]
    public bool needEquipUpdate;

    /// <summary>
    /// Backing delegate for OnWeaponBroken. It is raised only by the PC branches that mark a weapon
    /// item as broken.
    /// </summary>
    private Action weaponBrokenHandlers;

    public event Action OnWeaponBroken
    {
      add 
      {
        // Lock-free add: the combined delegate is stored only if the field still holds the value
        // read before. If another thread changed it in between, the loop retries with the newer
        // value.
        Action a = this.weaponBrokenHandlers;
        for (; ; )
        {
          Action action = a;
          a = System.Threading.Interlocked.CompareExchange<Action>(ref this.weaponBrokenHandlers, (Action)System.Delegate.Combine(action, value), action);
          if (a == action)
          {
            break;
          }
        }
      }
      remove 
      {
        Action a = this.weaponBrokenHandlers;
        for (; ; )
        {
          Action action = a;
          a = System.Threading.Interlocked.CompareExchange<Action>(ref this.weaponBrokenHandlers, (Action)System.Delegate.Remove(action, value), action);
          if (a == action)
          {
            break;
          }
        }
      }
    }

    public bool grounded {
      get { return _grounded; }
      // Any change marks occupation as stale. Until updateOccupation runs, board tiles may still
      // show the old blocking state.
      set { _grounded = value; _needOccUpdate = true; }
    }
    
    public bool NeedOccupationUpdate {
      get { return _needOccUpdate; }
    }
    
    public bool isnpc {
      get { return _char is NonPlayerCharacter; }
    }

    public bool aicontrolled {
      get {
        if (isnpc) {
          return true;
        }
        var pc = (PlayerCharacter)_char;
        // PCs count as AI-controlled while under a possession effect or while acting as a
        // companion. NPCs are always AI-controlled.
        if ( pc.hasDurableEffectOfType(DurableEffectBase.Type.possession) || pc.isCompanion )
          return true;
        return false;
      }
    }
    
    public bool teamnpc = true;
    public bool AllowEnqueueAtEnd { get; set; }

    private bool _isdead;
    public bool IsDead {
      get { return _isdead; }
      set { _isdead = value;
        // Dying forces grounded so the body stops blocking its tile. Setting the value back to
        // false does not clear grounded.
        if (value) { _grounded = true; _needOccUpdate = true; }
      }
    }
    
    /// <summary>
    /// Parameterless constructor, as needed by XmlSerializer. It leaves _char and the resource path
    /// unset, so members that read the character need one assigned before use.
    /// </summary>
    public BattleCharacter() {
      occ = new List<Point>(0);
      _grounded = false;
      AllowEnqueueAtEnd = true;
      IsDead = false;
      _needOccUpdate = false;
      visualMessages = new List<string>();
    }
    
    public BattleCharacter(Character basechar, int _mid=0) {
      _char = basechar;
      _char.bc = this;
      mid = _mid;
      occ = new List<Point>(1);
      teamnpc = true;
      IsDead = false;
      _needOccUpdate = false;
      bcres = "battle/"+basechar.battleCharResource;
      // Random.Range with int arguments excludes the upper bound, so facing is one of the eight
      // directions 0 to 7.
      facing = (FaceDir)Random.Range(0,8);
      AllowEnqueueAtEnd = true;
      SetBattleStance(basechar.battleStance);
      visualMessages = new List<string>();
    }

    public void SetBattleStance(int newstance) {
      _char.battleStance = newstance;
      // The stance takes effect as a durable effect named "battlestance_" followed by the stance
      // number.
      _char.addDurableEffect("battlestance_"+_char.battleStance);
    }

    private void writeToLog(string txt) {
      MCPIF.LogDiceroll(txt, ConsoleLogType.general);
    }
    
    public void ResetForRoundStart()
    {
      AllowEnqueueAtEnd = true;
    }
    
    public void rollIni() {
      Dice initdice = new Dice(6, 0);
      // The total is base initiative plus the roll plus the "ini" attribute bonus. For example,
      // base 10, roll 4 and bonus 1 give 15.
      ini = initdice.roll();
      writeToLog(string.Format("Initiative {0}: {1} + {2} roll + {3} bonus = {4}", 
        cname,_char.initiativeBase, ini, _char.attr("ini",false), 
          _char.initiativeBase +ini + _char.attr("ini", false)));
      ini = ini + _char.initiativeBase;
      ini += _char.attr("ini",false);
      turndone = false;
      currBP = _char.attr("BP",false);
      if (isnpc) {
        blocksLeft = 1;
        // NPCs with shots use numshot as their ranged budget, otherwise numthrow. PCs get one
        // ranged, one melee and one block per round.
        rangedLeft = (npc.def.numshot > 0) ? npc.def.numshot : npc.def.numthrow;
        meleeLeft = npc.def.numatk;
      }
      else {
        blocksLeft = 1;
        rangedLeft = 1;
        meleeLeft = 1;
      }
    }
    
    public Point position {
      get { return pos;  }
      set { setPosition(value, null);  }
    }
    
    public Character chara {
      get { return _char; }
    }
    
    public NonPlayerCharacter npc {
      get { if (isnpc) return _char as NonPlayerCharacter; return null; }
      set { _char = value; }
    }
    
    public PlayerCharacter pc {
      get { if (!isnpc) return _char as PlayerCharacter; return null; }
    }
    
    public string cname {
      get { if (isnpc && (mid>0)) return string.Format("{0} {1}", _char.shortname, mid); else return _char.shortname; }
    }
    
    public void setPosition(Point newpos, Dictionary<Point,Tile> board) {
      // A null board falls back to the current battle's board. If that is also null, only pos and
      // occ change and no tile flags are touched.
      if (board == null) board = MCPIF.cp.bs.board;
      if (board != null) {
        // Old tiles are cleared before occ is replaced, otherwise they would stay marked as
        // occupied.
        foreach (Point p in occ)
          board[p].hasCharacter = false;
      }
      pos = newpos;
      occ.Clear();
      occ.Add(pos);
      if (board != null)
        updateOccupation(board);      
    }
    
    public void updateOccupation(Dictionary<Point,Tile> board) {
      foreach (Point p in occ)
        board[p].hasCharacter = !grounded;
      _needOccUpdate = false;
    }
    
    public string visualCharResource {
      get { return bcres; }
    }
    
    public void checkWeaponReady() {      
       if (isnpc) {
        UnityEngine.Debug.Log("BChar checkWeaponReady: NPCs always ready");
       } else {
         pc.checkWeaponReady(true);
       }
    }
    
    public bool HasWeaponInHand() {
      return isnpc || pc.HasWeaponInHand();
    }

    public void weaponPostAttackHandling(BattleState bs) {
      if (!isnpc) {
        Item weapon = pc.inventory["weapon"];
        Item shield = pc.inventory["shield"];
        if (weapon != null) {
          var ieffs = pc.hasItemEffect("needammo");
          // With a "needammo" effect, one unit is taken from the item in the shield slot, which
          // then acts as ammunition. The slot is emptied when the count reaches 0.
          if (ieffs.Count > 0) {
            UnityEngine.Debug.Log("Reducing Shield Item "+shield.name+" count "+shield.count+" by 1");
            pc.inventory["shield"].count -= 1;
            if (shield.count <=0 ) pc.inventory["shield"] = null;
          }
          ieffs = pc.hasItemEffect("throwing");
          // A thrown weapon is copied into the battle loot only when checkBF() returns false. One
          // is removed from the stack either way, and the slot is emptied at 0.
          if (ieffs.Count > 0) {
            if (!weapon.checkBF()) // no need to roll if weapon has unbreakable flag
              bs.loot.AddItem(new Item(weapon),1);
            pc.inventory["weapon"].count -= 1;
            if (weapon.count <=0 ) pc.inventory["weapon"] = null;
          }
          pc.updateInventoryWeight();
          pc.sanitycheck();
        }
      }      
    }
    
    public string imageCharResource {
      get { if (isnpc) { 
          if (npc.def.monsterpic != "")
            return "battle/monsterportrait/"+npc.def.monsterpic;
          else
            if (bcres == "battle/skeleton_accessory")
              return "battle/monsterportrait/skeleton";
            else
              return "battle/monsterportrait/orc"; 
        }
        else { return pc.charpic; }
      }
    }
    
    public bool isRanged {
      get {
        if (isnpc) return ((npc.def.numshot > 0) && (npc.currentWeapon == cAttackType.ranged)) ||
                          ((npc.def.numthrow > 0) && (npc.currentWeapon == cAttackType.throwing));
        else
          return pc.isRangedWeapon;
      }
    }

    public bool canAttack(BattleCharacter bc, cAttackType att) {
      if (att == cAttackType.magic ) {
        return (rangedLeft >= 1);
      }
      // Magic needs only a ranged action left. Otherwise distance is Euclidean: ranged needs at
      // least 2, which rules out every adjacent tile, including diagonals at about 1.41. Melee
      // needs a squared distance of exactly 1, so only orthogonal neighbours qualify. For example,
      // an offset of (1,1) allows neither attack, and (2,0) allows only ranged.
      var dist = new Vector2(bc.position.X-pos.X,bc.position.Y-pos.Y); 
      if (att != cAttackType.melee)
        return ((dist.magnitude>=2.0f) && (rangedLeft >= 1));
      else
        return ((dist.sqrMagnitude == 1.0f) && (meleeLeft >= 1));
    }

    /// <summary>
    /// Same distance rules as the overload above. The attack kind comes from canDoMagic and
    /// isRanged rather than from an argument.
    /// </summary>
    public bool canAttack(BattleCharacter bc) {
      if (chara.canDoMagic) {
        return (rangedLeft >= 1);
      }
      var dist = new Vector2(bc.position.X-pos.X,bc.position.Y-pos.Y);
      if (isRanged)
        return ((dist.magnitude>=2.0f) && (rangedLeft >= 1));
      else
        return ((dist.sqrMagnitude == 1.0f) && (meleeLeft >= 1));
    }
    
    public bool canDefend() {
      return (blocksLeft > 0);
    }
    
    public bool weaponBreak(bool docheck=true) {
      if (isnpc) {
        // NPC definitions of type 1 or 3 never break. Armed NPCs break on a 2W6 roll of 4 or less.
        // With docheck false, res stays 2, so the break is forced.
        if ((npc.def.type == 1) || (npc.def.type == 3))  {
          MCPIF.LogDiceroll( string.Format("{0} weapon unbreakable or natural", chara.shortname ), ConsoleLogType.effect);
          return false;
        }
        if (npc.currentWeapon != cAttackType.unarmed) {
          int res = 2;
          if (docheck) res = Dice.roll("2W6");
          if (res <= 4) {
            npc.destroyWeapon();
            weaponBroken = true;
            needEquipUpdate = true;
            MCPIF.LogDiceroll( string.Format("{0} weapon broken", chara.shortname ), ConsoleLogType.effect);
            return true;
          } else {
            MCPIF.LogDiceroll( string.Format("{0} weapon breakcheck passed, BF increased", chara.shortname ), ConsoleLogType.effect);
          }
        }
      } else {
        if (pc.currentWeaponSkill == "waffenlos") {
          MCPIF.LogDiceroll( string.Format("{0} weapon natural", chara.shortname ), ConsoleLogType.effect);
          return false;
        } else {
          // item not unbreakable ?
          Item weapon = pc.inventory["weapon"];
          if (weapon != null && weapon.isUnbreakable) {
            MCPIF.LogDiceroll( string.Format("{0} weapon unbreakable", chara.shortname ), ConsoleLogType.effect);
            return false;
          }
          if (weapon != null) {
            int res = 1;
            // With docheck false the PC weapon breaks without a check. A passed check raises BF by
            // 1, except on a roll of 12, where BF stays unchanged. A missing weapon returns false.
            if ((!docheck) || (weapon.checkBF(ref res))) {
              weapon.isBroken = true;
              InvokeWeaponBrokenEvent();
              weaponBroken = true;
              needEquipUpdate = true;
              MCPIF.LogDiceroll( string.Format("{0} weapon broken", chara.shortname ), ConsoleLogType.effect);
              pc.sanitycheck();
              return true;
            } else {
              if (res < 12) {
                weapon.BF += 1;
                MCPIF.LogDiceroll( string.Format("{0} weapon breakcheck passed, BF increased to {1}", chara.shortname, weapon.BF ), ConsoleLogType.effect);
              } else {
                MCPIF.LogDiceroll( string.Format("{0} weapon breakcheck passed with 12, BF stays at {1}", chara.shortname, weapon.BF ), ConsoleLogType.effect);                
              }
              return false;
            }
          } 
        }
      }
      return false;
    }

    public void placeWeaponInLoot(BattleState bs) {
      weaponLost = true;
      needEquipUpdate = true;
      // A copy of the weapon goes into the battle loot before the slot is emptied.
      bs.loot.AddItem(new Item(pc.inventory["weapon"]),1);
      pc.inventory["weapon"] = null;
      pc.sanitycheck();
    }
    
    /// <summary>
    /// Returns 0 when the weapon was destroyed. Otherwise it returns another table result to use
    /// instead: 12 for natural weapons (heavy self-injury) and 9 for unbreakable PC weapons or
    /// unarmed NPCs (weapon loss).
    /// </summary>
    private int critfail_destroyWeapon() {
      if (isnpc) {
        if ((npc.def.type == 1) || (npc.def.type == 3))   return 12;
        if (npc.currentWeapon != cAttackType.unarmed) {
          weaponBroken = true;
          npc.destroyWeapon();
          needEquipUpdate = true;
          npc.addDurableEffect("fumble_weapondestroyed");
        } else
          return 9;
      } else {
        if (pc.currentWeaponSkill == "waffenlos")
          return 12;
        if (pc.inventory["weapon"].isUnbreakable) return 9;
          pc.addDurableEffect("fumble_weapondestroyed");
          weaponBroken = true;
          needEquipUpdate = true;
          pc.inventory["weapon"].isBroken = true;
          InvokeWeaponBrokenEvent();
          pc.sanitycheck();
      }
      return 0;
    }

    private void InvokeWeaponBrokenEvent() {
      if (weaponBrokenHandlers != null)
        weaponBrokenHandlers();
    }
    
    /// <summary>
    /// Returns 0 when the weapon was lost. It returns 4 (fall down) when there is nothing to lose,
    /// namely natural weapons, unarmed NPCs or a PC fighting "waffenlos".
    /// </summary>
    private int critfail_loseWeapon(BattleState bs) {
      if (isnpc) {
        if ((npc.def.type == 1) || (npc.def.type == 3) || (npc.currentWeapon == cAttackType.unarmed)) return 4;
        weaponLost = true;
        needEquipUpdate = true;
        npc.destroyWeapon();
        npc.addDurableEffect("fumble_weaponlost");
      } else {
        if (pc.currentWeaponSkill == "waffenlos")
          return 4;
        pc.addDurableEffect("fumble_weaponlost");
        placeWeaponInLoot(bs);
      }
      return 0;
    }
    
    private void critfail_selfhurt(bool doubledam) {
      Dice dam;
      if (isnpc) dam = npc.currentDamage;
      else dam = pc.currentWeaponDamage;
      // Doubling the multiplier doubles the damage of the heavy self-injury result.
      if (doubledam) dam.multiplier *= 2.0f;
      chara.dealDamage("critfail selfhurt", dam, Damagetype.physical, false);
    }

    public void applyCritFail(BattleState bs) {
      // PC fumbles apply only when the difficulty setting enables them. NPCs always fumble.
      if (!isnpc && !MCPIF.diff.Fumble) return;
      int result = Dice.roll("2W6");
      int rres = result;
      int initbefore = chara.attr("ini",false);
      executeCritFail(bs, rres);
      // The fumble effects may change the "ini" attribute. That difference is applied to the ini
      // already rolled for this round, so any penalty takes effect at once.
      ini += chara.attr("ini",false)-initbefore;
    }

    /// <summary>
    /// Result table: 2 destroys the weapon, 9 to 10 lose it, 5 or less falls, 6 to 8 stumbles, 11
    /// self-injures and 12 self-injures hard. A result that cannot be applied is swapped for the
    /// returned substitute and runs through the later checks. For example, a 2 for an unarmed NPC
    /// becomes 9, then 4, then a fall.
    /// </summary>
    public void executeCritFail(BattleState bs, int effres) {
      int re;
        if (effres == 2) {
          re = critfail_destroyWeapon();
          if (re == 0) { lastBumblerType = "destroyweapon"; 
            MCPIF.LogDiceroll(string.Format("CritFail Rollres 2, Weapon of {0} destroyed, INI-4",chara.shortname ), ConsoleLogType.general);            
            UnityEngine.Debug.Log(string.Format("{0} broke weapon, wl {1}, wb {2}",chara.shortname, weaponLost,weaponBroken ));
            return; };
          effres = re;
        }
        if ((effres>=9) && (effres<=10)) {
          re = critfail_loseWeapon(bs); 
          if (re == 0) { lastBumblerType = "loseweapon";
            MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, Weapon of {1} lost, INI-2", effres, chara.shortname ), ConsoleLogType.general);            
            UnityEngine.Debug.Log(string.Format("{0} lost weapon, wl {1}, wb {2}",chara.shortname, weaponLost,weaponBroken ));
            return; };
          effres = re;
        }
        if (effres <= 5) {
          chara.addDurableEffect("fumble_falldown");
          lastBumblerType = "fall";
          MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} falling, INI-6", effres, chara.shortname ), ConsoleLogType.general);          
          return;
        }
        if (effres <= 8) {
          chara.addDurableEffect("fumble_stumble");
          lastBumblerType = "stumble";
          MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} stumbling, INI-2", effres, chara.shortname ), ConsoleLogType.general);            
          return;
        }
        if (effres == 11) {
          chara.addDurableEffect("fumble_selfhurt");
          lastBumblerType = "selfhurt";
          critfail_selfhurt(false);
          MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} injures on own weapon, INI-3", effres, chara.shortname ), ConsoleLogType.general);          
          return;
        }
        if (effres == 12) {
          chara.addDurableEffect("fumble_selfhurthard");
          lastBumblerType = "selfhurthard";
          critfail_selfhurt(true);
          MCPIF.LogDiceroll(string.Format("CritFail Rollres {0}, {1} heavily injures on own weapon, INI-4", effres, chara.shortname ), ConsoleLogType.general);
        }
    }

    public override string ToString() {
      string c = "";
      if (_char != null) c = _char.shortname;
      return "BattleCharacter("+c+")";
    }
  }
}
