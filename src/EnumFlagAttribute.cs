using UnityEngine;

/// <summary>
/// Shows a [Flags] enum field as a mask in the inspector; it changes nothing at runtime.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute
{
}
