using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The social jobs as the player does them: name and profile, gangs (tribes), chat, friends, gifts, Facebook.
// A second player plays on another device against the same server (the game started again there).
[Collection("Engine")]
public class SocialJobTests
{
	// ---- helpers

	/// <summary>Waits until the stronghold is loaded, so that no scene change closes the panels a test opens.</summary>
	static void Ready(GameSession s)
	{
		EngineCollection.StepUntil(() => Application.loadedLevelName.EndsWith("_Stronghold") && !GUIManager.Instance.loadingSreenIsOn);
		s.Settle();
	}

	/// <summary>Runs a few frames (Start of new panels), then until every answer is in.</summary>
	static void Frames(GameSession s)
	{
		for (int i = 0; i < 3; i++)
			Host.Step();
		s.Settle();
	}

	/// <summary>Taps a widget, then runs frames until its answers are in.</summary>
	static void Tap(GameSession s, GameObject widget)
	{
		Taps.Tap(widget);
		Frames(s);
	}

	static void Tap(GameSession s, string path)
	{
		Taps.Tap(path);
		Frames(s);
	}

	/// <summary>Back at the stronghold: every open window closed by its close button.</summary>
	static void Home(GameSession s)
	{
		Ready(s);
		CloseButton close;
		while ((close = Array.Find(UnityEngine.Object.FindObjectsOfType<CloseButton>(), c => c.enabled && c.gameObject.activeInHierarchy)) != null)
			Tap(s, close.gameObject);
	}

	/// <summary>Back at the stronghold, taps a button of the HUD once it shows.</summary>
	static void TapHud(GameSession s, string button)
	{
		Home(s);
		EngineCollection.StepUntil(() => Taps.Find("HUD/" + button) != null);
		Tap(s, "HUD/" + button);
	}

	/// <summary>Opens the social hub with the HUD's button, on one of its tabs.</summary>
	static SocialHubMenu OpenHub(GameSession s, string tab = "GangTab")
	{
		TapHud(s, "SocialHubButton");
		Tap(s, tab);
		return SocialHubMenu.Instance;
	}

	/// <summary>Founds a gang through the hub's creation panel: name, description, then Create.</summary>
	static SocialHubMenu FoundGang(GameSession s, string name, string description = "We sail")
	{
		SocialHubMenu hub = OpenHub(s);
		Taps.Type("_creationPanel/nameBoxInput", name);
		Taps.Type("_creationPanel/DescriptionInput", description);
		Tap(s, "_creationPanel/createTribeButton");
		return hub;
	}

	/// <summary>The hub's search for players or gangs ("_playerButton", "_gangButton").</summary>
	static SearchPanel Search(GameSession s, string type, string query)
	{
		SearchPanel search = OpenHub(s, "SearchTab")._searchPanel;
		Tap(s, "_searchPanel/" + type);
		Taps.Type("_searchPanel/_searchNameInput", query);
		Frames(s);
		return search;
	}

	/// <summary>A player's page as the More button of his row in the player search opens it.</summary>
	static PlayerProfile Profile(GameSession s, string name, string id)
	{
		TopListItem row = null;
		SearchPanel search = Search(s, "_playerButton", name);
		EngineCollection.StepUntil(() => (row = Array.Find(search._resultList.GetComponentsInChildren<TopListItem>(), r => r.PlayerId == id)) != null);
		Tap(s, row.MoreButton);
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponent<PlayerProfile>();
	}

	/// <summary>Types a name into the naming panel and taps OK. A player without a name is asked
	/// for one when he founds a gang; a named one opens it from his own page.</summary>
	static PlayerNaming Name(GameSession s, string name)
	{
		PlayerNaming naming = UnityEngine.Object.FindObjectOfType<PlayerNaming>();
		if (naming == null && !GameManager.Instance.HasPlayerName)
			FoundGang(s, "");
		else if (naming == null)
			Tap(s, Profile(s, GameManager.Instance.PlayerName, GameManager.Instance.PlayerId)._changePlayerName);
		naming = UnityEngine.Object.FindObjectOfType<PlayerNaming>();
		Taps.Type("PlayerNaming/InputScript", name);
		Tap(s, Taps.Find("_inTutorial/OkButton") ?? Taps.Find("_outOfTutorial/OkButton"));
		return naming;
	}

	/// <summary>Starts the game on another device against the same server, names that player
	/// through the game's naming panel, then the first device plays again. Returns the other's id.</summary>
	static string OtherPlayer(GameSession s, string name, Action then = null)
	{
		string device = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
		Play(s, "device-" + Guid.NewGuid().ToString("N"));
		string id = GameManager.Instance.PlayerId;
		Name(s, name);
		if (then != null)
			then();
		Play(s, device);
		return id;
	}

	/// <summary>Plays on the given device from now on (the game starts again there).</summary>
	static void Play(GameSession s, string device)
	{
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
		s.Restart();
		// A new device's player is a veteran too, as the session's own is, who has told the age gate
		// of his first start that he is old enough for the chat.
		bool newcomer = TutorialsManager.Instance.AnyMainTutorialsLeftToDo();
		if (newcomer)
			GameSession.CompleteTutorials();
		if (newcomer || !GameManager.Instance.IsValidAge())
		{
			Post(s, "/players/" + GameManager.Instance.PlayerId, GameManager.Instance.PlayerId, "{\"age_gate\":true}");
			s.Restart();
		}
	}

	/// <summary>Sets up state through the server stand-in's route, once the game has sent all it had
	/// to: posts the player's id and the data to the path.</summary>
	static void Post(GameSession s, string path, string id, string data)
	{
		s.Settle();
		using (HttpClient http = new HttpClient())
			http.PostAsync(s.Server.Url + path, new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id }, { "data", data } })).Result.EnsureSuccessStatusCode();
	}

	static JObject Kept(GameSession s, string pid)
	{
		return (JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["players"][pid]["record"];
	}

	// ---- 9. name, faction and profile

	[Fact]
	public void NamingIsFreeARenameFromTheOwnPageCostsSkullsAndTheServerKeepsTheName()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			GameManager game = GameManager.Instance;
			Assert.Equal(100, game.Skulls);
			Name(s, "Blackbeard");
			Assert.Equal("Blackbeard", game.PlayerName);
			Assert.Equal(100, game.Skulls);

			Name(s, "Redbeard");
			Assert.Equal("Redbeard", game.PlayerName);
			Assert.Equal(0, game.Skulls);

			s.Restart();
			Assert.Equal("Redbeard", GameManager.Instance.PlayerName);
			Assert.Equal(0, GameManager.Instance.Skulls);
			Assert.Contains("Redbeard", Profile(s, "Redbeard", GameManager.Instance.PlayerId).playerText.text);
		}
	}

	[Fact]
	public void ANameMustBeGivenCleanAndFreeAndARenameNeedsItsSkulls()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			OtherPlayer(s, "Redbeard");
			GameManager game = GameManager.Instance;
			foreach (string refused in new[] { " ", "admin7", "shit" })
			{
				Name(s, refused);
				Assert.False(game.HasPlayerName);
			}

			// A name taken in another case: the panel offers a free one instead.
			PlayerNaming naming = Name(s, "redbeard");
			Assert.False(game.HasPlayerName);
			Assert.True(naming._alreadyInUse.activeSelf);
			Assert.Equal("redbeard1", naming.nameLbl.text);

			Name(s, "Blackbeard");
			Name(s, "Bluebeard");
			Assert.Equal(0, game.Skulls);
			Name(s, "Greenbeard");
			Assert.Equal("Bluebeard", game.PlayerName);

			s.Restart();
			Assert.Equal("Bluebeard", GameManager.Instance.PlayerName);
			Assert.Equal(0, GameManager.Instance.Skulls);
		}
	}

	// ---- 1. create or edit a gang

	[Fact]
	public void FoundingAGangMakesThePlayerItsLeaderAndEditingKeepsTheNewEmblem()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Name(s, "Blackbeard");
			SocialHubMenu hub = FoundGang(s, "Sea Dogs");
			string tribe = GameManager.Instance.TribeId;
			Assert.False(string.IsNullOrEmpty(tribe));

			// Editing: another emblem, then Apply.
			hub = OpenHub(s);
			Tap(s, hub._profilePanel._modifyButton);
			CreateGang create = hub._creationPanel;
			TribeColorSelection emblem = Array.Find(create.symbolGrid.GetComponentsInChildren<TribeColorSelection>(), c => c.emblem == 5);
			Assert.Equal("Emblem_symbol_5", emblem.GetComponent<UISprite>().spriteName);
			Tap(s, emblem.gameObject);
			Taps.Type("_creationPanel/DescriptionInput", "We sail far");
			Tap(s, create.applyButton);

			s.Restart();
			Assert.Equal(tribe, GameManager.Instance.TribeId);
			GangProfile profile = OpenHub(s)._profilePanel;
			Assert.Equal("Sea Dogs", profile.clanName.text);
			Assert.Equal(5, GameManager.Instance.playerData.TribeInfo.emblem);
		}
	}

	[Fact]
	public void AGangNeedsANameNotTakenInAnyCase()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			OtherPlayer(s, "Redbeard", () => FoundGang(s, "Sea Dogs"));
			Name(s, "Blackbeard");

			FoundGang(s, "");
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);
			FoundGang(s, "sea dogs");
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);

			FoundGang(s, "Sea Wolves");
			Assert.NotEqual(string.Empty, GameManager.Instance.TribeId);
		}
	}

	// ---- 2. search and view gangs; 3. join, accept and leave; 4. ranks

	/// <summary>Two players on one server: Redbeard leads "Sea Dogs" (on theirs), Blackbeard (on mine) is named.</summary>
	sealed class Pair
	{
		internal string Mine, Theirs, Me, Other, Tribe;
	}

	static Pair LeaderAndNewcomer(GameSession s)
	{
		Pair p = new Pair { Me = GameManager.Instance.PlayerId, Mine = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID"), Theirs = "device-" + Guid.NewGuid().ToString("N") };
		Play(s, p.Theirs);
		p.Other = GameManager.Instance.PlayerId;
		Name(s, "Redbeard");
		FoundGang(s, "Sea Dogs");
		p.Tribe = GameManager.Instance.TribeId;
		// The leader has won a raid against me: the search lists no gang without glory.
		Post(s, "/notoriety", p.Other, "{\"attacker\":\"" + p.Other + "\",\"defender\":\"" + p.Me + "\",\"stars\":3}");
		Play(s, p.Mine);
		Name(s, "Blackbeard");
		return p;
	}

	/// <summary>Finds the gang through the hub's search and opens its page with its row's More button.</summary>
	static GangProfile FindGang(GameSession s, string query)
	{
		SearchPanel search = Search(s, "_gangButton", query);
		TribeListItem found = Array.Find(search._resultList.GetComponentsInChildren<TribeListItem>(true), i => i.ClanNameLabel.text == "Sea Dogs");
		if (found == null)
			return null;
		Tap(s, found.MoreButton);
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponent<GangProfile>();
	}

	/// <summary>The row of the own gang's page (members, applications) that fits, once it is shown.</summary>
	static T Row<T>(GangProfile page, Predicate<T> fits) where T : Component
	{
		T row = null;
		EngineCollection.StepUntil(() => (row = Array.Find(page.memberListGrid.GetComponentsInChildren<T>(true), fits)) != null);
		Assert.NotNull(row);
		return row;
	}

	/// <summary>The newcomer applies from the gang's page; the leader accepts on his device.</summary>
	static void JoinGang(GameSession s, Pair p)
	{
		GangProfile page = FindGang(s, "sea");
		EngineCollection.StepUntil(() => page.infoJoinButton.activeSelf);
		Tap(s, page.infoJoinButton);
		Assert.Equal(string.Empty, GameManager.Instance.TribeId);

		Play(s, p.Theirs);
		Tap(s, Row<TribeApplicationPanel>(OpenHub(s)._profilePanel, a => a.PlayerId == p.Me).allowButton);
		Play(s, p.Mine);
	}

	/// <summary>A member's profile as his row's More button in the own gang's page opens it.</summary>
	static PlayerProfile MemberProfile(GameSession s, string id)
	{
		Tap(s, Row<TribeMemberPanel>(OpenHub(s)._profilePanel, m => m.PlayerId == id)._moreButton);
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponent<PlayerProfile>();
	}

	[Fact]
	public void SearchingFindsAGangWhosePageListsItsMembersAndAnApplicantJoinsOnceAccepted()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			GangProfile page = FindGang(s, "sea");
			Assert.Equal("Sea Dogs", page.clanName.text);
			TribeMemberPanel[] members = page.memberListGrid.GetComponentsInChildren<TribeMemberPanel>(true);
			Assert.Equal(new[] { "Redbeard" }, Array.ConvertAll(members, m => m.NameLabel.text));
			Assert.Null(FindGang(s, "wolves"));

			JoinGang(s, p);
			Assert.Equal(p.Tribe, GameManager.Instance.TribeId);
			Assert.Equal(BaseTribePanel.TribeRole.MEMBER, GameManager.Instance.playerData.TribeInfo.role);
		}
	}

	/// <summary>The leader invites the player from his profile's invite button.</summary>
	static PlayerProfile Invite(GameSession s, string pid)
	{
		PlayerProfile profile = Profile(s, "Blackbeard", pid);
		EngineCollection.StepUntil(() => profile.playerInviteButton.activeSelf);
		Tap(s, profile.playerInviteButton);
		return profile;
	}

	[Fact]
	public void TheLeaderInvitesFromAProfileTheInvitedAcceptsAndLaterLeaves()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			Play(s, p.Theirs);
			Invite(s, p.Me);
			Assert.Equal(p.Tribe, (string)Kept(s, p.Me)["invitations"][0]);
			Assert.False(Profile(s, "Blackbeard", p.Me).playerInviteButton.activeSelf);

			// The invited finds the invitation on the gang's page and joins.
			Play(s, p.Mine);
			Tap(s, Row<TribeApplicationPanel>(FindGang(s, "sea"), r => r.inviteInfo.activeSelf).joinButton);
			Assert.Equal(p.Tribe, GameManager.Instance.TribeId);
			Assert.Empty(Kept(s, p.Me)["invitations"]);

			// Leaving: the own gang's Leave button, then OK.
			GangProfile own = OpenHub(s)._profilePanel;
			EngineCollection.StepUntil(() => own.infoJoinButton.activeSelf);
			Tap(s, own.infoJoinButton);
			Tap(s, "OkCancelDialog/OkButton");
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);
			s.Restart();
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);
			Assert.Equal(string.Empty, (string)Kept(s, p.Me)["tribe"]);
		}
	}

	[Fact]
	public void AnApplicationIsWithdrawnOrRefusedAndAnInvitationDeclined()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JObject Tribe() => (JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["tribes"][p.Tribe];
			GangProfile Apply()
			{
				GangProfile page = FindGang(s, "sea");
				EngineCollection.StepUntil(() => page.infoJoinButton.activeSelf);
				Tap(s, page.infoJoinButton);
				Assert.Equal(p.Me, (string)Tribe()["applications"][0]);
				return page;
			}

			// Withdrawn by the applicant on the gang's page.
			Tap(s, Row<TribeApplicationPanel>(Apply(), r => r.PlayerId == p.Me).cancelButton);
			Assert.Empty(Tribe()["applications"]);

			// Refused by the leader.
			Apply();
			Play(s, p.Theirs);
			Tap(s, Row<TribeApplicationPanel>(OpenHub(s)._profilePanel, r => r.PlayerId == p.Me).rejectButton);
			Assert.Empty(Tribe()["applications"]);

			// Declined by the invited.
			Invite(s, p.Me);
			Play(s, p.Mine);
			Tap(s, Row<TribeApplicationPanel>(FindGang(s, "sea"), r => r.inviteInfo.activeSelf).rejectJoinButton);
			Assert.Empty(Kept(s, p.Me)["invitations"]);
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);
		}
	}

	[Fact]
	public void TheLeaderPromotesDemotesAndKicksAMemberWhoMayNotKickHim()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);

			// A member is offered no kick of his leader.
			Assert.False(MemberProfile(s, p.Other).kickButton.activeSelf);

			Play(s, p.Theirs);
			Tap(s, MemberProfile(s, p.Me).promoteScript.gameObject);
			Play(s, p.Mine);
			Assert.Equal(BaseTribePanel.TribeRole.VETERAN, GameManager.Instance.playerData.TribeInfo.role);

			Play(s, p.Theirs);
			Tap(s, MemberProfile(s, p.Me).demoteScript.gameObject);
			PlayerProfile member = MemberProfile(s, p.Me);
			Assert.True(member.kickButton.activeSelf);
			Tap(s, member.kickScript.gameObject);

			Play(s, p.Mine);
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);
		}
	}

	// ---- 7. friends and private messages

	/// <summary>I ask the other from his row in the player search; he accepts in his friends list.</summary>
	static void BecomeFriends(GameSession s, Pair p)
	{
		SearchPanel search = Search(s, "_playerButton", "red");
		Tap(s, search._resultList.GetComponentsInChildren<SearchItem>(true)[0].addButton.gameObject);
		Taps.Type("FriendRequestSendDialog/messageInput", "Sail with me");
		Tap(s, "FriendRequestSendDialog/OkButton");
		Assert.Equal("Sail with me", (string)JObject.Parse(File.ReadAllText(s.Server.DataFile))["players"][p.Other]["friend_requests"][0]["message"]);

		Play(s, p.Theirs);
		FriendsPanel friends = OpenHub(s, "FriendsTab")._friendsPanel;
		FriendItem invite = friends._friendTable.GetComponentsInChildren<FriendItem>(true)[0];
		Assert.True(invite.isInvite);
		Tap(s, invite.acceptButton);
		Assert.True(GameManager.Instance.IsFriend(p.Me));

		Play(s, p.Mine);
		EngineCollection.StepUntil(() => GameManager.Instance.IsFriend(p.Other));
		Assert.True(GameManager.Instance.IsFriend(p.Other));
	}

	/// <summary>The chat with a friend, opened from his page's message button.</summary>
	static SocialHubChat Chat(GameSession s, string name, string id)
	{
		Tap(s, Profile(s, name, id).MSGButton);
		return UnityEngine.Object.FindObjectOfType<SocialHubChat>();
	}

	static TribeChatListItem Line(SocialHubChat chat, string text)
	{
		return Array.Find(chat.tribeChatGrid.GetComponentsInChildren<TribeChatListItem>(true), i => i.Message.text.Contains(text));
	}

	/// <summary>Types a line into the chat and taps Send.</summary>
	static void Write(GameSession s, SocialHubChat chat, string text)
	{
		Taps.Type("ChatWindow/input", text);
		Tap(s, chat.sendButton);
	}

	[Fact]
	public void AFriendRequestFoundBySearchIsAcceptedAndFriendsWriteEachOther()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			BecomeFriends(s, p);
			Write(s, Chat(s, "Redbeard", p.Other), "Fair winds");

			Play(s, p.Theirs);
			SocialHubChat chat = Chat(s, "Blackbeard", p.Me);
			EngineCollection.StepUntil(() => Line(chat, "Fair winds") != null);
			Assert.Equal("Blackbeard:", Line(chat, "Fair winds").transform.FindChild("Root/Name").GetComponent<UILabel>().text);
		}
	}

	[Fact]
	public void AFriendRemovedFromHisProfileIsGoneForBoth()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			BecomeFriends(s, p);
			PlayerProfile profile = Profile(s, "Redbeard", p.Other);
			Assert.True(profile.removeFriendScript.gameObject.activeSelf);
			Tap(s, profile.removeFriendScript.gameObject);
			Assert.False(GameManager.Instance.IsFriend(p.Other));

			s.Restart();
			s.Settle();
			Assert.False(GameManager.Instance.IsFriend(p.Other));
			Play(s, p.Theirs);
			s.Settle();
			Assert.False(GameManager.Instance.IsFriend(p.Me));
			Assert.Empty(OpenHub(s, "FriendsTab")._friendsPanel._friendTable.GetComponentsInChildren<FriendItem>(true));
		}
	}

	// ---- 5. gang chat and reporting a line; 6. donations

	/// <summary>The gang's room of the chat window, which the HUD's chat button opens.</summary>
	static SocialHubChat GangChat(GameSession s)
	{
		TapHud(s, "chatButton");
		SocialHubChat chat = UnityEngine.Object.FindObjectOfType<SocialHubChat>();
		Tap(s, chat.tribeChatSelection.gameObject);
		return chat;
	}

	[Fact]
	public void AMemberWritesInTheGangChatWhoseLeaderReadsAndReportsIt()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);

			SocialHubChat chat = GangChat(s);
			int lines = chat.tribeChatGrid.GetComponentsInChildren<TribeChatListItem>(true).Length;
			Write(s, chat, "   ");
			Assert.Equal(lines, chat.tribeChatGrid.GetComponentsInChildren<TribeChatListItem>(true).Length);

			Write(s, chat, "Ahoy mateys");
			EngineCollection.StepUntil(() => Line(chat, "Ahoy mateys") != null);
			Assert.NotNull(Line(chat, "Ahoy mateys"));
			// Asking the gang for consumables without a Mad Alchemist asks nothing.
			DateTime asked = GameManager.Instance.DonationRequestTime;
			Tap(s, chat.requestDonationButton);
			Assert.Equal(asked, GameManager.Instance.DonationRequestTime);
			Assert.Matches("\"donations\": \\{\\}", File.ReadAllText(s.Server.DataFile));

			Play(s, p.Theirs);
			chat = GangChat(s);
			EngineCollection.StepUntil(() => Line(chat, "Ahoy mateys") != null);
			Tap(s, Line(chat, "Ahoy mateys").ReportButton);
			string kept = File.ReadAllText(s.Server.DataFile);
			Assert.Matches("\"reports\": \\[\\s*\\{[^\\]]*Ahoy mateys", kept);
		}
	}

	[Fact]
	public void AGangMateSeesADonationRequestAsALineHeMayDonateTo()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);
			// The leader, whose other device has built a Mad Alchemist, asks his gang for consumables.
			JObject alchemist = new JObject
			{
				["_id"] = Guid.NewGuid().ToString(), ["type"] = (int)eBuildingType.MAD_ALCHEMIST, ["building"] = "MAD_ALCHEMIST", ["level"] = 1,
				["position"] = new JObject { ["x"] = 0, ["y"] = 1, ["z"] = 20 }, ["rotation"] = new JObject { ["x"] = 0, ["y"] = 0, ["z"] = 0, ["w"] = 1 },
				["hitpoints"] = 100, ["upgrading"] = false
			};
			Post(s, "/buildings", p.Other, alchemist.ToString());
			Play(s, p.Theirs);
			Tap(s, GangChat(s).requestDonationButton);

			Play(s, p.Mine);
			SocialHubChat chat = GangChat(s);
			TribeChatDonation line = null;
			EngineCollection.StepUntil(() => (line = chat.tribeChatGrid.GetComponentInChildren<TribeChatDonation>()) != null && line.DonateButton.activeSelf);
			Assert.Equal("Redbeard", line.transform.FindChild("Name").GetComponent<UILabel>().text);
			Assert.True(line.DonateButton.activeSelf);
			// The donation dialog closes by its close button, and by the back key.
			Tap(s, line.DonateButton);
			Tap(s, "DonateConsumablesDialog/CloseButton");
			Assert.Null(UnityEngine.Object.FindObjectOfType<DonateConsumable>());
			Tap(s, GangChat(s).tribeChatGrid.GetComponentInChildren<TribeChatDonation>().DonateButton);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<DonateConsumable>());
			Taps.Back();
			Frames(s);
			Assert.Null(UnityEngine.Object.FindObjectOfType<DonateConsumable>());
		}
	}

	// ---- 8. gifts and visits

	[Fact]
	public void AMemberSendsHisLeaderOneGiftADayWhichTheLeaderDigsUp()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);

			Tap(s, Row<TribeMemberPanel>(OpenHub(s)._profilePanel, m => m.PlayerId == p.Other)._giftButton);
			Taps.Type("SendGiftDialog/messageInput", "For the crew");
			Tap(s, "SendGiftDialog/SendButton");
			Assert.Matches("\"barrels_received\": 1\\b", File.ReadAllText(s.Server.DataFile));

			// A second gift the same day: no dialog, the once-a-day message instead.
			Tap(s, Row<TribeMemberPanel>(OpenHub(s)._profilePanel, m => m.PlayerId == p.Other)._giftButton);
			Assert.Null(UnityEngine.Object.FindObjectOfType<SendGiftDialog>());
			Assert.Matches("\"barrels_received\": 1\\b", File.ReadAllText(s.Server.DataFile));

			// The leader, who has spent half his gold and rum, finds the barrel on his beach, digs it
			// up and takes what it holds.
			Post(s, "/players/" + p.Other, p.Other, "{\"gold\":500,\"rum\":500}");
			Play(s, p.Theirs);
			Home(s);
			int gold = GameManager.Instance.GetGoldAmount();
			Taps.Touch(Building.GetBuilding(eBuildingType.GIFT_BARREL).GetComponentInChildren<GiftBarrel>().gameObject);
			EngineCollection.StepUntil(() => Taps.Find("Gift_PopUp/_okButton") != null);
			Assert.Equal("For the crew", UnityEngine.Object.FindObjectOfType<GiftPopUp>()._messageLabel.text);
			Tap(s, "Gift_PopUp/_okButton");
			Assert.True(GameManager.Instance.GetGoldAmount() > gold);
			s.Restart();
			Assert.Null(Building.GetBuilding(eBuildingType.GIFT_BARREL));
		}
	}

	[Fact]
	public void TheVisitButtonOfAFriendsChatLoadsHisBase()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			BecomeFriends(s, p);
			// My squad of scallywags, as the tutorial gives it, stands in my battle deck.
			Post(s, "/cardsystem/card/" + p.Me, p.Me, "{\"card_id\":\"SQUAD1\",\"amount\":1}");
			Post(s, "/cardsystem/player_deck/" + p.Me, p.Me, "[{\"card\":\"SQUAD1\",\"slot\":0}]");
			s.Restart();
			Tap(s, Chat(s, "Redbeard", p.Other).visitButton.gameObject);
			// The battle deck opens on the way: its Go button sets sail.
			Tap(s, "goButtons/Go");
			EngineCollection.StepUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && BuildingManager.Instance.FriendBuildingsReceived);

			Assert.Equal(p.Other, GameManager.Instance.CurrentLevel.PlayerId);
			JObject his = (JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["players"][p.Other]["buildings"];
			Assert.Contains(Building.AllInstances, b => b.Data != null && his[b.Data.Id] != null);
		}
	}

	// ---- 10. linking Facebook or Google Play

	[Fact]
	public void LinkingFacebookIsAnsweredNotSignedInAndNothingIsLinked()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			// The settings' Facebook button, then its log-in.
			ShopJobTests.OpenSettings();
			ShopJobTests.Tap("Settings/faceBookButton");
			ShopJobTests.Tap("facebookLayer/facebookLoginButton");
			EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectOfType<OkDialog>() != null);

			OkDialog answer = UnityEngine.Object.FindObjectOfType<OkDialog>();
			Assert.Equal(Language.Get("FACEBOOK_ERROR_CANCEL", "Errors"), answer.textLabel.text);
			Assert.Equal(string.Empty, GameManager.Instance.FacebookId);
			Assert.Equal(100, GameManager.Instance.Skulls);
			s.Restart();
			Assert.Equal(string.Empty, GameManager.Instance.FacebookId);
		}
	}

	[Fact]
	public void SigningInToGooglePlayFromTheLinkingPanelIsAnsweredNotSignedIn()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			ShopJobTests.OpenSettings();
			ShopJobTests.Tap("Settings/linkingMenuButton");
			SocialMediaScreen linking = UnityEngine.Object.FindObjectOfType<SocialMediaScreen>();
			PlayerPrefs.DeleteKey(SocialManager.AUTO_LOGIN);
			ShopJobTests.Tap("Linking/SocialButton");
			s.Settle();

			Assert.False(SocialManager.Instance.IsAuthenticated());
			Assert.Equal(Language.Get("GOOGLE_PLAY_SERVICE_LOGIN"), linking.SocialDescription.text);
			// The sign-in was tried and is not tried again unasked.
			Assert.Equal(0, PlayerPrefs.GetInt(SocialManager.AUTO_LOGIN, 1));
		}
	}
}
