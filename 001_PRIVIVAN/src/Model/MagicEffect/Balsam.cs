/*
 * Heals the target by the amount paid in AE, capped at the life points it is missing. The setting
 * chooses the amount, and the cost read from effectiveCost is at least 5 and at most cAE. A failed
 * cast costs half the setting rounded up, at least 3.
 */
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Balsam : BaseMagicEffect {
        public Balsam(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 5;
        }

        public override bool needSettings { get { return true; } }
        public override int setMin { get {return 1;} }
        public override int setMax
        {
            get
            {
                // The upper bound is twice sk, at least 5, but never above cAE: sk 4 and cAE 30
                // give 8.
                return Mathf.Min(Mathf.Max(5, sk * 2), caster.attr("cAE"));
            }
        }
        
        public override string settingsText { get { return "spelltxt_balsam"; } }
        public override int effectiveCost {get {
            base.effectiveCost = Mathf.Min(Mathf.Max(5, setting), caster.attr("cAE"));
            return base.effectiveCost;
        } protected set { base.effectiveCost = value; }}
        public override int failureCost { get {
            int lcost = Mathf.Max(3, Mathf.CeilToInt(setting/2f));
            Debug.Log ("setting for Balsam was " + setting + ", failurecost is " + lcost);
            return lcost; 
        } }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            isPositive = true;
            int curhp = chara.attribs["cLE"].val;
            int maxhp = chara.attr("LE");
            // Setting 2 still costs and heals up to 5, while a target 3 points below LE is healed
            // by 3. targetDamage is negative for healing.
            int delta = Mathf.Min (maxhp - curhp, this.effectiveCost);
            logDice ("Casting Balsam on " + chara.shortname + " with setting " + setting + ", cLE is " + curhp + ", LE is " + maxhp + ", delta/healamount is " + delta + ", effectiveCost " + effectiveCost + "AE");
            chara.healDamage(delta, true);
            targetDamage = -delta;
            isPositive = true;
        }
    }
}
