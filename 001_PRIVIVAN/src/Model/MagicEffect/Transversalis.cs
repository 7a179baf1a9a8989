/*
 * Charges a fixed cost of 7 and logs RestSkill; applyEffect changes neither the target nor the
 * battle.
 */
namespace PRIVIVAN.Model.MagicEffect
{
    public class Transversalis : BaseMagicEffect
    {
        public Transversalis(int skill, Character _caster) : base(skill, _caster) { cost = 7; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			logDice(string.Format("Casting Transversalis with Duration/Strength RestSkill {0}", res.restskill));
		}
    }
}
