using UnityEngine;
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    /// <summary>
    /// Puts the "zwingtanz" effect on the target for at least two battle rounds, starting with the
    /// current round. Outside battle the spell only logs.
    /// </summary>
    public class Zwingtanz : BaseMagicEffect
    {
        public Zwingtanz(int skill, Character _caster) : base(skill, _caster) { cost = 7; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			// RestSkill 4 gives 4 rounds, and RestSkill 1 or lower gives 2.
			int strength = Math.Max(2, res.restskill);
			logDice(string.Format("Casting Zwingtanz with Duration {1} (RestSkill {0})", res.restskill, strength));
			
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs; 
                DurableEffect de = chara.addDurableEffect("zwingtanz", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = strength;
            }
        }
    }
}
