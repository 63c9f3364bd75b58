using System;

/// <summary>
/// An owned or running booster. id is like "Booster_1.1"; timeRemaining is the end date of a
/// running one.
/// </summary>
[Serializable]
public class BoosterData
{
    public string id = "";
    public int x;
    public bool directUse;
    public string timeRemaining = "";
    public double dRemainingSeconds;
    public int type;
}
