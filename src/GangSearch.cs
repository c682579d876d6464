/*
 * Runs a gang browser with three views: search results, one tribe's details with its member list,
 * and a player's details. Awake wires the buttons and opens the search view, whose tribe search
 * reply goes through OnSearchCompleted into ShowResults; picking a tribe calls ShowTribeInfo,
 * whose reply OnTribeReceived fills the header and rebuilds rows through PopulateMembers. Join,
 * leave, accept, reject and cancel send ModifyTribeRequest payloads, and several of their
 * callbacks reopen tribe info to refresh it. The join button is decided only after a player-info
 * reply clears playerDataRequestID, which a coroutine polls.
 */
using UnityEngine;
using DeltaDNA;
using System;
using System.Collections;
using System.Collections.Generic;

public class GangSearch : BaseTribePanel
{
	/// <summary>
	/// Parent for the member and applicant rows built by PopulateMembers; its UITable is read in
	/// Awake and repositioned after every change to the rows.
	/// </summary>
	public GameObject memberList;

	public GameObject resultList;

	public GameObject tribeInfo;

	public GameObject playerInfo;

	public GameObject search;

	public GameObject playerBackButton;

	public GameObject tribeBackButton;

	private UITable memberListTable;

	private UITable resultListTable;
	
	private UILabel TabButtonLabel;
	
	public GameObject infoJoinButton;
	
	public UISprite infoJoinButtonSprite; 
	
	public UILabel infoJoinButtonLabel; 
	
	public UIButton infoJoinButtonBtn; 
	
	/// <summary>
	/// Shown with SetActive(true, 20) whenever a search or tribe request goes out, and hidden once
	/// ShowResults, OnTribeReceived or OnPlayerReceived handles a reply.
	/// </summary>
	public DisplayRudder rudderScript;

	public GameObject rudderPosition;

	/// <summary>
	/// Reset to 0 and then read from "apply_notority_req" in each OnTribeReceived;
	/// CheckForPlayerTribeVerification compares the player's notoriety against it.
	/// </summary>
	private int notorityRequirement;

	/// <summary>
	/// Set only inside checks that rudderScript is not null, which is what lets ShowResults and
	/// OnPlayerReceived hide the rudder without a null check of their own.
	/// </summary>
	private bool rudderVisible;
	
	/// <summary>
	/// Keeps OnTribeReceived from starting a second verification coroutine while one is polling;
	/// the coroutine clears it when it finishes, and so does OnDisable.
	/// </summary>
	private bool verificationRunning;
	
	/// <summary>
	/// One cached instance, reused on every poll, so waiting does not allocate a new yield object
	/// each time.
	/// </summary>
	private WaitForSeconds waitForPlayerGangVerification = new WaitForSeconds(0.2f);
	
	/// <summary>
	/// Id of the tribe whose details are open; empty means none, and InfoJoinTribe does nothing
	/// then. Accept, reject and cancel requests are all sent against this id.
	/// </summary>
	private string selectedTribe = string.Empty;

	/// <summary>
	/// The player that OnPlayerReceived and OnPlayerTribeReceived describe; it decides whose rank
	/// is shown and whether approve and decline apply.
	/// </summary>
	private string selectedPlayer = string.Empty;

	/// <summary>
	/// Rows made by PopulateMembers; each rebuild destroys every row here first, and accept, reject
	/// and cancel remove single rows from this list.
	/// </summary>
	private List<GameObject> MemberItemList = new List<GameObject>();

	private List<GameObject> ResultItemList = new List<GameObject>();

	public GameObject showSearchButton;

	public GameObject searchButton;

	public UIInput searchInput;

	public UILabel searchLabel;

	public UILabel SearchResultsLabel;

	public UILabel clanName;

	public UILabel clanDescription;

	public UISprite clanBGLeft;

	public UISprite clanBGRight;

	public UISprite clanBGCenter;

	public UISprite clanIcon;

	public UISprite clanEdge;

	public UISprite clanSymbol;

	public UILabel memberLabel;

	public UILabel notorietyAmountLabel;

	public UILabel notorietyRequirementLabel;
	
	public UILabel requestTypeLabel;
	
	/// <summary>
	/// Size of the "members" array in the last tribe reply. It is shown as "n/50", it gates the
	/// applicant row options, and it gates the join path.
	/// </summary>
	private int membersCount;

	public GameObject approveButton;

	public GameObject declineButton;

	public GameObject visitButton;

	public GameObject playerTribe;

	public UILabel playerClanName;

	public UILabel playerRankLabel;

	public UISprite playerClanBGLeft;

	public UISprite playerClanBGRight;

	public UISprite playerClanBGCenter;

	public UISprite playerClanIcon;

	public UISprite playerClanEdge;

	public UISprite playerClanSymbol;

	public UILabel playerText;

	public UILabel playerLevel;

	public UILabel playerNotoriety;

	public UILabel leaderText;

	public UISprite leaderIcon;

	/// <summary>
	/// Made in Awake; ShowResults only requires it to be non-null, while OnSearchCompleted builds
	/// the list it actually shows as a local.
	/// </summary>
	private List<BaseTribePanel.TribeData> targets;

	/// <summary>
	/// Cap on result rows: with 35 matches only the first 20 get a row.
	/// </summary>
	private int maxShownTripes = 20;

	/// <summary>
	/// True while a "/tribes" request from OnEnable is pending, so repeated enables or gang updates
	/// send no duplicate; OnDisable or a full parse clears it.
	/// </summary>
	private bool bRequestData;
	
	/// <summary>
	/// Last tribe id OnGangUpdate has seen. It starts empty, so the first update that carries a
	/// tribe id triggers a refresh.
	/// </summary>
	private string _myOldTribeId = string.Empty;

	/// <summary>
	/// -1 means no player-info request is pending. It is set from the SecureRequest return value
	/// and reset in GangSearchOnPlayerDataReceived, and the join verification waits on it.
	/// </summary>
	private int playerDataRequestID = -1;
	
	/// <summary>
	/// Id of the cancel request that has a row callback, kept so CloseTribeInfo and OnDestroy can
	/// cancel it; -1 when none is tracked.
	/// </summary>
	private int cancelJoinRequestID = -1;
	
	/// <summary>
	/// SetJoinButtonState shows the button only for JOIN and LEAVE; NONE and DECLARE_WAR both hide
	/// it.
	/// </summary>
	private enum JoinButtonState
	{
		NONE, 
		LEAVE, 
		JOIN, 
		DECLARE_WAR
	}
	
	/// <summary>
	/// One row of the member list. The applicant flag picks the prefab, and rank holds the raw role
	/// string that is later used as a language key.
	/// </summary>
	private struct PlayerData
	{
		public string name;

		public int notoriety;
		
		public int level;

		public string rank;

		public bool applicant;
		
		public string id;
		
		public PlayerData(string name, int notoriety, int level, string rank, bool applicant, string id)
		{
			this.name = name;
		
			this.notoriety = notoriety;
			
			this.level = level;
	
			this.rank = rank;
	
			this.applicant = applicant;
			
			this.id = id;
		}
	}

	/// <summary>
	/// Hooks each assigned button to its handler, caches the table components, sets up the search
	/// field and rudder, opens the search view, then asks for fresh player data.
	/// </summary>
	private void Awake()
	{
		targets = new List<BaseTribePanel.TribeData>();
		
		if (tribeBackButton != null)
		{
			UIEventListener.Get(tribeBackButton).onClick += CloseTribeInfo;
		}
		
		if (playerBackButton != null)
		{
			UIEventListener.Get(playerBackButton).onClick += ClosePlayerInfo;
		}

		if (memberList != null)
		{
			memberListTable = memberList.GetComponent<UITable>();
		}
		if (resultList != null)
		{
			resultListTable = resultList.GetComponent<UITable>();
		}
		
		if(infoJoinButton != null)
		{
			UIEventListener.Get(infoJoinButton).onClick += InfoJoinTribe;
			NGUITools.SetActive(infoJoinButton, false);
		}

		if (showSearchButton != null)
		{
			UIEventListener.Get(showSearchButton).onClick += ShowSearch;
		}
		if (searchButton != null)
		{
			UIEventListener.Get(searchButton).onClick += StartSearch;
		}
		
		if (searchInput != null)
		{
			// Caps typed search text at 24 characters, and removes emoji on every change before
			// the text reaches a search URL.
			searchInput.characterLimit = 24;
			EventDelegate.Add(searchInput.onChange, NetworkManager.RemoveEmoji);
		}

		if (rudderScript != null)
		{
			if (rudderPosition != null)
			{
				rudderScript.Init(rudderPosition);
			}
			else
			{
				rudderScript.Init(gameObject);
			}
		}
		
		// Opening the search view here also sends the first search, using whatever text the label
		// currently holds.
		ShowSearch(null);
		
		// Refreshes the player's data so GameManager.TribeId is current; the id is stored so the
		// join verification can wait for the reply and OnDestroy can cancel it.
		playerDataRequestID = NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(GameManager.Instance.PlayerId, false, GangSearchOnPlayerDataReceived));
	}

	/// <summary>
	/// Renames the third in-game tab and subscribes to gang updates; OnDestroy removes the
	/// subscription, so the two must stay paired.
	/// </summary>
	private void Start()
	{
		Transform tab = GUIManager.Instance.GetCurrentInGameWindow().transform;
		if(tab != null)
		{
			// Looks up the label by hierarchy path; if the window layout changes, TabButtonLabel
			// stays null and every label update is skipped.
			Transform button = tab.FindChild("Tabs/Tab3/Buttons/Button_Label");
			TabButtonLabel = button == null ? null :button.GetComponent<UILabel>();
			
			if(TabButtonLabel != null)
			{
				TabButtonLabel.text = Language.Get("TAB_MY_GANG", "Buildings");
			}
		}
		
		GameManager.OnGangUpdated += OnGangUpdate;
	}
	
	/// <summary>
	/// Refreshes only when the player's tribe id has actually changed, for example when joining or
	/// leaving. It calls OnEnable directly to re-request all tribes.
	/// </summary>
	private void OnGangUpdate()
	{
		if(GameManager.Instance != null && _myOldTribeId != GameManager.Instance.TribeId)
		{
			_myOldTribeId = GameManager.Instance.TribeId;
			
			OnEnable();
		}
	}

	/// <summary>
	/// Requests the full tribe list so OnAllTribesReceived can find a pending application by this
	/// player.
	/// </summary>
	private void OnEnable()
	{
		if (bRequestData)
		{
			return;
		}
		bRequestData = true;
		Debug.Log("Requesting tribe data");
		NetworkManager.Instance.Request(new UrlRequest("/tribes", null, OnAllTribesReceived, false, 0));
	}

	private void OnDisable()
	{
		bRequestData = false;
		verificationRunning = false;
	}
	
	/// <summary>
	/// Rebuilds PendingApprovalGangID by scanning every tribe's applications for the player's id.
	/// It clears the value first, so a withdrawn application no longer shows. Tribes and
	/// applications that lack the needed fields are skipped.
	/// </summary>
	private void OnAllTribesReceived(string data)
	{
		// Unity reports a destroyed object as null, so a reply that arrives after this panel is
		// gone is ignored.
		if (this == null)
		{
			return;
		}
		Debug.Log("Tribe data received");
		BaseTribePanel.PendingApprovalGangID = string.Empty;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		JALROTIA_JSONObject tribes = json.GetField("tribes");
		if (tribes == null || !tribes.isContainer)
		{
			return;
		}
		// for each gang
		int i = 0;
		while (i < tribes.list.Count)
		{
			JALROTIA_JSONObject tribe = tribes.list[i];

			if(tribe == null)
			{
				++i;
				continue;
			}
			JALROTIA_JSONObject applications = tribe.GetField("applications");
			if (applications == null || !applications.isContainer)
			{
				++i;
				continue;
			}
			JALROTIA_JSONObject tribeIdField = tribe.GetField("_id");
			if (tribeIdField == null || !tribeIdField.IsString)
            {
                ++i;
                continue;
            }

            int j = 0;
			// for each application to the gang
			while (j < applications.list.Count)
			{
				JALROTIA_JSONObject application = applications.list[j];

				if(application == null)
				{
					++j;
					continue;
				}
				JALROTIA_JSONObject applicantId = application.GetField("id");
				if (applicantId == null || !applicantId.IsString)
				{
					++j;
					continue;
				}
				// No early exit here: if the player appears in several tribes, the last one
				// scanned wins.
				if (applicantId.str == GameManager.Instance.PlayerId)
				{
					Debug.Log("Player has pending request to join a gang :");
					BaseTribePanel.PendingApprovalGangID = tribeIdField.str;
				}
				++j;
			}
			++i;
		}
		bRequestData = false;
	}

	/// <summary>
	/// Unsubscribes from gang updates, cancels both tracked requests by id, and detaches every
	/// click handler that Awake attached.
	/// </summary>
	private void OnDestroy()
	{
		GameManager.OnGangUpdated -= OnGangUpdate;
		
		if (NetworkManager.Instance != null)
		{
			NetworkManager.Instance.CancelRequest(cancelJoinRequestID);
			NetworkManager.Instance.CancelRequest(playerDataRequestID);
		}

		if (tribeBackButton != null)
		{
			UIEventListener.Get(tribeBackButton).onClick -= CloseTribeInfo;
		}
		if (playerBackButton != null)
		{
			UIEventListener.Get(playerBackButton).onClick -= ClosePlayerInfo;
		}
		
		if (infoJoinButton != null)
		{
			UIEventListener.Get(infoJoinButton).onClick -= InfoJoinTribe;
		}
		if (showSearchButton != null)
		{
			UIEventListener.Get(showSearchButton).onClick -= ShowSearch;
		}
		if (searchButton != null)
		{
			UIEventListener.Get(searchButton).onClick -= StartSearch;
		}
	}
	
	/// <summary>
	/// Chooses the tab caption from whether GameManager currently holds a tribe id.
	/// </summary>
	private void SetNewTribeButtonLabel()
	{
		if(TabButtonLabel != null)
		{
			if(GameManager.Instance.TribeId != string.Empty)
			{
				TabButtonLabel.text = Language.Get("UI_MY_MOB", "Text");
			}
			else
			{
				TabButtonLabel.text = Language.Get("UI_NEW_MOB", "Text");
			}
		}
	}
	
	/// <summary>
	/// The info-view button acts on whichever tribe is open; it does nothing if none is selected.
	/// </summary>
	private void InfoJoinTribe(GameObject go)
	{
		if(string.IsNullOrEmpty(selectedTribe))
			return;	
		
		WarJoinLeaveFunction(selectedTribe);
	}
	
	/// <summary>
	/// Acts in three ways. A player in a tribe who views another tribe only logs a gang event with
	/// type Unknown. A player viewing their own tribe leaves it and refreshes the tab label. A
	/// player without a tribe logs an application and sends a "requestjoin" payload.
	/// </summary>
	internal override void WarJoinLeaveFunction(string tribe)
	{
		if(GameManager.Instance.TribeId != string.Empty)
		{
			if(tribe != GameManager.Instance.TribeId)
			{
				// Declare war pirate event
				PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, tribe);
			}
			else
			{
				// Leave pirate event
				PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Left, tribe);
		
				GameManager.Instance.LeaveTribe(tribe);

				SetNewTribeButtonLabel();
			}
		}
		else
		{
			// Join pirate event
			PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Apply, tribe);
		
			JALROTIA_JSONObject payload = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			payload.AddField("action", "requestjoin");
			payload.AddField("playerid", GameManager.Instance.PlayerId);
			// OnRequestHandled reopens the tribe named in the reply's "tribe" field, so the view
			// shows the new application.
			NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(tribe, new Hashtable
			{
				{
					"data",
					payload.Print(false)
				}
			}, OnRequestHandled));
		}
	}

	/// <summary>
	/// Records the selection, refreshes player data, switches to the tribe view, shows the rudder,
	/// and requests the tribe, whose reply arrives in OnTribeReceived.
	/// </summary>
	internal override void ShowTribeInfo(string tribeId, bool showBack)
	{
		selectedTribe = tribeId;
		// Overwrites any earlier request id, so the join verification waits for this newer reply.
		playerDataRequestID = NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(GameManager.Instance.PlayerId, false, GangSearchOnPlayerDataReceived));
		if (tribeInfo != null)
		{
			NGUITools.SetActive(tribeInfo, true);	
		}
		
		if (playerInfo != null)
		{
			NGUITools.SetActive(playerInfo, false);	
		}
		if (search != null)
		{
			NGUITools.SetActive(search, false);	
		}
		if (tribeBackButton != null)
		{
			NGUITools.SetActive(tribeBackButton, showBack);
		}

		if (rudderScript != null)
		{
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}
		
		NetworkManager.Instance.Request(new GetTribeInfoRequest(tribeId, false, OnTribeReceived));
	}

	/// <summary>
	/// Destroys the old rows at once so the table never lays them out, then makes one row per entry
	/// from the applicant or member prefab. The list is only read.
	/// </summary>
	private void PopulateMembers(ref List<PlayerData> players)
	{
		for (int i = 0; i < MemberItemList.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(MemberItemList[i]);
		}
		MemberItemList.Clear();
		// position counts member rows only, while NumberLabel uses the list index. With one
		// applicant at index 0, the first member shows number 2 and position 1.
		int position = 1;
		for (int i = 0; i < players.Count; i++)
		{
			PlayerData playerData = players[i];
			GameObject item = null;
			if (playerData.applicant)
			{
				item = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
			}
			else
			{
				item = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("GUI/Buttons/TribeMember"));
			}
			if (item != null)
			{
				Transform itemTransform = item.transform;
				itemTransform.parent = memberList.transform;
				itemTransform.localPosition = Vector3.zero;
				itemTransform.localScale = Vector3.one;
				if (playerData.applicant)
				{
					TribeApplicationPanel applicationPanel = item.GetComponent<TribeApplicationPanel>();
					if (applicationPanel != null)
					{
						applicationPanel.PlayerId = playerData.id;
						applicationPanel.ParentPanel = this;
						applicationPanel.NameLabel.text = playerData.name;
						applicationPanel.GloryLabel.text = playerData.notoriety.ToString();
						applicationPanel.LevelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", playerData.level.ToString());
						// The player's own application row gets the self view; other applicants
						// get options that depend on whether the gang has at most 50 members.
						if (playerData.id == GameManager.Instance.PlayerId)
						{
							applicationPanel.ShowPlayerInfo();
						}
						else
						{
							applicationPanel.ShowOtherInfo(membersCount <= 50);
						}
					}
				}
				else
				{
					TribeMemberPanel memberPanel = item.GetComponent<TribeMemberPanel>();
					if (memberPanel != null)
					{
						memberPanel.PlayerId = playerData.id;
						memberPanel.ParentPanel = this;
						memberPanel.NumberLabel.text = (i + 1).ToString();
						// Players with no name fall back to a localized placeholder.
						memberPanel.NameLabel.text = ((!string.IsNullOrEmpty(playerData.name)) ? playerData.name : Language.Get("NAME_NOT_CHOSEN_YET", "Text"));
						memberPanel.PositionLabel.text = position.ToString();
						position++;
						memberPanel.RankLabel.text = Language.Get(playerData.rank, "Text");
						memberPanel.NotorietyLabel.text = playerData.notoriety.ToString();
						memberPanel.LevelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", playerData.level.ToString());
					}
				}
				MemberItemList.Add(item);
			}
		}
		memberListTable.repositionNow = true;
	}

	/// <summary>
	/// Cancels a tracked cancel-join request so its callback does not reopen the tribe, then
	/// returns to the search view and clears the selection.
	/// </summary>
	private void CloseTribeInfo(GameObject o)
	{
		if(cancelJoinRequestID != -1)
		{
			NetworkManager.Instance.CancelRequest(cancelJoinRequestID);
			cancelJoinRequestID = -1;
		}
		
		if (tribeInfo != null)
		{
			NGUITools.SetActive(tribeInfo, false);	
		}
		if (playerInfo != null)
		{
			NGUITools.SetActive(playerInfo, false);	
		}
		if (search != null)
		{
			NGUITools.SetActive(search, true);	
		}
		
		selectedTribe = string.Empty;
		resultListTable.repositionNow = true;
	}

	/// <summary>
	/// Logs the acceptance and sends "acceptjoin" with no callback. It then either removes the
	/// applicant's row or reopens the profile of selectedPlayer when no row was given.
	/// </summary>
	private void AcceptJoinForReal(string playerId, GameObject go)
	{
		// Gang management pirate event - accepted
		PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, selectedTribe);
		
		JALROTIA_JSONObject payload = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		payload.AddField("action", "acceptjoin");
		payload.AddField("playerid", playerId);
		NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable
		{
			{
				"data",
				payload.Print(false)
			}
		}));
		if (go != null)
		{
			MemberItemList.Remove(go);
			UnityEngine.Object.DestroyImmediate(go);
			memberListTable.repositionNow = true;
		}
		else
		{
			ShowPlayerInfo(selectedPlayer);
		}
	}

	/// <summary>
	/// Checks the live member count before accepting: 49 members lets the accept go through, while
	/// 50 shows the gang-full dialog. If the reply has no "results" container, nothing happens.
	/// </summary>
	internal override void AcceptJoin(string PlayerId, GameObject go)
	{
		NetworkManager.Instance.Request(new UrlRequest("/tribemembers/" + selectedTribe, null, delegate(string data)
		{
			JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
			if (json.HasField("results") && json["results"].isContainer)
			{
				int count = json["results"].list.Count;
				if (count < 50)
				{
					AcceptJoinForReal(PlayerId, go);
				}
				else
				{
					ShowFullDialog();
				}
			}
		}, false, 0));
	}

	private void ShowFullDialog()
	{
		string title = Language.Get("GANG_FULL", "Text");
		string message = Language.Get("GANG_FULL_DESC", "Text");
		string yesBtn = Language.Get("IDLE_BUTTON", "Backend");
		GUIManager.Instance.ShowOkDialog(title, message, yesBtn, null, null, GUIDialog.DialogSkin.TribeFull);
	}

	/// <summary>
	/// Hands off to the shared profile panel rather than the local playerInfo view.
	/// </summary>
	internal override void ShowPlayerInfo(string playerId)
	{
		GUIManager.Instance.ShowProfile(playerId, PanelContainer.ContainerID.PLAYERPROFILE);
	}

	/// <summary>
	/// Logs the rejection and sends "rejectjoin". With a row, it removes the row first and reopens
	/// the player's own tribe when the reply comes; without one, it reopens selectedPlayer's
	/// profile right away.
	/// </summary>
	internal override void RejectJoin(string playerId, GameObject go)
	{
		// Gang management pirate event - rejected
		PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Rejected, selectedTribe);
		
		JALROTIA_JSONObject payload = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		payload.AddField("action", "rejectjoin");
		payload.AddField("playerid", playerId);
		if (go != null)
		{
			MemberItemList.Remove(go);
			UnityEngine.Object.DestroyImmediate(go);
			memberListTable.repositionNow = true;
			NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable
			{
				{
					"data",
					payload.Print(false)
				}
			}, OnJoinCompleted));
		}
		else
		{
			NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable
			{
				{
					"data",
					payload.Print(false)
				}
			}));
			ShowPlayerInfo(selectedPlayer);
		}
	}

	/// <summary>
	/// Reopens the player's own tribe, not selectedTribe, after a rejection sent from a row.
	/// </summary>
	private void OnJoinCompleted(string data)
	{
		if (this == null)
		{
			return;
		}
		ShowTribeInfo(GameManager.Instance.TribeId, true);
	}

	private void ClosePlayerInfo(GameObject go)
	{
		if (tribeInfo != null)
		{
			NGUITools.SetActive(tribeInfo, true);	
		}
		if (playerInfo != null)
		{
			NGUITools.SetActive(playerInfo, false);	
		}
		if (search != null)
		{
			NGUITools.SetActive(search, false);	
		}
	}
	
	/// <summary>
	/// Sends the same "rejectjoin" action as RejectJoin but logs no event. With a row, the request
	/// id is kept so closing the tribe view can cancel the follow-up.
	/// </summary>
	internal override void CancelJoin(string PlayerId, GameObject go)
	{
		JALROTIA_JSONObject payload = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		payload.AddField("action", "rejectjoin");
		payload.AddField("playerid", PlayerId);
		if (go != null)
		{
			MemberItemList.Remove(go);
			UnityEngine.Object.DestroyImmediate(go);
			memberListTable.repositionNow = true;
			cancelJoinRequestID = NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable
			{
				{
					"data",
					payload.Print(false)
				}
			}, OnCancelJoinRequestCompleted));
		}
		else
		{
			NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable
			{
				{
					"data",
					payload.Print(false)
				}
			}));
		}
	}
	
	/// <summary>
	/// Clears the tracked id, then refreshes the tribe only if its view is still open, so a closed
	/// view is not reopened.
	/// </summary>
	private void OnCancelJoinRequestCompleted(string data)
	{
		if (this == null)
		{
			return;
		}
		cancelJoinRequestID = -1;
		if(tribeInfo.activeSelf)
		{
			ShowTribeInfo(selectedTribe, true);
		}
		
	}

	/// <summary>
	/// Switches to the search view, shows the rudder and searches with the current label text,
	/// sanitized and URL-escaped. The results caption stays blank until OnSearchCompleted.
	/// </summary>
	private void ShowSearch(GameObject go)
	{
		if (tribeInfo != null)
		{
			NGUITools.SetActive(tribeInfo, false);	
		}
		if (playerInfo != null)
		{
			NGUITools.SetActive(playerInfo, false);
		}
		if (rudderScript != null)
		{
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}
		if (search != null)
		{
			NGUITools.SetActive(search, true);
			// A missing label gives an empty key, which sends a search with an empty query.
			string key = (!(searchLabel != null)) ? string.Empty : searchLabel.text;
			NetworkManager.Instance.SecureRequest(new UrlRequest("/tribes?search=" + WWW.EscapeURL(NetworkManager.SanitizeString(key)), null, OnSearchCompleted, false, 0));
		}
		SearchResultsLabel.text = string.Empty;
	}
	
	/// <summary>
	/// Sends the same search as ShowSearch without changing which views are visible.
	/// </summary>
	private void StartSearch(GameObject go)
	{
		string key = (!(searchLabel != null)) ? string.Empty : searchLabel.text;
		if (rudderScript != null)
		{
			rudderScript.SetActive(true, 20);
			rudderVisible = true;
		}
		NetworkManager.Instance.SecureRequest(new UrlRequest("/tribes?search=" + WWW.EscapeURL(NetworkManager.SanitizeString(key)), null, OnSearchCompleted, false, 0));
	}

	/// <summary>
	/// Destroys the previous result rows, hides the rudder, then makes one row per tribe up to
	/// maxShownTripes. If the prefab does not load, the old rows are gone and none replace them.
	/// </summary>
	private void ShowResults(List<BaseTribePanel.TribeData> results)
	{
		for (int i = 0; i < ResultItemList.Count; i++)
		{
			UnityEngine.Object.DestroyImmediate(ResultItemList[i]);
		}
		ResultItemList.Clear();
		int num = 0;
		if (rudderVisible)
		{
			rudderScript.SetActive(false);
			rudderVisible = false;
		}
		UnityEngine.Object original = Resources.Load("GUI/Buttons/Tribe_Item");
		if (original != null && targets != null && resultList != null && resultList.transform != null)
		{
			foreach (TribeData current in results)
			{
				GameObject item = UnityEngine.Object.Instantiate(original) as GameObject;
				if (item != null)
				{
					num++;
					item.transform.parent = resultList.transform;
					item.transform.localPosition = Vector3.zero;
					item.transform.localScale = Vector3.one;
					TribeListItem listItem = item.GetComponent<TribeListItem>();
					if (listItem != null)
					{
						UpdateTribeItem(current, listItem);
						listItem.TribeId = current.id;
						listItem.parentPanel = this;
					}
					ResultItemList.Add(item);
				}
				// The count includes only rows that were actually made, so an item that fails to
				// instantiate does not use up a slot.
				if (num >= maxShownTripes)
				{
					resultListTable.repositionNow = true;
					return;
				}
			}
			if (resultListTable)
			{
				resultListTable.repositionNow = true;
			}
		}
	}

	/// <summary>
	/// Ignores replies without a "tribe" field; otherwise it reopens that tribe with a back button.
	/// </summary>
	private void OnRequestHandled(string data)
	{
		if (this == null)
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json["tribe"] != null)
		{
			string str = json["tribe"].str;
			ShowTribeInfo(str, true);
		}
	}

	/// <summary>
	/// Fills the tribe header, builds the member list and decides the join button. Defaults of dark
	/// blue, light green, symbol 1, gang type 0 and requirement 0 hold for any field the reply
	/// lacks.
	/// </summary>
	private void OnTribeReceived(string data)
	{
		if (this == null)
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);

		// The button is hidden first so an earlier tribe's state does not show while this one is
		// checked.
		if (infoJoinButton != null && infoJoinButton.activeSelf)
		{
			NGUITools.SetActive(infoJoinButton, false);
		}

		string tid = GetString(json, "_id", "");

		EmblemColor primary = EmblemColor.DarkBlue;
		EmblemColor secondary = EmblemColor.LightGreen;

		int symbol = 1;
		int gangType = 0;
		notorityRequirement = 0;

		if (json.HasField("primary_color"))
		{
			// Enum.Parse ignores case but throws on a name that EmblemColor does not define.
			primary = (EmblemColor)Enum.Parse(typeof(EmblemColor), json["primary_color"].str, true);
		}
		if (json.HasField("secondary_color"))
		{
			secondary = (EmblemColor)Enum.Parse(typeof(EmblemColor), json["secondary_color"].str, true);
		}
		if (json.HasField("symbol"))
		{
			symbol = (int)json["symbol"].n;
		}
		if (json.HasField("gang_type"))
		{
			gangType = (int)json["gang_type"].n;
		}
		if (json.HasField("apply_notority_req"))
		{
			notorityRequirement = (int)json["apply_notority_req"].n;
		}

		clanName.text = NetworkManager.SanitizeGangName(GetString(json, "name", ""));
		string text = NetworkManager.UnEscapeString(GetString(json, "description", ""));
		text = NetworkManager.RemoveEmoji(text, "@");
		clanDescription.text = text;
		
		UnityEngine.Color newColor = EnumToColor(primary);
		clanIcon.color =  newColor;
		clanBGCenter.color =  newColor;
		clanBGRight.color =  newColor;
		clanBGLeft.color =  newColor;
		
		newColor = EnumToColor(secondary);
		clanSymbol.color = newColor;
		clanEdge.color = newColor;
		
		clanSymbol.spriteName = "Emblem_symbol_" + symbol;
		int totalNotoriety = 0;
		TribeRole tribeRole = TribeRole.UNKNOWN;
		List<PlayerData> list = new List<PlayerData>();
		if (json["members"] != null && json["members"].isContainer)
		{
			foreach (JALROTIA_JSONObject member in json["members"].list)
			{
				membersCount = json["members"].list.Count;
				PlayerData item = default(PlayerData);
				item.name = GetString(member, "name", "");
				string memberId = GetString(member, "id", "");
				item.id = memberId;
				string role = GetString(member, "role", "");
				if (memberId == GameManager.Instance.PlayerId)
				{
					// The player's role in this tribe; MEMBER and UNKNOWN do not count as managers
					// below.
					tribeRole = (TribeRole)Enum.Parse(typeof(TribeRole), role, true);
				}
				item.rank = role;
				item.applicant = false;
				int notoriety = GetInt(member, "notoriety");
				item.notoriety = notoriety;
				totalNotoriety += notoriety;
				member.GetField(ref item.level, "xplevel");
				list.Add(item);
			}
		}
		memberLabel.text = Language.Get("ALLIANCE_MEMBERS", "Sheet1") + "\n" + membersCount + "/50";
		notorietyAmountLabel.text = totalNotoriety.ToString();
		notorietyRequirementLabel.text = notorityRequirement.ToString();
		switch(gangType)
		{
		case 1:
			requestTypeLabel.text = Language.Get("GANG_TYPE_INVITE_ONLY", "Text");
			break;
		default:
			requestTypeLabel.text = Language.Get("GANG_TYPE_REQUEST", "Text");
			break;
		}
		// Sorts members by notoriety, highest first: 300, 120, 500 becomes 500, 300, 120.
		// Applicants are inserted after the sort, so they sit above all members.
		list.Sort((PlayerData p1, PlayerData p2) => p2.notoriety.CompareTo(p1.notoriety));
		bool hasApplied = false;
		if (json["applications"] != null && json["applications"].isContainer)
		{
			foreach (JALROTIA_JSONObject application in json["applications"].list)
			{
				PlayerData item = default(PlayerData);
				string applicantId = GetString(application, "id", "");
				// The player's own application is shown only when they belong to no tribe, and
				// only that one entry is added.
				if (applicantId == GameManager.Instance.PlayerId && GameManager.Instance.TribeId == string.Empty)
				{
					hasApplied = true;
					item.id = applicantId;
					item.name = GetString(application, "name", "");
					item.notoriety = GetInt(application, "notoriety");
					application.GetField(ref item.level, "xplevel");
					item.applicant = true;
					list.Insert(0, item);
					break;
				}
			}
		}
		// Managers of their own tribe see every application. Each is inserted at index 0, so
		// replies A, B, C end up listed C, B, A above the members.
		if (!hasApplied && tid != string.Empty && tid == GameManager.Instance.TribeId && tribeRole != TribeRole.MEMBER && tribeRole != TribeRole.UNKNOWN && json["applications"] != null && json["applications"].isContainer)
		{
			foreach (JALROTIA_JSONObject application in json["applications"].list)
			{
				PlayerData item = default(PlayerData);
				string applicantId = GetString(application, "id", "");
				item.id = applicantId;
				item.name = GetString(application, "name", "");
				item.notoriety = GetInt(application, "notoriety");
				application.GetField(ref item.level, "xplevel");
				item.applicant = true;
				if (tid != string.Empty && tid == GameManager.Instance.TribeId)
				{
					list.Insert(0, item);
				}
			}
		}
		if (GameManager.Instance.TribeId != string.Empty)
		{
			// if this clan is the player clan, show LEAVE button, else show DECLARE WAR button
			if (tid == GameManager.Instance.TribeId)
			{
				SetJoinButtonState(JoinButtonState.LEAVE);
			}
			else
			{
				SetJoinButtonState(JoinButtonState.DECLARE_WAR);
			}
		}
		else if (membersCount > 0 && membersCount <= 50 && !hasApplied && GameManager.Instance.GangInvitations.Count == 0 && gangType != 1)
		{
			if (playerDataRequestID == -1)
			{
				// request the player again so we can ensure the player data is up to date to verify player gang state
				playerDataRequestID = NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(GameManager.Instance.PlayerId, false, GangSearchOnPlayerDataReceived));
			}
			
			if(!verificationRunning)
			{
				verificationRunning = true;
				StartCoroutine(CheckForPlayerTribeVerification());
			}
		}
		else
		{
			// hide the button
			SetJoinButtonState(JoinButtonState.NONE);
		}

		if (rudderScript != null)
		{
			rudderScript.SetActive(false);
			rudderVisible = false;
		}
		PopulateMembers(ref list);
	}
	
	/// <summary>
	/// Polls every 0.2 seconds until no player-info request is pending, then re-checks. With a
	/// requirement of 1000 and a notoriety of 950, the button stays hidden.
	/// </summary>
	private	IEnumerator CheckForPlayerTribeVerification()
	{
		while(playerDataRequestID != -1)
		{
			yield return waitForPlayerGangVerification;
		}
		
		// if so, player has enough notoriety to join the gang, show the gang join button
		if(GameManager.Instance.TribeId == string.Empty && GameManager.Instance.Notoriety >= notorityRequirement)
		{
			SetJoinButtonState(JoinButtonState.JOIN);
		}
		else // if not, player does not have enough notoriety to join the gang, hide the join button
		{
			SetJoinButtonState(JoinButtonState.NONE);
		}
		
		verificationRunning = false;
	}
	
	/// <summary>
	/// Does nothing except log a warning if any of the four button references is missing.
	/// </summary>
	private void SetJoinButtonState(JoinButtonState state)
	{
		if(infoJoinButton == null || infoJoinButtonLabel == null || infoJoinButtonSprite == null || infoJoinButtonBtn == null)
		{
			Debug.LogWarning("GangSearch.SetJoinButtonState() - one or multiple info button components was null - failed to set state");	
			return;
		}
		
		switch(state)
		{
			case JoinButtonState.JOIN:
				{
					if(!infoJoinButton.activeSelf)
					{
						NGUITools.SetActive(infoJoinButton, true);
					}
					infoJoinButtonSprite.spriteName = "upgrade_button";
					infoJoinButtonLabel.text = Language.Get("UI_JOIN", "Text");
				}
				break;
			case JoinButtonState.LEAVE:
				{
					if (!infoJoinButton.activeSelf)
					{
						NGUITools.SetActive(infoJoinButton, true);
					}
					infoJoinButtonSprite.spriteName = "upgrade_button_red";
					infoJoinButtonLabel.text = Language.Get("UI_LEAVE", "Text");
				}
				break;
			case JoinButtonState.NONE:
			case JoinButtonState.DECLARE_WAR:
			default:
				{
					if (infoJoinButton.activeSelf)
					{
						NGUITools.SetActive(infoJoinButton, false);
					}
				}
				break;
		}
	}
	
	/// <summary>
	/// Parses the reply into a fresh list, captions it with the current label text, and rebuilds
	/// the result rows.
	/// </summary>
	private void OnSearchCompleted(string data)
	{
		if (this == null)
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		var targets = new List<BaseTribePanel.TribeData>();
		
		ParseTribeResults(json, ref targets);

		string tmp = (searchLabel != null) ? searchLabel.text : string.Empty;
		tmp = NetworkManager.SanitizeString(tmp);

		if(searchLabel != null && searchLabel.gameObject != null)
        {
            NGUITools.SetActive(searchLabel.gameObject, true);
        }

		SearchResultsLabel.text = Language.Get("UI_RESULTS_FOR", "Text").Replace("{X}", tmp);
		ShowResults(targets);
	}
	
	/// <summary>
	/// Clears the request id before parsing, so the verification coroutine stops waiting even if
	/// the reply cannot be used. A missing "tribe" field counts as no tribe.
	/// </summary>
	private void GangSearchOnPlayerDataReceived(string data)
	{
		playerDataRequestID = -1;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		
		if(json == null)
		{
			return;
		}
		
		string tribe = (!json.HasField("tribe")) ? string.Empty : json["tribe"].str;
		if(GameManager.Instance.TribeId != tribe)
		{
			GameManager.Instance.TribeId = tribe;
		}
	}

	/// <summary>
	/// Fills the player view from a player reply. A tribe id leads to a tribe request for its
	/// emblem; without one, the emblem is reset to white, symbol 1 and a placeholder name, and the
	/// approve, decline and tribe elements are hidden.
	/// </summary>
	private void OnPlayerReceived(string data)
	{
		if (this == null)
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		string tid = GetString(json, "tribe", "");
		if (tid != string.Empty)
		{
			NetworkManager.Instance.Request(new GetTribeInfoRequest(tid, false, OnPlayerTribeReceived));
		}
		else
		{
			if (approveButton)
			{
				NGUITools.SetActive(approveButton, false);
			}
			if (declineButton)
			{
				NGUITools.SetActive(declineButton, false);
			}
			if (playerTribe)
			{
				NGUITools.SetActive(playerTribe, false);
			}
			playerClanName.text = Language.Get("NOT_AVAILABLE_SHORT", "Text");
			playerClanBGCenter.color = (playerClanSymbol.color = (playerClanEdge.color = (playerClanIcon.color = (playerClanBGRight.color = (playerClanBGLeft.color = Color.white)))));
			playerClanSymbol.spriteName = "Emblem_symbol_1";
		}
		string playerName = GetString(json, "name", "");
		playerText.text = playerName;
		playerLevel.text = Language.Get("UI_LVL", "Text").Replace("{X}", GetInt(json, "xplevel").ToString());
		playerNotoriety.text = GetInt(json, "notoriety").ToString();
		if (visitButton)
		{
			UIButton button = visitButton.GetComponent<UIButton>();
			// Visiting is disabled for the current player; for anyone else, the stronghold loader
			// is given the player's id, name and source.
			if (!GameManager.Instance.IsCurrentPlayer(selectedPlayer))
			{
				if (button)
				{
					button.isEnabled = true;
				}
				LoadFriendStronghold strongholdLoader = visitButton.GetComponent<LoadFriendStronghold>();
				if (strongholdLoader)
				{
					strongholdLoader.SetData(selectedPlayer, playerName, false);
					strongholdLoader.SetSource(PirateEventCreator.VisitSource.PlayerInfo);
				}
			}
			else if (button)
			{
				button.isEnabled = false;
			}
		}
		if (leaderIcon)
		{
			// No leader gives a greyed, half-transparent icon. The four named leaders get their
			// own sprites, and any other value falls through to the last sprite.
			if (!json.HasField("leader") || json["leader"].str == string.Empty)
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderText.text = Language.Get("UI_NO_LEADER", "Text");
				leaderIcon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			}
			else if (json["leader"].str == UnitTypes.LEADER_CAPTAIN_JACK_BARREL.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_jackbarrel";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else if (json["leader"].str == UnitTypes.LEADER_BREWMASTER_BOB.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_brewmasterbob";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else if (json["leader"].str == UnitTypes.LEADER_MADAME_JUJU.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_madame_juju";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else if (json["leader"].str == UnitTypes.LEADER_MAXWELL.ToString())
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_maxwell";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
			else
			{
				NGUITools.SetActive(leaderIcon.gameObject, true);
				leaderIcon.spriteName = "round_walkerdeplanc";
				leaderText.text = Language.Get("UI_RANK", "Text").Replace("{X}", GetInt(json, "leader_xplevel").ToString());
			}
		}
		if (rudderVisible)
		{
			rudderScript.SetActive(false);
			rudderVisible = false;
		}
	}

	/// <summary>
	/// Draws the selected player's tribe emblem and rank. It links the tribe element back to this
	/// panel, and decides the approve and decline buttons.
	/// </summary>
	private void OnPlayerTribeReceived(string obj)
	{
		if (this == null)
		{
			return;
		}
		playerRankLabel.text = string.Empty;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(obj);

		EmblemColor primary = EmblemColor.DarkBlue;
		EmblemColor secondary = EmblemColor.LightGreen;

		int symbol = 1;
		if (json.HasField("primary_color"))
		{
			primary = (EmblemColor)Enum.Parse(typeof(EmblemColor), json["primary_color"].str, true);
		}
		if (json.HasField("secondary_color"))
		{
			secondary = (EmblemColor)Enum.Parse(typeof(EmblemColor), json["secondary_color"].str, true);
		}
		if (json.HasField("symbol"))
		{
			symbol = (int)json["symbol"].n;
		}

		playerClanName.text = GetString(json, "name", "");
		UnityEngine.Color newColor = EnumToColor(primary);
		playerClanIcon.color = newColor;
		playerClanBGRight.color = newColor;
		playerClanBGLeft.color = newColor;
		playerClanBGCenter.color  = newColor;
		
		newColor = EnumToColor(secondary);
		playerClanSymbol.color = newColor;
		playerClanEdge.color = newColor;
		playerClanSymbol.spriteName = "Emblem_symbol_" + symbol;
		
		string tribeId = GetString(json, "_id", "");
		OpenTribeInfo openTribeInfo = null;
		if (playerTribe != null)
		{
			NGUITools.SetActive(playerTribe, true);
			openTribeInfo = playerTribe.GetComponent<OpenTribeInfo>();
			if (openTribeInfo != null)
			{
				openTribeInfo.ParentPanel = this;
				openTribeInfo.TribeId = tribeId;
			}
		}
		bool canManage = false;
		TribeRole tribeRole = TribeRole.UNKNOWN;
		string rankText = string.Empty;
		int memberCount = 0;
		if (json["members"] != null && json["members"].isContainer)
		{
			memberCount = json["members"].list.Count;
			foreach (JALROTIA_JSONObject member in json["members"].list)
			{
				if (GetString(member, "id", "") == GameManager.Instance.PlayerId)
				{
					tribeRole = (TribeRole)Enum.Parse(typeof(TribeRole), GetString(member, "role"), true);
					// Leaders, officers and veterans can manage applications.
					canManage = (tribeRole == TribeRole.LEADER || tribeRole == TribeRole.OFFICER || tribeRole == TribeRole.VETERAN);
				}
				if (GetString(member, "id", "") == selectedPlayer)
				{
					string role = GetString(member, "role");
					rankText = ((!(role != string.Empty)) ? string.Empty : Language.Get(role, "Text"));
				}
			}
		}
		playerRankLabel.text = rankText;
		// Approve and decline appear only in the player's own tribe, and only for an applicant
		// other than the player when the player can manage. With 51 members, only decline is
		// shown.
		if (tribeId == GameManager.Instance.TribeId)
		{
			bool isApplicant = false;
			bool isSelf = selectedPlayer == GameManager.Instance.PlayerId;
			if (!isSelf && json["applications"] != null && json["applications"].isContainer)
			{
				foreach (JALROTIA_JSONObject application in json["applications"].list)
				{
					if (GetString(application, "id", "") == selectedPlayer)
					{
						isApplicant = true;
						break;
					}
				}
			}
			bool showButtons = !isSelf && isApplicant && canManage;
			if (approveButton)
			{
				NGUITools.SetActive(approveButton, showButtons && !(memberCount > 50));
			}
			if (declineButton)
			{
				NGUITools.SetActive(declineButton, showButtons);
			}
		}
		else
		{
			if (approveButton)
			{
				NGUITools.SetActive(approveButton, false);
			}
			if (declineButton)
			{
				NGUITools.SetActive(declineButton, false);
			}
		}
	}
}
