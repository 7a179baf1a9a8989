/*
 * Puts a "harmlosegestalt" effect on the target. In battle it uses a round-based effect with
 * duration 999, which the log calls "for this battle". Outside battle it uses a separate "_oob"
 * effect timed in game hours from RestSkill.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class HarmloseGestalt : BaseMagicEffect
    {
        public HarmloseGestalt(int skill, Character _caster) : base(skill, _caster) { cost = 6; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			// Each RestSkill point is a quarter hour, with at least one: RestSkill 6 gives 1.5,
			// and RestSkill 0 gives 0.25.
			float duration = Math.Max(1, res.restskill) * 0.25f;
			
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("harmlosegestalt", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = 999f;
				logDice(string.Format("Casting HarmloseGestalt with RestSkill {0} for this battle", res.restskill, duration));
            } else {
				// Outside battle a different effect key is used, and its duration is measured in
				// game time rather than rounds.
				DurableEffect de = chara.addDurableEffect("harmlosegestalt_oob",true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                // RestSkill 6 gives 1.5 * DSATime.oneHour.
                de.effectDuration = duration*DSATime.oneHour; 
				logDice(string.Format("Casting HarmloseGestalt with Duration RestSkill {0} x 15m = {1}h", res.restskill, duration));
            }
        }
    }
}
