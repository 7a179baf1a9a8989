/*
 * Abstract base for dungeon doors that holds ids, type, open flag and lock states; subclasses set
 * a state either at once or with animation.
 */
using PRIVIVAN.Model;

public abstract class Door : DungeonInteractionObject {
    public int doorid;
    public string type;
    public int legacyid, legacydata;
    public bool open;
    public SerializableStringDictionary<LockableState> dds;
    public abstract void forceDoorState(LockableState which);

    public abstract void setDoorState(LockableState which, bool wasmagical=false);
}
