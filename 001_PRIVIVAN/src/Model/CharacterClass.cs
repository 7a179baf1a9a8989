/*
 * Builds character class definitions from XML and applies them to new player characters. The
 * definitions cover start skills and spells, level-up budgets, auto level-up priorities, start
 * equipment, prerequisites, body size and images. The XmlNode constructor builds a full definition
 * and uses defaults for any missing elements. Merge overlays a later node on top of it and keeps
 * current values wherever that node is silent. Definitions live in the static repo by id, and
 * setting cclass on an instance copies the shared data from repo through docopy while keeping the
 * instance's own school. Since every other member is XmlIgnore or static, XmlSerializer stores
 * only school and cclass, so a saved character rebuilds the rest from repo on load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PRIVIVAN.Model {
  [Serializable]
  public class CharacterClass : ICloneable {

    protected int _school;
    /// <summary>
    /// Reads 0 for classes without schools, so a spell group compared against it never matches a
    /// school. Because the setter has no hasschool check, deserialization can assign school before
    /// or after cclass without losing the value.
    /// </summary>
    public int school {
      get {
        if (hasschool)
          return _school;
        else
          return 0;
      }
      set {
        // stored always, but only returned for classes with schools
        _school = value;
      }
    }

    /// <summary>
    /// Set by the constructor to at least one entry ("thorwal" when the XML lists none); Merge
    /// replaces it only when its node lists sets.
    /// </summary>
    [XmlIgnore]
    public List<string> nameset;
    [XmlIgnore]
    public Dictionary<string, int> startskill; // needed to create skills initially
    [XmlIgnore]
    public Dictionary<string, int> startspell; // needed to create spells initially
    [XmlIgnore]
    public Dictionary<string, int> startspellschool;
    /// <summary>
    /// Keyed by attribute name; each entry is one min or max bound read by PreReq.
    /// </summary>
    [XmlIgnore]
    public Dictionary<string, PreReq> prerequisites;
    /// <summary>
    /// The constructor creates a list for both genders, so later appends in Merge need no existence
    /// checks.
    /// </summary>
    [XmlIgnore]
    public Dictionary<Gender, List<string>> charimgs;
    /// <summary>
    /// Maps school id to display name; built only when hasschool is set and a schools element
    /// exists.
    /// </summary>
    [XmlIgnore]
    public Dictionary<int, string> schools;  // schools when hasschool true
    /// <summary>
    /// Keyed by inventory slot; each entry is a template that initInventory turns into a new Item
    /// per character.
    /// </summary>
    [XmlIgnore]
    public Dictionary<string, Item> startequip;
    [XmlIgnore]
    public Dictionary<string, MagicRitual> magicritual;
    [XmlIgnore]
    public Dice startle;
    [XmlIgnore]
    public Dice startae;

    [XmlIgnore]
    public bool canUsePoison = false;

    [XmlIgnore]
    public GrandMeditation grandmedi = null;
    /// <summary>
    /// Read only for magic classes, with 5 as the constructor default; non-magic classes keep 0.
    /// </summary>
    [XmlIgnore]
    public int magicMaxMove = 0;
    /// Prioritized list of spells for the non-player characters
    [XmlIgnore]
    public string[] viableAIspells = null;
    // class for show/hide in chargen flows
    [XmlIgnore]
    public bool hiddenInChargen = false;


    /// <summary>
    /// Registry of definitions by id, consulted by setClass and the parameterless constructor;
    /// while it is null, setting cclass stores only the id.
    /// </summary>
    public static Dictionary<string, CharacterClass> repo;
    protected string langid_m;
    protected string langid_f;
    protected string battlechar_m;
    protected string battlechar_f;
    /// <summary>
    /// The serialized handle for the class: reading gives id, writing runs setClass, which fills
    /// this instance from the matching repo entry.
    /// </summary>
    public string cclass { get { return id; } set { setClass(value); } }

    /// <summary>
    /// Returns the class' name id wich is unique over all classes
    /// </summary>
    /// <value>The id of the PC class.</value>
    [XmlIgnore]
    public string id { get; private set; }
    /// <summary>
    /// Returns the class' name id in character files wich was used prior version 1.1
    /// <remarks>
    /// Replaced by id in 1.1 due to no longer using enums.
    /// </remarks>
    /// </summary>
    /// <value>The name as used in characters prior v1.1.</value>
    [XmlIgnore]
    public string oldname { get; private set; }
    /// <summary>
    /// True if the PC class can use magic
    /// </summary>
    /// <value><c>true</c> if can do magic; otherwise, <c>false</c>.</value>
    [XmlIgnore]
    public bool candomagic { get; private set; }
    /// <summary>
    /// True if the player class has schools 
    /// for magic (currently for witches and shamans)
    /// </summary>
    /// <value><c>true</c> if hasschool; otherwise, <c>false</c>.</value>
    [XmlIgnore]
    public bool hasschool { get; private set; }
    /// <summary>
    /// Has the additional value spell (only for Shaman)
    /// </summary>
    /// <value><c>true</c> if hasanalues; otherwise, <c>false</c>.</value>
    [XmlIgnore]
    public bool hasanalues { get; private set; }
    /// <summary>
    /// A single letter to denote the class in the UI
    /// </summary>
    /// <value>The shortkey.</value>
    [XmlIgnore]
    public string shortkey { get; private set; }
    /// <summary>
    /// Text that is displayed when the player class has a magic
    /// school and the player selects school
    /// </summary>
    /// <value>The schooltext.</value>
    [XmlIgnore]
    public string schooltext { get; private set; }
    /// <summary>
    /// Minimum body size
    /// </summary>
    /// <value>The size of the minimum body.</value>
    [XmlIgnore]
    public int minSize { get; private set; }
    /// <summary>
    /// Maximum body size
    /// </summary>
    /// <value>The size of the maximum body.</value>
    [XmlIgnore]
    public int maxSize { get; private set; }
    /// <summary>
    /// Delta to the "normal" weight for that particular
    /// race (currently human or dwarf)
    /// </summary>
    /// <value>The weight delta.</value>
    [XmlIgnore]
    public int weightDelta { get; private set; }
    /// <summary>
    /// Magic resistance modifier for that class
    /// </summary>
    /// <value>The MR modifier.</value>
    [XmlIgnore]
    public int mrmod { get; private set; }
    /// <summary>
    /// Number of skill points available per level-up
    /// </summary>
    /// <value>The skill points.</value>
    [XmlIgnore]
    public int skillUps { get; private set; }
    /// <summary>
    /// Number of spell points available per level-up
    /// </summary>
    /// <value>The spell points.</value>
    [XmlIgnore]
    public int spellUps { get; private set; }
    /// <summary>
    /// Number of points available for raising positive atrributes
    /// </summary>
    /// <value>The positive points.</value>
    [XmlIgnore]
    public int posUps { get; private set; }
    /// <summary>
    /// Number of points available for lowering negative attributes
    /// </summary>
    /// <value>The negative points</value>
    [XmlIgnore]
    public int negUps { get; private set; }
    /// <summary>
    /// Bonus Life Energy of a level-up beyond 1d6 for any class
    /// </summary>
    /// <value>The leveluple.</value>
    [XmlIgnore]
    public Dice leveluple { get; private set; }

    /// <summary>
    /// Prioritized list of positive attributes for auto level-up
    /// </summary>
    /// <value>The auto level up positive.</value>
    [XmlIgnore]
    public List<string> AutoLevelUpPositive {
      // Projects only the keys, in the order kept by the KV list; each read builds a new list, so
      // changes to the result never reach AutoLevelUpPositiveKV.
      get { return AutoLevelUpPositiveKV.Select (x => x.Key).ToList (); }
    }

    /// <summary>
    /// Prioritized list of negative attributes for auto level-up
    /// </summary>
    /// <value>The auto level up negative.</value>
    [XmlIgnore]
    public List<string> AutoLevelUpNegative {
      get { return AutoLevelUpNegativeKV.Select (x => x.Key).ToList (); } 
    }

    /// <summary>
    /// Prioritized list of skills for auto level-up
    /// </summary>
    /// <value>The auto level up skills.</value>
    [XmlIgnore]
    public List<string> AutoLevelUpSkills {
      get { return AutoLevelUpSkillsKV.Select (x => x.Key).ToList (); }
    }

    /// <summary>
    /// Prioritized list of magic skills for auto level-up
    /// </summary>
    /// <value>The auto level up magic.</value>
    [XmlIgnore]
    public List<string> AutoLevelUpMagic {
      get { return AutoLevelUpMagicKV.Select (x => x.Key).ToList (); }
    }

    /// <summary>
    /// Prioritized list of positive atrributes for auto level-up
    /// </summary>
    /// <value>The auto level up priority positive list.</value>
    [XmlIgnore]
    public List<KeyValuePair<string,int>> AutoLevelUpPositiveKV;

    /// <summary>
    /// Prioritized list of negative attributes for auto level-up
    /// </summary>
    /// <value>The auto level up priority negative list.</value>
    [XmlIgnore]
    public List<KeyValuePair<string, int>> AutoLevelUpNegativeKV;

    /// <summary>
    /// Prioritized list of skills for auto level-up
    /// </summary>
    /// <value>The auto level up priority skill list.</value>
    [XmlIgnore]
    public List<KeyValuePair<string, int>> AutoLevelUpSkillsKV;

    /// <summary>
    /// Prioritized list of magic skills for auto level-up
    /// </summary>
    /// <value>The auto level up priority magic skills list.</value>
    [XmlIgnore]
    public List<KeyValuePair<string, int>> AutoLevelUpMagicKV;

    /// <summary>
    /// Backs Clone; the copy covers only what docopy copies.
    /// </summary>
    public CharacterClass (CharacterClass o) {
      docopy (o);
    }

    /// <summary>
    /// Copies identity, magic flags, level-up budgets and priorities from another instance.
    /// startskill, startspell, startspellschool, startequip, prerequisites, nameset, charimgs,
    /// schools, schooltext, startle, startae, size, weight and hiddenInChargen are not copied and
    /// keep whatever this instance held. magicritual is a Dictionary assigned by reference, so both
    /// instances share it.
    /// </summary>
    protected void docopy (CharacterClass o, bool withschool = true) {
      id = o.id;
      langid_m = o.langid_m;
      langid_f = o.langid_f;
      battlechar_m = o.battlechar_m;
      battlechar_f = o.battlechar_f;
      oldname = o.oldname;
      candomagic = o.candomagic;
      hasschool = o.hasschool;
      // setClass passes false so that a school already set on a character survives a change of
      // class data.
      if (withschool)
        school = o.school;
      hasanalues = o.hasanalues;
      magicritual = o.magicritual;
      grandmedi = o.grandmedi;
      magicMaxMove = o.magicMaxMove;
      shortkey = o.shortkey;
      mrmod = o.mrmod;
      skillUps = o.skillUps;
      spellUps = o.spellUps;
      posUps = o.posUps;
      negUps = o.negUps;
      leveluple = o.leveluple;
      canUsePoison = o.canUsePoison;
      // New lists keep later sorting or extending in one instance from reordering the other; a
      // null list in the source makes the List constructor throw ArgumentNullException.
      AutoLevelUpPositiveKV = new List<KeyValuePair<string, int>> (o.AutoLevelUpPositiveKV);
      AutoLevelUpNegativeKV = new List<KeyValuePair<string, int>> (o.AutoLevelUpNegativeKV);
      AutoLevelUpSkillsKV = new List<KeyValuePair<string, int>> (o.AutoLevelUpSkillsKV);
      AutoLevelUpMagicKV = new List<KeyValuePair<string, int>> (o.AutoLevelUpMagicKV);

     
      // When the source has no AI spells, this instance keeps its current array rather than being
      // cleared.
      if (o.viableAIspells != null) {
        viableAIspells = (string[])o.viableAIspells.Clone ();
      }
    }


    /// <summary>
    /// Overlays a further class node on an already-built definition. Each scalar read passes the
    /// current value as the fallback, so elements missing from the node leave values as they are.
    /// Collections are updated entry by entry, except prerequisites and nameset, which are replaced
    /// whole. startskill and charimgs must already exist, which the XmlNode constructor ensures.
    /// </summary>
    public void Merge (XmlNode x) {
      XmlNode n = x.SelectSingleNode ("langid");
      if (n != null) {
        langid_m = XmlTools.tryGetChild (n, "m", langid_m, true);
        langid_f = XmlTools.tryGetChild (n, "f", langid_f, true);
      }
      // The fallback is "true" or "" to match the current flag, so the flag only changes when the
      // node has the element; any text other than "true" clears it.
      hasschool = XmlTools.tryGetChild (x, "hasschool", (hasschool ? "true" : ""), true) == "true";
      hiddenInChargen = XmlTools.tryGetChild (x, "hidden", (hiddenInChargen ? "true" : ""), true) == "true";

      if (hasschool) {
        XmlNode r = x.SelectSingleNode ("schools");
        if (r != null) {
          schooltext = XmlTools.tryGetChild (r, "choicetext", schooltext,true);
          if (schools == null)
            schools = new Dictionary<int, string> ();
          XmlNodeList schoolnames = r.SelectNodes ("school");
          foreach (XmlNode s in schoolnames) {
            // Unlike the constructor, a repeated id replaces the earlier name instead of being
            // ignored.
            int i = XmlTools.tryGetAttributeInt (s.Attributes ["id"], 0,true);
            // only overwrite
            schools [i] = s.InnerText;
          }
        }
      }

      canUsePoison = XmlTools.tryGetChild (x, "canusepoison", (canUsePoison ? "true" : ""), true) == "true";

      XmlNode musk = x.SelectSingleNode ("magic");
      // Merge can switch magic on but never off; a node without a magic element leaves candomagic
      // unchanged.
      candomagic = musk != null || candomagic;
      if (candomagic && musk != null) {
        XmlNodeList rituals = musk.SelectNodes ("ritual");
        foreach (XmlNode r in rituals) {
          MagicRitual ritual = new MagicRitual (r);
          magicritual [ritual.id] = ritual;
        }
      }
      // A value of -99 on a skill already present removes that skill, so a later node can drop a
      // start skill defined earlier.
      XmlNodeList sk = x.SelectNodes ("startskill/skill");
      foreach (XmlNode skill in sk) {
        string val = XmlTools.tryGetAttribute (skill.Attributes ["id"], "");
        int k = XmlTools.tryGetInnertextInt (skill, -99,true);
        if (val != "") {
          if (startskill.ContainsKey (val) && k == -99)
            startskill.Remove (val);
          else
            startskill [val] = k;
        }
      }
      // Updates existing priorities in place and appends new keys, then re-sorts, so the lists
      // stay ordered after a merge.
      ExtendAutoLevelPriorityData (x, "autolevelup/PosAttr/attribute", AutoLevelUpPositiveKV);
      ExtendAutoLevelPriorityData (x, "autolevelup/NegAttr/attribute", AutoLevelUpNegativeKV);
      ExtendAutoLevelPriorityData (x, "autolevelup/Skills/skill", AutoLevelUpSkillsKV);
      ExtendAutoLevelPriorityData (x, "magic/autobattlespell/spell", AutoLevelUpMagicKV);

      skillUps = XmlTools.tryGetChildInt (x, "skillups", skillUps,true);
      posUps = XmlTools.tryGetChildInt (x, "posups", posUps,true);
      negUps = XmlTools.tryGetChildInt (x, "negups", negUps,true);
      string util = XmlTools.tryGetChild (x, "leveluple","",true);
      // leveluple is replaced only when the node gives a non-empty value.
      if (!string.IsNullOrEmpty(util)) {
        leveluple = new Dice (util);
      }
      sk = x.SelectNodes ("startequip/item");
      // Unlike the constructor, items here need an explicit key; there is no automatic inventory
      // numbering, and a repeated key overwrites the earlier item.
      foreach (XmlNode item in sk) {
        string k = XmlTools.tryGetAttribute (item.Attributes ["key"], "");
        if (!string.IsNullOrEmpty(k)) {
          XmlNode itk = item.SelectSingleNode ("Item");
          int id = XmlTools.tryGetChildInt (itk, "itemid", -1,true);
          if (id != -1) {
            Item i = new Item (id);
            int count = XmlTools.tryGetChildInt (itk, "count", 1,true);
            i.count = count;
            startequip [k] = i;
          }
        }
      }

      // Creates the school table when Merge has just turned hasschool on for a class built without
      // it.
      if (hasschool && startspellschool == null)
        startspellschool = new Dictionary<string, int> (35);
      if (candomagic && musk != null) {
        if (startspell == null)
          startspell = new Dictionary<string, int> (35);
        sk = musk.SelectNodes ("startspell/spell");
        foreach (XmlNode spell in sk) {
          string val = XmlTools.tryGetAttribute (spell.Attributes ["id"], "");
          int k = XmlTools.tryGetInnertextInt (spell, -99,true);
          if (val != "") {
            if (startspell.ContainsKey (val) && k == -99)
              startspell.Remove (val);
            else
              startspell [val] = k;
          }
          if (hasschool) {
            k = XmlTools.tryGetAttributeInt (spell.Attributes ["withschool"], -99,true);
            if (val != "") {
              // Removal works as for start spells; a withschool value on a spell with no entry is
              // added only when it is not -99.
              if (startspellschool.ContainsKey (val) && k == -99)
                startspellschool.Remove (val);
              else if (k != -99)
                startspellschool [val] = k;
            }
          }
        }
        XmlNode gm = musk.SelectSingleNode ("grandmeditation");
        if (gm != null) {
          grandmedi = new GrandMeditation (gm);
        }

        // Start AE dice change only when the node has a non-empty ae element.
        util = XmlTools.tryGetChild (musk, "ae","",true);
        if (util != "") {
          startae = new Dice (util);
        }
        spellUps = XmlTools.tryGetChildInt (musk, "spellups", spellUps,true);
        magicMaxMove = XmlTools.tryGetChildInt (musk, "maxupsmove", magicMaxMove,true);

        sk = musk.SelectNodes ("autobattlespell/spell");
        // The AI spell list is replaced only when the node lists spells; there is no default list
        // here, unlike in the constructor.
        if (sk.Count > 0) {
          List<string> spells = new List<string> (sk.Count);
          foreach (XmlNode spell in sk) {
            if (spell.InnerText != "") {
              spells.Add (spell.InnerText);
            }
          }
          viableAIspells = spells.ToArray ();
        }
      }

      sk = x.SelectNodes ("prereq/*");
      // Any child of prereq, even one that is neither min nor max, causes the whole table to be
      // rebuilt from this node alone.
      if (sk.Count > 0) {
        prerequisites = new Dictionary<string, PreReq> ();
        foreach (XmlNode p in sk) {
          if (p.Name == "min" || p.Name == "max") {
            PreReq r = new PreReq (p);
            prerequisites.Add (r.attrib, r);
          }
        }
      }
      sk = x.SelectNodes ("nameset/set");
      // A node with name sets replaces the previous list completely.
      if (sk.Count > 0) {
        nameset = new List<string> ();
        foreach (XmlNode name in sk) {
          if (!nameset.Contains (name.InnerText))
            nameset.Add (name.InnerText);
        }
      }

      util = XmlTools.tryGetChild (x, "le","",true);
      if (util != "") {
        startle = new Dice (util);
      }

      XmlNode g = x.SelectSingleNode ("size");
      if (g != null) {
        minSize = XmlTools.tryGetChildInt (g, "min", minSize,true);
        maxSize = XmlTools.tryGetChildInt (g, "max", maxSize,true);
      }

      weightDelta = XmlTools.tryGetChildInt (x, "weight", weightDelta,true);
      mrmod = XmlTools.tryGetChildInt (x, "mr", mrmod,true);
      sk = x.SelectNodes ("charimg/*");
      foreach (XmlNode im in sk) {
        Gender k = (im.Name == "m" ? Gender.m : Gender.w);
        if (im.InnerText != "") {
          // Images are appended, so merged images follow those already defined for the same
          // gender.
          charimgs [k].Add (im.InnerText);
        }
      }

      n = x.SelectSingleNode ("battle/char");
      if (n != null) {
        battlechar_m = XmlTools.tryGetChild (n, "m", battlechar_m,true);
        battlechar_f = XmlTools.tryGetChild (n, "f", battlechar_f,true);
      }
      // Recomputed because Merge may have added or removed the spell; the candomagic check
      // short-circuits first, so startspell is not read for classes that never built it.
      hasanalues = (candomagic && startspell.ContainsKey ("analues"));
    }

    /// <summary>
    /// Reads the class definition from the given Xml node
    /// </summary>
    /// <param name="x">The Xml Node </param>
    public CharacterClass (XmlNode x)
  {
      // Every field is set here, with fixed defaults for missing elements, so the instance is
      // complete before any Merge.
      id = XmlTools.tryGetChild (x, "id", "",true);
      XmlNode n = x.SelectSingleNode ("langid");
      langid_m = XmlTools.tryGetChild (n, "m", "",true);
      langid_f = XmlTools.tryGetChild (n, "f", "",true);
      oldname = XmlTools.tryGetChild (x, "oldname", "",true);
      // Only the first character is kept, so a longer shortkey is truncated; "X" is used when the
      // element is missing.
      shortkey = XmlTools.tryGetChild (x, "shortkey", "X",true).Substring (0, 1);
      hasschool = XmlTools.tryGetChild (x, "hasschool", "false",true) == "true";
      hiddenInChargen = XmlTools.tryGetChild (x, "hidden", "false",true) == "true";

      if (hasschool) {
        XmlNode r = x.SelectSingleNode ("schools");
        if (r != null) {
          schooltext = XmlTools.tryGetChild (r, "choicetext", "",true);
          schools = new Dictionary<int, string> ();
          XmlNodeList schoolnames = r.SelectNodes ("school");
          foreach (XmlNode s in schoolnames) {
            int i = XmlTools.tryGetAttributeInt (s.Attributes ["id"], 0,true);
            // The first name for a school id wins, and later duplicates are ignored.
            if (!schools.ContainsKey (i))
              schools.Add (i, s.InnerText);
          }
        }
      }
      // Classes may use poison unless the XML says otherwise; any text other than "true" denies
      // it.
      canUsePoison = XmlTools.tryGetChild (x, "canusepoison", "true",true) == "true";

      XmlNode musk = x.SelectSingleNode ("magic");
      // The mere presence of a magic element makes the class a magic user, even when the element
      // is empty.
      candomagic = !(musk == null);
      magicritual = new Dictionary<string, MagicRitual> ();
      if (candomagic) {
        XmlNodeList rituals = musk.SelectNodes ("ritual");
        foreach (XmlNode r in rituals) {
          MagicRitual ritual = new MagicRitual (r);
          magicritual [ritual.id] = ritual;
        }
      }

      startskill = new Dictionary<string, int> (51);
      XmlNodeList sk = x.SelectNodes ("startskill/skill");
      foreach (XmlNode skill in sk) {
        string id = XmlTools.tryGetAttribute (skill.Attributes ["id"], "");
        int k = XmlTools.tryGetInnertextInt (skill, -99,true);
        // Skills with no id or with no parsable value (the -99 fallback) are skipped, and the
        // first entry for a repeated id wins.
        if (id != "" && k != -99) {
          if (!startskill.ContainsKey (id))
            startskill.Add (id, k);
        }
      }

      // Each list comes back sorted by its number, lowest first.
      AutoLevelUpPositiveKV = ReadAutoLevelPriorityData (x, "autolevelup/PosAttr/attribute");
      AutoLevelUpNegativeKV = ReadAutoLevelPriorityData (x, "autolevelup/NegAttr/attribute");
      AutoLevelUpSkillsKV = ReadAutoLevelPriorityData (x, "autolevelup/Skills/skill"); 
      AutoLevelUpMagicKV = ReadAutoLevelPriorityData (x, "magic/autobattlespell/spell");

      // Defaults when the XML is silent: 20 skill points, 1 positive and 1 negative point per
      // level; spellUps stays 0 unless the magic block sets it.
      skillUps = XmlTools.tryGetChildInt (x, "skillups", 20,true);
      posUps = XmlTools.tryGetChildInt (x, "posups", 1,true);
      negUps = XmlTools.tryGetChildInt (x, "negups", 1,true);
      spellUps = 0;

      leveluple = new Dice (XmlTools.tryGetChild (x, "leveluple", "1W6",true));
      startequip = new Dictionary<string, Item> ();
      sk = x.SelectNodes ("startequip/item");
      int inv = 1;
      foreach (XmlNode item in sk) {
        // Items without a key get numbered slots. For example, with items (no key, key "belt", no
        // key), inv starts at 1, the first gets "inventory01" and inv becomes 2, "belt" leaves it
        // at 2, and the third gets "inventory02". Any key containing "inventory", explicit or
        // generated, advances the counter, even for items later skipped for a missing itemid.
        string k = XmlTools.tryGetAttribute (item.Attributes ["key"], "inventory" + inv.ToString ("D2"));
        if (k.Contains ("inventory"))
          inv++;
        XmlNode itk = item.SelectSingleNode ("Item");
        int id = XmlTools.tryGetChildInt (itk, "itemid", -1,true);
        if (id != -1) {
          Item i = new Item (id);
          int count = XmlTools.tryGetChildInt (itk, "count", 1,true);
          i.count = count;
          // A repeated slot key keeps the first item.
          if (!startequip.ContainsKey (k)) {
            startequip.Add (k, i);
          }
        }
      }

      if (candomagic) {
        startspell = new Dictionary<string, int> (35);
        // startspellschool exists only for classes that both do magic and have schools;
        // initSkillsAndSpells relies on this pairing.
        if (hasschool)
          startspellschool = new Dictionary<string, int> (35);
        sk = musk.SelectNodes ("startspell/spell");
        foreach (XmlNode spell in sk) {
          string id = XmlTools.tryGetAttribute (spell.Attributes ["id"], "");
          int k = XmlTools.tryGetInnertextInt (spell, -99,true);
          if (id != "" && k != -99) {
            if (!startspell.ContainsKey (id))
              startspell.Add (id, k);
          }
          if (hasschool) {
            // withschool gives the start value for a spell that belongs to the character's own
            // school; initSkillsAndSpells uses it in place of the plain value.
            k = XmlTools.tryGetAttributeInt (spell.Attributes ["withschool"], -99,true);
            if (id != "" && k != -99) {
              if (!startspellschool.ContainsKey (id))
                startspellschool.Add (id, k);
            }
          }
        }
        XmlNode gm = musk.SelectSingleNode ("grandmeditation");
        if (gm != null) {
          grandmedi = new GrandMeditation (gm);
        } else
          grandmedi = null;

        startae = new Dice (musk.SelectSingleNode ("ae"));
        spellUps = XmlTools.tryGetChildInt (musk, "spellups", 20,true);
        magicMaxMove = XmlTools.tryGetChildInt (musk, "maxupsmove", 5, true);
        sk = musk.SelectNodes ("autobattlespell/spell");
        // Magic classes without their own AI list get this fixed fallback list; non-magic classes
        // keep null.
        if (sk.Count == 0)
          viableAIspells = new string[] { "fulminictus", "ignifaxius", "horriphobus", "boeserblick", "bannbaladin" };
        else {
          List<string> spells = new List<string> (sk.Count);
          foreach (XmlNode spell in sk) {
            if (spell.InnerText != "") {
              spells.Add (spell.InnerText);
            }
          }
          viableAIspells = spells.ToArray ();
        }
      }
      prerequisites = new Dictionary<string, PreReq> ();
      sk = x.SelectNodes ("prereq/*");
      foreach (XmlNode p in sk) {
        if (p.Name == "min" || p.Name == "max") {
          PreReq r = new PreReq (p);
          // Dictionary.Add throws ArgumentException on a repeated attrib, which includes a min and
          // a max for the same attribute.
          prerequisites.Add (r.attrib, r);
        }
      }
      nameset = new List<string> ();
      sk = x.SelectNodes ("nameset/set");
      foreach (XmlNode name in sk) {
        if (!nameset.Contains (name.InnerText))
          nameset.Add (name.InnerText);
      }
      // Guarantees at least one name set, so consumers can index the list without an empty check.
      if (nameset.Count == 0)
        nameset.Add ("thorwal");

      startle = new Dice (x.SelectSingleNode ("le"));
      XmlNode g = x.SelectSingleNode ("size");
      // Size defaults to 165–200 and weight delta to -100 when the size or weight elements are
      // missing.
      minSize = XmlTools.tryGetChildInt (g, "min", 165,true);
      maxSize = XmlTools.tryGetChildInt (g, "max", 200,true);

      weightDelta = XmlTools.tryGetChildInt (x, "weight", -100,true);
      mrmod = XmlTools.tryGetChildInt (x, "mr", 0,true);
      charimgs = new Dictionary<Gender, List<string>> (2);
      charimgs [Gender.m] = new List<string> ();
      charimgs [Gender.w] = new List<string> ();
      sk = x.SelectNodes ("charimg/*");
      foreach (XmlNode im in sk) {
        // Only an element named "m" counts as male; every other element name goes to the w list.
        Gender k = (im.Name == "m" ? Gender.m : Gender.w);
        if (im.InnerText != "") {
          charimgs [k].Add (im.InnerText);
        }
      }
      n = x.SelectSingleNode ("battle/char");
      battlechar_m = XmlTools.tryGetChild (n, "m", "",true);
      battlechar_f = XmlTools.tryGetChild (n, "f", "",true);
      // The short-circuit keeps startspell, which stays null for non-magic classes, from being
      // read.
      hasanalues = (candomagic && startspell.ContainsKey ("analues"));
    }

    /// <summary>
    /// Sorts skills/spells list by skill/spell value and output all
    /// </summary>
    /// <param name="skillsList">List of skills/spells.</param>
    /// <param name="tagName">Tag name.</param>
    /// <param name="rankedLast">List of skills that should be ranked last</param>
    private void PrintSortedSkillsList (Dictionary<string, int> skillsList, string tagName, List<string> rankedLast) {
      List<KeyValuePair<string, int>> startSkillsSorted = skillsList.ToList ();
      // https://msdn.microsoft.com/ru-ru/library/system.comparison('value').aspx
      startSkillsSorted.Sort ( delegate(KeyValuePair<string, int> a, KeyValuePair<string, int> b) {
        return b.Value.CompareTo (a.Value);
      }
      );
      List<KeyValuePair<string, int>> rankedLastSkills = startSkillsSorted.FindAll ( delegate(KeyValuePair<string, int> item) {
        return rankedLast.Contains (item.Key);
      }
      );
      startSkillsSorted.RemoveAll ( delegate(KeyValuePair<string, int> item) {
        return rankedLastSkills.Contains (item);
      }
      );
      rankedLastSkills.ForEach ( delegate(KeyValuePair<string, int> item) {
        startSkillsSorted.Add (item);
      }
      );
      StringBuilder sb = new StringBuilder ();
      foreach (KeyValuePair<string, int> skill in startSkillsSorted) {
        sb.AppendLine ("\t\t\t\t<" + tagName + " id=\"" + skill.Key + "\">" + skill.Value + "</" + tagName + ">");
      }     
      Debug.Log ("ClassId = " + id);
      Debug.Log (sb);
    }


    /// <summary>
    /// cclass runs first and copies the class data without a school, then the given school is
    /// stored.
    /// </summary>
    public CharacterClass (string k, int s) {
      cclass = k;
      school = s;
    }

    /// <summary>
    /// Parameterless constructor needed by XmlSerializer; with a repo loaded, the instance starts
    /// as "viking" until a deserialized cclass replaces it.
    /// </summary>
    public CharacterClass () {
      if (repo!=null)
        cclass = "viking";
      school = 0;
    }

    // param can be oldname or id
    // if old name found but not the id, still return
    protected void setClass (string value) {
      // Without a repo there is nothing to copy, so only the id is kept and every other field
      // stays at its default.
      if (repo == null) {
        id = value;
        return;
      }
      if (repo.ContainsKey (value)) {
        // Lookup by id comes first; a hit copies the entry with withschool false, keeping this
        // instance's school.
        docopy (repo [value], false);
      } else {
        // see if we know the old name
        bool found = false;
        // Otherwise the value is matched against oldname by a linear scan, and the first repo
        // entry whose oldname matches is used.
        foreach (string k in repo.Keys) {
          if (repo [k].oldname == value) {
            found = true;
            docopy (repo [k], false);
            break;
          }
        }
        if (!found) {
          Debug.LogWarning ("Didn't find value " + value + " for setting class to, using viking with repo entries " + repo.Count);
          // Unknown names fall back to the "viking" entry, which must exist in repo or the indexer
          // throws KeyNotFoundException.
          docopy (repo ["viking"], false);
        }
      }
    }

    /// <summary>
    /// Collects (id, number) pairs from the matching nodes, skipping nodes without an id; a missing
    /// or unparsable number counts as 0. The list is sorted ascending, so the smallest number comes
    /// first. For example, entries mu=3, kk=1, ge=2 give kk, ge, mu. List.Sort is not stable, so
    /// keys with equal numbers may come out in any order.
    /// </summary>
    private List<KeyValuePair<string, int>> ReadAutoLevelPriorityData(XmlNode root, string nodePath)
    {
      List<KeyValuePair<string, int>> levelUpPriorityList = new List<KeyValuePair<string, int>>();
      XmlNodeList skillsNodeSet = root.SelectNodes(nodePath);
      foreach(XmlNode skillsNode in skillsNodeSet)
      {
        string key = XmlTools.tryGetAttribute(skillsNode.Attributes["id"], "");
        if (!string.IsNullOrEmpty(key))
        {
          int sortID = XmlTools.tryGetInnertextInt(skillsNode, 0, true);
          levelUpPriorityList.Add(new KeyValuePair<string, int>(key, sortID));
        }
      }
      //sort by sortID
      //https://msdn.microsoft.com/ru-ru/library/system.comparison('value').aspx
      levelUpPriorityList.Sort(
        delegate (KeyValuePair<string, int> x, KeyValuePair<string, int> y) { return x.Value.CompareTo(y.Value); }
      );
      return levelUpPriorityList;
    }

    /// <summary>
    /// Merges nodes into an existing list: a key already present gets its number replaced in place,
    /// and a new key is appended. Then the whole list is re-sorted ascending. For example,
    /// [(kk,1),(mu,3)] extended with mu=0 and ge=2 becomes [(mu,0),(kk,1),(ge,2)].
    /// </summary>
    private void ExtendAutoLevelPriorityData(XmlNode root, string nodePath, List<KeyValuePair<string, int>> levelUpPriorityList)
    {
      XmlNodeList skillsNodeSet = root.SelectNodes(nodePath);
      foreach (XmlNode skillsNode in skillsNodeSet)
      {
        string key = XmlTools.tryGetAttribute(skillsNode.Attributes["id"], "");
        if (!string.IsNullOrEmpty(key))
        {
          int sortID = XmlTools.tryGetInnertextInt(skillsNode, 0, true);
          bool bFound = false;
          for (int i = 0; i < levelUpPriorityList.Count; i++)
          {
            if (levelUpPriorityList[i].Key == key)
            {
              bFound = true;
              levelUpPriorityList[i] = new KeyValuePair<string, int>(key, sortID);
              break;
            }
          }
          if (!bFound)
          {
              levelUpPriorityList.Add(new KeyValuePair<string, int>(key, sortID));
          }
        }
      }
      //sort by sortID
      //https://msdn.microsoft.com/ru-ru/library/system.comparison('value').aspx
      levelUpPriorityList.Sort(
        delegate (KeyValuePair<string, int> x, KeyValuePair<string, int> y) { return x.Value.CompareTo(y.Value); }
      );
    }

    /// <summary>
    /// Returns a new instance through the copy constructor, so it has the same gaps as docopy.
    /// </summary>
    public object Clone () {
      return new CharacterClass (this);
    }

    /// <summary>
    /// Any gender other than m yields the female text id.
    /// </summary>
    public string langkey(Gender g) {
      if (g == Gender.m)
        return langid_m;
      else
        return langid_f;
    }

    /// <summary>
    /// As with langkey, every gender other than m gets the female battle character.
    /// </summary>
    public string battlechar(Gender g) {
      if (g == Gender.m)
        return battlechar_m;
      else
        return battlechar_f;
    }

    /// <summary>
    /// Sets a new character's start values and then applies its god's gifts. The gifts are added
    /// with +=, so the start values must be in place first. Skills, weapon skills and spells
    /// missing from this class's tables all get -19.
    /// </summary>
    public void initSkillsAndSpells (PlayerCharacter pc) {
      int val;
      foreach (string s in pc.weaponskills.Keys) {
        if (!startskill.ContainsKey (s)) {
          Debug.LogWarning ("Start Weaponskill for " + s + " not defined, assuming -19");
          val = -19;
        } else
          val = startskill [s];
        pc.weaponskills [s].val = val;

        // Only positive values get an attack bonus, half the value rounded down, plus one when
        // that falls below the existing pabonus. For example, val 5 gives atbonus 2, raised to 3
        // if pabonus is 3 or more; val 0 or less leaves atbonus untouched.
        if (pc.weaponskills [s].val > 0) {
          pc.weaponskills [s].atbonus = pc.weaponskills [s].val / 2;
          if (pc.weaponskills [s].atbonus < pc.weaponskills [s].pabonus)
            pc.weaponskills [s].atbonus += 1;
        }

      }
      foreach (string s in pc.skills.Keys) {
        if (!startskill.ContainsKey (s)) {
          Debug.LogWarning ("Start Skill for " + s + " not defined, assuming -19");
          val = -19;
        } else
          val = startskill [s];
        pc.skills [s].val = val;
      }
      if (candomagic) {
        foreach (string s in pc.magicskills.Keys) {
          // Without schools, a spell's value is its plain start value or -19.
          if (!hasschool) {
            if (startspell.ContainsKey (s))
              pc.magicskills [s].val = startspell [s];
            else
              pc.magicskills [s].val = -19;
          } else {
            if (startspell.ContainsKey (s)) {
              // This compares against the character's own class instance, not this definition,
              // whose school may be 0. For a spell in that school, the withschool value is used
              // when present; spells outside the school use the plain value.
              if (pc.magicskills [s].group == pc.klasse.school) {
                if (startspellschool.ContainsKey (s))
                  pc.magicskills [s].val = startspellschool [s];
                else
                  // use normal spell (untrained in own school)
                  pc.magicskills [s].val = startspell [s];
              } else {
                pc.magicskills [s].val = startspell [s];
              }
            } else
              pc.magicskills [s].val = -19;
          }
        }
      } else {
        // Non-magic classes zero out nothing but set every spell to -19, so magic skills exist yet
        // stay unusable.
        foreach (string s in pc.magicskills.Keys)         
          pc.magicskills [s].val = -19;
      }

      // Gifts are looked up by the character's god; each gift adds to a skill, weapon skill or
      // spell value set above.
      List<GlobalSettings.GodGift.Gift> gifts = GlobalSettings.godgift.gifts [pc.god];
      foreach (GlobalSettings.GodGift.Gift g in gifts) {
        try {
          switch (g.type) {
          case ModifierType.skill:                        
            pc.skills [g.id].val += g.val;
            break;
          case ModifierType.weaponskill:
            pc.weaponskills [g.id].val += g.val;
            // Weapon gifts of 2 or more also raise the attack bonus by half, rounded down. For
            // example, a gift of 3 adds 1 to atbonus, while a gift of 1 adds nothing.
            if (g.val > 1)  
              pc.weaponskills [g.id].atbonus += g.val / 2;
            break;
          case ModifierType.spell:
            pc.magicskills [g.id].val += g.val;
            break;
          default:
            Debug.LogWarning ("Did not provide gift of type " + g.type.ToString () + " (" + g.id.ToString() + ": " + g.val.ToString() + "), don't know how");
            break;
          }
        } catch (Exception e) {
          Debug.LogWarning ("Did not provide gift of type " + g.type.ToString () + " (" + g.id.ToString() + ": " + g.val.ToString() + "), " + "Exception " + e.ToString());
        }
      }
    }

    /// <summary>
    /// Builds a new Item from each template for its slot key, replacing whatever that slot held;
    /// slots not in startequip are left untouched.
    /// </summary>
    public void initInventory (PlayerCharacter pc) {
      foreach (string s in startequip.Keys) {
        pc.inventory [s] = new Item (startequip [s]);
      }
    }




    /// <summary>
    /// One attribute bound for taking this class: an element named "min" sets ismin, and any other
    /// name read here (max) clears it.
    /// </summary>
    public class PreReq {

      public string attrib;
      public int val;
      public bool ismin;

      public PreReq (XmlNode x) {
        if (x.Name == "min")
          ismin = true;
        else
          ismin = false;
        attrib = XmlTools.tryGetAttribute (x.Attributes ["attrib"], "");
        // A missing attrib gives "" and a missing value gives 0.
        val = XmlTools.tryGetInnertextInt (x, 0, true);
      }

    }

    /// <summary>
    /// Holds the cost of the grand meditation and the dice for its gain, read from the magic block.
    /// </summary>
    public class GrandMeditation {

      public int cost;
      public Dice gain;

      public GrandMeditation (XmlNode x) {
        // Defaults apply when elements are missing: cost 10 and gain "1W6+2".
        cost = XmlTools.tryGetChildInt (x, "cost", 10,true);
        gain = new Dice (XmlTools.tryGetChild (x, "gain", "1W6+2",true));
      }

    }

  }

}
