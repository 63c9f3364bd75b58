/*
 * Serializable ITracking wrapper around one int, built empty or from a given value.
 */
using System;

[Serializable]
public class IntTracking : ITracking
{
    public int value;

    /// <summary>
    /// Leaves value at the int default of 0.
    /// </summary>
    public IntTracking()
    {
    }

    public IntTracking(int v)
    {
        this.value = v;
    }
}
