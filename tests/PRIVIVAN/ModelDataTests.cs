/*
 * Tests of loaders and of data classes built from XML: items, effects, wonders, routes, fights,
 * dungeon floors and difficulty bits. Some tests read the Data files through loaders into static
 * repositories; others build one object from an inline node made by Node.
 */
using System.Collections.Generic;
using System.Xml;
using PRIVIVAN;
using PRIVIVAN.Model;
using Xunit;

namespace Tests.PRIVIVAN
{
	/// The loaders of items, effects, wonders and routes, and the fight, dungeon and difficulty data.
	public class ModelDataTests
	{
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
		public void ItemLoaderMakesEachKindOfItem()
		{
			ItemTests.LoadItems();
			// The loader picks the class by kind: a weapon, a plain item and armor each get their
			// own type.
			Assert.IsType<WeaponDefinition>(ItemDefinition.repo[1]);
			Assert.IsType<ItemDefinition>(ItemDefinition.repo[4]);
			ArmorDefinition armor = Assert.IsType<ArmorDefinition>(ItemDefinition.repo[5]);
			Assert.Equal(3, armor.armor);
			Assert.Equal("schilde", armor.dispclass);
			Assert.Equal(5, ItemDefinition.repo[4].itemsPerStack);
		}

		[Fact]
		public void WeaponWithoutKKStepGivesNoKKBonus()
		{
			WeaponDefinition w = new WeaponDefinition();
			w.load(Node("<item id='99' type='Weapon' slot='weapon'><weapon skill='schwerter' kkfrom='14' dietype='6' diecnt='1'/></item>"));
			// kkfrom 14 without a step gives no bonus even at KK 15.
			Assert.Equal(0, w.kkmod(15));
		}

		[Fact]
		public void DurableEffectLoaderReadsEffects()
		{
			GameData.Load();
			new DurableEffectLoader().Load();
			Assert.True(DurableEffect.repo["dead"].cantact);
			Assert.Equal(1f, DurableEffect.repo["healattempt"].duration);
			Assert.True(DurableEffect.repo["fumble_stumble"].isBattleEffect);
		}

		[Fact]
		public void WonderLoaderListsWondersByGod()
		{
			GameData.Load();
			new WonderDefinitionLoader().Load();
			// The "all" list holds only one wonder of type none, and Praios has exactly one wonder
			// with threshold 5 and cost 3.
			Assert.Equal("none", Assert.Single(WonderDefinition.repo["all"]).type);
			WonderDefinition heal = Assert.Single(WonderDefinition.repo["Praios"]);
			Assert.Equal(5, heal.threshold);
			Assert.Equal(3, heal.cost);
		}

		[Fact]
		public void MagicWeaponWonderNeedsAWeaponItCanImbue()
		{
			ItemTests.LoadItems();
			PlayerCharacter pc = GameData.Hero();
			WonderDefinition w = new WonderDefinition(Node("<wonder id='9' god='Praios'><type>magicweapon</type></wonder>"));
			pc.addToInventory(new Item(10));
			// Item 10 alone is not a weapon the wonder can imbue. Once the sword (item 1) is in
			// the inventory the wonder becomes possible.
			Assert.False(w.checkPossible(MCPIF.cp.ap));
			pc.addToInventory(new Item(1));
			Assert.True(w.checkPossible(MCPIF.cp.ap));
		}

		[Fact]
		public void RouteLoaderReadsRoutesAndTheirStretches()
		{
			GameData.Load();
			new TravelRouteLoader().Load();
			// The file's routes use hyphenated names.
			TravelRoute r = TravelRoute.repo["thorwal-serske"];
			Assert.Equal("serske", r.toTown);
			Assert.Equal("route_thorwal_serske", r.langtext);
			// The road stretch at 50 percent has quality 2, and the stretch at 90 is forest.
			Assert.Equal(2, r.getRoadQ(50).quality);
			Assert.Equal(LandRouteType.forest, r.getRoadQ(90).type);
			Assert.Equal(RouteType.sea, TravelRoute.repo["thorwal-prem"].type);
			Assert.Equal(25.5f, TravelRoute.repo["thorwal-prem"].distance);
		}

		[Fact]
		public void RouteEventLoaderPlacesEventsOnTheirRoutes()
		{
			GameData.Load();
			new TravelRouteLoader().Load();
			new TravelRouteEventsLoader().Load();
			RouteEvent hostel = TravelRoute.fullEventList[1];
			// The script and camp fight are read on copies made with new RouteEvent(...).
			Assert.Equal("Gasthaus Serske", new RouteEvent(hostel).script);
			Assert.Equal(0.5f, hostel.posperc);
			RouteEvent camp = TravelRoute.fullEventList[2];
			Assert.Equal(3, camp.modifiers["rest"]);
			Assert.Equal("camp_wolves", new RouteEvent(camp).forcecampfight);
			// The camp event is one object shared by both routes' lists, and it is random on the
			// forest part of thorwal-serske.
			Assert.Equal(new[] { hostel, camp }, TravelRoute.events["thorwal-serske"]);
			Assert.Equal(new[] { camp }, TravelRoute.events["thorwal-prem"]);
			Assert.Equal(new[] { camp }, TravelRoute.repo["thorwal-serske"].getRandomEvents(90));
		}

		[Fact]
		public void DifficultyIsKeptAsTheSettingsBits()
		{
			DifficultySetting d = new DifficultySetting();
			// 8 | 16 is 24, which sets only weapon destruction and rest battles. 255 sets every
			// bit and reads back unchanged.
			d.FillSetting(8 | 16);
			Assert.True(d.WeaponDestruction);
			Assert.True(d.RestBattle);
			Assert.False(d.Fumble || d.NecroChecks || d.CommonSickness || d.UncommonSickness || d.Hunger || d.Thirst);
			Assert.Equal(24, d.GetSetting());
			d.FillSetting(255);
			Assert.Equal(255, d.GetSetting());
		}

		[Fact]
		public void FightIsReadWithLootScriptAndArenas()
		{
			ItemTests.LoadItems();
			FightDefinition fd = new FightDefinition(Node(
				"<fight name='orcs' arena='camp_1, camp_2' extraap='20'><monster id='1' count='2'/>"
				+ "<loot><item id='4' count='3'/></loot><script>quest('orcs');</script></fight>"), "stone");
			Assert.Equal(2, fd.monster.Count);
			Assert.Equal(3, fd.loot.entry[0].item.count);
			Assert.Equal("quest('orcs');", fd.script);
			Assert.Equal(20, fd.extraAP);
			Assert.Equal(-1, fd.awakechars);
			HashSet<string> arenas = new HashSet<string>();
			// 50 draws are used to see that both names come up.
			for (int i = 0; i < 50; i++)
				arenas.Add(fd.getArena());
			Assert.Equal(new HashSet<string> { "camp_1", "camp_2" }, arenas);
			// Without an arena the fight uses the default passed to the constructor.
			Assert.Equal("stone", new FightDefinition(Node("<fight name='rats'/>"), "stone").getArena());
		}

		[Fact]
		public void DungeonLevelHoldsChestsDoorsAndTriggers()
		{
			Dungeonlevel dl = new Dungeonlevel(Node(
				"<floor level='2'><chest id='3' state='closed'/><door id='4' runinmod='5'/>"
				+ "<trigger name='stairs' type='stair'/><trigger name='ghost'/></floor>"), "stone");
			Assert.Equal(LockableState.closed, dl.chest[3].state);
			Assert.Equal(5, dl.door[4].runindiff);
			Assert.True(dl.findTrigger("ghost").oneshot);
			Assert.Null(dl.findTrigger("nothing"));
			// Merging a floor of the same level overwrites door 4 with the new value and adds the
			// new trigger.
			dl.Merge(new Dungeonlevel(Node("<floor level='2'><door id='4' runinmod='1'/><trigger name='trap'/></floor>"), "stone"));
			Assert.Equal(1, dl.door[4].runindiff);
			Assert.Equal("trap", dl.findTrigger("trap").name);
		}
	}
}
