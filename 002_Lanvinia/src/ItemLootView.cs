/*
 * Lets the player drag an item out of a loot list onto a character's drop target. A drag records
 * the item's resting position; on drop the target is asked whether it can take the item, and the
 * item is either added to that character and removed from the loot via the LootController, or
 * tweened back to where it was. Stacks of more than one ask for an amount first and are split into
 * full stacks when the amount exceeds one stack.
 */
using UnityEngine;
using PRIVIVAN;
using PRIVIVAN.Model;

public class ItemLootView : CraftyDDItem {
	public LootController tr;
	public ItemSet.ItemEntry origitem;
	public int itempos = 0;
	int maxCount = 0;
	
	private Vector3 oldlocalpos;
	
	/// <summary>
	/// Shown count; the label is hidden at zero, which is how non-stackable items show no number.
	/// </summary>
	private int _count;
	public int count {
		get {
			return _count;
		}
		set {
			_count = value;
			lblCount.text = _count.ToString();
			lblCount.gameObject.SetActive(_count != 0);
		}
	}
	public void SetItem(ItemSet.ItemEntry newitem)
	{
		origitem = newitem;
		itm = newitem.item;
		texImage.mainTexture = itm.image;
		if (itm.isStackable) {
			count = itm.count;
		} else {
			count = 0;
		}
	}


	
	/// <summary>
	/// Reparents to the original parent, slides back to the position saved when the drag began and
	/// tells children to recheck their parent.
	/// </summary>
	protected void moveback()
	{
		mTrans.parent = mParent;
		TweenPosition.Begin(gameObject, 0.2f, oldlocalpos);
		BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
	}
	
	protected override void Drop() {
		Collider col = UICamera.lastHit.collider;
		DropCharView container = (col != null) ? col.gameObject.GetComponent<DropCharView>() : null;
			
		// A first check for one free slot with no weight; the weight of the real amount is checked
		// later.
		if(container != null && container.canAdd(1, 0))
		{
			if(itm.isStackable && itm.count > 1)
			{
				CraftyInputBox.Show("text_askstackable", 0, itm.count, 1, itm.count, delegate(bool success, int val) {
					Item itemtoadd = null;
					if(success && val > 0)
					{
						// Example with itemsPerStack 20 and val 45: packsneeded is 2, the
						// remainder 5 makes it 3, and the loop adds stacks of 20, 20 and 5; with
						// val 40 the remainder is 0, so two stacks of 20.
						if(val > itm.baseitem.itemsPerStack)
						{
							int packsneeded = val / itm.baseitem.itemsPerStack;
							if(val % itm.baseitem.itemsPerStack > 0)
							{
								packsneeded += 1;
							}
							
							itemtoadd = new Item(itm);
							itemtoadd.count = val;
							// Weight is checked once for the whole amount, together with the
							// number of slots all stacks need.
							if(container.canAdd(packsneeded, itemtoadd.weight))
							{
								for(int i = 0 ; i < packsneeded; i++)
								{
									itemtoadd = new Item(itm);
									if(i != packsneeded - 1)
									{
										itemtoadd.count = itm.baseitem.itemsPerStack;
									}
									else
									{
										if(val % itm.baseitem.itemsPerStack > 0)
										{
											itemtoadd.count = val % itm.baseitem.itemsPerStack;
										}
										else
										{
											itemtoadd.count = itm.baseitem.itemsPerStack;
										}
									}
									
									container.addItemToPC(itemtoadd);
								}
							}
							else
							{
								// Nothing was moved, so the loot keeps its full count and the item
								// returns.
								val = 0;
								// If slots suffice with no weight, weight was the limit; otherwise
								// the inventory lacks slots.
								if(container.canAdd(packsneeded, 0))
								{
									container.ShowMaxcarryweightError();
								}
								else
								{
									Messagebox.show(string.Format(LanveLio.Loca("text_inventoryfull"), container.cname), false);
								}
							}
						}
						else
						{
							itemtoadd = new Item(itm);
							itemtoadd.count = val;
							if(container.canAdd(1, itemtoadd.weight))
							{
								container.addItemToPC(itemtoadd);
							}
							else
							{
								val = 0;
								container.ShowMaxcarryweightError();
							}
						}
						
						itm.count -= val;
						
						// count still holds the stack size from before the subtraction, so this
						// holds only when the whole stack was taken.
						if(val == count)
						{
							tr.removeItemFromLoot(itempos);
							Destroy(gameObject);
						}
						else
						{
							count = itm.count;
							moveback();
						}									
					}
					else
					{
						mTrans.parent = mParent;
						TweenPosition.Begin(gameObject, 0.2f, oldlocalpos);
						BroadcastMessage("CheckParent", SendMessageOptions.DontRequireReceiver);
					}
				});
			}
			else
			{
				Item itemtoadd = new Item(itm);
				if(container.canAdd(1, itemtoadd.weight))
				{
					// The loot entry is removed before the item is added and this view destroyed.
					tr.removeItemFromLoot(itempos);
					container.addItemToPC(itemtoadd);
					Destroy(gameObject);
				}
				else
				{
					if(container.canAdd(1, 0))
					{
						container.ShowMaxcarryweightError();
					}
					else
					{
						Messagebox.show(string.Format(LanveLio.Loca("text_inventoryfull"), container.cname), false);
					}
				    moveback();
				}
			}
		}
		else
		{
			moveback();
		}
	}

	protected override void OnDrag(Vector2 delta)
	{
		//Start Drag
		if (UICamera.currentTouchID > -2 && !mIsDragging)
		{
			// Saved only when a drag starts, with z forced to BaseZ, so moveback returns to the
			// pre-drag spot.
			oldlocalpos = mTrans.localPosition;
			oldlocalpos.z = BaseZ;
		}
		
		base.OnDrag(delta);
	}
	
	/// <summary>
	/// Empty override so a click shows nothing.
	/// </summary>
	protected override void OnClick()
	{
		// Disable Item Tooltip
	}
}
