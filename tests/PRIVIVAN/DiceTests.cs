/*
 * Tests of the dice rules. Each test builds a roll either through a hero from GameData.Hero or
 * directly as a Dice.SkillRoll, then checks the result against the rules for the same dice. The
 * talent test replays the hero's own dice through updateSuccess, so it checks the checkSkill path
 * without fixing the random outcome.
 */
using System;
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class DiceTests
	{
		[Fact]
		public void TalentCheckFollowsItsDice()
		{
			PlayerCharacter pc = GameData.Hero();
			// GameData.Hero sets every attribute to 12. Replaying r1 to r3 with 12, 12, 12, skill
			// 4 and the same modifier -1 must therefore give the same result and the same leftover
			// skill points.
			pc.skills["wildnisleben"].val = 4;
			Dice.SkillRoll r = pc.checkSkill("wildnisleben", -1);
			Dice.SkillRoll again = new Dice.SkillRoll { r1 = r.r1, r2 = r.r2, r3 = r.r3 };
			again.updateSuccess(12, 12, 12, 4, -1);
			Assert.Equal(again.res, r.res);
			Assert.Equal(again.restskill, r.restskill);
			// A skill name the hero does not have throws NotSupportedException instead of rolling.
			Assert.Throws<NotSupportedException>(() => pc.checkSkill("fliegen", 0));
		}

		[Fact]
		public void AttributeRollComparesWithTheAttribute()
		{
			PlayerCharacter pc = GameData.Hero();
			for (int i = 0; i < 50; i++)
			{
				Dice.SingleRoll r = pc.checkAttribute("MU", -2);
				Assert.InRange(r.roll, 1, 20);
				// Only rolls from 2 to 19 are plain comparisons. With MU 12 and modifier -2 they
				// succeed exactly when at most 10. A 1 or a 20 goes through the confirmation die
				// tested below.
				if (r.roll > 1 && r.roll < 20)
					Assert.Equal(r.roll <= 10, r.isSuccess);
			}
		}

		[Fact]
		public void AttributeRollConfirmsOneAndTwentyWithTheSecondDie()
		{
			for (int i = 0; i < 1000; i++)
			{
				Dice.SingleRoll r = Dice.rollAttribute(10);
				if (r.roll == 20)
					Assert.Equal(r.confirm > 10 ? Dice.RollResult.criticalfailure : Dice.RollResult.autofailure, r.res);
				if (r.roll == 1)
					Assert.Equal(r.confirm <= 10 ? Dice.RollResult.criticalsuccess : Dice.RollResult.autosuccess, r.res);
			}
		}

		[Theory]
		[InlineData(1, 1, 20, 0, Dice.RollResult.autosuccess)]
		[InlineData(20, 20, 1, 18, Dice.RollResult.autofailure)]
		[InlineData(10, 14, 13, 3, Dice.RollResult.success)]
		[InlineData(10, 14, 13, 2, Dice.RollResult.failure)]
		public void SkillRollRules(int r1, int r2, int r3, int skill, Dice.RollResult expected)
		{
			Dice.SkillRoll r = new Dice.SkillRoll { r1 = r1, r2 = r2, r3 = r3 };
			r.updateSuccess(12, 12, 12, skill, 0);
			Assert.Equal(expected, r.res);
		}

		[Fact]
		public void DiceCodesParse()
		{
			GameData.Load();
			Dice d = new Dice("2W6-3");
			// "2W6-3" splits into count 2, die type 6 and modifier -3. A bare "5" rolls as 5, and
			// a non-numeric count throws FormatException.
			Assert.Equal(new[] { 2, 6, -3 }, new[] { d.count, d.dietype, d.modifier });
			Assert.Equal(0, d.rangeL);
			Assert.Equal(5, new Dice("5").roll(true));
			Assert.Throws<FormatException>(() => new Dice("xW6"));
		}
	}
}
