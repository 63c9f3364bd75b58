/// <summary>
/// What the game server answers: error and message, and the data asked for (for example an
/// XLeaderboardData).
/// </summary>
public class XClientResponse
{
    public bool error;
    public string message;
    public object data;
}
