namespace PRIVIVAN
{
    /// <summary>
    /// any and none follow the real terrains. Inserting a value before them shifts their numbers.
    /// </summary>
    public enum LandRouteType { freshwater, seawater, forest, mountain, swamp, road, any, none, WILDERNESS, RIVER = freshwater, STREET = road }
    public enum RouteType { land, sea, highsea, Land = land };

    public enum ConsoleLogType {general, damage, magic, effect, xplog, warning, error, skill, Advantage, CritFail, Healing, NPC,
        Normal = general, normal = general, Default = general, INFO = general, UNDISTINGUISHABLE = general, PartyDefault = general, PartyInfo = general,
        Damaging = damage, Magical = magic, Successful = skill, SkillSuccess = skill};

    public enum Damagetype { physical, fire, mental, magical, poison, sickness, ignorers, area = physical, TYPELESS = ignorers, INTERNAL = ignorers, CHEMICAL = ignorers, INSTANT_DEATH = ignorers }
    public enum ItemType { General, Weapon, Armor, Equippable, Herb, Potion, Poison, Document, Tool, Ammo, Ingredient, Jewelry}
    
    /// <summary>
    /// Numbering starts at 22, so the gods run from 22 to 35, e.g. Ifirn = 35.
    /// </summary>
    public enum GodChoice
    {
        Praios = 22,
        Rondra,
        Efferd,
        Travia,
        Boron,
        Hesinde,
        Firun,
        Tsa,
        Phex,
        Peraine,
        Ingerimm,
        Rahja,
        Swafnir,
        Ifirn
    };

    public enum EVOState { yes, no, check, unknown, NotFound = no, Unknown = unknown };

    /// <summary>
    /// Numbering starts at 1, so default(HealthDisplay), which is 0, is not a named value.
    /// </summary>
    public enum HealthDisplay { textual=1, graphical=2, ingame=3, none=4, Descriptive=textual, Percent=graphical, BAR=graphical, Color=ingame, None=none, OFF=none }

    /// <summary>
    /// any = -1 puts humanoid at 0, so default(NPCType) is humanoid, not any.
    /// </summary>
    public enum NPCType { any = -1, humanoid, animal, undead, demonic, ghostly, Player, None = any }

    public enum TriggerType
    {
        tempel, taverne, heiler, handel_gemischt, handel_waffen, handel_kraeuter, wildnislager,
        herberge, schmied, marktplatz_gemischt, haus, wegweiser, quest, leereshaus, taverneundherberge, lager,
        marktplatz_waffen, marktplatz_kraeuter, hafen, hausberg, stadtgrenze, person, tt_church, tt_spo, tt_sto,
        Temple = tempel, tt_temple = tempel, Tavern = taverne, tt_tavern = taverne, Healer = heiler, tt_healer = heiler,
        TraderMixed = handel_gemischt, tt_trader_general = handel_gemischt, TraderWeapons = handel_waffen, tt_trader_weapons = handel_waffen,
        TraderHerbs = handel_kraeuter, tt_trader_herbs = handel_kraeuter, Hostel = herberge, tt_hostel = herberge, Blacksmith = schmied, tt_blackSmith = schmied,
        MarketMixed = marktplatz_gemischt, MarketWeapons = marktplatz_waffen, hexmarket_w = marktplatz_waffen,
        MarketHerbs = marktplatz_kraeuter, hexmarket_h = marktplatz_kraeuter, Population = haus, tt_simpleHouse = haus, ShopExternal = wegweiser, tt_sryLinkExternal = wegweiser,
        MDHostel = taverneundherberge, tinfo_hostel = taverneundherberge, enterTavern = taverneundherberge, Shelter = lager, tt_portcam = lager,
        Harbor = hafen, tt_seaOutTo = hafen, vesselExit = hafen, TownBoundary = stadtgrenze, tt_landOutTo = stadtgrenze, NPC = person
    }

    public enum ModifierType { skill, weaponskill, spell, attribute, Skill = skill, ZoneSkill = weaponskill, MagicSkill = spell }
}
