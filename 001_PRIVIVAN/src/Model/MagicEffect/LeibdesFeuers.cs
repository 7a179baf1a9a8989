/*
 * Places the "feuerbann" effect on the caster for a number of rounds equal to strength. Cost grows
 * by 2 for each strength step above 1. Strength is lowered until the cost fits the caster's
 * current AE.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class LeibdesFeuers : BaseMagicEffect
    {
        public LeibdesFeuers(int skill, Character _caster) : base(skill, _caster) { cost = 14; }
		public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
            casterDamage = 0;
			int strength = res.restskill;
			// RestSkill 4 gives 14 + 2 * 3 = 20.
			effectiveCost = cost + 2 * (strength - 1);
            int casterAE = caster.attribs["cAE"].val;
			if (effectiveCost > casterAE)
			{
				// cast as many cost/2 steps ahead, as cast steps we have to compensate
				double diff = effectiveCost - casterAE;
				// Each dropped step saves 2 AE, so the overshoot is halved and rounded up. With
				// cAE 17 and cost 20, the overshoot is 3, strength drops by 2 to 2, and the cost
				// becomes 16.
				strength -= (int)Math.Ceiling(diff / 2.0);
				effectiveCost = cost + 2 * (strength - 1);
			}
			logDice(String.Format("Casting LeibdesFeuers with Duration/Strength RestSkill {0}, effective Cost is {1} AE", strength, effectiveCost));
			
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                // The effect goes on the caster, not on the chosen target.
                DurableEffect de = caster.addDurableEffect("feuerbann", true);
                if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = strength;
            }
        }
    }
}
