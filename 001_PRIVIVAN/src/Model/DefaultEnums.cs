/*
 * Holds small model enums for base kinds, battle outcomes, character classes, attack kinds,
 * trigger states and content origins.
 */
namespace PRIVIVAN.Model
{
    /// <summary>
    /// Starts at 1, so magie is 4.
    /// </summary>
    public enum BaseType { waffe = 1, fernwaffe, standard, magie}
    public enum BattleResult { victory, fleeordie }
    /// <summary>
    /// Class values run from gaukler = 10 to waldelf = 21.
    /// </summary>
    public enum CharClass { gaukler = 10, jaeger, krieger, streuner, thorwaler, zwerg, hexer, druide, magier, auelf, firnelf, waldelf }
    public enum cAttackType { melee = 0, ranged, throwing, magic, unarmed }
    public enum TriggerState { active, inactive }
    public enum ContentType { Core, DLC, Usermod } //2019-04-19 Erweiterung für DLC und Usermods
}
