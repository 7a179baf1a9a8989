using System.Collections.Generic;
using System.Linq;
using PRIVIVAN;
using PRIVIVAN.Model;
using UnityEngine;
using Xunit;

// Buying from and selling to thorwal's trader by clicking the goods (ItemTradeView) in his window.
public class TradeTests {
	// A page of goods; its serialized list is empty, not null.
	static Transform Page(Component scroll) {
		CSUITable page = TestGame.Add<CSUITable>("Page1", scroll.transform);
		page.columnPadRight = new float[0];
		return page.transform;
	}

	// A trade window as the scene holds it: its pages of goods, the panel they scroll in and the prefab of one piece.
	internal static void Window(Component owner, out UIPanel window, out CraftyDraggablePanel scroll, out GameObject prefab, out List<Transform> pages) {
		window = TestGame.Add<UIPanel>("TradeWindow", owner.transform);
		scroll = TestGame.Add<UIPanel>("Goods", window.transform).gameObject.AddComponent<CraftyDraggablePanel>();
		pages = new List<Transform> { Page(scroll) };
		ItemTradeView piece = TestGame.Add<ItemTradeView>("Piece", owner.transform);
		piece.tex = TestGame.Add<UITexture>("Picture", piece.transform);
		piece.labelCount = TestGame.Add<UILabel>("Count", piece.transform);
		piece.gameObject.AddComponent<UICraftyColorTint>().target = piece.tex;
		prefab = piece.gameObject;
	}

	// The loot window that bought goods, or found ones, are handed out from, as the scene holds it.
	internal static LootController Loot(Transform under) {
		LootController loot = TestGame.Add<LootController>("Loot", under);
		loot.window = TestGame.Add<UIPanel>("Window", loot.transform);
		loot.itemParent = TestGame.Add<UIPanel>("Goods", loot.window.transform).gameObject.AddComponent<CraftyDraggablePanel>();
		loot.pages = new[] { Page(loot.itemParent) };
		loot.chars = new DropCharView[0];
		ItemLootView lp = TestGame.Add<ItemLootView>("Piece", loot.transform);
		lp.texImage = TestGame.Add<UITexture>("Picture", lp.transform);
		lp.lblCount = TestGame.Add<UILabel>("Count", lp.transform);
		loot.itemPrefab = lp.gameObject;
		return loot;
	}

	[Fact]
	public void GoodsAreBoughtIntoThePacksAndSoldFromThemAndTooLittleMoneyIsRefused() {
		TestGame.Start();
		GameObject shop = new GameObject("Shop");
		LocationView before = MCP.mInst.currentLocation;
		TestGame.Thorwal(shop.transform);
		CraftySlider amount = TownBuildingTests.Boxes(shop.transform);
		LootController loot = Loot(shop.transform);

		Trader trader = TestGame.Add<Trader>("Trader", shop.transform);
		Window(trader, out trader.tradeWindow, out trader.itemParent, out trader.itemPrefab, out trader.pages);
		trader.tradeWindow.gameObject.AddComponent<TraderWindow>();
		trader.labelAction = trader.labelType = trader.labelTradername = trader.labelItem = trader.labelPrice = trader.labelWeight
			= trader.cartWeight = trader.cartPrice = trader.cartCount = trader.labelWealth = trader.capCredit = TestGame.Add<UILabel>("Label", trader.transform);
		trader.btStartBarter = TestGame.Add<UICraftyImageButton>("Barter", trader.transform);
		trader.btStartBarter.targetLabel = trader.labelAction;
		trader.numOfItems = TestGame.Add<UIInput>("Number", trader.transform);
		trader.textureCurrentItem = trader.textureBarterer = TestGame.Add<UITexture>("Picture", trader.transform);
		trader.panelCount = TestGame.Add<UIPanel>("Cart", trader.transform);
		BuildingData house = TestGame.Add<BuildingData>("Weapons", shop.transform);
		house.triggertyp = TriggerType.handel_waffen;
		house.ut1 = house.ut2 = "1";
		Engine.Frame();
		trader.house = house.gameObject;
		trader.setMenu();
		trader.initController();

		PartyPart party = MCP.cp.ap;
		int[] purses = party.character.Select(c => c.attribs["Geld"].val).ToArray();
		party.character[0].attribs["Geld"].val += 1000;
		int purse = party.totalWealth;
		trader.handleMenuClick("buy");
		ItemTradeView piece = trader.pages[0].GetComponentInChildren<ItemTradeView>();
		int id = piece.item.itemid, had = party.getItemCount(id);
		piece.OnClick();
		piece.OnClick();
		trader.tradeWindow.SendMessage("startBarter");
		amount.OnSubmit("0");
		loot.autoLoot();
		Assert.Equal(purse - piece.price, party.totalWealth);
		Assert.Equal(had + 1, party.getItemCount(id));

		purse = party.totalWealth;
		trader.handleMenuClick("sell");
		foreach (ItemTradeView p in trader.pages[0].GetComponentsInChildren<ItemTradeView>())
			if (p.item.itemid == id) piece = p;
		piece.OnClick();
		piece.OnClick();
		trader.tradeWindow.SendMessage("startBarter");
		amount.OnSubmit("0");
		Assert.Equal(purse + piece.price, party.totalWealth);
		Assert.Equal(had, party.getItemCount(id));

		foreach (PlayerCharacter pc in party.character) pc.attribs["Geld"].val = 0;
		trader.handleMenuClick("buy");
		piece = trader.pages[0].GetComponentInChildren<ItemTradeView>();
		piece.OnClick();
		piece.OnClick();
		trader.tradeWindow.SendMessage("startBarter");
		Assert.Equal(LanveLio.Loca("text_notenoughmoney_short"), GameHost.box.text.text);
		Assert.Equal(0, party.totalWealth);
		Assert.Equal(had, party.getItemCount(id));

		// Store credit short of the price stays when the rest can't be paid.
		BuildingState state = house.GetBuildingState();
		int credit = state.val2;
		state.val2 = piece.price - 1;
		trader.tradeWindow.SendMessage("startBarter");
		amount.OnSubmit("0");
		Assert.Equal(piece.price - 1, state.val2);
		state.val2 = credit;

		// With money, a haggle whose roll fails is offered again (the box's OK asks anew) until the third in a row ends the trade, and the
		// next haggle from the window counts anew. Two ones still win a roll: that cart is paid, and the next haggle starts from the window.
		party.character[0].attribs["Geld"].val = 1000;
		int talk = party.character[0].skills["ueberreden"].val, count = 0, ends = 0;
		party.character[0].skills["ueberreden"].val = -40;
		for (int percent = 40; ends == 0 || count == 0; percent -= 5) {
			if (count == 0) {
				trader.handleMenuClick("buy");
				piece = trader.pages[0].GetComponentInChildren<ItemTradeView>();
				piece.OnClick();
				piece.OnClick();
				trader.tradeWindow.SendMessage("startBarter");
			} else GameHost.box.closeMessageBox();
			amount.OnSubmit(percent.ToString());
			if (GameHost.box.text.text == LanveLio.Loca("text_okbarter_buy")) {
				count = 0;
				continue;
			}
			Assert.Equal(LanveLio.Loca(++count < GlobalSettings.trader.maxBarterRetry ? "text_failbarter_buy" : "text_failbarterend_buy"), GameHost.box.text.text);
			if (count == GlobalSettings.trader.maxBarterRetry) {
				ends++;
				count = 0;
			}
		}
		party.character[0].skills["ueberreden"].val = talk;
		trader.handleMenuClick("leave");
		for (int i = 0; i < purses.Length; i++) party.character[i].attribs["Geld"].val = purses[i];
		WindowManager.ForceCloseAllWindows();
		Object.DestroyImmediate(shop);
		MCP.mInst.currentLocation = before;
	}

	[Fact]
	public void FourteenFoundPiecesFillTheLootWindowsOnlyPage() {
		TestGame.Start();
		GameObject under = new GameObject("Boxes");
		LootController loot = Loot(under.transform);
		ItemSet found = new ItemSet();
		found.AddItem(new Item(1), 14);
		LootController.show(found);
		Assert.Equal(14, loot.pages[0].GetComponentsInChildren<ItemLootView>().Length);
		WindowManager.ForceCloseAllWindows();
		Object.DestroyImmediate(under);
	}
}
