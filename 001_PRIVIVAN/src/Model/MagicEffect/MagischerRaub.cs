/*
 * Drains current AE from the target and gives it to the caster. The gain is taken off the spell's
 * cost, which may go below zero.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class MagischerRaub : BaseMagicEffect
    {
        public MagischerRaub(int skill, Character _caster) : base(skill, _caster) { cost = 7; }
        /// <summary>
        /// Allowing a negative effectiveCost lets a large drain end as a net AE gain for the
        /// caster.
        /// </summary>
        public override bool CanHaveNegativeCost { get { return true; } }
        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
            int ae = chara.attr("cAE", false);
            if (ae > 0)
            {
                // The base gain is 6 + 2 * RestSkill plus the caster's spellcostmod effect.
                int gain = (6 + res.restskill * 2) + caster.getEffect("spellcostmod");
                int maxgain = (caster.attr("AE", false) - caster.attr("cAE", false));
                // The gain is capped by the victim's AE and by the caster's missing AE. With
                // RestSkill 3 the base gain is 12; with victim cAE 8 and 10 missing on the caster,
                // 8 is gained, so effectiveCost becomes 7 - 8 = -1.
                int gained = Math.Min(Math.Min(gain, ae), maxgain);
                logDice(string.Format("Casting MagischerRaub, RestSkill {0}, VicAE {1}, max gain 6+{0}x2 = {2}, effective gain {3}", res.restskill, ae, gain, gained));
                effectiveCost -= gained;
                // Only the victim's cAE is reduced here; the caster's side comes through the
                // lowered effectiveCost.
                chara.attribs["cAE"].val -= gained;
            }
            else { logDice(string.Format("Casting MagischerRaub, RestSkill {0}, VicAE {1}, gain 0", res.restskill, ae)); }
        }
    }
}
