/*
 * Puts the "karnifilo" effect on the target, starting at the current battle round. Its duration is
 * five rounds per RestSkill point.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class KarnifiloRaserei : BaseMagicEffect
    {
        public KarnifiloRaserei(int skill, Character _caster) : base(skill, _caster) { cost = 11; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost; isPositive = true; targetDamage = 0;
			// RestSkill 3 gives 15, and RestSkill 0 or lower gives the minimum of 5.
			int strength = Math.Max(1, res.restskill) * 5;
			logDice(string.Format("Casting KarnifiloRaserei with Duration {0} (RestSkill {1})", strength, res.restskill));
			
			BattleState bs = MCPIF.cp.bs;
			DurableEffect de = chara.addDurableEffect("karnifilo", true);
			if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
            // bs is read from MCPIF.cp.bs with no null check, unlike the spells that branch on
            // battle state.
            de.effectStart = bs.round;
            de.effectDuration = strength;
        }
    }
}
