/*
 * Checks that game data ids resolve. For every travel route, the map must offer a path for it from
 * its start town. A Journey round-tripped through XmlSerializer must lead prepareJourney to that
 * route's own instance. Leaving the tavern must start the rat quest and leave only once its
 * message closes. Further tests check that the tavern, trader and camp dialogs end in the expected
 * results, and that several durable effect ids are known.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class GameDataIdsTests {
	[Fact]
	public void AJourneySavedOnEachRouteFindsItsPathOnTheTravelMap() {
		MCP.LoadXML<TravelRouteLoader>();
		GameObject map = new GameObject("TravelMap");
		// Inactive while the view and paths are wired, so components start with their fields set.
		map.SetActive(false);
		MapController mc = map.AddComponent<MapController>();
		mc.mv = map.AddComponent<MapView>();
		List<MapPathView> paths = new List<MapPathView>();
		// One path view per route, carrying the route's towns and type, as the travel map would
		// hold them.
		foreach (TravelRoute r in TravelRoute.repo.Values) {
			MapPathView p = TestGame.Add<MapPathView>(r.name, map.transform);
			p.townFrom = r.fromTown;
			p.townTo = r.toTown;
			p.type = r.type;
			paths.Add(p);
		}
		mc.mv.mappaths = paths.ToArray();
		XmlSerializer x = new XmlSerializer(typeof(Journey));
		foreach (TravelRoute r in TravelRoute.repo.Values) {
			// Every route must be among the destinations from its start town; any type other than
			// land counts as a sea route here.
			Assert.Contains(mc.getDestinationsMPV(r.fromTown, r.type != PRIVIVAN.RouteType.land), p => p.route == r);
			StringWriter saved = new StringWriter();
			x.Serialize(saved, new Journey { route = r });
			// Assert.Same after the round trip requires the deserialized route to map back to the
			// very object in TravelRoute.repo, not to an equal copy.
			mc.prepareJourney((Journey)x.Deserialize(new StringReader(saved.ToString())));
			Assert.Same(r, mc.currentPath.route);
		}
		MCP.cp.journey = null;
	}

	[Fact]
	public void LeavingTheTavernStartsTheQuestOfItsTriggerAndLeavesOnceTheMessageCloses() {
		TestGame.Start();
		TestGame.Thorwal();
		MCP.mInst.devInfoLabel = TestGame.Add<UILabel>("DevInfo");
		MCP.mInst.locationLabel = TestGame.Add<UILabel>("Location");
		QuestbookControl.mInst = TestGame.Add<QuestbookControl>("Questbook");
		GameObject house = new GameObject("Tavern");
		house.AddComponent<BuildingData>().ut1 = "12";
		TavernController tavern = TestGame.Add<TavernController>("TavernControl");
		tavern.house = house;
		tavern.hadCompDlg = true;
		MCP.mInst.currentControl = tavern;

		tavern.Leave();
		Assert.Equal(1, MCP.cp.getQuestState("q_rats").step);
		Assert.Equal(LanveLio.Loca("quest_rats_start"), GameHost.box.text.text);
		// While the quest message is open, the tavern is still the current control.
		Assert.Same(tavern, MCP.mInst.currentControl);
		GameHost.box.closeMessageBox();
		Assert.Null(MCP.mInst.currentControl);
	}

	[Fact]
	public void TheTavernTalkServesAMealAndARoundThatMakesTheDrinkersTipsyThenLeaves() {
		TestGame.Start();
		string result = null;
		new TavernDialog(MCP.cp.ap, a => result = a, TestGame.Thorwal()).start();
		Dialog._i.closeDialog(0);
		Assert.Equal(0, MCP.cp.ap.character[0].attr("hunger"));
		Dialog._i.closeDialog(0);
		Dialog._i.closeDialog(1);
		Assert.True(MCP.cp.ap.character.TrueForAll(c => c.getEffect("zechen") < 0));
		// The first answer is chosen until the tavern's first text comes back, and its fourth
		// answer must then yield "leave".
		do
			Dialog._i.closeDialog(0);
		while (Dialog._i._text.text != LanveLio.Loca("tavern_1_1"));
		Dialog._i.closeDialog(3);
		Assert.Equal("leave", result);
	}

	[Fact]
	public void TheTradersSmithsAndInnsRandomTalkOffersToDeal() {
		TestGame.Start();
		// Each trade area's random talk must answer "buy" on its first choice.
		foreach (string area in new[] { "waffen", "gemischt", "kraeuter", "schmiede", "herberge" }) {
			string result = null;
			new RandomDialog(area, MCP.cp, a => result = a).start("Trader", "tipswaffen");
			Dialog._i.closeDialog(0);
			Assert.Equal("buy", result);
		}
	}

	[Fact]
	public void TheCampTalkAndTheEffectsThatHealerCampAndBattleGiveAreKnown() {
		TestGame.Start();
		string result = null;
		new GeneralDialog("lagerpalaver", MCP.cp.ap, a => result = a, TestGame.Thorwal()).start("1");
		Dialog._i.closeDialog(0);
		Assert.Equal("0", result);
		PlayerCharacter pc = new PlayerCharacter("Alrik", "Alrik");
		// Each of these effect ids must be accepted by a fresh hero.
		foreach (string id in new[] { "healattempt_sick", "healattempt_poison", "wundfieber", "erfrierungen", "stillsleeping", "betrunken" })
			Assert.NotNull(pc.addDurableEffect(id));
	}
}
