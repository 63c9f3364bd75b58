using UnityEngine;

/// <summary>
/// Marks the outline copy of a dragged item's sprite; the outline itself is drawn by its material.
/// </summary>
public class SpriteOutliner : MonoBehaviour
{
}
