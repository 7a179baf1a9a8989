using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace PRIVIVAN.Model {
	/// <summary>
	/// One item (or stack) in an inventory or item set. Only its own state is saved; everything
	/// else comes from its definition in ItemDefinition.repo.
	/// </summary>
	[Serializable]
	public class Item {
		public enum EquipType { none, arm, belly, chest, coat, head, leg, neck, ring, shield, shoe, underleg, upperarm, weapon }

		public int itemid;
		public int count;
		public int level;
		public int uses;
		public int BF;
		public bool isBroken;
		public bool isMagical;
		public bool recognized;
		public string varusestype;
		public DSATime expires;
		[XmlIgnore]
		public string hlpslot;

		public Item() {
			varusestype = "";
		}

		public Item(int itemid) : this() {
			this.itemid = itemid;
			count = 1;
			executeOnSpawn();
		}

		public Item(Item copy) {
			itemid = copy.itemid;
			count = copy.count;
			level = copy.level;
			uses = copy.uses;
			BF = copy.BF;
			isBroken = copy.isBroken;
			isMagical = copy.isMagical;
			recognized = copy.recognized;
			varusestype = copy.varusestype;
			expires = copy.expires;
		}

		public ItemDefinition baseitem { get { return ItemDefinition.repo[itemid]; } }
		public string name { get { return LanveLio.Loca("item_" + itemid + "_sin"); } }
		public string desc { get { return LanveLio.Loca("item_" + itemid + "_desc"); } }
		public string plname { get { return LanveLio.Loca("item_" + itemid + "_plu"); } }
		public string bfcaption { get { return LanveLio.Loca("item_bfcaption", BF); } }
		/// <summary>
		/// The state as a word: broken, or how far BF has risen above baseBF (0 to 3 and more).
		/// </summary>
		public string quality { get { return LanveLio.Loca("item_quality_" + (isBroken ? "broken" : Mathf.Clamp(BF - baseBF, 0, 3).ToString())); } }
		/// <summary>
		/// An add-on's item image of that name, else the general image item/name.
		/// </summary>
		public Texture2D image { get { return GlobalImgRepo.ContainsItem(baseitem.image) ? GlobalImgRepo.GetItem(baseitem.image) : GlobalImgRepo.Get("item/" + baseitem.image); } }
		/// <summary>
		/// Picks the battle model among those of the item's dispclass, the same for every item of an id.
		/// </summary>
		public int itemrep { get { return itemid; } }
		/// <summary>
		/// The inventory slots the stack needs.
		/// </summary>
		public int slots { get { return (count + baseitem.itemsPerStack - 1) / baseitem.itemsPerStack; } }
		/// <summary>
		/// The weight of the whole stack.
		/// </summary>
		public int weight { get { return baseitem.weight * count; } }
		public int baseBF { get { IItemBreakable b = baseitem as IItemBreakable; return b != null ? b.baseBF : 0; } }
		public EquipType slot { get { return baseitem.slot; } }
		public bool isStackable { get { return baseitem.itemsPerStack > 1; } }
		public bool isPersonal { get { return baseitem.hasEffect("personal"); } }
		public bool isQuest { get { return baseitem.hasEffect("questitem"); } }
		public bool isUnbreakable { get { return baseitem.hasEffect("unbreakable"); } }

		/// <summary>
		/// Backpack slots take anything; the puppet slots only items made for them.
		/// </summary>
		public bool canEquipOn(string pos) {
			EquipType et;
			return pos.Contains(PlayerCharacter.inventoryLeftSlotsPrefix) || GlobalSettings.charset.puppet.TryGetValue(pos, out et) && et == slot;
		}

		/// <summary>
		/// Break check: 2W6 at or below BF breaks the item. Unbreakable items never break and roll nothing.
		/// </summary>
		public bool checkBF(ref int dmg) {
			if (isUnbreakable) {
				return false;
			}
			dmg = Dice.roll(6, 0, 2);
			return dmg <= BF;
		}

		public bool checkBF() {
			int dmg = 0;
			return checkBF(ref dmg);
		}

		/// <summary>
		/// Info lines: for weapons 1 damage (with the KK bonus of pc), 2 AT/PA, 3 the KK bonus rule;
		/// for armor 1 RS, 2 AT/PA; "" otherwise.
		/// </summary>
		public string GetSpecialInfo(int which, PlayerCharacter pc = null) {
			WeaponDefinition w = baseitem as WeaponDefinition;
			ArmorDefinition a = baseitem as ArmorDefinition;
			if (w != null) {
				switch (which) {
					case 1: return LanveLio.Loca("iteminfo_damage", w.damage, pc != null ? w.kkmod(pc.attr("KK")) : 0);
					case 2: return LanveLio.Loca("iteminfo_atpa", w.at, w.pa);
					case 3: return LanveLio.Loca("iteminfo_kk", w.kkfrom, w.kkevery);
				}
			} else if (a != null) {
				switch (which) {
					case 1: return LanveLio.Loca("iteminfo_armor", a.armor);
					case 2: return LanveLio.Loca("iteminfo_atpa", a.at, a.pa);
				}
			}
			return "";
		}

		/// <summary>
		/// Caption and text of a tooltip: the info lines (the damage with the KK bonus of pc), then the
		/// description.
		/// </summary>
		public string[] GetTooltip(PlayerCharacter pc = null) {
			List<string> info = new List<string> { GetSpecialInfo(1, pc), GetSpecialInfo(2), GetSpecialInfo(3) };
			info.RemoveAll(string.IsNullOrEmpty);
			return new string[] { name, info.Count > 0 ? string.Join("\n", info.ToArray()) + "\n\n" + desc : desc };
		}

		/// <summary>
		/// Sets up a new item, or one whose id was changed, from its definition and its spawn effects.
		/// </summary>
		public void executeOnSpawn() {
			BF = baseBF;
			recognized = !baseitem.idable;
			foreach (ItemEffect ie in baseitem.getByCondition("spawn")) {
				if (ie.type == "uses") {
					uses = ie.mod;
				} else if (ie.type == "expire") {
					expires = new DSATime(MCPIF.currentTimeL + ie.duration * DSATime.oneHourLong);
				}
			}
		}
	}
}
