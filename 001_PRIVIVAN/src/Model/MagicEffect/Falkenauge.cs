/*
 * In battle, grants the target an FK bonus equal to the rest skill, at least 1, for 3 rounds from
 * the current round. Outside battle only the cost is charged.
 */
using System;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Falkenauge : BaseMagicEffect {
        public Falkenauge(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            // Rest skill 0 or less still gives +1, and rest skill 6 gives +6.
            int skill = Math.Max(1, res.restskill);
            logDice("Casting Falkenauge with Duration 3 and Bonus " + skill + " (RestSkill " + res.restskill + ")");
            if (MCPIF.cp.bs != null)
            {
                BattleState lBs = MCPIF.cp.bs;
                var de = chara.addDurableEffect("falkenauge", true);
                if (de != null)
                {
                    de.effectStart = lBs.round;
                    de.effectDuration = 3;
                    de.effects["FK"] = skill;
                }
            }
        }
    }
}
