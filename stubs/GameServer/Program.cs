// Stands in for the game's server: starts it on 127.0.0.1 and runs until stopped.
namespace GameServer;

public static class Program
{
	public static int Main(string[] args)
	{
		int port = 8765;
		string portText = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
		if (!string.IsNullOrEmpty(portText) && !int.TryParse(portText, out port))
		{
			Console.Error.WriteLine("usage: GameServer [port] [data file]");
			return 2;
		}
		string dataFile = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
		if (string.IsNullOrEmpty(dataFile))
			dataFile = Path.Combine(Path.GetTempPath(), "game-server-data.json");

		using Server server = Server.Start(port, dataFile);
		server.Log = Console.WriteLine;
		Console.WriteLine("Game server stand-in listening on " + server.Url + ", data in " + dataFile);
		ManualResetEventSlim stop = new ManualResetEventSlim();
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
		stop.Wait();
		return 0;
	}
}
