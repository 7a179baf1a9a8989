using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// One floor of a dungeon: &lt;floor level=""&gt; with its &lt;fight&gt;, &lt;trigger&gt;,
	/// &lt;chest id=""&gt; and &lt;door id=""&gt; nodes; chests and doors are keyed by the id their
	/// scene objects carry.
	/// </summary>
	public class Dungeonlevel : IMergable<Dungeonlevel> {
		public int level;
		public Dictionary<string, FightDefinition> fight = new Dictionary<string, FightDefinition>();
		public List<Dungeontrigger> trigger = new List<Dungeontrigger>();
		public Dictionary<int, DungeonChestData> chest = new Dictionary<int, DungeonChestData>();
		public Dictionary<int, DungeonDoorData> door = new Dictionary<int, DungeonDoorData>();

		public Dungeonlevel(XmlNode floor, string arenaClass) {
			level = XmlTools.tryGetAttributeInt(floor.Attributes["level"], 1);
			foreach (XmlNode f in floor.SelectNodes("fight")) {
				FightDefinition fd = new FightDefinition(f, arenaClass);
				fight[fd.name] = fd;
			}
			foreach (XmlNode t in floor.SelectNodes("trigger")) {
				trigger.Add(new Dungeontrigger(t));
			}
			foreach (XmlNode c in floor.SelectNodes("chest")) {
				chest[XmlTools.tryGetAttributeInt(c.Attributes["id"], 0)] = new DungeonChestData(c);
			}
			foreach (XmlNode d in floor.SelectNodes("door")) {
				door[XmlTools.tryGetAttributeInt(d.Attributes["id"], 0)] = new DungeonDoorData(d);
			}
		}

		/// <summary>
		/// The first trigger of that name, null if there is none.
		/// </summary>
		public Dungeontrigger findTrigger(string name) {
			return trigger.Find(t => t.name == name);
		}

		/// <summary>
		/// Fights, chests and doors of m replace those of the same key; its triggers are added.
		/// </summary>
		public void Merge(Dungeonlevel m) {
			foreach (var kv in m.fight) {
				fight[kv.Key] = kv.Value;
			}
			foreach (var kv in m.chest) {
				chest[kv.Key] = kv.Value;
			}
			foreach (var kv in m.door) {
				door[kv.Key] = kv.Value;
			}
			trigger.AddRange(m.trigger);
		}
	}
}
