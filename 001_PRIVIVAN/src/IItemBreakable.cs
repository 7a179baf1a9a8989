using UnityEngine;

/// <summary>
/// There is only a getter, so code holding this interface can read the break value but never change
/// it.
/// </summary>
public interface IItemBreakable
{
    int baseBF { get; } //damit Feuer und Wasser von destructible orten kompatibel bleiben
}
