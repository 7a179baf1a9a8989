/*
 * Charges the fixed cost of 7 and logs the rest skill; no effect is applied to the target.
 */
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Aeolitus : BaseMagicEffect {
        public Aeolitus(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;

            logDice("Casting Aeolitus with Duration/Strength RestSkill " + res.restskill);
        }
    }
}
