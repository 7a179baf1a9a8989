/*
 * Adds the bandundfessel durable effect to the target at the fixed cost of 7; the rest skill is
 * only logged and sets no duration or strength.
 */
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class BandundFessel : BaseMagicEffect {
        public BandundFessel(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
            effectiveCost = cost;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            targetDamage = 0;
            logDice("Casting BandundFessel with Duration/Strength RestSkill " + res.restskill);
            chara.addDurableEffect("bandundfessel", true);
        }
    }
}
