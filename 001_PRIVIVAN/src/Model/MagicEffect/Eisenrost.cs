/*
 * When a battle is running, breaks the target's weapon through its battle character at the fixed
 * cost of 7; outside battle only the log line is written.
 */
using UnityEngine;
using PRIVIVAN.Model;
using UI;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Eisenrost : BaseMagicEffect {
        public Eisenrost(int skill, Character _caster) : base(skill, _caster)
        {
            cost = 7;
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
        {
            casterDamage = 0;
            effectiveCost = cost;
            logDice("Casting Eisenrost with Duration/Strength RestSkill " + res.restskill);
            if (MCPIF.cp.inBattle)
            {
                chara.bc.weaponBreak(false);
            }
        }
    }
}
