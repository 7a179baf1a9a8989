/*
 * Conjures a monster next to the caster during a battle. conjuresetting must be assigned before
 * applyEffect; it names a spellsettings entry whose number list holds the candidate monster ids.
 * The spawned BattleCharacter is kept in spawn and gets a borrowed-time durable effect whose
 * length comes from the roll.
 */
using System;
using PRIVIVAN;
using UI;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using PRIVIVAN.Model;

using Jurassic;
namespace PRIVIVAN.Model
{
    /// <summary>
    /// Spawn variants mark themselves with isSpawn and expose the created character and the
    /// settings key.
    /// </summary>
    public abstract class BaseMagicEffectSpawn : BaseMagicEffect {
        public BattleCharacter spawn;
        public BaseMagicEffectSpawn(int skill, Character _caster) : base(skill, _caster) {
            isSpawn = true;
        }
        public string conjuresetting = "";
    }
}

namespace PRIVIVAN.Model.MagicEffect
{
    public class GenericSpawn : BaseMagicEffectSpawn {
        MagicSkillType basemst;

        public GenericSpawn (int skill, Character _caster, MagicSkillType mst) : base (skill, _caster) {
            basemst = mst;
            int tryParse;
            // The cost comes from the skill type's cost text; text that is not an integer falls
            // back to 11.
            if (!int.TryParse (basemst.cost, out tryParse)) {
                cost = 11;
            } else {
                cost = tryParse;
            }
        }

        public override bool needTarget {
            get {
                return false;
            }
        }

        public override void applyEffect (Dice.SkillRoll res, Character chara) {
            casterDamage = 0;
            effectiveCost = cost;
            // Lifetime is at least 2: rest skill 0 or negative gives 2, and rest skill 5 gives 5.
            int lduration = Math.Max (2, res.restskill);
            if (conjuresetting == "") {
                throw(new RPGException("need magicsetting other than \"\" to work"));
            }
            if (!GlobalSettings.magic.spellsettings.ContainsKey(conjuresetting)) {
                throw(new RPGException("magicsetting " + conjuresetting + " is not defined in globalsettings/magic/spellsettings section"));
            }
            List<int> conjures = GlobalSettings.magic.spellsettings[conjuresetting].numlist;
            // An empty list is replaced by a new local list holding only 6, so the settings list
            // itself is not changed.
            if (conjures.Count == 0) {
                conjures = new List<int>();
                conjures.Add (6);
            }
            // Range with int arguments excludes the upper bound, so any index of the list can be
            // picked.
            int lconjureid = conjures [UnityEngine.Random.Range (0, conjures.Count)];
            if (!NPCDefinition.repo.ContainsKey (lconjureid)) {
                throw (new RPGException ("Unknown Monsterid " + lconjureid));
            }

            logDice ("Casting " + basemst.intname + " with Lifetime " + lduration + " (RestSkill " + res.restskill + "), MonsterID " + lconjureid + ")");
            // Outside a battle nothing is spawned and spawn keeps its previous value. The checks
            // above throw before anything is created.
            if (MCPIF.cp.bs != null) {
                BattleState lBs = MCPIF.cp.bs;
                if (lBs.curChar.chara.shortname != caster.shortname) {
                    throw(new RPGException ("Caster != currentChar"));
                }
                BattleCharacter lCaster = lBs.curChar;
                spawn = lBs.spawnNewMonster (lconjureid, lCaster.position, lCaster.isnpc, true);
                var de = spawn.chara.addDurableEffect("conjuredcreature_borrowedtime", true);
                if (de != null)
                {
                    de.effectDuration = lduration;  
                }
            }
        }
    }
}
