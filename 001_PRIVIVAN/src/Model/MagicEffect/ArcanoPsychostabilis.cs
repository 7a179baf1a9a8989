/*
 * Raises the target's MR by the rest skill, at least 1. In battle the effect starts at the current
 * round with duration 999. Outside battle a separate _oob effect lasts strength hours, so strength
 * 3 gives 3 * PRIVIVANTime.oneHour.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class ArcanoPsychostabilis : BaseMagicEffect {
        public ArcanoPsychostabilis(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 8;
            // effectiveCost is preset so that it reads as 8 before any cast.
            effectiveCost = 8;
        }

        public override bool needSettings { get { return false; } }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            isPositive = true;
            targetDamage = 0;
            int strength = Math.Max(res.restskill, 1);
            logDice("Casting Arcano Psychostabilis with Strength " + strength + " RestSkill " + res.restskill);
            if (MCPIF.cp.bs != null)
            {
                BattleState lBs = MCPIF.cp.bs;
                var de = chara.addDurableEffect("psychostabilis", true);
                // A null effect from addDurableEffect is skipped, leaving only the earlier log
                // line.
                if (de != null)
                {
                    de.effectStart = lBs.round;
                    de.effectDuration = 999;
                    de.effects["MR"] = strength;
                }
            }
            else
            {
                var de = chara.addDurableEffect("psychostabilis_oob", true);
                if (de != null)
                {
                    de.effectDuration = (strength * PRIVIVANTime.oneHour);
                    de.effects["MR"] = strength;
                    // The duration is stored in time units and logged in minutes.
                    logDice("Effect duration " + (de.effectDuration / PRIVIVANTime.oneMinute) + " min");
                }
            }
        }
    }
}
