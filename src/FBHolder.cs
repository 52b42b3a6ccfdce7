using System.Collections;
using UnityEngine;

public class FBHolder : MonoBehaviour
{
	public static FBHolder Instance;

	public bool shouldFireEvent;

	void Awake()
	{
		Instance = this.gameObject.GetComponent<FBHolder>();
	}

	/// <summary>
	/// Checks once that the leaderboard can be reached, which sets DBConnection.NetworkAvailable.
	/// DBConnection sets its Instance in its own Start, so this waits for it.
	/// </summary>
	IEnumerator Start()
	{
		while (DBConnection.Instance == null)
		{
			yield return null;
		}
		yield return StartCoroutine(DBConnection.Instance.GetScoresMaxMin(() => { }));
	}
}
