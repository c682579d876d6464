// Stands in for the game's server: battles, replays and the weekly leagues.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	// Players in one league group, how many go up and down each week, and the skulls by final place.
	private const int LeagueGroupSize = 20;
	private const int LeaguePromoted = 3;
	private const int LeagueDemoted = 3;
	private const int LeagueTopLevel = 4;
	private static readonly int[] LeagueRewards = { 50, 30, 20, 10, 10 };

	private void AddBattleRoutes()
	{
		On("GET", "/target", c => Target(c.Arg(0), null));
		On("POST", "/beginattack", BeginAttack);
		On("GET", "/availableloot", c => AvailableLoot(c.Q("attacker"), c.Q("defender")));
		On("GET", "/available_glory", c => new JObject { ["values"] = new JArray(Glory(c.Arg(0), c.Arg(1)).Cast<object>().ToArray()) });
		On("POST", "/notoriety", Notoriety);
		On("POST", "/attack", AddAttack);
		On("POST", "/attachreplay", AttachReplay);
		On("POST", "/afterattack", AfterAttack);
		On("GET", "/attack", Attacks);
		On("GET", "/replayid", c => new JObject { ["replayId"] = store.Attacks[c.Arg(0)]?["replayId"] ?? "" });
		On("POST", "/replay", SaveReplay);
		On("GET", "/replaydata", c => store.Replays[c.Arg(0)]?.DeepClone() ?? Error("no such replay"));
		On("GET", "/add_to_league", AddToLeague);
		On("POST", "/brawl_points", BrawlPoints);
		On("GET", "/player_league_info", c => LeagueInfo(store.Record(c.Arg(0))) ?? Error("no such player"));
		On("GET", "/my_league", c => MyLeague(c.Arg(0), c.Arg(1)));
		On("GET", "/league_top", c => new JObject { ["players"] = new JArray(LeaguePlayers(int.TryParse(c.Arg(0), out int l) ? l : 0, null).Take(100)) });
		On("GET", "/random_league_target", c => Target(c.Arg(0), int.TryParse(c.Arg(1), out int l) ? l : (int?)null));
		On("GET", "/collect_league_skulls", CollectLeagueSkulls);
	}

	private static bool HasShield(JObject record)
	{
		return record["shield"] != null && ParseDate((string)record["shield"]) > DateTime.UtcNow;
	}

	/// <summary>
	/// A random other player to attack: one with a base, no shield and not online, nearest in
	/// level first; in a league only players of that league level.
	/// </summary>
	private object Target(string pid, int? leagueLevel)
	{
		JObject me = store.Record(pid);
		if (me == null)
			return Error("no such player");
		int level = (int?)me["xplevel"] ?? 1;
		List<JObject> candidates = store.Players.Properties()
			.Where(p => p.Name != pid && p.Value["buildings"] is JObject b && b.Count > 0)
			.Select(p => (JObject)p.Value["record"])
			.Where(r => !HasShield(r) && !IsActive(r))
			.Where(r => leagueLevel == null || (int?)r["brawl_lvl"] == leagueLevel)
			.ToList();
		if (candidates.Count == 0)
			return new JObject();
		int nearest = candidates.Min(r => Math.Abs(((int?)r["xplevel"] ?? 1) - level));
		List<JObject> best = candidates.Where(r => Math.Abs(((int?)r["xplevel"] ?? 1) - level) <= nearest + 1).ToList();
		JObject target = best[Random.Shared.Next(best.Count)];
		return new JObject { ["target"] = target["playerid"], ["name"] = target["name"] ?? "" };
	}

	/// <summary>1 to start (the attacker's shield ends); -3 the target has a shield; -4 the target is online; 0 a bad key or target.</summary>
	private object BeginAttack(Call call)
	{
		string pid = call.Arg(0);
		string target = (string)call.D("target") ?? "";
		JObject record = store.Record(target);
		if (store.Record(pid) == null || record == null || target == pid)
			return new JObject { ["result"] = 0 };
		if ((string)call.D("key") != Md5(pid + "vs" + target))
			return new JObject { ["result"] = 0 };
		if (HasShield(record))
			return new JObject { ["result"] = -3 };
		if (IsActive(record))
			return new JObject { ["result"] = -4 };
		// Attacking ends the attacker's own shield.
		store.Record(pid).Remove("shield");
		return new JObject { ["result"] = 1 };
	}

	internal static string Md5(string text)
	{
		return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
	}

	/// <summary>
	/// What a raid can take, counted as the raid counts it from what the defender's buildings hold: all
	/// of the mansion's, the storages' share and the producers' share of what they hold uncollected,
	/// less against a base whose mansion is lower than the attacker's.
	/// </summary>
	private object AvailableLoot(string attacker, string defender)
	{
		JObject a = store.Player(attacker);
		JObject d = store.Player(defender);
		if (a == null || d == null)
			return new JObject { ["gold"] = 0, ["rum"] = 0, ["notoriety"] = 0 };
		List<(JObject building, int gold, int rum)> shares = LootShares(a, d);
		return new JObject { ["gold"] = shares.Sum(s => s.gold), ["rum"] = shares.Sum(s => s.rum), ["notoriety"] = Glory(attacker, defender)[3] };
	}

	// Each of the defender's buildings with the gold and rum a raid by the attacker can take of it.
	private List<(JObject building, int gold, int rum)> LootShares(JObject a, JObject d)
	{
		JObject game = (JObject)parameters["game_parameters"];
		int defenderMansion = MansionLevel(d);
		int diff = MansionLevel(a) - defenderMansion;
		string penalty = diff == 0 ? "LOOT_PENALTY_STANDARD" : diff > 0 ? "LOOT_PENALTY_" + Math.Min(diff, 4) + "LOWER" : "LOOT_PENALTY_" + Math.Min(-diff, 4) + "HIGHER";
		string storage = defenderMansion < 6 ? "STORAGE_MULTIPLIER_BELOW6" : "STORAGE_MULTIPLIER_" + Math.Min(defenderMansion, 10);
		List<(JObject building, int gold, int rum)> shares = new List<(JObject building, int gold, int rum)>();
		foreach (JObject building in Buildings(d))
		{
			string type = ((string)building["building"] ?? "").Replace("_ALIEN", "");
			bool producer = type == "RAID_CAMP" || type == "DISTILLERY";
			double share = type == "MANSION" ? 1.0 : producer ? (double?)game["PRODUCTION_MULTIPLIER"] ?? 1.0
				: type == "GOLD_STORAGE" || type == "RUM_STORAGE" ? (double?)game[storage] ?? 1.0 : 0.0;
			share *= (double?)game[penalty] ?? 1.0;
			// A producer's uncollected yield (gold at the raid camp, rum at the distillery), up to its room.
			double uncollected = producer ? Math.Min((double?)building["item_amount"] ?? 0, (double?)building["item_storage_space"] ?? 0) : 0;
			shares.Add((building, Loot(((double?)building["goldamount"] ?? 0) + (type == "RAID_CAMP" ? uncollected : 0), share),
				Loot(((double?)building["rumamount"] ?? 0) + (type == "DISTILLERY" ? uncollected : 0), share)));
		}
		return shares;
	}

	// Takes what a raid carried off from the defender's buildings, each giving in proportion to its
	// share: from what it stores, then from a producer's uncollected yield.
	private static void TakeLoot(List<(JObject building, int gold, int rum)> shares, Func<(JObject building, int gold, int rum), int> share, int carried, string field)
	{
		int total = shares.Sum(share);
		int taken = Math.Clamp(carried, 0, total);
		int left = taken;
		foreach ((JObject building, int gold, int rum) s in shares)
		{
			int part = Math.Min(left, (int)Math.Ceiling((double)taken * share(s) / Math.Max(1, total)));
			int stored = Math.Min(part, (int?)s.building[field] ?? 0);
			s.building[field] = ((int?)s.building[field] ?? 0) - stored;
			if (part > stored)
				s.building["item_amount"] = ((double?)s.building["item_amount"] ?? 0) - (part - stored);
			left -= part;
		}
	}

	private static IEnumerable<JObject> Buildings(JObject player)
	{
		return (player["buildings"] as JObject ?? new JObject()).Properties().Select(p => p.Value).OfType<JObject>();
	}

	private static int MansionLevel(JObject player)
	{
		return Buildings(player).Where(b => ((string)b["building"] ?? "").StartsWith("MANSION")).Select(b => (int?)b["level"] ?? 1).DefaultIfEmpty(1).Max();
	}

	// A building's share of what it holds, rounded up but never more than it holds.
	private static int Loot(double held, double share)
	{
		return Math.Clamp((int)Math.Ceiling(held * share), 0, (int)held);
	}

	/// <summary>
	/// Notoriety for a loss and for one, two and three stars: a three-star win is worth 20, more
	/// against a stronger defender; a loss costs half of that.
	/// </summary>
	private int[] Glory(string attacker, string defender)
	{
		int a = (int?)store.Record(attacker)?["notoriety"] ?? 0;
		int d = (int?)store.Record(defender)?["notoriety"] ?? 0;
		int full = Math.Clamp(20 + (d - a) / 20, 1, 40);
		return new[] { -full / 2, full / 3, 2 * full / 3, full };
	}

	/// <summary>Applies a raid's result to both players' notoriety; three stars also give a skull.</summary>
	private object Notoriety(Call call)
	{
		string attacker = (string)call.D("attacker") ?? "";
		string defender = (string)call.D("defender") ?? "";
		JObject a = store.Record(attacker);
		JObject d = store.Record(defender);
		if (a == null || d == null || attacker == defender)
			return Error("no such players");
		int stars = Math.Clamp((int?)call.D("stars") ?? 0, 0, 3);
		int gained = Glory(attacker, defender)[stars];
		int before = (int?)a["notoriety"] ?? 0;
		int after = Math.Max(0, before + gained);
		a["notoriety"] = after;
		d["notoriety"] = Math.Max(0, ((int?)d["notoriety"] ?? 0) - Math.Max(0, gained));
		return new JObject { ["notoriety"] = after, ["notoriety_gained"] = after - before, ["skull_reward"] = stars == 3 ? 1 : 0 };
	}

	/// <summary>Keeps a raid for the defender's battle log and welcome screen.</summary>
	private object AddAttack(Call call)
	{
		if (call.Data is not JObject attack)
			return Error("no attack data");
		JObject a = store.Record((string)attack["attacker"]);
		JObject d = store.Record((string)attack["defender"]);
		if (a == null || d == null)
			return Error("no such players");
		string id = Store.NewId();
		attack["_id"] = id;
		attack["attackername"] = a["name"] ?? "";
		attack["attackerlevel"] = a["xplevel"] ?? 1;
		attack["created"] = Now();
		attack["seen"] = false;
		store.Attacks[id] = attack;
		a["pvp_battle_count"] = ((int?)a["pvp_battle_count"] ?? 0) + 1;
		d["defences_total"] = ((int?)d["defences_total"] ?? 0) + 1;
		int stars = (int?)attack["stars"] ?? 0;
		a["failed_attacks_in_row"] = stars > 0 ? 0 : ((int?)a["failed_attacks_in_row"] ?? 0) + 1;
		d["failed_defences_in_row"] = stars > 0 ? ((int?)d["failed_defences_in_row"] ?? 0) + 1 : 0;
		return new JObject { ["insertId"] = id };
	}

	private object AttachReplay(Call call)
	{
		if (store.Attacks[(string)call.D("attackId") ?? ""] is not JObject attack || (string)attack["attacker"] != call.Arg(0))
			return Error("no such attack");
		attack["replayId"] = call.D("replayId");
		return null;
	}

	/// <summary>The defender's buildings lose what was carried off and, after a win, he gets a day's shield.</summary>
	private object AfterAttack(Call call)
	{
		string pid = call.Arg(0);
		string defender = (string)call.D("defender") ?? "";
		JObject d = store.Record(defender);
		int rum = (int?)call.D("rm") ?? 0;
		int gold = (int?)call.D("go") ?? 0;
		int shield = (int?)call.D("sh") ?? 0;
		if (d == null || (string)call.D("key") != Md5(pid + "vs" + defender + rum + gold + shield))
			return Error("bad attack result");
		if (store.Player(pid) is JObject attacker)
		{
			List<(JObject building, int gold, int rum)> shares = LootShares(attacker, store.Player(defender));
			TakeLoot(shares, s => s.gold, gold, "goldamount");
			TakeLoot(shares, s => s.rum, rum, "rumamount");
		}
		if (shield > 0 && !HasShield(d))
			d["shield"] = Date(DateTime.UtcNow.AddDays(shield));
		return null;
	}

	/// <summary>/attack/&lt;pid&gt;: raids on the player not shown yet (then marked shown); /attack/&lt;pid&gt;/all: every raid on the player.</summary>
	private object Attacks(Call call)
	{
		bool all = call.Arg(1) == "all";
		List<JObject> list = store.Attacks.Properties().Select(p => (JObject)p.Value)
			.Where(x => (string)x["defender"] == call.Arg(0) && (all || !(bool)x["seen"]))
			.OrderByDescending(x => (string)x["created"]).ToList();
		JArray result = new JArray(list.Select(x => { JObject copy = (JObject)x.DeepClone(); copy.Remove("seen"); return copy; }));
		if (!all)
		{
			foreach (JObject x in list)
				x["seen"] = true;
			store.Dirty |= list.Count > 0;
		}
		return new JObject { ["attacks"] = result };
	}

	private object SaveReplay(Call call)
	{
		if (call.Data is not JObject replay || store.Player(call.Arg(0)) == null)
			return Error("no replay");
		string id = Store.NewId();
		replay["_id"] = id;
		store.Replays[id] = replay;
		if (store.Attacks[(string)replay["AttackId"] ?? ""] is JObject attack)
			attack["replayId"] = id;
		return new JObject { ["insertId"] = id };
	}

	/// <summary>Puts a player without a league into the lowest league, in the first group with room.</summary>
	private object AddToLeague(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		if (record == null)
			return Error("no such player");
		if (record["brawl_lvl"] == null)
		{
			int nr = 0;
			while (store.Records().Count(r => (int?)r["brawl_lvl"] == 0 && (int?)r["brawl_nr"] == nr) >= LeagueGroupSize)
				nr++;
			record["brawl_lvl"] = 0;
			record["brawl_nr"] = nr;
			record["brawl_pts"] = 0;
			record["brawl_week"] = Date(LeagueWeekStart(DateTime.UtcNow));
			store.Dirty = true;
		}
		return new JObject { ["brawl_lvl"] = record["brawl_lvl"], ["brawl_nr"] = record["brawl_nr"] };
	}

	private object BrawlPoints(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		if (record == null || record["brawl_lvl"] == null)
			return Error("not in a league");
		record["brawl_pts"] = ((int?)record["brawl_pts"] ?? 0) + Math.Max(0, (int?)call.D("brawl_pts") ?? 0);
		return null;
	}

	private static JObject LeagueInfo(JObject record)
	{
		if (record == null)
			return null;
		JObject info = new JObject();
		foreach (string key in new[] { "brawl_lvl", "brawl_nr", "brawl_skull", "brawl_prevLVL", "brawl_prevPOS", "brawl_pts" })
		{
			if (record[key] != null)
				info[key] = record[key];
		}
		return info;
	}

	/// <summary>The players of a league level (one group when nr is given), best first.</summary>
	private IEnumerable<JObject> LeaguePlayers(int level, int? nr)
	{
		return store.Records()
			.Where(r => (int?)r["brawl_lvl"] == level && (nr == null || (int?)r["brawl_nr"] == nr))
			.OrderByDescending(r => (int?)r["brawl_pts"] ?? 0).ThenBy(r => (string)r["playerid"])
			.Select(r => new JObject { ["_id"] = r["playerid"], ["name"] = r["name"] ?? "", ["brawl_pts"] = r["brawl_pts"] ?? 0 });
	}

	private object MyLeague(string levelText, string nrText)
	{
		if (!int.TryParse(levelText, out int level) || !int.TryParse(nrText, out int nr))
			return "null";
		List<JObject> players = LeaguePlayers(level, nr).ToList();
		if (players.Count == 0)
			return "null";
		return new JObject
		{
			["league_info"] = new JObject { ["brawl_promo"] = level < LeagueTopLevel ? LeaguePromoted : 0, ["brawl_demot"] = level > 0 ? LeagueDemoted : 0 },
			["league_data"] = new JObject { ["players"] = new JArray(players) },
			["league_rewards"] = new JArray(LeagueRewards.Select((s, i) => new JObject { ["league_reward_position"] = (i + 1) % LeagueRewards.Length, ["league_reward_skulls"] = s * (level + 1) })),
		};
	}

	private object CollectLeagueSkulls(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		if (record == null)
			return Error("no such player");
		int skulls = (int?)record["brawl_skull"] ?? 0;
		record["skulls"] = ((int?)record["skulls"] ?? 0) + skulls;
		record["brawl_skull"] = 0;
		store.Dirty = true;
		return new JObject { ["value"] = skulls };
	}

	/// <summary>
	/// When a league week has passed, each group is ranked: places give skulls, the best go up a
	/// level and the last go down, and points start again.
	/// </summary>
	private void SettleLeagues()
	{
		string week = Date(LeagueWeekStart(DateTime.UtcNow));
		List<JObject> stale = store.Records().Where(r => r["brawl_lvl"] != null && (string)r["brawl_week"] != week).ToList();
		foreach (IGrouping<(int, int), JObject> group in stale.GroupBy(r => ((int)r["brawl_lvl"], (int?)r["brawl_nr"] ?? 0)))
		{
			List<JObject> ranked = group.OrderByDescending(r => (int?)r["brawl_pts"] ?? 0).ThenBy(r => (string)r["playerid"]).ToList();
			int level = group.Key.Item1;
			for (int i = 0; i < ranked.Count; i++)
			{
				JObject r = ranked[i];
				bool played = ((int?)r["brawl_pts"] ?? 0) > 0;
				r["brawl_prevLVL"] = level;
				r["brawl_prevPOS"] = i;
				r["brawl_skull"] = ((int?)r["brawl_skull"] ?? 0) + (played ? LeagueRewards[Math.Min(i, LeagueRewards.Length - 1)] * (level + 1) : 0);
				int next = level;
				if (played && i < LeaguePromoted && level < LeagueTopLevel)
					next = level + 1;
				else if (i >= ranked.Count - LeagueDemoted && ranked.Count > LeaguePromoted + LeagueDemoted && level > 0)
					next = level - 1;
				r["brawl_lvl"] = next;
				r["brawl_pts"] = 0;
				r["brawl_week"] = week;
				r.Remove("brawl_nr");
			}
		}
		// Moved players are put into groups of their new level.
		foreach (JObject r in stale)
		{
			int level = (int)r["brawl_lvl"];
			int nr = 0;
			while (store.Records().Count(x => x != r && (int?)x["brawl_lvl"] == level && (int?)x["brawl_nr"] == nr) >= LeagueGroupSize)
				nr++;
			r["brawl_nr"] = nr;
		}
		if (stale.Count > 0)
			store.Dirty = true;
	}
}
