/*
 * Tests of spells and durable effects. Mage replaces DurableEffect.repo with two effects built
 * from inline XML, one with a script whose functions the tests call through enginecall and
 * enginereturn. It also gives the hero 30 AE and spell value 7. Because the repo is static, tests
 * that add to it rely on Mage having reset it first.
 */
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN;
using PRIVIVAN.Model;
using PRIVIVAN.Model.MagicEffect;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class MagicTests
	{
		/// <summary>
		/// Builds an effect definition from the root element of the given XML.
		/// </summary>
		static DurableEffectBase Effect(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return new DurableEffectBase(doc.DocumentElement);
		}

		static PlayerCharacter Mage()
		{
			PlayerCharacter pc = GameData.Hero();
			DurableEffect.repo = new Dictionary<string, DurableEffectBase> {
				{ "healattempt", Effect("<effect intname='healattempt' duration='6'/>") },
				{ "ruhekoerper", Effect("<effect intname='ruhekoerper' duration='24'><type>goodspell</type><mod key='KO'>1</mod>"
					+ "<script>var calls = 0; function OnAdd() { setEffect('MU', 2); calls++; }"
					+ " function say() { return getLangString('effect_poison', [shortname, calls]); }"
					+ " function bad() { addEffect({}); }</script></effect>") }
			};
			pc.attribs["AE"].val = pc.attribs["cAE"].val = 30;
			pc.magicskills["ruhekoerper"].val = 7;
			return pc;
		}

		[Fact]
		public void SpellCastLaysItsEffectAndRunsItsScript()
		{
			PlayerCharacter pc = Mage();
			pc.attribs["cLE"].val = 10;
			MagicSkill spell = pc.magicskills["ruhekoerper"];
			spell.prepare(7, pc);
			spell.setSpellSetting(2);
			Dice.SkillRoll r;
			do
			{
				// cAE is reset before each attempt so repeated casting never runs out of AE while
				// waiting for a success.
				pc.attribs["cAE"].val = 30;
				r = pc.checkSpell("ruhekoerper");
			} while (!r.isSuccess);
			spell.exec(r, pc, pc);

			// At setting 2 the strength is the leftover skill clamped to 1 to 2. For example
			// restskill 5 gives 2, and restskill 0 gives 1.
			int strength = System.Math.Min(2, System.Math.Max(1, r.restskill));
			DurableEffect de = pc.durableEffect.Find(e => e.intname == "ruhekoerper");
			Assert.Equal(strength * DSATime.oneHour, de.effectDuration);
			Assert.Equal(2, pc.getEffect("MU"));
			Assert.Equal(1, pc.getEffect("KO"));
			// For strength 2, cLE goes from 10 to 14 and cAE from 30 to 22.
			Assert.Equal(10 + 2 * strength, pc.attr("cLE"));
			Assert.Equal(30 - 4 - 2 * strength, pc.attr("cAE"));
			// The count 1 shows OnAdd ran exactly once.
			Assert.Equal("Alrik ist vergiftet (1)", de.enginereturn<string>("say"));
		}

		[Fact]
		public void ArmatrutzChargesItsRestSkillDiscount()
		{
			PlayerCharacter pc = Mage();
			Armatrutz spell = new Armatrutz(10, pc) { setting = 4 };
			spell.applyEffect(new Dice.SkillRoll { restskill = 7 }, pc);
			// Setting 4 with 7 leftover points is expected to cost 12.
			Assert.Equal(12, spell.effectiveCost);
		}

		[Fact]
		public void HiddenEffectCountsOnceInASpellCheck()
		{
			PlayerCharacter pc = Mage();
			DurableEffect.repo["omen"] = Effect("<effect intname='omen' hidden='true' duration='6'><mod key='ruhekoerper'>3</mod></effect>");
			pc.addDurableEffect("omen");
			// The hidden omen leaves the shown spell value at 7 but adds its 3 to the check
			// modifier once.
			Assert.Equal(7, pc.spellval("ruhekoerper"));
			Assert.Equal(3, pc.getCheckModifier("ruhekoerper", new List<ItemEffect>()));
		}

		[Fact]
		public void CriticalSuccessReachesTheScriptByItsDeclaredName()
		{
			PlayerCharacter pc = Mage();
			DurableEffect.repo["omen"] = Effect("<effect intname='omen' duration='6'><script>function roll() {"
				+ " var r = rollCheck({ type: 'attribute', which: 'MU' }); return r.ok ? r.result : ''; }</script></effect>");
			DurableEffect de = pc.addDurableEffect("omen");
			string res;
			// rollCheck hands the script the result by its enum name; the test expects
			// "criticalsuccess".
			do res = de.enginereturn<string>("roll"); while (res == "" || res == "success" || res == "autosuccess");
			Assert.Equal("criticalsuccess", res);
		}

		[Fact]
		public void NotEnoughAEThrowsBeforeRolling()
		{
			PlayerCharacter pc = Mage();
			pc.attribs["cAE"].val = 5;
			RPGException ex = Assert.Throws<RPGException>(() => pc.checkSpell("ruhekoerper"));
			// The exception carries the current AE 5, the spell name and the required 6.
			Assert.Equal(new object[] { 5, "ruhekoerper", 6 }, ex.data);
		}

		[Fact]
		public void ScriptParametersThatAreMissingAreCaught()
		{
			PlayerCharacter pc = Mage();
			DurableEffect de = pc.addDurableEffect("ruhekoerper");
			string err = null;
			// The error callback is captured for this call and cleared right after, as it is
			// static host state.
			MCPIF.logErrorCB = t => err = t;
			de.enginecall("bad");
			MCPIF.logErrorCB = null;
			Assert.Equal("addEffect: 'which' must be given", err);
		}
	}
}
