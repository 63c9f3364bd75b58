using System;

/// <summary>
/// Per machine, indexed by material id minus 1: output not yet collected, level and unlock flag.
/// </summary>
[Serializable]
public class MachineStorage
{
    public double[] materials = new double[8];
    public int[] level = new int[8];
    public bool[] unlocked = new bool[8];
}
