/*
 * Gives the target an RS bonus equal to the chosen setting for the rest of the battle. The cost is
 * setting squared, reduced by half the rest skill rounded up, but never below setting. The
 * effectiveCost override remembers which setting the last cost was set for.
 */
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Armatrutz : BaseMagicEffect {
        public Armatrutz(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 3;
        }

        public override bool needSettings
        {
            // When the range collapses to a single value, the getter also fixes setting to it, so
            // reading needSettings has a side effect.
            get
            {
                if (setMin != setMax)
                {
                    return true;
                }
                else
                {
                    this.setting = setMin;
                    return false;
                }
            }
        }
        public override int setMin { get {return 1;} }
        public override int setMax
        {
            get
            {
                // The upper bound is the smaller of sk/2 and the floor of the square root of cAE,
                // at least 1: sk 10 and cAE 20 give min(5, 4) = 4.
                int lmaxskill = sk / 2;
                return Mathf.Max(1, Mathf.Min(lmaxskill,Mathf.FloorToInt(Mathf.Sqrt(this.caster.attr("cAE")))));
            }
        }
        public override string settingsText { get { return "spelltxt_armatrutz"; } }
        private int costSetting = -1;
        /// <summary>
        /// Reading this resets the stored value to setting squared unless a cost was set for the
        /// current setting, so the discount made in applyEffect is kept on a later read.
        /// </summary>
        public override int effectiveCost {get {if (costSetting != setting) base.effectiveCost = setting * setting; return base.effectiveCost;} protected set {costSetting = setting; base.effectiveCost = value;}}

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            isPositive = true;
            targetDamage = 0;
            // Setting 3 with rest skill 5 costs max(3, 9 - 3) = 6; rest skill 20 gives max(3, 9 -
            // 10) = 3.
            this.effectiveCost = Mathf.Max(this.setting, this.setting * this.setting - Mathf.CeilToInt(res.restskill/2f));
            logDice("Casting Armatrutz with Strength setting " + setting + ", Cost is " + (setting * setting) + " - RestSkill " + res.restskill + " = " + this.effectiveCost);
            if (MCPIF.cp.bs != null)
            {
                BattleState lBs = MCPIF.cp.bs;
                var de = chara.addDurableEffect("armatrutz", true);
                if (de != null)
                {
                    de.effectStart = lBs.round;
                    de.effectDuration = 999;
                    de.effects["RS"] = setting;
                }
            }
        }
    }
}
