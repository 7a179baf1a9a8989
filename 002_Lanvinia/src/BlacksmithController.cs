/*
 * Runs the blacksmith interior, where the party hands in items for repair and haggles over the
 * price. The repair menu entry or a buying answer in the dialog fills a trade window through
 * TraderTools. Clicking an item shows its mood-adjusted price and enables the repair button, which
 * starts haggling against the current barterer's "ueberreden" skill. An accepted deal takes the
 * money, removes the item from its owner and stores its id and finish time in the building state
 * keyed by location and "blacksmith_" plus bd.ut1. Open reads that state on the next visit: a
 * finished job is handed back as loot and the state is cleared, while an unfinished one sends the
 * party away. moodmultiplier is static, reset to 1 in initController, and is read by every price
 * calculation.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIVIVAN;
using static PRIVIVAN.Dice;
using PRIVIVAN.Model;
using UnityEngine;

public class BlacksmithController : InsideSceneController, ITrader {
	/// <summary>
	/// Blacksmith tuning values: repair base price and modifier, mood multiplier, retry limit,
	/// opening hours and standard repair time.
	/// </summary>
	private PRIVIVAN.Model.GlobalSettings.BlacksmithSettings bs;

	public UIPanel tradeWindow;
	public GameObject itemPrefab;
	public List<Transform> pages;
	public UILabel labelTradername;
	public UILabel labelItem;
	public UILabel labelPrice;
	public UILabel labelState;
	public UILabel labelAction;
	public UICraftyImageButton btRepair;
	public UITexture textureCurrentItem;
	public UITexture textureBarterer;
	public UITexture textureBlacksmith;
	public CraftyDraggablePanel itemParent;

	private TraderTools tt;
	private ItemTradeView citem;
	private int pageCnt;
	private int currentPage;
	private PRIVIVAN.Model.BuildingState bldstate;
	/// <summary>
	/// Static, so it is shared by calcFinalPrice and startBarter; it stays raised for the whole
	/// visit once the dialog returns "bonusbuy".
	/// </summary>
	static private float moodmultiplier;

	public override string getLocationCap() {
		var t = LanveLio.instance;
		return String.Format(t.Get("text_insidelocation"), myname, t.Get(MCP.mInst.currentLocation.displayname));
	}

	public override bool handles(string which) {
		if(which == "blacksmith") {
			return true;
		}
		return false;
	}

	public override void setMenu() {
		rmControl = new RadialMenu.Entry[] {
			new RadialMenu.Entry("exithouse", "leave", "text_leaveblacksmith"),
			new RadialMenu.Entry("talk", "talk", "text_speak"),
			new RadialMenu.Entry("blacksmith", "repair", "text_blacksmithrepair"),
		};
	}

	/// <summary>
	/// The repair button stays disabled until ItemClicked picks an item, so startRepairing cannot
	/// run with citem unset for the new list.
	/// </summary>
	private void setMenuRepair() {
		btRepair.isEnabled = false;
	}

	public override void initController() {
		music = "blacksmith";
		base.initController();
		defaultname = LanveLio.Loca("text_bldtype_blacksmith");
		bs = GlobalSettings.blacksmith;
		moodmultiplier = 1;
		tt = new TraderTools(itemParent, itemPrefab, pages);
	}

	public override void Open(GameObject scene) {
		base.Open(scene);
		var locname = MCP.mInst.currentLocation.intname;
		// The key must match the one barterCallback writes to, or a finished repair would never be
		// found.
		var dataid = "blacksmith_" + bd.ut1;
		bldstate = MCP.cp.getBuildingState(locname, dataid);
		// A timestamp of 0 means no pending job; a set time at or before the current game time
		// means the repair is done.
		if(bldstate.time.timestamp>0 && (bldstate.time <= MCP.cp.ctime)) {
			var repaired = new Item(bldstate.val1);
			Messagebox.show(LanveLio.Loca("text_repairdone", repaired.name), () => {
				MCP.cp.removeBuildingState(locname, dataid);
				Leave();
				var items = new ItemSet();
				items.AddItem(repaired, 1);
				LootController.show(items, true);
			});
		} else if(bldstate.time.timestamp > 0) {
			Messagebox.show("text_comelater", () => {
				LeaveNow();
			});
		}
	}

	protected override void enterPrepare() {
		base.enterPrepare();
	}

	public override void leaveFinalize() {
		base.leaveFinalize();
	}

	public override void handleMenuClick(string clickid) {
		try {
			switch (clickid) {
				case "talk":
					StartDialog();
					break;
				case "repair":
					ChooseRepair();
					break;
				default:
					base.handleMenuClick(clickid);
					break;
			}
		}
		catch (IndexOutOfRangeException) { base.handleMenuClick(clickid); };
	}

	public void startRepairing() {
		if (btRepair.isEnabled) {
			CloseRepair();
			startBarter();
		}
	}

	private void StartDialog() {
		var r = new RandomDialog("schmiede", MCP.cp, (act) => {
			// Raising the multiplier before ChooseRepair makes all prices shown and charged in
			// this visit use bs.moodmult.
			if (act == "bonusbuy") moodmultiplier = bs.moodmult;
			if(act=="buy" || act == "bonusbuy") {
				ChooseRepair();
			}
		});
		r.start(myname, "tipswaffen");
	}

	private void updateBartererImage() {
		textureBarterer.mainTexture = MCP.cp.ap.character[tt.currentBarterer].charpicTex;
	}

	private bool fillRepairItems() {
		var items = MCP.cp.ap.getInventoryForRepair(bs.baseprice, bs.pricemod);
		// With nothing repairable, only a message is shown and the trade window stays closed.
		if (items.entry.Count == 0) {
			Messagebox.show("text_nothingtorepair", false);
			return false;
		}
		NGUITools.SetActive(tradeWindow.gameObject, true);
		tradeWindow.gameObject.BroadcastMessage("OnLocalize", LanveLio.instance, SendMessageOptions.DontRequireReceiver);
		tt.fillItems(items, this, false);
		return true;
	}

	private void ChooseRepair() {
		if(!fillRepairItems()) {
			return;
		}
		labelTradername.text = myname;
		labelAction.text = LanveLio.Loca("text_repairat");
		// Resets the haggling state for a new session: no attempts yet, no earlier offer, and a 50
		// percent ceiling.
		tt.barterCount = 0;
		tt.lastBarter = 0;
		tt.maxBarter = 50;
		setMenuRepair();
		updateBartererImage();
		labelItem.text = string.Empty;
		labelPrice.text = string.Empty;
		labelState.text = string.Empty;
		textureCurrentItem.gameObject.SetActive(false);
	}

	static private Dictionary<string, int> jl;

	/// <summary>
	/// Scales by the mood multiplier and rounds up to a multiple of 10; for example 123 with a
	/// multiplier of 1 gives 12.3, rounded up to 13, so 130.
	/// </summary>
	public static int calcFinalPrice(int price) {
		return Mathf.CeilToInt((float)price * moodmultiplier / 10) * 10;
	}

	public void ItemClicked(ItemTradeView itv) {
		var t = LanveLio.instance;
		citem = itv;
		if(!textureCurrentItem.gameObject.activeSelf) {
			textureCurrentItem.gameObject.SetActive(true);
		}
		textureCurrentItem.mainTexture = itv.item.image;
		labelItem.text = itv.item.name;
		var price = calcFinalPrice(itv.price);
		labelPrice.text = t.GetPrice(price);
		labelState.text = itv.item.bfcaption;
		var it = itv.origitem;
		MCP.HighlightCharacter(MCP.cp.ap.character[it.originpc]);
		btRepair.isEnabled = true;
		MCP.disableMenuButton(0, false);
	}

	public void setPageCount(int cnt) {
		pageCnt = cnt;
		currentPage = 1;
	}

	public void startBarter() {
		tt.barterCount++;
		var t = LanveLio.instance;
		// Same rounding as calcFinalPrice.
		var price = Mathf.CeilToInt((float)(citem.price*moodmultiplier) / 10f) * 10;
		var barterdialog =  t.Get("text_askbarter_blacksmith", citem.item.name, t.GetPrice(price));
		// Haggling only starts if the party's total wealth is at least half the undiscounted
		// price.
		if(MCP.cp.ap.totalWealth < price * 0.5f) {
			Messagebox.show("text_notenoughmoney_short", false);
		} else {
			// Asks for a discount percentage of at most 50, prefilled with the previous offer.
			CraftyInputBox.Show(barterdialog, 50, tt.lastBarter, barterCallback);
		}
	}

	/// <summary>
	/// val is the requested discount in percent, and success is false when the input box was
	/// cancelled, in which case nothing happens.
	/// </summary>
	public void barterCallback(bool success, int val) {
		int price = calcFinalPrice(citem.price);
		string class_id = "_blacksmith";
		bool leaveHouse = false;
		string str = string.Empty;
		var t = LanveLio.instance;
		if (success) {
			tt.lastBarter = val;
			bool acceptBarter = false;
			// Asking for no discount is always accepted at full price.
			if(val == 0) {
				str = t.Get("text_nobarter" + class_id);
				acceptBarter = true;
				leaveHouse = true;
			} else if (val > tt.maxBarter) {
				Messagebox.show("text_failbarterend" + class_id, false);
				leaveHouse = true;
			} else {
				tt.maxBarter = val - 1;
				var pc = MCP.cp.ap.character[tt.currentBarterer];
				// A bigger discount makes the roll harder: 20 gives -4 and 7 gives -1.4, floored
				// to -2.
				int modifier = Mathf.FloorToInt((float)val / -5);
				SkillRoll sr = pc.checkSkill("ueberreden", modifier);
				if(sr.isSuccess) {
					// For example a price of 130 with 20 percent off becomes 130 × 0.8 = 104.
					price = Mathf.RoundToInt(price * ((100f - val) / 100f));
					acceptBarter = true;
					str = t.Get("text_okbarter" + class_id);
					leaveHouse = true;
				} else if(sr.res == RollResult.criticalfailure || tt.barterCount >= bs.maxBarterRetry) {
					Messagebox.show("text_failbarterend" + class_id, false);
					leaveHouse = true;
				} else {
					// A plain failure reopens the input through startBarter, which counts another
					// attempt toward bs.maxBarterRetry.
					Messagebox.show("text_failbarter" + class_id, startBarter, false);
				}
			}
			if (acceptBarter) {
				if (payTrade(-price)) { 
					// The job ends standardtime hours from now; if that is after closing time
					// (openToHour) today, it is moved to opening time (openFromHour) of the next
					// day.
					var newendtime = new DSATime(MCP.currentTimeL);
					var nextday = new DSATime(MCP.currentTimeL);
					nextday.hour = bs.openToHour;
					newendtime.AddHours(bs.standardtime);
					if (newendtime.timestamplong > nextday.timestamplong) {
						str += " " + t.Get("text_takestomorrow");
						nextday.timestamplong += DSATime.oneDay;
						nextday.hour = bs.openFromHour;
						newendtime.timestamplong = nextday.timestamplong;
					} else {
						//explain longer time to be waited
						str += " " + t.Get("text_takesxhours", bs.standardtime);
					}
					Messagebox.show(str, false);
					var curpc = MCP.cp.ap.character[citem.origitem.originpc];
					curpc.removeItemFromInventory(citem.origitem);
					var locname = MCP.mInst.currentLocation.intname;
					bldstate = MCP.cp.getBuildingState(locname, "blacksmith_"+bd.ut1);
					bldstate.val1 = citem.item.itemid;
					bldstate.time = newendtime;
				} else {
					// If the payment fails, the party stays and can try again.
					leaveHouse = false;
				}
			}
			if (leaveHouse) {
				Leave();
			}
		}
	}

	public override void Leave() {
		LeaveNow();
	}

	/// <summary>
	/// Subtracts through a negative amount; an RPGException from changeWealth is shown to the
	/// player and reported as false.
	/// </summary>
	private bool payTrade(int amount) {
		try {
			MCP.cp.ap.changeWealth(amount);
			return true;
		}
		catch (RPGException rex) {
			Messagebox.show(rex.Message, false);
			return false;
		}
	}

	public void flipPage(GameObject sender) {
		// Only a sender named "BtNextPage" flips forward; any other sender flips back.
		tt.flipPage(sender.name == "BtNextPage", pageCnt, ref currentPage);
	}

	public void changeBarterer(GameObject sender) {
		tt.changeBarterer(sender.name == "BtNext");
		updateBartererImage();
	}

	public void CloseRepair() {
		NGUITools.SetActive(tradeWindow.gameObject, false);
		MCP.HighlightCharacter(null);
	}
}
