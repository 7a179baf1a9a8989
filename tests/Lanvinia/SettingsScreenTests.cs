using System.Collections.Generic;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class SettingsScreenTests {
	[Fact]
	public void AChangedVolumeAndRuleAreStoredAndAppliedOnOk() {
		TestGame.Start();
		// The running game's location with its weather, as the scene gives it.
		LocationView loc = MCP.mInst.currentLocation;
		TownView town = new GameObject("thorwal").AddComponent<TownView>();
		town.usws = TestGame.Fill(town.gameObject.AddComponent<UniStormWeatherSystem>());
		MCP.mInst.currentLocation = town;

		GameObject root = new GameObject("Settings");
		// The object stays inactive while parts are added, so the screen's Awake waits until its
		// dropdown lists are filled.
		root.SetActive(false);
		SettingsScreen s = TestGame.Fill(root.AddComponent<SettingsScreen>());
		s.graphic.ddQuality.items = new List<string> { "text_qualityauto", "text_quality1", "text_quality2", "text_quality3", "text_quality4" };
		// The other lists are read by index.
		foreach (UICraftyPopupList dd in new[] { s.graphic2.ddWaterReflection, s.gameplay.ddHealthOwn, s.gameplay.ddHealthOpp, s.gameplay.ddBattleSpeed, s.gameplay.ddBattleSpeedAuto, s.gameplay.ddWeaponDamageDisp })
			dd.items = new List<string> { "0", "1", "2", "3" };
		root.SetActive(true);
		GameObject ok = NGUITools.AddChild(root);
		// The click handler is given this object, which is named like the scene's OK button.
		ok.name = "btSettingsOk";

		s.showSettings();
		Assert.False(s.diff.cbHunger.isChecked);
		s.sound.volMaster.val = 4;
		s.diff.cbHunger.isChecked = true;
		s.SendMessage("OnButtonClick", ok);
		Assert.False(s.mainPanel.gameObject.activeSelf);
		Assert.Equal(4, PlayerPrefs.GetInt("volume_master"));
		// A stored level of 4 becomes a listener volume of 0.4, a tenth of the slider value.
		Assert.Equal(0.4f, AudioListener.volume, 3);
		Assert.True(MCP.cp.diff.Hunger);

		// The volume goes back to 10 and hunger is switched off again, so later tests in the
		// shared game start with the values they expect.
		s.showSettings();
		s.sound.volMaster.val = 10;
		s.diff.cbHunger.isChecked = false;
		s.SendMessage("OnButtonClick", ok);
		MCP.mInst.currentLocation = loc;
		Object.Destroy(town.gameObject);
		Object.Destroy(root);
	}
}
