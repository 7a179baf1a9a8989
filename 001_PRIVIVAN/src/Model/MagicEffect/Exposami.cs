/*
 * Puts an Exposami effect on the caster, not on a target, lasting one hour per point of rest skill
 * with a minimum of one hour. needTarget is false, and chara is not used.
 */
using PRIVIVAN;
using UI;
using UnityEngine;
using UnityEngine.UI;
using PRIVIVAN.Model;

using Jurassic;
namespace PRIVIVAN.Model.MagicEffect
{
    public class Exposami : BaseMagicEffect {
        public Exposami (int skill, Character _caster) : base (skill, _caster) {
            cost = 5;
        }

        public override bool needSettings {
            get {
                return false;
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
            isPositive = true;
            int skill = Mathf.Max(1,res.restskill);
            logDice("Casting Exposami with duration " + skill + "h");
            var de = caster.addDurableEffect("Exposami",true);
            if (de != null) {
                // Rest skill 3 gives 3 * PRIVIVANTime.oneHour; rest skill 0 still gives one hour.
                de.effectDuration = skill * PRIVIVANTime.oneHour;
            }
        }
    }
}
