/*
 * Lowers six of the target's values for the rest of the battle, scaled by RestSkill. Outside
 * battle the spell only sets its cost and logs.
 */
namespace PRIVIVAN.Model.MagicEffect
{
    public class GrVerwirrung : BaseMagicEffect
    {
        public GrVerwirrung(int skill, Character _caster) : base(skill, _caster) { cost = 7; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
			logDice(string.Format("Casting GrVerwirrung with Duration/Strength RestSkill {0}", res.restskill));
            				
			if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("grverwirrung", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = 999f;
				
				// Integer division: RestSkill 7 gives -3 on KL, IN and MR and -1 on PA, ini and
				// FK. RestSkill 1 gives 0 on all six.
				de.effects["KL"] = -(res.restskill/2);
                de.effects["IN"] = -(res.restskill/2);
				de.effects["MR"]  = -(res.restskill/2);
				de.effects["PA"] = -(res.restskill/4);
				de.effects["ini"]  = -(res.restskill/4);
				de.effects["FK"]  = -(res.restskill/4);
            }
        }
    }
}
