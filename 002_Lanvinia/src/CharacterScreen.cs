/*
 * Shows a player character's sheet in a window, spreads its values over tab pages, and mirrors the
 * character's inventory as draggable item objects placed under named slot containers. Start builds
 * the lookup from slot name to container, and syncInventory, which rebuilds all item objects,
 * depends on it. When an item is dropped, UpdateItemPosition sends it to one of three handlers: a
 * transfer to another character, an exchange with ContainerItemWindow, or a move or stack within
 * the character's own slots. Each handler returns an UpdateItemReturn telling the caller what to
 * do with the dragged object. When a stack must be split, the handler returns noaction and a count
 * dialog's callback finishes the work. While a levelup is executing, changing or cycling the
 * character and closing through closeCharScreen are blocked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PRIVIVAN.Model;
using UnityEngine;

public class CharacterScreen : WindowControl
{
    /// <summary>
    /// Index 0 is the inventory panel, which activateTab shows for tabs 1 to 3. Each later index i
    /// is a page panel paired with tabpage[i - 1].
    /// </summary>
    public UIPanel[] tabs;
    public CharScreenHeader header;
    public CharScreenBasevals basevals;
    public CharScreenFightvals fightvals;
    public CharScreenSkills skills;
    public CharScreenSpells spells;
    public CharScreenStatusvals stats;
    public GameObject ItemPrefab;
    public UICraftyImageButton[] tabButtons;
    /// <summary>
    /// Filled on the first ShowCharacter in the order basevals, fightvals, stats, skills, spells,
    /// so tab 5 is the spells page that canDoMagic gates.
    /// </summary>
    protected CharScreenPage[] tabpage;
    public UISlider pbLoad;
    public UIFilledSprite fgLoad;
    public UISlider pbBP;
    public UILabel lblWeight;
    public UILabel lblMovement;
    public UILabel lblWealth;
    public GameObject closeButton;
    /// <summary>
    /// The three colours tint fgLoad in syncLoadBars: BP of 7 or more is good, 5 or 6 is default,
    /// and anything lower is bad.
    /// </summary>
    public Color defaultProgress = new Color(0.8078431f, 0.7450981f, 0.682353f);
    public Color goodProgress = new Color(0.2078431f, 0.4627451f, 0.1294118f);
    public Color badProgress = new Color(0.772549f, 0.2156863f, 0.2156863f);
    public static CharacterScreen mInst;
    private CharScreenLevelup levelup;
    private int activeTab = 0;
    private PlayerCharacter pc;
    private static readonly Logger log = new Logger(typeof(CharacterScreen));
    /// <summary>
    /// Maps a slot name to its drop container, with a leading "et_" removed so keys match
    /// pc.inventory keys. Dictionary.Add throws if two containers end up with the same key.
    /// </summary>
    private Dictionary<string, CraftyDDContainer> iconts;

    public bool inLevelupMode
    {
        // False when no CharScreenLevelup component was found as well as when one exists but is
        // not executing.
        get { return levelup != null && levelup.executing; }
    }

    public CharScreenPage[] pubTabpage { get { return tabpage; } }

    /// <summary>
    /// The setter runs SetPlayerCharacter, so the levelup guard and the full refresh apply to every
    /// assignment.
    /// </summary>
    public PlayerCharacter playerChar
    {
        get
        {
            return pc;
        }
        set
        {
            SetPlayerCharacter(value);
        }
    }

    /// <summary>
    /// Unity calls this, and syncInventory also calls it when iconts is still null. The null check
    /// keeps the lookup from being rebuilt, but mInst and levelup are reassigned on every call.
    /// </summary>
    void Start()
    {
        mInst = this;
        this.levelup = this.GetComponent<CharScreenLevelup>();

        if (iconts == null)
        {
            // Passing true includes containers on inactive tabs, so slots on a hidden inventory
            // panel are still found.
            CraftyDDContainer[] cc = this.window.GetComponentsInChildren<CraftyDDContainer>(true);
            iconts = new Dictionary<string, CraftyDDContainer>(cc.Length);
            foreach (CraftyDDContainer c in cc)
            {
                // For example, "et_head" is stored under "head", while a name without the prefix
                // is stored unchanged.
                if (c.gameObject.name.Substring(0, 3).Equals("et_"))
                {
                    iconts.Add(c.gameObject.name.Substring(3), c);
                }
                else
                {
                    iconts.Add(c.gameObject.name, c);
                }
            }
        }
    }

    /// <summary>
    /// Valid tabs run from 1 to tabs.Length - 1; 0 is refused because that index is the inventory
    /// panel, not a page. Tab 5 is refused for characters that cannot do magic. For example, which
    /// = 2 keeps the inventory panel visible, shows tabs[2], marks only tabpage[1] (fightvals)
    /// current and refreshes it. which = 4 hides the inventory and shows the skills page.
    /// </summary>
    public void activateTab(int which, GameObject sender = null)
    {
        if (which < 1 || which >= this.tabs.Length)
            return;
        if (pc != null && !pc.canDoMagic && which == 5)
            return;

        activeTab = which;
        // Any skill or spell selection is cleared on every tab switch, even when the same tab is
        // chosen again.
        this.skills.setCurrentSkill(null);
        this.spells.setCurrentSpell(null);
        NGUITools.SetActive(this.header.gameObject, true);

        // The inventory panel is toggled only when its state actually changes.
        if (this.tabs[0].gameObject.activeSelf != (which <= 3))
            NGUITools.SetActive(this.tabs[0].gameObject, which <= 3);

        for (int i = 1; i < this.tabs.Length; i++)
        {
            NGUITools.SetActive(this.tabs[i].gameObject, which == i);
            this.tabpage[i - 1].isCurrent = which == i;
        }
        this.tabpage[which - 1].updatePC();

        // Buttons are matched by the name "chartab_N", the same scheme that tabClick parses.
        foreach (UICraftyImageButton btn in tabButtons)
        {
            btn.isDown = (btn.name == "chartab_" + which);
        }

        if (this.inLevelupMode)
        {
            levelup.OnTabChanged(activeTab);
        }
    }

    /// <summary>
    /// When the window is hidden, this opens it on tab 1 with no spell selected. When it is already
    /// visible, only the character changes and the current tab stays.
    /// </summary>
    public void ShowCharacter(PlayerCharacter playerchar)
    {
        if (!this.visible)
        {
            if (tabpage == null)
            {
                tabpage = new CharScreenPage[] { basevals, fightvals, stats, skills, spells };
            }
            showWindow();
            activateTab(1, null);
            spells.setCurrentSpell(null);
        }
        this.SetPlayerCharacter(playerchar);
        DDCharacters.updateCharacterView();
    }

    /// <summary>
    /// During a levelup, a different character is ignored, while the same character is still
    /// refreshed. syncInventory also refreshes the load bars. The spells tab button follows
    /// canDoMagic, and if the spells tab is open for a character without magic the view falls back
    /// to tab 4.
    /// </summary>
    public void SetPlayerCharacter(PlayerCharacter playerchar)
    {
        if (this.inLevelupMode && playerchar != this.pc)
            return;

        this.pc = playerchar;
        updateCharData();
        syncInventory();
        enableTab("chartab_5", pc.canDoMagic);
        if (!pc.canDoMagic && this.activeTab == 5)
        {
            activateTab(4);
        }
    }

    /// <summary>
    /// Only the first button with a matching name is changed.
    /// </summary>
    public void enableTab(string name, bool enabled)
    {
        foreach (UICraftyImageButton btn in tabButtons)
        {
            if (btn.name == name)
            {
                btn.isEnabled = enabled;
                break;
            }
        }
    }

    /// <summary>
    /// Rebuilds every item object from the model: all CraftyDDItem objects under the window are
    /// destroyed, then one object is created for each non-null inventory entry and parented under
    /// its slot's container.
    /// </summary>
    public void syncInventory()
    {
        if (iconts == null)
            Start();

        UIPanel inv = this.tabs[0];
        CraftyDDItem[] cd = this.window.GetComponentsInChildren<CraftyDDItem>(true);
        for (int i = 0; i < cd.Length; i++)
        {
            GameObject.Destroy(cd[i].gameObject);
        }
        SerializableStringDictionary<Item> items = this.pc.inventory;

        foreach (string pos in items.Keys)
        {
            if (items[pos] != null)
            {
                try
                {
                    GameObject icont = (GameObject)GameObject.Instantiate(this.ItemPrefab);
                    icont.name = "item_" + items[pos].itemid;
                    CraftyDDItem ddit = icont.GetComponent<CraftyDDItem>();

                    // A slot with no container raises KeyNotFoundException. This is caught below,
                    // the slot is logged, and the loop goes on with the next slot.
                    icont.transform.parent = iconts[pos].gameObject.transform;
                    icont.transform.localPosition = new Vector3(0, 0, -3);
                    // Keys without "inventory" are equipment slots, so their icons are drawn at
                    // 1.33 scale; backpack slots use 1.
                    if (!pos.Contains("inventory"))
                    {
                        icont.transform.localScale = new Vector3(1.33f, 1.33f, 1f);
                    }
                    else
                    {
                        icont.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                    ddit.cs = this;
                    Item invitem = items[pos];
                    // The entry records the item, the owning character's id and the slot, so a
                    // later drag knows its origin.
                    PRIVIVAN.Model.ItemSet.ItemEntry invit = new PRIVIVAN.Model.ItemSet.ItemEntry();
                    ddit.itm = invitem;
                    invit.item = items[pos];
                    invit.originpc = pc.id;
                    invit.originslot = pos;
                    ddit.ie = invit;
                    ddit.ddReceiverparent = inv.gameObject;

                    ddit.updateItem();

                    // The cursed-item achievement is requested for itemid 196 or 198 in an
                    // equipment slot. This runs on every sync, not only when the item is first
                    // equipped.
                    if (!pos.Contains("inventory"))
                    {
                        if (items[pos].itemid == 196 || items[pos].itemid == 198)
                        {
                            MCP.mInst.StatsController.SetAchievementUnlocked("ACH_CURSED_ITEM");
                        }
                    }
                }
                catch (KeyNotFoundException)
                {
                    Debug.LogError("Slot " + pos + " not found in iconts array");
                }
            }
        }

        syncLoadBars();

    }

    /// <summary>
    /// Weight is recalculated first so invweight is current before the labels and bars are set. For
    /// example, BP 6 gives the default colour and pbBP = 6 / 8 = 0.75, and invweight 30 with
    /// maxCarryWeight 40 gives pbLoad = 0.75.
    /// </summary>
    private void syncLoadBars()
    {
        this.pc.updateInventoryWeight();
        this.lblMovement.text = pc.attr("BP", false).ToString();
        this.lblWeight.text = LanveLio.instance.GetWeight(pc.invweight, true);
        this.lblWealth.text = LanveLio.LocaPrice(pc.attr("Geld", false), false, "\n");
        if (pc.attr("BP", false) >= 7)
        {
            this.fgLoad.color = this.goodProgress;
        }
        else if (pc.attr("BP", false) >= 5)
        {
            this.fgLoad.color = this.defaultProgress;
        }
        else
        {
            this.fgLoad.color = this.badProgress;
        }
        this.pbLoad.sliderValue = pc.invweight / (float)pc.maxCarryWeight;
        this.pbBP.sliderValue = pc.attr("BP", false) / 8f;
    }

    /// <summary>
    /// Passes pc to the header, every page and the levelup component, then checks two attribute
    /// thresholds for achievements. These checks run on every refresh.
    /// </summary>
    public void updateCharData()
    {
        this.header.setChara(pc);
        this.basevals.setChara(pc);
        this.fightvals.setChara(pc);
        this.skills.setChara(pc);
        this.spells.setChara(pc);
        this.stats.setChara(pc);

        if (pc.attr("RS", false) >= 10)
            MCP.mInst.StatsController.SetAchievementUnlocked("ACH_ARMOR_10");
        if (pc.attr("KK", false) >= 20)
            MCP.mInst.StatsController.SetAchievementUnlocked("ACH_STRENGTH_20");

        this.levelup.setChara(pc);
    }

    /// <summary>
    /// A delay of exactly 0 refreshes synchronously. Any other value waits that many seconds in a
    /// coroutine, so the refresh happens only while this component can run coroutines.
    /// </summary>
    public void UpdateAll(float delay = 0f)
    {
        if (delay == 0f)
        {
            UpdateAllNow();
        }
        else
        {
            StartCoroutine(UpdateAllDelayed(delay));
        }
    }

    private IEnumerator UpdateAllDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        UpdateAllNow();
    }

    /// <summary>
    /// The inventory is rebuilt before character data, so pages see the current equipment. The
    /// character list view and the dungeon light are refreshed last.
    /// </summary>
    private void UpdateAllNow()
    {
        syncInventory();
        updateCharData();
        syncLoadBars();
        DDCharacters.updateCharacterView();
        DungeonLightControl.updateDungeonLight();
    }

    /// <summary>
    /// Only the "maxcarryweight" message produces feedback; any other RPGException message is
    /// dropped here. The text uses the target's short name, a pronoun key chosen by gender
    /// (Gender.w selects "female"), and the target's maxCarryWeight.
    /// </summary>
    private void HandleAddinventoryException(RPGException e, PlayerCharacter tgt, Item i)
    {
        if (e.Message == "maxcarryweight")
        {
            Messagebox.show(LanveLio.Loca("chartext_maxcarryweight", tgt.shortname,
                LanveLio.Loca("text_pp4_" + (tgt.geschlecht == Gender.w ? "female" : "male")),
                (tgt.maxCarryWeight)));
        }
    }

    /// <summary>
    /// How this class uses each value: movenormal leaves the item where it was dropped, and
    /// moveback sends it back. delete is returned when a whole single item left the slot. noaction
    /// is returned either when nothing happened or when a count dialog's callback will move, update
    /// or destroy the dragged object itself.
    /// </summary>
    public enum UpdateItemReturn
    {
        movenormal,
        moveback,
        delete,
        noaction
    }

    /// <summary>
    /// Gives an item to the character behind a CraftyDDCharacter drop target. It refuses during
    /// battle, when the target is missing or has no free slots, and when both characters are not in
    /// the same part of the party; an empty source slot returns noaction. A single item is added to
    /// the target before it is removed from pc, so if the add fails the source keeps it and the
    /// drag moves back.
    /// </summary>
    public UpdateItemReturn UpdateItemPositionCharacter(CraftyDDContainer oldcont, CraftyDDContainer newcont, CraftyDDItem obj)
    {
        UpdateItemReturn move = UpdateItemReturn.noaction;
        string oldpos = oldcont.name;
        if (oldpos.Substring(0, 3) == "et_") oldpos = oldpos.Substring(3);
        Item i = pc.inventory[oldpos];
        if (MCP.cp.inBattle)
        {
            Messagebox.show(LanveLio.Loca("text_notransferinbattle"));
            return UpdateItemReturn.moveback;
        }
        if (i == null)
            return UpdateItemReturn.noaction;
        var itemRcvr = newcont as CraftyDDCharacter;
        PlayerCharacter tgt = itemRcvr.cv.basechar;
        if (tgt == null)
            return UpdateItemReturn.moveback;
        if (tgt.freeInvSlots == 0)
        {
            Messagebox.show(LanveLio.Loca("text_inventoryfull", tgt.shortname));
            return UpdateItemReturn.moveback;
        }
        if (MCP.cp.getPartypartForCharacter(pc) != MCP.cp.getPartypartForCharacter(tgt))
        {
            Messagebox.show(LanveLio.Loca("text_differentparties", pc.shortname, tgt.shortname));
            return UpdateItemReturn.moveback;
        }

        PRIVIVAN.Model.ItemSet.ItemEntry ie = new PRIVIVAN.Model.ItemSet.ItemEntry();
        ie.originslot = oldpos;
        // ie holds a copy, so changing ie.item.count in the callback does not alter the item still
        // in pc's inventory.
        ie.item = new Item(i);
        if (i.count == 1)
        {
            try
            {
                tgt.addToInventory(new Item(i));
            }
            catch (RPGException e)
            {
                HandleAddinventoryException(e, tgt, i);
                return UpdateItemReturn.moveback;
            }
            pc.removeItemFromInventory(ie);
            move = UpdateItemReturn.delete;
            UpdateAll();
        }
        else
        {
            // For example, with a stack of 5 and val = 2, the target receives a new item of count
            // 2, pc loses 2, and the dragged object is updated to show the rest. With val = 5 the
            // stack is complete and the dragged object is destroyed.
            CraftyInputBox.Show("text_askstackable", 0, i.count, 1, i.count, (bool success, int val) =>
                {
                    if (!success || val == 0)
                    {
                        obj.moveItem();
                    }
                    else if (success)
                    {
                        // This is computed before removal, while i still has its full count.
                        bool completeItem = (i.count == val);

                        Item itm = new Item(ie.item);
                        itm.count = val;
                        ie.item.count = val;
                        try
                        {
                            tgt.addToInventory(itm);
                            pc.removeItemFromInventory(ie);
                            if (completeItem)
                            {
                                GameObject.Destroy(obj.gameObject);
                            }
                            else
                            {
                                obj.updateItem();
                            }
                        }
                        catch (RPGException ex)
                        {
                            HandleAddinventoryException(ex, tgt, i);
                            obj.moveItem();
                        }
                        UpdateAll(0);
                    }
                });
            // The dialog runs asynchronously, so the caller gets noaction now and the callback
            // settles obj later.
            return UpdateItemReturn.noaction;
        }
        // Only the single-item path reaches this point; the stack path has already returned.
        updateCharData();
        return move;
    }

    /// <summary>
    /// Moves an item between pc's own slots. A stack merge is tried before a plain move or swap. In
    /// battle, a non-empty error key from checkInventoryMove blocks the change and sends the item
    /// back. Restriction exceptions show a warning and send it back, but an unrecognised
    /// RPGException only warns and leaves move as movenormal.
    /// </summary>
    private UpdateItemReturn UpdateItemPositionInternal(CraftyDDContainer oldcont, CraftyDDContainer newcont, CraftyDDItem obj)
    {
        UpdateItemReturn move = UpdateItemReturn.movenormal;
        string oldposori = oldcont.name;
        string newposori = newcont.name;

        string oldpos = oldposori;
        string newpos = newposori;
        if (oldposori.Substring(0, 3).Equals("et_"))
            oldpos = oldposori.Substring(3);
        if (newposori.Substring(0, 3).Equals("et_"))
            newpos = newposori.Substring(3);

        log.DebugJG("oldpos = " + oldposori + ", newpos = " + newposori);

        bool battleok = true;
        bool moved = false;

        if (MCP.cp.inBattle)
        {
            String error = MCP.cp.bs.checkInventoryMove(pc, oldpos, newpos);
            if (!String.IsNullOrEmpty(error))
            {
                Messagebox.show(LanveLio.Loca(error, pc.shortname));
                battleok = false;
                move = UpdateItemReturn.moveback;
            }
        }

        try
        {
            if (battleok && pc.checkStack(newpos, oldpos))
            {
                log.DebugJG("pc.checkStack == true");
                // stackItems returns what did not fit. For example, a remainder of 3 leaves that
                // many in the source slot, so the source object is refreshed and the drag moves
                // back. A remainder of 0 means the dragged object is no longer needed.
                int remain = pc.stackItems(newpos, oldpos);
                if (remain > 0)
                {
                    move = UpdateItemReturn.moveback;
                    CraftyDDItem target = iconts[oldpos].GetComponentInChildren<CraftyDDItem>();
                    target.updateItem();
                }
                else
                {
                    move = UpdateItemReturn.delete;
                }
            }
            else if (battleok && pc.moveInventoryItem(oldpos, newpos))
            {
                log.DebugJG("pc.moveInventoryItem == true");
                // After a successful move, the object found under the target container is moved to
                // the source container, so a swap in the model is matched on screen.
                CraftyDDItem target = iconts[newpos].GetComponentInChildren<CraftyDDItem>();
                target.switchParent(iconts[oldpos].transform);
            }
            // This is reached only without an exception, so moved is true whenever no error key
            // blocked the change and nothing was thrown.
            moved = battleok;
        }
        catch (RPGException e)
        {
            if (e.Message == "classrestriction")
            {
                Item itm = e.data[0] as Item;
                Messagebox.showWarn(LanveLio.Loca("text_inventory_item_classrestrict", pc.shortname,
                                                    itm.name, LanveLio.Loca(pc.klasse.langkey(pc.geschlecht))));
                move = UpdateItemReturn.moveback;
            }
            else if (e.Message == "slotrestriction")
            {
                Item itm = e.data[0] as Item;
                Messagebox.showWarn(LanveLio.Loca("text_inventory_item_slotrestrict", itm.name));
                move = UpdateItemReturn.moveback;
            }
            else if (e.Message == "poisonrestriction")
            {
                Messagebox.showWarn(LanveLio.Loca("inv_cannotusepoison", pc.shortname));
                move = UpdateItemReturn.moveback;
            }
            else if (e.Message == "twohanded")
            {
                Item itm = e.data[0] as Item;
                Messagebox.showWarn(LanveLio.Loca("text_inventory_item_twohanded", itm.name));
                move = UpdateItemReturn.moveback;
            }
            else
            {
                Messagebox.showWarn("UE: " + e.Message);
            }
        }
        catch (NotSupportedException e)
        {
            Messagebox.showWarn(e.Message);
            move = UpdateItemReturn.moveback;
        }
        updateCharData();

        // A completed change in battle is reported to the battle view as an "equip" move. When the
        // change was allowed but threw, MCP.cp.bs.curChar.currBP is raised by 2 instead.
        if (MCP.cp.inBattle && moved)
        {
            MCP.mInst.battle.externalLastMove = "equip";
            MCP.mInst.battle.bav.UpdateCharacterEquip(pc.bc);
            MCP.mInst.battle.VisualMoveDone(false);
        }
        else if (MCP.cp.inBattle && battleok)
        {
            MCP.cp.bs.curChar.currBP += 2;
        }
        return move;
    }

    /// <summary>
    /// Handles drops where either end is a ContainerItemWindow slot. Two container slots just
    /// exchange items there. Any other pair needs a backpack slot at one end and is refused during
    /// battle. Taking from a container adds the item to pc; putting into a container needs an empty
    /// target slot, an item that passes FilterOk, and Weightok for the amount moved.
    /// </summary>
    private UpdateItemReturn UpdateItemPositionContainer(CraftyDDContainer oldcont, CraftyDDContainer newcont, CraftyDDItem obj)
    {
        UpdateItemReturn move = UpdateItemReturn.moveback;
        string oldpos = oldcont.name;
        string newpos = newcont.name;

        if (oldpos.StartsWith("container") && newpos.StartsWith("container"))
        {
            ContainerItemWindow.inst.ExchangeItems(oldpos, newpos);
            return UpdateItemReturn.movenormal;
        }

        if (!oldpos.StartsWith("inventory") && !newpos.StartsWith("inventory"))
            return UpdateItemReturn.moveback;


        if (MCP.cp.inBattle)
        {
            Messagebox.show(LanveLio.Loca("text_notransferinbattle"));
            return UpdateItemReturn.moveback;
        }

        if (oldpos.StartsWith("container"))
        {
            if (obj.itm.count == 1)
            {
                PRIVIVAN.Model.ItemSet.ItemEntry itmv = new PRIVIVAN.Model.ItemSet.ItemEntry();
                // The drop slot becomes originslot, so pc receives the item in the slot it was
                // dropped on.
                itmv.originslot = newcont.name;
                itmv.item = obj.itm;
                try
                {
                    pc.addToInventory(itmv);
                }
                catch (Exception e)
                {
                    if (e is RPGException)
                    {
                        HandleAddinventoryException(e as RPGException, pc, obj.itm);
                    }
                    else
                    {
                        Debug.LogException(e);
                    }
                    return UpdateItemReturn.moveback;
                }
                ContainerItemWindow.inst.UpdateLimits();
                return UpdateItemReturn.movenormal;
            }
            else
            {
                CraftyInputBox.Show("text_askstackable", 0, obj.itm.count, 1, obj.itm.count, (bool success, int val) =>
                    {
                        if (!success || val == 0)
                        {
                            obj.moveItem();
                        }
                        else if (success)
                        {
                            // The container's count is reduced before adding and restored if the
                            // add throws. For example, with 10 and val = 4, obj.itm drops to 6,
                            // and the catch brings it back to 10.
                            Item itm = new Item(obj.itm);
                            itm.count = val;
                            obj.itm.count -= val;
                            PRIVIVAN.Model.ItemSet.ItemEntry itmv = new PRIVIVAN.Model.ItemSet.ItemEntry();
                            itmv.item = itm;
                            itmv.originslot = newpos;
                            try
                            {
                                pc.addToInventory(itmv);
                                // When the whole stack went over, the container object is
                                // destroyed; otherwise it shows the remaining count and returns to
                                // its slot.
                                if (obj.itm.count <= 0)
                                {
                                    GameObject.Destroy(obj.gameObject);
                                }
                                else
                                {
                                    obj.updateItem();
                                    obj.moveItem();
                                }
                            }
                            catch (Exception e)
                            {
                                obj.itm.count += itm.count;
                                if (e is RPGException)
                                {
                                    HandleAddinventoryException(e as RPGException, pc, obj.itm);
                                }
                                obj.moveItem();
                            }
                            ContainerItemWindow.inst.UpdateLimits();
                            UpdateAll();
                        }

                    });
                return UpdateItemReturn.noaction;
            }
        }

        // Past this point oldpos is a backpack slot and newpos a container slot, which must be
        // empty.
        if (newcont.GetComponentInChildren<CraftyDDItem>() != null)
            return UpdateItemReturn.moveback;

        Item i = pc.inventory[oldpos];
        if (i == null)
            return UpdateItemReturn.noaction;
        if (!ContainerItemWindow.inst.FilterOk(i))
            return UpdateItemReturn.moveback;
        PRIVIVAN.Model.ItemSet.ItemEntry ie = new PRIVIVAN.Model.ItemSet.ItemEntry();
        ie.originslot = oldpos;
        ie.item = new Item(i);
        if (i.count == 1)
        {
            if (!ContainerItemWindow.inst.Weightok(i))
            {
                return UpdateItemReturn.moveback;
            }
            pc.removeItemFromInventory(ie);
            move = UpdateItemReturn.movenormal;
            CraftyDDItem ddi = oldcont.GetComponentInChildren<CraftyDDItem>();
            // The dragged object takes the removed copy, so it now describes the item held by the
            // container.
            ddi.ie = ie;
            ddi.itm = ie.item;

            UpdateAll(0.1f);

            ContainerItemWindow.inst.UpdateLimits();
        }
        else
        {
            CraftyInputBox.Show("text_askstackable", 0, i.count, 1, i.count, (bool success, int val) =>
                {
                    if (!success || val == 0)
                    {
                        obj.moveItem();
                    }
                    else if (success)
                    {
                        // Weight is checked for the chosen count only, not the whole stack, before
                        // anything is removed.
                        ie.item.count = val;
                        if (!ContainerItemWindow.inst.Weightok(ie.item))
                        {
                            obj.moveItem();
                            return;
                        }
                        try
                        {
                            pc.removeItemFromInventory(ie);
                            ContainerItemWindow.inst.AddItem(ie, newcont);
                            // obj.itm is the backpack item shown by the dragged object; moving its
                            // full count means the object is destroyed, while a partial move keeps
                            // it with an updated count.
                            if (ie.item.count == obj.itm.count)
                            {
                                GameObject.Destroy(obj.gameObject);
                            }
                            else
                            {
                                obj.updateItem();
                            }
                        }
                        catch (RPGException e)
                        {
                            HandleAddinventoryException(e, pc, i);
                            obj.moveItem();
                        }
                        ContainerItemWindow.inst.UpdateLimits();
                        UpdateAll(0.1f);
                    }
                });
            return UpdateItemReturn.noaction;
        }

        updateCharData();
        return move;
    }

    /// <summary>
    /// Dropping onto the same container is a no-op return. A CraftyDDCharacter target is checked
    /// first, then container slot names, and everything else is treated as a move within pc's own
    /// slots.
    /// </summary>
    public UpdateItemReturn UpdateItemPosition(CraftyDDContainer oldcont, CraftyDDContainer newcont, CraftyDDItem obj)
    {
        if (oldcont == newcont)
        {
            return UpdateItemReturn.moveback;
        }

        if (newcont is CraftyDDCharacter)
        {
            return UpdateItemPositionCharacter(oldcont, newcont, obj);
        }
        else if (oldcont.name.StartsWith("container") || newcont.name.StartsWith("container"))
        {
            return UpdateItemPositionContainer(oldcont, newcont, obj);

        }
        else
        {
            return UpdateItemPositionInternal(oldcont, newcont, obj);
        }
    }

    /// <summary>
    /// Deletes after asking the player: a stack asks how many to remove, and a single item asks for
    /// confirmation. Only a confirmed, positive count removes anything, and both paths rebuild the
    /// item objects and character data afterwards.
    /// </summary>
    public void DeleteItem(string pos)
    {
        if (pos.Substring(0, 3) == "et_") pos = pos.Substring(3);
        PRIVIVAN.Model.ItemSet.ItemEntry current = new PRIVIVAN.Model.ItemSet.ItemEntry();
        current.originslot = pos;
        current.item = new Item(pc.inventory[pos]);

        if (current.item != null)
        {
            if (current.item.count > 1)
            {
                CraftyInputBox.Show(LanveLio.Loca("inv_confirmdeleteitemcount", current.item.plname), 0, current.item.count, 1, (bool success, int val) =>
                    {
                        if (success && val > 0)
                        {
                            current.item.count = val;
                            pc.removeItemFromInventory(current);
                            syncInventory();
                            updateCharData();
                        }
                    });
            }
            else
            {
                Confirmbox.askNormal(LanveLio.Loca("inv_confirmdeleteitem", current.item.name), (bool ok) =>
                    {
                        if (ok)
                        {
                            pc.removeItemFromInventory(current);
                            syncInventory();
                            updateCharData();
                        }
                    });
            }
        }
    }

    /// <summary>
    /// The tab number is the single character at index 8, so "chartab_3" opens tab 3; only one
    /// digit is read. Clicks on disabled buttons are ignored.
    /// </summary>
    public void tabClick(GameObject sender)
    {
        if (sender.name.Substring(0, 7) == "chartab")
        {
            UICraftyImageButton button = sender.GetComponent<UICraftyImageButton>();
            if (button != null && button.isEnabled)
                this.activateTab(Convert.ToInt32(sender.name.Substring(8, 1)), sender);
        }
    }

    /// <summary>
    /// Unlike closeCharScreen, this ends a running levelup by force instead of refusing. It tells
    /// ContainerItemWindow before hiding and clears the shown character through
    /// MCP.ShowCharacter(null).
    /// </summary>
    public override void closeWindow()
    {
        if (visible)
        {
            if (this.inLevelupMode)
            {
                levelup.forceEndLevelup();
            }

            ContainerItemWindow.inst.CharScreenHiding();
            hideWindow();
            MCP.ShowCharacter(null);
        }
    }

    public void closeCharScreen()
    {
        if (!this.inLevelupMode)
            closeWindow();
    }

    /// <summary>
    /// Dead characters cannot start a levelup.
    /// </summary>
    public void startLevelup()
    {
        if (!pc.isDead)
            levelup.Execute();
    }

    /// <summary>
    /// Finds pc by id in the party list and steps by delta, wrapping at both ends. For example,
    /// with 4 characters, index 3 plus 1 becomes 0, and index 0 minus 1 becomes 3. The change goes
    /// through MCP.ShowCharacter, not SetPlayerCharacter directly.
    /// </summary>
    private void switchCharacter(int delta)
    {
        if (this.inLevelupMode)
            return;

        int pos;
        int current = -1;

        List<PlayerCharacter> chars = MCP.cp.ap.character;

        for (pos = 0; pos < chars.Count; pos++)
        {
            if (pc.id == chars[pos].id)
            {
                current = pos;
                break;
            }
        }

        current += delta;
        if (current < 0) current = chars.Count - 1;
        if (current >= chars.Count) current = 0;
        MCP.ShowCharacter(chars[current]);
    }

    public void showNextCharacter(GameObject sender)
    {
        // Only a sender named "BtNext" moves forward; any other sender moves back.
        this.switchCharacter(sender.name == "BtNext" ? 1 : -1);
    }

    /// <summary>
    /// Companions cannot be renamed. For other characters the dialog is pre-filled with the short
    /// and long names in that order, which ChangeNameCallback expects.
    /// </summary>
    public void ChangeCharacterName(GameObject sender)
    {
        LanveLio loc = LanveLio.instance;
        if (!pc.isCompanion)
        {
            string title = loc.Get("text_request_change_playername");
            string labelShort = loc.Get("text_request_change_playername_short");
            string labelLong = loc.Get("text_request_change_playername_long");

            CraftyTextInputBox.Show(title, new List<string>() { pc.shortname, pc.longname }, new List<string>() { labelShort, labelLong }, ChangeNameCallback);
        }
        else
        {
            Messagebox.show(loc.Get("text_request_change_playername_denied"));
        }
    }

    public void ChangeNameCallback(bool success, List<string> values)
    {
        // Exactly two values are needed: short name first, then long name. A cancel or any other
        // count leaves the names unchanged.
        if (success && values != null && values.Count == 2)
        {
            playerChar.shortname = values[0];
            playerChar.longname = values[1];
            updateCharData();
            DDCharacters.updateCharacterView();
        }
    }

    /// <summary>
    /// Without the includeInactive flag, only active containers under the inventory panel are
    /// searched, so this returns null while that panel is hidden.
    /// </summary>
    public CraftyDDContainer getContainer(string cname)
    {
        CraftyDDContainer[] invc = tabs[0].GetComponentsInChildren<CraftyDDContainer>();
        foreach (CraftyDDContainer jj in invc)
        {
            if (jj.name == cname)
                return jj;
        }
        return null;
    }

    /// <summary>
    /// Picks an equipment container for an item by its slot type. One match is returned directly
    /// and no match gives null. With several matches, a drop name containing "right" (ignoring
    /// case) prefers a container with "right" in its name; otherwise the first empty container is
    /// used, and failing that the first match.
    /// </summary>
    public CraftyDDContainer findAutoequipContainer(Item itm, String dropname)
    {
        String printstr = "";
        CraftyDDContainer[] invc = tabs[0].GetComponentsInChildren<CraftyDDContainer>();
        List<CraftyDDContainer> viable = new List<CraftyDDContainer>();
        foreach (CraftyDDContainer jj in invc)
        {
            if (jj.type == itm.slot)
                viable.Add(jj);
        }
        printstr += "Found " + viable.Count + " viable containers\n";

        if (viable.Count == 1)
        {
            Debug.Log(printstr);
            return viable[0];
        }
        if (viable.Count == 0)
        {
            Debug.Log(printstr);
            return null;
        }

        if (dropname.ToLower().Contains("right"))
        {
            printstr += "looking only for rightside containers\n";
            foreach (CraftyDDContainer jj in viable)
            {
                if (jj.name.ToLower().Contains("right"))
                {
                    Debug.Log(printstr + "Found one");
                    return jj;
                }
            }
        }

        printstr += "found no specific container, looking for empty one\n";
        foreach (CraftyDDContainer jj in viable)
        {
            if (jj.GetComponentInChildren<CraftyDDItem>() == null)
            {
                Debug.Log(printstr + "found empty container");
                return jj;
            }
        }

        Debug.Log(printstr + "no empty one found, returning first");
        return viable[0];
    }

    public void changeCharPic()
    {
        if (!pc.isCompanion)
            header.changeCharPic();
    }

    /// <summary>
    /// Left/A and Right/D cycle characters only while the window is visible and no text input has
    /// focus, so typing a name does not switch characters.
    /// </summary>
    private void Update()
    {
        if (visible && !UICamera.inputHasFocus)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
            {
                switchCharacter(-1);
            }
            if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
            {
                switchCharacter(1);
            }
        }
    }
}
