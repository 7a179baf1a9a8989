/*
 * Makes an animal target subject to the "herrtierreich" effect for a number of battle rounds. It
 * adds a targeting modifier that depends on whether the battle is on and whether the target is
 * hurt.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class HerrTierreich : BaseMagicEffect
    {
        /// <summary>
        /// effectiveCost is set here once; applyEffect does not reset it.
        /// </summary>
        public HerrTierreich(int skill, Character _caster) : base(skill, _caster) { cost = 7; effectiveCost = cost; }
        
        /// <summary>
        /// Limits valid targets to the animal NPC type.
        /// </summary>
        public override NPCType needTargetClass { get { return NPCType.animal; } }
        
        /// <summary>
        /// Returns 0 outside battle. In battle it returns 5 when the target's current LE is below
        /// its maximum, and 2 otherwise.
        /// </summary>
        public override int additionalModifier(Character target)
        {
            if (MCPIF.cp.bs != null)
            {
                if (target.attr("cLE", false) < target.attr("LE", false)) { return 5; }
                return 2;
            }
            else { return 0; }
        }
        
        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			// The duration is at least 2 rounds: RestSkill 4 gives 4, and RestSkill 0 gives 2.
			casterDamage = 0; int duration = Math.Max(2, res.restskill);
            logDice(string.Format("Casting HerrTierreich with Duration {1}, (RestSkill {0})", res.restskill, duration));
			
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
				DurableEffect de = chara.addDurableEffect("herrtierreich", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = duration;
            }
        }
    }
}
