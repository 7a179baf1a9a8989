using System;
using System.Collections.Generic;
using System.Linq;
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
		if (!SaveLoadControl.i) {
			SaveLoadControl saves = TestGame.Add<SaveLoadControl>("SaveLoad");
			saves.cbSteamCloud = TestGame.Add<UICheckbox>("SteamCloud", saves.transform);
			saves.steamCloudObject = saves.cbSteamCloud.gameObject;
		}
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
}
