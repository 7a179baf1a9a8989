/*
 * Models a player character on top of the Character base. It holds skills, an inventory keyed by
 * slot name, an XP log and levelup state, and it derives combat values from attributes and the
 * equipped weapon. Inventory changes go through inventoryChanged, which runs sanitycheck to
 * rebuild item effects and derived attributes and then recomputes carried weight and BP. Loading
 * is XmlSerializer followed by doLoad, which restores durable effects, reconciles skill sets and
 * picks a portrait; saving runs doSave before serializing. Item use runs through operateItem and
 * applyItemEffect, which report follow-up actions such as consume or script by throwing
 * RPGException.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using DSA.Serialization;
using Jurassic.Library;
using System.IO;
using System.Text.RegularExpressions;
namespace PRIVIVAN.Model
{
  [Serializable()]
  public class PlayerCharacter:Character
  {
    /// <summary>
    /// Key of the weapon slot. Together with the main slots and "shield", items here count at full
    /// weight in updateInventoryWeight, and updateATPA reads this slot to pick the current weapon
    /// skill.
    /// </summary>
    public const string inventorySlotWeapon = "weapon";
    /// <summary>
    /// Prefix of the main slots, which carry a two-digit number, e.g. slot 5 is "inventory05".
    /// Several methods use key.Contains with this prefix to tell main slots from worn ones.
    /// </summary>
    public const string inventoryLeftSlotsPrefix = "inventory";
    /// <summary>
    /// Number of main slots, numbered from 1 to 21. The scan loops in freeInvSlots,
    /// findFreeInventorySlot, findNonfullItemStack and getInventoryForSale all rely on it.
    /// </summary>
    private int invSlotCount = 21;
    #region standard fields
    public SerializableStringDictionary<WeaponSkill> weaponskills;
    public SerializableStringDictionary<StandardSkill> skills;
    public SerializableStringDictionary<MagicSkill> magicskills;
    /// <summary>
    /// Maps each slot key to its item, or to null when the slot is empty. The code here only adds
    /// keys and never removes one, so indexing by a known slot name is expected to succeed.
    /// </summary>
    public SerializableStringDictionary<Item> inventory;
    /// <summary>
    /// One entry per awardXP call, formatted as "reason: amount".
    /// </summary>
    public List<string> xplog;
    /// <summary>
    /// Wonder ids recorded by addUniqueWonder and tested by hadUniqueWonder.
    /// </summary>
    public List<int> receivedwonders;
    public BCAData charsetup;
    protected string _sname;
    protected string _name;
    protected string _charpic;
    protected int _id;
    protected int _charpicid;
    protected string _cweaponskill;
    /// <summary>
    /// Cached total weight, recomputed from scratch by updateInventoryWeight. It is read through
    /// invweight for the carry limit in addToInventory and for BP in updateBP.
    /// </summary>
    protected int _invweight;
    public bool escaped;
    public Gender geschlecht;
    public CharacterClass klasse;
    public bool isCompanion;
    /// <summary>
    /// Set by the name and picture setters and by dealDamage. The changed property reads and clears
    /// it.
    /// </summary>
    protected bool _datachange;
    /// <summary>
    /// Tri-state caches for canMoveParty and needCarry: -1 means not yet computed, 0 means false
    /// and 1 means true. resetCached puts both back to -1, and sanitycheck calls it on every run.
    /// </summary>
    protected int _partyCanmoveCached;
    protected int _partyNeedcarryCached;
    /// <summary>
    /// Snapshot of the inventory keys, built once by sanitycheck while it is null. Because the
    /// field is private, XmlSerializer does not write it, so after loading it stays null until
    /// sanitycheck runs. That is why doLoad calls inventoryChanged before its loops over invkeys.
    /// </summary>
    private string [] invkeys;
    public string campDuty;
    public int magicUses;
    /// <summary>
    /// Set to 1 by init for new characters.
    /// </summary>
    public int birthday;
    #endregion
    #region non-serialized fields
    [XmlIgnoreAttribute]
    public int DidIgnoreItems { get; private set; }
    [XmlIgnoreAttribute]
    public Texture2D charpicTex;
    [XmlIgnoreAttribute]
    public Dictionary< string , int > groupedEffect;
    #endregion
    #region non-serialized properties
    public string longname
    {
      get
      {
        return _name;
      }
      set
      {
        _name = value;
        // Marks the change so that the changed property reports it once.
        _datachange = true;
      }
    }
    public override string shortname
    {
      get
      {
        return _sname;
      }
      set
      {
        _sname = value;
        _datachange = true;
      }
    }
    public string charpic
    {
      get
      {
        return _charpic;
      }
      set
      {
        _charpic = value;
        _datachange = true;
      }
    }
    public int charpicid
    {
      get
      {
        return _charpicid;
      }
      set
      {
        _charpicid = value;
      }
    }
    /// <summary>
    /// Returns the same id as charpicid.
    /// </summary>
    public int battletexture
    {
      get
      {
        return _charpicid;
      }
    }
    #endregion
    #region new properties
    /// <summary>
    /// Gets a new GUID string from doLoad when it is empty after loading.
    /// </summary>
    public string uniqueid{ get; set; }
    [XmlIgnoreAttribute]
    public GodChoice god
    {
      get
      {
        // The stored attribute is offset by 22 from the enum value. The default of 1 set in init
        // reads back as (GodChoice)23, and assigning (GodChoice)23 stores 1.
        return ( GodChoice )( attribs[ "Gottheit" ].val + 22 );
      }
      set
      {
        attribs[ "Gottheit" ].val = ( int )value - 22;
      }
    }
    #endregion
    #region stuff for Character interface
    public bool changed
    {
      get
      {
        // Read-and-clear flag: the first read after a name, picture or damage change returns true
        // and resets it, so an immediate second read returns false.
        if ( _datachange )
        {
          _datachange = false;
          return true;
        }
        return false;
      }
    }

    public int id
    {
      get
      {
        return _id;
      }
      set
      {
        _id = value;
      }
    }
    #endregion
    #region fields introduced for better code semantics
    public int atbase
    {
      get
      {
        // MU, GE and KK summed, divided by 5 and rounded. For example, 12 + 11 + 13 = 36, and 36 /
        // 5 = 7.2, which gives 7. pabase and fkbase follow the same scheme with other attribute
        // triples.
        return( Mathf.RoundToInt( ( attr( "MU" ) + attr( "GE" ) + attr( "KK" ) ) / 5f ) );
      }
    }

    public int pabase
    {
      get
      {
        return( Mathf.RoundToInt( ( attr( "IN" ) + attr( "GE" ) + attr( "KK" ) ) / 5f ) );
      }
    }

    public int fkbase
    {
      get
      {
        return( Mathf.RoundToInt( ( attr( "IN" ) + attr( "FF" ) + attr( "KK" ) ) / 5f ) );
      }
    }
    public int currat
    {
      get
      {
        // do fk or at?
        if( isRangedWeapon )
        {
          return( attr( "FK" ) );
        }
        return( attr( "AT" ) );
      }
    }

    public int currpa
    {
      get
      {
        return( attr( "PA" ) );
      }
    }
    public override int evadeTarget
    {
      get
      {
        // Evade never drops below 1. With pabase 7 and a BE effect of 3 the target is 4; with BE 9
        // it clamps to 1.
        return( Mathf.Max( 1, pabase - getEffect( "BE" ) ) );
      }
    }
    public string class_langkey
    {
      get
      {
        return( klasse.langkey( geschlecht ) );
      }
    }
    public int EffectiveLevel
    {
      get
      {
        // Level implied by the current XP according to BaseSettings, independent of the stored
        // level. levelupAvailable compares the two.
        return( BaseSettings.getLevel( attr( "XP" ) ) );
      }
    }

    #endregion
    #region Character stuff
    public override bool isDead
    {
      get
      {
        // Dead means the durable effect "dead" is present. sanitycheck then adds no item effects.
        return( hasDurableEffect( "dead" ) );
      }
    }
    public override bool canDoMagic
    {
      get
      {
        return( klasse.candomagic );
      }
    }
    #endregion
    #region Levelup stuff

    public bool levelupAvailable
    {
      get
      {
        // Stays true while the XP-derived level exceeds the stored level. startLevelup raises the
        // stored level by one per call, so several levelups can be pending at once.
        return( level < BaseSettings.getLevel( attr( "XP" ) ) );
      }
    }
    #endregion
    #region weapons and auto skills


    public Dice currentWeaponDamage
    {
      get
      {
        // Uses the weapon definition's damage plus the KK-dependent modifier from kkmod. An empty
        // weapon slot, or a non-weapon item in it, falls back to Dice(6, 0, 1).
        Item itm = inventory[ inventorySlotWeapon ];
        if( itm != null && itm.baseitem as WeaponDefinition != null )
        {
          WeaponDefinition wep = itm.baseitem as WeaponDefinition;
          Dice ret = new Dice( wep.damage );
          ret.modifier += wep.kkmod( attr( "KK" ) );
          return( ret );
        }
        return( new Dice( 6, 0, 1 ) );
      }
    }
    public string currentWeaponSkill
    {
      get
      {
        return( _cweaponskill );
      }
    }
    public bool isRangedWeapon
    {
      get
      {
        // Depends on _cweaponskill, which only updateATPA sets. The answer therefore reflects the
        // weapon as of the last updateATPA or sanitycheck call.
        return _cweaponskill == "schusswaffen" || _cweaponskill == "wurfwaffen";
      }
    }
    #endregion
    #region inventory
    public int invweight
    {
      get
      {
        return( _invweight );
      }
    }
    public int bp
    {
      get
      {
        return( attr( "BP" ) );
      }
    }
    public int freeInvSlots
    {
      get
      {
        // Counts main slots whose content is null, i.e. the free ones. Worn slots are not counted.
        int used = 0;
        for( int i = 1; i <= invSlotCount; ++i )
        {
          if( inventory[ inventoryLeftSlotsPrefix + i.ToString( "D2" ) ] == null )
          {
            ++used;
          }
        }
        return used;
      }
    }
    #endregion

    #region init and load/save stuff
    /// <summary>
    /// Public parameterless constructor, as XmlSerializer requires. It builds the empty slot layout
    /// and resets both caches, but creates no skills, attributes or xplog; awardXP creates xplog on
    /// demand.
    /// </summary>
    public PlayerCharacter() : base( true )
    {
      receivedwonders = new List<int>();

      _partyCanmoveCached = -1;
      _partyNeedcarryCached = -1;

      initInventory();

      charsetup = new BCAData();
      _charpicid = 0;
    }
    private void initInventory()
    {
      // Creates the main slots "inventory01" to "inventory21", then one slot per puppet key of the
      // current charset. If GlobalSettings.charset is null, only the main slots exist.
      inventory = new SerializableStringDictionary<Item>();
      for( int i = 1; i <= invSlotCount; ++i )
      {
        inventory.Add( string.Format( "inventory{0:D2}", i ), null );
      }
      if( GlobalSettings.charset != null )
      {
        foreach( string key in GlobalSettings.charset.puppet.Keys )
        {
          inventory.Add( key, null );
        }
      }
    }
    private void init( string sn, string n )
    {
      // Defaults for a new character: XP and Geld at 0, Gottheit 1, body values, hunger 20, thirst
      // 100, AG through JZ at 7 and AU 20. Fresh standard, spell and weapon skill sets come from
      // SkillDefinition, then a male character of class zwerg and the two names are set.
      initInventory();

      attribs.Add( "XP", new Attribute( 0 ) );

      attribs.Add( "Geld", new Attribute( 0 ) );

      attribs.Add( "Gottheit", new Attribute( 1 ) );

      attribs.Add( "size", new Attribute( 180 ) );

      attribs.Add( "weight", new Attribute( 3000 ) );

      attribs.Add( "hunger", new Attribute( 20 ) );

      attribs.Add( "thirst", new Attribute( 100 ) );

      attribs.Add( "AG", new Attribute( 7 ) );

      attribs.Add( "HA", new Attribute( 7 ) );

      attribs.Add( "RA", new Attribute( 7 ) );

      attribs.Add( "GG", new Attribute( 7 ) );

      attribs.Add( "TA", new Attribute( 7 ) );

      attribs.Add( "NG", new Attribute( 7 ) );

      attribs.Add( "JZ", new Attribute( 7 ) );

      attribs.Add( "AU", new Attribute( 20 ) );

      birthday = 1;

      skills = new SerializableStringDictionary<StandardSkill>();
      SkillDefinition.initStandardSkills( skills );
      
      magicskills = new SerializableStringDictionary<MagicSkill>();
      SkillDefinition.initSpells( magicskills );
      weaponskills = new SerializableStringDictionary<WeaponSkill>();
      SkillDefinition.initWeaponSkills( weaponskills );



      geschlecht = Gender.m;
      klasse=new CharacterClass( CharClass.zwerg.ToString(), 0 );
      _sname = sn;
      _name = n;
      _invweight = 0;

      charsetup = new BCAData();
    }
    /// <summary>
    /// Constructor for a new character with short name sn and long name n. Unlike the parameterless
    /// constructor, it also creates xplog and runs init.
    /// </summary>
    public PlayerCharacter( string sn, string n ) : base( false )
    {
      receivedwonders = new List<int>();
      xplog = new List<string>();
      init( sn, n );
    }
    public override void doSave()
    {
      // save durable effects
      foreach( DurableEffect deff in durableEffect )
      {
        deff.doSave();
      }
      durableEffectStore = durableEffect;
    }
    public override void doLoad()
    {
      // load durable effects
      durableEffect = durableEffectStore;
      foreach( DurableEffect deff in durableEffect )
      {
        deff.pc = this;
        deff.doLoad();
      }
      // An id no longer in the data becomes 0, which is dropped and counted below; sanitycheck
      // would not find it.
      foreach( Item i in inventory.Values )
      {
        if( i != null && !ItemDefinition.repo.ContainsKey( i.itemid ) ) i.itemid = 0;
      }
      inventoryChanged();
      compatMagicSkills();
      compatSkills();
      compatWeaponSkills();
      if( _charpic == null )
      {
        _charpic = "";
      }
      // Portrait search order: a texture from an asset bundle named after charpic, then a
      // character-specific image for the gender, then a generic image by charpic, and finally the
      // male or female dummy image.
      charpicTex = null;
      // check if bundle is known
      if( ContentInfoLoader.Instance.IsAssetInAssetBundle( _charpic.RemoveFileExtension(), AssetType.Asset ) )
      {
        string bundle = ContentInfoLoader.Instance.FindAssetInAssetBundles( _charpic.RemoveFileExtension(), AssetType.Asset );
        Debug.Log( "Loading charimage '" + _charpic + "' from asset bundle '" + bundle + "'." );
        AssetBundle assetBundle = AssetBundle.CreateFromFile( bundle );
        if( assetBundle != null )
        {
          string name = _charpic.GetFileNameFromFilePath().RemoveFileExtension();

          charpicTex = assetBundle.Load(name) as Texture2D;
          // Unloading with false releases the bundle's data but keeps the texture just loaded from
          // it usable.
          assetBundle.Unload( false );
        }
      }
      if( charpicTex == null )
      {
        // check if char-specific pic is known
        if( GlobalImgRepo.Contains( _charpic, geschlecht ) )
        {
          charpicTex = GlobalImgRepo.Get( _charpic, geschlecht );
          
        }
        else
        {
          // get general gender dependent picture
          charpicTex = GlobalImgRepo.Get( charpic, false );
          if( charpicTex == null )
          {
            charpicTex = GlobalImgRepo.Get( "images/dummy_" + ( geschlecht == Gender.w ? "fe" : "" ) + "male", false );
          }
        }
      }
      // compat: bags were broken earlier due to nonsettable uses.  set them to one to make them useable
      foreach( string key in invkeys )
      {
        // Items with id 133 and zero uses get one use. The next loop then moves a positive uses
        // value into level when level is 0, so an entry with level 0 and uses 0 ends with level 1
        // and uses 0.
        if( inventory[ key ] != null && inventory[ key ].itemid == 133 && inventory[ key ].uses == 0 )
        {
          inventory[ key ].uses = 1;
        }
      }
      // compat: same with types that used to be usestype instead of charges
      foreach( string key in invkeys )
      {
        if( inventory[ key ] != null && inventory[ key ].itemid == 133 && inventory[ key ].level == 0 && inventory[ key ].uses > 0 )
        {
          inventory[ key ].level = inventory[ key ].uses;
          inventory[ key ].uses = 0;
        }
      }

      // DidIgnoreItems is reset before counting, so callers see only what this load dropped.
      DidIgnoreItems = 0;
      foreach( string key in invkeys )
      {
        if( inventory[ key ] != null && inventory[ key ].itemid == 0 )
        {
          inventory[ key ] = null;
          ++DidIgnoreItems; 
        }
      }

      foreach( DurableEffect de in durableEffect )
      {
        de.pc = this;
      }
      // MR is recomputed from MU, KL, level and AG, using the same formula sanitycheck applies.
      attribs[ "MR" ].val = calculateMR();
      if( string.IsNullOrEmpty( uniqueid ) )
      {
        uniqueid = System.Guid.NewGuid().ToString();
      }

      // battleStance values outside 1 to 3 become 2; for example, a loaded 0 or 5 is replaced by
      // 2.
      if( battleStance < 1 || battleStance > 3 )
      {
        battleStance = 2;
      }
    }
    private void compatMagicSkills()
    {
      // Brings the stored spell set in line with SkillDefinition.magicskills. Spells no longer
      // defined are removed, and missing ones are added with the class start value. Classes that
      // cannot do magic are left untouched. All changes are gathered into one log message.
      if( klasse.candomagic == false )
      {
        return;
      }
      string msg = "";
      // remove non-existent skills
      List<string> removeList = new List<string>();
      // Keys are collected first and removed in a second loop, because removing entries while
      // enumerating the dictionary's keys would break the enumeration.
      foreach( string s in magicskills.Keys )
      {
        if( SkillDefinition.magicskills.ContainsKey( s ) == false )
        {
          removeList.Add( s );
        }
      }
      foreach( string s in removeList )
      {
        msg += "Removing magic skill " + s + "\n";
        magicskills.Remove( s );
      }
      // add missing skills
      CharacterClass source = CharacterClass.repo[ this.klasse.id ];
      foreach( string s in SkillDefinition.magicskills.Keys )
      {
        if( magicskills.ContainsKey( s ) == false )
        {
          msg += "Adding magic skill " + s + "\n";
          MagicSkill ms = new MagicSkill();
          ms.skillname = s;
          if( source.startspell.ContainsKey( s ) )
          {
            ms.val = source.startspell[ s ];
          }
          else
          {
            // actually should never happen
            ms.val = -19;
          }
          magicskills.Add( s, ms );
        }
      }
      if( msg != "" )
      {
        Debug.Log( "Modifying MagicSkill set of " + shortname + ":\n" + msg );
      }
    }
    private void compatSkills()
    {
      // Same reconciliation for standard skills. Entries that are undefined, or defined with a
      // non-standard type, are removed. Each standard-type definition missing from the set is
      // added with the class start value.
      string msg = "";
      // remove non-existent skills
      List<string> removeList = new List<string>();
      foreach( string s in skills.Keys )
      {
        if( SkillDefinition.skills.ContainsKey( s ) == false || SkillDefinition.skills[ s ].sktype != BaseType.standard )
        {
          removeList.Add( s );
        }
      }
      foreach( string s in removeList )
      {
        msg += "Removing standard skill " + s + "\n";
        skills.Remove( s );
      }
      // add missing skills
      CharacterClass source = CharacterClass.repo[ this.klasse.id ];
      foreach( string s in SkillDefinition.skills.Keys )
      {
        if( SkillDefinition.skills[ s ].sktype == BaseType.standard && skills.ContainsKey( s ) == false )
        {
          msg += "Adding standard skill " + s + "\n";
          StandardSkill ss = new StandardSkill();
          ss.skillname = s;
          if( source.startskill.ContainsKey( s ) )
          {
            ss.val = source.startskill[ s ];
          }
          else
          {
            // actually should never happen
            ss.val = -19;
          }
          skills.Add( s, ss );
        }
      }
      if( msg != "" )
      {
        Debug.Log( "Modifying Skill set of " + shortname + ":\n" + msg );
      }

    }

    private void compatWeaponSkills()
    {
      // Mirror of compatSkills for weapon skills, which are the non-standard entries of
      // SkillDefinition.skills. Both removal and addition use that type split, so a definition
      // belongs to exactly one of the two sets.
      string msg = "";
      // remove non-existent skills
      List<string> removeList = new List<string>();
      foreach( string s in weaponskills.Keys )
      {
        if( SkillDefinition.skills.ContainsKey( s ) == false || SkillDefinition.skills[ s ].sktype == BaseType.standard )
        {
          removeList.Add( s );
        }
      }
      foreach( string s in removeList )
      {
        msg += "Removing weaponskill " + s + "\n";
        weaponskills.Remove( s );
      }
      // add missing skills
      CharacterClass source = CharacterClass.repo[ this.klasse.id ];
      foreach( string s in SkillDefinition.skills.Keys )
      {
        if( SkillDefinition.skills[ s ].sktype != BaseType.standard && weaponskills.ContainsKey( s ) == false )
        {
          msg += "Adding weaponskill " + s + "\n";
          WeaponSkill ws = new WeaponSkill();
          ws.skillname = s;
          if( source.startskill.ContainsKey( s ) )
          {
            ws.val = source.startskill[ s ];
          }
          else
          {
            // actually should never happen
            ws.val = -19;
          }
          // recalul bonus
          if( ws.val > 0 )
          {
            ws.atbonus = Mathf.CeilToInt( ws.val / 2f );
          }
          weaponskills.Add( s, ws );
        }
      }
      if( msg != "" )
      {
        Debug.Log( "Modifying WeaponSkill set of " + shortname + ":\n" + msg );
      }

    }
    #endregion
    #region char ops
    //
    // XP-related functions:
    // 
    // 
    public void awardXP( string reason, int amount )
    {
      // Raises XP only; the stored level rises later through startLevelup once levelupAvailable
      // turns true. The award goes both to xplog and to the dice log.
      attribs[ "XP" ].val += amount;
      if( xplog == null )
      {
        xplog = new List<string>();
      }
      xplog.Add( string.Format( "{0}: {1}", reason, amount ) );
      MCPIF.LogDiceroll( string.Format( "{0} received {1} XP: {2}", shortname, amount, reason ), ConsoleLogType.xplog );
    }

    // inventory handling
    private void checkTwohanded( Item itm, string pos )
    {
      // Throws "twohanded" in two cases: a two-handed weapon entering the weapon slot while a
      // shield is worn, or a shield entering the shield slot while the weapon is two-handed. In
      // the second case the exception carries the shield.
      if( pos == inventorySlotWeapon && itm.baseitem.twohanded && inventory[ "shield" ] != null )
      {
        throw new RPGException( "twohanded", itm );
      }
      if( pos == "shield" && inventory[ inventorySlotWeapon ] != null && inventory[ inventorySlotWeapon ].baseitem.twohanded )
      {
        throw new RPGException( "twohanded", itm );
      }
    }

    //returns true if a switch occured
    public bool moveInventoryItem( string oldpos, string newpos )
    {
      // Swaps the contents of two slots. Moving onto an occupied slot exchanges the items and
      // returns true; moving onto an empty slot returns false. Every check runs before anything
      // changes, so a throw leaves the inventory as it was: both keys must exist, oldpos must hold
      // an item, and slot, class, two-handed and poison rules are tested in both directions.
      Item item1;
      if( !inventory.TryGetValue( oldpos, out item1 ) )
      {
        throw new System.NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but " + oldpos + " is unknown" );
      }
      Item item2;
      if( !inventory.TryGetValue( newpos, out item2 ) )
      {
        throw new System.NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but " + newpos + " is unknown" );
      }
      if( item1 == null )
      {
        throw new System.NotSupportedException( "Trying to move item from " + oldpos + " to " + newpos + ", but there is no item at " + oldpos );
      }
      if( !item1.canEquipOn( newpos ) )
      {
        throw new RPGException( "slotrestriction", item1, GlobalSettings.charset.puppet[ newpos ] );
      }
      if( item2 != null && !item2.canEquipOn( oldpos ) )
      {
        throw new RPGException( "slotrestriction", item2, GlobalSettings.charset.puppet[ oldpos ] );
      }
      // Class restrictions apply only to targets outside the main inventory. Because Contains is
      // used, any key containing the prefix text counts as a main slot.
      if( !newpos.Contains( inventoryLeftSlotsPrefix ) && !item1.baseitem.canuse( klasse ) )
      {
        throw new RPGException( "classrestriction", item1, newpos );
      }
      if( !oldpos.Contains( inventoryLeftSlotsPrefix ) && item2 != null && !item2.baseitem.canuse( klasse ) )
      {
        throw new RPGException( "classrestriction", item2, oldpos );
      }
      checkTwohanded( item1, newpos );
      if( item2 != null )
      {
        checkTwohanded( item2, oldpos );
      }
      // if nonpoisoners equip a poison, raise exception
      if( !klasse.canUsePoison )
      {
        // A poisoned weapon cannot enter the weapon slot for a class without poison use.
        // "Poisoned" here means varusestype is set and uses is above 0, as the applypoison branch
        // of applyItemEffect sets them.
        if( newpos == inventorySlotWeapon && item1.varusestype != "" && item1.uses > 0 )
        {
          throw new RPGException( "poisonrestriction", item1, newpos );
        }
        if( oldpos == inventorySlotWeapon && item2 != null && item2.varusestype != "" && item2.uses > 0 )
        {
          throw new RPGException( "poisonrestriction", item2, oldpos );
        }
      }
      //all checks ok, now switch them
      inventory[ newpos ] = item1;
      inventory[ oldpos ] = item2;
      //update weights and similar stuff
      inventoryChanged();
      return( item2 != null );
    }
    public void inventoryChanged()
    {
      // don't forget to sanitycheck BEFORE updateinventoryweight, else item-connected weapons won't work
      sanitycheck();
      updateInventoryWeight();
    }
    #endregion
    #region skill effect eval

    public int skillval( string key )
    {
      // Returns the stored value plus every matching entry in any effect's effects map, skipping
      // hidden durable effects. Those are added by getCheckModifier instead, so checkSkill counts
      // each effect once. For example, value 6 with an equipped +2 and a visible durable -1 gives
      // 7. Unknown keys throw.
      StandardSkill refskill;
      if( !skills.TryGetValue( key, out refskill ) )
      {
        throw new System.NotSupportedException( shortname + ": Unknown Character Skill " + key );
      }
      int mod = 0;
      int tmp;
      for( int i = 0; i < effect.Count; i++ )
      {
        if( effect[ i ].effects.TryGetValue( key, out tmp ) )
        {
          if( effect[ i ] as DurableEffect == null || ( effect[ i ] as DurableEffect ).hidden == false )
          {
            mod += tmp;
          }
        }
      }
      return( refskill.val + mod );
    }

    public int weaponskillval( string key, bool checkat )
    {
      // Ranged skills add their value to fkbase; melee skills add the AT or PA bonus to atbase or
      // pabase, depending on checkat. For example, fkbase 8 with a ranged value of 4 gives 12
      // whatever checkat is. No effects are applied here.
      WeaponSkill refskill;
      if( !weaponskills.TryGetValue( key, out refskill ) )
      {
        throw new System.NotSupportedException( shortname + ": Unknown Character Weapon Skill " + key );
      }
      int ret = 0;
      // AT or PA bonus?
      if( refskill.type.sktype == BaseType.fernwaffe )
      {
        ret = fkbase + refskill.val;
      }
      else if( checkat )
      {
        ret = atbase + refskill.atbonus;
      }
      else
      {
        ret = pabase + refskill.pabonus;
      }
      return( ret );
    }
    public int spellval( string key )
    {
      // Same summation as skillval, but over the spell set; hidden durable effects are again left
      // to getCheckModifier.
      MagicSkill refspell;
      if( !magicskills.TryGetValue( key, out refspell ) )
      {
        throw new System.NotSupportedException( shortname + ": Unknown Character Spell " + key );
      }
      int mod = 0;
      int tmp;
      for( int i = 0; i < effect.Count; i++ )
      {
        if( effect[ i ].effects.TryGetValue( key, out tmp ) )
        {
          if( effect[ i ] as DurableEffect == null || ( effect[ i ] as DurableEffect ).hidden == false )
          {
            mod += tmp;
          }
        }
      }
      return( refspell.val + mod );

    }
    #endregion

    #region inventory handling (simple things)
    public string findFreeInventorySlot()
    {
      // Returns the first empty main slot in numeric order, or an empty string when all 21 are
      // taken. Callers test the result against "".
      for( int i = 1; i <= invSlotCount; ++i )
      {
        if( inventory[ inventoryLeftSlotsPrefix + i.ToString( "D2" ) ] == null )
        {
          return inventoryLeftSlotsPrefix + i.ToString( "D2" );
        }
      }
      return "";
    }
    public string findNonfullItemStack( int itemid, bool isbroken = false )
    {
      // Returns the first main slot holding the same item id, in the same broken state, with its
      // count below itemsPerStack. Broken and intact copies are never matched together. Returns ""
      // when nothing fits.
      for( int i = 1; i <= invSlotCount; ++i )
      {
        Item item = inventory[ inventoryLeftSlotsPrefix + i.ToString( "D2" ) ];
        if( item != null && item.itemid == itemid && item.isBroken == isbroken && item.count < item.baseitem.itemsPerStack )
        {
          return inventoryLeftSlotsPrefix + i.ToString( "D2" );
        }
      }
      return "";
    }
    public bool checkStack( string pos1, string pos2 )
    {
      // True when pos2's item can be merged onto pos1's: both slots hold items with the same id
      // and broken state, the first is stackable, and its stack is below the limit. Unknown keys
      // give false.
      if( !inventory.ContainsKey( pos1 ) || !inventory.ContainsKey( pos2 ) )
      {
        return false;
      }
      Item item1 = inventory[ pos1 ];
      Item item2 = inventory[ pos2 ];
      return (item1 != null
      && item2 != null
      && item1.itemid == item2.itemid
      && item1.isStackable
      && ( item1.baseitem.itemsPerStack > item1.count )
      && item1.isBroken == item2.isBroken);
    }
    public int stackItems( string pos1, string pos2 )
    {
      // Moves as much of pos2's stack onto pos1 as fits and returns the count left at pos2. With a
      // limit of 20, pos1 at 15 and pos2 at 8, five move over and 3 is returned; with pos2 at 4
      // that slot is emptied and 0 is returned. An unknown key returns 999. This method does not
      // call inventoryChanged itself.
      if( !inventory.ContainsKey( pos1 ) || !inventory.ContainsKey( pos2 ) )
      {
        return 999;
      }
      Item item1 = inventory[ pos1 ];
      Item item2 = inventory[ pos2 ];
      if( checkStack( pos1, pos2 ) )
      {
        int free = item1.baseitem.itemsPerStack - item1.count;
        if( free >= item2.count )
        {
          item1.count += item2.count;
          inventory[ pos2 ] = null;
          return 0;
        }
        item1.count += free;
        item2.count -= free;
        return item2.count;
      }
      return item2.count;
    }
    public void addToInventory( ItemSet.ItemEntry ie )
    {

      // The weight check runs before any change. The recursive calls into the Item overload repeat
      // it for whatever still has to be placed.
      if( ie.item.weight + invweight > maxCarryWeight )
      {
        throw new RPGException( "maxcarryweight" );
      }

      // Puts an entry back toward its origin slot. An empty origin takes the item directly. A
      // same-id stackable occupant absorbs what fits and the rest goes through the Item overload;
      // any other occupant sends the whole item there. For example, if the origin holds 18 of a
      // 20-stack and 5 arrive, 2 merge and 3 are placed elsewhere.
      if( !inventory.ContainsKey( ie.originslot ) )
      {
        throw new System.NotSupportedException( "PC inventory doesn't contain target slot '" + ie.originslot + "'" );
      }
      //if not empty, try 2 stack it
      if( inventory[ ie.originslot ] != null )
      {
        Item item = inventory[ ie.originslot ];
        //and hurray an item of the same sort in that slot
        if( item.itemid == ie.item.itemid && item.isStackable )
        {
          int free = item.baseitem.itemsPerStack - item.count;
          if( free >= ie.item.count )
          {
            item.count += ie.item.count;
            inventoryChanged();
            //done, return
            return;
          }
          else
          {
            item.count += free;
            ie.item.count -= free;
            //recursive call to add the other
            addToInventory( ie.item );
            //no inventorychangedonce again, done by recursiv method
          }
        }
        else //not an item out of the stack, then recurse to try one time at each position
        {
          addToInventory( ie.item );
        }
      }
      else
      {
        //empty, put there

        inventory[ ie.originslot ] = ie.item;
        inventoryChanged();
      }
    }

    public void addToInventory( Item itm )
    {
      // The carry limit is checked against the item's weight before anything is placed.
      if( itm.weight + invweight > maxCarryWeight )
      {
        throw new RPGException( "maxcarryweight" );
      }

      //if stackable, try to put to existing stack
      if( itm.isStackable )
      {
        // Stacks of the same id and broken state are filled first, in slot order; any remainder
        // then takes the first free main slot. For example, if 12 arrive and two stacks have 3 and
        // 10 free, the first takes 3 and the second the last 9, and the method returns from inside
        // the loop.
        while( itm.count > 0 )
        {
          string slot = findNonfullItemStack( itm.itemid, itm.isBroken );
          if( slot == "" )
          {
            break;
          }
          int free = itm.baseitem.itemsPerStack - inventory[ slot ].count;
          if( free >= itm.count )
          {
            inventory[ slot ].count += itm.count;
            itm.count = 0;
            inventoryChanged();
            //done, return
            return;
          }
          else
          {
            inventory[ slot ].count += free;
            itm.count -= free;
          }
        }
      }
      // else try to put at a free slot
      string empty = findFreeInventorySlot();
      if( empty != "" )
      {
        if( itm.level > 0 )
        {
          Debug.Log( "Adding item with level " + itm.level );
        }
        inventory[ empty ] = itm;
      }
      else
      {
        throw new System.NotImplementedException( "No more Space in the inventory of the character" );
      }
      inventoryChanged();
    }
    public void updateInventoryWeight()
    {
      // Recomputes weight from zero on each call, then refreshes BP from the new total. Main
      // slots, the weapon and the shield count fully; other worn slots count half, rounded down,
      // so an item of weight 5 adds 2.
      _invweight = 0;
      Item item;
      foreach( string key in inventory.Keys )
      {
        item = inventory[ key ];
        if( item != null )
        {
          // an item of the main inventory has full weight, while everything worn has half the weight...
          if( key.Contains( inventoryLeftSlotsPrefix ) || key == inventorySlotWeapon || key == "shield" )
          {
            _invweight += item.weight;
          }
          else
          {
            _invweight += Mathf.FloorToInt( item.weight / 2 );
          }
        }
      }
      updateBP();
    }
    #endregion
    #region inventory handling (complex things)
    public void updateATPA()
    {
      // Picks the weapon skill from the weapon slot, defaulting to "waffenlos" when the slot is
      // empty or holds a non-weapon, so weaponskills must contain that key. Ranged weapons set FK
      // to fkbase plus the skill value and PA to pabase. Melee weapons set AT and PA from the
      // bases plus the skill's AT and PA bonuses. AT keeps its old value in ranged mode.
      Item weap = inventory [ inventorySlotWeapon ];

      //get skill needed for wep
      _cweaponskill = "waffenlos";
      if( weap != null && weap.baseitem as WeaponDefinition != null )
      {
        _cweaponskill = ( weap.baseitem as WeaponDefinition ).skill;
      }

      // same for FK / AT / PA
      if( isRangedWeapon )
      {
        attribs[ "FK" ].val = fkbase + weaponskills[ _cweaponskill ].val;
        attribs[ "PA" ].val = pabase;
      }
      else
      {
        attribs[ "AT" ].val = atbase + weaponskills[ _cweaponskill ].atbonus;
        attribs[ "PA" ].val = pabase + weaponskills[ _cweaponskill ].pabonus;
      }
    }
    private void updateBP()
    {
      // Ensures BP exists, then sets it from the limit GlobalSettings.sys derives from KK and the
      // current weight. invweight must already be current, which is why updateInventoryWeight
      // calls this last.
      int KKvalue = attr( "KK" );
      if( !attribs.ContainsKey( "BP" ) )
      {
        attribs.Add( "BP", new Attribute( 8 ) );
      }
      attribs[ "BP" ].val = GlobalSettings.sys.GetBPLimit( KKvalue, invweight ).bp;

    }
    public int maxCarryWeight
    {
      get
      {
        // KK times the system multiplier; with KK 13 and a multiplier of 100 the limit would be
        // 1300. Both addToInventory overloads reject items that would push the weight past it.
        return( attr( "KK" ) * GlobalSettings.sys.maxCarryWeightMultiplier );
      }
    }

    public Dice.SkillRoll checkSkill( string which, int mod, params Item[] useditems )
    {
      // Rolls a three-attribute skill check. The inputs are the skill's three attributes, the
      // effect-adjusted value from skillval, and the caller's mod plus the item, hidden-effect and
      // party modifier from getCheckModifier. Items passed in contribute their "use" effects to
      // that modifier. Unknown skills throw before anything is rolled.
      StandardSkill refskill;
      if( !skills.TryGetValue( which, out refskill ) )
      {
        throw new System.NotSupportedException( "Unknown Skill " + which + " when trying to check against " + mod );
      }
      // collect item effects
      List<ItemEffect> useitemeffects = new List<ItemEffect>();
      foreach( Item item in useditems )
      {
        useitemeffects.AddRange( item.baseitem.getByCondition( "use" ) );
      }

      int imod = getCheckModifier( which, useitemeffects );
      int ava = attr( refskill.type.attrib1 );
      int avb = attr( refskill.type.attrib2 );
      int avc = attr( refskill.type.attrib3 );
      int skillvalue = skillval( which );

      Dice.SkillRoll r = Dice.rollSkill( ava, avb, avc, skillvalue, mod + imod );
      // The "+#;-#;" format shows +3 as "+3" and -2 as "-2", and shows 0 as nothing because the
      // third section is empty.
      string stringMod = ( mod + imod ).ToString( "+#;-#;" );
      string diceroll = string.Format( "{0} check Skill {1}{8} (Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}, Checkmod {10}, Personalmod {11}): ", shortname, which, refskill.type.attrib1, refskill.type.attrib2, refskill.type.attrib3, ava, avb, avc, stringMod, skillvalue, mod, imod );
      diceroll += string.Format( "{0}/{1}/{2} = {3}", r.r1, r.r2, r.r3, r.res.ToString() );
      MCPIF.LogDiceroll( diceroll, ConsoleLogType.skill );
      // return result
      return ( r );
    }

    //
    // Method to roll Metaskills. Brauchbar für Ritual Ballon fliegen lassem, Drachendressur, ..
    //
    public Dice.SkillRoll checkMetaSkill( string metaName, string[] metaSkills, string[] metaAttribs, int mod, params Item[] useditems )
    {
      // Rolls one check standing for several skills. Each listed skill contributes its stored
      // value plus its own check modifier, and the joint value is the average rounded up, capped
      // at twice the lowest stored value. For example, skills 3 and 11 average ceil(14 / 2) = 7
      // against a cap of 6, giving 6. metaAttribs must hold at least three attribute names.
      int mockskillval = 0;

      int lowestvalue= 999;
      int eustvalue = 0;
      string ret = "";
      string retdetail = "";
      // collect item effects
      List<ItemEffect> useitemeffects = new List<ItemEffect>();
      if( useditems != null )
      {
        foreach( Item item in useditems )
        {
          useitemeffects.AddRange( item.baseitem.getByCondition( "use" ) );
        }
      }
      List<ItemEffect> currentitemeffects = new List<ItemEffect>();

      // Wie viele Skills (Tanzen, Musizieren, Singen) können beim checken bestimmt werden. Target ist der checkmod.
      for( int i = 0; i < metaSkills.Length; i++ )
      {
        string sk = metaSkills[ i ];
        StandardSkill refskill;
        if( !skills.TryGetValue( sk, out refskill ) )
        {
          throw new System.NotSupportedException( "Unknown Skill " + sk + " when trying to check Metaskills against " + mod );
        }

        if( refskill.val < lowestvalue ) //evaluate the lowest value of a skill for some fixes below
        {
          lowestvalue = refskill.val;
        }

        // Bestimmen des individuellen Item Effects. Shield of Armor gehören jetzt auch dazu.
        currentitemeffects.Clear();
        // getCheckModifier appends the character's own checkbonus effects to the list it receives.
        // The list is therefore rebuilt from the used-item effects before each skill, so those
        // bonuses do not pile up across skills.
        currentitemeffects.AddRange( useitemeffects ); //reset iteminfluence for every being-tested skill
        eustvalue = getCheckModifier( sk, currentitemeffects );
        retdetail += string.Format( "Preparation skill {0}, Value: {1} ({2})\n", sk, refskill.val + eustvalue, refskill.val );
        mockskillval += refskill.val + eustvalue ;
      }

      //fix mock value
      int jointBonusValue = Mathf.Min( Mathf.Max( lowestvalue * 2, lowestvalue ), Mathf.CeilToInt( mockskillval * 1f / metaSkills.Length ) );

      //fix useitempower for joint value, old one counts for every skill
      currentitemeffects.Clear();
      currentitemeffects.AddRange( useitemeffects );

      // The modifier registered under the meta check's own name is added to the caller's mod for
      // the roll. The joint value stays unchanged.
      int personalmod = getCheckModifier( metaName, useitemeffects );

      //fix current checked attribs (needed for the correct value to display for the user!)
      int ava = attr( metaAttribs[ 0 ] );
      int avb = attr( metaAttribs[ 1 ] );
      int avc = attr( metaAttribs[ 2 ] );

      //roll dice
      Dice.SkillRoll r = Dice.rollSkill( ava, avb, avc, jointBonusValue, mod + personalmod );
      ret = string.Format( "{0} check MetaSkill {1}{8:+#;-#;}(Value {9} Checkmod {10:+#;-#;0} personalmod {11:+#;-#;0}) ({2}/{3}/{4}, {5}/{6}/{7}): ", shortname, metaName, metaAttribs[ 0 ], metaAttribs[ 1 ], metaAttribs[ 2 ], ava, avb, avc, mod + personalmod, jointBonusValue, mod, personalmod);
      ret += string.Format( "{0}/{1}/{2} = {3}\n{4}", r.r1, r.r2, r.r3, r.res.ToString(), retdetail );

      // logs
      MCPIF.LogDiceroll( ret, ConsoleLogType.skill );

      //return result
      return ( r );
    }

    public override Dice.SkillRoll checkSpell( string which, int mod = 0, int adddata = 0, int forcecost = 0 )
    {
      // Checks AE before rolling. The cost is forcecost when it is positive, otherwise the spell's
      // own cost adjusted by the spellcostmod effect; a cAE below the cost throws before any roll.
      // The roll uses spellval and getCheckModifier without item effects. No AE is subtracted in
      // this method itself.
      MagicSkill refspell;
      if( !magicskills.TryGetValue( which, out refspell ) )
      {
        throw new System.NotSupportedException( string.Format( "Unknown Spell {0} when trying to check against {1}", which, mod ) );
      }
      int cost;
      if( forcecost > 0 )
      {
        cost = forcecost;
      }
      else
      {
        cost = refspell.calculateCost( getEffect( "spellcostmod" ) );
      }
      if( attr( "cAE" ) < cost )
      {
        throw new RPGException( string.Format( "Not enough AE ({0}) to cast Spell {1}, cost {2}", attr( "cAE" ), which, cost ), attr( "cAE" ), which, cost );
      }

      string attrib3 = refspell.type.attrib3;
      // For the spell "chsteigern", the third attribute is taken from MagicEffect.Attributo.order,
      // using adddata as the index.
      if( which == "chsteigern" )
      {
        attrib3 = MagicEffect.Attributo.order[ adddata ];
      }
      //targeted, roll
      int ava = attr( refspell.type.attrib1 );
      int avb = attr( refspell.type.attrib2 );
      int avc = attr( attrib3 );
      int skillval = spellval( which );

      int imod = getCheckModifier( which, new List<ItemEffect>() );
      int totalmod = mod + imod;
      Dice.SkillRoll r = Dice.rollSkill( ava, avb, avc, skillval, totalmod );
      string stringMod = totalmod.ToString( "+#;-#;" );
      string stringSkillVal = skillval.ToString();
      if( imod != 0 )
      {
        // When a personal modifier applies, the logged value shows it appended, e.g. "9+2",
        // alongside the spell value.
        stringSkillVal += imod.ToString( "+#;-#;0" );
      }
      string diceroll = string.Format( "{0} check Spell {1}{8} (Value {9}) ({2}/{3}/{4}, {5}/{6}/{7}, Checkmod {10:+#;-#;}, Personalmod {11:+#;-#;}): ", shortname, which, refspell.type.attrib1, refspell.type.attrib2, attrib3, ava, avb, avc, stringMod, stringSkillVal, mod, imod );
      diceroll += string.Format( "{0}/{1}/{2} = {3}", r.r1, r.r2, r.r3, r.res.ToString() );
      if( !r.isSuccess )
      {
        // A failed cast passes (forcecost + 1) / 2 to fail: 0 when no cost was forced, 3 for a
        // forced cost of 5. A successful forced cast lets the spell account for the forced cost
        // instead.
        diceroll += refspell.fail( r, this, ( forcecost + 1 ) / 2 );
      }
      else if( forcecost > 0 )
      {
        diceroll += refspell.forcedcost( this, forcecost );
      }
      MCPIF.LogDiceroll( diceroll, ConsoleLogType.magic );
      // return result
      return ( r );
    }
    public override Dice.SingleRoll checkWeapon( string which, int mod = 0, bool checkat = true )
    {
      // get skill value
      int skillval;
      // "AT" and "PA" read the values updateATPA stored, "evade" uses evadeTarget, and a weapon
      // skill name goes through weaponskillval with checkat. Any other name rolls against 0.
      if( which == "AT" )
      {
        skillval = currat;
      }
      else if( which == "PA" )
      {
        skillval = currpa;
      }
      else if( which == "evade" )
      {
        skillval = evadeTarget;
      }
      else if( weaponskills.ContainsKey( which ) )
      {
        skillval = weaponskillval( which, checkat );
      }
      else
      {
        skillval = 0;
      }
      Dice.SingleRoll r = Dice.rollBattle( skillval, mod );
      string stringmod = "";
      // The modifier is shown as +N, as -N, or not at all when it is 0.
      if( mod > 0 )
      {
        stringmod = "+" + mod;
      }
      else if( mod < 0 )
      {
        stringmod = mod.ToString();
      }
      string diceroll = string.Format( "{0} check Single {1}{2} ({3}): ", shortname, which, stringmod, skillval );
      diceroll += string.Format( "{0} (Confirm: {1}) = {2}", r.roll, r.confirm, r.res.ToString() );
      MCPIF.LogDiceroll( diceroll, ConsoleLogType.skill );
      return ( r );
    }
    #endregion
    #region other inventory-related
    public override string ToString()
    {
      return( "[PlayerChar '" + shortname + "']" );
    }
    /// <summary>
    /// Checks for special Item Effects of the player (Belt of Kutaban & .. etc), returns the list
    /// </summary>
    /// <returns>list of type, meaning item effects relevant for the current check</returns>
    public List<ItemEffect>hasItemEffect( string type )
    {
      // Scans the effect list, where sanitycheck places the equip and carry effects of intact
      // items, and returns the item effects of the given type.
      List<ItemEffect> ret = new List<ItemEffect>();
      // add equipped items
      foreach( Effect eff in effect )
      {
        // only take itemeffects
        if( eff as ItemEffect != null )
        {
          var ie = (eff as ItemEffect);
          if( ie.type == type )
          {
            ret.Add( ie );
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Calculates the total item effect modifier for the given checkname (skillname) with the itemeffects of inlist
    /// </summary>
    /// <returns>int resulting total modifier</returns>
    public int getCheckModifier( string checkOn, List<ItemEffect> inlist )
    {
      // Sums three sources of modifiers for a check name. The first is checkbonus effects in
      // inlist plus the character's own checkbonus item effects, which are appended to inlist so
      // the caller's list grows. The second is hidden durable effects. The third is checkbonusap
      // effects carried by any member of the same party part, this character included. For
      // example, an own +1, a hidden -2 and a member's +1 sum to 0.
      int mod = 0;
      inlist.AddRange( hasItemEffect( "checkbonus" ) );
        foreach( ItemEffect ie in inlist )
        {
          if( ie.type == "checkbonus" && ie.which == checkOn )
          {
            mod += ie.mod;
            MCPIF.LogDiceroll( "check " + checkOn + " modified by " + ie.mod + " from item " + ie.ofitem.name, ConsoleLogType.effect );
          }
        }
      int tmpmod;
      foreach( DurableEffect de in durableEffect )
      {
        if( de.hidden && de.effects.TryGetValue( checkOn, out tmpmod ) )
        {
          mod += tmpmod;
          MCPIF.LogDiceroll( "check " + checkOn + " modified by " + tmpmod + " from hidden durableEffect " + de.intname, ConsoleLogType.effect );
        }
      }

      //get upwards the serverpc list for citations from other pc-sided checking mods!
      int herePC = MCPIF.cp.getPartypartForCharacter( this );
      // getPartypartForCharacter gives -1 for a character outside every party part. Such a
      // character gets no party-wide bonuses.
      if( herePC != -1 )
      {
        PartyPart pp = MCPIF.cp.partypart[ herePC ];
        List<ItemEffect> itemslistbonussum = new List<ItemEffect>();

        // look for all activecharacters effects
        foreach( PlayerCharacter act in pp.character )
        {
          // look for all "activepartycheckbonus" of each single activeparty char
          itemslistbonussum.AddRange( act.hasItemEffect( "checkbonusap" ) );
        }
        foreach( ItemEffect ap in itemslistbonussum )
          {
            // look for checks affected by the item-itemeffect the char wears
            if( ap.which == checkOn )
            {
              mod += ap.mod;
              MCPIF.LogDiceroll( "check " + checkOn + " modified by item " + ap.mod + " from activeparty-item " + ap.ofitem.name, ConsoleLogType.effect );
            }
          }
      }
      return mod;
    }

    public int getItemCount( int itemid, bool includeWorn = false )
    {
      // Sums stack counts of an item id over invkeys: main slots only by default, worn slots too
      // with includeWorn. invkeys must already have been built by sanitycheck.
      int count = 0;
      foreach( string key in invkeys )
      {
        if( includeWorn || key.Contains( inventoryLeftSlotsPrefix ) )
        {
          Item itm = inventory[ key ];
          if( itm != null && itm.itemid == itemid )
          {
            count += itm.count;
          }
        }
      }
      return( count );
    }
    public bool canMoveParty
    {
      get
      {
        // Scans durable effects for cantmove only when the cache is -1, then stores 0 or 1. A
        // changed effect list is therefore seen after the next sanitycheck, which calls
        // resetCached.
        if( _partyCanmoveCached == -1 )
        {
          foreach( DurableEffect de in durableEffect )
          {
            if( de.cantmove )
            {
              _partyCanmoveCached = 0;
              return( false );
            }
          }
          _partyCanmoveCached = 1;
          return( true );
        }
        return( _partyCanmoveCached == 1 );

      }
    }
    public bool canRegenerate
    {
      get
      {
        // Not cached: each call scans the durable effects for cantregen.
        foreach( DurableEffect de in durableEffect )
        {
          if( de.cantregen )
          {
            return( false );
          }
        }
        return( true );

      }
    }
    public string getRegenerateBlock()
    {
      // Returns the internal name of the first durable effect that blocks regeneration, or "" when
      // none does.
      if( canRegenerate )
      {
        return( "" );
      }
      foreach( DurableEffect de in durableEffect )
      {
        if( de.cantregen )
        {
          return( de.intname );
        }
      }
      return( "" );
    }
    public bool needCarry
    {
      get
      {
        // Same caching scheme as canMoveParty, keyed on the needcarry flag and reset by
        // resetCached.
        if( _partyNeedcarryCached == -1 )
        {
          foreach( DurableEffect de in durableEffect )
          {
            if( de.needcarry )
            {
              _partyNeedcarryCached = 1;
              return( true );
            }
          }
          _partyNeedcarryCached = 0;
          return( false );
        }
        return( _partyNeedcarryCached == 1 );

      }
    }
    public Item getBestWithEffect( string which, bool unbroken = true )
    {
      // Picks the item with the highest base value among items whose definition has the effect.
      // Only intact items are considered at first; if none is found, the search repeats once with
      // broken items allowed. On ties the earlier slot in invkeys wins. The chosen item's hlpslot
      // is set so callers know its slot.
      Item ret = null;
      foreach( string key in invkeys )
      {
        if( inventory[ key ] != null && inventory[ key ].baseitem.hasEffect( which ) )
        {
          if( !inventory[ key ].isBroken || unbroken == false )
          {
            if( ret == null || ( ret != null && ret.baseitem.val < inventory[ key ].baseitem.val ) )
            {
              ret = inventory[ key ];
              ret.hlpslot = key;
            }
          }
        }
      }
      if( ret == null )
      {
        if( unbroken )
        {
          return( getBestWithEffect( which, false ) );
        }
      }
      return( ret );
    }
    /// <summary>
    /// returns the inv slot containing the item with the desired item effect
    /// </summary>
    /// <param name="on">item effect type ("equip", "use", "eat" etc)</param>
    /// <param name="type">item effect type ("modifyattr", "spell", "execute" etc)</param>
    /// <param name="which">item effect which</param>
    public string getWithItemeffect( string on, string type, string which )
    {
      // Returns the first slot, in invkeys order, whose item definition has the given condition,
      // type and which; "" when none does.
      foreach( string key in invkeys )
      {
        // only items possible which make use of the desired item effect
        if( inventory[ key ] != null && inventory[ key ].baseitem.hasSpecificEffect( on, type, which ) )
        {
          return( key );
        }
      }
      return( "" );
    }
    /// <summary>
    /// returns a reference to an item with the desired "use X" itemeffect whereas X is the type as a string.
    /// </summary>
    /// <param name="action">currently eat or drink to handle food/water</param>
    /// <param name="type">itemeffect type, currently hunger or thirst</param>
    public string findConsumeableItem( string action, string type )
    {
      // Returns the first item, in invkeys order, whose action effect modifies the given
      // attribute. Items that also have a modifyuses effect for that action are passed over once
      // their uses reach 0; items without one qualify regardless of uses.
      foreach( string key in invkeys )
      {
        // only items possible which make use of the desired item effect
        if( inventory[ key ] != null && inventory[ key ].baseitem.hasSpecificEffect( action, "modifyattr", type ) )
        {
          if( inventory[ key ].baseitem.hasSpecificEffect( action, "modifyuses", "" ) )
          {
            if( inventory[ key ].uses <= 0 )
            {
              continue;
            }
            else
            {
              return( key );
            }
          }
          else
          {
            return( key );
          }
        }
      }
      return( "" );
    }

    public ItemSet getInventoryForSale( TraderData td, int originpc )
    {
      // Lists main-slot items that are neither personal nor quest items. Each entry records its
      // slot in originslot, which removeItemFromInventory uses to find it again.
      ItemSet ret = new ItemSet();

      for( int i = 1; i <= invSlotCount; ++i )
      {
        string key = inventoryLeftSlotsPrefix + i.ToString( "D2" );
        Item src = inventory[ key ];
        if( src != null && !src.isPersonal && !src.isQuest )
        {
          ItemSet.ItemEntry ne = new ItemSet.ItemEntry();
          ne.originpc = originpc;
          ne.originslot = key;
          ne.item = src;
          ne.item.count = src.count;
          // calc price
          ne.price = Mathf.RoundToInt( Mathf.Max( 1f, src.baseitem.val * td.GetSalePricePercent( src ) ) );
          if( src.isBroken )
          {
            ne.price = 1;
          }
          ret.entry.Add( ne );
        }
      }
      return( ret );
    }

    public ItemSet getInventoryForRepair( float baseCost, float valueMult, int originpc, bool includebroken = true )
    {

      // Collects items that can lose durability (baseBF above 0) and are damaged: BF above baseBF,
      // or broken when includebroken is set. Worn slots are included.
      ItemSet ret = new ItemSet();
      ItemSet.ItemEntry ne;
      Item src;
      foreach( string key in invkeys )
      {
        src = inventory[ key ];
        // only not immu items...
        if( src != null && src.baseBF > 0 )
        {
          // filter to only broken / damaged items
          if( src.BF > src.baseBF || ( src.isBroken && includebroken != false ) )
          {
            ne = new ItemSet.ItemEntry();
            ne.originpc = originpc;
            ne.originslot = key;
            ne.item = src;
            ne.item.count = src.count;
            // calc price
            if( valueMult > 0 )
            {
              // Price is value times valueMult times the BF excess, or times the blacksmith's
              // brokenmult for broken items, at least 1. For example, value 40, multiplier 0.1 and
              // BF 5 over a base of 2 give 12. A valueMult of 0 or less makes the repair free.
              float repmult = src.BF - src.baseBF;
              // mult for broken
              if( src.isBroken )
              {
                repmult = GlobalSettings.blacksmith.brokenmult;
              }

              ne.price = Mathf.RoundToInt( Mathf.Max( 1f, src.baseitem.val * valueMult * repmult ) );
            }
            else
            {
              ne.price = 0;
            }
            ret.entry.Add( ne );
          }
        }
      }
      return( ret );
    }

    public ItemSet getInventoryIdentified( bool unrecognized, int originpc )
    {
      // With unrecognized true it selects identifiable items not yet recognized; with false, those
      // already recognized. Every selected item is marked recognized as it is added, so building
      // the list identifies the items.
      ItemSet ret = new ItemSet();
      ItemSet.ItemEntry ne;
      Item src;
      foreach( string key in invkeys )
      {
        src = inventory[ key ];
        // only identifyable items
        if( src != null && src.baseitem.idable && src.recognized != unrecognized )
        {
          ne = new ItemSet.ItemEntry();
          ne.originpc = originpc;
          ne.originslot = key;
          src.recognized = true;
          ne.item = src;
          ret.entry.Add( ne );
        }
      }
      return( ret );
    }

    public ItemSet getInventorySelection( int originpc, bool notequipped = true, int[] filter = null )
    {
      // With notequipped, only keys whose first three characters are "inv" qualify. With a null or
      // empty filter, every item id qualifies.
      ItemSet ret = new ItemSet();
      ItemSet.ItemEntry ne;
      List<int> list = new List<int>();
      if( filter != null )
      {
        list.AddRange( filter );
      }
      Item src;
      foreach( string key in invkeys )
      {
        src = inventory[ key ];
        if( src != null )
        {
          if( notequipped == false || key.Substring( 0, 3 ) == "inv" )
          {
            if( list.Count == 0 || list.Contains( src.itemid ) )
            {
              ne = new ItemSet.ItemEntry();
              ne.originpc = originpc;
              ne.originslot = key;
              ne.item = src;
              ne.item.count = src.count;
              ret.entry.Add( ne );
            }
          }
        }
      }

      return( ret );
    }

    public ItemSet getInventorySelection( int[] filter )
    {
      // Variant that scans every slot, worn ones included, for ids in filter, and leaves originpc
      // unset. A null filter makes the List constructor throw.
      ItemSet ret = new ItemSet();
      ItemSet.ItemEntry ne;
      List<int> list = new List<int>( filter );
      Item src;
      foreach( string key in invkeys )
      {
        src = inventory[ key ];
        if( src != null && list.Contains( src.itemid ) )
        {
          ne = new ItemSet.ItemEntry();
          {
            ne.originslot = key;
            ne.item = src;
            ne.item.count = src.count;
            ret.entry.Add( ne );
          }
        }
      }

      return( ret );
    }

    public void removeItemFromInventory( ItemSet.ItemEntry e )
    {
      // Subtracts the entry's count from its origin slot and empties the slot at 0 or below; a
      // stack of 10 with an entry count of 4 leaves 6.
      inventory[ e.originslot ].count -= e.item.count;
      if( inventory[ e.originslot ].count <= 0 )
      {
        inventory[ e.originslot ] = null;
      }
      inventoryChanged();
    }

    public string[] effectsAfterSleep()
    {
      // Removes each durable effect flagged followupAfterSleep. An effect with a followup name
      // first adds that follow-up and contributes its afterSleepMessage. Candidates are gathered
      // before any removal so the list is not changed while it is enumerated.
      List<DurableEffect> todel = new List<DurableEffect>();
      foreach( DurableEffect de in durableEffect )
      {
        if( de.followupAfterSleep )
        {
          todel.Add( de );
        }
      }
      List<string> messages = new List<string>( todel.Count );
      foreach( DurableEffect de in todel )
      {
        if( !string.IsNullOrEmpty( de.followup ) )
        {
          addDurableEffect( de.followup, DurableEffect.repo[ de.followup ].unique );
          messages.Add( de.afterSleepMessage );
        }
        effect.Remove( de );
      }
      return( messages.ToArray() );
    }
    public void removeItemFromInventory( int itemid, int count, bool notequipped = true )
    {
      // Checks availability up front with getItemCount over the same slots, then takes items in
      // invkeys order, emptying whole stacks until the rest fits into one. For example, 5
      // requested from stacks of 3 and 4 empties the first slot and leaves 2 in the second. Worn
      // slots are skipped unless notequipped is false.
      int numAvailable = getItemCount( itemid, !notequipped );
      Item item = new Item( itemid );
      if( numAvailable < count )
      {
        throw new RPGException( LanveLio.Loca( "text_notenoughitems", item.name, numAvailable, count ) );
      }
      string log = "removing " + count + " Items of id " + itemid + "\n";

      foreach( string key in invkeys )
      {
        if( notequipped && !key.Contains( inventoryLeftSlotsPrefix ) )
        {
          log += "Skipping slot " + key + " because of notequipped\n";
          continue;
        }
        Item src = inventory[ key ];
        //skip empty slots
        if( src == null )
        {
          log += "Skipping slot " + key + " because it is empty\n";
          continue;
        }
        if( src.itemid == itemid )
        {
          if( src.count > count )
          {
            src.count -= count;
            count = 0;
            log += "Removing remaining " + count + " items from slot " + key + ", slot now contains " + src.count + "\n";
            break;
          }
          else
          {
            log += "Removing " + src.count + " items from slot " + key + ", slot is now empty\n";
            count -= src.count;
            inventory[ key ] = null;
            if( count == 0 )
            {
              break;
            }
          }
        }
        else
        {
          log += "Skipping slot " + key + " because it doesn't contain item " + itemid + "\n";
        }
      }
      log += "Done searching, remaining count is " + count;
      // The detailed search log is written as a warning only when items remain unremoved;
      // otherwise it goes to the normal log. This method does not call inventoryChanged.
      if( count > 0 )
      {
        Debug.LogWarning( "Failed to remove itemid " + itemid + " count " + count + " even AFTER checking it all\n" + log );
        throw new RPGException( LanveLio.Loca( "text_notenoughitems", item.name, numAvailable, count ) );
      }
      else
      {
      Debug.Log( log );
      }
    }
    public void breakItem( string itemSlot )
    {
      // A single item is marked broken in place. From a stack, one piece splits off as a broken
      // copy into a free main slot, or is simply dropped from the stack when no slot is free. For
      // example, a stack of 3 becomes 2 intact plus 1 broken elsewhere. sanitycheck then rebuilds
      // item effects without the broken piece.
      Item item = inventory[ itemSlot ];

      if( item != null )
      {
        if( item.count == 1 )
        {
          item.isBroken = true;
        }
        else
        {
          string newSlot = findFreeInventorySlot();
          if( newSlot != "" )
          {
            Item broken = new Item( item );
            broken.count = 1;
            broken.isBroken = true;
            inventory[ newSlot ] = broken;
            item.count -= 1;
          }
          else
          {
            Debug.Log( "no more free space in inventory to split broken " + item.name + ", simply removing from stack" );
            item.count -= 1;
          }
        }
        sanitycheck();
      }
    }
    #region damage in general
    public override int dealDamage( string reason, int finalamount, Damagetype tp = Damagetype.physical, bool mandatory = false )
    {
      // Only positive amounts reach the base class; zero or less returns 0 without marking a
      // change. Outside battle, any damage triggers the party death check immediately.
      if( finalamount > 0 )
      {
        _datachange = true;
        int result = base.dealDamage( reason, finalamount, tp, mandatory );
        if( MCPIF.checkPartyDeath != null && !MCPIF.cp.inBattle )
        {
          MCPIF.checkPartyDeath( true );
        }
        return result;
      }
      return 0;
    }

    #endregion

    #endregion
    #region sanity checking, see comments below
    public override void sanitycheck()
    {
      //This function is called after changes on the character 
      // autoadd machted between character and item can be fulfilled

      if( !attribs.ContainsKey( "size" ) )
      {
        attribs.Add( "size", new Attribute( 180 ) );
      }

      if( !attribs.ContainsKey( "weight" ) )
      {
        attribs.Add( "weight", new Attribute( 3000 ) );
      }
      if( !attribs.ContainsKey( "hunger" ) )
      {
        attribs.Add( "hunger", new Attribute( 20 ) );

      }
      if( !attribs.ContainsKey( "thirst" ) )
      {
        attribs.Add( "thirst", new Attribute( 100 ) );

      }
      if( !attribs.ContainsKey( "ini" ) )
      {
        attribs.Add( "ini", new Attribute( 0 ) );
      }

      if( !attribs.ContainsKey( "KO" ) )
      {
        attribs.Add( "KO", new Attribute( 0 ) );
      }

      if( !attribs.ContainsKey( "FK" ) )
      {
        attribs.Add( "FK", new Attribute( 0 ) );
      }

      if(!inventory.ContainsKey("inventory19"))
      {
        inventory.Add( "inventory19", null );
      }
      if(!inventory.ContainsKey("inventory20"))
      {
        inventory.Add( "inventory20", null );
      }
      if(!inventory.ContainsKey("inventory21"))
      {
        inventory.Add( "inventory21", null );
      }

      // Removal walks by index and advances only when nothing was removed, so consecutive item
      // effects are all dropped.
      for( int i = 0; i < effect.Count; )
      {
        if( effect[ i ] as ItemEffect != null )
        {
          effect.RemoveAt( i );
        }
        else
        {
          ++i;
        }
      }
      // Built after slots 19 to 21 are ensured, so the snapshot includes them.
      if( invkeys == null )
      {
        // List<string> is workaround for MonoTouch failing if directly passing inventory.Keys.ToArray() to ctor
        List<string> tmp = new List<string>( inventory.Keys.Count );
            tmp.AddRange( inventory.Keys );
            invkeys = tmp.ToArray();
      }
      if( !isDead )
      {
        groupedEffect = new Dictionary<string, int>();
        // Equip effects come only from puppet slots. A prereq on uses or level skips an effect
        // until the item reaches that value; for example, prereqval 2 with uses 1 is skipped.
        foreach( string invslot in GlobalSettings.charset.puppet.Keys )
        {
          if( inventory[ invslot ] != null )
          {
            Item arm = inventory[ invslot ];
            if( !arm.isBroken )
            {
              // add all equipeffects to the playerchar
              foreach( ItemEffect ie in arm.baseitem.getByCondition( "equip" ) )
              {
                // check conditions (uses, level)
                if( ie.prereq == "uses" && ie.prereqval > arm.uses )
                {
                  continue;
                }
                else if( ie.prereq == "level" && ie.prereqval > arm.level )
                {
                  continue;
                }
                ie.ofitem = arm;
                // Effects sharing an effGroup do not stack. groupedEffect holds the index of the
                // group's entry, and a later effect replaces it only with a strictly higher mod,
                // so on a tie the first one stays. The indexes stay valid because, after the
                // removal loop, the list is only appended to or overwritten in place.
                if( ie.effGroup != "" )
                {
                  if( groupedEffect.ContainsKey( ie.effGroup ) )
                  {
                    ItemEffect old = effect[ groupedEffect[ ie.effGroup ] ] as ItemEffect;
                    if( old.mod < ie.mod )
                    {
                      effect[ groupedEffect[ ie.effGroup ] ] = ie;
                    }
                  }
                  else
                  {
                    effect.Add( ie );
                    groupedEffect.Add( ie.effGroup, effect.Count - 1 );
                  }

                }
                else
                {
                  effect.Add( ie );
                }
              }
            }
          }
        }
        // Carry effects are gathered from every slot in invkeys, worn ones included, and compete
        // in the same groups as equip effects.
        foreach( string invs in invkeys )
        {
          if( inventory[ invs ] != null )
          {
            Item carry = inventory[ invs ];
            // don't carry broken items!
            if( carry.isBroken == false )
            {
              // add all equipeffects to the playerchar
              foreach( ItemEffect ie in carry.baseitem.getByCondition( "carry" ) )
              {
                // check condition (uses, level)
                if( ie.prereq == "uses" && ie.prereqval > carry.uses )
                {
                  continue;
                }
                else if( ie.prereq == "level" && ie.prereqval > carry.level )
                {
                  continue;
                }
                ie.ofitem = carry;
                if( ie.effGroup != "" )
                {
                  if( groupedEffect.ContainsKey( ie.effGroup ) )
                  {
                    ItemEffect old = effect[ groupedEffect[ ie.effGroup ] ] as ItemEffect;
                    if( old.mod < ie.mod )
                    {
                      effect[ groupedEffect[ ie.effGroup ] ] = ie;
                    }
                  }
                  else
                  {
                    effect.Add( ie );
                    groupedEffect.Add( ie.effGroup, effect.Count - 1 );
                  }
                }
                else
                {
                  effect.Add( ie );
                }
              }
            }
          }
        }
      }
      // for easier reading/setting
      attribs[ "KO" ].val = Mathf.FloorToInt( ( attr( "GE" ) + attr( "KK" ) ) / 2f ) + Mathf.FloorToInt( ( attr( "LE" ) - 30f ) / 10f );
      // AU depends on gew
      calculateAU();
      attribs[ "MR" ].val = calculateMR();
      updateATPA();
      // updateATPA runs after the item effects are rebuilt, so AT, PA and FK follow the current
      // weapon. resetCached then makes canMoveParty and needCarry rescan the effects.
      resetCached();
      // player died because of some changes (item, condition of death)
      if( !canAct && MCPIF.checkPartyDeath != null && MCPIF.cp != null && !MCPIF.cp.inBattle )
      {
        MCPIF.checkPartyDeath( true );
      }
    }
    public void calculateAU()
    {
      // AU = 2 * GE + KK, so GE 11 and KK 13 give 35. cAU is created at full AU when missing and
      // lowered to AU when above it; this method does not raise it.
      attribs[ "AU" ].val = ( attr( "GE" ) * 2 ) + ( attr( "KK" ) );
      if( !attribs.ContainsKey( "cAU" ) )
      {
        attribs.Add( "cAU", new Attribute( attribs[ "AU" ].val ) );
      }
      if( attr( "cAU" ) > attr( "AU" ) )
      {
        attribs[ "cAU" ].val = attr( "AU" );
      }
    }
    //Calculate raw value for MR (resistance to Magic)
    public int calculateMR()
    {
      // MR = ceil((MU + KL + level) / 3) - 2 * AG + the class mrmod. MU 12, KL 11 and level 3 give
      // ceil(26 / 3) = 9; with AG 7 and mrmod 0 the result is 9 - 14 = -5.
      int top = attr( "MU" ) + attr( "KL" ) + level;
      int bottom = Mathf.CeilToInt( top / 3f );
      int ag = attr( "AG" );
      int addp = klasse.mrmod;
      int mr = bottom - ( ag * 2 ) + addp;
      return( mr );
    }
    public bool checkWeaponReady( bool dothrow = true )
    {
      // An empty weapon slot counts as ready. A broken weapon does not. Every needammo item effect
      // must also be matched by some provideammo effect with the same which, so needing one ammo
      // type with none provided fails. With dothrow, a failure throws and names the first needed
      // ammo type; otherwise false is returned.
      if( inventory[ PlayerCharacter.inventorySlotWeapon ] != null )
      {
        Item weap = inventory[ PlayerCharacter.inventorySlotWeapon ];
        if( weap.isBroken )
        {
          if( dothrow )
          {
            throw new RPGException( "battletext_weapbroken" );
          }
          return false;
        }
        List<ItemEffect> needammo = hasItemEffect( "needammo" );
        if( needammo.Count > 0 )
        {
          List<ItemEffect> provides = hasItemEffect( "provideammo" );
          // check if everything needed is provided

          int hasall = 0;
          foreach( ItemEffect need in needammo )
          {
            foreach( ItemEffect provide in provides )
            {
              if( need.which == provide.which )
              {
                ++hasall;
                break;
              }
            }
          }
          if( hasall < needammo.Count )
          {
            if( dothrow )
            {
              throw new RPGException( string.Format( LanveLio.Loca( "battletext_needammo" ), LanveLio.Loca( "battletext_ammo" + needammo[ 0 ].which ), shortname ) );
            }
            return false;
          }
        }
      }

      return true;
    }
    public bool HasWeaponInHand()
    {
      // True whenever the weapon slot holds any item, broken or not.
      return !( inventory[ inventorySlotWeapon ] == null );
    }
    public void resetCached()
    {
      _partyCanmoveCached = -1;
      _partyNeedcarryCached = -1;
    }
    #endregion

    /// <summary>
    /// Gets the battle char image for the character.
    /// </summary>
    public override string battleCharResource
    {
      get
      {
        return klasse.battlechar( geschlecht ); 
      }
    }
    
    #region hunger - thirst
    public void modifyThirst( float mod )
    {
      // Clamps the new value to the range 0 to maxThirst, then reruns applyHungerAndThirst with
      // delta 0. That adds nothing but still eats or drinks when the value is high and updates the
      // thirst effect.
      float newval = attribs[ "thirst" ].floatval;
      attribs[ "thirst" ].floatval = Mathf.Clamp( newval + mod, 0, GlobalSettings.charset.maxThirst );
      applyHungerAndThirst( 0 );
    }

    public void modifyHunger( float mod )
    {
      // Same as modifyThirst, for hunger and maxHunger.
      float newval = attribs[ "hunger" ].floatval;
      attribs[ "hunger" ].floatval = Mathf.Clamp( newval + mod, 0, GlobalSettings.charset.maxHunger );
      applyHungerAndThirst( 0 );
    }

    #endregion

    #region load / save
    public void saveCharacter()
    {
      // The file name is the lower-cased short name with invalid file name characters removed.
      string filename = shortname.ToLower();
      string invalidChars = new string( Path.GetInvalidFileNameChars() );
      string invalidReStr = string.Format( @"[{0}]", Regex.Escape( invalidChars ) );

      Regex reg = new Regex( invalidReStr );
      filename = reg.Replace( filename, "" );

      string path = GlobalSettings.CharacterPath + filename + ".dsa1char";
      // include number if duplicate named characters exist

      int dupecount = 0;
      // If the file exists, a three-digit counter is appended: "hero.dsa1char", then
      // "hero001.dsa1char", up to "hero1000.dsa1char", after which saving fails. doSave must run
      // before serializing so that durableEffectStore holds the durable effects. Any failure is
      // rethrown as an RPGException.
      while( File.Exists( path ) )
      {
        if( dupecount >= 1000 )
        {
          throw new RPGException( "Speichern fehlgeschlagen: 1000 Charakter mit gleichem Namen erreicht!" );
        }
        ++dupecount;
        path = GlobalSettings.CharacterPath + string.Format( "{0}{1:D3}.dsa1char", filename, dupecount );
      }
      try
      {
        StreamWriter s = new StreamWriter( path );
        doSave();
        XmlSerializer ser = new XmlSerializer( typeof( PlayerCharacter ) );
        ser.Serialize( s, this );
        s.Close();
      }
      catch( System.Exception e )
      {
        throw new RPGException( "Speichern fehlgeschlagen: " + e.Message );
      }
    }

    #endregion

    /// <summary>
    /// Kills the char, equipment drops
    /// </summary>
    public override void die()
    {
      // Hunger and thirst drop by 100, clamped at 0, before the base class handles death.
      modifyHunger( -100 );
      modifyThirst( -100 );
      base.die();
    }

    //called by Character base class to let derived class  handle Item effects the Character can't
    protected override bool applyItemEffect( ItemEffect itme, ref string msg, ItemEffect addinfo = null )
    {
      #region base stuff. no further comments

      // Hunger and thirst changes go through modifyHunger and modifyThirst before the base class
      // sees them. Anything the base class does not handle is dispatched by type below. The method
      // returns true in every case, logging unknown types.
      if( itme.type == "modifyattr" )
      {
        if( itme.which == "hunger" || itme.which == "thirst" )
        {
          if( itme.which == "hunger" )
          {
            modifyHunger( itme.mod );
          }
          else
          {
            modifyThirst( itme.mod );
          }
          return( true );
        }
      }
      #endregion
      if( !base.applyItemEffect( itme, ref msg, addinfo ) )
      {

        switch( itme.type )
        {
        // These types do nothing here; operateItem turns consume and script into exceptions after
        // all effects have run.
        case "script":
        case "consume":
        case "chooseitem":
        break;

        case "spawnitem":
          try
          {
            // Creates an item with id mod and adds it through stacking and free-slot search. A
            // failure, such as a full inventory or too much weight, is only logged.
            Item add = new Item( itme.mod );
            addToInventory( add );
          }
          catch( System.Exception e )
          {
            Debug.LogWarning( "Error Applying spawnitem effect: " + e.Message );
          }
        break;
        case "replace":
          // Turns the item into id mod in place and reruns its spawn setup. runItemExpiration
          // detects this id change and then keeps the item instead of removing a piece.
          itme.ofitem.itemid = itme.mod;
          //item was changed, needs new startup
          itme.ofitem.executeOnSpawn();
        break;
        case "modifyuses":

          // A negative mod needs at least one use left, otherwise "nomoreuses" is thrown. Items
          // with a usestype data effect are capped at that effect's mod; for example, uses 3 plus
          // 5 with a cap of 4 gives 4.
          if( itme.mod < 0 )
          {
            if( itme.ofitem.uses == 0 )
            {
              throw new RPGException( "nomoreuses", itme );
            }
          }
          itme.ofitem.uses += itme.mod;
          if( itme.ofitem.baseitem.hasEffect( "usestype" ) )
          {

            
            var tmp3 = itme.ofitem.baseitem.getSpecificEffect( "data", "usestype", "" );
            if( itme.ofitem.uses > tmp3.mod )
            {
              itme.ofitem.uses = tmp3.mod;
            }
          }
          // For applypoison, varusestype records the spell of the originating effect.
          // moveInventoryItem checks this field together with uses for its poison restriction.
          if( itme.on == "applypoison" )
          {
            if( addinfo != null )
            {
              itme.ofitem.varusestype = ( addinfo ).spell;
            }
            else
            {
              itme.ofitem.varusestype = "";
              Debug.LogWarning( "ApplyPoison origin effect is null, unknown poison uses applied!" );
            }
          }
        break;

        case "zechencheck":
          handleZechenCheck();
        break;

        case "expire":
          // Sets the expiry to the current time plus duration hours. runItemExpiration acts on it
          // once that time has passed.
          itme.ofitem.expires = new DSATime( MCPIF.currentTimeL + itme.duration * DSATime.oneHourLong );
        break;

        case "addrecipe":
          // Adds the recipe to the party's known list only once; reading a known recipe just
          // produces a message.
          if( MCPIF.cp.knownRecipes.Contains( itme.which ) )
          {
            msg += LanveLio.Loca( "inv_recipeknown", itme.ofitem.name ) ;
          }
          else
          {
            msg += LanveLio.Loca( "inv_reciperead", itme.ofitem.name );
            MCPIF.cp.knownRecipes.Add( itme.which );
          }
        break;

        case "setqueststate":
          Debug.Log( "setqueststate effect, " + itme.which + " to " + itme.mod );
          var qs = MCPIF.cp.getQuestState( itme.which );

          // Only advances a quest: a target step at or below the current step is ignored.
          if( qs.step >= itme.mod )
          {
            Debug.Log( "Quest already at Step " + qs.step );
          }
          else
          {
            MCPIF.cp.setQuestState( itme.which, itme.mod );
          }
        break;

        case "modifybf":

          // only make show message when an item is repaired from broken status
          if( itme.ofitem.isBroken )
          {
            msg += LanveLio.Loca( "inv_repairedatblacksmith", itme.ofitem.name );
          }
          else
          {
            int diff = itme.ofitem.BF + itme.mod;
            itme.ofitem.BF = Mathf.Max( diff, itme.ofitem.baseBF + 1 );
            if( diff != itme.ofitem.BF )
            {
              msg += LanveLio.Loca( "inv_repairedasmuchaspossible", itme.ofitem.name );
            }
          }
        break;

        case "castspell":
          // uses check
          if( itme.prereq == "uses" && itme.ofitem.uses <= 0 )
          {
            msg += LanveLio.Loca( "itemuses_nomoreuses_casts", itme.ofitem.name );
          }
          else
          {
            if( !SkillDefinition.magicskills.ContainsKey( itme.which ) )
            {
              msg += LanveLio.Loca( "inv_unknownspell", itme.which );
            }
            else
            {
              var ms = SkillDefinition.magicskills[ itme.which ];
              var me = ms.executor( itme.mod, this );
              if( me.needSettings )
              {
                me.setting = itme.mod;
              }
              Dice.SkillRoll r = new Dice.SkillRoll();
              r.restskill = itme.mod;
              r.res = Dice.RollResult.success;
              // perform effect
              me.applyEffect( r, this );
            }
            // take care of uses
            if( itme.prereq == "uses" )
            {
              --( itme.ofitem.uses );
            }
          }
        break;
        default:
          Debug.LogWarning( "Unknown Item effect: " + itme.type + " (" + itme.on + ")" );
        break;
        }
      }
      return( true );

    }

    public void ClearEffects()
    {
      // Empties the whole effect list; item effects come back with the next sanitycheck.
      effect.Clear();
    }
    public void ClearFutureEffects( DSATime ctime )
    {
      // Removes effects whose start lies after the given time. The loop walks by index and
      // advances only when nothing was removed.
      for( int i = 0; i < effect.Count; )
      {
        // sanitize effects that are added after time of mcpif
        if( effect[ i ].effectStart > ctime.timestamp )
        {
          effect.RemoveAt( i );
        }
        else
        {
          ++i;
        }
      } 
    }

    public void SanitizeEffects()
    {
      // remove durable eff
      removeDurableEffectByType( DurableEffectBase.Type.badspell, -1 );
      removeDurableEffectByType( DurableEffectBase.Type.curse, -1 );
      removeDurableEffectByType( DurableEffectBase.Type.poison, -1 );
      removeDurableEffectByType( DurableEffectBase.Type.possession, -1 );
      removeDurableEffectByType( DurableEffectBase.Type.sickness, -1 );
    }

    private void handleZechenCheck()
    {
      // On a failed "zechen" check, adds the unique "betrunken" effect and starts it at the
      // current time. A null return skips setting the start.
      var r = checkSkill( "zechen", 0 );
      if( !r.isSuccess )
      {
        var drunkDeff = addDurableEffect( "betrunken", true );
        if( drunkDeff != null )
        {
          drunkDeff.effectStart = MCPIF.currentTime;
        }
      }
    }

    private void consumeForeignItem( string inventorypos, PlayerCharacter consumer,
                                     PlayerCharacter owner, bool skiphs = false )
    {
      // Lets consumer eat or drink an item from owner's slot; both may be the same character. All
      // eat and drink effects apply to the consumer. Then the stack shrinks by one or the slot
      // empties, except for items whose usestype is water or food, which stay. skiphs suppresses
      // the follow-up hunger and thirst pass, which handleHS needs when consuming for itself,
      // since that pass would call back into handleHS.
      if( !owner.inventory.ContainsKey( inventorypos ) )
      {
        throw new System.Collections.Generic.KeyNotFoundException( "consumeItem: Char " + owner.shortname + " Inventorypos " + inventorypos + " unknown" );
      }
      Item itm = owner.inventory[ inventorypos ];
      if( itm == null )
      {
        throw new RPGException( "useItem: Char " + owner.shortname + " Inventorypos " + inventorypos + " does not contain an item" );
      }
      // First, ask the item for all eat/drink effects

      List<ItemEffect> itmES = itm.baseitem.getByCondition( "eat", "drink" );
      string useEffectString = "";
      foreach( ItemEffect itme in itmES )
      {
        itme.ofitem = itm;
        consumer.applyItemEffect( itme, ref useEffectString );
      }
      //decrease stack count
      if( !itm.baseitem.hasSpecificEffect( "data", "usestype", "water" ) &&
          !itm.baseitem.hasSpecificEffect( "data", "usestype", "food" ) )
      {
        if( itm.count > 1 )
        {
          --itm.count;
        }
        else
        {
          owner.inventory[ inventorypos ] = null;
        }
      }
      if( !skiphs )
      {
        var result = consumer.applyHungerAndThirst( 0 );
        if( result != null && result.Count > 0 )
        {
          Debug.LogWarning( "consumeItem " + consumer.shortname + " of " + owner.shortname + ": Received messages from applyHungerAndThirst( 0f ): " + KGFUtility.JoinToString( result, "," ) );
        }
      }

    }
    public void consumeItem( string inventorypos, bool skiphs = false )
    {
      // Consumption by this character from its own inventory.
      consumeForeignItem( inventorypos, this, this, skiphs );
    }
    public string operateItem( ItemSet.ItemEntry which, string what, ItemEffect addinfo = null )
    {
      // Wrapper that turns the signal exceptions from the Item overload into slot changes. Each
      // consume signal removes one piece from the stack, else one use, else empties the slot, and
      // is replaced by an exception carrying the collected effect text. A single resulting
      // exception without data is returned as its message; anything else is rethrown, bundled as
      // multiplestuff when there are several.
      if( !inventory.ContainsKey( which.originslot ) )
      {
        throw new System.Collections.Generic.KeyNotFoundException( "operateItem: Inventorypos " + which.originslot + " unknown" );
      }
      Item itm = inventory[ which.originslot ];
      if( itm == null )
      {
        throw new RPGException( "operateItem: Inventorypos " + which.originslot + " does not contain an item" );
      }
      List<RPGException> exl;
      try
      {
        return operateItem( itm, what, addinfo );

      }
      catch( RPGException e )
      {
        exl = new List<RPGException>( 1 );
        if( e.Message == "multiplestuff" )
        {
          exl.AddRange( e.data as RPGException[] );
        }
        else
        {
          exl.Add( e );
        }
        for( int i = 0; i < exl.Count; i++ )
        {
          if( exl[ i ].Message == "consume" )
          {
            // iteminteraction removes late
            if( itm.count > 1 )
            {
              --itm.count;
            }
            else if( itm.uses > 1 )
            {
              --itm.uses;
            }
            else
            {
              inventory[ which.originslot ] = null;
            }
            exl[ i ] = new RPGException( exl[ i ].data[ 0 ] as string );
          }
        }
        if( exl.Count == 1 )
        {
          if( exl[ 0 ].data == null )
          {
            return( exl[ 0 ].Message );
          }
          else
          {
            throw( exl[ 0 ] );
          }
        }
        else
        {
          throw( new RPGException( "multiplestuff", exl.ToArray() ) );
        }
      }
    }
    public string operateItem( Item itm, string what, ItemEffect addinfo = null )
    {
      // Applies every effect of the item under condition what. A checkskill effect rolls the named
      // skill with mod and, on success, recursively applies the effects under the condition named
      // by its prereq; the item description is appended either way. Consume and script effects are
      // reported after the loop by throwing, singly or bundled as multiplestuff. Without them, the
      // effect text is returned.
      if( itm == null )
      {
        throw new RPGException( "operateItem: Given item is null" );
      }
      List<ItemEffect> itmS = itm.baseitem.getByCondition( what );
      // raise CopnsumeItemException after applying item effects if needed
      bool doConsume = false;
      // the failedmsg messages for those item effects that use repeatable condition and always modify gfxstate (i.e. non-spells)
      string useEffectString = "";
      List<RPGException> exl = new List<RPGException>();
      foreach( ItemEffect itme in itmS )
      {
        itme.ofitem = itm;
        if( itme.type == "checkskill" )
        {
          Dice.SkillRoll r = checkSkill( itme.which, itme.mod );

          if( r.isSuccess )
          {
            operateItem( itm, itme.prereq, addinfo );
            useEffectString += itm.desc;
          }
          else
          {
            useEffectString += itm.desc;
          }
        }
        else
        {
          // this can raise RPGException (for example castspell)
          applyItemEffect( itme, ref useEffectString, addinfo );
        }
        // defer this late application because some items marked consumable can't be consumed
        if( itme.type == "consume" )
        {
          // Consumption is deferred so that it happens once, after every effect of the item has
          // run.
          doConsume = true;
        }

        else if( itme.type == "script" )
        {
          exl.Add( new RPGException( "executescript", itme.which ) );
        }
      }
      if( doConsume )
      {
        exl.Add( new RPGException( "consume", useEffectString ) );
      }
      if( exl.Count == 1 )
      {
        throw( exl[ 0 ] );
      }
      else if( exl.Count > 1 )
      {
        throw( new RPGException( "multiplestuff", exl.ToArray() ) );

      }

      return( useEffectString );
    }

    internal List<string> applyHungerAndThirst( int delta )
    {
      // base config for timed hunger and thirst

      var charSet = GlobalSettings.charset;
      List<string> ret = null;

      // no dead pc:
      if( delta == 0 || !isDead )
      {
        string msg = "";

        // take care of hunger
        if( MCPIF.diff.Hunger && getEffect( "nohunger" ) == 0 )
        {
          msg = handleHS( whichHS.hunger, ( delta / 3600f ) * charSet.hunger, charSet.maxHunger );
          if( msg != "" )
          {
            ret = new List<string>();
            ret.Add( LanveLio.Loca( "chartext_hunger_" + msg, shortname, LanveLio.Loca( "text_pp_" + ( geschlecht == Gender.w ? "female" : "male" ) ) ) );
          }
        }

        // take care of thirst
        if( MCPIF.diff.Thirst && getEffect( "nothirst" ) == 0 )
        {
          msg = handleHS( whichHS.thirst, ( delta / 3600f ) * charSet.thirst, charSet.maxThirst );
          if( msg != "" )
          {
            if( ret == null )
            {
              ret = new List<string>();
            }
            ret.Add( LanveLio.Loca( "chartext_thirst_" + msg, shortname, LanveLio.Loca( "text_pp_" + ( geschlecht == Gender.w ? "female" : "male" ) ) ) );
          }
        }
      }

      return( ret );
    }
    private enum whichHS
    {
      hunger,
      thirst
    };
    private string handleHS( whichHS wHS, float delta, float max )
    {
      // Adds delta to the attribute's fraction and caps the value at 100. From half of max onward,
      // the character first eats or drinks its own first suitable item, reporting "lastration"
      // when that was the last one. Without one, it takes from the first other party member who
      // has a suitable item. With max 100, consumption starts at 50.
      string msg = "";
      //determine key to inventory and string used to find / create an effect
      string key, effectstring;
      if( wHS == whichHS.hunger )
      {
        key = "hunger";
        effectstring = "eff_hunger";
      }
      else
      {
        key = "thirst";
        effectstring = "eff_thirst";
      }
      // modify attrib 
      attribs[ key ].fraction += delta;
      attribs[ key ].val = Mathf.Min( attr( key ), 100 );
      int val = attr( key );
      // check for consumeables
      if( val >= max / 2 )
      {
        string today = key == "thirst" ? "drink" : "eat";
        string tempkey = findConsumeableItem( today, key );
        if( tempkey != "" )
        {
          consumeItem( tempkey, true );
          // recheck, maybe that was the only one...
          tempkey = findConsumeableItem( today, key );
          if( tempkey == "" )
          {
            // inform pc
            msg = "lastration";
          }
        }
        else
        {
          // check Partymembers!
          int pp = MCPIF.cp.getPartypartForCharacter( this );
          if( pp != -1 )
          {
            // active party found, check for consumeable items in party
            PartyPart ppart = MCPIF.cp.partypart[ pp ];
            PlayerCharacter consumer = null;
            //search for any other char in group with consumeables
            foreach( PlayerCharacter other in ppart.character )
            {
              if( other != this )
              {
                tempkey = other.findConsumeableItem( today, key );
                if( tempkey != "" )
                {
                  consumer = other;
                  break;
                }
              }
            }
            // tempkey still holds the last search result, so consumption happens only when some
            // other member with a suitable item was found.
            if( tempkey != "" )
            {
              Item item = consumer.inventory[ tempkey ];
              MCPIF.LogDiceroll( shortname + " consumes some of " + consumer.shortname + "'s " + item.name, ConsoleLogType.general );
              consumeForeignItem( tempkey, this, consumer, false );
            }
          }
        }
      }
      // start effect hungrig/durstig
      if( attr( key ) >= max )
      {
        // At max or above, the first time only, the character takes 1W6 sickness damage and gets
        // eff_hunger or eff_thirst, reporting "suffer". Below max, that effect is removed.
        if( !hasDurableEffect( effectstring ) )
        {
          // apply hunger damage via magic because fumblerule is to be ignored here
          dealDamage( key, new Dice( "1W6" ), Damagetype.sickness, true );
          addDurableEffect( effectstring );
          msg = "suffer";
        }
      }
      // remove effect hungrig/durstig
      else
      {
        if( hasDurableEffect( effectstring ) )
        {
          removeDurableEffect( effectstring );
        }
      }
      return msg;
    }
    #region Levelup stuff
    public class LUInfo
    {
      /// <summary>
      /// Budget and progress of one levelup: LE and AE gains, remaining skill, spell and attribute
      /// attempts, two one-shot flags, and per-name counts of tries and successful increases that
      /// enforce the per-level limits.
      /// </summary>
      public int ledelta;
      public int aedelta;
      public int skillUps;
      public int spellUps;
      public int posUps;
      public int negUps;
      public bool upsMoveDone;
      public bool grandMediDone;
      public Dictionary< string, int > tries;
      public Dictionary< string, int > incs;
      public LUInfo()
      {
        upsMoveDone = false;
        grandMediDone = false;
        tries = new Dictionary< string, int >();
        incs = new Dictionary< string, int >();
      }
    }
    /// <summary>
    /// Non-null only between startLevelup and finalizeLevelup; the levelup methods throw or return
    /// false while it is null.
    /// </summary>
    private LUInfo levelupinfo;
    public LUInfo startLevelup()
    {
      // Raises Level by one, rolls the LE gain and takes the attempt budgets from the class.
      // Non-magic classes get the LE gain at once; magic classes get it only through setAEDelta,
      // which splits it between LE and AE.
      if( BaseSettings.getLevel( attr( "XP" ) ) <= level )
      {
        throw( new RPGException( "No Levelup available" ) );
      }
      LUInfo li = new LUInfo();
      li.ledelta = klasse.leveluple.roll();
      li.aedelta = 0;
      li.skillUps = klasse.skillUps;
      ++( attribs[ "Level" ].val );
      if( canDoMagic )
      {
        li.spellUps = klasse.spellUps;
      }
      else
      {
        attribs[ "LE" ].val += li.ledelta;
        attribs[ "cLE" ].val += li.ledelta;
      }
      li.posUps = klasse.posUps;
      li.negUps = klasse.negUps;
      levelupinfo = li;
      return( li );
    }
    public void setAEDelta( int which )
    {
      // Moves which points of the rolled LE gain to AE, then applies both to the maximum and
      // current values. A roll of 8 with which 3 adds 5 to LE and cLE and 3 to AE and cAE. which
      // may not exceed the rolled gain.
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( !canDoMagic )
      {
        throw( new RPGException( "not a magic user" ) );
      }
      if( which > levelupinfo.ledelta )
      {
        throw( new RPGException( "max value " + levelupinfo.ledelta ) );
      }
      levelupinfo.ledelta -= which;
      levelupinfo.aedelta += which;
      attribs[ "LE" ].val += levelupinfo.ledelta;
      attribs[ "cLE" ].val += levelupinfo.ledelta;
      attribs[ "AE" ].val += levelupinfo.aedelta;
      attribs[ "cAE" ].val += levelupinfo.aedelta;
    }
    public int applyGrandMeditation()
    {
      // Spends the class's grand meditation cost from the spell-ups, once per levelup, and adds a
      // rolled gain to AE, cAE and the levelup record. The gain is returned.
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( !canDoMagic )
      {
        throw( new RPGException( "not a magic user" ) );
      }
      if( klasse.grandmedi == null )
      {
        throw new RPGException( "class doesn't have grand meditation" );
      }
      if( levelupinfo.spellUps < klasse.grandmedi.cost )
      {
        throw( new RPGException( "need at least " + klasse.grandmedi.cost + " spellups, but only have " + levelupinfo.spellUps ) );
      }
      if( levelupinfo.grandMediDone )
      {
        throw( new RPGException( "grand meditation only once per Levelup" ) );
      }
      levelupinfo.grandMediDone = true;
      levelupinfo.spellUps -= klasse.grandmedi.cost;
      int gain = klasse.grandmedi.gain.roll();
      MCPIF.LogDiceroll( string.Format( "Grand Meditation Rolling {0}, Result {1}", klasse.grandmedi.gain.ToString(), gain ), ConsoleLogType.general );
      attribs[ "AE" ].val += gain;
      attribs[ "cAE" ].val += gain;
      levelupinfo.aedelta += gain;
      return( gain );
    }
    public void moveSkillupsSpellups( int delta )
    {
      // Shifts delta attempts from skill-ups to spell-ups, or back for a negative delta, once per
      // levelup and within the class's magicMaxMove. For example, 5 skill-ups and 2 spell-ups with
      // delta 2 become 3 and 4. Neither count may drop below zero.
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( !canDoMagic )
      {
        throw( new RPGException( "not a magic user" ) );
      }
      if( Math.Abs( delta ) > klasse.magicMaxMove )
      {
        throw( new RPGException( "Maximum allowed movement is " + klasse.magicMaxMove ) );
      }
      if( levelupinfo.upsMoveDone )
      {
        throw( new RPGException( "Skillups / SpellUps moveing already done" ) );
      }
      if( levelupinfo.spellUps + delta < 0 )
      {
        throw( new RPGException( string.Format( "cannot move, would make spellUps fall below zero ({0} + {1} = {2}) ", levelupinfo.spellUps, delta, levelupinfo.spellUps + delta ) ) );
      }
      if( levelupinfo.skillUps - delta < 0 )
      {
        throw( new RPGException( string.Format( "cannot move, would make skillUps fall below zero ({0} - {1} = {2}) ", levelupinfo.skillUps, delta, levelupinfo.skillUps - delta ) ) );
      }
      levelupinfo.upsMoveDone = true;
      levelupinfo.spellUps += delta;
      levelupinfo.skillUps -= delta;
    }
    //
    // attributes (positive / negative)
    //
    public bool canIncrease( bool pos )
    {
      // With pos, true when at least one positive attribute is below maxAttr; otherwise, true when
      // at least one negative attribute is above minAttr.
      string[] al;
      if( pos )
      {
        al = GlobalSettings.charset.levelup.positiveAttributes;
        foreach( string s in al )
        {
          int val = attribs[ s ].val;
          if( val < GlobalSettings.charset.maxAttr )
          {
            return( true );
          }
        }
        return( false );

      }
      al = GlobalSettings.charset.levelup.negativeAttributes;
      foreach( string s in al )
      {
        int val = attribs[ s ].val;
        if( val > GlobalSettings.charset.minAttr )
        {
          return( true );
        }
      }
      return( false );

    }
    public bool tryIncreaseAttribute( string which )
    {
      // Spends one positive attempt on a listed positive attribute. Three rolls of the die chosen
      // for the current value must all exceed it: value 13 with rolls 15, 14 and 17 succeeds,
      // while 15, 12 and 17 fails. Success adds 1 and counts in incs; tries is not recorded here.
      List<string> gr = new List<string>();
      gr.AddRange( GlobalSettings.charset.levelup.positiveAttributes );
      if( !attribs.ContainsKey( which ) )
      {
        throw( new RPGException( "Attribute " + which + " unknown" ) );
      }
      if( !gr.Contains( which ) )
      {
        throw( new RPGException( "Attribute " + which + " not increasable" ) );
      }
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( levelupinfo.posUps == 0 )
      {
        throw( new RPGException( "chartext_nomoretries" ) );
      }
      int val = attribs[ which ].val;
      if( val >= GlobalSettings.charset.maxAttr )
      {
        throw( new RPGException( "already max " + val + " >= " + GlobalSettings.charset.maxAttr ) );
      }
      Dice die = GlobalSettings.charset.levelup.posattrib.getRoll( val );
      // don't call mcpif logging but manually add result in single log message    
      int test = die.roll();
      int test2 = die.roll();
      int test3 = die.roll();
      bool success = Mathf.Min( test, test2, test3 ) > val;
      MCPIF.LogDiceroll( string.Format( "Trying to increase {0}, current {1}, Roll {2}/{4}/{5}, Result {3}", which, val, test, ( success ? "success" : "failed" ), test2, test3 ), ConsoleLogType.general );
      if( success )
      {
        attribs[ which ].val += 1;
        if( levelupinfo.incs.ContainsKey( which ) )
        {
          levelupinfo.incs[ which ] += 1;
        }
        else
        {
          levelupinfo.incs.Add( which, 1 );
        }
      }
      --( levelupinfo.posUps );
      return( success );
    }
    public bool tryDecreaseAttribute( string which )
    {
      // Reverse rule for negative attributes: success when any of three rolls is at most the
      // current value, which then drops by 1 and counts as -1 in incs. Every attempt is recorded
      // in tries and spends one negative attempt.
      List<string> gr = new List<string>();
      gr.AddRange( GlobalSettings.charset.levelup.negativeAttributes );
      if( !attribs.ContainsKey( which ) )
      {
        throw( new RPGException( "Attribute " + which + " unknown" ) );
      }
      if( !gr.Contains( which ) )
      {
        throw( new RPGException( "Attribute " + which + " not increasable" ) );
      }
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( levelupinfo.negUps == 0 )
      {
        throw( new RPGException( "chartext_nomoretries" ) );
      }
      int val = attribs[ which ].val;
      if( val <= GlobalSettings.charset.minAttr )
      {
        throw( new RPGException( "already min " + val + " <= " + GlobalSettings.charset.minAttr ) );
      }
      Dice die = GlobalSettings.charset.levelup.negattrib.getRoll( val );
      // don't call mcpif logging but manually add result in single log message    
      int test = die.roll();
      int test2 = die.roll();
      int test3 = die.roll();
      bool success = Mathf.Min( test, test2, test3 )  <= val;
      MCPIF.LogDiceroll( string.Format( "Trying to decrease {0}, current {1}, Roll {2}/{4}/{5}, Result {3}", which, val, test, ( success ? "success" : "failed" ), test2, test3 ), ConsoleLogType.general );
      if( levelupinfo.tries.ContainsKey( which ) )
      {
        levelupinfo.tries[ which ] += 1;
      }
      else
      {
        levelupinfo.tries.Add( which, 1 );
      }
      if( success )
      {
        attribs[ which ].val -= 1;
        if( levelupinfo.incs.ContainsKey( which ) )
        {
          levelupinfo.incs[ which ] -= 1;
        }
        else
        {
          levelupinfo.incs.Add( which, -1 );
        }
      }
      --( levelupinfo.negUps );
      return( success );
    }
    //
    // Skills
    // 
    public bool canEnhanceSkill( string which, bool weapon )
    {
      // Runs the same checks as enhanceSkill but returns false instead of throwing. The ruleset is
      // skillharder when the skill's group is listed there, else skilleasier when listed there,
      // else the default. Its tries and incs limits apply per skill name within this levelup.
      GlobalSettings.CharacterSettings.Levelup ls = GlobalSettings.charset.levelup;
      GlobalSettings.CharacterSettings.LevelupRuleset lr = ls.skill;
      if( ( weapon && !weaponskills.ContainsKey( which ) ) || ( !weapon && !skills.ContainsKey( which ) ) )
      {
        return( false );
      }
      if( levelupinfo == null )
      {
        return( false );
      }
      if( levelupinfo.skillUps <= 0 )
      {
        return( false );
      }
      int val;
      Skill s;
      if( weapon )
      {
        s = weaponskills [ which ];
      }
      else
      {
        s = skills[ which ];
      }
      val = s.val;
      //General Difficulty handling
      if( ls.skillharder.group.Contains( s.type.groupid ) )
      {
        lr = ls.skillharder;
      }
      else if( ls.skilleasier.group.Contains( s.type.groupid ) )
      {
        lr = ls.skilleasier;
      }
      if( levelupinfo.tries.ContainsKey( which ) && levelupinfo.tries[ which ] >= lr.tries )
      {
        return( false );
      }
      if( levelupinfo.incs.ContainsKey( which ) && levelupinfo.incs[ which ] >= lr.incs )
      {
        return( false );
      }
      if( val >= GlobalSettings.charset.maxSkill )
      {
        return( false );
      }
      return( true );
    }
    public bool enhanceSkill( string which, bool weapon )
    {
      // Spends one skill-up on a single roll from the ruleset's die for the current value; the
      // skill rises by 1 if the roll exceeds the value. Value 5 with a roll of 7 becomes 6. The
      // attempt counts in tries whether or not it succeeds.
      GlobalSettings.CharacterSettings.Levelup ls = GlobalSettings.charset.levelup;
      GlobalSettings.CharacterSettings.LevelupRuleset lr = ls.skill;
      if( ( weapon && !weaponskills.ContainsKey( which ) ) || ( !weapon && !skills.ContainsKey( which ) ) )
      {
        throw( new RPGException( "Skill " + which + " is unknown" ) );
      }
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( levelupinfo.skillUps <= 0 )
      {
        throw( new RPGException( "chartext_nomoreskillspellups" ) );
      }
      int val;
      Skill s;
      if( weapon )
      {
        s = weaponskills [ which ];
      }
      else
      {
        s = skills[ which ];
      }
      val = s.val;
      //General Difficulty handling
      if( ls.skillharder.group.Contains( s.type.groupid ) )
      {
        lr = ls.skillharder;
      }
      else if( ls.skilleasier.group.Contains( s.type.groupid ) )
      {
        lr = ls.skilleasier;
      }
      if( levelupinfo.tries.ContainsKey( which ) && levelupinfo.tries[ which ] >= lr.tries )
      {
        throw( new RPGException( "chartext_nomoretries" ) );
      }
      if( levelupinfo.incs.ContainsKey( which ) && levelupinfo.incs[ which ] >= lr.incs )
      {
        throw( new RPGException( "chartext_nomoreincs" ) );
      }
      if( val >= GlobalSettings.charset.maxSkill )
      {

        throw( new RPGException( "chartext_alreadymax" ) );
      }
      Dice die = lr.getRoll( val );
      // don't call mcpif logging but manually add result in single log message
      int test = die.roll();
      if( levelupinfo.tries.ContainsKey( which ) )
      {
        levelupinfo.tries[ which ] += 1;
      }
      else
      {
        levelupinfo.tries.Add( which, 1 );
      }
      bool success = test > val;
      MCPIF.LogDiceroll( string.Format( "Trying to increase skill {0}, current {1}, Roll {2}, Result {3}", which, val, test, ( success ? "success" : "failed" ) ), ConsoleLogType.general );
      if( success )
      {
        if( levelupinfo.incs.ContainsKey( which ) )
        {
          levelupinfo.incs[ which ] += 1;
        }
        else
        {
          levelupinfo.incs.Add( which, 1 );
        }

        s.val += 1;
      }
      --( levelupinfo.skillUps );
      return( success );
    }
    public string findInventoryItemWithId( int itemid )
    {
      // Returns the first slot, in invkeys order, holding the item id, or "" when none does.
      foreach( string key in invkeys )
      {
        if( inventory[ key ] != null && inventory[ key ].itemid == itemid )
        {
          return key;
        }
      }
      return ""; 
    }

    //
    // Spells
    //
    public bool enhanceSpell( string which )
    {
      // Same scheme as enhanceSkill, for spells. The spellschool ruleset applies when the class
      // has a school equal to the spell's group, otherwise the spell ruleset. The cap is maxSpell.
      if( !magicskills.ContainsKey( which ) )
      {
        throw( new RPGException( "Skill " + which + " is unknown" ) );
      }
      if( levelupinfo == null )
      {
        throw( new RPGException( "Not in Levelup mode" ) );
      }
      if( levelupinfo.spellUps <= 0 )
      {
        throw( new RPGException( "chartext_nomoreskillspellups" ) );
      }
      if( !klasse.candomagic )
      {
        throw( new RPGException( "cantDoMagic" ) );
      }
      MagicSkill s = magicskills[ which ];
      GlobalSettings.CharacterSettings.LevelupRuleset lr;
      if( klasse.hasschool && klasse.school == s.group )
      {
        lr = GlobalSettings.charset.levelup.spellschool;
      }
      else
      {
        lr = GlobalSettings.charset.levelup.spell;
      }
      if( levelupinfo.tries.ContainsKey( which ) && levelupinfo.tries[ which ] >= lr.tries )
      {
        throw( new RPGException( "chartext_nomoretries" ) );
      }
      if( levelupinfo.incs.ContainsKey( which ) && levelupinfo.incs[ which ] >= lr.incs )
      {
        throw( new RPGException( "chartext_nomoreincs" ) );
      }

      if( s.val >= GlobalSettings.charset.maxSpell )
      {
        throw( new RPGException( "chartext_alreadymax" ) );
      }
      Dice die = lr.getRoll( s.val );

      int test = die.roll();
      if( levelupinfo.tries.ContainsKey( which ) )
      {
        levelupinfo.tries[ which ] += 1;
      }
      else
      {
        levelupinfo.tries.Add( which, 1 );
      }
      bool success = test > s.val;
      MCPIF.LogDiceroll( string.Format( "Trying to increase spell {0}, current {1}, Roll {2}, Result {3}", which, s.val, test, ( success ? "success" : "failed" ) ),
                         ConsoleLogType.general );
      if( success )
      {
        if( levelupinfo.incs.ContainsKey( which ) )
        {
          levelupinfo.incs[ which ] += 1;
        }
        else
        {
          levelupinfo.incs.Add( which, 1 );
        }
        s.val += 1;
      }
      --( levelupinfo.spellUps );
      return( success );
    }
    public bool levelupDone()
    {
      // True once all four budgets are spent. It reads levelupinfo without a null check, so it
      // belongs between startLevelup and finalizeLevelup.
      return( levelupinfo.posUps == 0
           && levelupinfo.negUps == 0
           && levelupinfo.skillUps == 0
           && levelupinfo.spellUps == 0 );
    }

    public void finalizeLevelup()
    {
      // Ends the levelup session and runs sanitycheck, so derived values such as MR, KO, AU and
      // AT/PA reflect the new level and attributes.
      levelupinfo = null;
      sanitycheck();
    }
    #endregion

    /// <summary>
    /// Fills uses for all items in inventory according to the given type to max.
    /// </summary>
    /// <param name="which">The type.</param>
    public void fillUsesType( string which )
    {
      // Refills the uses of every item, worn or not, whose usestype equals which, to the uses
      // value of its spawn effect. Items without such an effect are left as they are.
      foreach( KeyValuePair< string, Item > entry in inventory )
      {
        if( entry.Value != null )
        {
          Item item = entry.Value;
          if( item.baseitem.hasSpecificEffect( "data", "usestype", which ) )
          {
            ItemEffect ie = item.baseitem.getSpecificEffect( "spawn", "uses", "" );
            if( ie != null )
            {
              item.uses = ie.mod;
            }
          }
        }
      }
    }

    /// <summary>
    /// Damages a weapon and, in most cases, breaks it at 12
    /// Message is stored at MCPIF, just in case
    /// </summary>
    /// <returns><c>true</c>, if weapon could be damaged (i.e. weapon was not broken already), <c>false</c> if no Weapon equipped or weapon broken</returns>
    /// <param name="reason">The reason for damaging the weapon</param>
    /// <param name="mandatory">can only damage to max BF - 1?</param>
    public bool DamageWeapon( string reason, int amount = 1, bool meleeonly = true, bool mandatory = true )
    {
      // Ranged weapons are skipped when meleeonly is set. A current skill of "waffenlos", which
      // updateATPA sets for an empty weapon slot, returns false.
      if( meleeonly && isRangedWeapon )
      {
        return false;
      }
      if( currentWeaponSkill == "waffenlos" )
      {
        return false;
      }
      Item item = inventory[ inventorySlotWeapon ];
      // Mandatory damage adds amount to BF unless the item is unbreakable. Otherwise checkBF
      // decides: a break hands the weapon to breakItem, a maxdmg of 12 leaves BF and state
      // unchanged, and any other outcome adds amount to BF. True is returned once a weapon was
      // considered.
      if( mandatory )
      {
        // no forced (i.e. deluxe) damage should happen on magic or indestructible items
        if( !item.isUnbreakable )
        {
          item.BF += amount;
          MCPIF.LogDiceroll( string.Format( "Damage to Weapon {0} of {3} because of {1}, new BF {2}", item.name, reason, item.BF, shortname ), ConsoleLogType.general );
        }
        else
        {
          MCPIF.LogDiceroll( string.Format( "Damage to Weapon {0} of {2} because of {1} prevented because it is indestructible", item.name, reason, shortname ), ConsoleLogType.general );
        }
      }
      else if( !item.isUnbreakable )
      {
        //non-mandatory item damage
        int maxdmg = 0;
        bool break1 = item.checkBF( ref maxdmg );
        // collapsed items suffer a damage of one bf, but are not broken
        if( maxdmg == 12 )
        {
          break1 = false;
        }
        if( break1 )
        {
          breakItem( inventorySlotWeapon ); // sets item to to-be-broken
        }
        else if( maxdmg != 12 )
        {
          item.BF += amount;          // regular damage
        }
        MCPIF.LogDiceroll( string.Format( "Breakcheck to Weapon {0} of {4} because of non-mandatory {1}, new BF {2}, (broken {3})", item.name, reason, item.BF, item.isBroken, shortname ), ConsoleLogType.general );
      }
      return true;
    }

    /// <summary>
    /// This will check whether all the ritual preconditions are met and if they are, will complete the ritual.
    /// </summary>
    /// <returns>The ritual.</returns>
    /// <param name="level">The ritual level and requirements.</param>
    public bool executeRitual( MagicRitual.Level level, int modifier )
    {
      // Checks magic ability, the ability to act and the ritual's block effect, then needs an
      // intact item with the required id and level, and enough cAE.
      if( !canDoMagic )
      {
        throw new RPGException( "cantDoMagic" );
      }
      if( !canAct )
      {
        throw new RPGException( "cantact" );
      }
      if( hasDurableEffect( level.mr.blockeffect ) )
      {
        throw new RPGException( "blockeffect", new object[]{ level.mr.blockeffect } );
      }

      MagicRitual.Level magicLevel = level;
      Item itemToManipulate = null;

      // The loop keeps itemToManipulate only on a match: a non-matching item resets it to null and
      // an empty slot stores null. After the loop it is null unless a match ended the loop early.
      foreach( string key in invkeys )
      {
        itemToManipulate = inventory[ key ];
        if( itemToManipulate != null && itemToManipulate.itemid == magicLevel.itemid && itemToManipulate.level == magicLevel.level && !itemToManipulate.isBroken )
        {
          itemToManipulate = inventory[ key ];
          break;
        }
        else if( inventory[ key ] != null )
        {
          Debug.Log( "Looking for ritual item: Item id " + itemToManipulate.itemid + " != " + magicLevel.itemid + " or " + itemToManipulate.level + " != " + magicLevel.level + " or " + itemToManipulate.isBroken + " != " + false );
          itemToManipulate = null;
        }
      }

      if( itemToManipulate == null )
      {
        throw new RPGException( "ritualitemmissing", magicLevel.itemid );
      }

      if( attr( "cAE" ) < magicLevel.cost )
      {
        throw new RPGException( "notenoughae" );
      }

      // The skill check uses checkmod plus modifier. The item gets resultitemlevel and becomes
      // magical and recognized only on success, and only when resultitemid equals the found item's
      // id. The block effect is added and the AE cost paid whether or not the check succeeded.
      Dice.SkillRoll r = checkSkill( magicLevel.checkskill, ( magicLevel.checkmod + modifier ) );

      if( r.isSuccess && magicLevel.resultitemid == itemToManipulate.itemid )
      { 
        //grade up the item
        Debug.Log ("Success Ritual, setting itemid " + itemToManipulate.itemid + " Uses to " + magicLevel.resultitemlevel);
        itemToManipulate.level = magicLevel.resultitemlevel;
        // for normal rituals the item bound should not be revealed if the ritual fails...
        itemToManipulate.isMagical = true;
        itemToManipulate.recognized = true;
      }
      
      // Item rituals may depend on ritual cool-down - i.e apply the blending ritual and you cannot use further blending rituals for a ritus-block-time.  "Blend(ing)-Magic-block"
      addDurableEffect( level.mr.blockeffect, true );


      // costs
      attribs[ "cAE" ].val -= magicLevel.cost;
      sanitycheck();
      updateATPA();

      return r.isSuccess;
    }

    public bool runItemExpiration()
    {
      // Each item whose expiry has passed gets its expiry cleared and its expire effects run
      // through operateItem. If that did not change the item's id, one piece is removed or the
      // slot emptied. Any expiry triggers a single inventoryChanged at the end.
      bool cleared = false;
      string log = "";
      foreach( string s in invkeys )
      {
        Item item = inventory[ s ];
        if( item != null && item.expires != null && MCPIF.ctime > item.expires )
        {
          ItemSet.ItemEntry ie = new ItemSet.ItemEntry();
          item.expires = null;
          ie.item = item;
          ie.originslot = s;
          int olditemid = item.itemid;
          operateItem( ie, "expire", null );
          log += "Item " + item.name + " [" + s + "] expired\n";
          if( item.itemid == olditemid )
          {
            if( item.count > 1 )
            {
              --item.count;
            }
            else
            {
              inventory[ s ] = null;
            }
          }
          cleared = true;
        }
      }
      if( log != "" )
      {
        MCPIF.LogDiceroll( string.Format( "{0}", MCPIF.currentTime ) + ": " + log, ConsoleLogType.general );
      }
      if( cleared )
      {
        inventoryChanged();
      }
      return cleared;
    }

    public void addUniqueWonder( int wonderid )
    {
      // Duplicates are not filtered; hadUniqueWonder only tests presence.
      receivedwonders.Add( wonderid );
    }

    public bool hadUniqueWonder( int wonderid )
    {
      return receivedwonders.Contains( wonderid );
    }

    public void addCharRecalc()
    {
      // Resets hunger and thirst to 0 and applies that, recomputes AU and combat values, refills
      // cAU to full AU and recalculates MR.
      attribs[ "hunger" ].val = 0;
      attribs[ "thirst" ].val = 0;
      applyHungerAndThirst( 0 );

      calculateAU();
      updateATPA();
      attribs[ "cAU" ].val = attribs[ "AU" ].val;


      attribs[ "MR" ].val = calculateMR();

    }

    /// <summary>
    /// Starts with both texture ids at -1 and empty id and acc lists.
    /// </summary>
    public class BCAData
    {
      public int maintexid;
      public int weaptexid;
      public List<int> id;
      public List<string> acc;
      public BCAData()
      {
        maintexid = -1;
        weaptexid = -1;
        id = new List<int>();
        acc = new List<string>();
      }
      public void copy( BCAData o )
      {
        // Copies another instance's values. The lists are refilled in place rather than replaced,
        // so references to this instance's lists stay valid.
        maintexid = o.maintexid;
        weaptexid = o.weaptexid;
        id.Clear();
        id.AddRange( o.id );
        acc.Clear();
        acc.AddRange( o.acc );
      }
      public override string ToString()
      {
        string ret = "[BCAData: ";
        ret += string.Format( "MT{0} / WT{1}\n{2} / {3}]", maintexid, weaptexid, KGFUtility.JoinToString( id, ", " ), KGFUtility.JoinToString( acc, ", " ) );
        return ret;
      }
    }

    /// <summary>
    /// Pairs a slot name with an Item.EquipType.
    /// </summary>
    public class PuppetSlot
    {
      public string name;
      public Item.EquipType etype;
      public PuppetSlot( string n, Item.EquipType et )
      {
        name = n;
        etype = et;
      }
    }
  }
}
