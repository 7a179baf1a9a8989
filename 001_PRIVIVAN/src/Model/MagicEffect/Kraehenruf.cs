/*
 * Calls two crows plus one per point of positive rest skill, and each crow attacks the target once
 * with a 1W20 roll. A roll of 8 or less hits for 1W6 damage, and a roll of exactly 1 uses
 * Damagetype.ignorers instead of physical. The hits are summed into targetDamage.
 */
using System;
using PRIVIVAN;
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Kraehenruf : BaseMagicEffect
    {
        public Kraehenruf(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 11;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            // Rest skill -3 still calls 2 crows, and rest skill 4 calls 6.
            int lcrowcount = Math.Max(0, res.restskill) + 2;
            logDice("Casting Kraehenruf with RestSkill " + res.restskill + " calling " + lcrowcount + " crows");
            string lattackresult = "every Crow attacks:\n";
            Dice lDx = new Dice("1W20");
            Dice lDk = new Dice("1W6");
            int dmg = 0;
            for (int i = 0; i < lcrowcount; i++)
            {
                int lroll = lDx.roll(false);
                if (lroll <= 8) {
                    int lcrowdamage = 0;
                    if (lroll == 1) {
                        lcrowdamage = chara.dealDamage("Crowattack", lDk, Damagetype.ignorers);
                        lattackresult += "Crow " + (i + 1) + ", lucky 1, ignore RS of opponent, doing " + lcrowdamage + " Damage\n";
                    } else {
                        lcrowdamage = chara.dealDamage("Crowattack", lDk, Damagetype.physical);
                        lattackresult += "Crow " + (i + 1) + ", Normal AT, doing " + lcrowdamage + " Damage\n";
                    }
                    dmg += lcrowdamage;
                } else {
                    lattackresult += "Crow " + (i + 1) + ", Attack missed (" + lroll + ")\n";
                }
            }
            // The per-crow report goes to the Unity debug log, not to the dice log.
            Debug.Log(lattackresult);
            targetDamage = dmg;
        }
    }
}
