/*
 * Tests of the data loaders against the files under Data. Each test loads GameData and reads the
 * static repositories the loaders fill. Two loaders are subclassed to feed extra XML through
 * OnLoadIncremental as DLC content, checking that an entry with an id already loaded replaces it.
 */
using System.Xml;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class LoaderTests
	{
		[Fact]
		public void DataFilesAreRead()
		{
			GameData.Load();
			Assert.Equal("W", LanveLio.Loca("text_singledieabbrevation"));
			// Index 2 of the road speed table is 2, and weather level 5 halves the travel speed.
			Assert.Equal(2f, GlobalSettings.travel.landspeed["road"].speed[2]);
			Assert.Equal(0.5f, GlobalSettings.travel.getWeatherSpeed(5));
			Assert.Equal("IN", SkillDefinition.skills["orientierung"].attrib3);
			Assert.Equal("6", SkillDefinition.magicskills["ruhekoerper"].cost);
			CharacterClass mage = CharacterClass.repo["magier"];
			Assert.True(mage.candomagic);
			Assert.Equal(7, mage.startspell["ruhekoerper"]);
			NPCDefinition orc = NPCDefinition.repo[1];
			Assert.Equal(11, orc.fixedAttribs["AT"]);
			// Rolled attributes keep their dice code, which prints back as written.
			Assert.Equal("2W6+10", orc.rolledAttribs["LE"].ToString());
			Assert.Equal(2, QuestDefinition.quest["q_rats"].steps.Count);
		}

		class AddOnRouteEvents : TravelRouteEventsLoader
		{
			/// <summary>
			/// Feeds one XML block as DLC content from a source named "addon".
			/// </summary>
			public void Add(string xml) { OnLoadIncremental(ContentType.DLC, Node(xml), "addon"); }
		}

		class AddOnWonders : WonderDefinitionLoader
		{
			public void Add(string xml) { OnLoadIncremental(ContentType.DLC, Node(xml), "addon"); }
		}

		/// <summary>
		/// Returns the root element of the parsed XML.
		/// </summary>
		static XmlNode Node(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc.DocumentElement;
		}

		[Fact]
		public void AddOnEntriesReplaceThoseOfTheirId()
		{
			GameData.Load();
			AddOnRouteEvents events = new AddOnRouteEvents();
			// The base events are loaded first so the add-on has an entry with id 1 to replace.
			events.Load();
			events.Add("<travelrouteevents><event id=\"1\" name=\"hostel_new\" type=\"hostel\" route=\"thorwal_serske\"/></travelrouteevents>");
			// After the add-on, the route holds just one event with id 1, the same object now
			// stored in fullEventList.
			Assert.Equal(new[] { TravelRoute.fullEventList[1] }, TravelRoute.events["thorwal_serske"].FindAll(e => e.id == 1));
			AddOnWonders wonders = new AddOnWonders();
			wonders.Load();
			wonders.Add("<wonders><wonder id=\"2\" god=\"Praios\" langid=\"wonder_new\"/></wonders>");
			Assert.Equal(new[] { "wonder_new" }, WonderDefinition.repo["Praios"].ConvertAll(w => w.loctext));
		}

		[Fact]
		public void SavedHeroKeepsTheSchoolOfHisClass()
		{
			GameData.Load();
			// Registers a class "hexe" with school 2 for this test only. The static repo entry is
			// removed before the assert so a failing assert still leaves the repo as it was.
			CharacterClass.repo["hexe"] = new CharacterClass(Node("<class><id>hexe</id><hasschool>true</hasschool><schools><school id=\"2\">b</school></schools></class>"));
			System.Xml.Serialization.XmlSerializer ser = new System.Xml.Serialization.XmlSerializer(typeof(CharacterClass));
			System.IO.StringWriter saved = new System.IO.StringWriter();
			ser.Serialize(saved, new CharacterClass("hexe", 2));
			CharacterClass loaded = (CharacterClass)ser.Deserialize(new System.IO.StringReader(saved.ToString()));
			CharacterClass.repo.Remove("hexe");
			Assert.Equal(2, loaded.school);
		}

		[Fact]
		public void MonsterRollsItsAttributes()
		{
			GameData.Load();
			NonPlayerCharacter npc = new NonPlayerCharacter();
			npc.monsterid = 1;
			npc.initMonster();
			// LE comes from the monster's 2W6+10, so it lies from 12 to 22. Current LE starts
			// full.
			Assert.InRange(npc.attr("LE"), 12, 22);
			Assert.Equal(npc.attr("LE"), npc.attr("cLE"));
			Assert.Equal(2, npc.attr("RS"));
		}

		[Fact]
		public void TextsFormatArgumentsPricesAndWeights()
		{
			GameData.Load();
			Assert.Equal("Alrik ist vergiftet (3)", LanveLio.Loca("effect_poison", "Alrik", 3));
			Assert.Equal("no_such_key", LanveLio.Loca("no_such_key"));
			// A price splits into its coin units: 1204 shows as 12 D, 4 H. With the second
			// argument true every unit is listed, including zeros.
			Assert.Equal("12 D, 4 H", LanveLio.LocaPrice(1204, false));
			Assert.Equal("0 D, 0 S, 5 H", LanveLio.LocaPrice(5, true));
			Assert.Equal("1240 Unzen", LanveLio.instance.GetWeight(1240));
			// The second argument puts a line break between the number and the unit.
			Assert.Equal("40\nUnzen", LanveLio.instance.GetWeight(40, true));
		}

		[Fact]
		public void LevelTableFollowsExperience()
		{
			// 99 XP is still level 1, 100 is level 2, and 999 is only level 4.
			Assert.Equal(1, BaseSettings.getLevel(99));
			Assert.Equal(2, BaseSettings.getLevel(100));
			Assert.Equal(4, BaseSettings.getLevel(999));
			PlayerCharacter pc = GameData.Hero();
			pc.attribs["XP"].val = 300;
			Assert.True(pc.levelupAvailable);
			// 300 XP offers a level-up and gives an effective level of 3.
			Assert.Equal(3, pc.EffectiveLevel);
		}
	}
}
