/*
 * Puts the unique "paralue" effect on the target for at least two battle rounds, starting with the
 * current round. Outside battle the spell only logs that it is unavailable, yet the cost is still
 * set.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Paralue : BaseMagicEffect
    {
        public Paralue(int skill, Character _caster) : base(skill, _caster) { cost = 13; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			
			// RestSkill 5 gives 5 rounds, and RestSkill 1 or lower gives 2.
			int lifetime = Math.Max(2, res.restskill);
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                logDice(string.Format("Casting Paralue at {0}, {1} Rounds, unique, starting in {2} (Restskill {3})", chara.shortname, lifetime, bs.round, res.restskill));
                DurableEffect bde = chara.addDurableEffect("paralue", true);
                if (bde == null) { return; } // can be null due to no duplicate buffs in battle

				bde.effectStart = bs.round;
				bde.effectDuration = lifetime;
            } else {
				logDice(string.Format("Paralue out of battle, not available"));
            }
        }
    }
}
