// Test helpers: a server stand-in on loopback for the whole run, a fresh launch of the game (new
// PlayerPrefs folder, new clock) and frames run with a fixed deltaTime.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
	public const float Step = 1f / 60f;
	public const string DeviceTokenFile = "/storage/emulated/0/testfolder/dtoken.txt";
	static GameServer server;
	static string address;

	public static string Address
	{
		get
		{
			if (address != null) return address;
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			server = new GameServer(address, GameScene.ClientId, GameScene.ClientSecret, TextWriter.Null);
			server.Start();
			return address;
		}
	}

	public static GameServer Server => Address != null ? server : null;

	/// <summary>Forgets the running game; a new folder means a first launch on this device.</summary>
	public static void Launch(bool newDevice = true, int seed = 1)
	{
		Engine.Reset();
		UnityEngine.Random.InitState(seed);
		Facebook.Unity.FB.IsLoggedIn = false;
		if (newDevice)
		{
			Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ghost-tests", Guid.NewGuid().ToString());
			if (File.Exists(DeviceTokenFile)) File.Delete(DeviceTokenFile);
		}
	}

	/// <summary>A new launch of the game's scene as the player builds it.</summary>
	public static void Game(bool newDevice = true, int seed = 1)
	{
		Launch(newDevice, seed);
		GameScene.Build(Address);
		Run(0.1f);
	}

	public static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += Step) Engine.Frame(Step);
	}

	/// <summary>Runs frames until the condition holds; after each frame, waits for the answers to the requests it sent.</summary>
	public static bool Until(Func<bool> condition, float maxSeconds = 10f)
	{
		for (float t = 0; t < maxSeconds; t += Step)
		{
			if (condition()) return true;
			Engine.Frame(Step);
			SpinWait.SpinUntil(() => BestHTTP.HTTPRequest.Pending + WWW.Pending == 0, 2000);
		}
		return condition();
	}

	public static bool Logged(string text) => Engine.Log.ToArray().Any(l => l.Contains(text));

	public static void Aim(Component target)
	{
		Transform head = WeaponController.Instance.VrCamTransform;
		head.rotation = Quaternion.LookRotation(target.transform.position - head.position, Vector3.up);
	}
}
