/*
 * Drives the chat panel of the social hub: a list of channels (global, gang, and one per friend),
 * and an open conversation whose messages arrive from a swappable chat handler component. SetChat
 * or OpenPrevious shows the conversation view and calls SetChatHandler, which puts the matching
 * handler on this GameObject and points chatGrid and chatScroll at the right table. The handler
 * raises OnMessagesParsed, and MessagesParsed turns each ChatItem into a row under chatGrid. The
 * private Buffer keeps at most 20 rows and destroys the oldest row's object. The _resetChatScroll
 * flag is set wherever content changes and is used up by Reposition, so tables are re-laid out
 * only after real changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;

[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
public class SocialHubChat : MonoBehaviour {
	public GameObject playerOptions;
	public GameObject playerProfileButton;
	public LoadFriendStronghold visitButton;

	public GameObject tribeOptions;
	public GameObject requestDonationButton;
	public GameObject chatFilterButton;
	public GameObject viewGangInfoButton;
	public UILabel RequestButtonLabel;
	public UISprite RequestButtonSprite;
	public UILabel chatFilterLabel;

	public UITable globalChatGrid;
	public UITable tribeChatGrid;

	public GameObject sendButton;
	public UIInput input;
	public DisplayRudder rudderScript;
	public GameObject rudderPosition;
	public GameObject chatContent;

	public GameObject selectionContent;
	public UITable selectionGrid;

	public UILabel chatName;

	public GameObject SearchFriendsButton;
	public UIInput SearchInput;

	public UIScrollView selectionScroll;
	public ChannelSelectionItem globalChatSelection;
	public ChannelSelectionItem tribeChatSelection;

	public UIScrollView tribeChatScroll;
	public UIScrollView globalChatScroll;
	public TweenPosition tween;

	public enum ChatType
	{
		GlobalChat,
		TribeChat,
		PlayerChat
	}
	
	/// <summary>
	/// Holds the ChatItems whose rows are on screen; Awake gives it a capacity of 20.
	/// </summary>
	Buffer messages;
	/// <summary>
	/// Each new row is named from this counter, which then counts down, so rows get the names
	/// "32768", "32767" and so on.
	/// </summary>
	int messageIdx = 32768;
	
	UITable chatGrid;
	UIScrollView chatScroll;
	bool _resetChatScroll = true;
	List<ChannelSelectionItem> _friendChannels = new List<ChannelSelectionItem>();
	
	private static GameObject channelSelectionItem = null;
	private static GameObject chatItemObject = null;
	private static GameObject donationItemObject = null;
	
	/// <summary>
	/// Static, so the last opened channel survives when this panel is destroyed and built again;
	/// OpenPrevious reads it.
	/// </summary>
	private static ChatType previousType = ChatType.TribeChat;
	private static string previousPlayer = string.Empty;
	TribeChatListItem currentlyOpenItem;
	bool _newItemOpened = false;

	private string DefaultSearchText {
		get { return Language.Get("UI_LABEL_SEARCH_CHAT", "Text"); }
	}

	public bool FreezeCamera {
		get;
		private set;
	}

	/// <summary>
	/// Opens a channel that needs no player id and remembers it, with an empty player, for
	/// OpenPrevious.
	/// </summary>
	public void SetChat(ChatType type) {
		ShowChat();
		SetChatHandler(type, string.Empty);
		
		previousType = type;
		previousPlayer = string.Empty;
	}

	public void SetChat(ChatType type, string playerId) {
		ShowChat();
		SetChatHandler(type, playerId);

		previousType = type;
		previousPlayer = playerId;
		// The visit button targets the player whose private chat is open.
		visitButton.SetData(playerId, string.Empty, false);
	}

	/// <summary>
	/// A remembered gang chat is not reopened if the player no longer has a gang; the channel list
	/// is rebuilt instead.
	/// </summary>
	public void OpenPrevious() {
		if(previousType == ChatType.TribeChat && string.IsNullOrEmpty(GameManager.Instance.TribeId)) {
			HideChat();
			InitChannelSelection();
		}
		else {
			ShowChat();
			SetChatHandler(previousType, previousPlayer);
		}
	}

	void Awake() {
		if(SearchInput) {
			SearchInput.defaultText = DefaultSearchText;
			EventDelegate.Add(SearchInput.onChange, Search);
			UIEventListener.Get(SearchInput.gameObject).onClick += ClearText;
		}

		if(SearchFriendsButton) {
			UIEventListener.Get(SearchFriendsButton).onClick += SearchFriends;
		}

		// The camera is not frozen at start; OnGUIPressed sets this value from then on.
		FreezeCamera = false;

		// Hides the HUD chat element while this panel exists; OnDestroy shows it again.
		HUDElement.HideElement(eHUDElement.CHAT);
		messages = new Buffer(20);
	
		// These prefab fields are static, so each prefab is loaded only once and all instances
		// share it.
		if( channelSelectionItem == null )
		{
			channelSelectionItem = (GameObject)Resources.Load("GUI/Buttons/ChatChannelSelection");
		}
	
		if( chatItemObject == null )
		{
			chatItemObject = (GameObject)Resources.Load("GUI/Buttons/TribeChat_Item_New");
		}

		if( donationItemObject == null )
		{
			donationItemObject = (GameObject)Resources.Load("GUI/Buttons/TribeChat_DonationRequest");
		}
		
		if(sendButton) {
			UIEventListener.Get(sendButton).onClick += OnSendClicked;
		}
		if(requestDonationButton) {
			UIEventListener.Get(requestDonationButton).onClick += OnRequestDonationClicked;
		}
		if(viewGangInfoButton) {
			UIEventListener.Get(viewGangInfoButton).onClick += OnViewGangClicked;
		}
		
		if(input) {
			// Emoji are stripped as the player types, and text is capped at the network's maximum
			// message length.
			EventDelegate.Add(input.onChange, NetworkManager.RemoveEmoji);
			EventDelegate.Add(input.onSubmit, OnSubmit);
			input.characterLimit = NetworkManager.CHAT_MAX_MSG_LENGTH;
		}
		
		if(rudderScript) {
			if(rudderPosition) {
				rudderScript.Init(rudderPosition);
			}
			else {
				rudderScript.Init(gameObject);
			}
			// The rudder starts hidden; ShowChat and OnSubmit show it and MessagesParsed hides it
			// again.
			rudderScript.SetActive(false, 20);
			rudderVisible = false;
		}
		if(GameManager.Instance.TribeId != string.Empty) {
			ChatTimestampHandler.UpdateTimestamps();
		}
		
		HideChat();

		InitChannelSelection();
		StartCoroutine(UpdateCoroutine());

		if(playerProfileButton) {
			UIEventListener.Get(playerProfileButton).onClick += OpenPlayerProfile;
		}

		if(chatFilterButton) {
			UIEventListener.Get(chatFilterButton).onClick += OnFilterClicked;
		}
		if(chatFilterLabel) {
			chatFilterLabel.text = Language.Get("FILTER_SHOW_REQUESTS", "Text");
		}

		// This static event must be unsubscribed in OnDestroy, or it keeps calling into a
		// destroyed component.
		UICamera.onPress += OnGUIPressed;
	}

	void OnDestroy() {
		UICamera.onPress -= OnGUIPressed;
		HUDElement.ShowElement(eHUDElement.CHAT, true);
		
		if(requestDonationButton) {
			UIEventListener.Get(requestDonationButton).onClick -= OnRequestDonationClicked;
		}
		if(viewGangInfoButton) {
			UIEventListener.Get(viewGangInfoButton).onClick -= OnViewGangClicked;
		}
		if(sendButton) {
			UIEventListener.Get(sendButton).onClick -= OnSendClicked;
		}
		if(chatHandler) {
			chatHandler.OnMessagesParsed -= MessagesParsed;
		}

		if (SearchInput) {
			EventDelegate.Remove(SearchInput.onChange, Search);
			UIEventListener.Get(SearchInput.gameObject).onClick -= ClearText;
		}

		if(SearchFriendsButton) {
			UIEventListener.Get(SearchFriendsButton).onClick -= SearchFriends;
		}

		if(playerProfileButton) {
			UIEventListener.Get(playerProfileButton).onClick -= OpenPlayerProfile;
		}

		if(chatFilterButton) {
			UIEventListener.Get(chatFilterButton).onClick -= OnFilterClicked;
		}
	}

	/// <summary>
	/// Plays the open tween in reverse and returns its length in seconds, so the caller knows how
	/// long to wait; returns 0 if there is no tween.
	/// </summary>
	public float Close() {
		if(tween) {
			tween.PlayReverse();
			return tween.duration;
		}
		return 0;
	}

	void OnRequestDonationClicked(GameObject go) {
		if (string.IsNullOrEmpty(GameManager.Instance.TribeId)) return;

		JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		data.AddField("tribe", GameManager.Instance.TribeId);
		// The request time is stored and the request is sent only if the check passes.
		UnitManager.Instance.CanRequestConsumable(true, canRequest => {
			if (!canRequest) return;
			GameManager.Instance.DonationRequestTime = NetworkManager.Now;
			NetworkManager.Instance.Request(new UrlRequest("/gang_consumable/request/" + GameManager.Instance.PlayerId, new Hashtable { { "data", data.Print(false) } }));
			_resetChatScroll = true;
		});
	}

	/// <summary>
	/// The grid is emptied before the filter is toggled, so the handler's next parse refills it
	/// with the other kind of item.
	/// </summary>
	void OnFilterClicked(GameObject go) {
		EmptyGrid();
		chatHandler.ToggleFilter();
		if(chatFilterLabel) {
			string showRequests = Language.Get("FILTER_SHOW_REQUESTS", "Text");
			// The label is toggled by comparing its text with the localized "show requests"
			// string, so the label text itself stores which state the filter is in.
			if(showRequests == chatFilterLabel.text) {
				chatFilterLabel.text = Language.Get("FILTER_SHOW_CHAT", "Text");
			}
			else {
				 chatFilterLabel.text = showRequests;
			}
		}
	}

	void OnViewGangClicked(GameObject go) {
		if(string.IsNullOrEmpty(GameManager.Instance.TribeId)) {
			return;
		}

		GUIManager.Instance.ShowProfile(GameManager.Instance.TribeId, PanelContainer.ContainerID.GANGPROFILE);
	}

	/// <summary>
	/// Unsubscribes from the old handler before destroying it, so a late parse cannot add rows
	/// through it. Private chat reuses the tribe grid and scroll view and shows the player options
	/// instead of the gang options.
	/// </summary>
	void SetChatHandler(ChatType type, string playerId) {
		if(chatHandler) {
			chatHandler.OnMessagesParsed -= MessagesParsed;
			Destroy(chatHandler);
		}
		switch(type) {
			case ChatType.GlobalChat:
				chatHandler = gameObject.AddComponent<GlobalChatHandler>();
				chatGrid = globalChatGrid;
				chatScroll = globalChatScroll;
				
				NGUITools.SetActive(globalChatScroll.gameObject, true);
				NGUITools.SetActive(tribeChatScroll.gameObject, false);
				
				NGUITools.SetActive(playerOptions, false);
				NGUITools.SetActive(tribeOptions, false);
				break;
			case ChatType.TribeChat:
				chatHandler = gameObject.AddComponent<TribeChatHandler>();
				chatGrid = tribeChatGrid;
				chatScroll = tribeChatScroll;

				NGUITools.SetActive(globalChatScroll.gameObject, false);
				NGUITools.SetActive(playerOptions, false);
				NGUITools.SetActive(tribeChatScroll.gameObject, true);
				
				NGUITools.SetActive(tribeOptions, true);
				break;
			case ChatType.PlayerChat:
				chatHandler = gameObject.AddComponent<PlayerChatHandler>();
				PlayerChatHandler p = (PlayerChatHandler)chatHandler;
				p.OtherPlayer = playerId;
				chatGrid = tribeChatGrid;
				chatScroll = tribeChatScroll;
				
				NGUITools.SetActive(globalChatScroll.gameObject, false);
				NGUITools.SetActive(tribeOptions, false);
				NGUITools.SetActive(tribeChatScroll.gameObject, true);
				
				NGUITools.SetActive(playerOptions, true);
				break;
			default:
				return;
		}
		chatHandler.OnMessagesParsed += MessagesParsed;
		SetChatName(type, playerId);
	}

	void OpenPlayerProfile(GameObject go) {
		if(GUIManager.Instance) {
			GUIManager.Instance.ShowProfile(previousPlayer, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}

	private int _nameRequestId = -1;
	void SetChatName(ChatType type, string playerId) {
		if(!chatName) {
			return;
		}

		switch(type) {
			case ChatType.GlobalChat:
				chatName.text = Language.Get("UI_LABEL_GLOBAL", "Text");
				break;
			case ChatType.TribeChat:
				chatName.text = Language.Get("UI_LABEL_GANG_CHAT", "Text");
				break;
			case ChatType.PlayerChat:
				// The id is kept so that HideChat can cancel the request if the channel list is
				// shown before the name arrives.
				_nameRequestId = NetworkManager.Instance.Request(new GetPlayerInfoRequest(playerId, true, (string obj) => {
					// The reply can arrive after this component is destroyed; Unity's equality
					// then reports it as null and the callback stops.
					if (this == null) return;
					PlayerInfo playerInfo = new PlayerInfo(playerId, new JALROTIA_JSONObject(obj, -2, false, false));
					chatName.text = playerInfo.name;
					if (visitButton != null) {
						visitButton.SetName(playerInfo.name);
					}
				}));
				break;
		}
	}
	
	/// <summary>
	/// Returns to the channel list: hides the conversation, clears the selection grid and cancels
	/// any pending name request.
	/// </summary>
	void HideChat() {
		NGUITools.SetActive(chatContent, false);

		if(selectionGrid) {
			foreach(Transform transform in selectionGrid.transform) {
				Destroy(transform.gameObject);
			}
			selectionGrid.Reposition();
		}

		if(_nameRequestId != -1) {
			NetworkManager.Instance.CancelRequest(_nameRequestId);
			_nameRequestId = -1;
		}

		if(selectionScroll) {
			selectionScroll.ResetPosition();
		}
	}
	
	/// <summary>
	/// Shows the conversation view with an empty grid and sets the reset flag, so the first batch
	/// of messages lays out the grid and scrolls it from the start.
	/// </summary>
	void ShowChat() {
		_resetChatScroll = true;
		NGUITools.SetActive(chatContent, true);
		EmptyGrid();
		if (rudderScript) {
			rudderScript.SetActive(true);
			rudderVisible = true;
		}
	}
	
	void EmptyGrid() {
		if(chatGrid) {
			foreach(Transform transform in chatGrid.transform) {
				// Destroy takes effect at the end of the frame, so Reposition may still count
				// these rows in this frame.
				Destroy(transform.gameObject);
			}
			chatGrid.Reposition();
		}
	}

	void SearchFriends(GameObject go) {
		if(GUIManager.Instance) {
			GUIManager.Instance.ShowProfile(string.Empty, PanelContainer.ContainerID.SOCIAL_HUB);
			if(SocialHubMenu.Instance) {
				SocialHubMenu.Instance.SearchPlayer(go);
			}
		}
	}

	ChatHandler chatHandler;

	void OnSendClicked(GameObject go) {
		OnSubmit();
	}

	/// <summary>
	/// Called by the active handler with each parsed batch. Any rows added set the reset flag; an
	/// empty batch only hides the rudder, and Reposition then does nothing unless the flag was
	/// already set.
	/// </summary>
	void MessagesParsed(List<ChatItem> items) {
		if(rudderVisible) {
			rudderScript.SetActive(false);
			rudderVisible = false;
		}
		bool shouldRepos = false;
		for(int i=0; i<items.Count; ++i) {
			ChatItem item = items[i];
			CreateDefaultItem(item);
			shouldRepos = true;
		}
		if(shouldRepos) {
			_resetChatScroll = true;
		}
		Reposition();
	}
	
	void CreateDefaultItem(ChatItem item) {
		// A gang mate's request for consumables is a line of its own, with the donate button.
		GameObject itemObject = item.donationRequest ? donationItemObject : chatItemObject;
		if(itemObject == null) {
			return;
		}
		GameObject newElement = Instantiate(itemObject) as GameObject;
		// Adding the 21st item drops the first one and destroys its row before the new row is
		// parented.
		messages.Add(item);
		newElement.name = (messageIdx--).ToString();
		item.gameObject = newElement;
		
		Transform newTransform = newElement.transform;
		newTransform.parent = chatGrid.transform;
		newTransform.localScale = Vector3.one;

		newElement.layer = chatGrid.gameObject.layer;

		TribeChatDonation donation = newElement.GetComponentInChildren<TribeChatDonation>();
		if(donation) {
			donation.parentPanel = this;
			// A donation row is set up here and the method returns, so it never gets the chat-row
			// setup below.
			donation.Init(item.senderId, GameManager.Instance.TribeId, item.donationId, chatHandler as TribeChatHandler);
			donation.Refresh(newElement, item);
			return;
		}

		TribeChatListItem chatListItem = newElement.GetComponentInChildren<TribeChatListItem>();
		if(!chatListItem) {
			return;
		}
		
		if(chatListItem.Logo) {
			chatListItem.Logo.SetActive(false);
		}
		// System messages come first, then gang chat, which needs the tribe handler; global and
		// private rows also get a logo.
		if (item.systemMessage) {
			chatListItem.InitSystemMessage(item.senderId, chatHandler.GetChatType());
		}
		else if (chatHandler.GetChatType() == ChatType.TribeChat) {
			chatListItem.InitTribeChat(item.senderId, GameManager.Instance.TribeId, chatHandler as TribeChatHandler);
		}
		else {
			chatListItem.Init(item.senderId, chatHandler.GetChatType());
			chatListItem.InitLogo(item);
		}
		chatListItem.parentPanel = this;
		chatListItem.Refresh(newElement, item);
		chatListItem.CloseOptions();
	}
	
	/// <summary>
	/// Restarts each row's role coroutine on this component, for both chat rows and donation rows.
	/// </summary>
	public void RefreshTribeRoles() {
		if(chatGrid) {
			foreach(TribeChatListItem chatListItem in chatGrid.GetComponentsInChildren<TribeChatListItem>()) {
				if(chatListItem) {
					StartCoroutine(chatListItem.SetRole(true));
				}
			}
		
			foreach(TribeChatDonation chatListItem in chatGrid.GetComponentsInChildren<TribeChatDonation>()) {
				if(chatListItem) {
					StartCoroutine(chatListItem.SetRole(true));
				}
			}
		}
	}

	[Obfuscation(Feature = "renaming")]
	void OnSubmit() {
		if(!input) {
			return;
		}

		if(!chatHandler) {
			return;
		}

		// The field is cleared right after the text is handed to the handler, and the rudder stays
		// visible until the next parsed batch arrives.
		chatHandler.SubmitMessage(input.value);
		input.value = string.Empty;
		if(rudderScript) {
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}

		_resetChatScroll = true;
	}
	
	/// <summary>
	/// Sorts friends for the channel list. If exactly one of the two has unread messages, that one
	/// comes first: 3 unread against 0 gives 0.CompareTo(3) = -1, so p1 goes first. Otherwise the
	/// later chat timestamp comes first, then the name, compared in upper case. If there is no
	/// GameManager, all friends count as equal.
	/// </summary>
	private int SortMessages(PlayerInfo p1, PlayerInfo p2) {
		if(!GameManager.Instance) {
			return 0;
		}
	
		ChatMessageCountHandler counter = GameManager.Instance.GetChatMessageCounter();
		
		long time1 = 0;
		long time2 = 0;
		int count1 = 0, count2= 0;
		if(ChatTimestampHandler.instance != null) {
			DateTime t = ChatTimestampHandler.instance.GetTimestamp(p1.id);
			time1 = t.Ticks;
			time2 = ChatTimestampHandler.instance.GetTimestamp(p2.id).Ticks;
		}
		
		if(counter != null) {
			count1 = counter.GetUnread(p1.id);
			count2 = counter.GetUnread(p2.id);
		}

	    if((count1 != 0 && count2 == 0) || (count1 == 0 && count2 != 0)) {
			if(count1 + count2 > 0) {
				return count2.CompareTo(count1);
			}
		}

		if(time1 != time2) {
			return time2.CompareTo(time1);
		}
		
		return string.Compare(p1.name.ToUpper(), p2.name.ToUpper());
	}
	
	void InitChannelSelection() {
		_friendChannels.Clear();

		if(SearchInput) {
			// Setting the field to the placeholder text makes Search show every friend.
			SearchInput.value = DefaultSearchText;
			SearchInput.Submit();
		}
		
		NGUITools.SetActive(tribeOptions, false);
		NGUITools.SetActive(playerOptions, false);

		if(chatName) {
			chatName.text = Language.Get("UI_TITLE_CHAT_ROOMS", "Text");
		}
		
		if(!selectionGrid) {
			return;
		}

		if(globalChatSelection) {
			globalChatSelection.InitGlobalItem(this);
		}
		
		if(tribeChatSelection) {
			// The gang entry is set up even when TribeId is empty; it reads name and id from
			// GameManager as they are.
			tribeChatSelection.InitTribeItem(this, GameManager.Instance.TribeInfo.name, GameManager.Instance.TribeId, GameManager.Instance.GetChatMessageCounter());
		}

		List<PlayerInfo> players = GameManager.Instance.GetFriendsInfo();
		players.Sort(SortMessages);

		// With friends, the search field is shown and the find-friends button hidden; with no
		// friends, only the search field is hidden.
		if(players.Count > 0) {
			NGUITools.SetActive(SearchFriendsButton, false);
			if(SearchInput) {
				NGUITools.SetActive(SearchInput.gameObject, true);
			}
			for(int i=0; i<players.Count; ++i) {
				AddFriendChatSelection(players[i]);
			}
		}
		else {
			if(SearchInput) {
				NGUITools.SetActive(SearchInput.gameObject, false);
			}
		}

		_resetChatScroll = true;
		
		Reposition();
	}
	
	/// <summary>
	/// Clears the highlight on the global and gang entries when a channel is chosen.
	/// </summary>
	public void OnChatSelected()
	{
		globalChatSelection.selected.SetActive(false);
		tribeChatSelection.selected.SetActive(false);
	}
	
	void AddFriendChatSelection(PlayerInfo info) {
		if(!channelSelectionItem) {
			return;
		}
	
		GameObject newElement = Instantiate(channelSelectionItem) as GameObject;
		newElement.name = info.name;
		ChannelSelectionItem channel = newElement.GetComponent<ChannelSelectionItem>();
		if(channel) {
			// Only entries that have a ChannelSelectionItem are added to _friendChannels, so
			// Search never hides entries without one.
			channel.InitFriendItem(this, info.name, info.id, GameManager.Instance.GetChatMessageCounter());			
			_friendChannels.Add(channel);
		}

		Transform newTransform = newElement.transform;
		newTransform.parent = selectionGrid.transform;
		newTransform.localScale = Vector3.one;
		
		newElement.layer = selectionGrid.gameObject.layer;
	}

	/// <summary>
	/// Only one row keeps its options open at a time. Clicking the open row again closes it, and
	/// clicking another row closes the old one and opens the new one.
	/// </summary>
	internal void ItemClicked(TribeChatListItem chatListItem) {
		if(currentlyOpenItem != null) {
			currentlyOpenItem.CloseOptions();
			if(currentlyOpenItem == chatListItem) {
				currentlyOpenItem = null;
				Reposition();
				return;
			}
		}
		currentlyOpenItem = chatListItem;
		_newItemOpened = true;
		Reposition();
	}
	
	/// <summary>
	/// Does nothing while _resetChatScroll is false. The flag is cleared only in the chatScroll
	/// branch, so with no chat scroll view every later call lays out the tables again.
	/// </summary>
	void Reposition() {
		if(chatGrid && _resetChatScroll) {
			chatGrid.Reposition();
		}
		if(selectionGrid && _resetChatScroll) {
			selectionGrid.Reposition();
		}
		if(selectionScroll && _resetChatScroll) {
			selectionScroll.ResetPosition();
		}
		if(chatScroll && _resetChatScroll) {
			_resetChatScroll = false;
			chatScroll.ResetPosition();
		}
		if(_newItemOpened) {
			_newItemOpened = false;
		}
	}
	
	void OnGUIPressed(GameObject go, bool state) {
		// The camera freezes only while a press is down and over UI; releasing the press always
		// unfreezes it.
		bool freeze = state && UICamera.currentTouch.isOverUI;
		FreezeCamera = freeze;
	}
	
	bool rudderVisible;

	[Obfuscation(Feature = "renaming")]
	IEnumerator UpdateCoroutine() {
		while(true) {
			if(!requestDonationButton) {
				yield break;
			}
		
			TimeSpan timeToRequest = UnitManager.Instance.GetTimeUntilNextRequest();
			
			if(RequestButtonLabel) {
				if(timeToRequest > TimeSpan.Zero) {
					// A remaining time of zero or less shows the request label instead of a
					// countdown.
					RequestButtonLabel.text = ToolKit.GetTimeAsStringHoursMinutesOnly(timeToRequest);
				}
				else {
					RequestButtonLabel.text = Language.Get("UI_BUTTON_REQUEST", "Text");
				}
			}

			if(RequestButtonSprite) {
				// The callback can run later, so each widget is checked again before it is
				// colored.
				UnitManager.Instance.CanRequestConsumable(false, canRequest => {
					Color buttonColor = canRequest ? Color.white : Color.gray;
					if(RequestButtonSprite) {
						RequestButtonSprite.color = buttonColor;
					}
					if(RequestButtonLabel) {
						RequestButtonLabel.color = buttonColor;
					}
				});
			}

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Clicking the search field empties it; Submit then runs the change handlers, so every friend
	/// is shown again.
	/// </summary>
	void ClearText(GameObject go) {
		if (SearchInput.label) {
			SearchInput.label.text = string.Empty;
		}
		SearchInput.value = string.Empty;
		SearchInput.Submit();
	}

	[Obfuscation(Feature = "renaming")]
	void Search() {
		foreach (ChannelSelectionItem channel in _friendChannels) {
			// Placeholder text shows every friend; any other value is a case-insensitive substring
			// match, so "an" shows "Dana".
			channel.gameObject.SetActive(SearchInput.value == DefaultSearchText || channel.Name.ToLower().Contains(SearchInput.value.ToLower()));
		}
		selectionGrid.Reposition();
		selectionScroll.ResetPosition();
	}

	/// <summary>
	/// A queue with an optional cap; with no cap, Count never equals -1 and the queue grows without
	/// limit.
	/// </summary>
	private class Buffer : Queue<ChatItem> {
		private int? maxCapacity { get; set; }

		public Buffer() {
			maxCapacity = null;
		}

		public Buffer(int capacity) {
			maxCapacity = capacity;
		}

		public void Add(ChatItem newElement) {
			if (Count == (maxCapacity ?? -1)) {
				ChatItem item = Dequeue();
				// DestroyImmediate removes the old row at once instead of at the end of the frame.
				if (item.gameObject != null) DestroyImmediate(item.gameObject);
			}
			Enqueue(newElement);
		}
	}
}
