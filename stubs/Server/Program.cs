// Starts the stand-in for the game's servers (GameServer.cs) until it is stopped. The address comes
// from GAME_SERVER, by default http://127.0.0.1:8765/; the client's id and secret are the scene's.
using System;
using System.Threading;

public static class Program
{
	public const string DefaultAddress = "http://127.0.0.1:8765/";
	public const string ClientId = "ghost-shooter";
	public const string ClientSecret = "local-secret";

	public static void Main()
	{
		string address = Environment.GetEnvironmentVariable("GAME_SERVER") ?? DefaultAddress;
		using GameServer server = new GameServer(address, ClientId, ClientSecret, Console.Out);
		server.Start();
		Console.WriteLine("server: listening on " + address);
		Thread.Sleep(Timeout.Infinite);
	}
}
