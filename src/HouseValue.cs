/*
 * Serializable ITracking record holding a double value and a level that starts at 1.
 */
using System;

[Serializable]
public class HouseValue: ITracking 
{
    public double value;
    public int level = 1;
}
