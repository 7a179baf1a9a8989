/*
 * Tests of the whole party: split parts, damage, healing, death, quests, building states, harbor
 * booking, companions and saving through XmlSerializer. Most tests start from GameData.Hero, which
 * makes a new party current, so MCPIF.cp is that party with the hero in its active part ap. Save
 * tests serialize, read back and serialize again, then compare the two strings, so any field lost
 * in a round trip shows as a difference.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	public class PartyGameTests
	{
		/// The current party, its two heroes split into one part each.
		static Party SplitParty()
		{
			new DurableEffectLoader().Load();
			PlayerCharacter a = GameData.Hero();
			// This is the party GameData.Hero just made current.
			Party party = MCPIF.cp;
			PlayerCharacter b = new PlayerCharacter("Bruni", "Bruni");
			party.addCharacter(b);
			foreach (PlayerCharacter pc in party.ap.character)
				pc.attribs["LE"].val = pc.attribs["cLE"].val = 30;
			// createPartyPart moves Bruni into a new part and returns its GUID, leaving only Alrik
			// in ap.
			PartyPart other = party.byGUID(party.createPartyPart(new List<PlayerCharacter> { b }));
			Assert.Equal(new[] { a }, party.ap.character);
			Assert.Equal(new[] { b }, other.character);
			return party;
		}

		static string Save(Party p)
		{
			StringWriter w = new StringWriter();
			new XmlSerializer(typeof(Party)).Serialize(w, p);
			return w.ToString();
		}

		/// <summary>
		/// Builds a settings object from inline XML through its LoadFromNode.
		/// </summary>
		static T Settings<T>(string xml) where T : AbstractLoadableFromNode, new()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			T t = new T();
			t.LoadFromNode(doc.DocumentElement);
			return t;
		}

		[Fact]
		public void DamageHealingAndXPReachEveryPart()
		{
			Party party = SplitParty();
			party.awardXP("test", 10);
			party.dealDamage("test", 8);
			party.healDamage(new Dice(1, 2));
			foreach (PartyPart pp in party.partypart)
			{
				// Both parts get the 10 XP. From 30 LE, 8 damage and the heal must end at 25 in
				// each part.
				Assert.Equal(10, pp.character[0].attr("XP"));
				Assert.Equal(25, pp.character[0].attr("cLE"));
			}
		}

		[Fact]
		public void PartyIsDeadOnlyWhenEveryPartIs()
		{
			Party party = SplitParty();
			// Killing the active part alone does not end the game; the party counts as dead only
			// after the other part dies too.
			party.ap.dealDamage("test", 100, Damagetype.ignorers, true);
			Assert.False(party.partyIsDead());
			party.partypart[1].dealDamage("test", 100, Damagetype.ignorers, true);
			Assert.True(party.partyIsDead());
		}

		[Fact]
		public void PartyWithHeroTownDungeonAndQuestStatesIsSavedAndReadBack()
		{
			ItemTests.LoadItems();
			Party party = new Party();
			party.partypart.Add(new PartyPart());
			PlayerCharacter pc = GameData.Hero();
			pc.addToInventory(new Item(1));
			pc.moveInventoryItem("inventory01", "weapon");
			pc.addToInventory(new Item(4) { count = 3 });
			party.ap.character.Add(pc);
			party.currentTime = 103.5f;
			party.getBuildingState("thorwal", "hostel_3").val1 = 2;
			party.getTownState("thorwal").specialstate["bridge"] = "down";
			DungeonState ds = new DungeonState { fowData = "fog", fowSize = new Point(4, 5) };
			ds.trigger["0_lever"] = TriggerState.inactive;
			ds.door["0_door1"] = LockableState.open;
			ds.itemset["chest"] = new ItemSet();
			ds.itemset["chest"].AddItem(new Item(4), 3);
			party.dungeonstate["dngf131"] = ds;
			party.mapstate.specialstate["storm"] = "1";
			party.setQuestState("q_rats", 1);
			party.modifyGodState(GodChoice.Travia, 5);
			party.schickmap.hasMappart[2] = true;
			party.guardlist[1] = 3;

			// doSave is called before serializing, as in the game.
			party.doSave();
			string xml = Save(party);
			Party back = (Party)new XmlSerializer(typeof(Party)).Deserialize(new StringReader(xml));

			// A second save of the loaded party must match the first exactly.
			Assert.Equal(xml, Save(back));
			Assert.Equal(1, back.ap.character[0].inventory["weapon"].itemid);
			Assert.Equal(3, back.ap.character[0].inventory["inventory01"].count);
			Assert.Equal(103.5f, back.currentTime);
			// A loaded party reports the current save version.
			Assert.Equal(Party.CURRENTVERSION, back.savedVersion);
			Assert.True(back.hasBuildingState("thorwal", "hostel_3"));
			Assert.Equal(2, back.getBuildingState("thorwal", "hostel_3").val1);
			Assert.Equal("down", back.townstate["thorwal"].specialstate["bridge"]);
			DungeonState ds2 = back.dungeonstate["dngf131"];
			Assert.Equal("fog", ds2.fowData);
			Assert.Equal(new Point(4, 5), ds2.fowSize);
			Assert.Equal(TriggerState.inactive, ds2.trigger["0_lever"]);
			Assert.Equal(LockableState.open, ds2.door["0_door1"]);
			Assert.Equal(3, ds2.itemset["chest"].entry[0].item.count);
			Assert.Equal("1", back.mapstate.specialstate["storm"]);
			Assert.Equal(1, back.queststate["q_rats"].step);
			Assert.Equal(5, back.getGodState(GodChoice.Travia).val);
			Assert.Equal(1, back.schickmap.gotPieces);
			// Setting guard 1 to 3 reads back as three entries with -1 for the unset ones. The map
			// piece reads back as 1 gathered piece.
			Assert.Equal(new[] { -1, 3, -1 }, back.guardlist);
		}

		[Fact]
		public void SavedHeroListsItsLevelAndXP()
		{
			PlayerCharacter pc = GameData.Hero();
			pc.attribs["Level"].val = 2;
			pc.attribs["XP"].val = 120;
			// The hero is written to a temporary file that is deleted even if the asserts fail.
			string file = Path.GetTempFileName();
			try
			{
				using (StreamWriter w = new StreamWriter(file))
					new XmlSerializer(typeof(PlayerCharacter)).Serialize(w, pc);
				LoadPlayerChar lpc = new LoadPlayerChar(file);
				Assert.Equal(2, lpc.level);
				Assert.Equal(120, lpc.xp);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void LoadingDropsItemsOfUnknownId()
		{
			ItemTests.LoadItems();
			PlayerCharacter pc = GameData.Hero();
			pc.addToInventory(new Item(1));
			pc.addToInventory(new Item(4));
			// Id 99 has no definition. After doLoad that slot is empty, the count of ignored items
			// is 1, and the known item in inventory02 stays.
			pc.inventory["inventory01"].itemid = 99;
			MCPIF.cp.doSave();
			Party back = (Party)new XmlSerializer(typeof(Party)).Deserialize(new StringReader(Save(MCPIF.cp)));
			back.doLoad();
			Assert.Null(back.ap.character[0].inventory["inventory01"]);
			Assert.Equal(4, back.ap.character[0].inventory["inventory02"].itemid);
			Assert.Equal(1, back.DidIgnoreItems);
		}

		[Fact]
		public void ExpiredBuildingStateIsGoneWhenLookedUp()
		{
			Party party = new Party();
			party.currentTime = 10f;
			party.getBuildingState("thorwal", "hostel_3").expires = new DSATime(11f);
			party.getBuildingState("thorwal", "trader_1").expires = new DSATime(11f);
			party.getBuildingState("thorwal", "trader_1").val1 = 4;
			party.currentTime = 11f;
			// An expiry at 11 still holds at exactly 11 but is gone at 11.5.
			Assert.True(party.hasBuildingState("thorwal", "hostel_3"));
			party.currentTime = 11.5f;
			Assert.False(party.hasBuildingState("thorwal", "hostel_3"));
			// Looking up an expired state returns a fresh one with val1 -1 and no expiry.
			Assert.Equal(-1, party.getBuildingState("thorwal", "trader_1").val1);
			Assert.Null(party.getBuildingState("thorwal", "trader_1").expires);
		}

		[Fact]
		public void LoadingDropsTriggersOfPassedQuestSteps()
		{
			GameData.Load();
			Party party = new Party();
			party.partypart.Add(new PartyPart());
			// This party is made current before doLoad runs on it.
			MCPIF.getCurrentParty = () => party;
			party.setQuestState("q_rats", 0);
			party.doLoad();
			// At step 0 the quest leaves one trigger on house 12 in thorwal. Once step 1 is
			// passed, loading clears every trigger.
			Assert.Single(QuestDefinition.getHouseTriggers("any", "thorwal", "12"));
			party.setQuestState("q_rats", 1);
			party.doLoad();
			Assert.Empty(QuestDefinition.trigger);
		}

		[Fact]
		public void ActiveQuestsLeadToTheirStepsTown()
		{
			GameData.Load();
			Party party = new Party();
			List<string> changed = new List<string>();
			// The event reports the quest id on each change, so the two setQuestState calls give
			// two entries.
			party.queststatechanged += changed.Add;
			Assert.Empty(party.getTownsOfInterest());
			party.setQuestState("q_rats", 1);
			Assert.Equal("q_rats", party.getActiveQuestsByTown("thorwal", true)[0].id);
			Assert.Empty(party.getActiveQuestsByTown("prem"));
			Assert.Equal(new[] { "thorwal" }, party.getTownsOfInterest());
			party.setQuestState("q_rats", 2);
			Assert.Empty(party.getActiveQuestsByTown("thorwal"));
			Assert.Equal(new[] { "q_rats", "q_rats" }, changed);
		}

		[Fact]
		public void HarborBooksThePassageJourneyReadsOrRefusesThePoor()
		{
			PlayerCharacter pc = GameData.Hero();
			// Multipliers of 1 fix price and speed: 10 speed and 2 per mile.
			GlobalSettings.harbor = Settings<GlobalSettings.HarborSettings>("<harbor><shiptype><name>ship_kogge</name><speed>10</speed><costpermile>2</costpermile></shiptype>"
				+ "<shipnameprefix>shipname_</shipnameprefix><shipnamecount>1</shipnamecount>"
				+ "<minmultprice>1</minmultprice><maxmultprice>1</maxmultprice><minmultspeed>1</minmultspeed><maxmultspeed>1</maxmultspeed></harbor>");
			TravelRoute.repo["thorwal_prem"] = new TravelRoute { name = "thorwal_prem", fromTown = "thorwal", toTown = "prem", distance = 25.5f, type = RouteType.sea };
			Harbor h = new Harbor("thorwal");
			// 25.5 miles at 2 per mile cost 51, and the trip is expected to take 3.
			Assert.Equal(51, h.getShipCost("thorwal_prem"));
			Assert.Equal(3, h.getShipTime("thorwal_prem"));

			pc.attribs["Geld"].val = 50;
			// With only 50 money, booking throws, takes no money and records nothing.
			Assert.Throws<RPGException>(() => h.bookPassage("thorwal_prem"));
			Assert.Equal(50, pc.attribs["Geld"].val);
			Assert.False(MCPIF.cp.hasBuildingState("thorwal", "harbor_booked_thorwal_prem"));

			pc.attribs["Geld"].val = 60;
			h.bookPassage("thorwal_prem");
			// 60 - 51 leaves 9, and the booking state keeps the trip time 3 in val3.
			Assert.Equal(9, pc.attribs["Geld"].val);
			Assert.Equal(3f, MCPIF.cp.getBuildingState("thorwal", "harbor_booked_thorwal_prem").val3);
		}

		[Fact]
		public void CompanionJoinsStaysItsTimeAndLeavesWithItsState()
		{
			PlayerCharacter hero = GameData.Hero();
			Party party = MCPIF.cp;
			// Ulwulf stays at least 30 and at most 180, can return 10 after leaving, and leaves
			// only in prem.
			GlobalSettings.comp = Settings<GlobalSettings.CompanionSettings>("<companion><comp name=\"ulwulf\"><minstay>30</minstay><maxstay>180</maxstay>"
				+ "<afterleavedelay>10</afterleavedelay><leaveprob>1W1+1</leaveprob><leavetown><town>prem</town></leavetown></comp></companion>");
			// addCompanion reads the character from this file, so it is written first and deleted
			// once the companion has joined.
			string file = GlobalSettings.GetDataPath() + "ulwulf.dsa1char";
			using (StreamWriter w = new StreamWriter(file))
				new XmlSerializer(typeof(PlayerCharacter)).Serialize(w, new PlayerCharacter("Ulwulf", "Ulwulf"));
			PlayerCharacter ulwulf;
			try
			{
				ulwulf = party.addCompanion("ulwulf");
			}
			finally
			{
				File.Delete(file);
			}
			Assert.True(ulwulf.isCompanion);
			Assert.Equal(new[] { hero, ulwulf }, party.ap.character);
			party.setDungeon("thorwal");
			party.currentTime += 200;
			// In thorwal he does not leave even after 200. In prem, 10 after joining is too early,
			// while 200 makes him leave.
			Assert.False(party.checkCompanionLeave());
			party.setDungeon("prem");
			party.currentTime -= 190;
			Assert.False(party.checkCompanionLeave());
			party.currentTime += 190;
			Assert.True(party.checkCompanionLeave());

			ulwulf.awardXP("test", 7);
			Assert.Same(ulwulf, party.removeCompanion("ulwulf"));
			Assert.Equal("", party.cCompanion);
			Assert.Equal(new[] { hero }, party.ap.character);
			// After leaving, the next companion event is due 10 later, the afterleavedelay.
			Assert.Equal(party.currentTime + 10, party.getCompanionState("ulwulf").nextEvent.timestamp, 3);
			// Rejoining brings back the saved state, including the 7 XP gained before leaving.
			Assert.Equal(7, party.addCompanion("ulwulf").attr("XP"));

			Party back = (Party)new XmlSerializer(typeof(Party)).Deserialize(new StringReader(Save(party)));
			// The companion's name and settings survive a save round trip.
			Assert.Equal("ulwulf", back.cCompanion);
			Assert.Equal(180f, back.getCompanionState("ulwulf").conf.maxStay);
		}
	}
}
