// Stands in for the game's server: the army (units, upgrades, consumables, buffs, gang consumable donations).
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	private void AddArmyRoutes()
	{
		On("GET", "/units", c => new JObject { ["version"] = 1, ["units"] = new JArray(Map(c.Arg(0), "units").Properties().Select(p => p.Value.DeepClone())) });
		On("POST", "/units", AddUnits);
		On("POST", "/removeunits", RemoveUnits);
		On("GET", "/upgrades", c => new JObject { ["upgrades"] = new JArray(Map(c.Arg(0), "upgrades").Properties().Select(p => p.Value.DeepClone())) });
		On("POST", "/upgrades", SetUpgrade);
		On("GET", "/ongoing_upgrades", c => new JObject { ["upgrades"] = List(c.Arg(0), "ongoing_upgrades").DeepClone() });
		On("POST", "/ongoing_upgrades", c => ReplaceList(c, "ongoing_upgrades", "upgrades"));
		On("GET", "/consumable_upgrades", c => new JObject { ["upgrades"] = List(c.Arg(0), "consumable_upgrades").DeepClone() });
		On("POST", "/consumable_upgrades", c => ReplaceList(c, "consumable_upgrades", "upgrades"));
		On("GET", "/brewing_consumables", c => new JObject { ["consumables"] = List(c.Arg(0), "brewing_consumables").DeepClone() });
		On("POST", "/brewing_consumables", c => ReplaceList(c, "brewing_consumables", "consumables"));
		On("POST", "/powerups", Powerup);
		On("GET", "/buffs", c => List(c.Arg(0), "buffs").DeepClone());
		On("POST", "/buffs/add", AddBuff);
		On("POST", "/buffs/remove", c => { RemoveWhere(List(c.Arg(0), "buffs"), b => (string)b["buffid"] == (string)c.D("buffid")); return null; });
		On("GET", "/gang_consumable/poll", PollDonations);
		On("POST", "/gang_consumable/request", RequestDonation);
		On("POST", "/gang_consumable/donate", Donate);
		On("GET", "/gang_consumable/all", c => new JArray(store.Donations.Properties().Select(p => p.Value).Where(d => (string)d["tribe"] == c.Arg(0)).Select(d => d.DeepClone())));
		On("GET", "/gang_consumable/id", c => store.Donations[c.Arg(0)]?.DeepClone() ?? Error("no such donation"));
		On("GET", "/gang_consumable/can_donate", c => CanDonate(c.Arg(0)) ? "true" : "false");
	}

	private string UnitKey(JToken type)
	{
		return type == null ? "" : type.ToString();
	}

	/// <summary>Adds hired units; answers the type and count added, or refuses a count below one.</summary>
	private object AddUnits(Call call)
	{
		JObject player = store.Player(call.Arg(0));
		int count = (int?)call.D("count") ?? 0;
		string type = UnitKey(call.D("type"));
		if (player == null || count < 1 || type.Length == 0)
			return Error("cannot add units");
		JObject units = Store.Map(player, "units");
		JObject entry = units[type] as JObject;
		if (entry == null)
			units[type] = entry = new JObject { ["type"] = call.D("type").DeepClone(), ["count"] = 0, ["level"] = 1 };
		entry["count"] = (int)entry["count"] + count;
		return new JObject { ["type"] = call.D("type").DeepClone(), ["count"] = count };
	}

	/// <summary>Takes units away (lost in battle, dismissed); never below zero.</summary>
	private object RemoveUnits(Call call)
	{
		JObject player = store.Player(call.Arg(0));
		if (player == null)
			return Error("no such player");
		JObject units = Store.Map(player, "units");
		foreach (JToken item in call.D("units") as JArray ?? new JArray())
		{
			string type = UnitKey(item["type"]);
			if (units[type] is not JObject entry)
				continue;
			int left = (int)entry["count"] - ((int?)item["amount"] ?? 0);
			if (left > 0)
				entry["count"] = left;
			else
				units.Remove(type);
		}
		return null;
	}

	/// <summary>Sets a unit's upgrade level of one kind ({unit, type, level}).</summary>
	private object SetUpgrade(Call call)
	{
		JObject player = store.Player(call.Arg(0));
		string unit = (string)call.D("unit");
		string type = (string)call.D("type");
		if (player == null || string.IsNullOrEmpty(unit) || string.IsNullOrEmpty(type))
			return Error("cannot upgrade");
		Store.Map(player, "upgrades")[unit + "/" + type] = new JObject { ["unit"] = unit, ["type"] = type, ["level"] = (int?)call.D("level") ?? 1 };
		return null;
	}

	/// <summary>Replaces a saved list (ongoing upgrades, brewing queue...) by the one in data[field].</summary>
	private object ReplaceList(Call call, string section, string field)
	{
		JObject player = store.Player(call.Arg(0));
		if (player == null)
			return Error("no such player");
		player[section] = call.D(field) as JArray ?? new JArray();
		return null;
	}

	/// <summary>
	/// /powerups/&lt;pid&gt; unlocks a consumable at a level, /powerups/purchased/&lt;pid&gt; adds brewed ones,
	/// /powerups/used/&lt;pid&gt; takes one away.
	/// </summary>
	private object Powerup(Call call)
	{
		string action = call.Args.Length > 1 ? call.Arg(0) : "unlock";
		JObject player = store.Player(call.Args.Length > 1 ? call.Arg(1) : call.Arg(0));
		string type = (string)call.D("type");
		if (player == null || string.IsNullOrEmpty(type))
			return Error("no such player or consumable");
		JObject powerups = Store.Map(player, "powerups");
		JObject entry = powerups[type] as JObject;
		if (entry == null)
			powerups[type] = entry = new JObject { ["type"] = type, ["level"] = 1, ["count"] = 0 };
		if (action == "unlock")
			entry["level"] = (int?)call.D("level") ?? 1;
		else if (action == "purchased")
			entry["count"] = (int)entry["count"] + ((int?)call.D("count") ?? 1);
		else if (action == "used")
			entry["count"] = Math.Max(0, (int)entry["count"] - 1);
		return null;
	}

	private object AddBuff(Call call)
	{
		JArray buffs = List(call.Arg(0), "buffs");
		string id = call.D("buffid")?.ToString();
		RemoveWhere(buffs, b => b["buffid"]?.ToString() == id);
		buffs.Add(new JObject { ["buffid"] = call.D("buffid")?.DeepClone(), ["endtime"] = call.D("endtime")?.DeepClone() });
		return null;
	}

	private static void RemoveWhere(JArray list, Func<JToken, bool> match)
	{
		foreach (JToken item in list.Where(match).ToList())
			item.Remove();
	}

	/// <summary>A player asks the gang for consumables: a donation request all members see in the chat.</summary>
	private object RequestDonation(Call call)
	{
		string pid = call.Arg(0);
		JObject record = store.Record(pid);
		string tid = (string)call.D("tribe") ?? (string)record?["tribe"];
		if (record == null || string.IsNullOrEmpty(tid) || store.Tribes[tid] == null)
			return Error("not in a gang");
		string id = Store.NewId();
		JObject donation = new JObject { ["_id"] = id, ["requester"] = pid, ["tribe"] = tid, ["sent"] = Now(), ["donations"] = new JArray() };
		store.Donations[id] = donation;
		record["donation_request_time"] = Now();
		AddChat(TribeChat(tid), pid, (string)record["name"], "", tid, "donation", id);
		return null;
	}

	// Donations one request can take.
	private const int DonationSlots = 3;

	/// <summary>A request can take gifts while it has free slots.</summary>
	private bool CanDonate(string donationId)
	{
		return store.Donations[donationId] is JObject donation && ((JArray)donation["donations"]).Count < DonationSlots;
	}

	/// <summary>A gang mate gives one consumable to a request: once per player, not to his own, while it has room.</summary>
	private object Donate(Call call)
	{
		string pid = call.Arg(0);
		JObject record = store.Record(pid);
		string id = (string)call.D("donation") ?? "";
		if (record == null || store.Donations[id] is not JObject donation || !CanDonate(id))
			return Error("cannot donate");
		JArray donations = (JArray)donation["donations"];
		if ((string)donation["requester"] == pid || (string)record["tribe"] != (string)donation["tribe"] || donations.Any(d => (string)d["sender"] == pid))
			return Error("cannot donate");
		donations.Add(new JObject { ["sender"] = pid, ["type"] = call.D("type")?.DeepClone(), ["player_name"] = record["name"]?.DeepClone(), ["message_id"] = id, ["received"] = false });
		return null;
	}

	/// <summary>Donations others sent to this player's requests, each handed over once.</summary>
	private object PollDonations(Call call)
	{
		JArray result = new JArray();
		foreach (JObject donation in store.Donations.Properties().Select(p => p.Value).OfType<JObject>().Where(d => (string)d["requester"] == call.Arg(0)))
		{
			foreach (JObject sent in ((JArray)donation["donations"]).OfType<JObject>().Where(s => !(bool)s["received"]))
			{
				sent["received"] = true;
				store.Dirty = true;
				result.Add(new JObject { ["consumable_type"] = sent["type"], ["player_name"] = sent["player_name"], ["message_id"] = sent["message_id"] });
			}
		}
		return result;
	}
}
