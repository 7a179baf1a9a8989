using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Something that can happen on a route: a place to rest, hunt or find herbs, a hostel, or a
	/// scripted event. posperc is its place on the route (0..1); route "random" marks one
	/// that comes at random rather than at its place. Read from &lt;event id="" name="" type=""
	/// route="" rtype="" hint="" posperc="" forcecampfight=""&gt; with &lt;mod key=""&gt;n&lt;/mod&gt;
	/// children and a &lt;script&gt; (for hostels the hostel's name). forcecampfight names the
	/// global fight that attacks a camp made here.
	/// </summary>
	public class RouteEvent {
		public int id;
		public string rName;
		public string rType;
		public string type;
		public string route;
		public string hint;
		public float posperc;
		public string script;
		public string forcecampfight;
		public Dictionary<string, int> modifiers = new Dictionary<string, int>();

		public RouteEvent(string name) {
			rName = name;
			rType = type = route = hint = script = forcecampfight = "";
		}

		public RouteEvent(XmlNode n) {
			id = XmlTools.tryGetAttributeInt(n.Attributes["id"], 0, true);
			rName = XmlTools.tryGetAttribute(n.Attributes["name"], "");
			rType = XmlTools.tryGetAttribute(n.Attributes["rtype"], "");
			type = XmlTools.tryGetAttribute(n.Attributes["type"], "");
			route = XmlTools.tryGetAttribute(n.Attributes["route"], "");
			hint = XmlTools.tryGetAttribute(n.Attributes["hint"], "");
			posperc = XmlTools.tryGetAttributeFloat(n.Attributes["posperc"], 0);
			forcecampfight = XmlTools.tryGetAttribute(n.Attributes["forcecampfight"], "");
			script = XmlTools.tryGetChild(n, "script", "", true);
			foreach (XmlNode m in n.SelectNodes("mod")) {
				addMod(XmlTools.tryGetAttribute(m.Attributes["key"], ""), XmlTools.tryGetInnertextInt(m, 0, true));
			}
		}

		public RouteEvent(RouteEvent copy) {
			id = copy.id;
			rName = copy.rName;
			rType = copy.rType;
			type = copy.type;
			route = copy.route;
			hint = copy.hint;
			posperc = copy.posperc;
			script = copy.script;
			forcecampfight = copy.forcecampfight;
			modifiers = new Dictionary<string, int>(copy.modifiers);
		}

		public void addMod(string name, int val) {
			int old;
			modifiers.TryGetValue(name, out old);
			modifiers[name] = old + val;
		}
	}
}
