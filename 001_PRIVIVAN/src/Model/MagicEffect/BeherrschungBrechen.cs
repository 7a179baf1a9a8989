/*
 * Removes possession effects from a humanoid target by passing max(rest skill, 1) as the count to
 * removeDurableEffectByType. A target without possession effects only gets a log line. The effect
 * is flagged positive from construction.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class BeherrschungBrechen : BaseMagicEffect {
        public BeherrschungBrechen(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 9;
            effectiveCost = cost;
            isPositive = true;
        }

        public override NPCType needTargetClass { get { return NPCType.humanoid; } }

        public override void applyEffect (Dice.SkillRoll res, Character chara) {
            casterDamage = 0;
            if (chara.hasDurableEffectOfType(DurableEffectBase.Type.possession))
            {
                // Rest skill 3 allows up to 3 removals, and rest skill 0 or less still allows 1.
                int lcurePower = Math.Max(res.restskill, 1);
                logDice ("Casting BeherrschungBrechen, removing up to " + lcurePower + " possession Effects (RestSkill " + res.restskill + ")");
                chara.removeDurableEffectByType(DurableEffectBase.Type.possession, lcurePower);
            }
            else
            {
                logDice ("Casting BeherrschungBrechen, but no possession Effects found on chara " + chara.shortname);
            }
        }
    }
}
