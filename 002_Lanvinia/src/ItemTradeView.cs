/*
 * Shows one item in a trade or blacksmith list and keeps the amount the player has chosen from it.
 * An item with a non-empty origin slot is one being sold from a character, and there the count is
 * clamped to the owned stack, the label shows what remains and the icon greys out once all is
 * chosen. Tooltips are built in one of three ways: trader price details, a global tooltip from the
 * owning character, or blacksmith repair details. Clicking reports to the ITrader and moves the
 * highlight to this item.
 */
using UnityEngine;
using PRIVIVAN;


public class ItemTradeView : MonoBehaviour {
	
	public int price;
	public PRIVIVAN.Model.Item item;
	public UITexture tex;
	public ITrader tr;
	public UILabel labelCount;
	public UISprite magicovl;
	public UISprite brokenovl;
	public bool isBlacksmith;
	public bool isGlobal = false;
	
	public PRIVIVAN.Model.ItemSet.ItemEntry origitem;
	
	private bool isSale = false;
	private int maxCount = 0;
	
	private int _count;
	public int count {
		get {
			return _count;
		}
		set {
			_count = value;
			// Example for a sale with maxCount 5: count 2 shows 3; count 7 is clamped to 5, shows
			// 0 and greys the icon.
			if(isSale)
			{
				if(_count > maxCount)
				{
					_count = maxCount;
				}

				setSoldOut(_count >= maxCount);

				labelCount.text = (this.maxCount - _count).ToString();
				labelCount.gameObject.SetActive(_count > 1 || maxCount > 1);
			}
			else
			{
				labelCount.text = _count.ToString();
				labelCount.gameObject.SetActive(_count != 0);
			}
		}
	}

	public void setSoldOut(bool isout)
	{
		if (isout) {
			tex.color = new Color(0.3f, 0.3f, 0.3f, 1); 
		}
		else
		{
			tex.color = new Color(1, 1, 1, 1); 
		}
	}
	
	public void SetItem(PRIVIVAN.Model.ItemSet.ItemEntry newitem)
	{
		// Holds new entry and item objects built from the given ones rather than the passed
		// references.
		origitem = new PRIVIVAN.Model.ItemSet.ItemEntry(newitem);
		item = new PRIVIVAN.Model.Item(newitem.item);
		price = newitem.price;
		tex.mainTexture = item.image;
		isSale = (newitem.originslot != string.Empty);
		if (isSale) {
			maxCount = item.count;
		}

		if(magicovl != null)
		{
			NGUITools.SetActive(magicovl.gameObject, item.recognized && item.baseitem.idable);
		}
		
		if(brokenovl != null)
		{
			NGUITools.SetActive(brokenovl.gameObject, item.isBroken);
		}
		
		// Runs the setter; a sale item with a stack count of 0 is greyed at once because 0 >= 0.
		count = 0;
	}

	public void OnTooltip(bool show)
	{
        if (show)
        {
			LanveLio cl = LanveLio.instance;
            string tooltip = string.Empty;
            string itemquality = string.Empty;
            string name = this.item.name;
			if (!isGlobal && !isBlacksmith)
            {
				if (this.item.baseitem as PRIVIVAN.Model.WeaponDefinition != null)
				{
					itemquality = this.item.GetSpecialInfo(1) + "\n" + this.item.GetSpecialInfo(2);
					// Weapons get a third info line only when kkfrom is above zero.
					if ((this.item.baseitem as PRIVIVAN.Model.WeaponDefinition).kkfrom > 0)
					{
						itemquality += "\n" + this.item.GetSpecialInfo(3);
					}
				}
				else
				{
					string si1 = this.item.GetSpecialInfo(1);
					string si2 = this.item.GetSpecialInfo(2);
					
					// Joins the two info lines, dropping whichever is empty so no stray newline
					// appears.
					if (string.IsNullOrEmpty(si2))
					{
						itemquality = si1;
					}
					else if (string.IsNullOrEmpty(si1))
					{
						itemquality = si2;
					}
					else
					{
						itemquality = si1 + "\n" + si2;
					}
				}

				tooltip = cl.Get("text_traderiteminfo", cl.GetPrice(price), cl.GetWeight(item.baseitem.weight), itemquality);
				// The description follows on the next line, or after a blank line when quality
				// lines come first.
				if (itemquality == string.Empty) {
					tooltip += "\n" + item.desc; 
				} else {
					tooltip += "\n\n" + item.desc; 
				}
			}
			else if (isGlobal)
			{
				string[] globalTooltip = item.GetTooltip(MCP.cp.ap.character[origitem.originpc]);
                name = globalTooltip[0];
                tooltip = globalTooltip[1];
			}
			else if (isBlacksmith)
			{
				tooltip = string.Format(cl.Get("text_blacksmithiteminfo"), cl.GetPrice(BlacksmithController.calcFinalPrice(price)), item.bfcaption, item.quality, MCP.cp.ap.character[origitem.originpc].shortname);
			}
			
			// Swaps the white colour tag for red throughout the text.
			tooltip = tooltip.Replace("[FFFFFF]", "[FF0000]");
			
			UICraftyTooltip.ShowText(name, tooltip, collider.transform.position);
        } else {
			UICraftyTooltip.ShowText(null, string.Empty);
		}
    }
	
	public void OnClick() {
		Debug.Log("Item Clicked, item is " + item + " count is " + count, this);
		tr.ItemClicked(this);
		// The broadcast reaches this item as well, so its own tint is set afterwards to leave only
		// it highlighted.
		transform.parent.BroadcastMessage("doTint", false, SendMessageOptions.DontRequireReceiver);
		GetComponent<UICraftyColorTint>().doTint(true);
	}
}
