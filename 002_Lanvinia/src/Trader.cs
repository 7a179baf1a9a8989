/*
 * Runs a shop inside a town scene: the trader's data comes from the current location, and the
 * trader's mood, stock, credit and ban end are stored in a persistent building state. The radial
 * menu opens a buy or sell window. Clicking items and count buttons fills a cart, and updateCart
 * recomputes the cart totals. Haggling happens through an input box and a persuasion skill roll,
 * which set the final price and shift the mood, and can end the trade or ban the party. A
 * successful deal pays through payTrade, which uses up stored credit first, then hands out or
 * removes the items; TraderMarketplace reuses the same flow for market stalls and one-off special
 * traders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

/// <summary>
/// Declares the operations a stats backend must provide: integer and float stats keyed by id,
/// storing and clearing them, and unlocking achievements and reporting their progress.
/// </summary>
public abstract class AbstractStatsImplementation
{
    public abstract void Initialize();
    public abstract void SetStatInt(string id, int value);
    public abstract void SetStatFloat(string id, float value);
    public abstract int GetStatInt(string id);
    public abstract float GetStatFloat(string id);
    public abstract void StoreStats();
    public abstract void ClearStats();
    public abstract void SetAchievementUnlocked(string id);
    public abstract bool IsAchievementUnlocked(string id);
    public abstract void SetAchievementProgress(string id, float progress);
    public abstract void ShowAchievementProgress(string achid, int cur, int max);
}

/// <summary>
/// Every trade passes through cart and storedCartPrice, and tradewindowBuy decides the direction of
/// highlights, count limits, price change, payment sign and inventory change.
/// </summary>
public class Trader : InsideSceneController, ITrader
{
    #region UI-Stuff
    public UIPanel tradeWindow;
    public GameObject itemPrefab;
    public List<Transform> pages;

    public UILabel labelAction;
    public UILabel labelType;
    public UILabel labelTradername;
    public UILabel labelItem;
    public UILabel labelPrice;
    public UILabel labelWeight;
    public UILabel cartWeight;
    public UILabel cartPrice;
    public UILabel cartCount;
    public UILabel labelWealth;
    public UILabel capCredit; //Anzeige des Guthabens

    public UICraftyImageButton btStartBarter;
    public UIInput numOfItems;
    public UITexture textureCurrentItem;
    public UITexture textureBarterer;
    public UIPanel panelCount; //RootPanel für den Einkaufsbereich rechts im Händelfenster
    #endregion

    #region public vars
    public CraftyDraggablePanel itemParent;
    #endregion
    #region protected vars
    /// <summary>
    /// Paging state: setPageCount resets both values, and flipPage hands currentPage by ref so
    /// TraderTools can move it.
    /// </summary>
    protected int currentPage = 1;
    protected int pageCnt = 1;

    /// <summary>
    /// Replaced with an empty set by resetCart whenever the window opens, and read again by
    /// modifyInventory after a successful deal.
    /// </summary>
    protected ItemSet cart;
    /// <summary>
    /// Party items the trader would take, as returned by getInventoryForSale for this trader's
    /// data.
    /// </summary>
    protected ItemSet salesset;
    protected int traderid;
    protected TraderData td;

    protected ItemTradeView citem; // das Item, das aktuell gehandelt wird

    /// <summary>
    /// Set only by updateCart, which sums the cart's entry totals; startBarter and barterCallback
    /// use it as the base price, so every cart change must end in updateCart.
    /// </summary>
    protected int storedCartPrice;
    protected bool tradewindowOpen;
    protected bool tradewindowBuy;
    protected TraderTools tt;

    /// <summary>
    /// Persistent per-building record: val1 holds the mood, val2 the credit, val3 the time of the
    /// last time-limited mood change, items and expires the stock, and BanTimeEnd the end of a ban.
    /// </summary>
    protected BuildingState bs;
    protected GlobalSettings.TraderSettings ts;
    #endregion
    #region Init und Description
    protected override void Start()
    {
        base.Start();
        if (tradeWindow.gameObject.activeSelf)
            tradeWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// True once the mood is at or above the configured ban threshold; both failure branches of
    /// barterCallback check it after changing the mood.
    /// </summary>
    private bool IsInOffendedMood
    {
        get { return (tt.TraderMood >= ts.banMoodThreshold); }
    }

    /// <summary>
    /// Runs after the base setter so bd is available; bd.ut2 is parsed as an index into the current
    /// TownView's trader list, so a non-numeric value throws and a location that is not a TownView
    /// makes the cast null.
    /// </summary>
    public override UnityEngine.GameObject house
    {
        set
        {
            base.house = value;

            traderid = Convert.ToInt32(bd.ut2);
            td = (MCP.mInst.currentLocation as TownView).trader[traderid];
        }
    }

    /// <summary>
    /// Picks the inhabitant before base preparation: a defined avatar when td names one, otherwise
    /// a female or male one from td.female; without td it only logs.
    /// </summary>
    protected override void enterPrepare()
    {
        if (td != null)
        {
            if (!String.IsNullOrEmpty(td.avatar))
            {
                SetInitialInhabitant(InhabitantType.defined, td.avatar);
            }
            else
            {
                SetInitialInhabitant(td.female ? InhabitantType.female : InhabitantType.male);
            }
        }
        else
        {
            Debug.Log("TD unavailable");
        }

        base.enterPrepare();
    }

    /// <summary>
    /// The localized template receives the trader name as {0} and the location display name as {1}.
    /// </summary>
    public override string getLocationCap()
    {
        LanveLio loca = LanveLio.instance;
        string desc = loca.Get("text_insidelocation");

        string name = td.name;
        string location = MCP.mInst.currentLocation.displayname;

        return String.Format(desc, name, location);
    }

    /// <summary>
    /// Only these four trigger ids select this controller; any other id returns false.
    /// </summary>
    public override bool handles(string which)
    {
        if (which == "trader1")
            return true;
        if (which == "trader_gen")
            return true;
        if (which == "trader_weap")
            return true;
        if (which == "trader_herbs")
            return true;
        return false;
    }

    /// <summary>
    /// The second field of each entry is the click id that handleMenuClick switches on; CloseTrade
    /// calls this again to restore the menu.
    /// </summary>
    public override void setMenu()
    {
        rmControl = new RadialMenu.Entry[] 
        {
			new RadialMenu.Entry("exithouse","leave","text_leavestore"),
			new RadialMenu.Entry("talk","talk","text_speak"),
			new RadialMenu.Entry("trade_buy","buy","text_buygoods"),
			new RadialMenu.Entry("trade_sell","sell","text_sellgoods"),
		};
    }

    private void setMenuBuySell()
    {
        btStartBarter.targetLabel.text = LanveLio.Loca(tradewindowBuy ? "text_buygoods" : "text_sellgoods").ToUpper();
    }

    /// <summary>
    /// Runs base setup, then loads the building state before creating TraderTools, because the
    /// tools take their mood from bs.val1.
    /// </summary>
    public override void initController()
    {
        base.initController();

        ts = GlobalSettings.trader;

        bs = GetBuildingState();
        // A val1 of -1 marks a trader never visited, so a mood is rolled once and stored with the
        // current time.
        if (bs.val1 == -1)
        {
            bs.val1 = PRIVIVAN.Dice.roll(6, 0, 1);
            bs.time = MCP.cTime;
        }

        tt = new TraderTools(itemParent, itemPrefab, pages);
        tt.TraderMood = bs.val1;

        // Stock is rolled again only when none is stored or the stored expiry has passed;
        // otherwise the saved set is used, so a visit before expiry shows the same goods.
        if (bs.items == null || bs.expires == null || bs.expires < MCP.cTime)
        {
            // gib dem Trader Items entsprechend seines Types
            td.items.rollChanceAndPrice(1f, 1f);
            // The expiry is derived from the current time's day value plus one day.
            bs.items = new ItemSet(td.items);
            bs.expires = new DSATime(MCP.cTime.dateFractionLong * DSATime.oneDay + DSATime.oneDay);
        }
        else
        {
            td.items = bs.items;
        }

        //persistently fix TraderMood if the trader has finally calmed down
        if (IsInOffendedMood && bs.BanTimeEnd > float.Epsilon && MCP.cp.currentTime > bs.BanTimeEnd)
        {
            tt.TraderMood = ts.banMoodThreshold / 2;
            bs.val1 = tt.TraderMood;
            Debug.Log("Resetting tradermood after offended mood time has run out. TraderMood = " + tt.TraderMood);
        }

        // Registers this controller as the window's ctgt so the window's controls reach it.
        tradeWindow.GetComponent<TraderWindow>().ctgt = this;

        debugInfo = "Trader mood " + bs.val1.ToString();

        Debug.Log("initController() - tradermood = " + tt.TraderMood);
    }

    /// <summary>
    /// Without useTimelimit the delta always applies. With it, the change applies only when more
    /// than bonusBuyTimeInterval hours have passed since bs.val3, e.g. with 24 a second call 10
    /// hours later is ignored, and val3 is stamped only on such a change.
    /// </summary>
    private void modifyTraderMood(int delta, bool useTimelimit = false)
    {
        if (!useTimelimit || MCP.currentTime - ts.bonusBuyTimeInterval * PRIVIVAN.Model.DSATime.oneHour > bs.val3)
        {
            bs.val1 += delta;
            bs.val1 = Mathf.Clamp(bs.val1, 1, 10);// [1:schlecht, 10:gut gelaunt]
            tt.TraderMood = bs.val1;
            if (useTimelimit)  // only update timestamp in certain cases
                bs.val3 = MCP.currentTime;
        }
        else
        {
            if(useTimelimit)
                Debug.Log("using timelimit, and " + MCP.currentTime + " - " + ts.bonusBuyTimeInterval * PRIVIVAN.Model.DSATime.oneHour + " <= " + bs.val3);
        } 
        debugInfo = "Trader mood " + bs.val1.ToString();
    }

    /// <summary>
    /// Resets the attempt counter so ts.maxBarterRetry counts from zero for a new haggling round.
    /// </summary>
    public void initiateBarter()
    {
        tt.barterCount = 0;
        startBarter();
    }

    #endregion
    #region Handlemessage
    public override void handleMenuClick(string clickid)
    {
        switch (clickid)
        {
            case "talk":
                StartDialog();
                break;
            case "buy":
                OpenBuy();
                break;
            case "sell":
                OpenSell();
                break;
            case "leave":
                // While the trade window is open, leave only closes the window; a second leave
                // exits the house.
                if (tradewindowOpen)
                    CloseTrade();
                else
                    Leave();
                break;
            default:
                base.handleMenuClick(clickid);
                break;
        }
    }

    /// <summary>
    /// Undoes what the open methods set: drag unlock for sell mode, and the multi-character or
    /// single-character highlight that the current mode used; it also hides the window and restores
    /// the radial menu.
    /// </summary>
    public virtual void CloseTrade()
    {
        DDCharacters.lockDrag = false;
        if (tradewindowBuy)
        {
            MCP.HighlightMultiCharacter(null);
        }
        else
        {
            MCP.HighlightCharacter(null);
        }
        NGUITools.SetActive(tradeWindow.gameObject, false);
        setMenu();
        tradewindowOpen = false;
    }

    public void fillTraderItems()
    {
        // Sorting first keeps the listing in a fixed order before TraderTools lays it out on
        // pages.
        td.items.sort();
        tt.fillItems(td.items, this, false);
    }

    public override void Open(UnityEngine.GameObject scene)
    {
        music = "trade";
        base.Open(scene);
    }

    public void fillPartyItems()
    {
        salesset = MCP.cp.ap.getInventoryForSale(td);
        tt.fillItems(salesset, this, false);
    }

    /// <summary>
    /// maxBarter starts at 50 and is the highest haggling percentage the trader still considers;
    /// barterCallback lowers it after each counter-offer. The mode flags are set first because
    /// setMenuBuySell and resetCart read tradewindowBuy.
    /// </summary>
    public void OpenBuy()
    {
        tt.lastBarter = 0;
        tt.maxBarter = 50;
        tradewindowBuy = true;
        tradewindowOpen = true;
        setMenuBuySell();
        NGUITools.SetActive(tradeWindow.gameObject, true);
        fillTraderItems();
        updateBartererImage();
        resetCart();
    }

    public void OpenSell()
    {
        // Character dragging stays locked while selling until CloseTrade releases it.
        DDCharacters.lockDrag = true;
        tt.lastBarter = 0;
        tt.maxBarter = 50;
        tradewindowBuy = false;
        tradewindowOpen = true;
        setMenuBuySell();
        NGUITools.SetActive(tradeWindow.gameObject, true);
        fillPartyItems();
        updateBartererImage();
        resetCart();
    }

    public void updateBartererImage()
    {
        // tt.currentBarterer indexes the party's character list, the same index barterCallback
        // uses for the skill roll.
        textureBarterer.mainTexture = MCP.cp.ap.character[tt.currentBarterer].charpicTex;
    }

    public void resetCart()
    {
        // A new empty cart; updateCart at the end brings the totals to zero and so disables
        // haggling until something is added.
        cart = new ItemSet();

        LanveLio loca = LanveLio.instance;

        labelAction.text = loca.Get(tradewindowBuy ? "text_traderbuyfrom" : "text_tradersellto");

        string trinfo = "text_tradermix";
        // The type label falls back to the mixed-goods text for any td.type other than the two
        // shown.
        if (td.type == "kraeuter")
            trinfo = "text_traderherb";
        else if (td.type == "waffen")
            trinfo = "text_traderweap";

        labelType.text = loca.Get(trinfo).ToUpper();
        labelTradername.text = td.name;
        labelItem.text = String.Empty;
        labelPrice.text = String.Empty;
        labelWeight.text = String.Empty;

        labelWealth.text = LanveLio.LocaPrice(MCP.cp.ap.totalWealth);
        // The credit line is shown only for a positive credit.
        if (bs.val2 > 0) //gibt es ein Guthaben?
            capCredit.text = LanveLio.Loca("text_tradercredit", LanveLio.LocaPrice(bs.val2));
        else
            capCredit.text = string.Empty;

        // The item detail and count panel stay hidden until ItemClicked shows them.
        textureCurrentItem.gameObject.SetActive(false);
        NGUITools.SetActive(panelCount.gameObject, false);
        updateCart();

        //validator muss vorhanden sein, wenn die Mengenanzeige aktiviert ist
        try
        {
            // Each keystroke is checked by parsing the text it would produce; if parsing fails the
            // char is refused with '\0', e.g. "12" plus "a" is refused, as is a value beyond the
            // int range.
            numOfItems.validator = (currentText, nextChar) =>
            {
                try
                {
                    // Mengenanzeige soll NUR Zahlen annehmen!
                    Convert.ToInt32(currentText + nextChar);
                }
                catch (Exception)
                {
                    return '\0';
                }
                return nextChar;
            };
        }
        catch (Exception)
        {
        }
    }

    public void ItemClicked(ItemTradeView itv)
    {
        LanveLio loca = LanveLio.instance;

        // A copy of the previous entry is kept so a second click on the same item can be detected
        // after citem is replaced.
        ItemSet.ItemEntry oldItemEntry = null;
        if (citem != null)
        {
            oldItemEntry = new ItemSet.ItemEntry(citem.origitem);
        }
        citem = itv;
        Debug.Log("Current item is " + citem, itv);
        if (!textureCurrentItem.gameObject.activeSelf)
        {
            NGUITools.SetActive(panelCount.gameObject, true);
            textureCurrentItem.gameObject.SetActive(true);
        }
        textureCurrentItem.mainTexture = itv.item.image;
        labelItem.text = itv.item.name;
        labelPrice.text = loca.GetPrice(itv.price);
        labelWeight.text = loca.GetWeight(itv.item.baseitem.weight);
        numOfItems.text = itv.count.ToString();

        ItemSet.ItemEntry entry = itv.origitem;

        if (tradewindowBuy)
        {
            // When buying, party members are highlighted only for items with use restrictions,
            // namely those whose class can use the item; otherwise the highlight is cleared.
            if (!entry.item.baseitem.hascanuse)
            {
                MCP.HighlightMultiCharacter(null);
            }
            else
            {
                List<PlayerCharacter> cc = new List<PlayerCharacter>();
                foreach (PlayerCharacter pc in MCP.cp.active().character)
                {
                    if (entry.item.baseitem.canuse(pc.klasse))
                        cc.Add(pc);
                }
                MCP.HighlightMultiCharacter(cc.ToArray());
            }

            // Clicking the same item id again in buy mode acts like the BtMore button and adds one
            // to the cart.
            if (oldItemEntry != null && oldItemEntry.item.itemid == entry.item.itemid)
                changeItemCountBySender("BtMore");
        }
        else
        {
            // When selling, entry.originpc indexes the owning character in the active party, and
            // that character is highlighted.
            MCP.HighlightCharacter(MCP.cp.active().character[entry.originpc]);

            // A repeat click on the same owner and slot puts the whole stack, entry.ItemCount,
            // into the cart.
            if (oldItemEntry != null && oldItemEntry.originpc == entry.originpc && oldItemEntry.originslot == entry.originslot)
            {
                this.itemSetCount(entry.ItemCount);
            }
        }
    }

    /// <summary>
    /// Requires citem set by ItemClicked; the count replaces the cart entry at the entry's own
    /// price, so a count of 0 still passes through SetItemEntry, and settext false leaves the input
    /// field as typed.
    /// </summary>
    public void itemSetCount(int count, bool settext = true)
    {
        Debug.Log("current item is " + citem);
        citem.count = count;
        cart.SetItemEntry(citem.origitem, citem.count, citem.origitem.price);
        if (settext)
            numOfItems.text = citem.count.ToString();

        this.updateCart();
    }

    /// <summary>
    /// Empty or non-numeric text sets the count to 0 rather than failing.
    /// </summary>
    public void itemSetCountStr(string inputtext)
    {
        try
        {
            itemSetCount(Convert.ToInt32(inputtext));
        }
        catch (Exception)
        {
            itemSetCount(0);
        }
    }

    private void changeItemCountBySender(string sendername)
    {
        // Buying has no upper limit: BtMore adds one or starts at 1, and the other button lowers
        // the count but never below 0 and does nothing for an item absent from the cart.
        if (tradewindowBuy)
        {
            ItemSet.ItemEntry loitem = cart.GetItem(citem.item);
            if (sendername == "BtMore")
            {
                if (loitem.item != null)
                    itemSetCount(loitem.item.count + 1);
                else
                    itemSetCount(1);
            }
            else
            {
                if (loitem.item != null && loitem.item.count > 0)
                    itemSetCount(loitem.item.count - 1);
            }
        }
        else
        {
            // Selling is capped at the owned stack, e.g. owning 3 with 3 in the cart stays 3;
            // decreasing bottoms out at 0.
            ItemSet.ItemEntry oEntry = cart.GetItemEntry(citem.origitem);

            if (sendername == "BtMore")
            {
                int newCount = 1;

                if (oEntry.item != null)
                {
                    if (oEntry.item.count < citem.item.count)
                        newCount = oEntry.item.count + 1;
                    else
                        newCount = oEntry.item.count;
                }
                itemSetCount(newCount);
            }
            else
            {
                int newCount = 0;
                if (oEntry.item != null && oEntry.item.count > 0)
                    newCount = oEntry.item.count - 1;
                itemSetCount(newCount);
            }
        }
    }

    public void changeItemCount(UnityEngine.GameObject sender)
    {
        changeItemCountBySender(sender.name);
    }

    public void flipPage(UnityEngine.GameObject sender)
    {
        // Only the sender named BtNextPage pages forward; any other sender pages back.
        tt.flipPage(sender.name == "BtNextPage", pageCnt, ref currentPage);
    }

    public void changeBarterer(UnityEngine.GameObject sender)
    {
        // Only the sender named BtNext moves to the next character; any other sender moves back.
        tt.changeBarterer(sender.name == "BtNext");
        updateBartererImage();
    }

    /// <summary>
    /// Sums weight, slots and TotalPrice of every cart entry, e.g. totals of 30 and 45 give 75; a
    /// zero total disables menu button 0 and the barter button.
    /// </summary>
    public void updateCart()
    {
        LanveLio loca = LanveLio.instance;

        int cartWeightValue = 0;
        int cartCountValue = 0;
        storedCartPrice = 0;
        foreach (ItemSet.ItemEntry ie in cart.entry)
        {
            cartWeightValue += ie.item.weight;
            cartCountValue += ie.item.slots;
            storedCartPrice += ie.TotalPrice;
        }
        cartWeight.text = loca.GetWeight(cartWeightValue);
        cartPrice.text = loca.GetPrice(storedCartPrice);
        cartCount.text = String.Format(loca.Get("text_tradercartamount"), cartCountValue.ToString());
        MCP.disableMenuButton(0, storedCartPrice == 0);

        btStartBarter.isEnabled = (storedCartPrice == 0 ? false : true);
    }

    /// <summary>
    /// A null list yields 0; otherwise each entry's price is computed separately and the results
    /// are added.
    /// </summary>
    private int GetSalePrice(List<ItemSet.ItemEntry> itemEntries)
    {
        int sum = 0;
        if (itemEntries != null)
        {
            foreach (ItemSet.ItemEntry itemEntry in itemEntries)
            {
                sum += GetSalePrice(itemEntry);
            }
        }
        return sum;
    }

    private int GetSalePrice(ItemSet.ItemEntry itemEntry)
    {
        float sellpercent = td.GetSalePricePercent(itemEntry.item) ;
        // Rounded up per entry, e.g. a total of 33 at 0.5 gives 17.
        int entryValue = Mathf.CeilToInt(itemEntry.TotalPrice * sellpercent);
        return entryValue;
    }

    public void startBarter()
    {
        // Counted on every attempt, including retries started from the failure message, so
        // ts.maxBarterRetry bounds the attempts.
        tt.barterCount++;
        LanveLio loca = LanveLio.instance;
        string val = tradewindowBuy ? "_buy" : "_sell";
        int curPrice = this.storedCartPrice;
        string mas = string.Format(loca.Get("text_askbarter" + val), loca.GetPrice(curPrice));
        // Buying is refused when wealth plus credit is below half the price, e.g. price 100 with
        // wealth 30 and credit 10 gives 40, under 50.
        if (tradewindowBuy && MCP.cp.active().totalWealth + bs.val2 < curPrice * 0.5f)
        {
            Messagebox.show("text_notenoughmoney_short");
        }
        else
        {
            CraftyInputBox.Show(mas, 50, tt.lastBarter, barterCallback);
        }
    }

    /// <summary>
    /// val is the haggling percentage the player entered; cancelling does nothing. An accepted deal
    /// keeps ok true and goes on to payment.
    /// </summary>
    public void barterCallback(bool userClickedOK, int val)
    {
        Debug.Log("barterCallback: ts = " + ts);
        int curPrice = this.storedCartPrice;
        int baseBasketValue = curPrice;
        string suffix = tradewindowBuy ? "_buy" : "_sell";
        if (userClickedOK)
        {
            tt.lastBarter = val;
            bool ok = false;
            // No haggling accepts the full price; a basket at or above ts.noBarterMin still
            // changes the mood by ts.noBarterMod.
            if (val == 0)
            {
                Messagebox.show("text_nobarter");
                ok = true;
                if (curPrice >= ts.noBarterMin)
                    modifyTraderMood(ts.noBarterMod);
            }
            else if (val > tt.maxBarter)
            {
                modifyTraderMood(ts.maxBarterMod);
                CloseTrade();

                if(IsInOffendedMood)
                {
                    StoreBanTime();
                    Messagebox.show("text_failbarterend_blacksmith");
                    Leave();
                }
                else
                {
                    Messagebox.show("text_failbarterend" + suffix);
                }
            }
            else
            {
                // Lowering the limit to val - 1 forces each retry to ask for less.
                tt.maxBarter = val - 1;
                PlayerCharacter pc = MCP.cp.active().character[tt.currentBarterer];
                // Bigger demands and a higher mood make the roll harder, e.g. val 20 with mood 3
                // gives -8 - 6 = -14.
                int modifyvalue = Mathf.FloorToInt(val / -2.5f) - tt.TraderMood * 2;
                PRIVIVAN.Dice.SkillRoll sr = pc.checkSkill("ueberreden", modifyvalue);
                if (sr.isSuccess)
                {
                    if (tradewindowBuy)
                    {
                        // Buying lowers the price and selling raises it, e.g. 200 at 20 becomes
                        // 160 when buying or 240 when selling.
                        curPrice = Mathf.RoundToInt(curPrice * ((100f - val) / 100f));
                    }
                    else
                    {
                        curPrice = Mathf.RoundToInt(curPrice * ((100f + val) / 100f));
                    }
                    
                    ok = true;
                    Messagebox.show("text_okbarter" + suffix);
                    if (sr.res == PRIVIVAN.Dice.RollResult.criticalsuccess)
                        modifyTraderMood(ts.succBarterMod);
                }
                else if (sr.res == PRIVIVAN.Dice.RollResult.criticalfailure || tt.barterCount >= ts.maxBarterRetry)
                {
                    if (sr.res == PRIVIVAN.Dice.RollResult.criticalfailure)
                        modifyTraderMood(ts.critfailBarterMod);//kritischer Fehlschlag
                    else if (tt.barterCount >= ts.maxBarterRetry)
                        modifyTraderMood(ts.maxBarterRetryMod);

                    CloseTrade();

                    //persistent TraderMood update and check here 
                    if (IsInOffendedMood)
                    {
                        StoreBanTime();
                        Messagebox.show("text_failbarterend_blacksmith");
                        Leave();
                    }
                    else
                    {
                        Messagebox.show("text_failbarterend" + suffix);
                    }
                }
                else
                {
                    modifyTraderMood(ts.maxBarterRetryMod);
                    Messagebox.show("text_failbarter" + suffix, this.startBarter);
                }
            }

            if (ok)
            {
                // The sign makes buying a payment and selling an income for payTrade.
                if (payTrade(curPrice * (tradewindowBuy ? -1 : 1)))
                {
                    // The bargain statistic receives the absolute difference from the base price
                    // divided by 100, e.g. 200 to 160 passes 0.4.
                    var priceDiff = Mathf.Abs(baseBasketValue-curPrice);
                    MCP.mInst.StatsController.IncrementBargainDucats(priceDiff / 100.0f);
                    
                    // modifyInventory runs after CloseTrade because it still reads the cart and
                    // tradewindowBuy, which CloseTrade leaves unchanged.
                    CloseTrade();
                    modifyInventory(); // <--- Passt die Inventaranzeige je nachdem ob Spieler kauft oder verkauft
                }
            }
        }
    }

    private void StoreBanTime()
    {
        // initController compares the current time against this end to lift the offended mood
        // later.
        bs.BanTimeEnd = MCP.cp.currentTime + DSATime.GetHoursAsTimeStamp(ts.banDuration);
    }

    private void modifyInventory()
    {
        if (tradewindowBuy)
        {//Der Spieler kauft  Trader verkauft
            // Bought items are handed over as loot from the cart.
            LootController.show(cart, true);
        }
        else
        {//der Spieler verkauft an den Trader
            PartyPart pp = MCP.cp.active();
            foreach (ItemSet.ItemEntry ihier in cart.entry)
            {
                // Sold items are removed from the character recorded in each entry's originpc.
                PlayerCharacter pc = pp.character[ihier.originpc];
                pc.removeItemFromInventory(ihier);
            }
        }
    }

    /// <summary>
    /// Payments use stored credit first: credit 30 against -100 leaves -70 to pay and no credit,
    /// while credit 50 against -20 leaves credit 30 and no wealth change. Income never changes the
    /// credit. The new credit is stored only after changeWealth succeeds, so an RPGException leaves
    /// it as it was and returns false.
    /// </summary>
    private bool payTrade(int amount)
    {
        try
        {
            // handle debts
            var newCredit = bs.val2;
            if (bs.val2 > 0 && amount < 0)
            {
                if (-amount > bs.val2)
                {
                    amount += bs.val2;
                    newCredit = 0;
                }
                else
                {
                    newCredit += amount;
                    amount = 0;
                }
            }

            if (amount != 0) //don't trigger moneysound if nothing has been changed
                MCP.cp.ap.changeWealth(amount);
            bs.val2 = newCredit;
            return true;
        }
        catch (PRIVIVAN.Model.RPGException e)
        {
            Messagebox.show(e.Message);
            return false;
        }
    }

    private void StartDialog()
    {
        //Konversation vorbereiten.
        RandomDialog rd = new RandomDialog(td.type, MCP.cp, delegate(string act)
        {
            if (act == "bonusbuy")
            {
                modifyTraderMood(ts.bonusBuyMod, true);
            }
            if (act == "buy" || act == "bonusbuy")
                this.OpenBuy();
        });
        string speech;
        // The tips topic follows td.type, with the mixed topic for any other type.
        switch (td.type)
        {
            case "kraeuter":
                speech = "tipskraeuter";
                break;
            case "waffen":
                speech = "tipswaffen";
                break;
            default:
                speech = "tipsgemischt";
                break;
        }
        rd.start(myname, speech);
    }

    public void setPageCount(int cnt)
    {
        // A new page count always starts at the first page.
        this.pageCnt = cnt;
        this.currentPage = 1;
    }

    public void OnInputChanged(UIInput sender)
    {
        // Reacts only to the count field, so other inputs in the window do not touch the cart.
        if (sender == numOfItems)
        {
            this.itemSetCountStr(sender.text);
        }
    }
#endregion
}

/// <summary>
/// Market-stall variant that stays in the current scene. When specialtrader is set it trades from
/// empty data and a fresh, unsaved state, and runs jscallback when the trade closes.
/// </summary>
public class TraderMarketplace : Trader
{
    public string specialtrader = String.Empty;
    public string jscallback = string.Empty;

    /// <summary>
    /// Write-only shortcut into td.sellmultiplier, so td must already exist.
    /// </summary>
    public float tdata_sellmult
    {
        set
        {
            td.sellmultiplier = value;
        }
    }

    public override bool needsSubscene
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Market stalls skip the normal leaving sequence and finalize at once.
    /// </summary>
    public override void Leave()
    {
        LeaveNow();
    }

    /// <summary>
    /// A specialtrader key is localized as the name; otherwise the stall's trigger type picks the
    /// name, with mixed goods as fallback.
    /// </summary>
    protected override string myname
    {
        get
        {
            LanveLio loca = LanveLio.instance;
            if (specialtrader != String.Empty)
                return loca.Get(specialtrader);
            switch (bd.triggertyp)
            {
                case PRIVIVAN.TriggerType.marktplatz_kraeuter:
                    return loca.Get("text_marketherb");
                case PRIVIVAN.TriggerType.marktplatz_waffen:
                    return loca.Get("text_marketweap");
                default:
                    return loca.Get("text_marketmix");
            }
        }
    }

    public override void CloseTrade()
    {
        base.CloseTrade();
        // The engine callback runs only for special traders that have a callback set.
        if(specialtrader != String.Empty && jscallback != String.Empty)
        {
            MCP.mInst.currentLocation.enginecall(jscallback);
        }
    }

    public override bool handles(string which)
    {
        if (which == "hexmarket")
            return true;
        if (which == "hexmarket_w")
            return true;
        if (which == "hexmarket_h")
            return true;
        return false;
    }

    public override string getLocationCap()
    {
        // A special trader's caption is the raw specialtrader string, not the localized name used
        // by myname.
        if (specialtrader == String.Empty)
        {
            LanveLio loca = LanveLio.instance;
            string desc = loca.Get("text_insidelocation");

            string name = myname;
            string location = MCP.mInst.currentLocation.displayname;

            return String.Format(desc, name, location);
        }
        return specialtrader;
    }

    public override UnityEngine.GameObject house
    {
        // Replaces the base setter entirely and clears specialtrader, so a special trader must be
        // configured after the house is assigned; td comes from the trigger type instead of a town
        // trader index.
        set
        {
            Debug.Log("Setting House of TraderMarketplace to " + value.transform.position, value);
            specialtrader = String.Empty;
            bd = value.GetComponent<BuildingData>();
            if (bd == null)
                throw new MissingComponentException("HouseController needs Component BuildingData attached");
            td = TraderData.getMarket(bd.triggertyp);
        }
    }

    public override void leaveFinalize()
    {
        base.leaveFinalize();
        // Exceptions are swallowed, so a missing depth-of-field component does not stop leaving.
        try
        {
            DepthOfFieldScatter dof = MCP.mInst.partycam.GetComponent<DepthOfFieldScatter>();
            dof.enabled = false;
        }
        catch (Exception)
        {
        }
    }

    public override void LeaveNow()
    {
        this.leaveFinalize();
    }

    protected override void EnterFinalize()
    {
        base.EnterFinalize();
        ShowRadialMenu();
    }

    /// <summary>
    /// Does not call base.Open: it locks scene movement, plays trade ambience, enables depth of
    /// field only at quality level 4 or higher, and runs enter preparation and finalization
    /// directly.
    /// </summary>
    public override void Open(UnityEngine.GameObject scene)
    {
        MCP.lockMovementScene = true;
        MusicControl.PlayAmbient("trade");
        try
        {
            DepthOfFieldScatter dof = MCP.mInst.partycam.GetComponent<DepthOfFieldScatter>();
            dof.enabled = UnityEngine.QualitySettings.GetQualityLevel() >= 4;
        }
        catch (Exception)
        {
        }
        
        enterPrepare();
        EnterFinalize();
    }

    /// <summary>
    /// A regular stall keeps its state under the location's intname and a per-stall id built from
    /// bd.ut1, so each stall keeps its own mood and stock; a val1 of 0 marks a mood not yet rolled.
    /// </summary>
    public override void initController()
    {
        if(specialtrader == String.Empty)
        {
            base.initController();

            ts = GlobalSettings.trader;
            string iname = MCP.mInst.currentLocation.intname;
            string pid = string.Format("marketplace_{0}", bd.ut1);
            
            bs = MCP.cp.getBuildingState(iname, pid);
            if (bs.val1 == 0)
            {
                bs.val1 = PRIVIVAN.Dice.roll(6,0,1);
            }

            tt = new TraderTools(itemParent, itemPrefab, pages);
            tt.TraderMood = bs.val1;

            if (bs.items == null || bs.expires == null || bs.expires < MCP.cTime)
            {
                // Stall stock is rolled within the configured market price range instead of the
                // fixed 1,1 used by town traders.
                td.items.rollChanceAndPrice(ts.marketPriceMin, ts.marketPriceMax);
                bs.items = new ItemSet(td.items);
                bs.expires = new DSATime(MCP.cTime.dateFractionLong * DSATime.oneDay + DSATime.oneDay);
            }
            else
            {
                td.items = bs.items;
            }

            // A sold-out stall shows a message and leaves, returning before the window's ctgt is
            // set.
            if(td.items.entry.Count == 0)
            {
                Messagebox.show("text_marketsoldout");
                Leave();
                return;
            }
        }
        else
        {
            // Special traders get a new state and empty trader data each time, so nothing about
            // them is saved.
            ts = GlobalSettings.trader;
            bs = new BuildingState();
            bs.val1 = PRIVIVAN.Dice.roll(6,0,1);
            tt = new TraderTools(itemParent, itemPrefab, pages);
            tt.TraderMood = bs.val1;
            td = new TraderData();
        }

        tradeWindow.GetComponent<TraderWindow>().ctgt = this;
    }

    /// <summary>
    /// Market stalls place no inhabitant and always report false.
    /// </summary>
    protected override bool SetInitialInhabitant(InhabitantType inhabitantType = InhabitantType.random, string code = "")
    {
        return false;
    }
}
