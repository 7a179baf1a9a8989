/*
 * Identifies inventory items through MCPIF.cp.ap.getInventoryIdentified(true). It keeps the
 * returned set in result for later use and logs how many entries it holds.
 */
using UnityEngine;
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class OdemArcanum : BaseMagicEffect
    {
        /// <summary>
        /// Stays null until applyEffect runs.
        /// </summary>
        public ItemSet result;
        public OdemArcanum(int skill, Character _caster) : base(skill, _caster) { cost = 4; }
        public override bool needSettings { get { return false; } }
        public override bool needTarget { get { return false; } }
        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost; isPositive = true;
            result = MCPIF.cp.ap.getInventoryIdentified(true);
            logDice(String.Format("Casting OdemArcanum, found {0} unrecognized items", result.entry.Count));
        }
    }
}
