/*
 * Shows a paged window in which the player picks one item, taken from the party's inventory, from
 * one character's inventory or from a given item set, and reports the pick through a callback. The
 * static Show methods forward to the one instance stored in Start, fill the list through
 * TraderTools, then set the labels and store the callback. The choose button stays disabled until
 * ItemClicked stores the clicked entry. chooseItem then calls the callback with true, that entry
 * and the current barterer index, and CancelChooseItem calls it with false, null and -1; both
 * close the window and clear the character highlight.
 */
using System.Collections.Generic;
using UnityEngine;
using PRIVIVAN.Model;

public class ChooseItem: WindowControl, ITrader
{
    /// <summary>
    /// ok is false only on cancel, which also passes a null entry and -1 as who.
    /// </summary>
    public delegate void chosenCallback(bool ok, PRIVIVAN.Model.ItemSet.ItemEntry which, int who);

    public GameObject itemPrefab;
    public List<Transform> pages;

    public UILabel labelWhattodo;
    public UILabel labelDescription1;
    public UILabel labelDescription2;
    public UILabel labelItem;
    public UILabel labelPrice;
    public UILabel labelState;

    public UICraftyImageButton buttonChoose;
    public UITexture textureCurrentItem;
    public UITexture textureChosenone;
    public UITexture textureEvent;

    public GameObject eventFrame;
    public Transform capionPos;
    public GameObject goChosenone;
    public CraftyDraggablePanel itemParent;
    
    /// <summary>
    /// Created in Start; it builds the item views on the pages and keeps currentBarterer, the party
    /// index of the character shown as the chosen one.
    /// </summary>
    private TraderTools tt;

    /// <summary>
    /// Set by ItemClicked and read by chooseItem; it is not cleared between showings, and only the
    /// disabled button stops a stale entry from being chosen.
    /// </summary>
    private ItemTradeView citem;
    private chosenCallback phoneHome;

    /// <summary>
    /// Set through setPageCount; flipPage passes currentPage by ref so TraderTools can move it
    /// within 1..pageCnt.
    /// </summary>
    private int pageCnt;
    private int currentPage;
	/// <summary>
	/// Assigned in Start; every static Show method dereferences it, so calling one before Start has
	/// run throws a NullReferenceException.
	/// </summary>
	private static ChooseItem mInst;

	void Start()
	{
		mInst = this;
        tt = new TraderTools(itemParent, itemPrefab, pages);
	}

    private void updateChosenoneImage()
    {
        // Uses the party character at currentBarterer, so it must run again after every
        // changeBarterer.
        textureChosenone.mainTexture = MCP.cp.ap.character[tt.currentBarterer].charpicTex;
    }

    /// <summary>
    /// On an empty selection it shows a message and returns false without opening the window, and
    /// the callers then return before touching any label or storing the callback.
    /// </summary>
    private bool fillItemSelection(bool notequipped, int[] filter = null)
    {
        ItemSet initem = MCP.cp.ap.getInventorySelection(notequipped, filter);
        if (initem.entry.Count == 0)
        {
            Messagebox.show("text_noitemsavailable");
            return false;
        }
        showWindow();
        textureEvent.gameObject.SetActive(false);
        eventFrame.SetActive(false);
        // Caption sits at x=26 when no event portrait is shown; the one-character overload moves
        // it to x=106 to clear the portrait.
        capionPos.localPosition = new Vector3(26.0f, -56.0f, 0);
        tt.fillItems(initem, this, true);
        return true;
    }

    private bool fillItemSelection(ItemSet items)
    {
        if(items.entry.Count == 0)
        {
             Messagebox.show("text_noitemsavailable");
             return false;
        }
        showWindow();
        textureEvent.gameObject.SetActive(false);
        eventFrame.SetActive(false);
        capionPos.localPosition = new Vector3(26.0f, -56.0f, 0);
        tt.fillItems(items, this, true);
        return true;
    }

    /// <summary>
    /// Unlike the party overloads, it shows the given character's portrait in the event frame
    /// beside the list.
    /// </summary>
    private bool fillItemSelection(PlayerCharacter pc, int[] filter)
    {
        ItemSet initem = pc.getInventorySelection(filter);
        if (initem.entry.Count == 0)
        {
            Messagebox.show("text_noitemsavailable");
            return false;
        }
        showWindow();
        textureEvent.gameObject.SetActive(true);
        eventFrame.SetActive(true);
        capionPos.localPosition = new Vector3(106.0f, -56.0f, 0);
        textureEvent.mainTexture = pc.charpicTex;
        tt.fillItems(initem, this, true);
        return true;
    }

    public static void Show(string[] texts, chosenCallback cb, bool notequipped = true, bool needcharselection = false)
    {
        mInst.showI(texts, cb, notequipped, needcharselection);
    }

    /// <summary>
    /// With both strings empty this is the same as Show; otherwise showI2 filters by _on and, if
    /// given, by _type.
    /// </summary>
    public static void ShowSpecific(string[] texts, chosenCallback cb, string _on = "", string _type = "", bool notequipped = true, bool needcharselection = false)
    {
        if (_on == string.Empty && _type == string.Empty)
        {
            mInst.showI(texts, cb, notequipped, needcharselection);
        }
        else
        {
            mInst.showI2(texts, cb, _on, _type, notequipped, needcharselection);
        }
    }

    public static void ShowOneChar(string[] texts, PlayerCharacter pc, chosenCallback cb, string _on)
    {
        mInst.showOC(texts, pc, cb, _on);
    }

    public static void ShowOneCharWeapon(string[] texts, PlayerCharacter pc, chosenCallback cb)
    {
        mInst.showWeapon(texts, pc, cb);
    }

    public static void ShowIS(string[] texts, chosenCallback cb, ItemSet items, bool needcharselection = false)
    {
        mInst.showIS(texts, cb, items, needcharselection);
    }

    public void showOC(string[] texts, PlayerCharacter pc, chosenCallback cb, string _on)
    {
        // Item ids matching _on become the filter on this character's inventory.
        var list = ItemDefinition.getIdByOn(_on);
        if (!fillItemSelection(pc, list.ToArray()))
            return;
        LanveLio loc = LanveLio.instance;
        labelWhattodo.text = loc.Get(texts[0]);
        // Only this path checks that the key exists, so a missing description key gives an empty
        // label instead of whatever Get returns for it.
        labelDescription1.text = texts.Length > 1 && loc.KeyExists(texts[1]) ? loc.Get(texts[1]) : string.Empty;
        labelDescription2.text = texts.Length > 2 && loc.KeyExists(texts[2]) ? loc.Get(texts[2]) : string.Empty;
        // The item can only come from pc, so the chosen-character portrait and its switching stay
        // hidden.
        NGUITools.SetActive(goChosenone, false);
        labelItem.text = string.Empty;
        labelPrice.text = string.Empty;
        labelState.text = string.Empty;
        NGUITools.SetActive(textureCurrentItem.gameObject, false);
        NGUITools.SetActive(buttonChoose.gameObject, true);
        // Enabled by ItemClicked once an item is picked.
        buttonChoose.isEnabled = false;
        phoneHome = cb;
    }

    public void showWeapon(string[] texts, PlayerCharacter pc, chosenCallback cb)
    {
    }

    public void showI(string[] texts, chosenCallback cb, bool notequipped = true, bool needcharselection = false)
    {
        if(!fillItemSelection(notequipped))
            return; 
        LanveLio loc = LanveLio.instance;
        labelWhattodo.text = loc.Get(texts[0]);
        // texts must hold at least one key; the second and third are optional.
        labelDescription1.text = texts.Length > 1 ? loc.Get(texts[1]) : string.Empty;
        labelDescription2.text = texts.Length > 2 ? loc.Get(texts[2]) : string.Empty;
        if (needcharselection)
        {
            NGUITools.SetActive(goChosenone, true);
            updateChosenoneImage();
        }
        else
        {
            NGUITools.SetActive(goChosenone, false);
        }
        labelItem.text = string.Empty;
        labelPrice.text = string.Empty;
        labelState.text = string.Empty;
        NGUITools.SetActive(textureCurrentItem.gameObject, false);
        buttonChoose.isEnabled = false;
        NGUITools.SetActive(buttonChoose.gameObject, true);
        phoneHome = cb;        
    }

    public void showI2(string[] texts, chosenCallback cb, string _on, string _type, bool notequipped = true, bool needcharselection = false)
    {
        var onlist = ItemDefinition.getIdByOn(_on);
        var sellist = new List<int>();
        // Keeps only ids whose definition has a specific effect for this _on and _type, e.g. three
        // ids matching _on of which one has the effect leave a one-id filter.
        if (_type != string.Empty)
        {
            foreach (int i in onlist)
            {
                if (ItemDefinition.repo[i].getSpecificEffect(_on, _type) != null)
                {
                    sellist.Add(i);
                }
            }
        }
        else
        {
            // sellist then refers to the same list object as onlist.
            sellist = onlist;
        }
        if (!fillItemSelection(notequipped, sellist.ToArray()))
            return;
        LanveLio loc = LanveLio.instance;
        labelWhattodo.text = loc.Get(texts[0]);
        labelDescription1.text = texts.Length > 1 ? loc.Get(texts[1]) : string.Empty;
        labelDescription2.text = texts.Length > 2 ? loc.Get(texts[2]) : string.Empty;
        if (needcharselection)
        {
            NGUITools.SetActive(goChosenone, true);
            updateChosenoneImage();
        }
        else
        {
            NGUITools.SetActive(goChosenone, false);
        }
        labelItem.text = string.Empty;
        labelPrice.text = string.Empty;
        labelState.text = string.Empty;
        NGUITools.SetActive(textureCurrentItem.gameObject, false);
        buttonChoose.isEnabled = false;
        NGUITools.SetActive(buttonChoose.gameObject, true);
        phoneHome = cb;        
    }

    public void showIS(string[] texts, chosenCallback cb, ItemSet items, bool needcharselection = false)
    {
        fillItemSelection(items);
        LanveLio loc = LanveLio.instance;
        labelWhattodo.text = loc.Get(texts[0]);
        labelDescription1.text = texts.Length > 1 ? loc.Get(texts[1]) : string.Empty;
        labelDescription2.text = texts.Length > 2 ? loc.Get(texts[2]) : string.Empty;
        if (needcharselection)
        {
            NGUITools.SetActive(goChosenone, true);
            updateChosenoneImage();
        }
        else
        {
            NGUITools.SetActive(goChosenone, false);
        }
        labelItem.text = string.Empty;
        labelPrice.text = string.Empty;
        labelState.text = string.Empty;
        NGUITools.SetActive(textureCurrentItem.gameObject, false);
        buttonChoose.isEnabled = false;
        phoneHome = cb;
        // Without a callback the choose button is hidden and the window only lists the items.
        NGUITools.SetActive(buttonChoose.gameObject, phoneHome != null);
    }

    public void ItemClicked(ItemTradeView itv)
    {
        citem = itv;
        if (!textureCurrentItem.gameObject.activeSelf)
            textureCurrentItem.gameObject.SetActive(true);
        textureCurrentItem.mainTexture = itv.item.image;
        labelItem.text = itv.item.name;
        labelPrice.text = string.Empty;
        labelState.text = string.Empty;
        ItemSet.ItemEntry ie = itv.origitem;
        // Highlights the character who owns the item, by its originpc party index; closeWindow
        // clears the highlight with null.
        MCP.HighlightCharacter(MCP.cp.ap.character[ie.originpc]);
        buttonChoose.isEnabled = true;
    }

    public void setPageCount(int cnt)
    {
        pageCnt = cnt;
        // Any new page count starts the view on page 1.
        currentPage = 1;
    }

    public void chooseItem()
    {
        if (phoneHome != null)
        {
            // who is the currently selected barterer, not the item's owner from origitem.
            phoneHome(true, citem.origitem, tt.currentBarterer);
        }
        closeWindow();
    }

    public void flipPage(GameObject sender)
    {
        // Only a sender named BtNextPage pages forward; any other sender pages back.
        tt.flipPage((sender.name == "BtNextPage"), pageCnt, ref currentPage);
    }

    public void changeBarterer(GameObject sender)
    {
        // Only a sender named BtNext moves forward through the party; any other moves back.
        tt.changeBarterer((sender.name == "BtNext"));
        updateChosenoneImage();
    }

    public void CancelChooseItem()
    {
        if (phoneHome != null)
        {
            phoneHome(false, null, -1);
        }
        closeWindow();
    }

    public override void closeWindow()
    {
        hideWindow();
        MCP.HighlightCharacter(null);
    }
}
