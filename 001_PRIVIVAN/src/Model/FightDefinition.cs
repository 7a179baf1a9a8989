using System.Collections.Generic;
using System.Xml;

namespace PRIVIVAN.Model
{
	/// <summary>
	/// A fight: its monsters and the party levels (levelfrom..levelto, 0..0 for all) it suits.
	/// Read from &lt;fight name="" levelfrom="" levelto="" arena=""&gt; with
	/// &lt;monster id="" startin="" count=""/&gt; children.
	/// </summary>
	public class FightDefinition {
		public string name;
		public int levelfrom;
		public int levelto;
		public string arena;
		public List<FightMonster> monster = new List<FightMonster>();

		public FightDefinition(XmlNode node, string arenaClass) {
			name = XmlTools.tryGetAttribute(node.Attributes["name"], "");
			levelfrom = XmlTools.tryGetAttributeInt(node.Attributes["levelfrom"], 0);
			levelto = XmlTools.tryGetAttributeInt(node.Attributes["levelto"], 0);
			arena = XmlTools.tryGetAttribute(node.Attributes["arena"], arenaClass);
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
	}
}
