using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A list of items and prices, mostly used for loot and trading items.
	/// </summary>
	public class ItemSet
	{
		/// <summary>
		/// A single entry of a list of items and prices
		/// </summary>
		public class ItemEntry
		{
			/// <summary>
			/// The price.
			/// </summary>
			public int price = 0;

			/// <summary>
            /// The origin of each item.
			/// </summary>
            public int originpc = 0;

			public string originslot = "";

            /// <summary>
            /// The item.
            /// </summary>
            public Item item = null;

			/// <summary>
			/// Chance that the item will be available when initializing from xml
			/// </summary>
			public int chance = 0;

			public int ItemCount
			{
				get {
					if (item == null) {
						return 0;
					}
					return item.count;
				}
			}

			public int TotalPrice
			{
				get {
					// Price is per item, so the total scales with the stack count; an entry
					// without an item totals 0.
					return price * ItemCount;
				}
			}

			/// <summary>
			/// Convenience constructor that will initialize the originslot with the default value ""
			/// </summary>
			public ItemEntry() : base()
			{
				originslot = "";
			}

            public ItemEntry(ItemEntry copyfrom) : this()
			{
				price = copyfrom.price;
				originpc = copyfrom.originpc;
				originslot = copyfrom.originslot;
				item = new Item(copyfrom.item);
				chance = copyfrom.chance;
			}

			public override string ToString()
			{
				return "ItemEntry(price: "+price+", Item: "+item.ToString()+")";
			}
        }

		/// <summary>
		/// The entries of an item set.
		/// </summary>
        public List<ItemEntry> entry = null;

		/// <summary>
		/// Initializes a new instance of the <see cref="Model.ItemSet"/> class.
		/// </summary>
        public ItemSet()
        {
            entry = new List<ItemEntry>();
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="Model.ItemSet"/> class as a full copy of the given ItemSet.
		/// </summary>
		/// <param name="copyfrom">Copyfrom.</param>
        public ItemSet(ItemSet copyfrom)
        {
            entry = new List<ItemEntry>();
            if (copyfrom != null && copyfrom.entry != null)
            {
                for (int i = 0; i < copyfrom.entry.Count; ++i)
                {
                    entry.Add(new ItemEntry(copyfrom.entry[i]));
                }
            }
        }

        /// <summary>
        /// Removes all entries with count == 0 from the entry list.
        /// </summary>
        public void cleanup()
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be checked.
            for (int i = entry.Count - 1; i >= 0; --i)
            {
                if (entry[i].item.count == 0)
                {
                    entry.RemoveAt(i);
                }
            }
        }

		/// <summary>
		/// Reads a list of items an prices from an xml node.
		/// </summary>
		/// <param name="root">The xml node containing the list of items.</param>
		/// <param name="defaultcount">The default item count for each item in the node, wherever count isn't explicitly defined per item.</param>
        public void read(XmlNode root, int defaultcount = 1)
        {
            if (null == root)
            {
                return;
            }
            XmlNodeList items = root.SelectNodes("item");
            // Entries are cleared only after a non-null root, so read(null) leaves the existing
            // list untouched.
            entry.Clear();
            foreach (XmlNode node in items)
            {
                ItemEntry newEntry = new ItemEntry();
                try
                {
                    newEntry.price = XmlTools.tryGetInnertextInt(node, 0, false);
                    // A missing or unreadable id yields -1, which is turned into an exception so
                    // the node is logged and skipped instead of aborting the whole list.
                    int itemid = XmlTools.tryGetAttributeInt(node.Attributes["id"], -1, true);
                    if (itemid == -1)
                        throw new Exception("ItemSet XML-Read: Missing required attribute id");
                    
                    int count = XmlTools.tryGetAttributeInt(node.Attributes["count"], defaultcount, false);
                    newEntry.item = new Item(itemid);
                    newEntry.item.count = count;
                    newEntry.chance = XmlTools.tryGetAttributeInt(node.Attributes["chance"], 100, false);
                    entry.Add(newEntry);
                }
                catch(Exception e)
                {
                    MCPIF.LogWarning("Error reading node "+node.OuterXml+": "+e);
                }
            }
        }

		public void sort() {
			entry.Sort(SortList);
		}

		public void rollChanceAndPrice(float minPriceMult, float maxPriceMult, int randseed = -1) {
			// The global Unity random seed is saved so that a fixed randseed gives repeatable
			// results without leaving the shared generator in that state afterwards.
			int index = 0, oldseed = UnityEngine.Random.seed;
			if (randseed != -1) {
				UnityEngine.Random.seed = randseed;
			}
			// Index only advances when an entry is kept, because RemoveAt shifts the next entry
			// into the current position.
			while (index < entry.Count) {
				ItemEntry curentry = entry [index];
				// Range(0, 100) on ints yields 0..99, so an entry with chance 100 is always kept
				// and chance 0 is always removed; chance 30 keeps it for rolls 0..29.
				int rndval = UnityEngine.Random.Range (0, 100);
				if (rndval >= curentry.chance) {
					entry.RemoveAt (index);
				} else {
					// Scales the price by a random factor between the two multipliers, rounded to
					// the nearest whole unit; e.g. price 40 with factor 1.25 becomes 50. Only
					// entries that survive the chance roll are repriced.
					curentry.price = UnityEngine.Mathf.RoundToInt (curentry.price * UnityEngine.Random.Range (minPriceMult, maxPriceMult));
					index++;
				}
			}
			if (randseed != -1) {
				UnityEngine.Random.seed = oldseed;
			}
		}

		public void SetItem(Item itm, int count, int price)
		{
			// GetItem returns a fresh empty entry when no item id matches, so a null item marks
			// the not-found case.
			ItemEntry tmp = GetItem (itm);
			if (tmp.item == null) {
				// The given item instance is stored directly, and its count is overwritten with
				// the new count.
				tmp.item = itm;
				tmp.price = price;
				tmp.item.count = count;
				entry.Add (tmp);
			}
			tmp.item.count = count;
		}

        /// <summary>
        /// Returns true, if the itemset contains any item with the same itemid
        /// </summary>
        /// <returns><c>true</c>, if item was contained, <c>false</c> otherwise.</returns>
        /// <param name="item">Item.</param>
        public bool ContainsItem(Item item)
        {
			return entry.Exists (entryItem => entryItem.item.itemid == item.itemid);
        }

        /// <summary>
        /// Returns the matching Itementry for the given item, or a new Itementry with null values.
        /// </summary>
        /// <returns>The item entry from itemset, if item is contained, a new empty ItemEntry instance otherwise.</returns>
		/// <param name="itm">Itm.</param>
        public ItemEntry GetItem(Item itm)
        {
            foreach (ItemEntry e in entry)
            {
                if (e.item.itemid == itm.itemid)
                    return e;
            }
            return new ItemEntry();
        }

        public ItemEntry GetItemEntry(ItemEntry itme)
        {
            foreach (ItemEntry e in entry)
            {
                if (e.originpc == itme.originpc && e.originslot == itme.originslot
						&& e.item.level == itme.item.level && e.item.uses == itme.item.uses
						&& e.item.itemid == itme.item.itemid)
                    return e;
            }
            return new ItemEntry();
        }

		public void SetItemEntry(ItemEntry itme, int count, int price)
		{
			ItemEntry tmp = GetItemEntry (itme);
			if (tmp.item == null) {
				tmp.item = new Item(itme.item.itemid);
				tmp.originpc = itme.originpc;
				tmp.originslot = itme.originslot;
				tmp.price = price;
				tmp.item.count = count;
				entry.Add (tmp);
			}
			tmp.item.count = count;
		}

		public void AddItem(Item itm, int count)
		{
			ItemEntry itme = new ItemEntry();
			itme.item = itm;
			// Matching uses origin, level, uses and item id, so the same item from a different
			// origin or with different uses gets its own entry.
			ItemEntry existing = GetItemEntry (itme);
			if (existing.item == null) {
				// A copy with count 0 is added so the count line below works the same for new and
				// existing entries.
				existing.item = new Item (itm);
				existing.item.count = 0;
				entry.Add (existing);
			}
			existing.item.count += count;
		}

		int SortList(ItemEntry a, ItemEntry b) {
			// Sorts by equipment slot, then weapons by skill, then by price ascending.
			int res = a.item.slot.CompareTo(b.item.slot);
			if(res != 0)
				return res;
			
			if (a.item.slot == Item.EquipType.weapon) {
				WeaponDefinition def1 = a.item.baseitem as WeaponDefinition, def2 = b.item.baseitem as WeaponDefinition;
				// Weapons whose base item is not a WeaponDefinition skip the skill comparison and
				// fall through to price.
				if(def1 != null && def2 != null) {
					res = def1.skill.CompareTo(def2.skill);
					if(res != 0)
						return res;
				}
			}
			return a.price.CompareTo(b.price);
		}

        public override string ToString()
        {
            string str = "[Itemset:\n";
            foreach (ItemEntry e in entry)
            {
                str = str + e.item.count + "x " + e.item.name + " (" + e.item.itemid + ")\n";
            }
            str += "]";
            return str;
        }

        public void Merge(ItemSet m)
        {
            foreach(ItemEntry e in m.entry) {
                if (ContainsItem(e.item))
                {
                    for(int i = 0; i < entry.Count; i++)
                    {
                        if (e.item.itemid == entry[i].item.itemid)
                        {
                            // The incoming entry object itself replaces the first entry with the
                            // same item id, so both sets share it afterwards; entries are matched
                            // by item id only.
                            entry[i] = e;
                            break;
                        }
                    }
                }
                else
                {
                    // The entry is added by reference, not copied.
                    entry.Add(e);
                }
            }
        }

        public int ContainerCount
        {
            get
            {
                int ret = 0;
                foreach (ItemEntry e in entry)
                {
                    if (e.item.isStackable)
                        ret += (int)(e.ItemCount / e.item.baseitem.itemsPerStack) + ((e.ItemCount % e.item.baseitem.itemsPerStack > 0) ? 1 : 0);
                    else
                        ret += e.ItemCount;
                }
                return ret;
            }
        }

        /// <summary>
        /// Adds each item's weight once per entry, not multiplied by ItemCount.
        /// </summary>
        public int TotalWeight
        {
            get
            {
                int ret = 0;
                foreach (ItemEntry e in entry)
                {
                    ret += e.item.weight;
                }
                return ret;
            }
        }
    }
}
