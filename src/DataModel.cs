/*
 * Plain data holders for leaderboard and liked-profile results, with every item list starting
 * empty instead of null.
 */
using System.Collections.Generic;

public class XLeaderboardData
{
    public int count;
    /// <summary>
    /// Stays null until assigned, since the constructor never sets it.
    /// </summary>
    public XLeaderboardItem me;
    public List<XLeaderboardItem> items = new List<XLeaderboardItem>();

    public XLeaderboardData()
    {
    }
}

public class XProfileLikedData
{
    public List<XProfileLikedItem> items = new List<XProfileLikedItem>();

    public XProfileLikedData()
    {
    }
}
