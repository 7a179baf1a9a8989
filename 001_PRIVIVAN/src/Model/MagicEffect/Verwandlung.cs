using UnityEngine;
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    /// <summary>
    /// Removes curse effects, then badspell effects, from the target. Both share one removal budget
    /// set by RestSkill, with a minimum of 1.
    /// </summary>
    public class Verwandlung : BaseMagicEffect
    {
        public Verwandlung(int skill, Character _caster) : base(skill, _caster) { cost = 10; isPositive = true;  }

		public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0; effectiveCost = cost;	
			int strength = Math.Max(1, res.restskill); 
			// Curses come first. The returned count is used to shrink the budget left for
			// badspells.
			int curseEffects = chara.removeDurableEffectByType(DurableEffectBase.Type.curse, strength);
			int badspellEffects = 0;
			if (curseEffects < strength)
			{
				strength -= curseEffects;
				// RestSkill 4 with one curse removed leaves up to 3 badspells; if curses use the
				// whole budget, no badspell is touched.
				badspellEffects = chara.removeDurableEffectByType(DurableEffectBase.Type.badspell, strength);
			}
			logDice(string.Format("Casting Verwandlung beenden with RestSkill {0}, removing max. {1} effects, removed {2} curses and {3} badspells", res.restskill, strength, curseEffects, badspellEffects));
		}
    }
}
