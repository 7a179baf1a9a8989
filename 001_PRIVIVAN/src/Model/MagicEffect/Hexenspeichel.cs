/*
 * Heals the target by the amount paid, capped at its missing life points, and for player
 * characters may also cure sickness and poison. The setting chooses the amount, and effectiveCost
 * is computed from it on every read, so the constructor's cost of 1 does not enter the heal. Each
 * condition that is present gets its own 1W20 roll, and only a roll of 1 to 5 calls
 * removeDurableEffectByType with a count of 1.
 */
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Hexenspeichel : BaseMagicEffect {
        public Hexenspeichel(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 1;
        }

        public override bool needSettings { get { return true; } }
        public override int setMin { get {return 1;} }
        public override int setMax
        {
            get
            {
                // The upper bound is sk, at least 1, but never above cAE: sk 6 and cAE 4 give 4.
                return Mathf.Min(this.caster.attr("cAE"), Mathf.Max(1, sk));
            }
        }

        public override string settingsText { get { return "spelltxt_balsam"; } }
        public override int effectiveCost
        {
            get
            {
                // The cost is at least 3 and at most cAE: setting 1 costs 3, and setting 8 with
                // cAE 5 costs 5.
                base.effectiveCost = Mathf.Min(Mathf.Max(3, this.setting), this.caster.attr("cAE"));
                return base.effectiveCost;
            }
            protected set
            {
                base.effectiveCost = value;
            }
        }
        public override int failureCost
        {
            get
            {
                // Setting 5 gives a failure cost of 3, and setting 1 gives 1.
                return Mathf.Max(1, Mathf.CeilToInt(setting / 2f));
            }
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            isPositive = true;

            int curhp = chara.attribs["cLE"].val;
            int maxhp = chara.attr("LE");
            // A target missing 2 points with setting 1 is healed by 2 although 3 is paid.
            int delta = Mathf.Min(maxhp - curhp, this.effectiveCost);
            string logtext = "Casting Hexenspeichel on " + chara.shortname + " with setting " + this.setting + ", LE is " + curhp + "/" + maxhp + ", healamount is " + delta;
            if (chara as PlayerCharacter != null)
            {
                PlayerCharacter lpc = chara as PlayerCharacter;
                if (lpc.hasDurableEffectOfType(DurableEffectBase.Type.sickness))
                {
                    int lroll = Dice.roll("1W20");
                    if (lroll <= 5)
                    {
                        logtext += ", Roll sickness = " + lroll + ", removing all sickness";
                        lpc.removeDurableEffectByType(DurableEffectBase.Type.sickness, 1);
                    }
                    else
                    {
                        logtext += ", Roll sickness = " + lroll + ", no effect";
                    }
                    
                }
                if (lpc.hasDurableEffectOfType(DurableEffectBase.Type.poison))
                {
                    int lroll = Dice.roll("1W20");
                    if (lroll <= 5)
                    {
                        logtext += ", Roll poison = " + lroll + ", removing all poison";
                        lpc.removeDurableEffectByType(DurableEffectBase.Type.poison, 1);
                    }
                    else
                    {
                        logtext += ", Roll poison = " + lroll + ", no effect";
                    }

                }
            }
            // The log line goes to the general channel instead of the magic channel used by
            // logDice.
            MCPIF.LogDiceroll(logtext, ConsoleLogType.general);

            chara.healDamage(delta, true);
            targetDamage = -delta;
            isPositive = true;
        }
    }
}
