/*
 * Removes poison effects from the target, up to a count set by RestSkill. If none are present, it
 * only logs. The fixed cost is charged either way.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class KlarumPurum : BaseMagicEffect
    {
        public KlarumPurum(int skill, Character _caster) : base(skill, _caster) { cost = 7; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			if (chara.hasDurableEffectOfType(DurableEffectBase.Type.poison))
            {
                // Even RestSkill 0 removes up to one poison effect; RestSkill 3 removes up to
                // three.
                int strength = Math.Max(res.restskill, 1);
                logDice(string.Format("Casting KlarumPurum, removing up to {1} poison Effects (RestSkill {0})", res.restskill, strength));
				chara.removeDurableEffectByType(DurableEffectBase.Type.poison, strength);
            } else {
                logDice("Casting KlarumPurum, but no poison Effects found on chara " + chara.shortname);
            }
        }
    }
}
