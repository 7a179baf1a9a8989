using System;
using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A route between two towns. Positions on it are given in percent (0 at fromTown, 100 at
	/// toTown). Read from &lt;route name="" from="" to="" distance="" type="" langtext=""&gt; with
	/// &lt;roadq from="" type="" speedtype="" quality=""/&gt; stretches in order.
	/// </summary>
	public class TravelRoute {
		/// <summary>
		/// One stretch of a land route, from its start position on up to the next stretch.
		/// </summary>
		public class LandRouteQuality {
			public float from;
			public string speedtype = "road";
			public int quality = 1;
			public LandRouteType type = LandRouteType.road;
		}

		public static Dictionary<string, TravelRoute> repo = new Dictionary<string, TravelRoute>();
		// the events of each route, by route name
		public static Dictionary<string, List<RouteEvent>> events = new Dictionary<string, List<RouteEvent>>();
		public static Dictionary<int, RouteEvent> fullEventList = new Dictionary<int, RouteEvent>();

		public string name;
		public string fromTown;
		public string toTown;
		public float distance;
		public RouteType type;
		public string langtext;	// key of the route's display name
		public List<LandRouteQuality> roadq = new List<LandRouteQuality>();

		public TravelRoute() {}

		public TravelRoute(XmlNode n) {
			name = XmlTools.tryGetAttribute(n.Attributes["name"], "");
			fromTown = XmlTools.tryGetAttribute(n.Attributes["from"], "");
			toTown = XmlTools.tryGetAttribute(n.Attributes["to"], "");
			distance = XmlTools.tryGetAttributeFloat(n.Attributes["distance"], 0);
			type = (RouteType) Enum.Parse(typeof(RouteType), XmlTools.tryGetAttribute(n.Attributes["type"], "land"));
			langtext = XmlTools.tryGetAttribute(n.Attributes["langtext"], "");
			foreach (XmlNode q in n.SelectNodes("roadq")) {
				roadq.Add(new LandRouteQuality {
					from = XmlTools.tryGetAttributeFloat(q.Attributes["from"], 0),
					type = (LandRouteType) Enum.Parse(typeof(LandRouteType), XmlTools.tryGetAttribute(q.Attributes["type"], "road")),
					speedtype = XmlTools.tryGetAttribute(q.Attributes["speedtype"], "road"),
					quality = XmlTools.tryGetAttributeInt(q.Attributes["quality"], 1) });
			}
		}

		/// <summary>
		/// The stretch at percent; a plain road if the route has none.
		/// </summary>
		public LandRouteQuality getRoadQ(float percent) {
			LandRouteQuality res = roadq.Count > 0 ? roadq[0] : new LandRouteQuality();
			foreach (LandRouteQuality q in roadq) {
				if (q.from <= percent) {
					res = q;
				}
			}
			return res;
		}

		private List<RouteEvent> myEvents {
			get {
				List<RouteEvent> l;
				if (!events.TryGetValue(name, out l)) {
					l = new List<RouteEvent>();
				}
				return l;
			}
		}

		/// <summary>
		/// The placed events passed when moving from percent from to percent to, in either
		/// direction; one at to counts, one at from was already passed.
		/// </summary>
		public List<RouteEvent> getEventsByPos(float from, float to) {
			return myEvents.FindAll(e => {
				float p = e.posperc * 100f;
				return e.route != "random" && ((p - from) * (p - to) < 0 || p == to);
			});
		}

		/// <summary>
		/// The random events that can happen at percent: those whose rType is empty, "any" or the
		/// terrain there. Afterrest events only follow a rest.
		/// </summary>
		public List<RouteEvent> getRandomEvents(float percent) {
			string terrain = getRoadQ(percent).type.ToString();
			return myEvents.FindAll(e => e.route == "random" && e.type != "afterrest"
				&& (e.rType == "" || e.rType == "any" || e.rType == terrain));
		}

		public List<RouteEvent> getRandomEventsByType(string type) {
			return myEvents.FindAll(e => e.route == "random" && e.type == type);
		}
	}
}
