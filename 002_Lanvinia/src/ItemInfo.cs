/*
 * Shows a popup with details for one inventory item and runs the action the player picks from it.
 * The static Show overloads pass the item to the single instance, which is stored in Start. Each
 * ShowItem records the item and the slot widget it came from, or null for a bare Item.
 * FillItemInfo then fills the labels, decides what each of the three buttons does, and sets the
 * window's size and position. ExecAction, called by the buttons, runs the stored action: consume,
 * equip, use or delete. Item use gathers thrown RPGExceptions into a message and an optional
 * script, runs that script on the current location's engine, and refreshes the character screen.
 */
using System.Collections.Generic;

using Ionic.Zip;

using System;
using System.Xml.Serialization;
using System.Xml.Schema;

using UnityEngine;

using PRIVIVAN.Model;

/// <summary>
/// Only one instance is expected, because Start overwrites the static mInst, and the static Show
/// methods use it without checking.
/// </summary>
public class ItemInfo : MonoBehaviour
{
	public UIPanel window;
	public UITexture bg;
	public UICraftyImageButton bt1;
	public UICraftyImageButton bt2;
	public UICraftyImageButton bt3;
	public UILabel itemname;
	public UILabel itemdesc;
	public UILabel stats1;
	public UILabel stats2;
	public UILabel stats3;
	public UILabel itemstate;
	public UITexture itemimage;
	
	/// <summary>
	/// The item shown; FillItemInfo, handleUseItem and ChooseItemResponse all read it.
	/// </summary>
	private Item itm = null;
	/// <summary>
	/// Null when the popup was opened from a bare Item. FillItemInfo then shows no buttons and
	/// centres the window, and ExecAction does nothing except hide.
	/// </summary>
	private CraftyDDItem caller = null;
	
	public static ItemInfo mInst = null;

    public bool visible { get; private set; }
	
	/// <summary>
	/// The description and background y positions as laid out in the scene, captured in Start.
	/// Every layout in FillItemInfo is measured from these, so resizes do not build on each other.
	/// </summary>
	private float descy;
	private float bgy;
	
	void Start() {
		mInst = this;
        visible = false;
		descy = itemdesc.transform.localPosition.y;
		bgy = bg.transform.localPosition.y;
	}
	
	enum ItemAction {
		consume,
		use,
		equip,
		delete,
		none
	}
	
	private ItemAction bt1act;
	private ItemAction bt2act;
	private ItemAction bt3act;
	/// <summary>
	/// Index of the button's effect in the list returned by getByCondition(useactions); ExecAction
	/// passes it to handleUseItem. bt3 has no effect index.
	/// </summary>
	private int bt1eff;
	private int bt2eff;
	
	/// <summary>
	/// Reloaded from GlobalSettings.charset on every show, and used both to pick the use buttons
	/// and to look the effect up again when it is used.
	/// </summary>
	private string[] useactions;
	
	/// <summary>
	/// Puts the window at the slot widget's world position while keeping the window's own z. If br,
	/// the estimated right edge in screen pixels, passes Screen.width - 10, the window is moved
	/// left by the overflow. Example: width 1024 and br 1050 give a shift of 1050 - 1024 + 10 = 36.
	/// </summary>
	private void ShowItem(CraftyDDItem itemToShow) {
		useactions = GlobalSettings.charset.useactions;
		caller = itemToShow;
		visible = true;
		
		var newPos = itemToShow.transform.position;
		newPos.z = window.cachedTransform.position.z;
		window.gameObject.transform.position = newPos;
		var scrnpos = UICamera.currentCamera.WorldToScreenPoint(newPos);
		var br = scrnpos.x + bg.cachedTransform.localPosition.x + bg.cachedTransform.localScale.x;
		
		if (br > Screen.width - 10) {
			var newnpos = window.cachedTransform.localPosition;
			newnpos.x -= (br - Screen.width + 10);
			window.cachedTransform.localPosition = newnpos;
		}
		
		itm = itemToShow.itm;
		FillItemInfo();
	}

    private void FillItemInfo()
    {
        LanveLio loca = LanveLio.instance;
        itemimage.mainTexture = itm.image;
        // A stack shows its count before the plural name. A single item shows the singular name.
        if (itm.count > 1)
        {
            itemname.text = string.Format("{0} {1}", itm.count, itm.plname);
        }
        else
        {
            itemname.text = itm.name;
        }
        itemdesc.text = itm.desc;

        string usetype = itm.baseitem.hasStringData("usestype");
        string leveltype = itm.baseitem.hasStringData("leveltype");

        string stat2 = string.Empty;
        // Level text is looked up in three steps: a key for this exact level, then a caption key
        // formatted with the level, then the bare number.
        if (leveltype != "")
        {
            if (loca.KeyExists("itemleveldata_" + leveltype + "_" + itm.level))
            {
                stat2 = loca.Get("itemleveldata_" + leveltype + "_" + itm.level);
            }
            else if (loca.KeyExists("itemleveldata_" + leveltype + "_caption"))
            {
                stat2 = loca.Get("itemleveldata_" + leveltype + "_caption", itm.level);
            }
            else
            {
                stat2 = itm.level.ToString();
            }
        }
        // Uses text goes on its own line under the level text. It falls back the same way and ends
        // with the raw count plus "x", e.g. "3x".
        if (usetype != "")
        {
            if (stat2 != string.Empty)
            {
                stat2 = stat2 + "\n";
            }
            if (loca.KeyExists("itemusesdata_" + usetype + "_" + itm.uses))
            {
                stat2 = stat2 + loca.Get("itemusesdata_" + usetype + "_" + itm.uses);
            }
            else if (loca.KeyExists("itemusesdata_" + usetype + "_caption"))
            {
                // The caption gets both the use count and the localised text for the item's
                // varusestype.
                stat2 = stat2 + loca.Get("itemusesdata_" + usetype + "_caption", itm.uses, loca.Get("itemusesdata_varusestype_" + itm.varusestype));
            }
            else
            {
                stat2 = stat2 + itm.uses + "x";
            }
        }
        string iinfo = itm.GetSpecialInfo(2, CharacterScreen.mInst.playerChar);
        string spinfo = itm.GetSpecialInfo(3, CharacterScreen.mInst.playerChar);
        // Special info 2 is put before the other stats. Special info 3 is shown only when there
        // were no level or uses lines.
        if (iinfo != string.Empty)
        {
            if (stat2 == string.Empty)
            {
                stat2 = iinfo + "\n" + spinfo;
            }
            else
            {
                stat2 = iinfo + "\n" + stat2;
            }
        }

        stats1.text = itm.GetSpecialInfo(1, CharacterScreen.mInst.playerChar);
        stats2.text = stat2;
        string stat3 = string.Format("{0}: {1} {2}", loca.Get("text_weightcap"), itm.weight, loca.Get("text_weight"));
        // Breakable items add their breakage caption and quality under the weight line.
        if (itm.baseitem is IItemBreakable)
        {
            stat3 = stat3 + "\n" + itm.bfcaption + "\n" + itm.quality;
        }
        stats3.text = stat3;

        List<string> itemstateparts = new List<string>();
        if (itm.isMagical)
        {
            itemstateparts.Add(loca.Get("itemprop_magical"));
        }
        if (itm.isPersonal)
        {
            itemstateparts.Add(loca.Get("itemprop_personal"));
        }
        if (itm.isQuest)
        {
            itemstateparts.Add(loca.Get("itemprop_quest"));
        }
        if (itm.isBroken)
        {
            itemstateparts.Add(loca.Get("itemprop_broken"));
        }

        itemstate.text = KGFUtility.JoinToString<string>(itemstateparts, ", ");

        // Only the first two actions are reset here. bt3act is set in the caller branch below.
        bt1act = ItemAction.none;
        bt2act = ItemAction.none;

        if (caller != null)
        {
            bool used = false;
            // effs is the list that IndexOf maps each chosen effect into, and handleUseItem looks
            // the effect up again by that index.
            var effs = itm.baseitem.getByCondition(useactions);
            // Walks useactions in order. The first eligible action goes to bt1, the second to bt2,
            // and the loop stops. An action whose prereq is "level" and above the item's level is
            // skipped.
            foreach (string act in useactions)
            {
                if (itm.baseitem.hasAction(act))
                {
                    ItemEffect eff = itm.baseitem.getSpecificEffect(act, string.Empty, string.Empty);
                    if (!String.IsNullOrEmpty(eff.prereq) && eff.prereq == "level" && itm.level < eff.prereqval)
                    {
                        continue;
                    }
                    if (!used)
                    {
                        bt1.targetLabel.text = loca.Get(string.Format("inv_item{0}", act));
                        bt1act = ItemAction.use;
                        bt1eff = effs.IndexOf(eff);
                        used = true;
                    }
                    else
                    {
                        bt2.targetLabel.text = loca.Get(string.Format("inv_item{0}", act));
                        bt2act = ItemAction.use;
                        bt2eff = effs.IndexOf(eff);
                        break;
                    }
                }
            }
            // With no use action, bt1 falls back to eat, then drink, then equip. Drink is left out
            // for a "water" item with no uses left.
            if (!used)
            {
                if (itm.baseitem.hasAction("eat"))
                {
                    bt1.targetLabel.text = loca.Get("inv_itemconsumeeat");
                    bt1act = ItemAction.consume;
                }
                else if (itm.baseitem.hasAction("drink") && !(itm.baseitem.hasStringData("usestype") == "water" && itm.uses <= 0))
                {
                    bt1.targetLabel.text = loca.Get("inv_itemconsumedrink");
                    bt1act = ItemAction.consume;
                }
                else if (itm.slot != Item.EquipType.none)
                {
                    bt1.targetLabel.text = loca.Get("inv_itemequip");
                    bt1act = ItemAction.equip;
                }
            }

            // An equippable item gets equip on bt2 unless bt1 already has it. This replaces a
            // second use action picked above.
            if (bt1act != ItemAction.equip && itm.slot != Item.EquipType.none)
            {
                bt2.targetLabel.text = loca.Get("inv_itemequip");
                bt2act = ItemAction.equip;
            }

            NGUITools.SetActive(bt1.gameObject, bt1act != ItemAction.none);
            NGUITools.SetActiveChildren(bt1.gameObject, bt1act != ItemAction.none);
            NGUITools.SetActive(bt2.gameObject, bt2act != ItemAction.none);
            NGUITools.SetActiveChildren(bt2.gameObject, bt2act != ItemAction.none);

            // Personal and quest items cannot be deleted, so the delete button is hidden for them.
            if (!itm.isPersonal && !itm.isQuest)
            {
                NGUITools.SetActive(bt3.gameObject, true);
                bt3.targetLabel.text = loca.Get("inv_itemdelete");
                bt3act = ItemAction.delete;
            }
            else
            {
                NGUITools.SetActive(bt3.gameObject, false);
                bt3act = ItemAction.none;
            }

            {
                // The buttons sit below the description's measured height and the background grows
                // to fit. Example: a 60 px description puts the buttons at descy - 91 and sets the
                // background height to bgy - descy + 122.
                var size = MeasureTools.LabelPixelSize(itemdesc);
                setYPos(bt1, descy - size.y - 10.0f - 21.0f);
                setYPos(bt2, descy - size.y - 10.0f - 21.0f);
                setYPos(bt3, descy - size.y - 10.0f - 21.0f);
                setYSize(bg, bgy - descy + size.y + 20.0f + 42.0f);
            }
        }
        else
        {
            // With no slot widget there are no buttons, so the background only adds the 20 px
            // margin.
            bt1act = ItemAction.none;
            NGUITools.SetActive(bt1.gameObject, false);
            bt2act = ItemAction.none;
            NGUITools.SetActive(bt2.gameObject, false);
            NGUITools.SetActive(bt3.gameObject, false);

            var size = MeasureTools.LabelPixelSize(itemdesc);
            float newHeight = bgy - descy + size.y + 20.0f;
            setYSize(bg, newHeight);

            // Position item info dialog in respect to current screen (depends on screen size)
            var cam = NGUITools.FindInParents<Camera>(window.gameObject);
            var screenRect = cam.pixelRect;
            var bgRightMargin = 549.0f;
            var bgTopMargin = 46.0f;
            // Example: a 1024x768 camera rect at the origin with newHeight 200 gives vx = (1024 -
            // 549) / 2 + 40 = 277.5 and vy = (768 + 200) / 2 - 46 = 438.
            float vx = (screenRect.xMin + screenRect.xMax - bgRightMargin) / 2.0f + 40.0f;
            float vy = (screenRect.yMin + screenRect.yMax + newHeight) / 2.0f - bgTopMargin;
            Vector3 v = new Vector3(vx, vy, 0f);
            Vector3 vworld = cam.ScreenToWorldPoint(v);
            // ScreenToWorldPoint is given z 0, so the window's earlier local z is saved here and
            // put back after the world position is set.
            var curZPos = window.transform.localPosition.z;
            Debug.Log("v: " + v + "  vworld: " + vworld + " mrect " + screenRect, cam);
            window.transform.position = vworld;
            v = window.transform.localPosition;
            v.z = curZPos;
            window.transform.localPosition = v;
        }
        window.gameObject.SetActive(true);
    }
	
	/// <summary>
	/// No slot widget is stored, so FillItemInfo takes its branch with no buttons and a centred
	/// window.
	/// </summary>
	private void ShowItem(Item itemToShow) {
		useactions = GlobalSettings.charset.useactions;
		caller = null;
		visible = true;

        itm = itemToShow;
        FillItemInfo();
    }
	
	private void setYPos(UICraftyImageButton bt, float y) {
		var newPos = bt.transform.localPosition;
		newPos.y = y;
		bt.transform.localPosition = newPos;
	}
	
	/// <summary>
	/// Widget height is set through localScale.y, not through a size property.
	/// </summary>
	private void setYSize(UIWidget w, float y) {
		var newPos = w.cachedTransform.localScale;
		newPos.y = y;
		w.cachedTransform.localScale = newPos;
	}
	
	/// <summary>
	/// Outside battle this always returns true. In battle, a non-empty error key from
	/// checkInventoryUse shows that message, hides the popup and stops the action.
	/// </summary>
	private bool battleCheckBefore() {
		var bs = MCP.cp.bs;
		if (MCP.cp.inBattle) {
			string errorkey = bs.checkInventoryUse(CharacterScreen.mInst.playerChar);
			if (errorkey != string.Empty) {
				Messagebox.show(LanveLio.Loca(errorkey, CharacterScreen.mInst.playerChar.shortname));
				hide();
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// In battle, this tells the battle that the visual move is finished.
	/// </summary>
	private void battleCheckAfter() {
		if (MCP.cp.inBattle) {
			MCP.mInst.battle.VisualMoveDone(false,null);
		}
	}
	
	/// <summary>
	/// Runs the action bound to the pressed button. For a use button, "which" is the index of its
	/// effect among the item's use effects, which handleUseItem picks. The popup is always hidden
	/// at the end, even when no action ran.
	/// </summary>
	public void ExecAction(GameObject sender) {
		if (caller != null) {
			if (CharacterScreen.mInst.playerChar.canAct == true) {
				ItemAction action = ItemAction.none;
				int which = 0;
				// A sender with any other name leaves the action as none, so only hide runs.
				switch (sender.name) {
				case "btAction1":
					action = bt1act;
					which = bt1eff;
					break;
				case "btAction2":
					action = bt2act;
					which = bt2eff;
					break;
				case "btAction3":
					action = bt3act;
					which = 2;
					break;
				}
				string itemslot = caller.transform.parent.name;
				// The parent's name must have at least three characters for Substring(0,3).
				if (itemslot.Substring(0,3) == "et_") {
					// if the item is equipped, the container-name is prefixed with "et_"
					// and needs to be removed or all other calls are wrong
					itemslot = itemslot.Substring(3);
				}
				if (action == ItemAction.consume) {
					if (battleCheckBefore()) {
						CharacterScreen.mInst.playerChar.consumeItem(itemslot, false);
						CharacterScreen.mInst.UpdateAll();
						battleCheckAfter();
					}
				} else if (action == ItemAction.equip) {
					caller.autoequipItem();
				} else if (action == ItemAction.use) {
					handleUseItem(which);
				} else if (action == ItemAction.delete) {
					// Delete passes the parent's full name, without the "et_" prefix being
					// removed.
					CharacterScreen.mInst.DeleteItem(caller.transform.parent.name);
					CharacterScreen.mInst.UpdateAll();
				}
			} else {
				Messagebox.show(LanveLio.Loca("text_incapacitated", CharacterScreen.mInst.playerChar.shortname),false);
			}
		}
		hide();
	}
	
	/// <summary>
	/// A "multiplestuff" exception is flattened into its data entries. "nomoreuses" adds the
	/// localised text for the item's uses type, "executescript" adds its script text, and any other
	/// message is added to the response as it is.
	/// </summary>
	private void HandleOperateItemException(RPGException excomm, ref string script, ref string response, int which = 0) {
		List<RPGException> exclist = new List<RPGException>();
		if (excomm.Message == "multiplestuff") {
			foreach (var exo in excomm.data) {
				exclist.Add(exo as RPGException);
			}
		} else {
			exclist.Add(excomm);
		}
		foreach (var ex in exclist) {
			if (ex.Message == "nomoreuses") {
				var IEff = (ItemEffect)ex.data[0];
				string usestype = IEff.ofitem.baseitem.hasStringData("usestype");
				response += LanveLio.Loca("itemuses_nomoreuses_"+usestype);
			} else if (ex.Message == "executescript") {
				script += (string)ex.data[0];
			} else {
				response += ex.Message;
			}
		}
	}
	
	/// <summary>
	/// Runs after the player picks a target item in the ChooseItem dialog. The effect is applied to
	/// the chosen entry, then the calling item is used on eff.on. Each call catches its own
	/// exceptions, so the second still runs if the first throws.
	/// </summary>
	private void ChooseItemResponse(bool ok, ItemSet.ItemEntry which, int who, int whicheff) {
		if (ok) {
			if (battleCheckBefore()) {
				var pc = CharacterScreen.mInst.playerChar;
				var effs = itm.baseitem.getByCondition(useactions);
				var eff = effs[whicheff];
				string response = string.Empty;
				string script = string.Empty;
				try {
					response = pc.operateItem(which, eff.which, eff);
				} catch (RPGException eEffect) {
					HandleOperateItemException(eEffect, ref script, ref response);
				}
				try {
					response += pc.operateItem(caller.ie, eff.on);
				} catch (RPGException eCaller) {
					HandleOperateItemException(eCaller, ref script, ref response);
				}
				if (!string.IsNullOrEmpty(response)) {
					Messagebox.show(response);
				}
				if (!string.IsNullOrEmpty(script)) {
					// curchar is the position in the party list of the character the chosen entry
					// came from. Example: the third character gives 2. If no id matches, it equals
					// the party size.
					int charIndexScrCurchar = 0;
					foreach (var pechr in MCP.cp.ap.character) {
						if (pechr.id == which.originpc) {
							break;
						}
						charIndexScrCurchar++;
					}
					// itemslot and curchar are put at the start so the item script can refer to
					// them.
					script = "var itemslot = \"" + which.originslot + "\";\nvar curchar = " + charIndexScrCurchar + ";\n" + script;
					Debug.LogWarning("Executing Item script:\n"+script);
					MCP.mInst.currentLocation.engine.Execute(script);
				}
				CharacterScreen.mInst.UpdateAll();
				battleCheckAfter();
			}
		}
	}
	
	/// <summary>
	/// The popup is hidden first. Poison effects need a class that can use poison. "chooseitem"
	/// effects wait for the ChooseItem dialog, and any other effect runs at once.
	/// </summary>
	private void handleUseItem(int which) {
		hide();
		var effs = itm.baseitem.getByCondition(useactions);
		var pc = CharacterScreen.mInst.playerChar;
		var eff = effs[which];
		if (eff.on == "poison" && !pc.klasse.canUsePoison) {
			Messagebox.show(LanveLio.Loca("inv_cannotusepoison", pc.shortname));
			return;
		}
		if (eff.type == "chooseitem") {
			ChooseItem.ShowOneChar(new string[]{
				LanveLio.Loca("inv_useitem", itm.name),
				"inv_chooseitem_"+eff.which
			}, pc, delegate(bool ok, ItemSet.ItemEntry whichentry, int who) {
				// ChooseItemResponse reads the itm and caller fields when it runs, not values
				// captured here. Only the effect index is captured.
				ChooseItemResponse(ok, whichentry, who, which);
			}, eff.which);
		} else {
			if (battleCheckBefore()) {
				string response = string.Empty;
				string script = string.Empty;
				try {
					response = pc.operateItem(caller.ie, eff.on);
				} catch (RPGException ex) {
					HandleOperateItemException(ex, ref script, ref response);
				}
				if (!string.IsNullOrEmpty(response)) {
					Messagebox.show(response);
				}
				if (!string.IsNullOrEmpty(script)) {
					int charIndexScrCurchar = 0;
					foreach (var pechr in MCP.cp.ap.character) {
						// Same party-index search as in ChooseItemResponse, but keyed by the
						// calling item's origin character.
						if (pechr.id == caller.ie.originpc) {
							break;
						}
						charIndexScrCurchar++;
					}
					script = "var itemslot = \"" + caller.ie.originslot + "\";\nvar curchar = " + charIndexScrCurchar + ";\n" + script;
					Debug.LogWarning("Executing Item script:\n"+script);
					MCP.mInst.currentLocation.engine.Execute(script);
				}
				CharacterScreen.mInst.UpdateAll();
				battleCheckAfter();
			}
		}
	}
	
	private void hide() {
        visible = false;
		window.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Uses mInst, so Start must already have run on the scene's ItemInfo.
	/// </summary>
	public static void Show(CraftyDDItem itemToShow) {
		mInst.ShowItem(itemToShow);
	}

    public static void Show(Item itemToShow)
    {
        mInst.ShowItem(itemToShow);
    }

    
}
