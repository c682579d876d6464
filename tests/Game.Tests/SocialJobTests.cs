using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The social jobs as the player does them: name and profile, gangs (tribes), chat, friends, gifts, Facebook.
// A second player plays on another device against the same server (the game started again there).
[Collection("Engine")]
public class SocialJobTests
{
	// ---- helpers

	/// <summary>Fills a component's serialized widget fields with children of their own, as the
	/// prefab's children would be; the game's own panels among them get theirs too (two levels).</summary>
	static void Fill(Component component, int depth = 2)
	{
		for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				bool serialized = field.IsPublic ? !field.IsNotSerialized : field.IsDefined(typeof(SerializeField), false);
				Type ft = field.FieldType;
				bool engine = ft == typeof(GameObject) || (typeof(Component).IsAssignableFrom(ft) && !ft.IsAbstract
					&& (ft.Assembly == typeof(GameObject).Assembly || ft.Name.StartsWith("UI") || ft.Name.StartsWith("Tween")));
				bool panel = depth > 0 && typeof(MonoBehaviour).IsAssignableFrom(ft) && !ft.IsAbstract && ft.Assembly == typeof(GameManager).Assembly;
				if (!serialized || !(engine || panel) || field.GetValue(component) as UnityEngine.Object != null)
					continue;
				GameObject child = new GameObject(field.Name);
				child.transform.parent = component.transform;
				object value = ft == typeof(GameObject) ? (object)child : ft == typeof(Transform) ? child.transform : child.AddComponent(ft);
				field.SetValue(component, value);
				if (panel && !engine)
					Fill((Component)value, depth - 1);
			}
		}
	}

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

	/// <summary>The prefabs of the social panels: their game component and their widgets.</summary>
	static void RegisterSocialPrefabs()
	{
		// Placeholders the game loaded before these were known are dropped.
		ResourceManager.Clear();
		Host.RegisterPrefab("GUI/Panels/SocialHub", go => { go.AddComponent<UIPanel>(); Fill(go.AddComponent<SocialHubMenu>()); });
		Host.RegisterPrefab("GUI/Panels/GangProfile", go => { go.AddComponent<UIPanel>(); Fill(go.AddComponent<GangProfile>()); });
		Host.RegisterPrefab("GUI/Panels/PlayerProfile", go =>
		{
			go.AddComponent<UIPanel>();
			PlayerProfile profile = go.AddComponent<PlayerProfile>();
			Fill(profile);
			profile.playerInviteButton.AddComponent<InviteMessage>();
		});
		Host.RegisterPrefab("GUI/Buttons/Search_Item", go => { Fill(go.AddComponent<TribeListItem>()); Fill(go.AddComponent<SearchItem>()); });
		Host.RegisterPrefab("GUI/Buttons/TribeMember", go => Fill(go.AddComponent<TribeMemberPanel>()));
		Host.RegisterPrefab("GUI/Buttons/TribeApplication", go => Fill(go.AddComponent<TribeApplicationPanel>()));
		Host.RegisterPrefab("GUI/Panels/ChatWindow", go => { go.AddComponent<UIPanel>(); Fill(go.AddComponent<SocialHubChat>()); });
		Host.RegisterPrefab("GUI/Buttons/TribeChat_Item_New", go =>
		{
			TribeChatListItem item = go.AddComponent<TribeChatListItem>();
			Fill(item);
			item.nameLabel.AddComponent<UILabel>();
		});
		Host.RegisterPrefab("GUI/Panels/FriendRequestSendDialog", go => { go.AddComponent<UIPanel>(); Fill(go.AddComponent<FriendRequestDialog>()); });
		Host.RegisterPrefab("GUI/Friend_Item", go => Fill(go.AddComponent<FriendItem>()));
		// The squad selection screen a visit passes through, with its three deck slots.
		Host.RegisterPrefab("GUI/Panels/New/SquadSelection/SquadSelectionScreen", go =>
		{
			go.AddComponent<UIPanel>();
			GameObject slots = new GameObject("Slots");
			slots.transform.parent = go.transform;
			SelectionSlots selection = slots.AddComponent<SelectionSlots>();
			selection.slots = new SelectionSlot[3];
			for (int i = 0; i < 3; i++)
			{
				selection.slots[i] = new GameObject("Slot" + i).AddComponent<SelectionSlot>();
				selection.slots[i].transform.parent = slots.transform;
				Fill(selection.slots[i], 0);
			}
			Fill(go.AddComponent<SquadSelectionScreen>());
		});
		// The gift chest a gang's new member gets opens in this panel.
		Host.RegisterPrefab("GUI/Panels/ChestOpeningPanel", go =>
		{
			go.AddComponent<UIPanel>();
			RewardPanel panel = go.AddComponent<RewardPanel>();
			panel._cards = new ChestOpeningCard[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject card = new GameObject("card" + i);
				card.transform.parent = go.transform;
				panel._cards[i] = card.AddComponent<ChestOpeningCard>();
				Fill(panel._cards[i]);
			}
			Fill(panel);
		});
	}

	/// <summary>Opens the social hub the way its HUD button does.</summary>
	static SocialHubMenu OpenHub(GameSession s)
	{
		Ready(s);
		RegisterSocialPrefabs();
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		SocialHubMenu hub = GUIManager.Instance.ShowProfile(string.Empty, PanelContainer.ContainerID.SOCIAL_HUB).GetComponent<SocialHubMenu>();
		Frames(s);
		return hub;
	}

	/// <summary>Founds a gang through the hub's creation panel: name, description, then Create.</summary>
	static SocialHubMenu FoundGang(GameSession s, string name, string description = "We sail")
	{
		SocialHubMenu hub = OpenHub(s);
		CreateGang create = hub._creationPanel;
		create.nameBoxInput.value = name;
		create.descBoxText.text = description;
		UICamera.Notify(create.createTribeButton, "OnClick", null);
		s.Settle();
		return hub;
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
		// Another device is another process: the game's in-memory cache of answers starts empty.
		((System.Collections.IDictionary)typeof(Cache).GetField("s_Entries", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", device);
		s.Restart();
	}

	/// <summary>A raid the attacker won with three stars, as the game reports it to the server.</summary>
	static void WonRaid(GameSession s, string attacker, string defender)
	{
		using (HttpClient http = new HttpClient())
		{
			string data = "{\"attacker\":\"" + attacker + "\",\"defender\":\"" + defender + "\",\"stars\":3}";
			http.PostAsync(s.Server.Url + "/notoriety", new FormUrlEncodedContent(new Dictionary<string, string> { { "data", data } })).Result.EnsureSuccessStatusCode();
		}
	}

	/// <summary>The gang's page as its list item's More button opens it.</summary>
	static GangProfile OpenGang(GameSession s, TribeListItem item)
	{
		UICamera.Notify(item.MoreButton, "OnClick", null);
		Frames(s);
		return GUIManager.Instance.GetCurrentInGameWindow().GetComponent<GangProfile>();
	}

	/// <summary>Types a name into the naming panel and taps OK.</summary>
	static PlayerNaming Name(GameSession s, string name)
	{
		Ready(s);
		RegisterSocialPrefabs();
		PlayerNaming naming = GUIManager.Instance.ShowTutorialPlayerNaming().GetComponent<PlayerNaming>();
		Host.Step();
		naming.nameLbl.text = name;
		naming.OkClicked();
		s.Settle();
		return naming;
	}

	// ---- 9. name, faction and profile

	[Fact]
	public void NamingIsFreeARenameCostsSkullsAndTheServerKeepsTheName()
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

			// The own profile shows the name the server keeps.
			Ready(s);
			PlayerProfile profile = GUIManager.Instance.ShowProfile(GameManager.Instance.PlayerId, PanelContainer.ContainerID.PLAYERPROFILE).GetComponent<PlayerProfile>();
			s.Settle();
			Assert.Contains("Redbeard", profile.playerText.text);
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

			// Editing: another symbol and colour, then Apply.
			UICamera.Notify(hub._profilePanel._modifyButton, "OnClick", null);
			Frames(s);
			CreateGang create = hub._creationPanel;
			TribeColorSelection symbol = new GameObject("symbol").AddComponent<TribeColorSelection>();
			symbol.type = TribeColorSelection.Type.Symbol;
			symbol.emblem = 5;
			symbol.parentPanel = create;
			UICamera.Notify(symbol.gameObject, "OnClick", null);
			create.descBoxText.text = "We sail far";
			UICamera.Notify(create.applyButton, "OnClick", null);
			s.Settle();

			s.Restart();
			Assert.Equal(tribe, GameManager.Instance.TribeId);
			GangProfile profile = OpenHub(s)._profilePanel;
			s.Settle();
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
		WonRaid(s, p.Other, p.Me);
		Play(s, p.Mine);
		Name(s, "Blackbeard");
		return p;
	}

	/// <summary>Finds the gang through the hub's search and opens its page.</summary>
	static GangProfile FindGang(GameSession s, string query)
	{
		SocialHubMenu hub = OpenHub(s);
		hub._searchPanel.SetSearchType(SearchPanel.eSearchType.GANG);
		hub._searchPanel._searchNameInput.value = query;
		hub._searchPanel.Search(null);
		Frames(s);
		TribeListItem found = Array.Find(hub._searchPanel._resultList.GetComponentsInChildren<TribeListItem>(true), i => i.ClanNameLabel.text == "Sea Dogs");
		return found == null ? null : OpenGang(s, found);
	}

	/// <summary>The newcomer applies from the gang's page; the leader accepts on his device.</summary>
	static void JoinGang(GameSession s, Pair p)
	{
		GangProfile page = FindGang(s, "sea");
		EngineCollection.StepUntil(() => page.infoJoinButton.activeSelf);
		UICamera.Notify(page.infoJoinButton, "OnClick", null);
		Frames(s);
		Assert.Equal(string.Empty, GameManager.Instance.TribeId);

		Play(s, p.Theirs);
		GangProfile own = OpenHub(s)._profilePanel;
		TribeApplicationPanel application = null;
		EngineCollection.StepUntil(() => (application = Array.Find(own.memberListGrid.GetComponentsInChildren<TribeApplicationPanel>(true), a => a.PlayerId == p.Me)) != null);
		Assert.NotNull(application);
		UICamera.Notify(application.allowButton, "OnClick", null);
		Frames(s);
		Play(s, p.Mine);
	}

	/// <summary>A member's profile as his row's More button in the own gang's page opens it.</summary>
	static PlayerProfile MemberProfile(GameSession s, string id)
	{
		GangProfile own = OpenHub(s)._profilePanel;
		TribeMemberPanel row = null;
		EngineCollection.StepUntil(() => (row = Array.Find(own.memberListGrid.GetComponentsInChildren<TribeMemberPanel>(true), m => m.PlayerId == id)) != null);
		UICamera.Notify(row._moreButton, "OnClick", null);
		Frames(s);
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

	/// <summary>The application or invitation row of a gang's page that fits, once it is shown.</summary>
	static TribeApplicationPanel Row(GangProfile page, Predicate<TribeApplicationPanel> fits)
	{
		TribeApplicationPanel row = null;
		EngineCollection.StepUntil(() => (row = Array.Find(page.memberListGrid.GetComponentsInChildren<TribeApplicationPanel>(true), fits)) != null);
		Assert.NotNull(row);
		return row;
	}

	/// <summary>The leader invites the player from his profile's invite button.</summary>
	static PlayerProfile Invite(GameSession s, string pid)
	{
		Ready(s);
		RegisterSocialPrefabs();
		PlayerProfile profile = GUIManager.Instance.ShowProfile(pid, PanelContainer.ContainerID.PLAYERPROFILE).GetComponent<PlayerProfile>();
		EngineCollection.StepUntil(() => profile.playerInviteButton.activeSelf);
		UICamera.Notify(profile.playerInviteButton, "OnClick", null);
		Frames(s);
		return profile;
	}

	static JObject Kept(GameSession s, string pid)
	{
		return (JObject)JObject.Parse(File.ReadAllText(s.Server.DataFile))["players"][pid]["record"];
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
			PlayerProfile again = GUIManager.Instance.ShowProfile(p.Me, PanelContainer.ContainerID.PLAYERPROFILE).GetComponent<PlayerProfile>();
			Frames(s);
			Assert.False(again.playerInviteButton.activeSelf);

			// The invited finds the invitation on the gang's page and joins.
			Play(s, p.Mine);
			TribeApplicationPanel invitation = Row(FindGang(s, "sea"), r => r.inviteInfo.activeSelf);
			UICamera.Notify(invitation.joinButton, "OnClick", null);
			Frames(s);
			Assert.Equal(p.Tribe, GameManager.Instance.TribeId);
			Assert.Empty(Kept(s, p.Me)["invitations"]);

			// Leaving: the own gang's Leave button, then Yes.
			GangProfile own = OpenHub(s)._profilePanel;
			EngineCollection.StepUntil(() => own.infoJoinButton.activeSelf);
			UICamera.Notify(own.infoJoinButton, "OnClick", null);
			Frames(s);
			UnityEngine.Object.FindObjectOfType<OkCancelDialog>().OkClicked();
			Frames(s);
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
				UICamera.Notify(page.infoJoinButton, "OnClick", null);
				Frames(s);
				Assert.Equal(p.Me, (string)Tribe()["applications"][0]);
				return page;
			}

			// Withdrawn by the applicant on the gang's page.
			TribeApplicationPanel mine = Row(Apply(), r => r.PlayerId == p.Me);
			UICamera.Notify(mine.cancelButton, "OnClick", null);
			Frames(s);
			Assert.Empty(Tribe()["applications"]);

			// Refused by the leader.
			Apply();
			Play(s, p.Theirs);
			TribeApplicationPanel application = Row(OpenHub(s)._profilePanel, r => r.PlayerId == p.Me);
			UICamera.Notify(application.rejectButton, "OnClick", null);
			Frames(s);
			Assert.Empty(Tribe()["applications"]);

			// Declined by the invited.
			Invite(s, p.Me);
			Play(s, p.Mine);
			TribeApplicationPanel invitation = Row(FindGang(s, "sea"), r => r.inviteInfo.activeSelf);
			UICamera.Notify(invitation.rejectJoinButton, "OnClick", null);
			Frames(s);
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
			PlayerProfile leader = MemberProfile(s, p.Other);
			Assert.False(leader.kickButton.activeSelf);

			Play(s, p.Theirs);
			PlayerProfile member = MemberProfile(s, p.Me);
			UICamera.Notify(member.promoteScript.gameObject, "OnClick", null);
			Frames(s);
			Play(s, p.Mine);
			Assert.Equal(BaseTribePanel.TribeRole.VETERAN, GameManager.Instance.playerData.TribeInfo.role);

			Play(s, p.Theirs);
			member = MemberProfile(s, p.Me);
			UICamera.Notify(member.demoteScript.gameObject, "OnClick", null);
			Frames(s);
			member = MemberProfile(s, p.Me);
			Assert.True(member.kickButton.activeSelf);
			UICamera.Notify(member.kickScript.gameObject, "OnClick", null);
			Frames(s);

			Play(s, p.Mine);
			Assert.Equal(string.Empty, GameManager.Instance.TribeId);
		}
	}

	// ---- 5. gang chat and reporting a line

	/// <summary>Opens the chat window on the gang's channel.</summary>
	static SocialHubChat OpenGangChat(GameSession s)
	{
		Ready(s);
		RegisterSocialPrefabs();
		GUIManager.Instance.HideCurrentInGamePanelImmediate();
		SocialHubChat chat = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CHAT_WINDOW).GetComponentInChildren<SocialHubChat>();
		Frames(s);
		chat.SetChat(SocialHubChat.ChatType.TribeChat);
		Frames(s);
		return chat;
	}

	static TribeChatListItem Line(SocialHubChat chat, string text)
	{
		return Array.Find(chat.tribeChatGrid.GetComponentsInChildren<TribeChatListItem>(true), i => i.Message.text.Contains(text));
	}

	[Fact]
	public void AMemberWritesInTheGangChatWhoseLeaderReadsAndReportsIt()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);

			SocialHubChat chat = OpenGangChat(s);
			int lines = chat.tribeChatGrid.GetComponentsInChildren<TribeChatListItem>(true).Length;
			chat.input.value = "   ";
			UICamera.Notify(chat.sendButton, "OnClick", null);
			Frames(s);
			Assert.Equal(lines, chat.tribeChatGrid.GetComponentsInChildren<TribeChatListItem>(true).Length);

			chat.input.value = "Ahoy mateys";
			UICamera.Notify(chat.sendButton, "OnClick", null);
			EngineCollection.StepUntil(() => Line(chat, "Ahoy mateys") != null);
			Assert.NotNull(Line(chat, "Ahoy mateys"));

			Play(s, p.Theirs);
			chat = OpenGangChat(s);
			EngineCollection.StepUntil(() => Line(chat, "Ahoy mateys") != null);
			UICamera.Notify(Line(chat, "Ahoy mateys").ReportButton, "OnClick", null);
			Frames(s);
			string kept = File.ReadAllText(s.Server.DataFile);
			Assert.Contains("\"reports\"", kept);
			Assert.Matches("\"reports\": \\[\\s*\\{[^\\]]*Ahoy mateys", kept);
		}
	}

	// ---- 6. donations

	[Fact]
	public void AMemberWithoutAMadAlchemistCannotAskTheGangForConsumables()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);
			SocialHubChat chat = OpenGangChat(s);
			DateTime asked = GameManager.Instance.DonationRequestTime;
			UICamera.Notify(chat.requestDonationButton, "OnClick", null);
			Frames(s);
			Assert.Equal(asked, GameManager.Instance.DonationRequestTime);
			Assert.Matches("\"donations\": \\{\\}", File.ReadAllText(s.Server.DataFile));
		}
	}

	// ---- 7. friends and private messages

	static SocialHubChat Chat(GameSession s, string with)
	{
		Ready(s);
		RegisterSocialPrefabs();
		SocialHubChat chat = GUIManager.Instance.ShowPlayerChat(with).GetComponentInChildren<SocialHubChat>();
		Frames(s);
		return chat;
	}

	/// <summary>I ask the other through the player search; he accepts in his friends list.</summary>
	static void BecomeFriends(GameSession s, Pair p)
	{
		SocialHubMenu hub = OpenHub(s);
		hub._searchPanel.SetSearchType(SearchPanel.eSearchType.PLAYER);
		hub._searchPanel._searchNameInput.value = "red";
		hub._searchPanel.Search(null);
		Frames(s);
		SearchItem found = hub._searchPanel._resultList.GetComponentsInChildren<SearchItem>(true)[0];
		UICamera.Notify(found.addButton.gameObject, "OnClick", null);
		Frames(s);
		UnityEngine.Object.FindObjectOfType<FriendRequestDialog>().OkClicked();
		Frames(s);

		Play(s, p.Theirs);
		FriendsPanel friends = OpenHub(s)._friendsPanel;
		NGUITools.SetActive(friends.gameObject, true);
		Frames(s);
		FriendItem invite = friends._friendTable.GetComponentsInChildren<FriendItem>(true)[0];
		Assert.True(invite.isInvite);
		UICamera.Notify(invite.acceptButton, "OnClick", null);
		Frames(s);
		Assert.True(GameManager.Instance.IsFriend(p.Me));

		Play(s, p.Mine);
		EngineCollection.StepUntil(() => GameManager.Instance.IsFriend(p.Other));
		Assert.True(GameManager.Instance.IsFriend(p.Other));
	}

	[Fact]
	public void AFriendRequestFoundBySearchIsAcceptedAndFriendsWriteEachOther()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			BecomeFriends(s, p);
			SocialHubChat chat = Chat(s, p.Other);
			chat.input.value = "Fair winds";
			UICamera.Notify(chat.sendButton, "OnClick", null);
			Frames(s);

			Play(s, p.Theirs);
			chat = Chat(s, p.Me);
			EngineCollection.StepUntil(() => Line(chat, "Fair winds") != null);
			Assert.NotNull(Line(chat, "Fair winds"));
		}
	}

	[Fact]
	public void AFriendRemovedFromHisProfileIsGoneForBoth()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			BecomeFriends(s, p);
			Ready(s);
			RegisterSocialPrefabs();
			PlayerProfile profile = GUIManager.Instance.ShowProfile(p.Other, PanelContainer.ContainerID.PLAYERPROFILE).GetComponent<PlayerProfile>();
			Frames(s);
			Assert.True(profile.removeFriendScript.gameObject.activeSelf);
			UICamera.Notify(profile.removeFriendScript.gameObject, "OnClick", null);
			Frames(s);
			Assert.False(GameManager.Instance.IsFriend(p.Other));

			s.Restart();
			s.Settle();
			Assert.False(GameManager.Instance.IsFriend(p.Other));
			Play(s, p.Theirs);
			s.Settle();
			Assert.False(GameManager.Instance.IsFriend(p.Me));
			FriendsPanel friends = OpenHub(s)._friendsPanel;
			NGUITools.SetActive(friends.gameObject, true);
			Frames(s);
			Assert.Empty(friends._friendTable.GetComponentsInChildren<FriendItem>(true));
		}
	}

	// ---- 8. gifts

	[Fact]
	public void AMemberSendsHisLeaderOneGiftADay()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			Pair p = LeaderAndNewcomer(s);
			JoinGang(s, p);

			GangProfile own = OpenHub(s)._profilePanel;
			TribeMemberPanel leader = null;
			EngineCollection.StepUntil(() => (leader = Array.Find(own.memberListGrid.GetComponentsInChildren<TribeMemberPanel>(true), m => m.PlayerId == p.Other)) != null);
			UICamera.Notify(leader._giftButton, "OnClick", null);
			Frames(s);
			SendGiftDialog dialog = UnityEngine.Object.FindObjectOfType<SendGiftDialog>();
			dialog.messageInput.value = "For the crew";
			dialog.SendClicked();
			Frames(s);
			Assert.Matches("\"barrels_received\": 1\\b", File.ReadAllText(s.Server.DataFile));

			// A second gift the same day: no dialog, the once-a-day message instead.
			own = OpenHub(s)._profilePanel;
			EngineCollection.StepUntil(() => (leader = Array.Find(own.memberListGrid.GetComponentsInChildren<TribeMemberPanel>(true), m => m.PlayerId == p.Other)) != null);
			UICamera.Notify(leader._giftButton, "OnClick", null);
			Frames(s);
			Assert.Null(UnityEngine.Object.FindObjectOfType<SendGiftDialog>());
			Assert.Matches("\"barrels_received\": 1\\b", File.ReadAllText(s.Server.DataFile));
		}
	}

	// ---- 8. visits

	[Fact]
	public void TheVisitButtonOfAPrivateChatLoadsTheOtherPlayersBase()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			string mansion = null;
			string other = OtherPlayer(s, "Redbeard", () => mansion = BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.MANSION).Id);
			SocialHubChat chat = Chat(s, other);
			UICamera.Notify(chat.visitButton.gameObject, "OnClick", null);
			Frames(s);
			// The squad selection screen's Go.
			SquadSelectionScreen.instance.Go();
			EngineCollection.StepUntil(() => GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD && BuildingManager.Instance.FriendBuildingsReceived);

			Assert.Equal(other, GameManager.Instance.CurrentLevel.PlayerId);
			Assert.Contains(Building.AllInstances, b => b.Data != null && b.Data.Id == mansion);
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
