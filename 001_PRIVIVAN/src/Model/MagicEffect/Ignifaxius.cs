/*
 * Deals fire damage equal to a roll of setting six-sided dice. The caster picks the dice count
 * from 1 up to the skill value. The AE paid equals the damage rolled, unless the roll exceeds the
 * caster's available AE; then the spell fails for the base cost.
 */
using UnityEngine;
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Ignifaxius : BaseMagicEffect
    {
        /// <summary>
        /// setting is the dice count and starts at the minimum of 1.
        /// </summary>
        public Ignifaxius(int skill, Character _caster) : base(skill, _caster) { setting = 1; cost = 6; }

        public override bool needSettings { get {return true;} }
        public override int setMin { get { return 1; } }
        public override int setMax { get { return Mathf.Max(1, sk); } }
        public override string settingsText { get {return "spelltxt_igni";} }
        /// <summary>
        /// Uses max(4, ceil(3.5 * setting)): setting 1 gives 4, and setting 3 gives ceil(10.5) =
        /// 11.
        /// </summary>
        public override int failureCost { get { return Mathf.Max(4, Mathf.CeilToInt(setting * 3.5f)); } }
		
		
		public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			Dice d = new Dice(6, 0, setting);
			int r = d.roll();
			// Adds the base cost back onto current AE, with a floor of 1: cAE 10 and cost 6 give
			// 16.
			int casterAE = Mathf.Max(1, caster.attr("cAE", false) + cost);
			
			// When the roll exceeds that budget, no damage is dealt and only the base cost is
			// charged.
			if (r > casterAE)
			{
				logDice(String.Format("Roll {0}W6 = {1}, but just {2}ASP left, ignifaxius failed", setting, r, casterAE));
			
                casterDamage = 0;
                effectiveCost = cost;
                targetDamage = 0;
            }
			else
			{
				logDice(String.Format("Roll {0}W6 = {1}Damage/ASP, success", setting, r));
				
				// Cost and damage are the same number: a 3W6 roll of 11 costs 11 AE and deals 11
				// fire damage.
				effectiveCost = r; 
				targetDamage = r;
				chara.dealDamage("Ignifaxius", targetDamage, Damagetype.fire, true);
                effectiveCost = r;
            }
		}
    }
}
