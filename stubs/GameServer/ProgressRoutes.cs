// Stands in for the game's server: leaders, tutorial progress, daily missions, daily reward cards and the card system.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	private void AddProgressRoutes()
	{
		// A player without leader data gets "null": the client then creates and saves it.
		On("GET", "/leaders", c => store.Player(c.Arg(0))?["leaders"]?.DeepClone() ?? (object)"null");
		On("POST", "/leaders", c => SaveSection(c.Arg(0), "leaders", c.Data));
		On("GET", "/tutorialprogress", c => new JObject { ["tutorial"] = List(c.Arg(0), "tutorial").DeepClone(), ["rewards"] = List(c.Arg(0), "tutorial_rewards").DeepClone() });
		On("POST", "/tutorialprogress", c => AddOnce(c.Arg(0), "tutorial", c.F("tutorial")));
		On("POST", "/tutorialreward", c => AddOnce(c.Arg(0), "tutorial_rewards", c.F("step")));
		On("GET", "/userCurrentDailyMission", c => new JObject { ["missions"] = new JArray(Map(c.Arg(0), "daily_missions").Properties().Select(p => p.Value.DeepClone())) });
		On("POST", "/updateDailyMission", UpdateMission);
		On("POST", "/deleteDailyMission", DeleteMission);
		On("POST", "/missions", c => SaveSection(c.Arg(0), "missions", c.Data));
		On("GET", "/cards", DailyCards);
		On("POST", "/cards", UseDraw);
		On("POST", "/login", Login);
		On("GET", "/cardsystem/config", c => dataset["card_config"].DeepClone());
		On("GET", "/cardsystem/all_cards", c => dataset["all_cards"].DeepClone());
		On("GET", "/cardsystem/chest_spawns", c => dataset["chest_spawns"].DeepClone());
		On("GET", "/cardsystem/player_cards", c => new JArray(Map(c.Arg(0), "cards").Properties().Select(p => p.Value.DeepClone())));
		On("GET", "/cardsystem/player_deck", c => List(c.Arg(0), "deck").DeepClone());
		On("POST", "/cardsystem/player_deck", c => SaveSection(c.Arg(0), "deck", c.Data as JArray ?? new JArray()));
		On("POST", "/cardsystem/upgrade", UpgradeCard);
		On("POST", "/cardsystem/cards_damaged", CardsDamaged);
		On("POST", "/cardsystem/card_healed", c => { if (Map(c.Arg(0), "cards")[(string)c.D("card") ?? ""] is JObject card) card["damage"] = new JArray(); return null; });
		On("POST", "/cardsystem/chest", OpenChest);
		On("POST", "/cardsystem/card", c => GiveCards(c.Arg(0), null, new JArray(new JObject { ["card"] = c.D("card_id"), ["amount"] = c.D("amount") })));
		On("POST", "/cardsystem/ftue", FtueReward);
	}

	private object SaveSection(string pid, string section, JToken value)
	{
		JObject player = store.Player(pid);
		if (player == null || value == null)
			return Error("no such player or data");
		player[section] = value.DeepClone();
		return null;
	}

	private object AddOnce(string pid, string section, string value)
	{
		if (store.Player(pid) == null || string.IsNullOrEmpty(value))
			return Error("no such player or value");
		JArray list = List(pid, section);
		if (!list.Any(x => (string)x == value))
			list.Add(value);
		return null;
	}

	/// <summary>Saves a daily mission; a new one gets an id. Answers the mission as stored.</summary>
	private object UpdateMission(Call call)
	{
		JObject missions = Map(call.Arg(0), "daily_missions");
		if (store.Player(call.Arg(0)) == null || Store.Parse(call.F("mission")) is not JObject mission)
			return "null";
		string id = (string)mission["_id"];
		if (string.IsNullOrEmpty(id))
			mission["_id"] = id = Store.NewId();
		missions[id] = mission;
		return mission;
	}

	private object DeleteMission(Call call)
	{
		JObject missions = Map(call.Arg(0), "daily_missions");
		if (Store.Parse(call.F("mission")) is JObject mission && !string.IsNullOrEmpty((string)mission["_id"]))
			missions.Remove((string)mission["_id"]);
		return null;
	}

	/// <summary>The daily card game: its cards and jackpot from the shipped settings.</summary>
	private object DailyCards(Call call)
	{
		return parameters["daily_cards"].DeepClone();
	}

	/// <summary>
	/// The first call of a server day gives one draw; days in a row count up, or start again at 1
	/// after a missed day. The longest run is kept in the record.
	/// </summary>
	private object Login(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		if (record == null)
			return Error("no such player");
		DateTime today = DateTime.UtcNow.Date;
		DateTime last = record["last_draw_day"] != null ? ParseDate((string)record["last_draw_day"]).Date : DateTime.MinValue;
		if (last != today)
		{
			int days = last == today.AddDays(-1) ? ((int?)record["days_in_row"] ?? 0) + 1 : 1;
			record["days_in_row"] = days;
			record["draws"] = 1;
			record["last_draw_day"] = Date(today);
			record["longest_streak"] = Math.Max(days, (int?)record["longest_streak"] ?? 0);
		}
		return new JObject { ["draws"] = record["draws"] ?? 0, ["days"] = record["days_in_row"] ?? 1 };
	}

	private object UseDraw(Call call)
	{
		JObject record = store.Record(call.Arg(0));
		if (record == null)
			return Error("no such player");
		record["draws"] = Math.Max(0, Math.Min((int?)call.D("left") ?? 0, (int?)record["draws"] ?? 0));
		return null;
	}

	private JObject CardDefinition(string card)
	{
		return dataset["all_cards"].OfType<JObject>().FirstOrDefault(c => (string)c["_id"] == card);
	}

	/// <summary>
	/// Raises an owned card one level when it has the copies the rarity's next level asks for;
	/// the copies are spent. Answers true or false.
	/// </summary>
	private object UpgradeCard(Call call)
	{
		string name = (string)call.D("card") ?? "";
		JObject card = Map(call.Arg(0), "cards")[name] as JObject;
		JObject definition = CardDefinition(name);
		if (card == null || definition == null)
			return "false";
		int next = (int)card["level"] + 1;
		JObject config = dataset["card_config"].OfType<JObject>().FirstOrDefault(c => (string)c["rarity"] == (string)definition["rarity"]);
		JToken level = config?["levels"]?.FirstOrDefault(l => (int)l["level"] == next);
		bool cardHasLevel = definition["levels"]?.Any(l => (int?)l["level"] == next) ?? false;
		int required = level == null ? int.MaxValue : (int?)level["cards_required"] ?? 0;
		if (!cardHasLevel || (int)card["amount"] < required)
			return "false";
		card["amount"] = (int)card["amount"] - required;
		card["level"] = next;
		return "true";
	}

	private object CardsDamaged(Call call)
	{
		JObject cards = Map(call.Arg(0), "cards");
		foreach (JToken entry in call.Data as JArray ?? new JArray())
		{
			if (cards[(string)entry["card"] ?? ""] is JObject card)
				card["damage"] = entry["damage"]?.DeepClone() ?? new JArray();
		}
		return null;
	}

	/// <summary>Adds cards to the player (a new card starts at level 1) and answers them as a chest.</summary>
	private object GiveCards(string pid, string chestType, JArray given)
	{
		JObject player = store.Player(pid);
		if (player == null)
			return Error("no such player");
		JObject cards = Store.Map(player, "cards");
		foreach (JToken entry in given)
		{
			string name = (string)entry["card"];
			int amount = (int?)entry["amount"] ?? 0;
			if (CardDefinition(name) == null || amount <= 0)
				continue;
			if (cards[name] is not JObject card)
				cards[name] = card = new JObject { ["card"] = name, ["level"] = 1, ["amount"] = 0, ["damage"] = new JArray() };
			card["amount"] = (int)card["amount"] + amount;
		}
		JObject chest = new JObject { ["cards"] = given.DeepClone() };
		if (chestType != null)
			chest["type"] = chestType;
		return chest;
	}

	/// <summary>A chest's cards from the shipped chest list; "add" false only shows what it holds.</summary>
	private object OpenChest(Call call)
	{
		JObject chest = dataset["chests"]?[(string)call.D("chest_id") ?? ""] as JObject;
		if (chest == null)
			return Error("no such chest");
		if (call.D("add") is JToken add && add.Type == JTokenType.Boolean && !(bool)add)
			return chest.DeepClone();
		return GiveCards(call.Arg(0), (string)chest["type"], (JArray)chest["cards"]);
	}

	/// <summary>
	/// Tutorial grants, once each: a step names either a card list (answered as that list) or a
	/// chest (answered as the chest). A step asked again gives nothing.
	/// </summary>
	private object FtueReward(Call call)
	{
		string step = call.D("step")?.ToString() ?? "";
		JToken grant = dataset["ftue_rewards"]?[step];
		if (grant == null || store.Player(call.Arg(0)) == null)
			return Error("no such step");
		JObject chest = grant is JArray ? null : (JObject)dataset["chests"][(string)grant];
		JArray given = List(call.Arg(0), "ftue_steps");
		JArray cards = new JArray();
		if (!given.Any(s => (string)s == step))
		{
			given.Add(step);
			cards = (JArray)(chest == null ? grant : chest["cards"]);
		}
		JObject reply = (JObject)GiveCards(call.Arg(0), (string)chest?["type"], cards);
		return chest == null ? reply["cards"] : reply;
	}
}
