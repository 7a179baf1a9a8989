/*
 * Shows a resizable grid of drag-and-drop container slots and keeps it in step with an ItemSet.
 * Show builds or reuses slot objects named containerNNN, turns on as many as requested and sizes
 * the window to fit them. SetItemset then fills the slots, splitting each entry into per-slot
 * items. While the window is open, ExchangeItems, AddItem, FilterOk and Weightok serve
 * drag-and-drop actions, and UpdateLimits refreshes the limit text. closeWindow writes the slot
 * contents back into the ItemSet before it hides the window and calls the caller's callback.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;
using System.Collections.Generic;

public class ContainerItemWindow : WindowControl {
    public UILabel headline;
    public UILabel addtext;
    public UILabel limits;
    public UITexture image;
    public CraftyDDContainer containerPrefab;
    public CraftyDDItem itemPrefab;

    public WindowResizeable winRes;
    public UIGrid winGrid;

    /// <summary>
    /// Set by Show and called at the end of every closeWindow; it is replaced on each Show, and
    /// null means nothing is notified.
    /// </summary>
    NoParamCallback cb;

    /// <summary>
    /// Static handle to the instance that last ran Start.
    /// </summary>
    public static ContainerItemWindow inst;

    [HideInInspector]
    public ItemSet itemset;
    [HideInInspector]
    public ItemSet.ItemEntry origin;
    /// <summary>
    /// Null means every item type passes FilterOk.
    /// </summary>
    private List<ItemType> filter;

    /// <summary>
    /// Weight cap for all slot items together; zero turns the check off in Weightok and hides the
    /// weight lines in UpdateLimits.
    /// </summary>
    public int limitweight;

    public delegate void NoParamCallback();

    /// <summary>
    /// Slot objects created so far; the list only grows, and Show hides the ones beyond the current
    /// count.
    /// </summary>
    List<CraftyDDContainer> conts;

    /// <summary>
    /// Last window size accepted by windowSizeModification; Show reuses its width and recomputes
    /// only its height.
    /// </summary>
    Vector3 csize;
    /// <summary>
    /// Number of active slots; every slot loop here runs up to this count, never over the whole of
    /// conts.
    /// </summary>
    int slotCount;

    /// <summary>
    /// When true, closing this window also closes the character screen; CharScreenHiding clears it.
    /// </summary>
    public bool linked;

    // Use this for initialization
    void Start() {
        inst = this;
        if (winRes != null) {
            // Every user resize passes through windowSizeModification, which can enlarge the
            // requested size before it is applied.
            winRes.resizeCB = windowSizeModification;
        }
        conts = new List<CraftyDDContainer>();
        // Starting size, which is also the smallest allowed: a width of 606 fits 7 slot columns
        // and a height of 225 fits one row.
        csize = new Vector3(606f, 225f, 1);
    }

    void ModifyMaxPerLine(float width) {
        // Each extra 80 units of width over 606 adds one column; for example, width 800 gives 7 +
        // floor(194 / 80) = 9 per line.
        int max = 7 + Mathf.FloorToInt((width - 606) / 80);
        if (max != winGrid.maxPerLine) {
            winGrid.maxPerLine = max;
            winGrid.Reposition();
        }
    }

    System.Collections.IEnumerator DelayedReposition() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        winGrid.Reposition();

    }

    float GetMinY(int maxperline) {
        // Adds 80 units for each row after the first; for example, 10 slots at 7 per line give 225
        // + floor(9 / 7) * 80 = 305.
        return 225 + Mathf.Floor((slotCount - 1f) / maxperline) * 80;

    }

    Vector3 windowSizeModification(Vector3 input) {
        // Width is clamped first, because the column count it yields decides how many rows, and so
        // what minimum height, the next steps need.
        input.x = Mathf.Max(input.x, 606);
        ModifyMaxPerLine(input.x);
        input.y = Mathf.Max(input.y, GetMinY(winGrid.maxPerLine));
        input.z = 1;
        csize = input;
        return csize;
    }

    public void Show(int itemcount, string caption, string description = "", NoParamCallback callback = null, int weightlimit = 0) {
        // Slot objects are created only when more are needed than exist, and their names number up
        // from container001; those names are what ExchangeItems and InitItemsetDisplay rely on.
        while (conts.Count < itemcount) {
            GameObject go = NGUITools.AddChild(winGrid.gameObject, containerPrefab.gameObject);
            CraftyDDContainer cont = go.GetComponent<CraftyDDContainer>();
            conts.Add(cont);
            go.name = string.Format("container{0:D3}", conts.Count);
        }

        cb = callback;

        // Surplus slots from an earlier, larger Show are hidden, not destroyed, so they can be
        // reused later.
        for (int i = 0; i < conts.Count; i++) {
            conts[i].gameObject.SetActive(i < itemcount);
        }

        headline.text = caption;
        addtext.text = description;

        slotCount = itemcount;

        // Height is reset to the minimum for the new slot count; the width from the last resize is
        // kept.
        csize.y = GetMinY(winGrid.maxPerLine);
        winRes.ResizeWindow(csize);

        // The grid is laid out again two frames later, after the activation changes above.
        StartCoroutine(DelayedReposition());

        UpdateLimits();
        showWindow();

        // The character screen is opened with the first party character when it is not already
        // showing, so there is a second panel to drag items to and from.
        if (!CharacterScreen.mInst.isVisible) {
            CharacterScreen.mInst.ShowCharacter(MCP.cp.ap.character[0]);
        }
    }

    public void SetItemset(ItemSet iset) {
        Debug.Log("Showing itemset with " + iset.entry.Count + " items");
        // Clears any earlier origin entry before the new set is displayed.
        origin = null;
        itemset = iset;
        InitItemsetDisplay();
    }

    void InitItemsetDisplay() {
        // With no set, every active slot is emptied.
        if (itemset == null) {
            for (int i = 0; i < slotCount; i++) {
                CraftyDDItem item = conts[i].GetComponentInChildren<CraftyDDItem>();
                if (item != null) {
                    Destroy(item.gameObject);
                }
            }
            return;
        }
        // idx points at the current ItemSet entry; idxct counts how many units of that entry the
        // earlier slots have already taken.
        int idx = 0;
        int idxct = 0;
        GameObject go;
        for (int i = 0; i < itemset.ContainerCount; i++) {
            if (i >= slotCount) {
                break;
            }

            CraftyDDItem item = conts[i].GetComponentInChildren<CraftyDDItem>();
            if (item == null) {
                go = NGUITools.AddChild(conts[i].gameObject, itemPrefab.gameObject);
                go.transform.localPosition = new Vector3(0f, 0f, -3);
                go.transform.localScale = new Vector3(1.33f, 1.33f, 1);
                item = go.GetComponent<CraftyDDItem>();
            }
            item.cs = CharacterScreen.mInst;
            ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
            ie.item = new Item(itemset.entry[idx].item);
            // A non-stackable entry with several units takes one slot per unit; each such slot
            // adds 1 to idxct.
            if (ie.item.count > 1 && !ie.item.isStackable) {
                ie.item.count = 1;
                idxct++;
            } else if (ie.item.count > 1) {
                ie.item.count -= idxct;
                if (ie.item.count > ie.item.baseitem.itemsPerStack) {
                    ie.item.count = ie.item.baseitem.itemsPerStack;
                }
                idxct += ie.item.count;
            } else {
                idxct = 1;
            }
            item.itm = ie.item;
            // Matches the name Show gave slot i, since those names count from 1.
            ie.originslot = string.Format("container{0:D3}", i + 1);
            item.ie = ie;
            item.ddReceiverparent = CharacterScreen.mInst.tabs[0].gameObject;
            item.updateItem();
            // Moves to the next entry once this entry's ItemCount is used up, and restarts the
            // unit count.
            if (idxct >= itemset.entry[idx].ItemCount) {
                idxct = 0;
                idx++;
            }
        }
        // Active slots past the set's ContainerCount lose any item they still hold from an earlier
        // set.
        for (int i = itemset.ContainerCount; i < slotCount; i++) {
            CraftyDDItem item = conts[i].GetComponentInChildren<CraftyDDItem>();
            if (item != null) {
                Destroy(item.gameObject);
            }
        }
    }

    public void UpdateLimits() {
        limits.text = LanveLio.mInst.Get("containeritem_limititems", slotCount);
        // Only when a weight cap is set, the slot items are gathered into a temporary ItemSet so
        // that its TotalWeight sums them.
        if (limitweight > 0) {
            ItemSet i = new ItemSet();
            for (int x = 0; x < slotCount; x++) {
                CraftyDDItem item = conts[x].GetComponentInChildren<CraftyDDItem>();
                if (item != null) {
                    ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
                    ie.item = item.itm;
                    i.entry.Add(ie);
                }
            }
            // Adds two lines: one shows the cap in limitweight and the other the summed weight of
            // the items in the slots.
            limits.text += "\n" + LanveLio.mInst.Get("containeritem_currentweight", LanveLio.mInst.GetWeight(limitweight, false));
            limits.text += "\n" + LanveLio.mInst.Get("containeritem_limitweight", LanveLio.mInst.GetWeight(i.TotalWeight, false));

        }
    }

    public void ExchangeItems(string name1, string name2) {
        int slot1;
        int slot2;
        // The names must be "container" (9 characters) followed by a number; for example,
        // "container004" parses to 4 and becomes index 3 after the decrement below.
        if (!name1.StartsWith("container") || !name2.StartsWith("container") || !int.TryParse(name1.Substring(9), out slot1) || !int.TryParse(name2.Substring(9), out slot2)) {
            Debug.LogWarning("Failed to Exchange Items " + name1 + " and " + name2 + " in ContainerWindow");
            return;
        }
        slot1--;
        slot2--;
        CraftyDDItem item = conts[slot2].GetComponentInChildren<CraftyDDItem>();
        if (item != null) {
            // Only the item in the second slot is moved, into the first slot's transform.
            item.switchParent(conts[slot1].transform);
        }
    }

    void SaveItemset() {
        if (itemset == null) {
            return;
        }
        // The set is rebuilt from whatever the active slots hold now, in slot order; the original
        // entries and their grouping are discarded.
        itemset.entry.Clear();
        for (int x = 0; x < slotCount; x++) {
            CraftyDDItem item = conts[x].GetComponentInChildren<CraftyDDItem>();
            if (item != null) {
                ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
                ie.item = item.itm;
                itemset.entry.Add(ie);
            }
        }
    }

    public void AddItem(ItemSet.ItemEntry newie, CraftyDDContainer cont) {
        Debug.Log("Adding Item " + newie);
        GameObject go = NGUITools.AddChild(cont.gameObject, itemPrefab.gameObject);
        go.transform.localPosition = new Vector3(0f, 0f, -3);
        go.transform.localScale = new Vector3(1.33f, 1.33f, 1);
        CraftyDDItem item = go.GetComponent<CraftyDDItem>();
        item.cs = CharacterScreen.mInst;
        item.itm = newie.item;
        item.ie = newie;
        // Records the name of the receiving slot as the entry's origin, in the same containerNNN
        // form that InitItemsetDisplay uses.
        newie.originslot = cont.name;
        item.ddReceiverparent = CharacterScreen.mInst.tabs[0].gameObject;
        item.updateItem();
    }

    public void CharScreenHiding() {
        Debug.Log("Charscreen is hiding");
        // Cleared first so that the closeWindow below does not try to close the character screen,
        // which is already hiding.
        linked = false;
        if (isVisible) {
            closeWindow();
        }
    }

    public void OnClose() {
        closeWindow();
    }

    public void SetImage(string img) {
        // A null or empty name falls back to a fixed default texture path.
        if (string.IsNullOrEmpty(img)) {
            image.mainTexture = GlobalImgRepo.Get("item/buch", false);
        } else {
            image.mainTexture = GlobalImgRepo.Get(img, false);
        }
    }

    public override void closeWindow() {
        // Saving comes before hiding and before the callback, so the callback already sees the
        // updated ItemSet.
        SaveItemset();
        hideWindow();
        Debug.Log("Closing ContainerItemWindow, linked is " + linked + ",  CharScreen " + CharacterScreen.mInst);
        // The character screen is closed only if this window was linked to it and it is still
        // visible.
        if (linked && CharacterScreen.mInst != null && CharacterScreen.mInst.isVisible) {
            CharacterScreen.mInst.closeWindow();
        }
        if (cb != null) {
            cb();
        }
    }

    public void SetFilter(List<ItemType> newf) {
        filter = newf;
    }

    internal bool FilterOk(Item i) {
        // An item passes when no filter is set or when its base item's type is in the list.
        bool ok = filter == null || filter.Contains(i.baseitem.itemtype);
        return ok;
    }

    internal bool Weightok(Item itm) {
        // A limit of zero means any weight is allowed.
        if (limitweight == 0) {
            return true;
        }
        ItemSet check = new ItemSet();
        for (int x = 0; x < slotCount; x++) {
            CraftyDDItem item = conts[x].GetComponentInChildren<CraftyDDItem>();
            if (item != null) {
                ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
                ie.item = item.itm;
                check.entry.Add(ie);
            }
        }
        // The item is accepted when the current slot weight plus its own weight does not exceed
        // the cap; an item already in a slot is counted again if it is checked.
        return check.TotalWeight + itm.weight <= limitweight;
    }
}
