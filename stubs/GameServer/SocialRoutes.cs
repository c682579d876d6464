// Stands in for the game's server: friends, gangs (tribes), chats, gifts and top lists.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	// Members a gang can hold, and lines a chat keeps.
	private const int GangSize = 50;
	private const int ChatKeep = 100;
	private static readonly string[] Roles = { "MEMBER", "VETERAN", "OFFICER", "LEADER" };

	private void AddSocialRoutes()
	{
		On("POST", "/friends", Friends);
		On("GET", "/friends/request", FriendRequests);
		On("POST", "/friends/request", AddFriendRequest);
		On("POST", "/friends/request/accept", c => AnswerFriendRequest(c, true));
		On("POST", "/friends/request/reject", c => AnswerFriendRequest(c, false));
		On("POST", "/friends/remove", RemoveFriend);
		On("GET", "/friends/remove/facebook", c => null);
		On("POST", "/friends/addfacebook", c => null);
		On("POST", "/player_search", PlayerSearch);
		On("GET", "/tribes", TribesGet);
		On("POST", "/tribes", TribesPost);
		On("GET", "/tribemembers", c => store.Tribes[c.Arg(0)] is JObject t ? new JObject { ["results"] = TribeView(t)["members"] } : new JObject { ["results"] = new JArray() });
		On("GET", "/is_invited", c => new JObject { ["invited"] = Invitations(c.Arg(1)).Any(t => (string)t == c.Arg(0)) });
		// The invitations come as a list holding one list of gang ids.
		On("GET", "/player", c => { JArray outer = new JArray(); outer.Add(Invitations(c.Arg(0)).DeepClone()); return outer; });
		On("POST", "/player", c => { RemoveWhere(Invitations(c.Arg(0)), t => (string)t == c.F("tribeid")); return null; });
		On("GET", "/triberank", TribeRank);
		On("GET", "/tribechat", TribeChatGet);
		On("POST", "/tribechat", TribeChatPost);
		On("GET", "/globalchat", c => ChatAfter(store.GlobalChat, c.Q("from")));
		On("POST", "/globalchat", c => PostChat(store.GlobalChat, c));
		On(null, "/get_message", PrivateMessages);
		On("POST", "/send_message", SendPrivate);
		On("GET", "/count_message", UnreadCounts);
		On("GET", "/message_timestamps", MessageTimestamps);
		On("POST", "/report", c => { List(c.Arg(0), "reports").Add(c.Data?.DeepClone()); return null; });
		On("GET", "/cangift", c => new JObject { ["available"] = CanGift(c.Arg(0), c.Q("recipient"), false) ? "1" : "0" });
		On("GET", "/cangiftToFriendOrGang", c => new JObject { ["available"] = CanGift(c.Arg(0), c.Q("recipient"), true) ? "1" : "0" });
		On("GET", "/isFriendOrGang", c => new JObject { ["value"] = IsFriendOrGang(c.Arg(0), c.Q("recipient")) });
		On("POST", "/gift_given_special_event", c => GiftGiven((string)c.D("giver") ?? c.Arg(0), (string)c.D("receiver") ?? ""));
		On("POST", "/top_list", TopList);
		On("GET", "/prev_players", c => BrowseRanks(c, -1));
		On("GET", "/next_players", c => BrowseRanks(c, 1));
	}

	// ---- friends

	private object Friends(Call call)
	{
		JObject player = store.Player(call.Arg(0));
		if (player == null)
			return Error("no such player");
		int start = int.TryParse(call.F("start"), out int s) ? s : 0;
		int limit = int.TryParse(call.F("limit"), out int l) ? l : 100;
		IEnumerable<JObject> friends = Store.List(player, "friends").Select(f => PublicProfile((string)f)).Where(p => p != null);
		return new JObject { ["results"] = new JArray(friends.Skip(start).Take(limit).Select(p => { p["friend_type"] = 1; return p; })) };
	}

	/// <summary>Open friend requests to the player, and those of his that were accepted since the last poll.</summary>
	private object FriendRequests(Call call)
	{
		JObject player = store.Player(call.Arg(0));
		if (player == null)
			return Error("no such player");
		JArray accepted = (JArray)Store.List(player, "friends_accepted").DeepClone();
		if (accepted.Count > 0)
		{
			player["friends_accepted"] = new JArray();
			store.Dirty = true;
		}
		return new JObject { ["requests"] = Store.List(player, "friend_requests").DeepClone(), ["accepted"] = accepted };
	}

	private object AddFriendRequest(Call call)
	{
		string pid = call.Arg(0);
		string to = (string)call.D("to") ?? "";
		JObject from = store.Record(pid);
		JObject target = store.Player(to);
		if (from == null || target == null || to == pid)
			return Error("no such player");
		JArray requests = Store.List(target, "friend_requests");
		if (Store.List(target, "friends").Any(f => (string)f == pid) || requests.Any(r => (string)r["from"] == pid))
			return Error("already asked");
		requests.Add(new JObject { ["_id"] = Store.NewId(), ["message"] = call.D("message") ?? "", ["from"] = pid, ["to"] = to, ["name"] = from["name"] ?? "", ["tribe"] = from["tribe"] ?? "" });
		return null;
	}

	private object AnswerFriendRequest(Call call, bool accept)
	{
		string pid = call.Arg(0);
		string from = (string)call.D("from") ?? "";
		JObject player = store.Player(pid);
		JObject asker = store.Player(from);
		if (player == null)
			return Error("no such player");
		JArray requests = Store.List(player, "friend_requests");
		if (!requests.Any(r => (string)r["from"] == from))
			return Error("no such request");
		RemoveWhere(requests, r => (string)r["from"] == from);
		if (accept && asker != null)
		{
			AddOnce(pid, "friends", from);
			AddOnce(from, "friends", pid);
			Store.List(asker, "friends_accepted").Add(new JObject { ["_id"] = pid, ["name"] = player["record"]["name"] ?? "" });
		}
		return null;
	}

	private object RemoveFriend(Call call)
	{
		string pid = call.Arg(0);
		string other = call.F("friendId");
		RemoveWhere(List(pid, "friends"), f => (string)f == other);
		RemoveWhere(List(other, "friends"), f => (string)f == pid);
		return null;
	}

	private object PlayerSearch(Call call)
	{
		string name = call.F("name").Trim();
		if (name.Length == 0)
			return new JObject { ["players"] = new JArray() };
		return new JObject
		{
			["players"] = new JArray(store.Records()
				.Where(r => ((string)r["name"] ?? "").Contains(name, StringComparison.OrdinalIgnoreCase))
				.Take(50)
				.Select(r => new JObject { ["_id"] = r["playerid"], ["name"] = r["name"], ["tribe"] = r["tribe"] ?? "", ["notoriety"] = r["notoriety"] ?? 0, ["facebook_id"] = r["facebook_id"] ?? "" }))
		};
	}

	private bool IsFriendOrGang(string pid, string other)
	{
		JObject a = store.Record(pid);
		JObject b = store.Record(other);
		if (a == null || b == null)
			return false;
		string tribe = (string)a["tribe"] ?? "";
		return List(pid, "friends").Any(f => (string)f == other) || (tribe.Length > 0 && tribe == (string)b["tribe"]);
	}

	/// <summary>One gift a day to each player; the special gift only to friends and gang mates.</summary>
	private bool CanGift(string pid, string recipient, bool friendsOnly)
	{
		if (store.Record(pid) == null || store.Record(recipient) == null || pid == recipient)
			return false;
		if (friendsOnly && !IsFriendOrGang(pid, recipient))
			return false;
		string today = Date(DateTime.UtcNow.Date);
		return !List(pid, "gifts").Any(g => (string)g["to"] == recipient && (string)g["day"] == today);
	}

	private object GiftGiven(string giver, string receiver)
	{
		if (!CanGift(giver, receiver, false))
			return Error("cannot gift");
		List(giver, "gifts").Add(new JObject { ["to"] = receiver, ["day"] = Date(DateTime.UtcNow.Date) });
		JObject g = store.Record(giver);
		JObject r = store.Record(receiver);
		g["barrels_sent"] = ((int?)g["barrels_sent"] ?? 0) + 1;
		r["barrels_received"] = ((int?)r["barrels_received"] ?? 0) + 1;
		return null;
	}

	// ---- gangs

	private JArray Invitations(string pid)
	{
		JObject record = store.Record(pid);
		if (record == null)
			return new JArray();
		if (record["invitations"] is not JArray list)
			record["invitations"] = list = new JArray();
		return list;
	}

	private JObject Member(string pid, string role)
	{
		JObject r = store.Record(pid);
		JObject profile = PublicProfile(pid) ?? new JObject();
		return new JObject
		{
			["id"] = pid,
			["_id"] = pid,
			["role"] = role,
			["name"] = r?["name"] ?? "",
			["notoriety"] = r?["notoriety"] ?? 0,
			["xplevel"] = r?["xplevel"] ?? 1,
			["leader"] = profile["leader"] ?? "",
			["active"] = profile["active"] ?? false,
		};
	}

	/// <summary>A gang as the client reads it: members and applicants with their names and notoriety.</summary>
	private JObject TribeView(JObject tribe)
	{
		JObject view = (JObject)tribe.DeepClone();
		JArray members = new JArray(((JArray)tribe["members"]).Select(m => Member((string)m["id"], (string)m["role"])));
		view["members"] = members;
		view["applications"] = new JArray(((JArray)tribe["applications"]).Select(a => Member((string)a, "")));
		view["notoriety"] = members.Sum(m => (int)m["notoriety"]);
		view["id"] = tribe["_id"];
		view.Remove("invited");
		return view;
	}

	private object TribesGet(Call call)
	{
		if (call.Args.Length == 0)
		{
			string search = call.Q("search").Trim();
			int minScore = int.TryParse(call.Q("score"), out int s) ? s : 0;
			IEnumerable<JObject> list = store.Tribes.Properties().Select(p => TribeView((JObject)p.Value))
				.Where(t => search.Length == 0 || ((string)t["name"]).Contains(search, StringComparison.OrdinalIgnoreCase))
				.Where(t => (int)t["notoriety"] >= minScore)
				.OrderByDescending(t => (int)t["notoriety"]);
			return new JObject { ["tribes"] = new JArray(list.Take(120)) };
		}
		if (call.Arg(0) == "suggested")
		{
			JObject r = store.Record(call.Arg(1));
			int notoriety = (int?)r?["notoriety"] ?? 0;
			IEnumerable<JObject> list = store.Tribes.Properties().Select(p => TribeView((JObject)p.Value))
				.Where(t => ((JArray)t["members"]).Count < GangSize && (int?)t["gang_type"] != 1 && ((int?)t["apply_notority_req"] ?? 0) <= notoriety)
				.OrderByDescending(t => (int)t["notoriety"]);
			return new JObject { ["tribes"] = new JArray(list.Take(10)) };
		}
		if (call.Arg(1) == "requests")
		{
			string pid = call.Arg(0);
			return new JArray(store.Tribes.Properties().Select(p => (JObject)p.Value)
				.Where(t => ((JArray)t["applications"]).Any(a => (string)a == pid) || Invitations(pid).Any(i => (string)i == (string)t["_id"]))
				.Select(TribeView));
		}
		return store.Tribes[call.Arg(0)] is JObject tribe ? TribeView(tribe) : Error("no such gang");
	}

	private object TribesPost(Call call)
	{
		if (call.Args.Length == 0)
			return CreateTribe(call);
		if (call.Arg(0) == "name_available")
			return TribeNameFree((string)call.D("name")) ? "true" : "false";
		if (call.Arg(1) == "invite")
			return InviteToTribe(call.Arg(0), call.F("playerid"));
		return ModifyTribe(call);
	}

	private bool TribeNameFree(string name)
	{
		name = (name ?? "").Trim();
		return name.Length > 0 && !store.Tribes.Properties().Any(p => string.Equals((string)p.Value["name"], name, StringComparison.OrdinalIgnoreCase));
	}

	private static readonly string[] TribeFields = { "name", "description", "primary_color", "secondary_color", "symbol", "gang_type", "apply_notority_req" };

	/// <summary>A player without a gang founds one with a free name and leads it.</summary>
	private object CreateTribe(Call call)
	{
		string pid = call.F("id");
		JObject record = store.Record(pid);
		if (record == null)
			return Error("no such player");
		if (!string.IsNullOrEmpty((string)record["tribe"]))
			return Error("already in a gang");
		if (!TribeNameFree((string)call.D("name")))
			return Error("name taken");
		string tid = Store.NewId();
		JObject tribe = new JObject { ["_id"] = tid, ["faction"] = record["faction"] ?? "HUMANS", ["created"] = Now() };
		foreach (string field in TribeFields)
			tribe[field] = call.D(field)?.DeepClone() ?? (field == "name" || field == "description" ? "" : 0);
		tribe["name"] = ((string)tribe["name"]).Trim();
		tribe["members"] = new JArray(new JObject { ["id"] = pid, ["role"] = "LEADER" });
		tribe["applications"] = new JArray();
		store.Tribes[tid] = tribe;
		JoinedTribe(pid, tid);
		return new JObject { ["tribe"] = tid };
	}

	private void JoinedTribe(string pid, string tid)
	{
		JObject record = store.Record(pid);
		record["tribe"] = tid;
		foreach (JObject other in store.Tribes.Properties().Select(p => (JObject)p.Value))
			RemoveWhere((JArray)other["applications"], a => (string)a == pid);
		RemoveWhere(Invitations(pid), t => (string)t == tid);
		RemoveWhere(Store.List((JObject)store.Tribes[tid], "invited"), i => (string)i == pid);
		AddChat(TribeChat(tid), pid, (string)record["name"], "", tid, "joined");
	}

	private object InviteToTribe(string tid, string pid)
	{
		if (store.Tribes[tid] == null || store.Record(pid) == null)
			return Error("no such gang or player");
		if (!Invitations(pid).Any(t => (string)t == tid))
			Invitations(pid).Add(tid);
		// The gang keeps whom it invited: the player's accepting and clearing his invitation reach the server in either order.
		JArray invited = Store.List((JObject)store.Tribes[tid], "invited");
		if (!invited.Any(i => (string)i == pid))
			invited.Add(pid);
		return null;
	}

	private static int RoleRank(string role)
	{
		return Array.IndexOf(Roles, role);
	}

	/// <summary>
	/// The gang actions: requestjoin (joins at once when invited, else applies), acceptjoin,
	/// rejectjoin, leave (also a kick by an officer), promote, demote and updateinfo (officers).
	/// </summary>
	private object ModifyTribe(Call call)
	{
		string tid = call.Arg(0);
		if (store.Tribes[tid] is not JObject tribe)
			return Error("no such gang");
		JArray members = (JArray)tribe["members"];
		JArray applications = (JArray)tribe["applications"];
		string action = (string)call.D("action") ?? "";
		string pid = (string)call.D("playerid") ?? call.F("id");
		JObject record = store.Record(pid);
		JToken member = members.FirstOrDefault(m => (string)m["id"] == pid);
		string RoleOf(string id) => (string)members.FirstOrDefault(m => (string)m["id"] == id)?["role"];

		switch (action)
		{
			case "requestjoin":
			case "acceptjoin":
				if (record == null)
					return Error("no such player");
				if (member != null)
					return new JObject { ["tribe"] = tid };
				if (!string.IsNullOrEmpty((string)record["tribe"]))
					return Error("already in a gang");
				bool invited = Invitations(pid).Any(t => (string)t == tid);
				bool applied = applications.Any(a => (string)a == pid);
				if (action == "acceptjoin" && !invited && !applied && !Store.List(tribe, "invited").Any(i => (string)i == pid))
					return Error("no application");
				if (members.Count >= GangSize)
					return Error("gang full");
				if (action == "requestjoin" && !invited)
				{
					if ((int?)tribe["gang_type"] == 1)
						return Error("invite only");
					if (((int?)record["notoriety"] ?? 0) < ((int?)tribe["apply_notority_req"] ?? 0))
						return Error("not enough notoriety");
					if (!applied)
						applications.Add(pid);
					return new JObject { ["tribe"] = tid };
				}
				members.Add(new JObject { ["id"] = pid, ["role"] = "MEMBER" });
				JoinedTribe(pid, tid);
				return new JObject { ["tribe"] = tid };
			case "rejectjoin":
				RemoveWhere(applications, a => (string)a == pid);
				RemoveWhere(Invitations(pid), t => (string)t == tid);
				RemoveWhere(Store.List(tribe, "invited"), i => (string)i == pid);
				return new JObject { ["tribe"] = tid };
			case "leave":
				if (member == null)
					return Error("not a member");
				string kicker = (string)call.D("kicker");
				if (!string.IsNullOrEmpty(kicker) && kicker != pid && RoleRank(RoleOf(kicker)) <= Math.Max(RoleRank((string)member["role"]), RoleRank("VETERAN")))
					return Error("cannot kick");
				member.Remove();
				if (record != null)
					record["tribe"] = "";
				AddChat(TribeChat(tid), pid, (string)record?["name"], "", tid, string.IsNullOrEmpty(kicker) || kicker == pid ? "left" : "kicked");
				if (members.Count == 0)
				{
					store.Tribes.Remove(tid);
					store.TribeChats.Remove(tid);
				}
				else if ((string)member["role"] == "LEADER")
				{
					// The gang passes to the member of highest rank and notoriety.
					JToken heir = members.OrderByDescending(m => RoleRank((string)m["role"])).ThenByDescending(m => (int?)store.Record((string)m["id"])?["notoriety"] ?? 0).First();
					heir["role"] = "LEADER";
				}
				return new JObject { ["tribe"] = tid };
			case "promote":
			case "demote":
				string actor = (string)call.D(action == "promote" ? "promoter" : "demoter") ?? "";
				if (member == null || RoleOf(actor) == null || actor == pid)
					return Error("not a member");
				int rank = RoleRank((string)member["role"]);
				int actorRank = RoleRank(RoleOf(actor));
				int next = action == "promote" ? rank + 1 : rank - 1;
				bool allowed = action == "promote"
					? next < Roles.Length && (actorRank > next || (next == RoleRank("LEADER") && actorRank == next))
					: next >= 0 && actorRank > rank;
				if (!allowed)
					return Error("cannot change rank");
				member["role"] = Roles[next];
				if (Roles[next] == "LEADER")
					members.First(m => (string)m["id"] == actor)["role"] = "OFFICER";
				return new JObject { ["tribe"] = tid };
			case "updateinfo":
				string editor = call.F("id").Length > 0 ? call.F("id") : pid;
				if (RoleRank(RoleOf(editor)) < RoleRank("OFFICER"))
					return Error("not allowed");
				foreach (string field in TribeFields)
				{
					if (call.D(field) != null)
						tribe[field] = call.D(field).DeepClone();
				}
				return new JObject { ["tribe"] = tid };
		}
		return Error("unknown action");
	}

	private object TribeRank(Call call)
	{
		List<string> ranked = store.Tribes.Properties().Select(p => TribeView((JObject)p.Value)).OrderByDescending(t => (int)t["notoriety"]).Select(t => (string)t["_id"]).ToList();
		int rank = ranked.IndexOf(call.Arg(0));
		return rank < 0 ? Error("no such gang") : new JObject { ["rank"] = rank + 1, ["tribe"] = call.Arg(0) };
	}

	// ---- chats

	private JArray TribeChat(string tid)
	{
		if (store.TribeChats[tid] is not JArray chat)
			store.TribeChats[tid] = chat = new JArray();
		return chat;
	}

	/// <summary>Adds a chat line (newest last in the store); old lines beyond the limit go.</summary>
	private JObject AddChat(JArray chat, string senderId, string senderName, string message, string tid, string type, string donationId = null)
	{
		JObject item = new JObject
		{
			["_id"] = Store.NewId(),
			["created"] = Now(),
			["sender_id"] = senderId,
			["sender_name"] = senderName ?? "",
			["message"] = message ?? "",
			["tribe"] = tid ?? "",
			["type"] = type,
			["system"] = type != "message",
		};
		if (donationId != null)
			item["donation_id"] = donationId;
		chat.Add(item);
		while (chat.Count > ChatKeep)
			chat.RemoveAt(0);
		store.Dirty = true;
		return item;
	}

	/// <summary>The lines after the one with id "from" (all when absent), newest first.</summary>
	private static JArray ChatAfter(JArray chat, string from, Func<JToken, bool> filter = null)
	{
		int start = 0;
		for (int i = 0; i < chat.Count && !string.IsNullOrEmpty(from); i++)
		{
			if ((string)chat[i]["_id"] == from)
				start = i + 1;
		}
		return new JArray(chat.Skip(start).Where(filter ?? (x => true)).Reverse().Select(x => x.DeepClone()));
	}

	private object PostChat(JArray chat, Call call)
	{
		JObject record = store.Record(call.Arg(0));
		string message = ((string)call.D("message") ?? "").Trim();
		if (record == null || message.Length == 0)
			return Error("cannot post");
		AddChat(chat, call.Arg(0), (string)call.D("name") ?? (string)record["name"], message, (string)record["tribe"] ?? "", "message");
		return null;
	}

	private object TribeChatGet(Call call)
	{
		string pid = call.Arg(0);
		string tid = call.Arg(1);
		if ((string)store.Record(pid)?["tribe"] != tid || store.Tribes[tid] == null)
			return new JArray();
		Func<JToken, bool> filter = call.Arg(2) == "donations" ? x => x["donation_id"] != null : null;
		return ChatAfter(TribeChat(tid), call.Q("from"), filter);
	}

	private object TribeChatPost(Call call)
	{
		string tid = call.Arg(0);
		string pid = call.Arg(1);
		JObject record = store.Record(pid);
		string message = ((string)call.D("message") ?? "").Trim();
		if (record == null || (string)record["tribe"] != tid || message.Length == 0)
			return Error("cannot post");
		AddChat(TribeChat(tid), pid, (string)call.D("name") ?? (string)record["name"], message, tid, "message");
		return null;
	}

	// ---- private messages: one list per player holding both directions

	private object SendPrivate(Call call)
	{
		string pid = call.Arg(0);
		string to = call.F("receiver");
		string message = call.F("message").Trim();
		JObject record = store.Record(pid);
		if (record == null || store.Record(to) == null || message.Length == 0)
			return Error("cannot send");
		JObject item = AddChat(List(pid, "messages"), pid, call.F("name").Length > 0 ? call.F("name") : (string)record["name"], message, "", "message");
		item["receiver"] = to;
		JObject copy = (JObject)item.DeepClone();
		copy["unread"] = true;
		List(to, "messages").Add(copy);
		return null;
	}

	/// <summary>The conversation with "other_player", newest first, after "offset"; reading it marks it read.</summary>
	private object PrivateMessages(Call call)
	{
		string pid = call.Arg(0);
		string other = call.F("other_player");
		int amount = int.TryParse(call.F("amount"), out int a) ? a : 20;
		JArray mine = List(pid, "messages");
		Func<JToken, bool> withOther = x => (string)x["sender_id"] == other || (string)x["receiver"] == other;
		JArray result = new JArray(ChatAfter(mine, call.F("offset"), withOther).Take(amount));
		foreach (JObject x in mine.OfType<JObject>().Where(x => (string)x["sender_id"] == other && x["unread"] != null))
		{
			x.Remove("unread");
			store.Dirty = true;
		}
		return result;
	}

	private object UnreadCounts(Call call)
	{
		JObject counts = new JObject();
		foreach (IGrouping<string, JToken> g in List(call.Arg(0), "messages").Where(x => x["unread"] != null).GroupBy(x => (string)x["sender_id"]))
			counts[g.Key] = g.Count();
		return counts;
	}

	private object MessageTimestamps(Call call)
	{
		string pid = call.Arg(0);
		JObject times = new JObject();
		foreach (JToken x in List(pid, "messages"))
		{
			string other = (string)x["sender_id"] == pid ? (string)x["receiver"] : (string)x["sender_id"];
			if (other != null)
				times[other] = x["created"];
		}
		return times;
	}

	// ---- top lists

	private static JObject Ranked(JObject r)
	{
		return new JObject
		{
			["_id"] = r["playerid"],
			["name"] = r["name"] ?? "",
			["notoriety"] = r["notoriety"] ?? 0,
			["xplevel"] = r["xplevel"] ?? 1,
			["faction"] = r["faction"] ?? "HUMANS",
			["country_buff"] = r["country_buff"] ?? "NONE",
			["tribe"] = r["tribe"] ?? "",
			["facebook_id"] = r["facebook_id"] ?? "",
		};
	}

	/// <summary>The players of one list (everyone, the player's faction or his country), by notoriety.</summary>
	private List<JObject> RankedPlayers(JObject me, string kind)
	{
		return store.Records()
			.Where(r => kind == "humans"
				|| (kind == "faction" && ((string)r["faction"] ?? "HUMANS") == ((string)me["faction"] ?? "HUMANS"))
				|| (kind == "country" && ((string)r["country_buff"] ?? "NONE") == ((string)me["country_buff"] ?? "NONE")))
			.OrderByDescending(r => (int?)r["notoriety"] ?? 0).ThenBy(r => (string)r["playerid"])
			.Select(Ranked).ToList();
	}

	/// <summary>
	/// Individual lists: the top 100, the player's rank and the players around him. Group lists:
	/// factions or countries summed up.
	/// </summary>
	private object TopList(Call call)
	{
		JObject me = store.Record(call.Arg(0));
		if (me == null)
			return Error("no such player");
		string type = (string)call.D("type") ?? "RACE";
		bool individual = (bool?)call.D("individual") ?? true;
		string groupKey = type == "COUNTRY" ? "country_buff" : "faction";
		if (!individual)
		{
			JArray groups = new JArray(store.Records()
				.Where(r => groupKey == "faction" || ((string)r["country_buff"] ?? "NONE") != "NONE")
				.GroupBy(r => (string)r[groupKey] ?? (groupKey == "faction" ? "HUMANS" : "NONE"))
				.Select(g => new JObject { ["_id"] = g.Key, [groupKey] = g.Key, ["name"] = g.Key, ["notoriety"] = g.Sum(r => (int?)r["notoriety"] ?? 0) })
				.OrderByDescending(g => (int)g["notoriety"]));
			return new JObject { ["toplist"] = groups };
		}
		List<JObject> ranked = RankedPlayers(me, type == "COUNTRY" ? "country" : "faction");
		int rank = ranked.FindIndex(r => (string)r["_id"] == call.Arg(0));
		return new JObject
		{
			["toplist"] = new JArray(ranked.Take(100)),
			["playerrank"] = rank + 1,
			["playerlist"] = new JArray(ranked.Skip(Math.Max(0, rank - 5)).Take(11)),
		};
	}

	/// <summary>Ten players before (or after) a rank of a list, for browsing it.</summary>
	private object BrowseRanks(Call call, int direction)
	{
		JObject me = store.Record(call.Arg(0));
		if (me == null || !int.TryParse(call.Arg(1), out int index))
			return new JObject { ["players"] = new JArray() };
		List<JObject> ranked = RankedPlayers(me, call.Arg(2));
		// The index is the 1-based rank at the edge shown: before it come ranks index-10 .. index-1, after it index+1 ..
		int from = direction < 0 ? Math.Max(0, index - 11) : Math.Max(0, index);
		int count = direction < 0 ? index - 1 - from : 10;
		return new JObject { ["players"] = new JArray(ranked.Skip(from).Take(Math.Max(0, count))) };
	}
}
