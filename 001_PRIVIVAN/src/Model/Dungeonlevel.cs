using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// One floor of a dungeon: &lt;floor level=""&gt; with its &lt;fight&gt; and &lt;trigger&gt;
	/// nodes.
	/// </summary>
	public class Dungeonlevel : IMergable<Dungeonlevel> {
		public int level;
		public Dictionary<string, FightDefinition> fight = new Dictionary<string, FightDefinition>();
		public List<Dungeontrigger> trigger = new List<Dungeontrigger>();

		public Dungeonlevel(XmlNode floor, string arenaClass) {
			level = XmlTools.tryGetAttributeInt(floor.Attributes["level"], 1);
			foreach (XmlNode f in floor.SelectNodes("fight")) {
				FightDefinition fd = new FightDefinition(f, arenaClass);
				fight[fd.name] = fd;
			}
			foreach (XmlNode t in floor.SelectNodes("trigger")) {
				trigger.Add(new Dungeontrigger(t));
			}
		}

		/// <summary>
		/// Fights of m replace those of the same name; its triggers are added.
		/// </summary>
		public void Merge(Dungeonlevel m) {
			foreach (var kv in m.fight) {
				fight[kv.Key] = kv.Value;
			}
			trigger.AddRange(m.trigger);
		}
	}
}
