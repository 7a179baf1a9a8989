/*
 * Deals magical damage equal to a 2W6 roll plus the non-negative rest skill, capped at the
 * caster's cAE with a floor of 1. The same number is charged as effectiveCost.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Fulminictus : BaseMagicEffect {
        public Fulminictus(int skill, Character _caster) : base(skill, _caster)
        {
            setting = 0;
            cost=6;
            effectiveCost = cost;
        }

        public override bool needSettings { get {return false; } }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            Dice dx = new Dice("2W6");
            casterDamage = 0;
            int rx = dx.roll(false);
            int rs = Math.Max(0, res.restskill);
            int resulting = rx + rs;
            this.effectiveCost = resulting;
            // A roll of 7 with rest skill 4 gives 11. With cAE 8 both damage and cost become 8,
            // and with cAE 0 they become 1.
            int surplusASP = Math.Max (1, caster.attr ("cAE"));
            if (this.effectiveCost > surplusASP) {
                this.effectiveCost = surplusASP;

            }
            logDice("Roll " + 2 + "W6+" + rs + " = " + resulting + "max, cAE " + caster.shortname + " " + (caster.attr ("cAE") + this.cost) + ", effective " + this.effectiveCost + "Damage/ASP, success");
            targetDamage = this.effectiveCost;
            chara.dealDamage ("Fulminictus", targetDamage, Damagetype.magical, true);
        }
    }
}
