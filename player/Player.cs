// The start: builds the game's scene and runs it at about 60 frames a second, as the Unity player
// would, until quit. Each line typed on standard input stands for something the player does.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Facebook.Unity;
using UnityEngine;

public static class Player
{
	const string Commands = "commands: F10, F11, F12, K, F5, Space (a key for a frame), fire, release, turn DEG, aim, start, quit";

	public static void Main()
	{
		Engine.Echo = true;
		// Set before the scene is built, so every component's Awake and Start already see a
		// signed-in player.
		FB.IsLoggedIn = true;
		// Any value given here must end in a slash, because GameScene appends the leaderboard
		// paths to it directly.
		GameScene.Build(Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8765/");

		BlockingCollection<string> input = new BlockingCollection<string>();
		// Console.ReadLine blocks, so input is read on its own thread. When input ends, "quit" is
		// queued. IsBackground lets the process exit even while this thread still waits on
		// ReadLine.
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) input.Add(line.Trim());
			input.Add("quit");
		}) { IsBackground = true }.Start();

		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (true)
		{
			double now = clock.Elapsed.TotalSeconds;
			// The time step is capped at 0.1 seconds: after a half-second stall, the next frame
			// sees 0.1 rather than 0.5.
			Engine.Frame((float)Math.Min(now - last, 0.1));
			last = now;
			// All commands queued since the last pass run between frames, in the order they were
			// typed.
			while (input.TryTake(out string command))
			{
				if (command == "quit")
				{
					Engine.Quit();
					return;
				}
				// A failing command is logged and the loop goes on, so one bad command does not
				// stop the game.
				try { Run(command); }
				catch (Exception e) { UnityEngine.Debug.LogException(e); }
			}
			// Sleeps until 1/60 of a second after this frame began. If 5 ms have passed, (0.01667
			// - 0.005) × 1000 truncates to 11 ms; a frame that overran gets 0.
			Thread.Sleep(Math.Max(0, (int)((last + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000)));
		}
	}

	static void Run(string command)
	{
		string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		Transform head = WeaponController.Instance.VrCamTransform;
		if (words.Length == 0) return;
		// Enum.TryParse is case-sensitive and tried first, so any word that names a KeyCode, such
		// as F10 or Space, becomes a key press for one frame.
		if (Enum.TryParse(words[0], out KeyCode key) && key != KeyCode.None) Engine.Press(key);
		else if (command == "fire") Engine.Trigger = true;
		else if (command == "release") Engine.Trigger = false;
		else if (words[0] == "turn" && words.Length == 2 && float.TryParse(words[1], out float degrees)) head.Rotate(0, degrees, 0);
		else if (command == "aim") Aim(head);
		else if (command == "start") UIController.Instance.ChangeUIState(GameController.GameState.Game);
		else Console.WriteLine(Commands);
	}

	/// <summary>Turns the head to the nearest thing that can be shot, else to the nearest ghost.</summary>
	static void Aim(Transform head)
	{
		// Candidates are the enabled colliders tagged "enemy" plus every Monster. Sorting on a
		// bool puts false first, so tagged ones come before the rest, and each group is then
		// sorted by distance. For example, a hand tagged by PrepareToAttack 10 units away wins
		// over an untagged ghost 2 units away.
		Component target = UnityEngine.Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.tag == "enemy").Cast<Component>()
			.Concat(UnityEngine.Object.FindObjectsOfType<Monster>())
			.OrderBy(c => c.tag != "enemy").ThenBy(c => Vector3.Distance(c.transform.position, head.position)).FirstOrDefault();
		if (target == null) Console.WriteLine("aim: no ghost to aim at");
		else head.rotation = Quaternion.LookRotation(target.transform.position - head.position, Vector3.up);
	}
}
