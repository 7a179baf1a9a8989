using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

// Travel on the map that the host builds for its level, with a camp on the way.
public class TravelCampTests {
	// Frames of a second each until the condition holds.
	static void Until(Func<bool> done) {
		for (int i = 0; i < 300 && !done(); i++) Engine.Frame(1f);
		Assert.True(done());
	}

	// The saves that a camp writes before the party sleeps.
	static void Saves() {
		if (SaveLoadControl.i) return;
		SaveLoadControl saves = TestGame.Add<SaveLoadControl>("SaveLoad");
		saves.cbSteamCloud = TestGame.Add<UICheckbox>("SteamCloud", saves.transform);
		saves.steamCloudObject = saves.cbSteamCloud.gameObject;
	}

	[Fact]
	public void AJourneyFromTheTownsMapButtonCampsSleepsMeetsItsRouteEventAndArrives() {
		TestGame.Start();
		Until(() => !MCP.mInst.loadingGame);
		// The camp's controller, its scene, the box that asks for the hours and the saves that the camp writes.
		CampController camp = TestGame.Add<CampController>("CampControl");
		List<InsideSceneController> houses = MCP.mInst.houseControl;
		MCP.mInst.houseControl = new List<InsideSceneController> { camp };
		MCP.mInst.insideScenes["rest_nature"] = TestGame.Add<InsideScene>("rest_nature").gameObject;
		CraftyInputBox hours = TestGame.Add<CraftyInputBox>("InputBox");
		hours.window = TestGame.Add<UIPanel>("Window", hours.transform);
		hours.message = TestGame.Add<UILabel>("Message", hours.transform);
		hours.slider = TestGame.Add<UISlider>("Slider", hours.transform).gameObject.AddComponent<CraftySlider>();
		Saves();
		// The party waits in town until eight in the morning, then opens the map and picks serske.
		MCP.cp.advanceCurrentTime((int)((DSATime.oneDay + 8 * DSATime.oneHourLong - MCP.currentTimeL % DSATime.oneDay) % DSATime.oneDay));
		MainUIView ui = MainUIView.mInst;
		// The bar shows the town's actions, as on arriving there.
		MCP.mInst.currentLocation.UpdateMainUIView();
		ui.OnIconClick(ui.icLeftButton3.gameObject);
		Until(() => MCP.mInst.map.mv != null);
		GameObject.Find("tv_serske").SendMessage("OnClick", null);
		Assert.Same(MCP.mInst.map.mv, MCP.mInst.currentLocation);
		Journey j = MCP.cp.journey;
		Until(() => j.percOnRoute > 0);

		// A break, a camp, a night's sleep: the hours pass and the tired hero recovers.
		ui.OnIconClick(ui.icButton1.gameObject);
		Dialog._i.closeDialog(2);
		Until(() => MCP.mInst.currentControl == camp);
		PlayerCharacter pc = MCP.cp.ap.character[0];
		pc.attribs["cAU"].val = 6;
		long slept = MCP.currentTimeL;
		camp.handleMenuClick("sleep");
		hours.OnConfirm();
		Until(() => MCP.mInst.currentControl == null);
		Assert.True(MCP.currentTimeL - slept >= hours.slider.val * DSATime.oneHourLong);
		Assert.True(pc.attr("cAU") > 6);
		MCP.mInst.houseControl = houses;

		// On again, past the inn halfway, to serske.
		Dialog._i.closeDialog(0);
		Until(() => Dialog._i.isVisible);
		Assert.Equal("hostel_serske", j.currentevent.rName);
		Dialog._i.closeDialog(1);
		Until(() => MCP.mInst.currentLocation is TownView);
		Assert.Equal("serske", MCP.mInst.currentLocation.intname);

		MCP.mInst.LoadLocation("thorwal");
		Until(() => MCP.mInst.currentLocation.intname == "thorwal" && !MCP.lockMovementScene);
	}

	[Fact]
	public void TheHarbourAsksAboutThePassageToPremRefusesItWithoutMoneyAndWithItThePaidShipSailsThere() {
		TestGame.Start();
		Until(() => !MCP.mInst.loadingGame);
		GameObject street = new GameObject("Street");
		TownBuildingTests.Boxes(street.transform);
		Confirmbox confirm = street.GetComponentInChildren<Confirmbox>();
		int[] purses = MCP.cp.ap.character.Select(c => c.attribs["Geld"].val).ToArray();
		BuildingData harbour = TestGame.Add<BuildingData>("hafen", street.transform);
		harbour.triggertyp = TriggerType.hafen;
		harbour.trigger = string.Empty;
		((TownView)MCP.mInst.currentLocation).enteredTrigger(harbour);
		Until(() => MCP.mInst.map.mv != null);
		Assert.Equal("searoutes", MCP.mInst.map.mapmode);

		// With empty purses the passage is refused and nothing is paid.
		foreach (PlayerCharacter pc in MCP.cp.ap.character) pc.attribs["Geld"].val = 0;
		GameObject.Find("tv_prem").SendMessage("OnClick", null);
		Assert.True(confirm.isVisible);
		confirm.confirmOk();
		string refused = GameHost.box.text.text;
		GameHost.box.closeMessageBox();
		Assert.Equal(0, MCP.cp.ap.totalWealth);
		Assert.Null(MCP.cp.journey);

		// With money the price is paid and the ship sails to prem.
		for (int i = 0; i < purses.Length; i++) MCP.cp.ap.character[i].attribs["Geld"].val = purses[i];
		int purse = MCP.cp.ap.totalWealth;
		GameObject.Find("tv_prem").SendMessage("OnClick", null);
		confirm.confirmOk();
		int price = purse - MCP.cp.ap.totalWealth;
		Assert.True(price > 0);
		Assert.Equal(LanveLio.Loca("text_notenoughmoney", LanveLio.LocaPrice(price, false), LanveLio.LocaPrice(0, false)), refused);
		Assert.Equal("movingSea", MCP.mInst.map.mapmode);
		Until(() => MCP.mInst.currentLocation is TownView && !MCP.mInst.loadingScreen.gameObject.activeSelf);
		Assert.Equal("prem", MCP.mInst.currentLocation.intname);

		MCP.cp.removeBuildingState("thorwal", "harbor_booked_thorwal-prem");
		for (int i = 0; i < purses.Length; i++) MCP.cp.ap.character[i].attribs["Geld"].val = purses[i];
		UnityEngine.Object.DestroyImmediate(street);
		PartyBarTests.Load("thorwal");
	}

	// A camp in thorwal, with the windows that it asks through and the loot window for rations left over, entered by the party with a
	// second hero of the starting game. The action handed back leaves the camp and puts back what was changed for it.
	static Action TownCamp(out CampController camp, out PlayerCharacter b, out CraftySlider amount, out MultiChoiceBox choice) {
		GameObject street = new GameObject("Street");
		LocationView before = MCP.mInst.currentLocation;
		TestGame.Thorwal(street.transform);
		TradeTests.Loot(street.transform);
		amount = TownBuildingTests.Boxes(street.transform);
		MultiChoiceBox box = choice = GameDataSettingsTests.ChoiceBox();
		Saves();
		CampController c = camp = TestGame.Add<CampController>("CampControl", street.transform);
		List<InsideSceneController> houses = MCP.mInst.houseControl;
		MCP.mInst.houseControl = new List<InsideSceneController> { camp };
		MCP.mInst.insideScenes["rest_town"] = TestGame.Add<InsideScene>("rest_town", street.transform).gameObject;
		PlayerCharacter hero = b = TestGame.StartingHero();
		hero.doLoad();
		DDCharacters.AddCharacter(hero);
		MCP.ActivateInsideSceneNoco("rest_town");
		Until(() => MCP.mInst.currentControl == c && !TimeController.advancingTime);
		return () => {
			MCP.cp.resetBusy();
			c.LeaveNow();
			MCP.cp.ap.removeCharacter(hero);
			DDCharacters.RemoveCharacter(hero);
			WindowManager.ForceCloseAllWindows();
			MCP.mInst.houseControl = houses;
			UnityEngine.Object.DestroyImmediate(street);
			UnityEngine.Object.DestroyImmediate(box.gameObject);
			MCP.mInst.currentLocation = before;
		};
	}

	[Fact]
	public void InATownCampHuntingHerbsAWoundAndTheGuardOfAnAttackedSleepRollTheirSkills() {
		TestGame.Start();
		CampController camp;
		PlayerCharacter b;
		CraftySlider amount;
		MultiChoiceBox choice;
		Action leave = TownCamp(out camp, out b, out amount, out choice);
		// The second hero treats the first one's wound.
		PlayerCharacter a = MCP.cp.ap.character[0];
		string[] kept = { "hunger", "thirst", "cLE" };
		int[] was = Array.ConvertAll(kept, k => a.attribs[k].val);
		int[] guards = (int[])MCP.cp.guardlist.Clone();

		// Each check ends in a message of its result, which is handed back.
		Func<string, Action, string> act = (menu, pick) => {
			camp.handleMenuClick(menu);
			pick();
			Until(() => GameHost.box.isVisible);
			string message = GameHost.box.text.text;
			GameHost.box.closeMessageBox();
			Until(() => !TimeController.advancingTime);
			MCP.cp.resetBusy();
			return message;
		};
		act("hunt", () => CharChoiceBox.toggleSelection(a));
		act("herbs", () => { CharChoiceBox.toggleSelection(a); amount.OnSubmit("2"); });
		a.attribs["cLE"].val -= 5;
		act("skill", () => { CharChoiceBox.toggleSelection(b); choice.OnClick(0); CharChoiceBox.toggleSelection(a); });

		// He then treats the first one's poison: none at first; poisoned, heilengift is rolled and the poison is gone exactly when the roll
		// succeeded. Another try in a new camp at once, with the poison back where it was cured, is refused as too soon.
		Func<string> poison = () => act("skill", () => { CharChoiceBox.toggleSelection(b); choice.OnClick(1); CharChoiceBox.toggleSelection(a); });
		Assert.Equal(LanveLio.Loca("camp_treatpoison_nonethere", a.shortname), poison());
		a.addDurableEffect("schlangengift");
		CraftyConsole.inst.consoleout.text = string.Empty;
		string said = poison();
		bool cured = CraftyConsole.inst.consoleout.text.Split('\n').Single(l => l.Contains("check Skill heilengift")).Split('=').Last().Contains("success");
		Assert.Equal(LanveLio.Loca(cured ? "camp_treatpoison_success" : "camp_treatpoison_fail", b.shortname, a.shortname), said);
		Assert.Equal(!cured, a.hasDurableEffect("schlangengift"));
		if (cured) a.addDurableEffect("schlangengift");
		camp.initController();
		Assert.Equal(LanveLio.Loca("camp_treat_toosoon", a.shortname), poison());
		a.removeDurableEffect("schlangengift");
		a.removeDurableEffect("healattempt_poison");

		// Sleeping with rest battles on and sure odds, the camp is attacked and its guard's watch is rolled before the battle.
		camp.handleMenuClick("guard");
		for (int i = 0; i < 3; i++) CharChoiceBox.toggleSelection(a);
		MCP.cp.diff.RestBattle = true;
		PropertyInfo odds = typeof(GlobalSettings.CampSettings).GetProperty("attackProb");
		int prob = GlobalSettings.camp.attackProb;
		odds.SetValue(GlobalSettings.camp, 100, null);
		FightDefinition attack = GlobalFight.repo["camp_town"];
		attack.forceawake = string.Empty;
		CraftyConsole.inst.consoleout.text = string.Empty;
		camp.handleMenuClick("sleep");
		amount.OnSubmit("2");
		// The battle's arena loads, the hero and the orc stand on tiles of their start zones and the initiative order is logged. The guard
		// is awake at its start unless his watch was a bad failure.
		ArenaTests.Until(() => CraftyConsole.inst.consoleout.text.Contains("Initiative Order"));
		string watch = CraftyConsole.inst.consoleout.text.Split('\n').Single(l => l.Contains("check MetaSkill Wache halten"));
		Assert.Equal(watch.EndsWith("= autofailure") || watch.EndsWith("= criticalfailure") ? string.Empty : a.uniqueid, attack.forceawake);
		BattleState bs = MCP.cp.bs;
		Assert.All(bs.chars, c => Assert.Contains(bs.startposition, p => Math.Abs(c.position.X - p.X) <= bs.startposRadius && Math.Abs(c.position.Y - p.Y) <= bs.startposRadius
			&& MCP.mInst.battle.forvisual[c.uniqueid].transform.localPosition.x == c.position.X));
		// It is left at the first turn, as loading a game leaves it.
		ArenaTests.Until(() => !MCP.mInst.battle.inputlocked || MCP.mInst.battle.IsAIRoundInProgress);
		MCP.mInst.battle.endBattle(true);

		MCP.cp.diff.RestBattle = false;
		odds.SetValue(GlobalSettings.camp, prob, null);
		leave();
		for (int i = 0; i < kept.Length; i++) a.attribs[kept[i]].val = was[i];
		MCP.cp.guardlist = guards;
	}

	[Fact]
	public void TheRecipeReadTeachesTheHealingPotionWhichAHeroWithTheAlchemySetBrewsInCampFromTwoHerbs() {
		TestGame.Start();
		CampController camp;
		PlayerCharacter b;
		CraftySlider amount;
		MultiChoiceBox choice;
		Action leave = TownCamp(out camp, out b, out amount, out choice);
		// The second hero reads the recipe, twice.
		b.addToInventory(new Item(8));
		string slot = b.findInventoryItemWithId(8);
		ItemSet.ItemEntry recipe = new ItemSet.ItemEntry { item = b.inventory[slot], originslot = slot };
		Assert.Equal(LanveLio.Loca("inv_reciperead", recipe.item.name), b.operateItem(recipe, "use"));
		Assert.Equal(LanveLio.Loca("inv_recipeknown", recipe.item.name), b.operateItem(recipe, "use"));

		// Without the alchemy set he is told so; with it and two herbs he brews, and the herbs are used up whatever the roll.
		Action brew = () => {
			camp.handleMenuClick("skill");
			CharChoiceBox.toggleSelection(b);
			choice.OnClick(3);
		};
		brew();
		Assert.Equal(LanveLio.Loca("camp_noalchemyequip", b.shortname), GameHost.box.text.text);
		GameHost.box.closeMessageBox();
		b.addToInventory(new Item(9));
		b.addToInventory(new Item(60) { count = 2 });
		b.skills["alchimie"].val = 18;
		int potions = b.getItemCount(4, true), le = b.attr("cLE");
		GlobalSettings.AlchemySettings.Recipe potion = GlobalSettings.alchemy.recipe["heiltrank"];
		brew();
		choice.OnClick(0);
		string said = GameHost.box.text.text;
		if (said == LanveLio.Loca("camp_alchemysuccess", b.shortname, potion.locaname))
			Assert.Equal(potions + 1, b.getItemCount(4, true));
		else
			Assert.Contains(said, new[] { LanveLio.Loca("camp_alchemyfailed", b.shortname, potion.locaname), LanveLio.Loca("camp_alchemybadfail", b.shortname, potion.locaname, le - b.attr("cLE")) });
		Assert.Equal(0, b.getItemCount(60, true));
		GameHost.box.closeMessageBox();
		Until(() => !TimeController.advancingTime);

		leave();
		MCP.cp.knownRecipes.Remove("heiltrank");
	}
}
