using UnityEngine;

/// <summary>
/// The leaderboard panel. ListRows holds nine rows: 0 to 2 the top three, 3 to 7 around the player,
/// 8 the last place.
/// </summary>
public class LeaderboardUIController : MonoBehaviour
{
	public static LeaderboardUIController Instance;

	public GameObject ErrorText;
	public GameObject LoadingCircle;
	public GameObject UserSelector;

	public int RowsTotal;
	public int PlayerRank;
	public LeaderboardItem PlayerItem;

	public LeaderboardRow[] ListRows;

	void Awake()
	{
		Instance = this.gameObject.GetComponent<LeaderboardUIController>();
	}

	public void SetRows(bool active)
	{
		for (int i = 0; i < ListRows.Length; i++)
		{
			ListRows[i].gameObject.SetActive(active);
		}
	}

	/// <summary>
	/// Puts the selector on the row that shows the user, or hides it when no row does.
	/// </summary>
	public void SelectUser(long id)
	{
		UserSelector.SetActive(false);
		for (int i = 0; i < ListRows.Length; i++)
		{
			if (ListRows[i].ID == id)
			{
				UserSelector.transform.position = ListRows[i].transform.position;
				UserSelector.SetActive(true);
				return;
			}
		}
	}
}
