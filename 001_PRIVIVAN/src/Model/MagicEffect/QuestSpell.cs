/*
 * A spell with no effect whose cost comes from the caster's own magic skill entry. applyEffect
 * does nothing.
 */
using UnityEngine;

namespace PRIVIVAN.Model.MagicEffect
{
    public class QuestSpell : BaseMagicEffect
    {
        public QuestSpell(int skill, Character _caster, string skillname) : base(skill, _caster)
        {
            // Player casters pay the cost from calculateCost(0) on the skill named skillname; any
            // other caster pays 0.
            if (_caster as PlayerCharacter != null)
            {
                PlayerCharacter pc = _caster as PlayerCharacter;
                MagicSkill ms = pc.magicskills[skillname];
                cost = ms.calculateCost(0);
            }
            else { cost = 0; }
        }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
        }
    }
}
