/*
 * Exposes an untyped sequence of neighbouring elements for implementing types.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface IHasNeighbours
{
    IEnumerable Neighbours { get; }
}
