/*
 * Grants the target a sinnensch bonus equal to the rest skill with a floor of 1, so rest skill 4
 * gives +4 and rest skill -2 gives +1.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Adlerauge : BaseMagicEffect {
        public Adlerauge(int skill, Character _caster) : base(skill, _caster) {
            cost = 4;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            // effectiveCost is the fixed cost of 4 whatever the roll.
            effectiveCost = cost;
            int roll = Math.Max(1, res.restskill);
            logDice("Casting Adlerauge with Duration 1h and Bonus " + roll + " (RestSkill " + res.restskill + ")");
            var de = chara.addDurableEffect("adlerauge", true);
            de.effects["sinnensch"] = roll;
        }
    }
}
