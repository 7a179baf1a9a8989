using UnityEngine;

/// <summary>
/// Both methods take and return nothing, so each implementer holds its own save state.
/// </summary>
public interface ISaveLoad
{
    //userdatajson muss gelöscht werden, vor dem Serializen wird es schon leer
    void doSave();
    void doLoad();
}
