using System;
using System.Xml;

namespace PRIVIVAN.Model {
	/// <summary>
	/// One effect of an item definition. on is the condition that triggers it (equip, carry, use,
	/// eat, drink, spawn, expire, data, ...), type what it does, which its target and mod its amount.
	/// The objects are shared by all items of a definition; ofitem is set to the item in use.
	/// </summary>
	public class ItemEffect : Effect {
		public string on;
		public string type;
		public string which;
		public int mod;
		public string effGroup;
		public string prereq;
		public int prereqval;
		public string spell;
		public int duration;	// hours
		public int origid;
		public Item ofitem;

		/// <summary>
		/// A plain modifier while the condition holds, e.g. the AT and PA of an equipped weapon.
		/// </summary>
		public ItemEffect(string on, string which, int mod, int origid) {
			this.on = on;
			type = "modifyattr";
			this.which = which;
			this.mod = mod;
			this.origid = origid;
			effGroup = prereq = spell = "";
		}

		public ItemEffect(XmlNode n, int origid) {
			on = XmlTools.tryGetAttribute(n.Attributes["on"], "");
			type = XmlTools.tryGetAttribute(n.Attributes["type"], "");
			which = XmlTools.tryGetAttribute(n.Attributes["which"], "");
			mod = XmlTools.tryGetAttributeInt(n.Attributes["mod"], 0, true);
			effGroup = XmlTools.tryGetAttribute(n.Attributes["group"], "");
			prereq = XmlTools.tryGetAttribute(n.Attributes["prereq"], "");
			prereqval = XmlTools.tryGetAttributeInt(n.Attributes["prereqval"], 0, true);
			spell = XmlTools.tryGetAttribute(n.Attributes["spell"], "");
			duration = XmlTools.tryGetAttributeInt(n.Attributes["duration"], 0, true);
			this.origid = origid;
		}

		/// <summary>
		/// Only modifyattr effects change values while worn or carried; all other types are read
		/// by their users through hasItemEffect and the definition. The dictionary is built anew on
		/// each call, since the effect object is shared by all items of its definition.
		/// </summary>
		public override SerializableStringDictionary<int> effects {
			get {
				SerializableStringDictionary<int> ret = new SerializableStringDictionary<int>();
				if (type == "modifyattr") {
					ret[which] = mod;
				}
				return ret;
			}
		}

		public override bool TryGetEffect(string name, out int value) {
			bool has = type == "modifyattr" && which == name;
			value = has ? mod : 0;
			return has;
		}

		public override string ToString() {
			return string.Format("{0} {1} {2} {3} (item {4})", on, type, which, mod, origid);
		}
	}
}
