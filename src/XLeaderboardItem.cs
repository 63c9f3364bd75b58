/// <summary>
/// Plain holder of a leaderboard id, a rank and a score.
/// </summary>
public class XLeaderboardItem
{
    public string leaderboardid;
    public int rank;
    public double score;
}
