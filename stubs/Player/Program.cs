// Stands in for the Unity player: what it does when the app starts. Starts the server stand-in
// (unless GAME_SERVER_URL names one), loads the "Loader" scene and runs frames until
// Application.Quit or for the seconds given as the first argument.
using System;
using System.Globalization;
using System.IO;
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
		int code = Host.Run(seconds);
		Console.WriteLine(code == 0 ? "Player: time is up, stopping." : "Player: Application.Quit, stopping.");
		if (server != null)
			server.Stop();
		return code;
	}
}
