/*
 * Gives the caster an IllusionAufloesen effect lasting one hour per point of rest skill, at least
 * one hour, at the fixed cost of 5. No target is needed, and chara is not used.
 */
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class IllusionAufloesen : BaseMagicEffect {
        public IllusionAufloesen(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 5;
        }

        public override bool needSettings { get { return false; } }
        public override bool needTarget { get { return false; } }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            isPositive = true;
            // Rest skill 4 gives 4 * PRIVIVANTime.oneHour, and rest skill -1 gives one hour.
            int skill = Mathf.Max(1, res.restskill);
            logDice("Casting IllusionAufloesen with duration " + skill + "h");
            var de = caster.addDurableEffect("IllusionAufloesen",true);
            if (de != null) {
                de.effectDuration = skill * PRIVIVANTime.oneHour;
            }
        }
    }
    
}
