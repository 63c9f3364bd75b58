/*
 * Wraps one double value as a serializable ITracking object.
 */
using System;

[Serializable]
public class DoubleTracking : ITracking
{
    public double value;
}
