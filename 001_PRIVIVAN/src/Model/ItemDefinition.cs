using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// The data every item of one id shares, read from an item element:
	/// &lt;item id="1" type="Weapon" slot="weapon" value="40" weight="80" stack="1" canuse="warrior,dwarf"&gt;
	/// (optional image, prefdisp, dispclass, idable, twohanded) with &lt;effect on="equip" type="checkbonus"
	/// which="..." mod="1"/&gt; children; weapons and armor add a &lt;weapon&gt; or &lt;armor&gt; child.
	/// </summary>
	public class ItemDefinition {
		public static Dictionary<int, ItemDefinition> repo = new Dictionary<int, ItemDefinition>();

		protected int _origid;
		protected List<ItemEffect> _effects;
		protected List<string> _canuse;

		public int itemsPerStack { get; protected set; }
		public int val { get; protected set; }
		public int weight { get; protected set; }
		public bool idable { get; protected set; }
		public bool twohanded { get; protected set; }
		public ItemType itemtype { get; protected set; }
		public Item.EquipType slot { get; protected set; }
		public string image { get; protected set; }
		public string prefdisp { get; protected set; }	// name of the model to show in battle
		public string dispclass { get; protected set; }	// ItemClass of the models to choose from otherwise

		public ItemDefinition() {}

		public virtual void load(XmlNode oneitem) {
			_origid = XmlTools.tryGetAttributeInt(oneitem.Attributes["id"], -1, true);
			itemtype = (ItemType) Enum.Parse(typeof(ItemType), XmlTools.tryGetAttribute(oneitem.Attributes["type"], "General"));
			slot = (Item.EquipType) Enum.Parse(typeof(Item.EquipType), XmlTools.tryGetAttribute(oneitem.Attributes["slot"], "none"));
			val = XmlTools.tryGetAttributeInt(oneitem.Attributes["value"], 0, true);
			weight = XmlTools.tryGetAttributeInt(oneitem.Attributes["weight"], 0, true);
			itemsPerStack = XmlTools.tryGetAttributeInt(oneitem.Attributes["stack"], 1, true);
			idable = XmlTools.tryGetAttribute(oneitem.Attributes["idable"], "false") == "true";
			twohanded = XmlTools.tryGetAttribute(oneitem.Attributes["twohanded"], "false") == "true";
			image = XmlTools.tryGetAttribute(oneitem.Attributes["image"], "");
			prefdisp = XmlTools.tryGetAttribute(oneitem.Attributes["prefdisp"], "");
			dispclass = XmlTools.tryGetAttribute(oneitem.Attributes["dispclass"], "");
			_canuse = new List<string>(XmlTools.tryGetAttribute(oneitem.Attributes["canuse"], "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			_effects = new List<ItemEffect>();
			foreach (XmlNode n in oneitem.SelectNodes("effect")) {
				_effects.Add(new ItemEffect(n, _origid));
			}
		}

		/// <summary>
		/// The ids of all items with an effect triggered by on.
		/// </summary>
		public static List<int> getIdByOn(string on) {
			List<int> ret = new List<int>();
			foreach (KeyValuePair<int, ItemDefinition> kv in repo) {
				if (kv.Value.hasAction(on)) {
					ret.Add(kv.Key);
				}
			}
			return ret;
		}

		public bool hasAction(string on) {
			return _effects.Exists(ie => ie.on == on);
		}

		/// <summary>
		/// The value (which) of the data effect of this type, "" without one.
		/// </summary>
		public string hasStringData(string type) {
			ItemEffect ie = getSpecificEffect("data", type);
			return ie != null ? ie.which : "";
		}

		/// <summary>
		/// The effects triggered by any of the given conditions (on), in file order.
		/// </summary>
		public List<ItemEffect> getByCondition(params string[] cond) {
			return _effects.FindAll(ie => Array.IndexOf(cond, ie.on) >= 0);
		}

		public bool hasEffect(string type) {
			return _effects.Exists(ie => ie.type == type);
		}

		public bool hasSpecificEffect(string on, string type, string which) {
			return getSpecificEffect(on, type, which) != null;
		}

		/// <summary>
		/// An empty on, type or which matches any value. Null when no effect matches.
		/// </summary>
		public ItemEffect getSpecificEffect(string on, string type, string which = "") {
			return _effects.Find(ie => (on == "" || ie.on == on) && (type == "" || ie.type == type) && (which == "" || ie.which == which));
		}

		/// <summary>
		/// Without a class list everybody can use the item.
		/// </summary>
		public bool canuse(CharacterClass cc) {
			return _canuse.Count == 0 || _canuse.Contains(cc.id);
		}

		public bool hascanuse { get { return _canuse.Count > 0; } }
		public string canusegrid { get { return string.Join(",", _canuse.ToArray()); } }
	}
}
