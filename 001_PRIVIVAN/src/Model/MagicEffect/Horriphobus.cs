using System;

namespace PRIVIVAN.Model.MagicEffect
{
    public class Horriphobus : BaseMagicEffect
    {
        public static int FleeThreshold = 8;
        public Horriphobus(int skill, Character _caster) : base(skill, _caster) { cost = 7; effectiveCost = cost; }

		public override NPCType needTargetClass { get { return NPCType.humanoid; } }
		
        public override void applyEffect(Dice.SkillRoll res, Character chara)
		{
			// The strength is at least 1. Unlike the other spells here, the effect is added with
			// false as the second argument.
			casterDamage = 0; int strength = Math.Max(res.restskill, 1);
			logDice(string.Format("Casting Horriphobus with RestSkill {0}, Duration {1}", res.restskill, 999));
			
			BattleState bs = MCPIF.cp.bs;
			DurableEffect de = chara.addDurableEffect("horriphobus", false);
			// The try block does not check for a null effect or a missing battle, so any failure is caught
			// and only logged. The cost is still paid.
			try
			{
				de.effects["horriphobus"] = strength;
                // The caster's battle id is stored so the fear can be tied back to its source.
                de.effects["horriphobus_origin"] = caster.bc.uniqueid;
				de.effectStart = bs.round;
                de.effectDuration = 999f;
			} catch (Exception e)
			{
				MCPIF.LogDiceroll("Failed adding Horriphobus: e " + de + " (" + e.Message +")", ConsoleLogType.general); if (de != null && de.mods != null) {MCPIF.LogDiceroll("Failed adding Horriphobus: e.mods " + de.mods, ConsoleLogType.general); } else {MCPIF.LogDiceroll("Failed adding Horriphobus: e.mods is null ", ConsoleLogType.general);}
			}
        }
    }
}
