using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A fight: its monsters and the party levels (levelfrom..levelto, 0..0 for all) it suits.
	/// Read from &lt;fight name="" levelfrom="" levelto="" arena="" extraap=""&gt; with
	/// &lt;monster id="" startin="" count=""/&gt; children, an optional &lt;loot&gt; item list and
	/// a &lt;script&gt; run after the fight. arena may list several arenas (a,b,c), one of which is
	/// chosen. awakechars (-1: all awake) and forceawake (a guard's uniqueid) are set for ambushes.
	/// </summary>
	public class FightDefinition {
		public string name = "";
		public int levelfrom;
		public int levelto;
		public string arena = "";
		public int extraAP;
		public string script = "";
		public ItemSet loot = new ItemSet();
		public int awakechars = -1;
		public string forceawake = "";
		public List<FightMonster> monster = new List<FightMonster>();

		public FightDefinition() {}

		public FightDefinition(XmlNode node, string arenaClass) {
			name = XmlTools.tryGetAttribute(node.Attributes["name"], "");
			levelfrom = XmlTools.tryGetAttributeInt(node.Attributes["levelfrom"], 0);
			levelto = XmlTools.tryGetAttributeInt(node.Attributes["levelto"], 0);
			arena = XmlTools.tryGetAttribute(node.Attributes["arena"], arenaClass);
			extraAP = XmlTools.tryGetAttributeInt(node.Attributes["extraap"], 0);
			script = XmlTools.tryGetChild(node, "script", "", true);
			loot.read(node.SelectSingleNode("loot"));
			foreach (XmlNode m in node.SelectNodes("monster")) {
				int count = XmlTools.tryGetAttributeInt(m.Attributes["count"], 1);
				for (int i = 0; i < count; i++) {
					FightMonster fm = new FightMonster();
					fm.monsterid = XmlTools.tryGetAttributeInt(m.Attributes["id"], 0);
					fm.startin = XmlTools.tryGetAttributeInt(m.Attributes["startin"], 0);
					monster.Add(fm);
				}
			}
		}

		public string getArena() {
			string[] arenas = arena.Split(',');
			return arenas[UnityEngine.Random.Range(0, arenas.Length)].Trim();
		}
	}
}
