// Analytics and leaderboard, in the game's scene, against the server stand-in on loopback.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test launches the game against the loopback game server. Every read of the server's lists
/// locks the server object, because requests fill those lists while frames run.
/// </summary>
public class NetworkTests
{
	/// <summary>
	/// Loopback port 1 is not the game server's port, so requests sent here fail.
	/// </summary>
	const string Dead = "http://127.0.0.1:1/";

	static List<JsonElement> Events(string param1)
	{
		// Events are picked out by their param1 text, which the tests use as a marker.
		lock (World.Server) return World.Server.Events.Where(e => e.GetProperty("param1").GetString() == param1).ToList();
	}

	static int Installations()
	{
		lock (World.Server) return World.Server.Installations.Count;
	}

	[Fact]
	public void AFirstLaunchRegistersAndTheNextUpdatesWithSignedRequests()
	{
		World.Game();
		// A first launch stores an InstallationGUID and registers the device token read from the
		// token file. It also sends a FirstSession event of type 5.
		Assert.True(World.Until(() => PlayerPrefs.HasKey("InstallationGUID")));
		string guid = PlayerPrefs.GetString("InstallationGUID");
		lock (World.Server) Assert.Equal(File.ReadAllText(World.DeviceTokenFile), World.Server.Installations[guid].deviceToken);
		Assert.True(World.Until(() => Events("FirstSession").Any(e => e.GetProperty("installationGuid").GetString() == guid && e.GetProperty("eventType").GetInt32() == 5), 8));

		int installations = Installations();
		// A second launch on the same device updates the installation with status 200 and sends
		// NextSession, without adding a new installation.
		World.Game(newDevice: false);
		Assert.True(World.Until(() => World.Logged("(UpdateInfo): Status Code:200")));
		Assert.True(World.Until(() => Events("NextSession").Any(e => e.GetProperty("installationGuid").GetString() == guid), 8));
		Assert.Equal(installations, Installations());
	}

	[Fact]
	public void AWrongSignatureIsRefused()
	{
		World.Launch();
		// Launch plus Build, with no frames run, lets the secret be replaced before the first
		// registration is sent. World.Game would run 0.1 seconds first.
		GameScene.Build(World.Address);
		SyranexAPI.Instance.clientSecret = "wrong";
		int installations = Installations();
		Assert.True(World.Until(() => World.Logged("/v3/installations: Status Code:401")));
		Assert.Equal(installations, Installations());
		World.Run(0.5f);
		// A refused request is only logged. No exception follows.
		Assert.False(World.Logged("Exception"));
	}

	[Fact]
	public void AFailedOrOverfullBatchIsCachedAndSentLater()
	{
		World.Game();
		SyranexAPI api = SyranexAPI.Instance;
		Assert.True(World.Until(() => api.Initialized && PlayerPrefs.HasKey("InstallationGUID")));
		string server = api.serverURL, secret = api.clientSecret, cache = Path.Combine(Application.persistentDataPath, "Cache");
		// Ticks counts the "EventBatch Timer" log lines, so the test can wait for the batch timer
		// to fire.
		int Ticks() { lock (Engine.Log) return Engine.Log.Count(l => l == "EventBatch Timer"); }
		int ticks = Ticks();
		api.SendCustomEvent(9, Enumerable.Repeat("sent", 10).ToArray());
		Assert.True(World.Until(() => Ticks() > ticks));
		api.SendCustomEvent(9, Enumerable.Repeat("late", 10).ToArray());
		Assert.True(World.Until(() => Events("late").Count == 1));

		api.serverURL = Dead.TrimEnd('/');
		string[] marked = Enumerable.Repeat("cached", 10).ToArray();
		// MaxEventBatchSize events fill a batch. With the server unreachable, one frame is enough
		// to write it to one cache file and empty the list.
		for (int i = 0; i < api.MaxEventBatchSize; i++) api.SendCustomEvent(9, marked);
		World.Run(World.Step);
		Assert.Single(Directory.GetFiles(cache));
		Assert.Empty(api.EventBatchList);
		api.SendCustomEvent(9, marked);
		// One more event fails on the next timer send and becomes a second cache file.
		Assert.True(World.Until(() => Directory.GetFiles(cache).Length == 2, 8));

		api.serverURL = server;
		api.clientSecret = "wrong";
		// A batch the server refuses for a wrong secret is also cached, as a third file.
		api.SendCustomEvent(9, marked);
		ticks = Ticks();
		Assert.True(World.Until(() => Ticks() > ticks));
		Assert.True(World.Until(() => Directory.GetFiles(cache).Length == 3));

		(api.clientSecret, api.EventBatchSendRate) = (secret, 0);
		api.SendCustomEvent(9, marked);
		int Sent() => Events("cached").Count(e => e.GetProperty("installationGuid").GetString() == PlayerPrefs.GetString("InstallationGUID"));
		Assert.True(World.Until(() => Directory.GetFiles(cache).Length == 0 && api.EventBatchList.Count == 0, 8));
		Assert.False(World.Until(() => Sent() > api.MaxEventBatchSize + 3, 1));
		Assert.Equal(api.MaxEventBatchSize + 3, Sent());
	}

	[Fact]
	public void NoNetworkAndNoDeviceTokenBlocksTheApplication()
	{
		World.Launch();
		GameScene.Build(Dead);
		bool blocked = false;
		// A new device has no token file. With the server unreachable, BlockApplication fires with
		// NetworkUnavailable, and the API and DBConnection both report no network.
		SyranexAPI.Instance.BlockApplication += (sender, e) => blocked = e.AppBlockType == SyranexAPI.AppBlockEventArgs.BlockEventType.NetworkUnavailable;
		Assert.True(World.Until(() => blocked));
		Assert.False(SyranexAPI.Instance.NetworkAvailable);
		Assert.True(World.Until(() => World.Logged("Network available:False")));
		Assert.False(DBConnection.Instance.NetworkAvailable);
	}

	[Fact]
	public void QuittingQueuesTheSessionLength()
	{
		World.Game();
		World.Run(2);
		// Quitting queues a FirstSession event of type 6, whose param2 holds the session length,
		// here 2 to 2.2 seconds.
		Engine.Quit();
		SyranexAPIEvents.AppCustomEvent last = SyranexAPI.Instance.EventBatchList.Last();
		Assert.Equal((6, "FirstSession"), (last.eventType, last.param1));
		Assert.InRange(float.Parse(last.param2), 2f, 2.2f);
	}

	static void Seed(params (long id, string name, int score)[] rows)
	{
		// Clears the leaderboard, then adds each row through AddScoreURL, waiting for each request
		// to finish.
		lock (World.Server) World.Server.Rows.Clear();
		foreach (var row in rows)
		{
			WWW add = new WWW(DBConnection.Instance.AddScoreURL + "id=" + row.id + "&name=" + row.name + "&score=" + row.score);
			Assert.True(World.Until(() => add.isDone));
		}
	}

	/// <summary>Players P100 to P111 with scores 1000 to 12000, and the scene's player (id 1).</summary>
	static void SeedTwelveAndPlayer(int playerScore) =>
		Seed(Enumerable.Range(0, 12).Select(i => ((long)100 + i, "P" + (100 + i), 1000 * (i + 1))).Append((1L, "Player", playerScore)).ToArray());

	/// <summary>
	/// Each row reads as rank, a dot, the name, then the score with a dot as the thousands
	/// separator, as in "1.P111 12.000".
	/// </summary>
	static string[] Shown => LeaderboardUIController.Instance.ListRows.Select(r => r.RankAndNameText.text + " " + r.ScoreText.text).ToArray();

	/// <summary>
	/// Row 0 is the top score, rows 3 to 7 are five around the player, and row 8 is the last. For
	/// example, 6500 has six scores above it, so the player ranks 7th and sits in the middle row,
	/// 5. 11500 ranks 2nd, so the selector is on row 1. 500 ranks 13th, which is the last row, 8.
	/// </summary>
	[Theory]
	[InlineData(6500, "5.P107 8.000|6.P106 7.000|7.Player 6.500|8.P105 6.000|9.P104 5.000", 5, "13.P100 1.000")]
	[InlineData(11500, "4.P109 10.000|5.P108 9.000|6.P107 8.000|7.P106 7.000|8.P105 6.000", 1, "13.P100 1.000")]
	[InlineData(500, "8.P104 5.000|9.P103 4.000|10.P102 3.000|11.P101 2.000|12.P100 1.000", 8, "13.Player 500")]
	public void TheLeaderboardShowsTheTopTheLastAndThePlayersNeighbours(int score, string around, int selectedRow, string last)
	{
		World.Game();
		// The stored score of 1 is lower than UserScore, so GetData must replace row 1 on the
		// server with the local score.
		SeedTwelveAndPlayer(1);
		DBConnection.Instance.UserScore = score;
		DBConnection.Instance.GetData();
		LeaderboardUIController board = LeaderboardUIController.Instance;
		Assert.True(World.Until(() => !board.LoadingCircle.activeSelf));
		lock (World.Server) Assert.Equal(score, World.Server.Rows[1].score);
		Assert.Equal(13, board.RowsTotal);
		Assert.Equal("1.P111 12.000", Shown[0]);
		Assert.Equal(around, string.Join("|", Shown.Skip(3).Take(5)));
		Assert.Equal(last, Shown[8]);
		Assert.True(board.UserSelector.activeSelf && board.ListRows.All(r => r.gameObject.activeSelf) && !board.ErrorText.activeSelf);
		Assert.Equal(board.ListRows[selectedRow].transform.position, board.UserSelector.transform.position);
	}

	[Fact]
	public void ABetterStoredScoreWinsAndAnErrorShowsTheErrorText()
	{
		World.Game();
		SeedTwelveAndPlayer(7500);
		// A stored 7500 beats the local 10, so GetData copies 7500 into UserScore, the "highscore"
		// pref and LastHighscore.
		DBConnection.Instance.UserScore = 10;
		DBConnection.Instance.GetData();
		Assert.True(World.Until(() => !LeaderboardUIController.Instance.LoadingCircle.activeSelf));
		Assert.Equal((7500, 7500, 7500), (DBConnection.Instance.UserScore, PlayerPrefs.GetInt("highscore"), GameController.Instance.LastHighscore));
		lock (World.Server) Assert.Equal(7500, World.Server.Rows[1].score);

		Seed();
		// If either the add or the rank request fails, the error text is shown and the loading
		// circle is hidden.
		DBConnection.Instance.AddScoreURL = Dead + "add?";
		DBConnection.Instance.GetData();
		Assert.True(World.Until(() => LeaderboardUIController.Instance.ErrorText.activeSelf));
		Assert.False(LeaderboardUIController.Instance.LoadingCircle.activeSelf);

		DBConnection.Instance.GetRankByIDURL = Dead + "rank?";
		DBConnection.Instance.GetData();
		Assert.True(World.Until(() => LeaderboardUIController.Instance.ErrorText.activeSelf));
		Assert.False(LeaderboardUIController.Instance.LoadingCircle.activeSelf);
	}

	[Fact]
	public void ANewRecordReachesTheLeaderboardWhenSignedIn()
	{
		World.Game();
		Seed();
		// When signed in and online, a new record of 4200 is sent to the server's row for id 1.
		Facebook.Unity.FB.IsLoggedIn = true;
		Assert.True(World.Until(() => DBConnection.Instance.NetworkAvailable));
		GameController.Instance.GameSessionScore = 4200;
		Assert.True(GameController.Instance.CheckForNewRecord());
		Assert.True(World.Until(() => { lock (World.Server) return World.Server.Rows.TryGetValue(1, out GameServer.Row row) && row.score == 4200; }));
	}
}
