using System.Collections.Generic;
using PRIVIVAN.Model;

/// <summary>
/// Asks which spell the caster casts: the spells usable in battle or outside of it, with their
/// values. The callback gets the spell's name. No such spell raises an RPGException.
/// </summary>
public static class SpellSelection {
	public delegate void Callback(string spellid);

	public static void choose(PlayerCharacter caster, Callback cb, bool inBattle = false) {
		List<string> ids = new List<string>();
		List<string> names = new List<string>();
		List<string> values = new List<string>();
		foreach (KeyValuePair<string, MagicSkill> kv in caster.magicskills) {
			MagicSkillType t = kv.Value.type as MagicSkillType;
			if (t == null || !(inBattle ? t.isbattle : t.isnobattle)) continue;
			ids.Add(kv.Key);
			names.Add(t.getLoca());
			values.Add(caster.spellval(kv.Key).ToString());
		}
		if (ids.Count == 0) throw new RPGException(LanveLio.Loca("text_nomagic", caster.shortname));
		MultiChoiceBox.show(caster.longname, "text_castspell", names.ToArray(), values.ToArray(), delegate(int id) { cb(ids[id]); });
	}
}
