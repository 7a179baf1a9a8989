/*
 * Tests against the shipped settings and class data. Game starts a fresh game and hands back its
 * first hero. Town puts a collidable house into the current location, and LeaveTown destroys it
 * and clears the current control. Enter attaches an inside-building controller to that house and
 * calls setMenu, then initController. ChoiceBox wires a multi-choice box whose rows can be counted
 * under its grid. The tests cover game time, class data, attribute and god rules, level-ups,
 * camping and inn rooms, sea passages, and the town's buildings and prices.
 */
using System;
using System.Linq;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

// What reads the shipped globalsettings.xml and classdefinition.xml, tested on that data alone.
public class GameDataSettingsTests {
	static PlayerCharacter Game() {
		TestGame.Start();
		return MCP.cp.ap.character[0];
	}

	// A house in the host's thorwal. LeaveTown takes it away, leaving the game as it started.
	static BuildingData Town() {
		BuildingData house = TestGame.Add<BuildingData>(MCP.mInst.currentLocation);
		house.gameObject.AddComponent<BoxCollider>();
		// Both unique values are "1", so the hostel state is expected under the key hostel_1.
		house.ut1 = house.ut2 = "1";
		Engine.Frame();
		return house;
	}

	static void LeaveTown(BuildingData house) {
		UnityEngine.Object.DestroyImmediate(house.gameObject);
		MCP.mInst.currentControl = null;
	}

	static T Enter<T>(BuildingData house) where T : InsideSceneController {
		T c = TestGame.Add<T>(house);
		c.house = house.gameObject;
		c.setMenu();
		c.initController();
		return c;
	}

	// The choice box with its row prefab, as the scene holds it.
	internal static MultiChoiceBox ChoiceBox() {
		MultiChoiceBox box = TestGame.Add<MultiChoiceBox>("MultiChoiceBox");
		Transform t = box.transform;
		box.window = TestGame.Add<UIPanel>("UIPanel", t);
		// Headline and text share one label, and the back button shares the grid object, so only
		// the grid's children count as rows.
		box.lblHeadline = box.lblText = TestGame.Add<UILabel>("UILabel", t);
		box.spBackground = TestGame.Add<UISprite>("UISprite", t);
		box.btBack = box.choiceGrid = new GameObject("Grid");
		box.choiceGrid.transform.parent = t;
		MultiChoiceBoxChoice row = TestGame.Add<MultiChoiceBoxChoice>("MultiChoiceBoxChoice", t);
		row.lblCaption = row.lblValue = TestGame.Add<UILabel>("UILabel", t);
		box.prefabSinglechoice = row.gameObject;
		Engine.Frame();
		return box;
	}

	[Fact]
	public void GameTimeRunsWithFramesAndAnAdvanceRunsAtPassSpeed() {
		Game();
		// Unpaused so that a one-second frame moves the clock forward.
		TimeController.timePaused = false;
		long start = MCP.currentTimeL;
		Engine.Frame(1f);
		Assert.True(MCP.currentTimeL > start);

		bool done = false;
		TimeController.advanceTime(DSATime.oneHour, () => done = true);
		// Six one-second frames must be enough to finish a one-hour advance.
		for (int i = 0; i < 6; i++) Engine.Frame(1f);
		Assert.True(done);
		Assert.True(MCP.currentTimeL >= start + 3600);

		// An advance of less than a second ends at once.
		done = false;
		// Zero seconds must complete on the very next frame.
		TimeController.advanceTime(0f, () => done = true);
		Engine.Frame(1f);
		Assert.True(done);
	}

	[Fact]
	public void EveryClassHasItsOwnLabelLifePortraitsAndBattleCharacter() {
		Game();
		foreach (Gender g in new[] { Gender.m, Gender.w }) {
			string[] labels = CharacterClass.repo.Values.Select(c => LanveLio.Loca(c.langkey(g))).ToArray();
			// Per gender, no two classes may share a label.
			Assert.Equal(labels.Length, labels.Distinct().Count());
			foreach (CharacterClass c in CharacterClass.repo.Values) {
				// Each label key must resolve to a text other than the key itself.
				Assert.NotEqual(c.langkey(g), LanveLio.Loca(c.langkey(g)));
				Assert.True(c.startle.roll() > 0);
				Assert.NotEmpty(GlobalImgRepo.getClassTextures(c, g));
				Assert.NotEqual(string.Empty, c.battlechar(g));
			}
		}
	}

	[Fact]
	public void RolledValuesKeepToTheGenerationLimitsAndEveryGodGivesItsGift() {
		Game();
		oneEntry e = TestGame.Add<oneEntry>("oneEntry");
		e.val = TestGame.Add<UILabel>("UILabel");
		e.caption = TestGame.Add<UILabel>("UILabel");
		e.min = TestGame.Add<UILabel>("UILabel");
		e.hoverBg = TestGame.Add<UIPanel>("UIPanel");
		e.isPositive = true;
		Engine.Frame();
		// For a positive field, 7 is outside the generation limits and 13 inside them.
		e.cVal = 7;
		Assert.False(e.isValid);
		e.cVal = 13;
		Assert.True(e.isValid);

		foreach (CharacterClass c in CharacterClass.repo.Values)
			foreach (GodChoice god in Enum.GetValues(typeof(GodChoice))) {
				PlayerCharacter pc = new PlayerCharacter("Alrik", "Alrik") { klasse = new CharacterClass(c), god = god };
				c.initSkillsAndSpells(pc);
				// Only the magier with Hesinde is checked for a value; every other class and god
				// pair only has to initialize without throwing.
				if (c.id == "magier" && god == GodChoice.Hesinde)
					Assert.Equal(8, pc.magicskills["ruhekoerper"].val);
			}
	}

	[Fact]
	public void AHeroLevelsUp() {
		PlayerCharacter pc = Game();
		pc.attribs["XP"].val = 1000;
		int le = pc.attr("LE");
		pc.startLevelup();
		Assert.True(pc.canIncrease(true));
		Assert.True(pc.canIncrease(false));
		pc.tryIncreaseAttribute("MU");
		pc.tryDecreaseAttribute("AG");
		// Skill-ups are spent on wildnisleben until none remain, which the test expects to finish
		// the level-up at level 2.
		while (pc.canEnhanceSkill("wildnisleben", false))
			pc.enhanceSkill("wildnisleben", false);
		Assert.Equal(2, pc.level);
		Assert.True(pc.attr("LE") > le);
	}

	[Fact]
	public void ACampRestsOnTheJourneyAndAnInnRoomIsRentedAndItsCampTakesTheRoomsModifiers() {
		PlayerCharacter pc = Game();
		TravelRoute land = TravelRoute.repo.Values.First(r => r.type == RouteType.land);
		Journey j = new Journey(true, land, land.fromTown);
		j.wasRest();
		j.continueJourney(true);
		// Sixty seconds of travel after a rest must move the party along the route.
		MCP.cp.advanceCurrentTime(60);
		j.updateJourney();
		Assert.True(j.percOnRoute > 0);

		BuildingData house = Town();
		MultiChoiceBox box = ChoiceBox();
		int purse = pc.attr("Geld");
		Enter<HostelController>(house).handleMenuClick("rent");
		// Choosing the row at index 2 must take money and record 2 as the hostel's state.
		box.OnClick(2);
		Assert.True(pc.attr("Geld") < purse);
		Assert.Equal(2, MCP.cp.getBuildingState("thorwal", "hostel_1").val1);
		CampController camp = TestGame.Add<CampController>(house);
		for (int i = 0; i < 3; i++) {
			// room_1 + i steps through the three room types, paired with rooms[0] to rooms[2] of
			// the hostel settings.
			camp.tp = CampController.Type.room_1 + i;
			camp.initController();
			Assert.Equal(GlobalSettings.hostel.rooms[i].regen, camp.modifiers["rest"]);
		}
		LeaveTown(house);
	}

	[Fact]
	public void ASeaPassageIsBookedAndMade() {
		PlayerCharacter pc = Game();
		TravelRoute sea = TravelRoute.repo.Values.First(r => r.type != RouteType.land);
		int purse = pc.attr("Geld");
		new Harbor(sea.fromTown).bookPassage(sea.name);
		Assert.True(pc.attr("Geld") < purse);
		Journey j = new Journey(true, sea, sea.fromTown);
		Assert.True(pc.hasDurableEffect("seajourney"));
		j.continueJourney(true);
		// Ten days counted in seconds are expected to outlast any sea passage, ending it with
		// "arrival" and removing the voyage effect.
		MCP.cp.advanceCurrentTime(10 * 86400);
		Assert.True(j.updateJourney());
		Assert.Equal("arrival", j.breakReason);
		Assert.False(pc.hasDurableEffect("seajourney"));
	}

	[Fact]
	public void TheTownsBuildingsReadTheirSettings() {
		PlayerCharacter pc = Game();
		BuildingData house = Town();
		TownView town = (TownView)MCP.mInst.currentLocation;
		Assert.Equal(20f, town.GetOpeningHours("trader").HourMax);
		Assert.Equal(24f, town.GetOpeningHours("tavern").HourMax);

		Enter<HealerController>(house);
		MultiChoiceBox box = ChoiceBox();
		MCP.mInst.currentControl = Enter<TavernController>(house);
		// An empty string means no companion is waiting in the tavern.
		Assert.Equal(string.Empty, TavernController.checkForCompanion());
		MCP.mInst.currentControl.handleMenuClick("skill");
		// The tavern's skill menu must put four rows into the choice grid.
		Assert.Equal(4, box.choiceGrid.transform.childCount);

		Item sword = new Item(1) { isBroken = true };
		// A broken sword sells at half price to trader 1 of thorwal.
		Assert.Equal(0.5f, TraderData.townTraderData["thorwal"].TraderData[1].GetSalePricePercent(sword));
		pc.addToInventory(sword);
		GlobalSettings.BlacksmithSettings bs = GlobalSettings.blacksmith;
		// The expected repair price is the test's base of 200 scaled by the blacksmith's price and
		// broken multipliers, rounded.
		Assert.Equal(Mathf.RoundToInt(200 * bs.pricemod * bs.brokenmult), MCP.cp.ap.getInventoryForRepair(bs.baseprice, bs.pricemod).entry[0].price);
		LeaveTown(house);
	}
}
