/*
 * Puts a bannbaladin effect on a humanoid target for at least two rounds, only during a battle.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Bannbaladin : BaseMagicEffect {
        public Bannbaladin(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
            effectiveCost = cost;
        }

        public override NPCType needTargetClass { get { return NPCType.humanoid; } }

        /// <summary>
        /// In battle the extra modifier is 5 for a wounded target (cLE below LE) and 2 otherwise;
        /// outside battle it is 0.
        /// </summary>
        public override int additionalModifier (Character target) {
            if (MCPIF.cp.bs != null)
            {
                if (target.attr("cLE") < target.attr("LE"))
                    return 5;
                else
                    return 2;
            }
            else
                return 0;
        }

        /// <summary>
        /// effectiveCost is set once in the constructor, and applyEffect leaves it at 7.
        /// </summary>
        public override void applyEffect (Dice.SkillRoll res, Character chara) {
            casterDamage = 0;
            // Rest skill 0 gives 2, and rest skill 6 gives 6.
            int lduration = Math.Max(2, res.restskill);
            logDice ("Casting Bannbaladin with Duration " + lduration + " (RestSkill " + res.restskill + ")");
            if (MCPIF.cp.bs != null)
            {
                BattleState lBs = MCPIF.cp.bs;
                var de = chara.addDurableEffect("bannbaladin", true);
                if (de != null)
                {
                    de.effectDuration = lduration;
                }
            }
        }
    }
}
