/*
 * Reads and writes named general states for scripts and opens the item container window on one of
 * them. GetGeneralState copies a state into a JSGenState, turning its items into script objects
 * through ItemToJSItem. SetGeneralState reads items through JStoItemset, which logs an error when
 * no items, list or doublelist is given. Each scalar field is updated separately.
 * ShowItemContainer configures the shared ContainerItemWindow, shows it, and then attaches the
 * named state's itemset.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Jurassic; // http://jurassic.codeplex.com/ Thank you!
using Jurassic.Library; // http://jurassic.codeplex.com/ Thank you!
using PRIVIVAN;
using PRIVIVAN.Model;
using static PRIVIVAN.Dice;

public partial class LocationView {
  public virtual JSGenState GetGeneralState(string which) {
    GeneralState gs = cp.getGeneralState(which);
    JSGenState erg = new JSGenState(engine);
    
    // items is set only for a non-empty itemset. Otherwise the script sees null.
    if (gs.items != null && gs.items.entry.Count>0) {
      List<JSItem> itemslst = new List<JSItem>();
      foreach (var itm in gs.items.entry) {
        itemslst.Add(ItemToJSItem(itm.item, null));
      }
      erg["items"] = engine.Array.New(itemslst.ToArray());
    }
    erg["val"] = gs.val;
    erg["fval"] = (double)gs.fval;
    erg["sval"] = gs.sval;
    // A state without a time reports 0.0, matching SetGeneralState, where time 0 clears it.
    if (gs.time != null)
      erg["time"] = (double)gs.time.timestamp;
    else
      erg["time"] = 0.0;
    return erg;
  }

  /// sets the values of a general state, time 0 clears the time
  public virtual void SetGeneralState(string which, ObjectInstance param) {
    GeneralState gs = cp.getGeneralState(which);
    // The stored itemset is replaced only when the parameters contain items, list or doublelist.
    // Otherwise the old items stay.
    ItemSet items = JStoItemset(param);
    if (items != null) {
      Debug.Log("Setting itemset");
      gs.items=items;
    }
    if (param["val"] != null) {
      // TryParse writes 0 on failure, so an unparsable val or fval resets the field to 0 rather
      // than keeping it.
      int.TryParse(param["val"].ToString(), out gs.val);
    }
    if (param["sval"] != null) {
      gs.sval=param["sval"].ToString();
    }
    if (param["fval"] != null) {
      float.TryParse(param["fval"].ToString(), out gs.fval);
    }
    float t;
    if (param["time"]!=null && float.TryParse(param["time"].ToString(), out t)) {
      if (t!=0)
        gs.time=new DSATime(t);
      else
        gs.time=null;
    }
  }
  /// shows the item container,
  /// params can be:
  /// caption,itemset(name of a general state),desc, image,
  /// filter: {itemtype}
  /// limit: max itemcount
  /// limitweight: weight limit of the container
  /// callback: called when closed
  /// linked, who: shows the given character in the character screen
  public virtual void ShowItemContainer(ObjectInstance param) {
    string cap = string.Empty;
    if (param["caption"] != null) {
      cap = param["caption"].ToString();
    }
    string setname = string.Empty;
    if (param["itemset"] != null) {
      setname = param["itemset"].ToString();
    }
    string desc = string.Empty;
    if (param["desc"] != null) {
      desc = param["desc"].ToString();
    }
    // At most 7 items unless limit is given. A limitweight of 0 is passed unchanged.
    int limit = 7;
    if (param["limit"] != null)
      int.TryParse(param["limit"].ToString(), out limit);
    int limitweight = 0;
    if (param["limitweight"] != null)
      int.TryParse(param["limitweight"].ToString(), out limitweight);
    string callback=string.Empty;
    if (param["callback"] != null)
      callback = param["callback"].ToString();
    int width=0;
    if (param["width"] != null) {
      int.TryParse(param["width"].ToString(), out width);
      width = Mathf.Clamp(width, 7, 14);
    }
    bool linked = false;
    if (param["linked"] != null) {
      bool.TryParse(param["linked"].ToString(), out linked);
    }
    // With linked set, the character screen shows the character named by who, wrapped to the party
    // size, or character 0 when who is missing.
    if (linked) {
      int charid=0;
      if (param["who"] != null) {
        int.TryParse(param["who"].ToString(), out charid);
        charid = charid % cp.ap.character.Count;
      }
      CharacterScreen.mInst.ShowCharacter(MCP.cp.ap.character[charid]);
    }
    if (param["image"] != null) {
      ContainerItemWindow.inst.SetImage(param["image"].ToString());
    }
    var filter=new List<ItemType>();
    // filter may be one ItemType name or an array of names. Names that fail to parse are dropped.
    // An empty result clears any earlier filter on the shared window.
    if (param["filter"]!=null) {
      if (!(param["filter"] is ObjectInstance)) {
        try {
          ItemType nit = ParseIT(param["filter"].ToString());
          filter.Add(nit);
        } catch (Exception) { }
      } else {
        int i = 0;
        var items = param["filter"] as ObjectInstance;
        while (items[i] != null) {
          try {
            ItemType nit = ParseIT(items[i++].ToString());
            filter.Add(nit);
          } catch (Exception) { }
        }
      }
    }
    if (filter.Count>0) {
      foreach (var ityp in filter) {
        debugLog("Filtering for: " + ityp);
      }
      ContainerItemWindow.inst.SetFilter(filter);
    } else {
      ContainerItemWindow.inst.SetFilter(null);
    }
    ContainerItemWindow.inst.limitweight=limitweight;
    ContainerItemWindow.inst.linked=linked;
    if (callback == string.Empty) {
      ContainerItemWindow.inst.Show(limit, cap, desc, null, 0);
    } else {
      ContainerItemWindow.inst.Show(limit, cap, desc, delegate() {
        enginecall(callback);
      }, 0);
    }
    // The itemset is attached after Show, and a missing state or one without items only logs.
    if (setname != string.Empty) {
      GeneralState gs = cp.getGeneralState(setname);
      if (gs != null && gs.items != null)
        ContainerItemWindow.inst.SetItemset(gs.items);
      else if (gs == null)
        errorLog("Generalstate " + setname + " not found");
      else
        errorLog("Generalstate " + setname + " doesn't contain items");
    } else
      errorLog("Itemset to display was empty");
  }

  /// <summary>
  /// Throws on unknown names, and ShowItemContainer catches this for each filter entry.
  /// </summary>
  private ItemType ParseIT(string st) {
    return (ItemType)(int)System.Enum.Parse(typeof(ItemType), st);
  }
}
