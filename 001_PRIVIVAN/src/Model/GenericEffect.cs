/*
 * Builds a lightweight effect definition by streaming an XmlReader positioned on an effect
 * element. It reads the attributes first, then the consecutive mod children, then the closing tag,
 * leaving the reader after the element.
 */
using System;
using UnityEngine;
using System.Xml;

namespace PRIVIVAN.Model {
	public class GenericEffect {

		public string intname;
		public string langid;
		public bool isBattleEffect;
		public float duration;
		public string followup;
		public SerializableStringDictionary<int> mods;

		public GenericEffect() {
			mods = new SerializableStringDictionary<int>();
		}

		/// <summary>
		/// If the reader is not on an effect element, nothing is read and mods stays null, because
		/// this constructor does not chain to the parameterless one.
		/// </summary>
		public GenericEffect(XmlReader rd) {
			if (rd.Name == "effect") {
				intname = rd.GetAttribute("intname");
				langid = rd.GetAttribute("langid");
				// Duration keeps the raw attribute integer, with no conversion to days, and a
				// missing attribute converts to 0.
				duration = Convert.ToInt32(rd.GetAttribute("duration"));
				followup = rd.GetAttribute("followup");
				isBattleEffect = rd.GetAttribute("battle") == "true";
				rd.ReadStartElement("effect");
				mods = new SerializableStringDictionary<int>();
				bool onNext;
				// ReadElementContentAsInt consumes the whole mod element, so the loop first
				// re-checks the current node and only then falls back to ReadToNextSibling to skip
				// other content.
				do {
					onNext = false;
					if (rd.Name == "mod") {
						string key = rd.GetAttribute("key");
						if (key != "") {
							mods[key] = rd.ReadElementContentAsInt();
							onNext = true;
						}
					}
				} while ((onNext && rd.NodeType == XmlNodeType.Element && rd.Name == "mod")
					|| (!(onNext && rd.NodeType == XmlNodeType.EndElement) && rd.ReadToNextSibling("mod")));
				rd.ReadEndElement();
			}
		}		
	}
}
