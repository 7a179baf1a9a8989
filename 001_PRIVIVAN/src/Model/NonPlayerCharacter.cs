/*
 * Builds enemy combatants from a shared table of monster definitions read from XML.
 * NPCDefinitionLoader creates the static NPCDefinition.repo once and fills it by parsing each
 * monster node into fixed values, rolled attribute dice and damage dice. A NonPlayerCharacter
 * selects its definition by setting monsterid, and initMonster then fills its attributes, ammo and
 * starting weapon. The repo must be loaded before monsterid is set, and monsterid must be set
 * before initMonster or any definition-backed getter, because the monster field stays null until
 * then. The battle methods roll against attributes and log each roll through MCPIF.
 */
using System;
using System.Xml;

namespace PRIVIVAN.Model {
	public class NonPlayerCharacter : Character {
		/// <summary>
		/// When IsDebugNPC is set, initMonster writes these values over the current LE and AE it
		/// has just copied.
		/// </summary>
		const int debugHealth = 1;
		const int debugAE = 0;

		#region storage
		public int ammoshoot { get; set; }
		public int ammothrow { get; set; }
		protected NPCDefinition monster;
		/// <summary>
		/// An id missing from the repo is ignored, so the previous definition, or null, is kept;
		/// the getter throws while no definition is set.
		/// </summary>
		public int monsterid {
			get { return monster.monsterid; }
			set {
				NPCDefinition newMonster;
				if (NPCDefinition.repo.TryGetValue(value, out newMonster))
					monster = newMonster;
			}
		}
		#endregion storage


		public bool IsDebugNPC {
			get { return isDebugNPC; }
			set { isDebugNPC = value; }
		}

		/// <summary>
		/// Name comes from the text under key "monster_&lt;id&gt;_sin", for example
		/// "monster_12_sin" for id 12; assignments are discarded.
		/// </summary>
		public override string shortname {
			get { return LanveLio.instance.Get("monster_"+monsterid+"_sin"); }
			set { }
		}

		bool isDebugNPC = false;
		public cAttackType currentWeapon;

		/// <summary>
		/// Melee drops to unarmed; every other weapon, unarmed included, becomes melee.
		/// </summary>
		public void destroyWeapon() {
			if (currentWeapon == cAttackType.melee) {
				currentWeapon = cAttackType.unarmed;
			} else {
				currentWeapon = cAttackType.melee;
			}
		}

		/// <summary>
		/// Stance is fixed at 2 and assignments are discarded.
		/// </summary>
		public override int battleStance { get { return 2; } set { } }

		/// <summary>
		/// Unarmed damage uses item 0's weapon dice plus that weapon's kkmod of attribute KK, or
		/// 1W6 if item 0 is not a weapon; magic and any other type fall through to the first attack
		/// dice.
		/// </summary>
		public Dice currentDamage {
			get {
				Dice d;
				if (currentWeapon == cAttackType.unarmed) {
					Item i = new Item(0);
					if (i.baseitem is WeaponDefinition) {
						WeaponDefinition iwd = (i.baseitem as WeaponDefinition);
						d = new Dice(iwd.damage);
						d.modifier += iwd.kkmod(attr("KK"));
					} else {
						d = new Dice("1W6");
					}
				} else if (currentWeapon == cAttackType.melee) {
					d = new Dice(def.datk1);
				} else if (currentWeapon == cAttackType.ranged) {
					d = new Dice(def.dshot);
				} else if (currentWeapon == cAttackType.throwing) {
					d = new Dice(def.dthrow);
				} else {
					d = new Dice(def.datk1);
				}
				return d;
			}
		}

		public int escapeat { get { return monster.escapeat; } }

		public NPCType MonsterClass { get { return monster.npcclass; } }
		public NPCDefinition def { get { return monster; } }
		/// <summary>
		/// Fixed values are applied before rolled ones, so a key present in both ends with the
		/// rolled result; keys unknown to attribs are only logged. Reading AT, AE and LE and
		/// writing cAE and cLE requires those keys to exist in attribs. The starting weapon is
		/// chosen in priority order: ranged if shot ammo is above zero, then throwing, then magic
		/// when AE is above zero, else melee.
		/// </summary>
		public void initMonster() {
			
			foreach (string k in monster.fixedAttribs.Keys) {
				if (attribs.ContainsKey(k)) {
					attribs[k].val = monster.fixedAttribs[k];
				} else {
					UnityEngine.Debug.LogWarning("fixed Key "+k+" not found in Attribs");
				}
			}
			foreach (var k in monster.rolledAttribs.Keys) {
				if (attribs.ContainsKey(k)) {
					attribs[k].val = monster.rolledAttribs[k].roll();
				} else {
					UnityEngine.Debug.LogWarning("rolled Key " + k + " not found in Attribs");
				}
			}
			if (!attribs.ContainsKey("FK")) {
				attribs.Add("FK", new Attribute(attribs["AT"].val));
			}
			attribs["cAE"].val = attribs["AE"].val;
			attribs["cLE"].val = attribs["LE"].val;
			if (IsDebugNPC) {
				attribs["cAE"].val = debugAE;
				attribs["cLE"].val = debugHealth;
			}
			ammoshoot = monster.numshot;
			ammothrow = monster.numthrow;

			if (ammoshoot > 0) {
				currentWeapon = cAttackType.ranged;
			} else if (ammothrow > 0){
				currentWeapon = cAttackType.throwing;
			} else if (canDoMagic) {
				currentWeapon = cAttackType.magic;
			} else {
				currentWeapon = cAttackType.melee;
			}

		}
		public NonPlayerCharacter() : base(false) {

		}

		#region battleFunctions
		/// <summary>
		/// Autofails without rolling when the monster's magic class lacks the skill or current AE
		/// is below the cost, which includes the spellcostmod effect. Otherwise it rolls against
		/// the skill type's three attributes with the skill value and mod. On failure, s.fail
		/// receives half of forcecost rounded up, e.g. forcecost 3 gives 2.
		/// </summary>
		public override Dice.SkillRoll checkSpell(string which, int mod = 0, int adddata = 0, int forcecost = 0) {
			SerializableStringDictionary<MagicSkill> lear = GlobalSettings.magic.getClass(monster.mclass);
			Dice.SkillRoll res = new Dice.SkillRoll();
			MagicSkill s;
			if (!lear.TryGetValue(which, out s)) {
				MCPIF.LogDiceroll("NPCCheckSpell: " + this.shortname + " didn't find skill " + which + ", autofail", ConsoleLogType.warning);
				res.res = Dice.RollResult.autofailure;
				return res;
			}
			int cost = s.calculateCost(getEffect("spellcostmod"));
			if (attr("cAE") < cost) {
				MCPIF.LogDiceroll("NPCCheckSpell: " + this.shortname + " didn't have enough AE, needed " + cost + ", got " + attr("cAE") + ", autofail", ConsoleLogType.warning);
				res.res = Dice.RollResult.autofailure;
				return res;
			}
			string a3 = s.type.attrib3;
			int a1 = attr(s.type.attrib1), a2 = attr(s.type.attrib2), a3v = attr(a3);
			int data = s.val;
			int checkmod = mod;
			res = Dice.rollSkill(a1, a2, a3v, data, checkmod);
			// The format gives "+3" for 3, "-2" for -2 and an empty string for zero.
			string modstr = checkmod.ToString("+#;-#;");
			string datastr = data.ToString();
			string rollText = string.Format("NPC {0} check Spell {1}{8} (Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}, Checkmod {10:+#;-#;}: ", shortname, which, s.type.attrib1, s.type.attrib2, a3, a1, a2, a3v, modstr, datastr, mod);
			rollText += string.Format("{0}/{1}/{2} = {3}", res.r1, res.r2, res.r3, res.res.ToString());
			if (!res.isSuccess)
				rollText += s.fail(res, this, (forcecost + 1) / 2);
			MCPIF.LogDiceroll(rollText, ConsoleLogType.magic);

			return res;
		}

		/// <summary>
		/// "evade" is not an attribute name; it rolls against evadeTarget instead.
		/// </summary>
		public override Dice.SingleRoll checkWeapon(string which, int mod = 0, bool checkat = true) {
			int attrib = 0;
			if(which != "evade") {
				attrib = attr(which);
			} else {
				attrib = evadeTarget;
			}
			Dice.SingleRoll res = Dice.rollBattle(attrib, mod);
			string modstr = "";
			// A zero mod adds nothing to the logged text.
			if (mod > 0) modstr = "+" + mod.ToString();
			if (mod < 0) modstr = mod.ToString();

			string rollText = string.Format("NPC {0} check Single {1}{2} ({3}): ", shortname, which, modstr, attrib);
			rollText += string.Format("{0} (Confirm: {1}) = {2}", res.roll, res.confirm, res.res.ToString());
			MCPIF.LogDiceroll(rollText, ConsoleLogType.general);
			return res;
		}
		#endregion


		#region battleData
		public override bool canDoMagic {
			get {
				return attr("AE") > 0;
			}
		}

		/// <summary>
		/// For "orc" each read randomly picks one of two resources, so repeated reads can differ.
		/// </summary>
		public override string battleCharResource {
			get {
				if (monster.monsterchar == "orc") {
					string[] options = { "orc_avg_accessory", "skeleton_accessory" };
					return options[UnityEngine.Random.Range(0, options.Length)];
				}
				return monster.monsterchar;
			}
		}
		#endregion battleData
	}

	/// <summary>
	/// Reads monster.xml under the root node "monsters" into NPCDefinition.repo.
	/// </summary>
	public class NPCDefinitionLoader : AbstractSettingsLoader {
		protected override string DataFile => "monster.xml";
		protected override string RootNode => "monsters";

		protected override void OnInitializeLoading() {
			// Loading requires repo to be null beforehand, so a second load throws instead of
			// merging.
			if (NPCDefinition.repo != null) throw new Exception("NPC Definitions already loaded. Not loading twice.");
			NPCDefinition.repo = new System.Collections.Generic.Dictionary<int, NPCDefinition>();
		}

		/// <summary>
		/// Each monster node becomes a definition that AddIncremental stores under its monsterid,
		/// together with the content type and the source file path.
		/// </summary>
		protected override void OnLoadIncremental(ContentType contentType, XmlNode root, string fullFilePath) {
			NPCDefinition wd;
			XmlNodeList monsters = root.SelectNodes("monster");
			foreach (XmlNode monster in monsters) {
				wd = new NPCDefinition(monster);
				this.AddIncremental<int, NPCDefinition>(NPCDefinition.repo, wd.monsterid, wd, contentType, fullFilePath);
			}
		}

		protected override void OnFinalizeLoading() {
			UnityEngine.Debug.Log("Read " + NPCDefinition.repo.Count + " Monsters");
		}
	}

	public class NPCDefinition {
		public NPCType npcclass { get { return (NPCType)type; } }
		/// <summary>
		/// Shared by all characters; null until the loader's initialization step runs.
		/// </summary>
		public static System.Collections.Generic.Dictionary<int, NPCDefinition> repo;

		#region attributes
		public int baseap, mclass, size, type;
		public bool immuneMundane;
		public string monsterchar;
		public string monsterpic;
		public int monsterid;

		public int escapeat;
		public int numatk, numshot, numthrow;
		/// <summary>
		/// Damage for 1st attack with a hostile action
		/// </summary>
		public Dice datk1;
		/// <summary>
		/// Damage for 2nd attack with a hostile action
		/// </summary>
		public Dice datk2;
		/// <summary>
		/// Damage for shooting with a ranged weapon
		/// </summary>
		public Dice dshot;
		/// <summary>
		/// Damage for shooting with a thrown weapon
		/// </summary>
		public Dice dthrow;

		/// <summary>
		/// Effect to lay on the target if allowed to contain something and not zero Damage is dealt Damage
		/// </summary>
		public string damageEffect;
		/// <summary>
		/// Only if the damage&lt;this, the effect will get through. 
		/// If this is zero, the effect will always go through, even if damage is zero.
		/// </summary>
		public int damageEffectThres;
		/// <summary>
		/// Daice to roll if damageEffect is not empty
		/// </summary>
		public Dice damageEffectChance;

		#endregion attributes
		/// <summary>
		/// Keys are the element names under "attributes" and must match the character's attribute
		/// names for initMonster to apply them.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, Dice> rolledAttribs;
		public System.Collections.Generic.Dictionary<string, int> fixedAttribs;

		public NPCDefinition() {

		}
		/// <summary>
		/// Missing id defaults to 0, and char and pic default to "orc". The "base" and "battle"
		/// nodes must exist, since their attributes are read without a null check. A missing
		/// "battlebase" only logs a warning and leaves RS, AT, PA and BP unset.
		/// </summary>
		public NPCDefinition(XmlNode rd) {
			rolledAttribs = new System.Collections.Generic.Dictionary<string, Dice>();
			fixedAttribs = new System.Collections.Generic.Dictionary<string, int>();

			monsterid = XmlTools.tryGetAttributeInt(rd.Attributes["id"], 0);
			monsterchar = XmlTools.tryGetAttribute(rd.Attributes["char"], "orc");
			monsterpic = XmlTools.tryGetAttribute(rd.Attributes["pic"], "orc");
			XmlNode xn1 = rd.SelectSingleNode("base");
			// Level goes into fixedAttribs rather than a field, so initMonster copies it onto the
			// character.
			fixedAttribs["Level"] = XmlTools.tryGetAttributeInt(xn1.Attributes["level"], 1);
			baseap = XmlTools.tryGetAttributeInt(xn1.Attributes["baseap"], 3);
			immuneMundane = XmlTools.tryGetAttributeInt(xn1.Attributes["immunetomundane"], 0) == 1;
			mclass = XmlTools.tryGetAttributeInt(xn1.Attributes["magicclassid"], -1);
			size = XmlTools.tryGetAttributeInt(xn1.Attributes["size"], 1);
			type = XmlTools.tryGetAttributeInt(xn1.Attributes["type"], 0);

			XmlNode xn3 = rd.SelectSingleNode("battlebase");
			if (xn3 != null) {
				fixedAttribs["RS"] = XmlTools.tryGetAttributeInt(xn3.Attributes["RS"], 0);
				fixedAttribs["AT"] = XmlTools.tryGetAttributeInt(xn3.Attributes["AT"], 0);
				fixedAttribs["PA"] = XmlTools.tryGetAttributeInt(xn3.Attributes["PA"], 0);
				fixedAttribs["BP"] = XmlTools.tryGetAttributeInt(xn3.Attributes["BP"], 0);
			} else {
				UnityEngine.Debug.LogWarning("failed selecting battlebase for monster " + monsterid);
			}


			XmlNodeList atts = rd.SelectNodes("attributes/*");
			foreach (XmlNode att in atts) {
				// An attribute whose dice fail to parse is logged and skipped; the other
				// attributes still load.
				try {
					rolledAttribs[att.Name] = new Dice(att);
				} catch (FormatException) {
					UnityEngine.Debug.LogWarning("Failed reading rolled Attribute "+att.Name+" of Monster "+monsterid);
				}
			}
			XmlNode xn2 = rd.SelectSingleNode("battle");
			escapeat = XmlTools.tryGetAttributeInt(xn2.Attributes["escape"], 0);
			numatk = XmlTools.tryGetAttributeInt(xn2.Attributes["numatk"], 1);
			numshot = XmlTools.tryGetAttributeInt(xn2.Attributes["numshot"], 0);
			numthrow = XmlTools.tryGetAttributeInt(xn2.Attributes["numthrow"], 0);
			damageEffect = XmlTools.tryGetChild(xn2, "dmgeffect");
			// Chance and threshold are read only when dmgeffect yields a non-empty string,
			// defaulting to 1W6 and 5; otherwise the chance stays null and the threshold 0.
			if (damageEffect != "") {
				damageEffectChance = new Dice(XmlTools.tryGetChild(xn2, "dmgeffectchance", "1W6"));
				damageEffectThres = XmlTools.tryGetChildInt(xn2, "dmgeffectthres", 5);
			}
			datk1 = new Dice(xn2.SelectSingleNode("dmgatk1"));
			datk2 = new Dice(xn2.SelectSingleNode("dmgatk2"));
			dshot = new Dice(xn2.SelectSingleNode("dmgshot"));
			dthrow = new Dice(xn2.SelectSingleNode("dmgthrow"));
		}
	}
}
