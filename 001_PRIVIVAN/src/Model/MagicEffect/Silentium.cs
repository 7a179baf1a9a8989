using UnityEngine;

namespace PRIVIVAN.Model.MagicEffect
{
    /// <summary>
    /// Puts a "Silentium" effect on the caster for at least one game hour per RestSkill point. No
    /// target is needed, and the effect works in or out of battle.
    /// </summary>
    public class Silentium : BaseMagicEffect
    {
        public Silentium(int skill, Character _caster) : base(skill, _caster) { cost = 5; }
        public override bool needSettings { get { return false; } }
        public override bool needTarget { get { return false; } }
        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0; effectiveCost = cost; isPositive = true;
            int strength = Mathf.Max(1, res.restskill); // at least 1h
            logDice(string.Format("Casting Silentium with duration {0}h", strength));
            // The effect goes on the caster rather than on chara.
            DurableEffect de = caster.addDurableEffect("Silentium", true);
            if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
            // RestSkill 3 gives 3 * DSATime.oneHour.
            de.effectDuration = strength * DSATime.oneHour;

        }
    }
}
