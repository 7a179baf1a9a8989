/*
 * Charges the fixed cost of 7 and logs the rest skill; chara is not used and no effect is applied.
 */
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class BlickaufsWesen : BaseMagicEffect {
        public BlickaufsWesen(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            logDice("Casting BlickaufsWesen with Duration/Strength RestSkill " + res.restskill);
        }
    }
}
