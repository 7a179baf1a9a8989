/*
 * Defines a lasting effect on a character, such as a sickness, poison, blessing or spell. The XML
 * constructor fills the read-only template properties from attributes and child elements and
 * converts duration to days. The copy constructor and Clone give each duplicate its own mods
 * dictionary, so changing a copy's modifiers never touches the template it came from.
 */
using System;
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model {
	public class DurableEffectBase : ICloneable {

		public enum Type {
			sickness,
			poison,
			blessing,
			curse,
			goodspell,
			badspell,
			possession,
			other
		}

		public enum DisplayType {
			none,
			positive,
			negative,
			unconscious,
			dead,
			sick,
			poison
		}

		private bool _hidden;
	
		public string intname {
			get; private set;
		}
		public string langid {
			get; private set;
		}
		public string group {
			get; private set;
		}
		public Type type {
			get; private set;
		}
		public DisplayType disptype {
			get; private set;
		}
		public string script {
			get; private set;
		}
		public Dice damage {
			get; private set;
		}
		public Damagetype damagetype {
			get; private set;
		}
		public int healdiff {
			get; private set;
		}
		public bool hidden {
			get { return _hidden; }
			private set { _hidden = value; }
		}
		public bool cantact {
			get; private set;
		}
		public bool cantmove {
			get; private set;
		}
		public bool cantregen {
			get; private set;
		}
		public bool needcarry {
			get; private set;
		}
		public bool unique {
			get; private set;
		}
		public bool commonsick {
			get; private set;
		}
		/// <summary>
		/// True whenever afterSleepMessage differs from the empty string. The XML constructor
		/// defaults the message to empty, so effects loaded without an aftersleepmessage child
		/// report false.
		/// </summary>
		public bool followupAfterSleep { get { return afterSleepMessage != "";  } }
		public string afterSleepMessage {  get;  private set; }

		public bool isBattleEffect;
		public float duration;	// duration in days
		public string followup;
		public SerializableStringDictionary<int> mods;

		public DurableEffectBase() {
			mods = new SerializableStringDictionary<int>();
		}

		/// <summary>
		/// Copies every property from o. Mods is rebuilt entry by entry, so adding or changing a
		/// modifier on the copy leaves o's dictionary untouched, while other reference-typed values
		/// such as damage are assigned directly.
		/// </summary>
		public DurableEffectBase(DurableEffectBase o) {
			this.intname = o.intname;
			this.langid = o.langid;
			this.duration = o.duration;
			this.followup = o.followup;
			this.isBattleEffect = o.isBattleEffect;
			this.script = o.script;
			this.damage = o.damage;
			this.damagetype = o.damagetype;
			this.afterSleepMessage = o.afterSleepMessage;
			this.healdiff = o.healdiff;
			this.cantact = o.cantact;
			this.cantmove = o.cantmove;
			this.cantregen = o.cantregen;
			this.needcarry = o.needcarry;
			this.type = o.type;
			this.disptype = o.disptype;
			this.unique = o.unique;
			this.commonsick = o.commonsick;
			this.group = o.group;
			this.mods = new SerializableStringDictionary<int>();
			this._hidden = o._hidden;
			foreach (string key in o.mods.Keys) {
				this.mods.Add(key, o.mods[key]);
			}
		}
			
		public object Clone() {
			return new DurableEffectBase(this);
		}

		/// <summary>
		/// Reads identity, duration, group and the battle, unique and hidden flags from attributes,
		/// and everything else from child elements. Absent values fall back to the defaults passed
		/// to XmlTools, such as healdifficulty 1 and type other.
		/// </summary>
		public DurableEffectBase(XmlNode n) {
			intname = XmlTools.tryGetAttribute(n.Attributes["intname"], "");
			langid = XmlTools.tryGetAttribute(n.Attributes["langid"], "");
			duration = XmlTools.tryGetAttributeInt(n.Attributes["duration"], 0, true);
			followup = XmlTools.tryGetAttribute(n.Attributes["followup"], "");
			group = XmlTools.tryGetAttribute(n.Attributes["group"], "");
			isBattleEffect = XmlTools.tryGetAttribute(n.Attributes["battle"], "") == "true";
			unique = XmlTools.tryGetAttribute(n.Attributes["unique"], "false") == "true";
			// Non-battle durations are treated as hours and stored as days, so duration="36"
			// becomes 1.5. Battle effects keep the raw number, and zero or negative values are
			// left unchanged.
			if (duration > 0 && !isBattleEffect) {
				duration = duration / 24;
			}
			script = XmlTools.tryGetChild(n, "script", "", true);
			damage = new Dice(XmlTools.tryGetChild(n, "damage", "0", true));
			string t;
			string tmp = "";
			// An unknown damagetype is only logged: damagetype keeps its default and loading
			// continues. An empty element skips parsing entirely.
			try
			{
				tmp = XmlTools.tryGetChild(n, "damagetype", "", true);
				if (tmp != "")
				{
					damagetype = (Damagetype) Enum.Parse(typeof(Damagetype), tmp);
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Error Parsing Damagetype *" + tmp + "* for durableeffect " + intname + ": " + e.Message);
			}
			healdiff = XmlTools.tryGetChildInt(n, "healdifficulty", 1, true);
			t = XmlTools.tryGetChild(n, "type", "other", true);
			cantact = XmlTools.tryGetChild(n, "cantact", "false", true) == "true";
			cantmove = XmlTools.tryGetChild(n, "cantmove", "false", true) == "true";
			cantregen = XmlTools.tryGetChild(n, "cantregen", "false", true) == "true";
			needcarry = XmlTools.tryGetChild(n, "needcarry", "false", true) == "true";
			commonsick = XmlTools.tryGetChild(n, "commonsickness", "false", true) == "true";
			afterSleepMessage = XmlTools.tryGetChild(n, "aftersleepmessage", "", true);
			// A type value that is not exactly a Type member name makes Enum.Parse throw out of
			// the constructor, because it is parsed case-sensitively and has no catch, unlike
			// damagetype and display.
			type = (Type) Enum.Parse(typeof(Type), t);
			string dt;
			// A display value that fails to parse is logged and replaced by none, so the effect
			// still loads.
			try
			{
				dt = XmlTools.tryGetChild(n, "display", "none", true);
				disptype = (DisplayType) Enum.Parse(typeof(DisplayType), dt);
			}
			catch (Exception)
			{
				Debug.LogError("DurableEffectBase: Failed Parsing Displaytype " + disptype);
				disptype = DisplayType.none;
			}
			mods = new SerializableStringDictionary<int>();
			_hidden = XmlTools.tryGetAttribute(n.Attributes["hidden"], "false") == "true";
			// Each mod child with a non-empty key sets one modifier from its inner text, which
			// defaults to 0. A repeated key overwrites the earlier value, because the indexer is
			// used rather than Add.
			XmlNodeList nodes = n.SelectNodes("mod");
			foreach (XmlNode child in nodes) {
				t = XmlTools.tryGetAttribute(child.Attributes["key"], "");
				if (t != "") {
					mods[t] = XmlTools.tryGetInnertextInt(child, 0, true);
				}
			}
		}
	}
}
