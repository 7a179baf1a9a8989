/*
 * Puts a "penetrizzel" effect on the target, carrying a range step chosen by the caster. The
 * duration in game hours comes from RestSkill. Each range step above 1 costs 5 more AE. If the
 * caster cannot pay, the range is lowered at cast time, and the cast throws if even range 1 is
 * unaffordable.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Penetrizzel : BaseMagicEffect
    {
        public Penetrizzel(int skill, Character _caster) : base(skill, _caster) { cost = 8; }		
        public override int setMin { get { return 1; } }
        /// <summary>
        /// Capped by half the skill value and by how many 5 AE steps fit after 3 AE: sk 10 with cAE
        /// 18 gives min(5, 3) = 3, and the floor is 1.
        /// </summary>
        public override int setMax { get { return Math.Max(1, Math.Min(sk / 2, (caster.attr("cAE", false) - 3) / 5)); } } 
        public override bool needSettings { get { return true; } }
        public override bool needTarget { get { return false; } }
        public override string settingsText { get { return "spelltxt_penetrizzel"; } }
        /// <summary>
        /// Uses max(4, ceil((3 + 5 * setting) / 2)): setting 3 gives 9, and setting 1 gives 4.
        /// </summary>
        public override int failureCost { get { return (int)Math.Max(4d, Math.Ceiling((3+setting*5f)/2f)); } }
		
		public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			// Setting 3 gives 8 + 10 = 18.
			casterDamage = 0; effectiveCost = cost+(setting-1)*5;
			// Each pass drops one range step and 5 AE: with cAE 14 and setting 3, the cost goes
			// from 18 to 13 and setting becomes 2.
			while (effectiveCost > caster.attr("cAE", false)) { effectiveCost-=5; setting-=1; }
			// The loop can push setting to 0 or below when cAE is under the base cost of 8.
			if (setting < 1) { throw new RPGException("Not enough AE"); }
            // RestSkill 5 gives 2.5 hours, and RestSkill 1 or lower gives half an hour.
            float duration = Math.Max(0.5f, res.restskill/2f);
			logDice(string.Format("Casting Penetrizzel with Range {0}, Duration {1}h (Restskill {2})", setting, duration, res.restskill));
            DurableEffect de = chara.addDurableEffect("penetrizzel",true);
            if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount

            de.effectDuration = duration * DSATime.oneHour;
            // Keeps the final, possibly reduced range in the effect.
            de.effects["penetrizzel"] = setting;
        }
    }
}
