namespace PRIVIVAN.Model
{
    /// <summary>
    /// What the party leaves behind in a place: the minimap's fog of war (KGF save string and the
    /// grid size it was made for) and the scripts' special states.
    /// </summary>
    public class LocationDataState
    {
        public string fowData = "";
        public Point fowSize = new Point(0, 0);
        public SerializableStringDictionary<string> specialstate = new SerializableStringDictionary<string>();
    }

    /// <summary>
    /// bldstate is keyed by building id, e.g. "hostel_3".
    /// </summary>
    public class TownState : LocationDataState
    {
        public SerializableStringDictionary<BuildingState> bldstate = new SerializableStringDictionary<BuildingState>();
    }

    /// <summary>
    /// Keys are "floor_id", e.g. "0_door3"; itemset is the dungeon's copy of its item sets.
    /// </summary>
    public class DungeonState : LocationDataState
    {
        public SerializableStringDictionary<TriggerState> trigger = new SerializableStringDictionary<TriggerState>();
        public SerializableStringDictionary<LockableState> door = new SerializableStringDictionary<LockableState>();
        public SerializableStringDictionary<LockableState> chest = new SerializableStringDictionary<LockableState>();
        public SerializableStringDictionary<ItemSet> itemset = new SerializableStringDictionary<ItemSet>();
    }

    public class MapState : LocationDataState
    {
    }
}
