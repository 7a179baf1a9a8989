using System;
using System.Collections.Generic;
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
}
