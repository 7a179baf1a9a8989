/*
 * Classifies content as a scene or an asset; level, Battle and Other are aliases.
 */
namespace PRIVIVAN.Model {
    public enum AssetType { //2019-04-23 Erweiterung für Strukturmods
        Scene,
        Asset,
        level = Scene, Battle = Scene, Other = Asset
    }
}
