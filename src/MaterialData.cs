using System;

/// <summary>
/// Collected materials, one slot per material id minus 1.
/// </summary>
[Serializable]
public class MaterialData : ITracking
{
    public double[] materials = new double[8];
}
