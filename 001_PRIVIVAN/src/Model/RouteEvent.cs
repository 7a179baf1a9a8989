using System.Collections.Generic;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// Something that can happen on a route: a place to rest, hunt or find herbs, a hostel, or a
	/// scripted event. posperc is its place on the route (0..1); route "random" marks one
	/// that comes at random rather than at its place.
	/// </summary>
	public class RouteEvent {
		public int id;
		public string rName;
		public string rType;
		public string type;
		public string route;
		public string hint;
		public float posperc;
		public Dictionary<string, int> modifiers = new Dictionary<string, int>();

		public RouteEvent(string name) {
			rName = name;
			rType = type = route = hint = "";
		}

		public RouteEvent(RouteEvent copy) {
			id = copy.id;
			rName = copy.rName;
			rType = copy.rType;
			type = copy.type;
			route = copy.route;
			hint = copy.hint;
			posperc = copy.posperc;
			modifiers = new Dictionary<string, int>(copy.modifiers);
		}

		public void addMod(string name, int val) {
			int old;
			modifiers.TryGetValue(name, out old);
			modifiers[name] = old + val;
		}
	}
}
