using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the leaderboard panel and the ID of the player shown in it.
/// </summary>
public class LeaderboardRow : MonoBehaviour
{
	public Text RankAndNameText;
	public Text ScoreText;
	public long ID;
}
