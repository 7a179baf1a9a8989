/*
 * Creates a magic shield whose strength is the chosen setting plus twice the rest skill. The
 * setting itself is the AE paid, ranging from 3 up to the caster's cAE.
 */
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Gardianum : BaseMagicEffect {
        public Gardianum(int skill, Character _caster) : base(skill, _caster)
        {
            setting = 3;
            cost = 3;
        }

        public override bool needSettings { get { return true; } }
        public override bool needTarget { get { return false; } }
        public override int setMin { get {return 3;} }
        public override int setMax
        {
            get
            {
               return caster.attr("cAE");
            }
        }
        public override string settingsText { get { return "spelltxt_gardianum"; } }
        /// <summary>
        /// A failure costs half the setting rounded up, at least 2: setting 7 gives 4.
        /// </summary>
        public override int failureCost { get { return Mathf.Max (2, Mathf.CeilToInt(setting/2f)); } }
        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = setting;
                logDice ("Establishing shield with Strength " + this.setting + " + 2xRestSkill " + res.restskill + "x2 = " + (this.setting + res.restskill * 2));
                var de = chara.addDurableEffect("gardianum", true);
                if (de != null) {
                    // Setting 5 with rest skill 3 gives a shield of 11.
                    de.effects["magicshield"] = this.setting + res.restskill * 2;
                }
        }
    }
}
