// Stands in for the prefabs of the game's screens for the social hub, gangs, chat, friends and gifts.
using System;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterSocial()
	{
		// A gift's pop-up: its close button, which the back key taps too.
		Host.RegisterPrefab("GUI/Panels/Gift_PopUp", go =>
		{
			go.AddComponent<UIPanel>();
			GiftPopUp popUp = go.AddComponent<GiftPopUp>();
			FillFields(popUp);
			Back(popUp._closeButton, AndroidBackType.POP_UP);
		});
		NamedPrefabs["ChatChannelSelection"] = typeof(ChannelSelectionItem);
		// The rows of a gang's page and of the friends list: each layout holds its own buttons (the
		// gift to a mate of the own gang; the applicant's cancel, the leader's allow and reject, the
		// invited's join and decline, the accepted's OK; a friend request's accept and decline).
		Host.RegisterPrefab("GUI/Buttons/TribeMember", go =>
		{
			TribeMemberPanel row = go.AddComponent<TribeMemberPanel>();
			FillFields(row);
			Into(row._ownTribeInfo, row._giftButton);
		});
		Host.RegisterPrefab("GUI/Buttons/TribeApplication", go =>
		{
			TribeApplicationPanel row = go.AddComponent<TribeApplicationPanel>();
			FillFields(row);
			Into(row.playerInfo, row.cancelButton);
			Into(row.otherInfo, row.allowButton, row.rejectButton);
			Into(row.inviteInfo, row.joinButton, row.rejectJoinButton);
			Into(row.acceptInfo, row.okButton);
		});
		Host.RegisterPrefab("GUI/Friend_Item", go =>
		{
			FriendItem row = go.AddComponent<FriendItem>();
			FillFields(row);
			Into(row.inviteGroup, row.acceptButton, row.declineButton);
		});
		Host.RegisterPrefab("GUI/Panels/SocialHub", BuildSocialHub);
		Host.RegisterPrefab("GUI/Panels/PlayerProfile", BuildPlayerProfile);
		// The chat window: each kind of room shows its own options and its own lines.
		Host.RegisterPrefab("GUI/Panels/ChatWindow", go =>
		{
			SocialHubChat chat = Window<SocialHubChat>(go, 1);
			Into(chat.playerOptions, chat.playerProfileButton, chat.visitButton.gameObject);
			Into(chat.tribeOptions, chat.requestDonationButton, chat.chatFilterButton, chat.viewGangInfoButton);
			Into(chat.globalChatScroll.gameObject, chat.globalChatGrid.gameObject);
			Into(chat.tribeChatScroll.gameObject, chat.tribeChatGrid.gameObject);
		});
		// A search result row is a gang's row and a player's row in one, each with its More button;
		// the player's has his gang's logo and his friend request and remove buttons.
		Host.RegisterPrefab("GUI/Buttons/Search_Item", go =>
		{
			SearchItem row = go.AddComponent<SearchItem>();
			FillFields(row, 1);
			TribeListItem gang = go.AddComponent<TribeListItem>();
			gang.MoreButton = Child(row._gangObject, "MoreButton");
			FillFields(gang);
			TopListItem player = go.AddComponent<TopListItem>();
			player.MoreButton = Child(row._playerObject, "MoreButton");
			FillFields(player);
			FillFields(go.AddComponent<GangLogo>());
		});
		// A chat line's sender name is a label of its own, which the line writes by its path.
		Host.RegisterPrefab("GUI/Buttons/TribeChat_Item_New", go =>
		{
			TribeChatListItem item = go.AddComponent<TribeChatListItem>();
			item.nameLabel = Child(go, "Root/Name");
			item.nameLabel.AddComponent<UILabel>();
			FillFields(item);
		});
		// A donation request's line: its message, sender and age on labels the line finds by name.
		Host.RegisterPrefab("GUI/Buttons/TribeChat_DonationRequest", go =>
		{
			FillFields(go.AddComponent<TribeChatDonation>());
			foreach (string label in new[] { "Message", "Name", "Timestamp" })
				Child(go, label).AddComponent<UILabel>();
		});
		// The naming panel: the name typed shows on its label; its OK button, in and after the
		// tutorial, checks the name while its rudder turns.
		Host.RegisterPrefab("GUI/Tutorial/PlayerNaming", go =>
		{
			go.AddComponent<UIPanel>();
			PlayerNaming naming = go.AddComponent<PlayerNaming>();
			FillFields(naming, 1);
			naming.InputScript.label = naming.nameLbl;
			Wired(Child(naming._inTutorial, "OkButton"), naming, "OkClicked");
			Wired(Child(naming._outOfTutorial, "OkButton"), naming, "OkClicked");
		});
		// A friend request's dialog: its OK and cancel buttons; the note typed shows on its message label.
		Host.RegisterPrefab("GUI/Panels/FriendRequestSendDialog", go =>
		{
			Dialog<FriendRequestDialog>(go, "OkButton", "OkClicked", "CancelButton", "CancelClicked");
			FriendRequestDialog dialog = go.GetComponent<FriendRequestDialog>();
			dialog.messageInput.label = dialog.messageLabel;
		});
		// A gang's page opened from a search or a profile, and its close button.
		Host.RegisterPrefab("GUI/Panels/GangProfile", go => Window<GangProfile>(go, 1));
		// The dialog of a gift: its send and close buttons.
		Host.RegisterPrefab("GUI/Panels/SendGiftDialog", go => Dialog<SendGiftDialog>(go, "SendButton", "SendClicked", "CloseButton", "CloseClicked"));
		// The emblem and colour buttons of the gang editor.
		Host.RegisterPrefab("GUI/Buttons/TribeColorSelection", go =>
		{
			go.AddComponent<UISprite>();
			FillFields(go.AddComponent<TribeColorSelection>());
		});
		// A gift barrel's model: the buried chest, which a tap digs up; its box holds the building's
		// own (four high), so a tap lands on the chest.
		Host.RegisterPrefab("GIFT_BARREL_Model", go =>
		{
			GameObject chest = Child(go, "Chest");
			chest.AddComponent<BoxCollider>().size = new Vector3(2f, 5f, 2f);
			FillFields(chest.AddComponent<GiftBarrel>());
		});
	}

	// The hub holds the gang's panels (its creation and its page), the search and the friends. Its
	// two tab groups, one for a player in a gang and one for a player without, show them by tab:
	// battle log, gang, search, friends.
	static void BuildSocialHub(GameObject go)
	{
		SocialHubMenu hub = Window<SocialHubMenu>(go, 2);
		GameObject gang = Child(go, "Gang");
		hub._creationPanel.transform.parent = gang.transform;
		hub._profilePanel.transform.parent = gang.transform;
		GameObject log = BattleLogPage(Child(go, "BattleLog"));
		foreach (UITabGroup group in new[] { hub._tabGroup, hub._allianceTabGrounp })
		{
			Tab(group, "BattleLogTab", log);
			Tab(group, "GangTab", gang);
			Tab(group, "SearchTab", hub._searchPanel.gameObject);
			Tab(group, "FriendsTab", hub._friendsPanel.gameObject);
		}
		BuildCreateGang(hub._creationPanel);
	}

	static void Into(GameObject group, params GameObject[] parts)
	{
		foreach (GameObject part in parts)
			part.transform.parent = group.transform;
	}

	static void Tab(UITabGroup group, string name, GameObject content)
	{
		UITab tab = Child(group.gameObject, name).AddComponent<UITab>();
		tab.TabGroup = group;
		tab.Content = content;
	}

	// The editor's name input is the one its banner follows; its description input shows on the
	// description label. Its emblem and colour grids scroll.
	static void BuildCreateGang(CreateGang create)
	{
		UnityEngine.Object.DestroyImmediate(create.NameInput.gameObject);
		create.NameInput = create.nameBoxInput;
		create.DescriptionInput.label = create.descBoxText;
		foreach (Transform grid in new[] { create.symbolGrid, create.primaryGrid, create.secondaryGrid })
		{
			grid.gameObject.AddComponent<UIGrid>();
			grid.gameObject.AddComponent<UIScrollView>();
		}
	}

	// A player's page: its rank buttons carry the scripts that promote, demote and kick; the gang
	// invite button carries its message; the own page's change-name button opens the naming panel;
	// the visit button loads the player's stronghold; the gang's name opens its page.
	static void BuildPlayerProfile(GameObject go)
	{
		go.AddComponent<UIPanel>();
		PlayerProfile profile = go.AddComponent<PlayerProfile>();
		profile.promoteScript = Button<PromoteMember>(profile.promoteButton = Child(go, "promoteButton"));
		profile.demoteScript = Button<DemoteMember>(profile.demoteButton = Child(go, "demoteButton"));
		profile.kickScript = Button<KickMember>(profile.kickButton = Child(go, "kickButton"));
		FillFields(profile, 1);
		profile.playerInviteButton.AddComponent<InviteMessage>();
		Wired(profile._changePlayerName, GUIManager.Instance, "ShowTutorialPlayerNaming");
		Button<LoadFriendStronghold>(profile.enterButton);
		profile.playerTribe.AddComponent<OpenTribeInfo>();
		// Its back button closes it, or returns to the gang page it was opened from.
		Button<CloseButton>(profile.playerBackButton);
		profile.playerBackButton.AddComponent<OpenTribeInfo>();
	}

	static partial void BuildHudSocial(HUDPanel hud)
	{
		// The hub's button opens it on its first tab.
		GameObject button = Child(hud.gameObject, "SocialHubButton");
		button.AddComponent<HUDElement>().ElementType = eHUDElement.SOCIAL_HUB;
		Button<OpenBattleLog>(button);
		// The chat's button opens the chat window on its rooms: the global, the gang's, the friends'.
		hud.chatButton.AddComponent<HUDElement>().ElementType = eHUDElement.CHAT;
		Button<OpenInGamePanel>(hud.chatButton).panel = PanelContainer.ContainerID.CHAT_WINDOW;
		// A friend's stronghold: the gift barrel to send him.
		GameObject friendLayer = hud.layers[(int)HUDPanel.Layer.FRIEND_STRONGHOLD].layerObject;
		GameObject gift = Child(friendLayer, "GiftBarrelItem");
		gift.AddComponent<BoxCollider>();
		FillFields(gift.AddComponent<GiftBarrelItem>());
	}
}
