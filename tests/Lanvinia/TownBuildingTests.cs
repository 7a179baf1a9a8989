/*
 * Tests Thorwal's buildings through the same calls a player's steps make. Each test hangs a town
 * view, the dialog boxes and its buildings and controllers under one street object, then destroys
 * that object at the end. The static street and confirm fields are shared between the helpers and
 * the tests, so street must be set before House or Controller is called. The controller tests swap
 * MCP's controller list for an empty one, give the first hero money, and put back the list, the
 * purses and the previous location when they finish.
 */
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

// Thorwal: walking into a building's trigger opens its controller, whose menu serves the party.
public class TownBuildingTests {
	/// <summary>
	/// Parent of everything a test builds. House and Controller read it, so each test sets it
	/// first, and destroying it removes the whole street at once.
	/// </summary>
	static GameObject street;
	/// <summary>
	/// Set by Boxes. Tests accept a price with confirmOk and read the question from its text, and
	/// other test classes reach it through this field.
	/// </summary>
	internal static Confirmbox confirm;

	/// <summary>
	/// Returns the base type, so a caller that needs the subtype casts it, as the temple does.
	/// </summary>
	static BuildingData House<T>(TriggerType tt) where T : BuildingData {
		BuildingData bd = TestGame.Add<T>(tt.ToString(), street.transform);
		bd.triggertyp = tt;
		bd.ut1 = bd.ut2 = "1";
		bd.trigger = string.Empty;
		return bd;
	}

	/// <summary>
	/// The scene object goes into MCP's inside scenes under the scene's name. The temple passes its
	/// own TempleScene here instead of a new InsideScene. The controller joins houseControl, which
	/// the calling test has emptied, so entering a trigger can only find the controllers added
	/// here.
	/// </summary>
	static T Controller<T>(string scene, InsideScene ins = null) where T : InsideSceneController {
		MCP.mInst.insideScenes[scene] = (ins ?? TestGame.Add<InsideScene>(scene + "Scene", street.transform)).gameObject;
		T c = TestGame.Add<T>(scene + "Control", street.transform);
		MCP.mInst.houseControl.Add(c);
		return c;
	}

	// The boxes that the menus ask in, as the scene holds them.
	internal static CraftySlider Boxes(Transform under) {
		confirm = TestGame.Add<Confirmbox>("Confirmbox", under);
		confirm.window = TestGame.Add<UIPanel>("Window", confirm.transform);
		confirm.text = TestGame.Add<UILabel>("Text", confirm.transform);
		CharChoiceBox chars = TestGame.Add<CharChoiceBox>("CharChoiceBox", under);
		chars.window = TestGame.Add<UIPanel>("Window", chars.transform);
		chars.choiceText = TestGame.Add<UILabel>("Text", chars.transform);
		chars.okButton = TestGame.Add<UICraftyImageButton>("Ok", chars.transform);
		chars.closeButton = TestGame.Add<UICraftyImageButton>("Close", chars.transform);
		CraftyInputBox input = TestGame.Add<CraftyInputBox>("InputBox", under);
		input.window = TestGame.Add<UIPanel>("Window", input.transform);
		input.message = TestGame.Add<UILabel>("Message", input.transform);
		// The CraftySlider sits on a UISlider's object, as TestGame.Fill also sets it up.
		input.slider = TestGame.Add<UISlider>("Slider", input.transform).gameObject.AddComponent<CraftySlider>();
		input.slider.input = TestGame.Add<UIInput>("Input", input.slider.transform);
		input.slider.input.label = TestGame.Add<UILabel>("Label", input.slider.input.transform);
		Engine.Frame();
		// Tests answer the amount questions by calling OnSubmit on this slider.
		return input.slider;
	}

	[Fact]
	public void EnteringEachBuildingOpensItsControllerWhoseMenuServesTheParty() {
		TestGame.Start();
		street = new GameObject("Street");
		// Saved because Thorwal makes its own town the current location, and the end of the test
		// puts this one back.
		LocationView before = MCP.mInst.currentLocation;
		TownView town = TestGame.Thorwal(street.transform);
		CraftySlider amount = Boxes(street.transform);
		List<InsideSceneController> controllers = MCP.mInst.houseControl;
		MCP.mInst.houseControl = new List<InsideSceneController>();
		PlayerCharacter pc = MCP.cp.ap.character[0];
		// Each hero's money, restored one by one at the end. The 1000 added next lets every
		// payment below go through.
		int[] purses = MCP.cp.ap.character.Select(c => c.attribs["Geld"].val).ToArray();
		pc.attribs["Geld"].val += 1000;
		int purse = MCP.cp.ap.totalWealth;

		TavernController tavern = Controller<TavernController>("tavern");
		BuildingData pub = House<BuildingData>(TriggerType.taverne);
		town.enteredTrigger(pub);
		Assert.Same(tavern, MCP.mInst.currentControl);
		// Each talk's new fill rolls the crowd again, and the tavern keeps it.
		Dictionary<string, DialogPartner> dialogs = GeneralDialog.dialog;
		// One entry that asks for a new fill, with each of its three answers leading to "stay".
		TavernBillTests.Tavern("<text><id>1</id><adddata>newfill</adddata><empty>true</empty><response1 goto=\"stay\"/><response2 goto=\"stay\"/><response3 goto=\"stay\"/></text>");
		HashSet<int> crowds = new HashSet<int>();
		// Twenty talks each roll the crowd again, so more than one distinct building value is
		// expected.
		for (int i = 0; i < 20; i++) {
			tavern.handleMenuClick("talk");
			crowds.Add(pub.GetBuildingState().val1);
		}
		// The game's dialogs are handed back before the assertion, so a failing check still leaves
		// them in place.
		GeneralDialog.dialog = dialogs;
		Assert.True(crowds.Count > 1);
		tavern.handleMenuClick("leave");
		Assert.Null(MCP.mInst.currentControl);

		HostelController inn = Controller<HostelController>("hostel");
		town.enteredTrigger(House<BuildingData>(TriggerType.herberge));
		Assert.Same(inn, MCP.mInst.currentControl);
		// Hunger raised by 10 must fall to 0 once the meal is confirmed and paid.
		pc.modifyHunger(10);
		inn.handleMenuClick("eat");
		confirm.confirmOk();
		Assert.Equal(0, pc.attr("hunger"));
		Assert.True(MCP.cp.ap.totalWealth < purse);
		inn.handleMenuClick("leave");

		TempleScene ts = TestGame.Add<TempleScene>("templeScene", street.transform);
		ts.flagmat = new Material();
		Camera cam = TestGame.Add<Camera>("Praios", ts.transform);
		// A single temple setup for Praios, whose camera is the one that the temple shows.
		ts.temples = new[] { new TempleScene.TempleSetup { god = GodChoice.Praios, obj = cam.gameObject, cam = cam } };
		TempleController temple = Controller<TempleController>("temple", ts);
		Temple praios = (Temple)House<Temple>(TriggerType.tempel);
		praios.templeGod = GodChoice.Praios;
		town.enteredTrigger(praios);
		Assert.Same(temple, MCP.mInst.currentControl);
		purse = MCP.cp.ap.totalWealth;
		int favour = MCP.cp.getGodState(GodChoice.Praios).val;
		temple.handleMenuClick("donate");
		// Donating 2 costs 200 and raises Praios's favour by 2.
		amount.OnSubmit("2");
		Assert.Equal(purse - 200, MCP.cp.ap.totalWealth);
		Assert.Equal(favour + 2, MCP.cp.getGodState(GodChoice.Praios).val);
		temple.handleMenuClick("leave");

		HealerController healer = Controller<HealerController>("healer");
		town.enteredTrigger(House<BuildingData>(TriggerType.heiler));
		Assert.Same(healer, MCP.mInst.currentControl);
		purse = MCP.cp.ap.totalWealth;
		// Current life 5 below the maximum. Treating the first portrait's hero, once confirmed,
		// must bring it back to LE.
		pc.attribs["cLE"].val -= 5;
		healer.handleMenuClick("wound");
		DDCharacters.charViewList[0].OnClick();
		confirm.confirmOk();
		Assert.Equal(pc.attr("LE"), pc.attr("cLE"));
		Assert.True(MCP.cp.ap.totalWealth < purse);
		healer.handleMenuClick("leave");

		BlacksmithController smith = Controller<BlacksmithController>("blacksmith");
		TradeTests.Window(smith, out smith.tradeWindow, out smith.itemParent, out smith.itemPrefab, out smith.pages);
		smith.labelTradername = smith.labelItem = smith.labelPrice = smith.labelState = smith.labelAction = TestGame.Add<UILabel>("Label", smith.transform);
		smith.textureCurrentItem = smith.textureBarterer = TestGame.Add<UITexture>("Texture", smith.transform);
		smith.btRepair = TestGame.Add<UICraftyImageButton>("Repair", smith.transform);
		// A broken sword in the pack guarantees at least one entry on the repair list, which is
		// counted before and after.
		Item sword = new Item(1) { isBroken = true };
		pc.addToInventory(sword);
		int repairs = MCP.cp.ap.getInventoryForRepair(0, 1f).entry.Count;
		town.enteredTrigger(House<BuildingData>(TriggerType.schmied));
		Assert.Same(smith, MCP.mInst.currentControl);
		purse = MCP.cp.ap.totalWealth;
		smith.handleMenuClick("repair");
		ItemTradeView view = smith.pages[0].GetComponentInChildren<ItemTradeView>();
		view.OnClick();
		smith.startRepairing();
		amount.OnSubmit("0");
		Assert.Equal(purse - BlacksmithController.calcFinalPrice(view.price), MCP.cp.ap.totalWealth);
		Assert.Equal(repairs - 1, MCP.cp.ap.getInventoryForRepair(0, 1f).entry.Count);
		// The repair leaves 1 in the blacksmith's building state and closes the controller. That
		// state is removed afterwards so later tests don't see it.
		Assert.Equal(1, MCP.cp.getBuildingState("thorwal", "blacksmith_1").val1);
		Assert.Null(MCP.mInst.currentControl);
		MCP.cp.removeBuildingState("thorwal", "blacksmith_1");
		for (int i = 0; i < purses.Length; i++) MCP.cp.ap.character[i].attribs["Geld"].val = purses[i];

		WindowManager.ForceCloseAllWindows();
		Object.DestroyImmediate(street);
		MCP.mInst.houseControl = controllers;
		MCP.mInst.currentLocation = before;
	}

	static void Advance(int hours) {
		// Runs up to 100 one-second frames while TimeController is still advancing, then one more
		// frame.
		TimeController.advanceTime(hours * DSATime.oneHour);
		for (int i = 0; i < 100 && TimeController.advancingTime; i++) Engine.Frame(1f);
		Engine.Frame();
	}

	// A building follows the clock through TimeController's hour change, which only the physics step raises.
	[Fact]
	public void ABuildingClosedAtTheStartHourOpensOnceTheClockHasPassedItsOpeningHour() {
		TestGame.Start();
		street = new GameObject("Street");
		LocationView before = MCP.mInst.currentLocation;
		TestGame.Thorwal(street.transform);
		// Moves the clock to 06:00 from any hour. At hour 10 this is (30-10)%24 = 20 hours. At
		// hour 6 it is 24%24 = 0 hours.
		Advance((30 - MCP.cp.ctime.hour) % 24); // 06:00; the trader opens from 8 to 20
		BuildingData trader = House<BuildingData>(TriggerType.handel_waffen);
		Engine.Frame();
		Assert.False(trader.IsOpen);
		// 06:00 plus 4 hours is 10:00, inside the trader's hours.
		Advance(4);
		Assert.True(trader.IsOpen);
		Object.DestroyImmediate(street);
		MCP.mInst.currentLocation = before;
	}

	[Fact]
	public void TheHealerCuresAPoisonedHeroForThePriceThatHeAsksOrFailsAtHalfIt() {
		TestGame.Start();
		street = new GameObject("Street");
		LocationView before = MCP.mInst.currentLocation;
		TownView town = TestGame.Thorwal(street.transform);
		Boxes(street.transform);
		List<InsideSceneController> controllers = MCP.mInst.houseControl;
		MCP.mInst.houseControl = new List<InsideSceneController>();
		PlayerCharacter pc = MCP.cp.ap.character[0];
		int[] purses = MCP.cp.ap.character.Select(c => c.attribs["Geld"].val).ToArray();
		pc.attribs["Geld"].val += 1000;
		int purse = MCP.cp.ap.totalWealth;
		DurableEffect poison = pc.addDurableEffect("schlangengift");

		HealerController healer = Controller<HealerController>("healer");
		town.enteredTrigger(House<BuildingData>(TriggerType.heiler));
		healer.handleMenuClick("poison");
		DDCharacters.charViewList[0].OnClick();
		// The price that was asked, saved before confirming, to compare with what was actually
		// paid.
		string asked = confirm.text.text;
		confirm.confirmOk();
		int paid = purse - MCP.cp.ap.totalWealth;
		// The cure either succeeds or fails. On success the asked price names the amount that was
		// paid and the poison is gone.
		if (GameHost.box.text.text == LanveLio.Loca("text_healer_success", pc.shortname)) {
			Assert.Equal(LanveLio.Loca("text_healer_costpoison", pc.shortname, LanveLio.LocaPrice(paid, false, " ")), asked);
			Assert.DoesNotContain(poison, pc.durableEffect);
		} else {
			Assert.Equal(LanveLio.Loca("text_healer_failed"), GameHost.box.text.text);
			// On failure half the price is paid, so the asked price is twice the paid amount or
			// one more. For example, an asked 15 with 7 paid matches 15.
			Assert.Contains(asked, new[] { 2 * paid, 2 * paid + 1 }.Select(p => LanveLio.Loca("text_healer_costpoison", pc.shortname, LanveLio.LocaPrice(p, false, " "))));
			Assert.Contains(poison, pc.durableEffect);
			// Another try at once is refused as too soon.
			GameHost.box.closeMessageBox();
			healer.handleMenuClick("poison");
			DDCharacters.charViewList[0].OnClick();
			Assert.Equal(LanveLio.Loca("camp_treat_toosoon", pc.shortname), GameHost.box.text.text);
		}
		GameHost.box.closeMessageBox();
		healer.handleMenuClick("leave");

		// The poison and the heal-attempt effect are removed, so later tests get the hero back
		// without them.
		pc.effect.Remove(poison);
		pc.removeDurableEffect("healattempt_poison");
		for (int i = 0; i < purses.Length; i++) MCP.cp.ap.character[i].attribs["Geld"].val = purses[i];
		WindowManager.ForceCloseAllWindows();
		Object.DestroyImmediate(street);
		MCP.mInst.houseControl = controllers;
		MCP.mInst.currentLocation = before;
	}
}
