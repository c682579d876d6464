// Stands in for the game server's database: every player's saved state as JSON objects, in memory and in one JSON file.
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer;

/// <summary>
/// The whole state is one JSON object: "devices" (device id to player id), "players" (player id to
/// that player's sections), and the shared collections (tribes, chats, attacks, replays, donations).
/// It is written to the file after each change and read back at start.
/// </summary>
internal sealed class Store
{
	private static readonly string[] Collections = { "devices", "players", "tribes", "tribechat", "globalchat", "attacks", "replays", "donations" };

	internal readonly string File;
	internal readonly JObject Root;
	internal bool Dirty;

	internal Store(string file)
	{
		File = Path.GetFullPath(file);
		Root = System.IO.File.Exists(File) ? (JObject)Parse(System.IO.File.ReadAllText(File)) : new JObject();
		foreach (string name in Collections)
		{
			if (Root[name] == null)
				Root[name] = name == "globalchat" ? new JArray() : new JObject();
		}
	}

	internal JObject Devices { get { return (JObject)Root["devices"]; } }
	internal JObject Players { get { return (JObject)Root["players"]; } }
	internal JObject Tribes { get { return (JObject)Root["tribes"]; } }
	internal JObject TribeChats { get { return (JObject)Root["tribechat"]; } }
	internal JArray GlobalChat { get { return (JArray)Root["globalchat"]; } }
	internal JObject Attacks { get { return (JObject)Root["attacks"]; } }
	internal JObject Replays { get { return (JObject)Root["replays"]; } }
	internal JObject Donations { get { return (JObject)Root["donations"]; } }

	internal void Save()
	{
		string dir = Path.GetDirectoryName(File);
		if (!string.IsNullOrEmpty(dir))
			Directory.CreateDirectory(dir);
		string temp = File + ".tmp";
		System.IO.File.WriteAllText(temp, Root.ToString(Formatting.Indented));
		System.IO.File.Move(temp, File, true);
		Dirty = false;
	}

	/// <summary>Parses JSON keeping date strings as they are (the client reads them back itself).</summary>
	internal static JToken Parse(string text)
	{
		using JsonTextReader reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None };
		return JToken.ReadFrom(reader);
	}

	/// <summary>A new 24-hex-character id like a database object id: seconds, then random bytes.</summary>
	internal static string NewId()
	{
		uint seconds = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		return seconds.ToString("x8") + Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
	}

	/// <summary>The player's sections, or null when the id is unknown.</summary>
	internal JObject Player(string pid)
	{
		return string.IsNullOrEmpty(pid) ? null : Players[pid] as JObject;
	}

	/// <summary>The stored player record (what /players/&lt;id&gt; loads), or null.</summary>
	internal JObject Record(string pid)
	{
		JObject p = Player(pid);
		return p == null ? null : (JObject)p["record"];
	}

	internal IEnumerable<JObject> Records()
	{
		return Players.Properties().Select(x => (JObject)x.Value["record"]);
	}

	/// <summary>A section of the player holding a list, made when first used.</summary>
	internal static JArray List(JObject player, string name)
	{
		if (player[name] is not JArray list)
		{
			list = new JArray();
			player[name] = list;
		}
		return list;
	}

	/// <summary>A section of the player holding an object, made when first used.</summary>
	internal static JObject Map(JObject player, string name)
	{
		if (player[name] is not JObject map)
		{
			map = new JObject();
			player[name] = map;
		}
		return map;
	}
}
