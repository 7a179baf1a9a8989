using System;
using System.Collections.Generic;
using System.Linq;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

// A fight that the game starts, fought to its end in the arena that the host builds for the level it loads.
public class ArenaTests {
	// Frames of a 60th of a second, by which a battle's walks move, until the condition holds.
	internal static void Until(Func<bool> done) {
		for (int i = 0; i < 20000 && !done(); i++) Engine.Frame();
		Assert.True(done());
	}

	// The windows that a running battle reads, as the scene holds them: the pause menu that its turns wait on, the boxes and the loot
	// window. The fastest battle speeds are stored as the settings screen stores them, and a script starts the fight; it runs once its
	// arena has loaded and the initiative order is logged.
	internal static LootController Fight(GameObject under, string fight) {
		TestGame.Add<PauseMenu>("PauseMenu", under.transform);
		TownBuildingTests.Boxes(under.transform);
		LootController loot = TradeTests.Loot(under.transform);
		PlayerPrefs.SetInt(SettingsScreen.prefsKeyBattleSpeed, 2);
		PlayerPrefs.SetInt(SettingsScreen.prefsKeyBattleSpeedAuto, 4);
		CraftyConsole.inst.consoleout.text = string.Empty;
		MCP.mInst.currentLocation.engine.Execute("startBattle('" + fight + "')");
		Until(() => CraftyConsole.inst.consoleout.text.Contains("Initiative Order"));
		return loot;
	}

	// What a fight changes comes back: the hero's values and effects, and the stored speeds.
	internal static Action Keep(PlayerCharacter pc) {
		Dictionary<string, int> was = pc.attribs.Keys.ToDictionary(k => k, k => pc.attribs[k].val);
		List<DurableEffect> effects = pc.durableEffect.ToList();
		int speed = PlayerPrefs.GetInt(SettingsScreen.prefsKeyBattleSpeed), auto = PlayerPrefs.GetInt(SettingsScreen.prefsKeyBattleSpeedAuto);
		return () => {
			foreach (var kv in was) pc.attribs[kv.Key].val = kv.Value;
			pc.durableEffect = effects;
			PlayerPrefs.SetInt(SettingsScreen.prefsKeyBattleSpeed, speed);
			PlayerPrefs.SetInt(SettingsScreen.prefsKeyBattleSpeedAuto, auto);
		};
	}

	[Fact]
	public void AFightThatAScriptStartsIsWonByClicksAndItsXPAndLootGoToTheParty() {
		TestGame.Start();
		PlayerCharacter pc = MCP.cp.ap.character[0];
		Action back = Keep(pc);
		pc.attribs["GE"].val += 40;
		pc.attribs["LE"].val = pc.attribs["cLE"].val = 99;
		pc.updateATPA();
		int potions = MCP.cp.ap.getItemCount(4), xp = pc.attribs["XP"].val;
		BattleController battle = MCP.mInst.battle;
		GameObject under = new GameObject("Windows");
		LootController loot = Fight(under, "camp_town");
		BattleState bs = MCP.cp.bs;

		// On his turns the hero walks next to the orc and attacks it, or ends a turn that has too few BP left for either.
		Func<Tile, Point, int> steps = (t, p) => Math.Abs(t.X - p.X) + Math.Abs(t.Y - p.Y);
		for (Until(() => !battle.inputlocked || loot.isVisible); !loot.isVisible; Until(() => !battle.inputlocked || loot.isVisible)) {
			BattleCharacter orc = bs.chars.Single(c => c.isnpc);
			Tile at = bs.board[bs.curChar.position];
			if (bs.curChar.currBP < 3) battle.OnExternalSkipCharacter();
			else if (steps(at, orc.position) == 1) battle.OnCharacterClick(battle.forvisual[orc.uniqueid]);
			else battle.OnTileClick(bs.board.Values.Where(t => t.Passable && steps(t, orc.position) == 1 && !bs.escape.Contains(t.LocationStraight)).OrderBy(t => steps(t, at.LocationStraight)).First());
		}
		// The fight's XP is given, and its loot, listed in the loot window, goes into the packs.
		Assert.Equal(bs.xp, pc.attribs["XP"].val - xp);
		Assert.Equal(new[] { 4 }, LootController.remainder.entry.Select(e => e.item.itemid));
		loot.autoLoot();
		Assert.Equal(potions + 1, MCP.cp.ap.getItemCount(4));
		Assert.False(battle.scene);
		Assert.Null(MCP.cp.bs);
		Assert.True(MCP.mInst.currentLocation.gameObject.activeSelf && MCP.mInst.currentParty.activeSelf && MCP.mInst.UICompass.activeSelf);
		Assert.False(MCP.lockMovementScene);

		MCP.cp.ap.removeInventoryItem(4, 1);
		back();
		UnityEngine.Object.DestroyImmediate(under);
	}

	[Fact]
	public void TheAutoBattleFightsOnForAHeroWhoLosesAndTheGameIsOverInTheDesert() {
		TestGame.Start();
		PlayerCharacter pc = MCP.cp.ap.character[0];
		Action back = Keep(pc);
		// The hero acts first, hardly hits and falls at the orc's first blow.
		pc.attribs["ini"].val += 20;
		pc.attribs["GE"].val -= 30;
		pc.attribs["cLE"].val = 1;
		pc.updateATPA();
		BattleController battle = MCP.mInst.battle;
		GameObject under = new GameObject("Windows");
		MoodController mood = TestGame.Add<MoodController>("MoodControl", under.transform);
		List<InsideSceneController> houses = MCP.mInst.houseControl;
		MCP.mInst.houseControl = new List<InsideSceneController> { mood };
		MCP.mInst.insideScenes["mood_desert"] = TestGame.Add<InsideScene>("mood_desert", under.transform).gameObject;
		Fight(under, "camp_town");

		// On his turn the auto battle is turned on, without magic; it fights on to the end.
		Until(() => !battle.inputlocked);
		MainUIView ui = MainUIView.mInst;
		ui.icButton1.SendMessage("OnClick", null);
		ui.OnIconClick(ui.icButton1.gameObject);
		TownBuildingTests.confirm.confirmCancel();
		Until(() => MCP.mInst.currentControl == mood);
		Assert.True(battle.IsAutoBattleEnabled);
		Assert.True(MCP.commencingGameover);
		Assert.Equal("mood_desert", MCP.cp.ISactive);
		Assert.False(battle.scene);
		Assert.Null(MCP.cp.bs);

		mood.LeaveNow();
		MCP.commencingGameover = false;
		MCP.mInst.houseControl = houses;
		MCP.mInst.insideScenes.Remove("mood_desert");
		back();
		UnityEngine.Object.DestroyImmediate(under);
	}

	[Fact]
	public void AHeroWithABowShootsAtTheOrcFromWhereHeStandsAndUsesUpAnArrow() {
		TestGame.Start();
		PlayerCharacter pc = MCP.cp.ap.character[0];
		Action back = Keep(pc);
		pc.attribs["ini"].val += 20;
		Item hand = pc.inventory["weapon"], shield = pc.inventory["shield"];
		pc.inventory["weapon"] = new Item(10);
		pc.inventory["shield"] = new Item(11) { count = 5 };
		pc.updateATPA();
		BattleController battle = MCP.mInst.battle;
		GameObject under = new GameObject("Windows");
		Fight(under, "camp_town");

		// On his first turn the orc stands across the arena: the click on it shoots, and he does not walk.
		Until(() => !battle.inputlocked);
		BattleState bs = MCP.cp.bs;
		Point at = bs.curChar.position;
		battle.OnCharacterClick(battle.forvisual[bs.chars.Single(c => c.isnpc).uniqueid]);
		Until(() => pc.inventory["shield"].count < 5);
		Assert.Equal(4, pc.inventory["shield"].count);
		Assert.Equal(at, bs.chars.Single(c => !c.isnpc).position);
		Until(() => !battle.inputlocked || battle.IsAIRoundInProgress);
		battle.endBattle(true);

		pc.inventory["weapon"] = hand;
		pc.inventory["shield"] = shield;
		pc.updateATPA();
		back();
		UnityEngine.Object.DestroyImmediate(under);
	}
}
