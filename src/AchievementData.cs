using System;

/// <summary>
/// id is an AchievementType name; rewarded counts the rewards already claimed.
/// </summary>
[Serializable]
public class AchievementData
{
    public string id = "";
    public double count;
    public int rewarded;
}
