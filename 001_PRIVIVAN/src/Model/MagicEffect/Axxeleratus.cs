/*
 * Speeds up the target with a durable effect that adds its base initiative to ini and half its BP
 * value to BP, lasting three rounds per point of rest skill.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Axxeleratus : BaseMagicEffect {
        public Axxeleratus(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
            effectiveCost = cost;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            isPositive = true;
            targetDamage = 0;
            // Rest skill 0 or less counts as 1, giving 3 rounds; rest skill 4 gives 12.
            int duration = Math.Max(1, res.restskill) * 3;
            logDice("Casting Axxeleratus with Duration RestSkill " + res.restskill + " (min 1) x 3 = " + duration);

            BattleState lBs = MCPIF.cp.bs;
            var de = chara.addDurableEffect("axxeleratus", true);
            if (de != null)
            {
                de.effectStart = lBs.round;
                de.effectDuration = duration;
                de.effects["ini"] = chara.initiativeBase;
                // Integer division rounds down: BP 7 gives 3.
                de.effects["BP"] = chara.attribs["BP"].val / 2;
            }
        }
    }
}
