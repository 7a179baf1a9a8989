/*
 * In battle, lowers the target's MU by the rest skill for 4 rounds. A target whose MU then falls
 * below 8 also gets the horriphobus entry set to the flee threshold.
 */
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class BoeserBlick : BaseMagicEffect {
        public BoeserBlick(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            if (MCPIF.cp.bs != null)
            {
                BattleState lBs = MCPIF.cp.bs;
                // Unlike the other effects here, addDurableEffect gets false as its second
                // argument.
                var de = chara.addDurableEffect("boeserblick", false);
                if (de != null)
                {
                    de.effectStart = lBs.round;
                    de.effectDuration = 4;
                    de.effects["MU"] = -res.restskill;
                    logDice("Casting BoeserBlick with RestSkill " + res.restskill + ", Target MU " + chara.attribs["MU"].val + " " + de.effects["MU"] + " = " + chara.attr("MU"));
                    // The check reads attr after the penalty is stored in the effect.
                    if (chara.attr("MU") < 8)
                        de.effects["horriphobus"] = Horriphobus.FleeThreshold;
                }
            }
        }
    }
}
