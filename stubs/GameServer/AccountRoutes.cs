// Stands in for the game's server: sign-in, dataset, settings and the player record.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	private void AddAccountRoutes()
	{
		On("POST", "/auth", Auth);
		On("GET", "/dataset", c => dataset);
		On("GET", "/misc", c => new JObject { ["key"] = c.Arg(0), ["value"] = GameParameters()[c.Arg(0)] ?? JValue.CreateNull() });
		On("POST", "/reset", Reset);
		On("POST", "/savestate", c => null);
		On("POST", "/players", CreatePlayerCall);
		On("GET", "/players", c => store.Record(c.Arg(0)) ?? Error("no such player"));
		On("GET", "/playerinfo", c => PublicProfile(c.Arg(0)) ?? Error("no such player"));
		On("POST", "/playeridentity", c => NameCheck(c, true));
		On("POST", "/check_name", c => NameCheck(c, false));
		On("GET", "/immunity_cooldown", c => Map(c.Arg(0), "immunity_cooldown"));
		On("POST", "/activate_shield", ActivateShield);
		On("POST", "/activate_pvp", ActivatePvp);
		On("GET", "/messages", NextMessage);
		On("GET", "/playeractive", c => new JObject { ["active"] = IsActive(store.Record(c.Arg(0))) });
		On("GET", "/friendsAndTribeCount", FriendsAndTribeCount);
		On("POST", "/events", c => null);
	}

	/// <summary>Finds or makes the player of the device id (form "d", else the Basic authorization).</summary>
	private object Auth(Call call)
	{
		// The device id comes in "d"; the Basic authorization, when sent, must carry the same id
		// signed as md5("rog" + id + id).
		string device = call.F("d");
		if (call.Headers.TryGetValue("Authorization", out string auth) && auth.StartsWith("Basic "))
		{
			string[] pair = System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(auth.Substring(6))).Split(':');
			if (pair.Length != 2 || pair[1] != Md5("rog" + pair[0] + pair[0]) || (device.Length > 0 && device != pair[0]))
				return Error("bad signature");
			device = pair[0];
		}
		if (device.Length == 0)
			return Error("no device id");

		string pid = (string)store.Devices[device];
		if (store.Player(pid) == null)
		{
			pid = CreatePlayer(call.F("v"));
			store.Devices[device] = pid;
		}
		JObject record = store.Record(pid);
		record["last_login"] = Now();
		record["last_seen"] = Now();
		call.NewToken = Store.NewId();
		sessions[call.NewToken] = pid;
		record["_session_count"] = ((int?)record["_session_count"] ?? 0) + 1;
		store.Dirty = true;
		return new JObject
		{
			["playerId"] = pid,
			["support_id"] = record["support_id"],
			["app_parameters"] = parameters["app_parameters"].DeepClone(),
			["game_parameters"] = GameParameters(),
			["srvclk"] = Now(),
		};
	}

	/// <summary>The shipped game parameters plus the computed league week.</summary>
	private JObject GameParameters()
	{
		JObject result = (JObject)parameters["game_parameters"].DeepClone();
		DateTime start = LeagueWeekStart(DateTime.UtcNow);
		result["BRAWL_NEXT_START_DATE"] = Date(start);
		result["BRAWL_NEXT_END_DATE"] = Date(start.AddDays(7).AddHours(-1));
		return result;
	}

	/// <summary>League weeks run from Monday 00:00 UTC.</summary>
	internal static DateTime LeagueWeekStart(DateTime utc)
	{
		int sinceMonday = ((int)utc.DayOfWeek + 6) % 7;
		return utc.Date.AddDays(-sinceMonday);
	}

	private object CreatePlayerCall(Call call)
	{
		if (call.Args.Length > 0)
			return SavePlayer(call);
		return new JObject { ["playerid"] = CreatePlayer((string)call.D("version")) };
	}

	/// <summary>A new player: level 1, the starting purse, no buildings (the client places the defaults).</summary>
	private string CreatePlayer(string version)
	{
		string pid = Store.NewId();
		JObject record = new JObject
		{
			["version"] = 8,
			["playerid"] = pid,
			["_id"] = pid,
			["client_version"] = version ?? "",
			["name"] = "",
			["gold"] = 1000,
			["rum"] = 1000,
			["skulls"] = 100,
			["pearls"] = 0,
			["xplevel"] = 1,
			["xp"] = 0,
			["mansionlevel"] = 1,
			["walllevel"] = 1,
			["notoriety"] = 0,
			["tribe"] = "",
			["created"] = Now(),
			["support_id"] = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant(),
			["_session_count"] = 0,
		};
		store.Players[pid] = new JObject { ["record"] = record };
		store.Dirty = true;
		return pid;
	}

	/// <summary>Merges the saved fields into the record; the server's own fields stay.</summary>
	private object SavePlayer(Call call)
	{
		string pid = call.Arg(0);
		JObject record = store.Record(pid);
		if (record == null)
			return Error("no such player");
		if (call.Data is JObject data)
		{
			foreach (JProperty field in data.Properties())
			{
				if (field.Name != "playerid" && field.Name != "_id" && field.Name != "notoriety" && !field.Name.StartsWith("brawl_"))
					record[field.Name] = field.Value.DeepClone();
			}
		}
		return null;
	}

	private object Reset(Call call)
	{
		string pid = call.Arg(0);
		JObject player = store.Player(pid);
		if (player == null)
			return Error("no such player");
		JObject record = (JObject)player["record"];
		store.Players.Remove(pid);
		string device = store.Devices.Properties().Where(x => (string)x.Value == pid).Select(x => x.Name).FirstOrDefault() ?? call.F("d");
		string fresh = CreatePlayer((string)record["client_version"]);
		if (device.Length > 0)
			store.Devices[device] = fresh;
		return null;
	}

	/// <summary>What others see of a player.</summary>
	private JObject PublicProfile(string pid)
	{
		JObject player = store.Player(pid);
		if (player == null)
			return null;
		JObject record = (JObject)player["record"];
		JObject leaders = player["leaders"] as JObject;
		string leader = leaders == null ? "" : (string)leaders["selected_leader"] ?? "";
		int leaderLevel = 1;
		if (leaders != null && leaders["leaders"] is JArray list)
		{
			JToken selected = list.FirstOrDefault(l => (string)l["leader"] == leader);
			if (selected != null)
				leaderLevel = (int?)selected["xplevel"] ?? 1;
		}
		return new JObject
		{
			["_id"] = pid,
			["playerid"] = pid,
			["name"] = record["name"],
			["xplevel"] = record["xplevel"],
			["notoriety"] = record["notoriety"] ?? 0,
			["faction"] = record["faction"] ?? "HUMANS",
			["tribe"] = record["tribe"] ?? "",
			["leader"] = leader,
			["leader_xplevel"] = leaderLevel,
			["country_buff"] = record["country_buff"] ?? "NONE",
			["facebook_id"] = record["facebook_id"] ?? "",
			["active"] = IsActive(record),
			["friend_type"] = 0,
		};
	}

	/// <summary>A player counts as online while his client has called within OnlineSeconds.</summary>
	private bool IsActive(JObject record)
	{
		if (record == null || record["last_seen"] == null)
			return false;
		return DateTime.UtcNow - ParseDate((string)record["last_seen"]) < TimeSpan.FromSeconds(OnlineSeconds);
	}

	/// <summary>A name is free when it is not empty and no other player has it (any case).</summary>
	private object NameCheck(Call call, bool take)
	{
		string pid = call.Arg(0);
		string name = ((string)call.D("name") ?? "").Trim();
		bool taken = store.Players.Properties().Any(p => p.Name != pid && string.Equals((string)p.Value["record"]["name"], name, StringComparison.OrdinalIgnoreCase));
		bool available = name.Length > 0 && !taken;
		if (available && take && store.Record(pid) != null)
			store.Record(pid)["name"] = name;
		string suggestion = name;
		for (int i = 1; taken && i < 1000; i++)
		{
			suggestion = name + i;
			string s = suggestion;
			if (!store.Records().Any(r => string.Equals((string)r["name"], s, StringComparison.OrdinalIgnoreCase)))
				break;
		}
		return new JObject { ["available"] = available, ["name"] = name, ["name_suggestion"] = suggestion };
	}

	/// <summary>A shield of 1, 2 or 7 days starts (or extends one running); that length then waits until it ends.</summary>
	private object ActivateShield(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		int days;
		if (record == null || !int.TryParse(call.F("days"), out days) || (days != 1 && days != 2 && days != 7))
			return new JObject { ["valid"] = false };
		JObject cooldowns = Map(call.Arg(0), "immunity_cooldown");
		DateTime now = DateTime.UtcNow;
		if (cooldowns[days.ToString()] != null && ParseDate((string)cooldowns[days.ToString()]) > now)
			return new JObject { ["valid"] = false, ["cooldowns"] = cooldowns.DeepClone() };
		DateTime from = record["shield"] != null ? ParseDate((string)record["shield"]) : now;
		if (from < now)
			from = now;
		string end = Date(from.AddDays(days));
		record["shield"] = end;
		cooldowns[days.ToString()] = end;
		return new JObject { ["valid"] = true, ["endTime"] = end, ["cooldowns"] = cooldowns.DeepClone() };
	}

	/// <summary>Going online for battles ends the shield.</summary>
	private object ActivatePvp(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		if (record == null)
			return Error("no such player");
		record.Remove("shield");
		return new JObject { ["notoriety"] = record["notoriety"] ?? 0 };
	}

	/// <summary>The oldest message waiting in the player's inbox (taken out), or null.</summary>
	private object NextMessage(Call call)
	{
		JArray inbox = List(call.Arg(0), "inbox");
		if (inbox.Count == 0)
			return new JObject { ["message"] = JValue.CreateNull() };
		JToken first = inbox[0];
		first.Remove();
		store.Dirty = true;
		return new JObject { ["message"] = first };
	}

	private object FriendsAndTribeCount(Call call)
	{
		JObject player = store.Player(call.Arg(0));
		if (player == null)
			return Error("no such player");
		string tid = (string)player["record"]["tribe"] ?? "";
		JObject tribe = tid.Length > 0 ? store.Tribes[tid] as JObject : null;
		int members = tribe == null ? 0 : ((JArray)tribe["members"]).Count;
		return new JObject { ["friends"] = Store.List(player, "friends").Count, ["tribeMembers"] = members };
	}

	/// <summary>An object section of the player (empty for an unknown player).</summary>
	private JObject Map(string pid, string name)
	{
		JObject player = store.Player(pid);
		return player == null ? new JObject() : Store.Map(player, name);
	}

	private JArray List(string pid, string name)
	{
		JObject player = store.Player(pid);
		return player == null ? new JArray() : Store.List(player, name);
	}

	internal static DateTime ParseDate(string s)
	{
		DateTime d;
		if (DateTime.TryParseExact(s, "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture,
			System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out d))
			return d;
		return DateTime.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out d) ? d : DateTime.MinValue;
	}
}
