/*
 * Loads and shows one player's profile. Init records the player id, hides the content behind a
 * DisplayRudder, fills in what is known locally (XP bar, friend buttons, leader icon) and asks the
 * server for the player's info. The reply in OnPlayerReceived starts more requests: the player's
 * gang (OnPlayerTribeReceived, or InitTribeGroup with OnMyTribeReceived when there is none), the
 * viewer's own gang (YourRank) and the gang-invite status (OnInviteStatusReceived). Three flags,
 * playerInfoDone, gangInfoDone and myGangInfoDone, record which branches have finished, and
 * CheckRudder reveals the content only when all three are set, so a finishing branch must set its
 * flag and call CheckRudder. The viewer's role (myRole) and the shown player's role (selectedRole)
 * decide which promote, demote, kick and invite controls are prepared, and handlers added in
 * OnEnable are removed again in OnDisable.
 */
using DeltaDNA;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class PlayerProfile : BaseTribePanel
{
	public struct PlayerData
	{
		public string name;

		public int notoriety;

		public string rank;

		public int level;

		public bool applicant;

		public string id;

		public PlayerData(string name, int notoriety, string rank, int level, bool applicant, string id)
		{
			this.name = name;
			this.notoriety = notoriety;
			this.rank = rank;
			this.level = level;
			this.applicant = applicant;
			this.id = id;
		}
	}

	/// <summary>
	/// Id of the player being shown, set by Init and read by every later request and button
	/// handler; Refresh treats the empty string as no player loaded and does nothing.
	/// </summary>
	internal string selectedPlayer = string.Empty;

	/// <summary>
	/// Set at the end of OnPlayerReceived; CheckRudder needs it together with gangInfoDone and
	/// myGangInfoDone.
	/// </summary>
	private bool playerInfoDone;

	/// <summary>
	/// Set by whichever gang branch finishes: OnPlayerTribeReceived, InitTribeGroup when the viewer
	/// has no gang, or UpdatePlayerInviteButton and OnInviteStatusReceived.
	/// </summary>
	private bool gangInfoDone;

	/// <summary>
	/// Set when the viewer's own gang check is over, either in OnPlayerReceived when no YourRank
	/// request is needed or in YourRank when the viewer cannot invite. Init leaves it as it was;
	/// Refresh clears it.
	/// </summary>
	private bool myGangInfoDone;

	/// <summary>
	/// When true and GUIManager records a previous panel, OnPlayerReceived retargets the back
	/// button to reopen the shown player's gang.
	/// </summary>
	private bool fromGangProfile;

	public DisplayRudder mainRudderScript;

	public GameObject mainRudderPosition;

	/// <summary>
	/// Makes DisplayRudder.Init run once per panel instance instead of on every Init.
	/// </summary>
	private bool mainRudderInitDone;

	public InviteFriend inviteFriendScript;

	public RemoveFriend removeFriendScript;

	public GameObject pendingFriendRequest;

	public GameObject hidableObjectsGroup;

	public GameObject playerBackButton;

	public GameObject playerInviteButton;

	public GameObject hiddableGroup;

	/// <summary>
	/// Derived in YourRank: the viewer is leader or officer, the shown player has no gang and the
	/// viewer's gang has at most 50 members. It is not reset between loads, so it keeps its last
	/// value when the viewer's id is not found in the member list.
	/// </summary>
	private bool canInvite;

	/// <summary>
	/// Chooses which set of texts SendInvite puts on the InviteMessage.
	/// </summary>
	private bool enoughNotoriety;

	/// <summary>
	/// Shown player's name, cached from the player info for the {X} placeholder of the invite
	/// texts.
	/// </summary>
	private string InvitedPlayerName = string.Empty;

	/// <summary>
	/// Viewer's gang name from YourRank, used for the {Y} placeholder of the invite text.
	/// </summary>
	private string ownTribeName = string.Empty;

	/// <summary>
	/// Minimum notoriety the viewer's gang asks of applicants (apply_notority_req); 0 when the
	/// field is absent or YourRank has not run.
	/// </summary>
	private int noterietyRequirement;

	/// <summary>
	/// Member count of the shown player's gang, shown as "N / 50"; updated only when that gang's
	/// member list has entries.
	/// </summary>
	private int playerGangMembersCount;

	/// <summary>
	/// Size of the viewer's own gang from YourRank, compared with the cap of 50 in the invite
	/// checks.
	/// </summary>
	private int myGangMembersCount;

	private int tribeNotoriety;

	private BaseTribePanel.TribeRole myRole;

	private BaseTribePanel.TribeRole selectedRole;

	public GameObject promoteButton;

	public PromoteMember promoteScript;

	public GameObject demoteButton;

	public DemoteMember demoteScript;

	public GameObject kickButton;

	public KickMember kickScript;

	public GameObject enterButton;

	public GameObject _facebookObject;

	public UITexture _facebookImage;

	public GameObject playerTribe;

	public UILabel playerRankLabel;

	public UILabel playerClanName;

	public UISprite playerClanBGLeft;

	public UISprite playerClanBGRight;

	public UISprite playerClanBGCenter;

	public UISprite playerClanIcon;

	public GameObject ClanIconDummyLocation;

	public UISprite playerClanEdge;

	public UISprite playerClanSymbol;

	public UILabel playerText;

	public UILabel playerLevel;

	public UILabel playerNotoriety;

	public UILabel leaderText;

	public UISprite leaderIcon;

	public UILabel memberCountLabel;

	public UILabel notorietyAmountLabel;

	public UILabel XPLabel;

	public GameObject XPContainer;

	public UISprite XPBar;

	public GameObject hidableLeftButtons;

	public GameObject MSGButton;

	public UISprite MSGButtonBack;

	public UISprite MSGButtonIcon;

	public UILabel noAlligienceTxt;

	public GameObject _changePlayerName;

	public GameObject _countryInfo;

	public UISprite _countryFlag;

	public GameObject _alienMask;

	public UILabel _buffLabel;

	/// <summary>
	/// Full width of the XP bar, captured from the sprite the first time the bar is drawn; 0 means
	/// not captured yet. It is needed because XPBar.width is overwritten with the scaled width, so
	/// reading it again would scale an already shrunk bar.
	/// </summary>
	private float xpBarWidth;

	/// <summary>
	/// True only while the shown player is a friend; SendMSG opens chat only when it is set.
	/// </summary>
	private bool _canSenMessage;

	/// <summary>
	/// Gang id of the shown player from the latest player info; empty when the player has no gang,
	/// which YourRank requires before the viewer may invite.
	/// </summary>
	private string playerTribeID = string.Empty;

	public bool FromGangProfile
	{
		get
		{
			return fromGangProfile;
		}
		set
		{
			fromGangProfile = value;
		}
	}

	/// <summary>
	/// Each handler added here has a matching removal in OnDisable; keeping the pairs in step stops
	/// a handler from running twice after the panel is re-enabled and stops the static GameManager
	/// events from calling a disabled panel.
	/// </summary>
	private void OnEnable()
	{
		if (promoteScript != null)
		{
			promoteScript.RefreshCallback += Refresh;
		}
		if (demoteScript != null)
		{
			demoteScript.RefreshCallback += Refresh;
		}
		if (kickScript != null)
		{
			kickScript.RefreshCallback += Refresh;
		}
		if (inviteFriendScript != null)
		{
			inviteFriendScript.RefreshCallback += FriendRequestClicked;
		}
		if (removeFriendScript != null)
		{
			removeFriendScript.RefreshCallback += FriendRemoveClicked;
		}
		if (playerInviteButton != null)
		{
			UIEventListener.Get(playerInviteButton).onClick += SendInvite;
		}
		if (MSGButton != null)
		{
			UIEventListener.Get(MSGButton).onClick += SendMSG;
		}
		GameManager.OnFriendInvitesUpdated += RefreshFriendButtons;
		GameManager.OnFriendsUpdated += RefreshFriendButtons;
	}

	private void OnDisable()
	{
		if (promoteScript != null)
		{
			promoteScript.RefreshCallback -= Refresh;
		}
		if (demoteScript != null)
		{
			demoteScript.RefreshCallback -= Refresh;
		}
		if (kickScript != null)
		{
			kickScript.RefreshCallback -= Refresh;
		}
		if (inviteFriendScript != null)
		{
			inviteFriendScript.RefreshCallback -= FriendRequestClicked;
		}
		if (removeFriendScript != null)
		{
			removeFriendScript.RefreshCallback -= FriendRemoveClicked;
		}
		if (playerInviteButton != null)
		{
			UIEventListener.Get(playerInviteButton).onClick -= SendInvite;
		}
		if (MSGButton != null)
		{
			UIEventListener.Get(MSGButton).onClick -= SendMSG;
		}
		GameManager.OnFriendInvitesUpdated -= RefreshFriendButtons;
		GameManager.OnFriendsUpdated -= RefreshFriendButtons;
		// Init hides the HUD buttons while the panel is up, so disabling the panel brings them
		// back.
		HUDElement.ShowAllHudButtons();
	}

	/// <summary>
	/// Callback for promote, demote and kick: shows the rudder again and reloads the same player
	/// with all three completion flags cleared, including myGangInfoDone, which Init alone does not
	/// clear.
	/// </summary>
	private void Refresh()
	{
		SetRudder(true);
		if (selectedPlayer != string.Empty)
		{
			playerInfoDone = false;
			gangInfoDone = false;
			myGangInfoDone = false;
			Init(selectedPlayer);
		}
	}

	internal override void RefreshPanel(GameObject panelObject)
	{
		UpdatePlayerInviteButton();
	}

	/// <summary>
	/// Decides whether the gang-invite button may appear. The button is hidden first and only
	/// OnInviteStatusReceived can show it again. Without a GameManager, a NetworkManager or a gang
	/// of the viewer's own, the gang branch is just marked done.
	/// </summary>
	private void UpdatePlayerInviteButton()
	{
		NGUITools.SetActive(playerInviteButton, false);
		if (GameManager.Instance && NetworkManager.Instance && !string.IsNullOrEmpty(GameManager.Instance.TribeId))
		{
			// Trace: a MEMBER in a 30-member gang skips the server and the button stays hidden; an
			// OFFICER, or any role in a gang of 51 or more, asks the server whether the player is
			// already invited.
			if (myRole != TribeRole.LEADER && myRole != TribeRole.OFFICER && myGangMembersCount <= 50)
			{
				gangInfoDone = true;
				CheckRudder();
			}
			else
			{
				// The path is /is_invited/ followed by the viewer's gang id and the shown player's
				// id; the reply goes to OnInviteStatusReceived, which sets gangInfoDone.
				NetworkManager.Instance.SecureRequest(new UrlRequest("/is_invited/" + GameManager.Instance.TribeId + "/" + selectedPlayer, null, OnInviteStatusReceived));
			}
		}
		else
		{
			gangInfoDone = true;
			CheckRudder();
		}
	}

	private void OnInviteStatusReceived(string data)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// reply that arrives after the panel was destroyed is dropped here.
		if (!(this == null))
		{
			gangInfoDone = true;
			CheckRudder();
			JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
			// A player not invited yet can be invited.
			bool invited = json.HasField("invited") && json["invited"].b;
			NGUITools.SetActive(playerInviteButton, !invited);
		}
	}

	/// <summary>
	/// Rebuilds the friend controls from GameManager's friend and sent-invitation lists, and runs
	/// when either list changes. The add-friend button is always hidden here. A friend gets the
	/// remove button and messaging; a non-friend gets the pending marker only if an invitation was
	/// already sent, and messaging is greyed out.
	/// </summary>
	private void RefreshFriendButtons()
	{
		if (!(this == null))
		{
			if (inviteFriendScript != null)
			{
				NGUITools.SetActive(inviteFriendScript.gameObject, false);
			}
			if (GameManager.Instance != null && GameManager.Instance.IsFriend(selectedPlayer))
			{
				NGUITools.SetActive(pendingFriendRequest, false);
				if (removeFriendScript != null)
				{
					NGUITools.SetActive(removeFriendScript.gameObject, true);
				}
				SetMessageEnabled(true);
			}
			else
			{
				bool state = false;
				if (GameManager.Instance != null)
				{
					state = GameManager.Instance.IsInvitationSent(selectedPlayer);
				}
				NGUITools.SetActive(pendingFriendRequest, state);
				if (removeFriendScript != null)
				{
					NGUITools.SetActive(removeFriendScript.gameObject, false);
				}
				SetMessageEnabled(false);
			}
		}
	}

	/// <summary>
	/// Starts a load for playerId: the parts that depend on server data are hidden and the rudder
	/// shown, local data is filled in at once, and the player-info request goes out near the end,
	/// after selectedPlayer has been set.
	/// </summary>
	internal override void Init(string playerId)
	{
		playerInfoDone = false;
		gangInfoDone = false;
		selectedPlayer = playerId;
		if (hidableObjectsGroup != null)
		{
			NGUITools.SetActive(hidableObjectsGroup, false);
		}
		// The DisplayRudder is anchored to mainRudderPosition if one is assigned, otherwise to
		// this panel's own object.
		if (mainRudderScript != null && !mainRudderInitDone)
		{
			if (mainRudderPosition)
			{
				mainRudderScript.Init(mainRudderPosition);
			}
			else
			{
				mainRudderScript.Init(base.gameObject);
			}
			mainRudderInitDone = true;
		}
		SetRudder(true);
		// The gang block stays hidden and the no-allegiance text shows until OnPlayerTribeReceived
		// swaps them.
		if (hiddableGroup)
		{
			NGUITools.SetActive(hiddableGroup, false);
			NGUITools.SetActive(noAlligienceTxt.gameObject, true);
		}
		if (playerTribe)
		{
			NGUITools.SetActive(playerTribe, false);
		}
		if (playerClanName)
		{
			playerClanName.text = string.Empty;
		}
		if (_changePlayerName)
		{
			NGUITools.SetActive(_changePlayerName, false);
		}
		bool isSelf = false;
		if (GameManager.Instance != null)
		{
			isSelf = (selectedPlayer == GameManager.Instance.PlayerId);
		}
		if (XPContainer != null)
		{
			NGUITools.SetActive(XPContainer, isSelf);
		}
		if (hidableLeftButtons != null)
		{
			NGUITools.SetActive(hidableLeftButtons, !isSelf);
		}
		// Only the viewer's own XP is known locally. Example: XP 1500, XPCurrentLevel 1000 and
		// XPNext 2000 give the label "500 / 1000" and progress 0.5, so a bar 200 wide is drawn 100
		// wide.
		if (GameManager.Instance != null && isSelf)
		{
			int xpInLevel = GameManager.Instance.XP - GameManager.Instance.XPCurrentLevel;
			int xpLevelRange = GameManager.Instance.XPNext - GameManager.Instance.XPCurrentLevel;
			if (XPLabel != null)
			{
				// A negative range, with XPNext below the level start, is read as having no next
				// level, so the max-level text replaces the numbers.
				if (xpLevelRange < 0)
				{
					XPLabel.text = Language.Get("UI_MAX_LEVEL");
				}
				else
				{
					XPLabel.text = xpInLevel + " / " + xpLevelRange;
				}
				if (XPBar && GameManager.Instance.XPNext > 0)
				{
					if (xpBarWidth == 0f)
					{
						xpBarWidth = XPBar.width;
					}
					XPBar.gameObject.SetActive(true);
					float progress = (float)(GameManager.Instance.XP - GameManager.Instance.XPCurrentLevel) / (float)(GameManager.Instance.XPNext - GameManager.Instance.XPCurrentLevel);
					XPBar.width = Mathf.RoundToInt(xpBarWidth * progress);
					// At the very start of a level progress is 0 and the width rounds to 0, so the
					// bar is switched off.
					if (XPBar.width <= 0)
					{
						XPBar.gameObject.SetActive(false);
					}
				}
			}
			if (_changePlayerName)
			{
				NGUITools.SetActive(_changePlayerName, true);
			}
		}
		else
		{
			// For another player the add-friend and remove-friend scripts are pointed at that
			// player's id.
			if (inviteFriendScript != null)
			{
				inviteFriendScript.init(playerId);
			}
			if (removeFriendScript != null)
			{
				removeFriendScript.init(playerId);
			}
		}
		if (playerInviteButton)
		{
			NGUITools.SetActive(playerInviteButton, false);
		}
		if (inviteFriendScript != null)
		{
			NGUITools.SetActive(inviteFriendScript.gameObject, false);
		}
		// Same friend-button logic as RefreshFriendButtons, applied at once before any server
		// reply.
		if (GameManager.Instance != null && GameManager.Instance.IsFriend(selectedPlayer))
		{
			NGUITools.SetActive(pendingFriendRequest, false);
			if (removeFriendScript != null)
			{
				NGUITools.SetActive(removeFriendScript.gameObject, true);
			}
			SetMessageEnabled(true);
		}
		else
		{
			bool state = false;
			if (GameManager.Instance != null)
			{
				state = GameManager.Instance.IsInvitationSent(selectedPlayer);
			}
			NGUITools.SetActive(pendingFriendRequest, state);
			if (removeFriendScript != null)
			{
				NGUITools.SetActive(removeFriendScript.gameObject, false);
			}
			SetMessageEnabled(false);
		}
		// The viewer's own leader comes from LeaderManager; for anyone else a grey no-leader icon
		// stands until OnPlayerReceived reads the leader field.
		if (GameManager.Instance.PlayerId == playerId)
		{
			UpdateLeaderIcon(LeaderManager.Instance.Leader, LeaderManager.Instance.Leader_XPLevel);
		}
		else
		{
			UpdateLeaderIcon(UnitTypes.NONE, 0);
		}
		NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(playerId, true, OnPlayerReceived));
		if (removeFriendScript)
		{
			if (GameManager.Instance)
			{
				// Only in-game friends get a remove button here; Facebook, Game Center and unknown
				// entries hide it. RefreshFriendButtons, run again at the end of OnPlayerReceived
				// and on friend events, later sets this button by IsFriend alone.
				switch (GameManager.Instance.GetFriendInfo(playerId).friendType)
				{
				case FriendType.UNKNOWN:
				case FriendType.FACEBOOK:
				case FriendType.GAME_CENTER:
					NGUITools.SetActive(removeFriendScript.gameObject, false);
					break;
				case FriendType.IN_GAME:
					NGUITools.SetActive(removeFriendScript.gameObject, true);
					break;
				}
			}
			else
			{
				NGUITools.SetActive(removeFriendScript.gameObject, false);
			}
		}
		HUDElement.HideAllHudButtons();
	}

	/// <summary>
	/// The message button stays clickable when disabled; it is only tinted grey, and SendMSG then
	/// shows a refusal instead of opening chat.
	/// </summary>
	private void SetMessageEnabled(bool state)
	{
		_canSenMessage = state;
		Color color = (state ? Color.white : Color.gray);
		if (MSGButtonIcon != null)
		{
			MSGButtonIcon.color = color;
		}
		if (MSGButtonBack)
		{
			MSGButtonBack.color = color;
		}
	}

	/// <summary>
	/// Used when the shown player has no gang: shows a neutral white emblem with symbol 1 and the
	/// short not-available name, then loads the viewer's own gang so myRole is known for the invite
	/// check. If the viewer has no gang either, the gang branch finishes here.
	/// </summary>
	private void InitTribeGroup()
	{
		if (playerClanIcon != null && ClanIconDummyLocation != null)
		{
			playerClanIcon.transform.position = ClanIconDummyLocation.transform.position;
		}
		if (playerClanName != null)
		{
			playerClanName.text = Language.Get("NOT_AVAILABLE_SHORT");
		}
		if (playerClanBGCenter != null && playerClanBGLeft != null && playerClanBGRight != null && playerClanIcon != null && playerClanEdge != null && playerClanSymbol != null)
		{
			UISprite clanCenter = playerClanBGCenter;
			Color color = Color.white;
			playerClanSymbol.color = color;
			playerClanEdge.color = color;
			playerClanIcon.color = color;
			playerClanBGRight.color = color;
			playerClanBGLeft.color = color;
			clanCenter.color = color;
		}
		if (playerClanSymbol != null)
		{
			playerClanSymbol.spriteName = "Emblem_symbol_1";
		}
		if (!string.IsNullOrEmpty(GameManager.Instance.TribeId))
		{
			NetworkManager.Instance.Request(new GetTribeInfoRequest(GameManager.Instance.TribeId, false, OnMyTribeReceived));
		}
		else
		{
			gangInfoDone = true;
		}
		CheckRudder();
	}

	/// <summary>
	/// Finds the viewer in their gang's member list, stores their role and re-runs
	/// UpdatePlayerInviteButton, which sets gangInfoDone. Enumerable.First throws
	/// InvalidOperationException when no member has the viewer's id, and the role string is parsed
	/// case-sensitively here, unlike in the other handlers.
	/// </summary>
	private void OnMyTribeReceived(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json && json.HasField("members"))
		{
			JALROTIA_JSONObject me = Enumerable.First(json["members"].list, (JALROTIA_JSONObject m) => m.HasField("id") && m["id"].str == GameManager.Instance.PlayerId);
			if (me && me.HasField("role"))
			{
				myRole = (TribeRole)Enum.Parse(typeof(TribeRole), me["role"].str);
				UpdatePlayerInviteButton();
			}
		}
		CheckRudder();
	}

	/// <summary>
	/// Applies the player-info reply and branches: a player with a gang id goes on to
	/// OnPlayerTribeReceived, one without to InitTribeGroup. It requests the viewer's gang for
	/// YourRank only when the shown player is someone else and both have gangs; otherwise that
	/// branch is marked done. playerInfoDone is set last.
	/// </summary>
	private void OnPlayerReceived(string data)
	{
		if (!(this == null))
		{
			JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
			string tribeId = GetString(json, "tribe");
			playerTribeID = tribeId;
			if (playerBackButton != null)
			{
				OpenTribeInfo tribeInfo = playerBackButton.GetComponent<OpenTribeInfo>();
				// Opened from a gang profile with a previous panel recorded, the back button
				// reopens the player's gang and its CloseButton is disabled. Otherwise
				// OpenTribeInfo is destroyed, so later loads on this panel find no such component
				// on the back button.
				if (GUIManager.Instance.previousPanel != 0 && fromGangProfile)
				{
					if (tribeInfo && !string.IsNullOrEmpty(playerTribeID))
					{
						tribeInfo.TribeId = playerTribeID;
						playerBackButton.GetComponent<CloseButton>().enabled = false;
					}
				}
				else if (tribeInfo)
				{
					UnityEngine.Object.Destroy(tribeInfo);
				}
			}
			if (tribeId != string.Empty)
			{
				NetworkManager.Instance.Request(new GetTribeInfoRequest(tribeId, false, OnPlayerTribeReceived));
			}
			else
			{
				InitTribeGroup();
			}
			string playerName = GetString(json, "name");
			InvitedPlayerName = playerName;
			if (playerText != null)
			{
				playerText.text = playerName;
			}
			if (playerLevel != null)
			{
				// UI_LVL holds an {X} placeholder that receives the player's level, for example
				// 12.
				playerLevel.text = Language.Get("UI_LVL").Replace("{X}", GetInt(json, "xplevel").ToString());
			}
			if (playerNotoriety != null)
			{
				playerNotoriety.text = GetInt(json, "notoriety").ToString();
			}
			if (enterButton)
			{
				UIButton enterUIButton = enterButton.GetComponent<UIButton>();
				// Visiting is offered only for another player; the button is also shown only when
				// the age check passes and the player's faction string differs from the viewer's.
				if (!GameManager.Instance.IsCurrentPlayer(selectedPlayer))
				{
					if (enterUIButton)
					{
						enterUIButton.isEnabled = true;
					}
					LoadFriendStronghold loadStronghold = enterButton.GetComponent<LoadFriendStronghold>();
					if (loadStronghold)
					{
						loadStronghold.SetData(selectedPlayer, playerName);
						loadStronghold.SetSource(PirateEventCreator.VisitSource.PlayerInfo);
					}
				}
				else if (enterUIButton)
				{
					enterUIButton.isEnabled = false;
				}
				if (GameDataManager.Instance.IsValidAge())
				{
					enterButton.SetActive(GetString(json, "faction") != GameManager.Instance.Faction.ToString());
				}
				else
				{
					enterButton.SetActive(false);
				}
			}
			bool isSelf = selectedPlayer == GameManager.Instance.PlayerId;
			if (!isSelf)
			{
				// Only a string field that parses as a UnitTypes value replaces the placeholder
				// icon; leader_xplevel stays 0 when missing.
				JALROTIA_JSONObject leaderField = json.GetField("leader");
				if (leaderField && leaderField.IsString)
				{
					UnitTypes leaderType = UnitTypes.NONE;
					if (ToolKit.TryParseEnum(ref leaderType, leaderField.str))
					{
						int leaderLevel = 0;
						json.GetField(ref leaderLevel, "leader_xplevel");
						UpdateLeaderIcon(leaderType, leaderLevel);
					}
				}
			}
			string countryBuff = GetString(json, "country_buff");
			// An empty or unknown country_buff gives NONE, which has no flag, so the country row is
			// hidden and the rest of this handler still runs.
			COUNTRY country;
			ToolKit.TryParseEnum(out country, countryBuff, true);
			string flagSprite = CountryBuffPanel.GetFlagSprite(country);
			if (!string.IsNullOrEmpty(flagSprite))
			{
				_countryInfo.SetActive(true);
				_countryFlag.spriteName = flagSprite;
				string key = CountryBuffPanel.buffTexts[country];
				_buffLabel.text = Language.Get(key, "CountryBuffs");
				// The alien mask is shown over the flag only for players whose faction is ALIENS.
				if (GetString(json, "faction") == Faction.ALIENS.ToString())
				{
					_alienMask.SetActive(true);
				}
				else
				{
					_alienMask.SetActive(false);
				}
			}
			else
			{
				_countryInfo.SetActive(false);
			}
			int notoriety = GetInt(json, "notoriety");
			string facebookId = GetString(json, "facebook_id");
			bool hasImage = false;
			if (_facebookImage != null)
			{
				if (!string.IsNullOrEmpty(facebookId))
				{
					hasImage = FacebookHandler.InitFacePlayerInfo(facebookId, _facebookImage);
				}
				// A Game Center image counts as found even when GetUserImage returns null; then
				// only the image object is hidden, not _facebookObject.
				if (isSelf && !hasImage && SocialManager.Instance.IsLoggedToGameCenter())
				{
					_facebookImage.mainTexture = SocialManager.Instance.GetUserImage();
					NGUITools.SetActive(_facebookImage.cachedGameObject, _facebookImage.mainTexture != null);
					hasImage = true;
				}
			}
			if (!hasImage)
			{
				NGUITools.SetActive(_facebookObject, false);
			}
			// noterietyRequirement is the value last stored by YourRank, 0 until YourRank has run.
			enoughNotoriety = notoriety >= noterietyRequirement;
			if (GameManager.Instance != null && NetworkManager.Instance != null && selectedPlayer != GameManager.Instance.PlayerId && tribeId != string.Empty && GameManager.Instance.TribeId != string.Empty)
			{
				NetworkManager.Instance.Request(new GetTribeInfoRequest(GameManager.Instance.TribeId, true, YourRank));
			}
			else
			{
				myGangInfoDone = true;
			}
			// The friend controls are rebuilt again here now that the server has answered.
			RefreshFriendButtons();
			playerInfoDone = true;
			CheckRudder();
		}
	}

	/// <summary>
	/// Maps the five named leader types to round sprites in full colour with the rank text; any
	/// other type, including NONE, shows the icon half-transparent grey with the no-leader text and
	/// returns early. Nothing changes unless both leaderIcon and leaderText are set.
	/// </summary>
	private void UpdateLeaderIcon(UnitTypes leaderType, int xplevel)
	{
		if (!(leaderIcon == null) && !(leaderText == null))
		{
			if (leaderType == UnitTypes.LEADER_CAPTAIN_JACK_BARREL)
			{
				NGUITools.SetActive(leaderIcon.cachedGameObject, true);
				leaderIcon.spriteName = "round_jackbarrel";
			}
			else if (leaderType == UnitTypes.LEADER_BREWMASTER_BOB)
			{
				NGUITools.SetActive(leaderIcon.cachedGameObject, true);
				leaderIcon.spriteName = "round_brewmasterbob";
			}
			else if (leaderType == UnitTypes.LEADER_MADAME_JUJU)
			{
				NGUITools.SetActive(leaderIcon.cachedGameObject, true);
				leaderIcon.spriteName = "round_madame_juju";
			}
			else if (leaderType == UnitTypes.LEADER_MAXWELL)
			{
				NGUITools.SetActive(leaderIcon.cachedGameObject, true);
				leaderIcon.spriteName = "round_maxwell";
			}
			else if (leaderType == UnitTypes.LEADER_WALKER_LE_PLANC)
			{
				NGUITools.SetActive(leaderIcon.cachedGameObject, true);
				leaderIcon.spriteName = "round_walkerdeplanc";
			}
			else
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				leaderText.text = Language.Get("UI_NO_LEADER");
				return;
			}
			leaderIcon.color = Color.white;
			// UI_RANK's {X} becomes the leader's level, for example 7.
			leaderText.text = Language.Get("UI_RANK").Replace("{X}", xplevel.ToString());
		}
	}

	/// <summary>
	/// Applies the shown player's gang: emblem, name, member count, notoriety, the player's role
	/// and, when the viewer is in the same gang, the promote, demote and kick controls. The reply
	/// "offline" is treated as no data: the gang block is shown with an empty rank and the handler
	/// returns before gangInfoDone is set.
	/// </summary>
	private void OnPlayerTribeReceived(string obj)
	{
		if (this == null)
		{
			return;
		}
		if (playerRankLabel != null)
		{
			playerRankLabel.text = string.Empty;
		}
		NGUITools.SetActive(hiddableGroup, true);
		NGUITools.SetActive(noAlligienceTxt.gameObject, false);
		if (obj == "offline")
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(obj);
		// Defaults when fields are missing: dark blue, light green, symbol 1. Colour names are
		// matched ignoring case, so "darkblue" gives DarkBlue.
		BaseTribePanel.EmblemColor primaryColor = BaseTribePanel.EmblemColor.DarkBlue;
		BaseTribePanel.EmblemColor secondaryColor = BaseTribePanel.EmblemColor.LightGreen;
		int symbol = 1;
		if (json.HasField("primary_color"))
		{
			primaryColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["primary_color"].str, true);
		}
		if (json.HasField("secondary_color"))
		{
			secondaryColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["secondary_color"].str, true);
		}
		if (json.HasField("symbol"))
		{
			symbol = (int)json["symbol"].n;
		}
		if (playerClanName != null)
		{
			playerClanName.text = GetString(json, "name");
		}
		if (playerClanBGCenter != null && playerClanBGLeft != null && playerClanBGRight != null && playerClanIcon != null)
		{
			UISprite clanCenter = playerClanBGCenter;
			// Chained assignments give the icon and all three background parts the primary colour.
			Color color = (playerClanIcon.color = EnumToColor(primaryColor));
			color = (playerClanBGRight.color = color);
			color = (playerClanBGLeft.color = color);
			clanCenter.color = color;
		}
		if (playerClanEdge != null && playerClanSymbol != null)
		{
			UISprite clanEdge = playerClanEdge;
			Color color2 = (playerClanSymbol.color = EnumToColor(secondaryColor));
			clanEdge.color = color2;
			// The symbol number picks the sprite; symbol 3 gives "Emblem_symbol_3".
			playerClanSymbol.spriteName = "Emblem_symbol_" + symbol;
		}
		string tribeId = GetString(json, "_id");
		OpenTribeInfo openTribeInfo = null;
		if (playerTribe)
		{
			NGUITools.SetActive(playerTribe, true);
			openTribeInfo = playerTribe.GetComponent<OpenTribeInfo>();
			if (openTribeInfo != null)
			{
				openTribeInfo.ParentPanel = this;
				openTribeInfo.TribeId = tribeId;
			}
		}
		// Uses the server's gang notoriety when it is given; otherwise it sums the members'
		// values, from zero on each load.
		bool sumNotoriety = true;
		tribeNotoriety = 0;
		if (json.HasField("notoriety"))
		{
			tribeNotoriety = GetInt(json, "notoriety");
			sumNotoriety = false;
		}
		if (json["members"] != null && json["members"].isContainer)
		{
			// playerGangMembersCount gets the same list count on every pass, so an empty list
			// leaves the previous value. myRole and selectedRole are not reset first, so each
			// keeps its earlier value when no member matches.
			foreach (JALROTIA_JSONObject member in json["members"].list)
			{
				playerGangMembersCount = json["members"].list.Count;
				string memberId = GetString(member, "id");
				if (GameManager.Instance != null && memberId == GameManager.Instance.PlayerId)
				{
					string role = GetString(member, "role");
					myRole = (TribeRole)Enum.Parse(typeof(TribeRole), role, true);
				}
				if (memberId == selectedPlayer)
				{
					string memberRole = GetString(member, "role");
					selectedRole = (TribeRole)Enum.Parse(typeof(TribeRole), memberRole, true);
				}
				if (sumNotoriety)
				{
					int memberNotoriety = GetInt(member, "notoriety");
					tribeNotoriety += memberNotoriety;
				}
			}
		}
		// 50 is the member cap also used by the invite checks; 12 members give "12 / 50".
		memberCountLabel.text = playerGangMembersCount + " / 50";
		notorietyAmountLabel.text = tribeNotoriety.ToString();
		// The selected role's enum name doubles as the language key for its label.
		playerRankLabel.text = Language.Get(selectedRole.ToString());
		if (playerInviteButton)
		{
			NGUITools.SetActive(playerInviteButton, false);
		}
		bool isSelf = false;
		if (GameManager.Instance != null)
		{
			isSelf = (selectedPlayer == GameManager.Instance.PlayerId);
		}
		// Management controls are prepared only for a fellow member who is not the viewer;
		// CanPromote, CanDemote and CanKick compare the two roles. Only the kick button's
		// visibility is set from its check here.
		if (GameManager.Instance != null && tribeId == GameManager.Instance.TribeId && !isSelf)
		{
			if (promoteButton)
			{
				bool canPromote = CanPromote(myRole, selectedRole);
				if (canPromote && promoteScript)
				{
					promoteScript.ParentPanel = this;
					promoteScript.PlayerId = selectedPlayer;
					promoteScript.TribeId = tribeId;
					// The promote target is the enum value after selectedRole; the demote target
					// is the value before it, passed as a string.
					promoteScript.nextRank = selectedRole + 1;
				}
			}
			if (demoteButton)
			{
				bool canDemote = CanDemote(myRole, selectedRole);
				if (canDemote && demoteScript)
				{
					demoteScript.ParentPanel = this;
					demoteScript.PlayerId = selectedPlayer;
					demoteScript.TribeId = tribeId;
					demoteScript.nextRank = (selectedRole - 1).ToString();
				}
			}
			if (kickButton)
			{
				bool canKick = CanKick(myRole, selectedRole);
				NGUITools.SetActive(kickButton, canKick);
				if (canKick && kickScript)
				{
					kickScript.ParentPanel = this;
					kickScript.PlayerId = selectedPlayer;
					kickScript.TribeId = tribeId;
				}
			}
		}
		// Another gang, or the viewer's own profile, hides all three management buttons.
		if (tribeId != GameManager.Instance.TribeId || isSelf)
		{
			if (promoteButton)
			{
				NGUITools.SetActive(promoteButton, false);
			}
			if (demoteButton)
			{
				NGUITools.SetActive(demoteButton, false);
			}
			if (kickButton)
			{
				NGUITools.SetActive(kickButton, false);
			}
		}
		gangInfoDone = true;
		CheckRudder();
	}

	/// <summary>
	/// Called at the end of each branch and harmless when called early: only once all three flags
	/// are true does it hide the rudder and show the content group.
	/// </summary>
	private void CheckRudder()
	{
		if (playerInfoDone && gangInfoDone && myGangInfoDone)
		{
			SetRudder(false);
			NGUITools.SetActive(hidableObjectsGroup, true);
		}
	}

	internal void SetRudder(bool visible)
	{
		if (mainRudderScript)
		{
			mainRudderScript.SetActive(visible, -10);
		}
	}

	/// <summary>
	/// Orders roles from LEADER at 0 down to MEMBER at 3; any other role, such as UNKNOWN, gets 4.
	/// </summary>
	private int GetRoleInt(TribeRole userRole)
	{
		switch (userRole)
		{
		case TribeRole.LEADER:
			return 0;
		case TribeRole.OFFICER:
			return 1;
		case TribeRole.VETERAN:
			return 2;
		case TribeRole.MEMBER:
			return 3;
		default:
			return 4;
		}
	}

	/// <summary>
	/// Reads the viewer's own gang: notoriety requirement, name, size and the viewer's role, from
	/// which canInvite follows. myRole is reset to UNKNOWN first and stays so if the viewer is not
	/// in the list. When inviting is possible the invite check runs; otherwise this branch is
	/// marked done.
	/// </summary>
	private void YourRank(string data)
	{
		if (!(this == null))
		{
			JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
			myRole = TribeRole.UNKNOWN;
			if (GameManager.Instance != null && GameManager.Instance.TribeId != null && GameManager.Instance.TribeId != string.Empty)
			{
				noterietyRequirement = ((!json.HasField("apply_notority_req")) ? 0 : ((int)json["apply_notority_req"].n));
				ownTribeName = GetString(json, "name");
				if (json["members"] != null && json["members"].isContainer)
				{
					myGangMembersCount = json["members"].list.Count;
					foreach (JALROTIA_JSONObject member in json["members"].list)
					{
						string memberId = GetString(member, "id");
						if (GameManager.Instance != null && memberId == GameManager.Instance.PlayerId)
						{
							myRole = (TribeRole)Enum.Parse(typeof(TribeRole), GetString(member, "role"), true);
							// Example: an OFFICER in a 40-member gang viewing a player with no
							// gang may invite; the same officer viewing a player who has a gang,
							// or leading 51 members, may not.
							canInvite = (myRole == TribeRole.LEADER || myRole == TribeRole.OFFICER) && string.IsNullOrEmpty(playerTribeID) && myGangMembersCount <= 50;
						}
					}
				}
			}
			if (canInvite)
			{
				UpdatePlayerInviteButton();
			}
			else
			{
				myGangInfoDone = true;
			}
			CheckRudder();
		}
	}

	/// <summary>
	/// Fills the InviteMessage on the invite button with either the invitation texts or the
	/// not-enough-notoriety texts. Only the first path logs the gang action and sends
	/// /tribes/{tribeId}/invite with the player id, and only when that InviteMessage exists; no
	/// reply handler is attached.
	/// </summary>
	private void SendInvite(GameObject o)
	{
		if (enoughNotoriety)
		{
			string playerId = selectedPlayer;
			string tribeId = GameManager.Instance.TribeId;
			string title = Language.Get("INVITE_SEND_TITLE");
			// {X} becomes the shown player's name and {Y} the viewer's gang name from YourRank.
			string inviteText = Language.Get("INVITE_SEND_TEXT").Replace("{X}", InvitedPlayerName).Replace("{Y}", ownTribeName);
			string btnText = Language.Get("INVITE_SEND_BUTTON");
			if (playerInviteButton)
			{
				InviteMessage inviteMessage = playerInviteButton.GetComponent<InviteMessage>();
				if (inviteMessage)
				{
					PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Invite, tribeId);
					inviteMessage.title = title;
					inviteMessage.text = inviteText;
					inviteMessage.btnText = btnText;
					inviteMessage.PlayerId = selectedPlayer;
					inviteMessage.ParentPanel = this;
					string urlFragment = $"/tribes/{tribeId}/invite";
					NetworkManager.Instance.SecureRequest(new UrlRequest(urlFragment, new Hashtable
					{
						{
							"playerid",
							playerId
						}
					}, null));
				}
			}
		}
		if (!enoughNotoriety)
		{
			string title2 = Language.Get("INVITE_NOT_ENOUGH_NOTORIETY_TITLE");
			string notEnoughText = Language.Get("INVITE_NOT_ENOUGH_NOTORIETY_TEXT").Replace("{X}", InvitedPlayerName);
			string btnText2 = Language.Get("INVITE_NOT_ENOUGH_NOTORIETY_BUTTON");
			if (playerInviteButton)
			{
				InviteMessage notEnoughMessage = playerInviteButton.GetComponent<InviteMessage>();
				if (notEnoughMessage)
				{
					notEnoughMessage.title = title2;
					notEnoughMessage.text = notEnoughText;
					notEnoughMessage.btnText = btnText2;
					notEnoughMessage.PlayerId = selectedPlayer;
					notEnoughMessage.ParentPanel = this;
				}
			}
		}
	}

	/// <summary>
	/// Called back by InviteFriend after a request is sent: the pending marker replaces the add
	/// button without waiting for the friend lists to change.
	/// </summary>
	internal void FriendRequestClicked()
	{
		if (pendingFriendRequest != null)
		{
			NGUITools.SetActive(pendingFriendRequest, true);
		}
		if (inviteFriendScript != null)
		{
			NGUITools.SetActive(inviteFriendScript.gameObject, false);
		}
	}

	internal void FriendRemoveClicked()
	{
		if (removeFriendScript != null && removeFriendScript.gameObject != null)
		{
			NGUITools.SetActive(removeFriendScript.gameObject, false);
		}
	}

	/// <summary>
	/// Non-friends get the CANT_SEND_MESSAGE notice; friends get the chat with the shown player.
	/// </summary>
	private void SendMSG(GameObject o)
	{
		if (GUIManager.Instance)
		{
			if (!_canSenMessage)
			{
				string message = Language.Get("CANT_SEND_MESSAGE");
				GUIManager.Instance.ShowImportantMessage(message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			}
			else
			{
				GUIManager.Instance.ShowPlayerChat(selectedPlayer);
			}
		}
	}

	internal void GiftClicked(GameObject o)
	{
		// No gift dialog on the viewer's own profile.
		if (GUIManager.Instance && GameManager.Instance != null && selectedPlayer != GameManager.Instance.PlayerId)
		{
			GUIManager.Instance.ShowSendGiftDialog(selectedPlayer);
		}
	}
}
