using System;
using System.IO;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

public class PartyBarTests {
	static CharacterView Portrait(PlayerCharacter pc) { return DDCharacters.charViewList.Find(v => v.basechar == pc); }

	// Loads a level as the game does, then runs frames until its loading screen is gone.
	internal static void Load(string level) {
		MCP.mInst.LoadLocation(level);
		for (int i = 0; i < 300 && (MCP.mInst.currentLocation.intname != level || MCP.mInst.loadingScreen.gameObject.activeSelf); i++) Engine.Frame();
	}

	[Fact]
	public void ThePartySplitsSwitchesUnitesReordersAndTakesLootOnAHero() {
		TestGame.Start();
		WindowManager.ForceCloseAllWindows();
		MCP mcp = MCP.mInst;
		// Into the host's dungeon, its hint read.
		Load("dngship");
		DungeonView dungeon = Assert.IsType<DungeonView>(mcp.currentLocation);
		Assert.True(MCP.DungeonCam.gameObject.activeSelf);
		Dialog._i.closeDialog(0);
		// A second hero from the shipped starting game, added as the game adds a loaded hero.
		PlayerCharacter a = MCP.cp.ap.character[0];
		PlayerCharacter b = TestGame.StartingHero();
		b.doLoad();
		DDCharacters.AddCharacter(b);
		// The other party's marker, the choice box and the loot window, as the scene gives them.
		mcp.mph.otherPartyPrefab = TestGame.Add<OtherPartyBehaviour>(dungeon).gameObject;
		MainUIView bar = MainUIView.mInst;
		CharChoiceBox box = TestGame.Fill(TestGame.Add<CharChoiceBox>(dungeon));
		LootController loot = TestGame.Fill(TestGame.Add<LootController>(dungeon));
		loot.pages = new[] { TestGame.Fill(TestGame.Add<CSUITable>(loot)).transform };
		loot.chars = new[] { TestGame.Fill(TestGame.Add<DropCharView>(loot)) };
		ItemLootView row = loot.itemPrefab.AddComponent<ItemLootView>();
		row.lblCount = TestGame.Add<UILabel>(row);
		row.texImage = TestGame.Add<UITexture>(row);
		Engine.Frame();

		// Divide: b is picked and walks on, a stays behind as the other part.
		bar.OnIconClick(bar.icButton2.gameObject);
		Portrait(b).OnClick();
		box.confirmSelection();
		Assert.Equal(2, MCP.cp.partypart.Count);
		Assert.Equal(new[] { b }, MCP.cp.ap.character);
		// Switch to a's part.
		bar.OnIconClick(bar.icButton3.gameObject);
		for (int i = 0; i < 6; i++) Engine.Frame();
		Assert.Equal(new[] { a }, MCP.cp.ap.character);
		// Unite: b joins a.
		bar.OnIconClick(bar.icButton2.gameObject);
		Assert.Single(MCP.cp.partypart);
		Assert.Equal(new[] { a, b }, MCP.cp.ap.character);

		// Dragging and dropping reports no engine errors.
		TextWriter stderr = Console.Error;
		StringWriter log = new StringWriter();
		Console.SetError(log);
		// Dragging a's portrait past b's puts a second.
		CharacterView pa = Portrait(a);
		pa.SendMessage("OnDrag", new Vector2(1f, 0f));
		pa.SendMessage("OnDrag", new Vector2(150f, 0f));
		pa.SendMessage("OnPress", false);
		Assert.Equal(new[] { b, a }, MCP.cp.ap.character);
		// Loot dropped on the first hero's card, b's now, goes into b's pack.
		DropOnFirstCard(loot, 6, 1);
		Console.SetError(stderr);
		Assert.Equal(1, b.getItemCount(6));
		Assert.Empty(LootController.remainder.entry);
		Assert.Equal("", log.ToString());

		MCP.cp.ap.removeCharacter(b);
		DDCharacters.RemoveCharacter(b);
		UICamera.lastHit = new RaycastHit();
		WindowManager.ForceCloseAllWindows();
		Load("thorwal");
		Assert.IsType<TownView>(mcp.currentLocation);
	}

	[Fact]
	public void TheMagicButtonOutsideBattleOffersRuhekoerperWhoseCastSpendsAEAndRestsTheCaster() {
		TestGame.Start();
		GameObject boxes = new GameObject("Boxes");
		CraftySlider amount = TownBuildingTests.Boxes(boxes.transform);
		MultiChoiceBox spells = GameDataSettingsTests.ChoiceBox();
		PlayerCharacter m = DungeonTests.Magier();
		MainUIView bar = MainUIView.mInst;
		MCP.mInst.currentLocation.UpdateMainUIView();
		bar.OnIconClick(bar.icButton1.gameObject);
		CharChoiceBox.toggleSelection(m);
		Assert.Equal(1, spells.choiceGrid.transform.childCount);
		spells.OnClick(0);
		CharChoiceBox.toggleSelection(m); // its target
		amount.OnSubmit("1"); // its strength
		// A failed cast asks to try again.
		for (int i = 0; i < 20 && !m.hasDurableEffect("ruhekoerper"); i++) {
			Assert.Equal(LanveLio.Loca("text_spellfailed_again"), TownBuildingTests.confirm.text.text);
			TownBuildingTests.confirm.confirmOk();
		}
		Assert.True(m.hasDurableEffect("ruhekoerper"));
		Assert.True(m.attr("cAE") < 30);
		MCP.cp.ap.removeCharacter(m);
		DDCharacters.RemoveCharacter(m);
		WindowManager.ForceCloseAllWindows();
		UnityEngine.Object.DestroyImmediate(boxes);
		UnityEngine.Object.DestroyImmediate(spells.gameObject);
	}

	// Shows the found pieces in the loot window and drags them onto the first hero's card.
	static void DropOnFirstCard(LootController loot, int item, int count) {
		ItemSet found = new ItemSet();
		found.AddItem(new Item(item), count);
		LootController.show(found);
		ItemLootView icon = loot.pages[0].GetComponentInChildren<ItemLootView>();
		icon.SendMessage("OnDrag", new Vector2(1f, 0f));
		UICamera.lastHit.collider = loot.chars[0].gameObject.AddComponent<BoxCollider>();
		icon.SendMessage("OnPress", false);
	}

	[Fact]
	public void PartOfAFoundStackTooHeavyForTheHeroStaysInTheLoot() {
		TestGame.Start();
		GameObject boxes = new GameObject("Boxes");
		CraftySlider amount = TownBuildingTests.Boxes(boxes.transform);
		LootController loot = TradeTests.Loot(boxes.transform);
		loot.chars = new[] { TestGame.Fill(TestGame.Add<DropCharView>(loot)) };
		PlayerCharacter a = MCP.cp.ap.character[0];
		int kk = a.attribs["KK"].val, had = a.getItemCount(45);
		// Less is left to carry than one strength point gives, and less than 8 pieces weigh (160).
		while (a.maxCarryWeight - a.invweight >= GlobalSettings.sys.maxCarryWeightMultiplier) a.attribs["KK"].val--;
		DropOnFirstCard(loot, 45, 10);
		amount.OnSubmit("8");
		a.attribs["KK"].val = kk;
		UICamera.lastHit = new RaycastHit();
		Assert.Equal(10, LootController.remainder.entry[0].item.count);
		Assert.Equal(had, a.getItemCount(45));
		WindowManager.ForceCloseAllWindows();
		UnityEngine.Object.DestroyImmediate(boxes);
	}

	[Fact]
	public void AFallenHeroWithMoreStatesThanIconPlacesKeepsHisPortrait() {
		TestGame.Start();
		PlayerCharacter pc = MCP.cp.ap.character[0];
		Action back = ArenaTests.Keep(pc);
		Item hand = pc.inventory["weapon"];
		// Four kinds of state, a level-up, an overload and no weapon: seven icons for six places.
		foreach (string e in new[] { "betrunken", "schlangengift", "unconscious", "dead" }) pc.addDurableEffect(e);
		pc.attribs["XP"].val = BaseSettings.getNextLevelXP(pc.level);
		pc.attribs["BP"].val = 4;
		pc.inventory["weapon"] = null;
		CharacterView view = Portrait(pc);
		view.updateView();
		bool kept = view.basechar == pc;
		pc.inventory["weapon"] = hand;
		back();
		view.basechar = pc;
		view.updateView();
		Assert.True(kept);
	}
}
