using UnityEngine;

namespace PRIVIVAN.Model.MagicEffect
{
    /// <summary>
    /// Puts the "sanftmut" effect on an animal target for RestSkill battle rounds. It adds the same
    /// targeting modifier as HerrTierreich.
    /// </summary>
    public class Sanftmut : BaseMagicEffect
    {
        /// <summary>
        /// effectiveCost is set once here, and applyEffect leaves it as it is.
        /// </summary>
        public Sanftmut(int skill, Character _caster) : base(skill, _caster) { cost = 7; effectiveCost = cost; }

        public override NPCType needTargetClass { get { return NPCType.animal; } }
        /// <summary>
        /// Returns 0 outside battle. In battle it returns 5 if the target is below its maximum LE,
        /// and 2 otherwise.
        /// </summary>
        public override int additionalModifier(Character target) {
            if (MCPIF.cp.bs != null)
            {
                if (target.attr("cLE", false) < target.attr("LE", false)) { return 5; }
                return 2;
            }
            else { return 0; }
        }
        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0;
			logDice(string.Format("Casting Sanftmut with Duration RestSkill {0}", res.restskill));
			
			if (MCPIF.cp.bs != null)
            {
				BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("sanftmut", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                // Unlike the similar spells, there is no minimum, so RestSkill 0 gives a duration
                // of 0.
                de.effectDuration = res.restskill;
            }
        }
    }
}
