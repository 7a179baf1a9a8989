/*
 * Holds the shared enumerations for travel routes, console log categories, damage and item kinds,
 * deities, three-state checks, health display modes, NPC kinds, location triggers and modifier
 * targets. Several enums give extra names to existing members, so those names compare equal and
 * cannot be told apart at runtime.
 */
namespace PRIVIVAN
{
    public enum LandRouteType { freshwater, seawater, forest, mountain, swamp, road, any, none, WILDERNESS }
    public enum RouteType { land, sea, highsea };

    /// <summary>
    /// Aliases such as Normal, INFO and PartyInfo equal general (0), so a switch cannot list an
    /// alias beside its target, and ToString may return any name sharing the value.
    /// </summary>
    public enum ConsoleLogType {general, damage, magic, effect, xplog, warning, error, skill, Advantage, CritFail, Healing, NPC,
        Normal = general, normal = general, Default = general, INFO = general, UNDISTINGUISHABLE = general, PartyDefault = general, PartyInfo = general,
        Damaging = damage, Magical = magic, Successful = skill, SkillSuccess = skill};

    public enum Damagetype { physical, fire, mental, magical, poison, sickness, ignorers }
    public enum ItemType { General, Weapon, Armor, Equippable, Herb, Potion, Poison, Document, Tool, Ammo, Ingredient, Jewelry}
    
    public enum GodChoice
    {
        /// <summary>
        /// Numbering starts at 22, so Rondra is 23 and Ifirn, the fourteenth member, is 35.
        /// </summary>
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
    /// Values start at 1, so default(HealthDisplay), which is 0, matches no named member.
    /// </summary>
    public enum HealthDisplay { textual=1, graphical=2, ingame=3, none=4, Descriptive=textual, Percent=graphical, BAR=graphical, Color=ingame, None=none, OFF=none }

    public enum NPCType { any = -1, humanoid, animal, undead, demonic, ghostly, Player, None = any }

    public enum TriggerType
    {
        tempel, taverne, heiler, handel_gemischt, handel_waffen, handel_kraeuter, wildnislager,
        herberge, schmied, marktplatz_gemischt, haus, wegweiser, quest, leereshaus, taverneundherberge, lager,
        marktplatz_waffen, marktplatz_kraeuter, hafen, hausberg, stadtgrenze, person, tt_church, tt_spo, tt_sto
    }

    public enum ModifierType { skill, weaponskill, spell, attribute }
}
