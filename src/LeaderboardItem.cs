/// <summary>
/// One leaderboard entry as the server gives it.
/// </summary>
public class LeaderboardItem
{
	public long ID;
	public string Name;
	public int Score;
}
