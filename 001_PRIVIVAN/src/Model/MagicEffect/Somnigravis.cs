/*
 * Puts the "somnigravis" effect on the target for at least two battle rounds, starting with the
 * current round. Outside battle the spell only logs.
 */
using UnityEngine;
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Somnigravis : BaseMagicEffect
    {
        public Somnigravis(int skill, Character _caster) : base(skill, _caster) { cost = 7; }
		
        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			// RestSkill 5 gives 5 rounds, and RestSkill 1 or lower gives 2.
			int strength = Math.Max(2, res.restskill);
			logDice(string.Format("Casting Somnigravis with Duration {0} (Restskill: {1})", strength, res.restskill));
			
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("somnigravis", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = strength;
            }
        }
    }
}
