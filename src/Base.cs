using System;
using UnityEngine;

/// <summary>
/// A room base items stand on: the walls, the floor and the roof.
/// </summary>
public class Base : MonoBehaviour
{
    /// <summary>
    /// One bit each, so an item can list several bases in one value.
    /// </summary>
    [Flags]
    public enum BaseType
    {
        FRONTWALL = (1 << 0),
        FLOOR = (1 << 1),
        ROOF = (1 << 2),
        LEFTWALL = (1 << 3),
        RIGHTWALL = (1 << 4)
    }
}
