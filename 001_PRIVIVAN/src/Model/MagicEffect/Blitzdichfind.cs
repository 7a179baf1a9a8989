/*
 * In battle, lowers the target's AT, PA and ini for a number of rounds; outside battle it only
 * charges the cost.
 */
using System;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Blitzdichfind : BaseMagicEffect {
        public Blitzdichfind(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 4;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            // Integer halving with a floor of 2: rest skill 7 gives 3 rounds, and rest skill 3
            // gives 2.
            int duration = Math.Max(res.restskill / 2, 2);
            int strength = Math.Max(res.restskill, 1);
            if (MCPIF.cp.bs != null)
            {
                BattleState lBs = MCPIF.cp.bs;
                var de = chara.addDurableEffect("blitzdichfind", true);
                if (de != null)
                {
                    de.effectStart = lBs.round;
                    de.effectDuration = duration;
                    int effectAT;
                    int effectPA;
                    int effectIni;
                    // Strength is split between AT and PA with the odd point going to AT, while
                    // ini drops by the whole strength: strength 5 gives AT -3, PA -2, ini -5.
                    int effFAT = (int)(strength / 2);
                    int effFIni = strength - effFAT;
                    effectAT = -effFIni;
                    effectPA = -effFAT;
                    effectIni = -strength;
                    de.effects["AT"] = effectAT;
                    de.effects["PA"] = effectPA;
                    de.effects["ini"] = effectIni;
                    logDice("Casting Blitzdichfind Restskill " + strength + " Duration " + duration + ", AT" + effectAT + ",PA" + effectPA + ",ini" + effectIni);
                }
            }
        }
    }
}
