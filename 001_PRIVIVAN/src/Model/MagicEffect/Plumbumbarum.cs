/*
 * Lowers AT, FK and ini on the target for five battle rounds, by half of RestSkill. Outside battle
 * the spell only logs.
 */
namespace PRIVIVAN.Model.MagicEffect
{
    public class Plumbumbarum : BaseMagicEffect
    {
        public Plumbumbarum(int skill, Character _caster) : base(skill, _caster) { cost = 7; }

        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			casterDamage = 0; effectiveCost = cost;
					
			logDice(string.Format("Casting Plumbumbarum"));
								
            if (MCPIF.cp.bs != null)
            {
                BattleState bs = MCPIF.cp.bs;
                DurableEffect de = chara.addDurableEffect("plumbumbarum", true);
				if (de == null) { return; } // can be null due battleduplicatedeffect/battlestackcount
                de.effectStart = bs.round;
                de.effectDuration = 5f;
				// Unary minus applies before the division, and C# truncates toward zero: RestSkill
				// 7 gives -7/2 = -3, the same as -(7/2).
				de.effects["AT"] = -res.restskill/2;
				de.effects["FK"] =  -res.restskill/2;
				de.effects["ini"] = -res.restskill/2;
			}
        }
    }
}
