/*
 * Heals the target and starts a "ruhekoerper" effect lasting strength hours. Strength is capped by
 * the chosen setting and by RestSkill, and lowered when the caster's AE is short. The heal is 2 LE
 * per strength point, and up to strength AE is restored if the target can use magic.
 */
using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class RuheKoerper : BaseMagicEffect
    {
        public RuheKoerper(int skill, Character _caster) : base(skill, _caster) { cost = 6; }        
        public override int setMin { get { return 1; } }
        public override int setMax { get { return Math.Max(1, sk); } }
        public override bool needSettings { get { return true; } }
        public override string settingsText { get { return "spelltxt_ruhekoerper"; } }
        /// <summary>
        /// Uses max(3, ceil(2 + setting)): setting 4 gives 6.
        /// </summary>
        public override int failureCost { get { return (int)Math.Max(3d, Math.Ceiling(2f+setting)); } }
		
		public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0;
			// Setting 5 with RestSkill 3 gives 3, and RestSkill 0 still gives 1.
			int strength = Math.Min(setting, Math.Max(1, res.restskill));
			// With cAE 5 and strength 5, 5 < 8, so strength becomes 5 / 2 + 1 = 3.
			if (caster.attr("cAE", false) < ((strength-1)*2)) { strength = (caster.attr("cAE", false)/2)+1; } 
			// Strength 3 costs 4 + 6 = 10.
			effectiveCost = 4 + strength*2; 
			string msg = string.Format("Casting RuheKoerper with Duration {0} (RestSkill {1})", strength, res.restskill);

            DurableEffect de = chara.addDurableEffect("ruhekoerper",true);
            if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
            de.effectDuration = strength * DSATime.oneHour;

			msg += ", regenerating " + strength*2 + "LE and " + strength + "AE max";
            chara.healDamage((strength*2), true, false);
            if (chara.canDoMagic) {
                int missing_ae = chara.attr("AE", false) - chara.attr("cAE", false);
                // AE is capped at the missing amount: AE 30, cAE 28 and strength 3 restore 2.
                chara.attribs["cAE"].val += Math.Min(missing_ae, strength);
            }
            logDice(msg);
        }
    }
}
