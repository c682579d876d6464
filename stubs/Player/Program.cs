// Stands in for the Unity player: what it does when the app starts. Starts the server stand-in
// (unless GAME_SERVER_URL names one), loads the "Loader" scene and runs frames until
// Application.Quit or for the seconds given as the first argument. The lines typed on its standard
// input are the player's taps (see Taps.Command).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 0f;
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		GameServer.Server server = null;
		if (string.IsNullOrEmpty(url))
		{
			string data = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
			if (string.IsNullOrEmpty(data))
				data = Path.Combine(Path.GetTempPath(), "gameserver-player.json");
			server = GameServer.Server.Start(0, data);
			url = server.Url;
		}
		Scenes.Register(url);
		Host.LoadFirstScene("Loader");
		ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
		Thread console = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null)
				typed.Enqueue(line);
		});
		console.IsBackground = true;
		console.Start();
		int code = Host.Run(seconds, () =>
		{
			string line;
			while (typed.TryDequeue(out line))
				Taps.Command(line);
		});
		Console.WriteLine(code == 0 ? "Player: time is up, stopping." : "Player: Application.Quit, stopping.");
		if (server != null)
			server.Stop();
		return code;
	}
}
