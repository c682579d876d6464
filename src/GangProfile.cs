/*
 * Drives a gang profile panel that shows one of two views. With no tribe id it shows an overview
 * that loads the player's invitations and then their pending requests. With a tribe id it sends a
 * GetTribeInfoRequest, and OnTribeReceived fills the labels and logo, builds member and applicant
 * rows and picks the join button state; sometimes it first runs a coroutine that waits for a
 * pending player-info reply. Rows are created from Resources prefabs under memberListGrid and
 * tracked in MemberItemList, so each rebuild destroys the previous rows. Accept, reject and cancel
 * actions post a ModifyTribeRequest whose JSON carries an action and a playerid, then remove the
 * matching row. A stored request id of -1 means nothing is in flight, and OnDestroy cancels the
 * tracked ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using UnityEngine;

/// <summary>
/// Overrides the BaseTribePanel hooks: Init, ShowTribeInfo, WarJoinLeaveFunction and the accept,
/// reject and cancel actions that row panels call back through ParentPanel.
/// </summary>
public class GangProfile : BaseTribePanel
{

    /// <summary>
    /// Tribe whose info was last requested. The join, accept, reject and cancel actions all target
    /// it, and StartJoinTribe does nothing while it is empty.
    /// </summary>
    private string _selectedTribe = string.Empty;
    public GangLogo GangLogo;
    public GameObject tribePanel;
    public UIGrid memberListGrid;
    public DisplayRudder _rudder;
    /// <summary>
    /// Read from apply_notority_req in OnTribeReceived. If that field is absent, the value from the
    /// previously shown tribe is kept. CheckForPlayerTribeVerification compares the player's
    /// notoriety against it.
    /// </summary>
    private int _notorityRequirement = 0;
    /// <summary>
    /// Filled from the tribe's "faction" field. The join button is offered only when the player's
    /// faction equals it.
    /// </summary>
    private Faction _tribeFaction = Faction.HUMANS;

    /// <summary>
    /// Each static accessor reads the cached TribeInfo of the local player. When
    /// GameManager.Instance is missing it returns a fixed default: Silver for the colours, emblem
    /// 1, TribeRole.UNKNOWN and an empty name.
    /// </summary>
    public static EmblemColor PrimaryColor
    {
        get
        {
            if (GameManager.Instance)
            {
                return GameManager.Instance.playerData.TribeInfo.primaryColor;
            }
            return EmblemColor.Silver;
        }
    }
    public static EmblemColor SecondaryColor
    {
        get
        {
            if (GameManager.Instance)
            {
                return GameManager.Instance.playerData.TribeInfo.secondaryColor;
            }
            return EmblemColor.Silver;
        }
    }

    public static int Emblem
    {
        get
        {
            if (GameManager.Instance)
            {
                return GameManager.Instance.playerData.TribeInfo.emblem;
            }
            return 1;
        }
    }

    /// <summary>
    /// OnTribeReceived uses this role to decide whether applicants are listed (officer or leader)
    /// and whether the modify button appears (leader only).
    /// </summary>
    public static TribeRole Role
    {
        get
        {
            if (GameManager.Instance)
            {
                return GameManager.Instance.playerData.TribeInfo.role;
            }
            return TribeRole.UNKNOWN;
        }
    }

    public static string GangName
    {
        get
        {
            if (GameManager.Instance)
            {
                return GameManager.Instance.playerData.TribeInfo.name;
            }
            return string.Empty;
        }
    }

    public UILabel clanName;
    public UILabel clanDescription;
    public UILabel memberLabel;
    public UILabel notorietyAmountLabel;
    public UILabel notorietyRequirementLabel;
    public UILabel requestTypeLabel;
    public GameObject infoJoinButton;
    public UISprite infoJoinButtonSprite;
    public UILabel infoJoinButtonLabel;
    public UIButton infoJoinButtonBtn;
    public GameObject InviteOnlyText;
    public GameObject _modifyButton;
    /// <summary>
    /// Size of the "members" array in the last tribe reply, checked against the 50-member cap. It
    /// is distinct from _memberCount, which only numbers rows.
    /// </summary>
    private int _membersCount;
    private List<GameObject> _memberItemList = new List<GameObject>();

    /// <summary>
    /// Recreates the list if it was nulled. Every tracked row goes in here so that ClearMembers and
    /// OnGangRequestsReceived can destroy it on the next rebuild.
    /// </summary>
    private List<GameObject> MemberItemList
    {
        get
        {
            if (_memberItemList == null)
                _memberItemList = new List<GameObject>();
            return _memberItemList;
        }
    }
    /// <summary>
    /// The single invitation row, created at most once per panel because _showAccepted gates it. It
    /// is never added to MemberItemList, so ClearMembers leaves it in place and later tribe loads
    /// reuse it.
    /// </summary>
    private GameObject _acceptItem;
    public GameObject _noGangDescription;
    public GameObject _gangDescription;

    private bool _showAccepted = true;
    /// <summary>
    /// Stays false until the first Init. While false, Init hides the panels and ShowGangOverview
    /// loads invitations. LeaveTribe sets it back to false so the overview reloads.
    /// </summary>
    private bool _isInitialized;

    private string _currentTribeId = string.Empty;
    /// <summary>
    /// The player's tribe id captured at each Init. OnGangUpdate compares it with the live id to
    /// detect a change.
    /// </summary>
    private string _myOldTribeId = string.Empty;
    private int _memberCount;
    /// <summary>
    /// Last state applied by SetJoinButtonState. OnEnable reapplies it, and StartJoinTribe reads it
    /// to block full or invite-only joins.
    /// </summary>
    private JoinButtonState _joinButtonState = JoinButtonState.NONE;
    /// <summary>
    /// Poll interval of 0.2 s for the verification coroutine, cached so each loop reuses one
    /// instance.
    /// </summary>
    private WaitForSeconds _waitForPlayerGangVerification = new WaitForSeconds(.2f);
    /// <summary>
    /// Stops OnTribeReceived from starting a second verification coroutine while one is still
    /// waiting.
    /// </summary>
    private bool _verificationRunning = false;

    /// <summary>
    /// Row data for either a member or an applicant. The applicant flag decides which prefab
    /// PopulateMembers instantiates and which panel it fills.
    /// </summary>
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
    /// SetJoinButtonState has no case for NONE or DECLARE_WAR, so both fall to the default branch,
    /// which hides the button.
    /// </summary>
    private enum JoinButtonState
    {
        NONE,
        LEAVE,
        JOIN,
        DECLARE_WAR,
        ON_REQUEST,
        FULL,
    }

    void Awake()
    {
    }


    /// <summary>
    /// Subscriptions made here are removed in OnDestroy. The player-info request stores its id so
    /// that CheckForPlayerTribeVerification waits until the reply has updated GameManager.TribeId.
    /// </summary>
    void Start()
    {
        if (_modifyButton && SocialHubMenu.Instance)
        {
            UIEventListener.Get(_modifyButton).onClick += SocialHubMenu.Instance.ModifyGang;
        }
        if (infoJoinButton)
        {
            UIEventListener.Get(infoJoinButton).onClick += InfoJoinTribe;
        }

        _playerDataRequestID = NetworkManager.Instance.SecureRequest(
            new GetPlayerInfoRequest(
                GameManager.Instance.PlayerId,
                false,
                GangProfileOnPlayerDataReceived
                )
            );

        HUDElement.HideHud(true);
        GameManager.OnGangUpdated += OnGangUpdate;
        GameManager.OnGangInvitationsUpdated += ReloadRequests;
    }

    /// <summary>
    /// Forwards an Escape key press to the ReturnUIPanel on the child "ProfilePanel/Return", and
    /// logs if either the child or its component is missing.
    /// </summary>
    void Update()
    {
        // On back button press, return to previous menu
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Transform returnPanel = transform.FindChild("ProfilePanel/Return");
            if (null != returnPanel)
            {
                ReturnUIPanel returnUI = returnPanel.GetComponent<ReturnUIPanel>();
                if (null != returnUI)
                {
                    returnUI.OnClick();
                }
                else
                {
                    Debug.Log("Unable to find \"ReturnUiPanel\"");
                }
            }
            else
            {
                Debug.LogWarning("Unable to find transform of the return button");
            }
        }
    }

    /// <summary>
    /// Undoes Start. Only requests whose ids are stored can be cancelled here; the others, such as
    /// tribe info and join requests, rely on their callbacks returning early once the component is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        GameManager.OnGangUpdated -= OnGangUpdate;
        if (infoJoinButton)
        {
            UIEventListener.Get(infoJoinButton).onClick -= InfoJoinTribe;
        }
        if (_modifyButton && SocialHubMenu.Instance)
        {
            UIEventListener.Get(_modifyButton).onClick -= SocialHubMenu.Instance.ModifyGang;
        }
        GameManager.OnGangInvitationsUpdated -= ReloadRequests;

        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelRequest(_loadInvitationsID);
            NetworkManager.Instance.CancelRequest(_loadRequestsID);
            NetworkManager.Instance.CancelRequest(_playerDataRequestID);
            NetworkManager.Instance.CancelRequest(_cancelJoinRequestID);
        }
        HUDElement.ShowHud();
    }

    /// <summary>
    /// Returns early when the panel has no tribe assigned yet but the player belongs to one,
    /// skipping the grid reposition and the button refresh. Otherwise it reapplies the stored
    /// button state.
    /// </summary>
    void OnEnable()
    {
        if (GameManager.Instance != null)
        {
            if (_currentTribeId == string.Empty && !string.IsNullOrEmpty(GameManager.Instance.TribeId))
            {
                return;
            }
        }
        if (memberListGrid)
        {
            memberListGrid.repositionNow = true;
        }

        SetJoinButtonState(_joinButtonState);
    }

    /// <summary>
    /// Shows or hides _rudder, calling Init on it first if its inner _rudder is still null. It is
    /// turned on before tribe and invitation requests and turned off when OnTribeReceived or
    /// OnGangRequestsReceived runs.
    /// </summary>
    private void DisplayRudder(bool show)
    {
        if (_rudder)
        {
            if (_rudder._rudder == null)
                _rudder.Init(_rudder.gameObject);
            _rudder.SetActive(show);
        }
    }

    /// <summary>
    /// Runs only while the panel shows the player's own context. For example, a current id of ""
    /// and a player TribeId of "" is the overview, which passes. The -1 guard keeps a second load
    /// from starting while one is pending. The URL is built from the player id, not a tribe id.
    /// </summary>
    void ReloadRequests()
    {
        if (_currentTribeId != GameManager.Instance.TribeId)
            return;
        if (_loadRequestsID == -1)
        {
            if (NetworkManager.Instance)
            {
                string reply = string.Format("/tribes/{0}/requests", GameManager.Instance.PlayerId);
                _loadRequestsID = NetworkManager.Instance.Request(
                    new UrlRequest(reply, null, OnGangRequestsReceived, false));
            }
        }
    }

    /// <summary>
    /// Each id is -1 while no request of that kind is pending, and its completion callback resets
    /// it to -1.
    /// </summary>
    private int _loadRequestsID = -1;
    private int _loadInvitationsID = -1;
    private int _playerDataRequestID = -1;
    private int _cancelJoinRequestID = -1;

    /// <summary>
    /// On the first call it hides the tribe panel and description until data arrives. An empty id
    /// shows the overview; any other id fetches that tribe. It also snapshots the player's tribe
    /// for OnGangUpdate.
    /// </summary>
    internal override void Init(string tribeId)
    {


        if (!_isInitialized)
        {
            NGUITools.SetActive(tribePanel.gameObject, false);
            NGUITools.SetActive(_gangDescription, false);
        }
        NGUITools.SetActive(_noGangDescription, false);

        _currentTribeId = tribeId;
        if (GameManager.Instance != null)
        {
            _myOldTribeId = GameManager.Instance.TribeId;
        }
        if (_currentTribeId != string.Empty)
        {
            ShowTribeInfo(_currentTribeId, true);
        }
        else
        {
            ShowGangOverview();
        }
        _isInitialized = true;
    }

    /// <summary>
    /// Re-runs Init with the player's current tribe when that tribe changed since the last Init and
    /// the panel shows either the overview (with the player now in a tribe) or that same tribe.
    /// Example: the old id is "", the panel id is "", the player joins "abc", so Init("abc") runs.
    /// Init then stores "abc", so the OnGangUpdated raised at the end of OnTribeReceived does not
    /// trigger another Init.
    /// </summary>
    private void OnGangUpdate()
    {
        if (GameManager.Instance != null && _myOldTribeId != GameManager.Instance.TribeId)
        {
            if ((string.IsNullOrEmpty(_currentTribeId) && 
                 !string.IsNullOrEmpty(GameManager.Instance.TribeId)) || 
                (!string.IsNullOrEmpty(_currentTribeId) && 
                 _currentTribeId == GameManager.Instance.TribeId))
            {
                Init(GameManager.Instance.TribeId);
            }
        }
    }

    /// <summary>
    /// The invitation load runs only before the first Init completes. Its callback then chains into
    /// ReloadRequests to list the player's requests.
    /// </summary>
    private void ShowGangOverview()
    {
        if (GangLogo)
        {
            GangLogo.SetActive(false);
        }
        NGUITools.SetActive(_noGangDescription, true);
        NGUITools.SetActive(_gangDescription, false);
        NGUITools.SetActive(tribePanel.gameObject, true);
        if (!_isInitialized)
        {
            DisplayRudder(true);
            if (_loadInvitationsID == -1)
            {
                if (NetworkManager.Instance)
                {
                    string reply = string.Format("/player/{0}/invitation", GameManager.Instance.PlayerId);
                    _loadInvitationsID = NetworkManager.Instance.SecureRequest(
                        new UrlRequest(reply, null, OnGangInvitationsReceived, false));
                }
            }
        }
    }

    /// <summary>
    /// The request id is not stored, so OnDestroy cannot cancel this request; OnTribeReceived
    /// handles the reply.
    /// </summary>
    internal override void ShowTribeInfo(string tribeId, bool showBack)
    {
        _selectedTribe = tribeId;
        DisplayRudder(true);
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.Request(
                new GetTribeInfoRequest(
                    tribeId,
                    false,
                    OnTribeReceived)
                );
        }
    }

    public void Hide()
    {
        NGUITools.SetActive(tribePanel, false);
    }

    /// <summary>
    /// A player without a name first goes through the naming tutorial, which gets StartJoinTribe as
    /// its continuation.
    /// </summary>
    private void InfoJoinTribe(GameObject go)
    {
        if (!GameManager.Instance.HasPlayerName)
        {
            GUIManager.Instance.ShowTutorialPlayerNaming(StartJoinTribe);
            return;
        }
        StartJoinTribe();
    }

    /// <summary>
    /// ON_REQUEST and FULL show an explanatory message instead of acting. Every other state goes on
    /// to WarJoinLeaveFunction.
    /// </summary>
    private void StartJoinTribe()
    {
        if (_selectedTribe == string.Empty)
            return;
        string sMessage = string.Empty;
        switch (_joinButtonState)
        {
            case JoinButtonState.ON_REQUEST:
                sMessage = Language.Get("GANG_TYPE_INVITE_ONLY");
                break;
            case JoinButtonState.FULL:
                sMessage = Language.Get("GANG_FULL_DESC");
                break;
        }

        if (!string.IsNullOrEmpty(sMessage))
        {
            if (GUIManager.Instance)
            {
                GUIManager.Instance.ShowImportantMessage(sMessage);
            }
            return;
        }
        WarJoinLeaveFunction(_selectedTribe);
    }

    private void StartRequestJoinTribe()
    {
        if (_selectedTribe == string.Empty)
            return;
        string sMessage = string.Empty;
        switch (_joinButtonState)
        {
            case JoinButtonState.FULL:
                sMessage = Language.Get("GANG_FULL_DESC");
                break;
        }

        if (!string.IsNullOrEmpty(sMessage))
        {
            if (GUIManager.Instance)
            {
                GUIManager.Instance.ShowImportantMessage(sMessage);
            }
            return;
        }
        WarJoinLeaveFunction(_selectedTribe);
    }

    /// <summary>
    /// There are three cases. If the player is in a different tribe, it only logs an Unknown gang
    /// event. If the player is in this tribe, it logs Left and asks for confirmation. If the player
    /// has no tribe, it logs Apply and sends a requestjoin, whose reply reloads the tribe through
    /// OnRequestJoinHandled.
    /// </summary>
    internal override void WarJoinLeaveFunction(string tribe)
    {
        if (!GameManager.Instance)
        {
            return;
        }

        if (GameManager.Instance.TribeId != string.Empty)
        {
            if (tribe != GameManager.Instance.TribeId)
            {
                PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, tribe);
            }
            else
            {
                PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Left, tribe);
                LeaveTribeDialog();
            }
        }
        else
        {
            PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Apply, tribe);
            // The server expects the action object serialized to a JSON string under the "data"
            // key of the request's hashtable.
            JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.Object);
            json.AddField("action", "requestjoin");
            json.AddField("playerid", GameManager.Instance.PlayerId);
            if (NetworkManager.Instance)
            {
                NetworkManager.Instance.SecureRequest(
                    new ModifyTribeRequest(
                        tribe,
                        new System.Collections.Hashtable { { "data", json.Print(false) }},
                        OnRequestJoinHandled,
                        false)
                    );
            }
        }
    }

    /// <summary>
    /// Confirming calls LeaveTribe. Cancelling passes null, so nothing happens.
    /// </summary>
    private void LeaveTribeDialog()
    {
        GUIManager.Instance.ShowOkCancelDialog(Language.Get("UI_GANG_LEAVE_TITLE"),
                                               Language.Get("UI_GANG_LEAVE_CONFIRMATION"),
                                               Language.Get("GAME_CENTER_PROFILE_YES", "Backend"),
                                               Language.Get("GAME_CENTER_PROFILE_NO", "Backend"),
                                               LeaveTribe,
                                               null);
    }

    /// <summary>
    /// Leaves on the server, clears the rows and refreshes the hub tabs. It then clears
    /// _isInitialized so Init hides the panels and the overview loads invitations again.
    /// </summary>
    private void LeaveTribe(OkCancelDialog dialog)
    {
        if (GameManager.Instance)
        {
            GameManager.Instance.LeaveTribe(GameManager.Instance.TribeId);
        }
        Reset();
        SocialHubMenu.Instance.UpdataTabs(0);
        _isInitialized = false;
        Init(string.Empty);
    }

    /// <summary>
    /// Rebuilds the grid from players in list order. At most three applicant rows are created and
    /// later applicants are skipped; because OnTribeReceived inserts applicants at the front, these
    /// are the first three.
    /// </summary>
    private void PopulateMembers(ref List<PlayerData> players)
    {
        ClearMembers();

        int position = 1;
        
        Object applicationItem = Resources.Load("GUI/Buttons/TribeApplication");
        Object memberItem = Resources.Load("GUI/Buttons/TribeMember");
        int applicantsCount = 0;
        for (int i = 0; i < players.Count; ++i)
        {
            PlayerData memberDetails = players[i];
            GameObject newItem = null;
            
            // If a prefab failed to load, newItem stays null and the entry produces no row.
            if (memberDetails.applicant && applicationItem)
            {
                if (applicantsCount < 3)
                {
                    newItem = (GameObject)Instantiate(applicationItem);
                    ++applicantsCount;
                }
                else
                {
                    continue;
                }
            }
            else if (!memberDetails.applicant && memberItem)
            {
                newItem = (GameObject)Instantiate(memberItem);
            }
            
            if (newItem && memberListGrid)
            {
                Transform newItemTransform = newItem.transform;
                newItemTransform.parent = memberListGrid.transform;
                newItemTransform.localPosition = Vector3.zero;
                newItemTransform.localScale = Vector3.one;
                
                if (memberDetails.applicant)
                {
                    TribeApplicationPanel appPanel = newItem.GetComponent<TribeApplicationPanel>();
                    if (appPanel)
                    {
                        appPanel.PlayerId = memberDetails.id;
                        appPanel.ParentPanel = this;
                        if (appPanel.NameLabel)
                        {
                            appPanel.NameLabel.text = memberDetails.name;
                        }

                        if (appPanel.GloryLabel)
                        {
                            appPanel.GloryLabel.text = memberDetails.notoriety.ToString();
                        }
                        if (appPanel.LevelLabel)
                        {
                            appPanel.LevelLabel.text = memberDetails.level.ToString();
                        }

                        if (GameManager.Instance)
                        {
                            if (memberDetails.id == GameManager.Instance.PlayerId)
                            {
                                appPanel.ShowPlayerInfo();
                            }
                            else
                            {
                                // The flag passed is whether the member count is 50 or below.
                                appPanel.ShowOtherInfo(_membersCount <= 50);
                            }
                        }
                    }
                }
                else
                {
                    TribeMemberPanel memberPanel = newItem.GetComponent<TribeMemberPanel>();
                    // _memberCount advances for every member row, but position advances only when
                    // a TribeMemberPanel was found. For example, if the second of three prefabs
                    // lacks the component, rows are numbered 1 and 3 while their positions read 1
                    // and 2.
                    ++_memberCount;
                    if (memberPanel)
                    {
                        memberPanel.PlayerId = memberDetails.id;
                        memberPanel.ParentPanel = this;
                        
                        if (memberPanel.NumberLabel)
                        {
                            memberPanel.NumberLabel.text = _memberCount.ToString();
                        }
                        
                        if (memberPanel.NameLabel)
                        {
                            // An empty name shows the localized CHAT_EMPTY_STRING text instead.
                            memberPanel.NameLabel.text = !string.IsNullOrEmpty(memberDetails.name) ? memberDetails.name : Language.Get("CHAT_EMPTY_STRING", "Text");
                        }

                        if (memberPanel.PositionLabel)
                        {
                            memberPanel.PositionLabel.text = position.ToString();
                        }
                        ++position;


                        if (memberPanel.RankLabel)
                        {
                            // The rank string is used as a localization key.
                            memberPanel.RankLabel.text = Language.Get(memberDetails.rank);
                        }

                        if (memberPanel.NotorietyLabel)
                        {
                            memberPanel.NotorietyLabel.text = memberDetails.notoriety.ToString();
                        }

                        if (memberPanel.LevelLabel)
                        {
                            memberPanel.LevelLabel.text = memberDetails.level.ToString();
                        }

                        if (GameManager.Instance)
                        {
                            // Marks whether the viewed tribe is the player's own, so the row can
                            // enable in-tribe options. IsSelf highlights the local player's row.
                            memberPanel.IsOwnTribe(_selectedTribe == GameManager.Instance.TribeId);
                            if (memberDetails.id == GameManager.Instance.PlayerId)
                            {
                                memberPanel.IsSelf();
                            }
                        }
                    }


                }
                
                MemberItemList.Add(newItem);
            }
        }
        if (memberListGrid)
        {
            memberListGrid.repositionNow = true;
        }

    }

    /// <summary>
    /// Resets the row numbering and destroys rows immediately, so the grid reposition that follows
    /// in the same frame sees only the new rows.
    /// </summary>
    private void ClearMembers()
    {
        _memberCount = 0;
        for (int i = 0; i < MemberItemList.Count; ++i)
        {
            DestroyImmediate(MemberItemList[i]);
        }
		MemberItemList.Clear();
    }

    

    /// <summary>
    /// InviteOnlyText is hidden first and shown again only for ON_REQUEST, which hides the button
    /// itself. FULL looks like JOIN but is tinted gray, and clicking it shows the full message. The
    /// state is stored at the end for OnEnable and StartJoinTribe.
    /// </summary>
    private void SetJoinButtonState(JoinButtonState state)
    {
        if (InviteOnlyText)
        {
            InviteOnlyText.SetActive(false);
        }
        switch (state)
        {
            case JoinButtonState.JOIN:
                NGUITools.SetActive(infoJoinButton, true);
                SetJoinButton("Button_CTA_Blue_9Slice", Language.Get("UI_JOIN"), Color.white);
                break;
            case JoinButtonState.LEAVE:
                NGUITools.SetActive(infoJoinButton, true);
                SetJoinButton("HUDAddButton_Full", Language.Get("UI_LEAVE"), new Color(0.666f, 0.262f, 0.274f));
                break;
            case JoinButtonState.FULL:
                NGUITools.SetActive(infoJoinButton, true);
                SetJoinButton("Button_CTA_Blue_9Slice", Language.Get("UI_JOIN"), Color.gray);
                break;
            case JoinButtonState.ON_REQUEST:
                NGUITools.SetActive(infoJoinButton, false);
                if (InviteOnlyText)
                {
                    InviteOnlyText.SetActive(true);
                }
                SetJoinButton("Button_CTA_Blue_9Slice", Language.Get("UI_JOIN"), Color.white); 
                break;
            default:
                NGUITools.SetActive(infoJoinButton, false);
                break;
        }
        _joinButtonState = state;
    }

    /// <summary>
    /// Sets the sprite name and tint on the button background, then the label text. Each part is
    /// skipped if it is not assigned.
    /// </summary>
    private void SetJoinButton(string button, string text, Color color)
    {
        if (infoJoinButtonSprite)
        {
        	infoJoinButtonSprite.spriteName = button;
            infoJoinButtonSprite.color = color;

        }
        if (infoJoinButtonLabel)
        {
            infoJoinButtonLabel.text = text;
        }
    }

    /// <summary>
    /// The this == null test uses Unity's destroyed-object check, so a reply that arrives after the
    /// panel was destroyed is ignored. A reply with a "tribe" field reloads that tribe's view.
    /// </summary>
    private void OnRequestJoinHandled(string data)
    {
        if (this == null)
        {
            return;

        }

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);

        if (json["tribe"] != null)
        {

            string tribeId = json["tribe"].str;
            ShowTribeInfo(tribeId, false);
        }
    }

    /// <summary>
    /// Used after accepting an invitation. It writes the returned tribe into GameManager.TribeId
    /// before reloading, so the view treats it as the player's own tribe.
    /// </summary>
    private void OnRequestHandled(string data)
    {
        if (this == null)
        {
            return;

        }

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);

        if (json["tribe"] != null)
        {

            string tribeId = json["tribe"].str;
            DeltaDNA.Singleton<GameManager>.Instance.TribeId = tribeId;
            ShowTribeInfo(tribeId, false);
        }
    }
    private void Reset()
    {
        ClearMembers();
    }

    /// <summary>
    /// Fills the tribe view from the server JSON. Fields that are missing keep their defaults:
    /// Silver colours, emblem 1 and gang type 0.
    /// </summary>
    private void OnTribeReceived(string data)
    {
        if (this == null)
        {
            return;
        }
        NGUITools.SetActive(tribePanel, true);
        NGUITools.SetActive(_noGangDescription, false);
        NGUITools.SetActive(_gangDescription, true);

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);
        // This id is compared with the player's TribeId to decide every own-tribe behaviour below.
        string tribeid = GetString(json, "_id");
        

        int gangType = 0;
        EmblemColor primaryColor = EmblemColor.Silver;
        EmblemColor secondaryColor = EmblemColor.Silver;
        int emblem = 1;

        if (json.HasField("primary_color"))
        {
            // Parsed case-insensitively into EmblemColor.
            primaryColor = (EmblemColor)System.Enum.Parse(typeof(EmblemColor), json["primary_color"].str, true);
        }

        if (json.HasField("secondary_color"))
        {
            secondaryColor = (EmblemColor)System.Enum.Parse(typeof(EmblemColor), json["secondary_color"].str, true);
        }

        if (json.HasField("symbol"))
        {
            emblem = (int)json["symbol"].n;
        }

        if (json.HasField("gang_type"))
        {
            gangType = (int)json["gang_type"].n;
        }

        if (json.HasField("apply_notority_req"))
        {
            _notorityRequirement = (int)json["apply_notority_req"].n;
        }

        json.GetFieldEnum<Faction>(ref _tribeFaction, "faction");

        string gangName = NetworkManager.SanitizeGangName(GetString(json, "name"));

        clanName.text = gangName;

        // For the player's own tribe it refreshes the cached TribeInfo, so the static
        // PrimaryColor, Role and similar accessors reflect this reply.
        if (tribeid == GameManager.Instance.TribeId)
        {
            GameManager.Instance.playerData.TribeInfo = new TribeBasicInfo(json);
        }

        if (GangLogo)
        {
            GangLogo.SetLogo(primaryColor,
                             secondaryColor,
                             emblem,
                             gangName);
            GangLogo.SetActive(true);
        }

        // The description is unescaped first, then emoji are replaced by passing "@" to
        // RemoveEmoji.
        string gangDescription =
            NetworkManager.UnEscapeString(GetString(json, "description"));
        gangDescription = NetworkManager.RemoveEmoji(gangDescription, "@");
        if (clanDescription)
            clanDescription.text = gangDescription;

        // The server's notoriety total is used when present. Otherwise the members' notoriety is
        // summed: members with 100 and 250 and no total give 350.
        int tribeNotority = 0;
        bool calculateNotoriety = true;
        List<PlayerData> clanMembers = new List<PlayerData>();
        if (json.HasField("notoriety"))
        {
            tribeNotority = GetInt(json, "notoriety");
            calculateNotoriety = false;
        }
        if (json["members"] != null)
        {
            if (json["members"].isContainer)
            {
                // If "members" is missing or not a container, _membersCount keeps the value from
                // the previous tribe.
                _membersCount = json["members"].list.Count;
                foreach (JALROTIA_JSONObject member in json["members"].list)
                {
                    _membersCount = json["members"].list.Count;
                    PlayerData member2 = new PlayerData();
                    member2.name = GetString(member, "name");

                    string id = GetString(member, "id");
                    member2.id = id;

                    string role = GetString(member, "role");
                    member2.rank = role;
                    member2.applicant = false;
                    int notoriety = GetInt(member, "notoriety");
                    member2.notoriety = notoriety;
                    if (calculateNotoriety)
                    {
                        tribeNotority += notoriety;
                    }
                    member.GetField(ref member2.level, "xplevel");

                    clanMembers.Add(member2);
                }
            }
        }
        // Shows the count against the fixed cap of 50, for example "37/50".
        if (memberLabel)
            memberLabel.text = _membersCount + "/50";

        if (notorietyAmountLabel)
        {
            notorietyAmountLabel.text = tribeNotority.ToString();
        }

        if (notorietyRequirementLabel)
        {
            notorietyRequirementLabel.text = _notorityRequirement.ToString();
        }

        if (requestTypeLabel)
        {
            // gang_type 1 is labelled invite-only. Type 0 and any other value are labelled
            // request.
            switch (gangType)
            {
                case 0:
                default:
                    requestTypeLabel.text = Language.Get("GANG_TYPE_REQUEST");
                    break;
                case 1:
                    requestTypeLabel.text = Language.Get("GANG_TYPE_INVITE_ONLY");
                    break;
            }
        }

        // Members are sorted before applicants are added, so applicants are not sorted and end up
        // above all members.
        clanMembers.Sort(SortMembers);

        bool foundSelf = false;
        if (json["applications"] != null)
            if (json["applications"].isContainer)
            {
                // This counts every application, including any that the code below does not
                // display.
                GameManager.Instance.GangApplicationCount = json["applications"].list.Count;
                foreach (JALROTIA_JSONObject application in json["applications"].list)
                {
                    PlayerData member2 = new PlayerData();
                    string playerId = GetString(application, "id");
                    member2.id = playerId;
                    member2.name = GetString(application, "name");
                    member2.notoriety = GetInt(application, "notoriety");
                    application.GetField(ref member2.level, "xplevel");

                    member2.applicant = true;

                    if (playerId == GameManager.Instance.PlayerId)
                    {
                        foundSelf = true;
                    }
                    // Officers and leaders of their own tribe see every applicant. A player with
                    // no tribe sees only their own application. Insert(0) reverses the order:
                    // applications A, B become B, A.
                    if (tribeid != string.Empty && tribeid == GameManager.Instance.TribeId)
                    {
                        if (Role == TribeRole.OFFICER || Role == TribeRole.LEADER)
                        {
                            clanMembers.Insert(0, member2);
                        }
                    }
                    else
                    {
                        if (GameManager.Instance.TribeId == string.Empty)
                        {
                            if (playerId == GameManager.Instance.PlayerId)
                            {
                                clanMembers.Insert(0, member2);
                            }
                        }
                    }
                    
                }
            }
        // A pending invitation from this tribe adds the accept row. Its _applicationID holds the
        // tribe id, which RejectInvite later reads.
        if (GameManager.Instance.GangInvitations.Contains(tribeid))
        {
            if (_showAccepted)
            {        
                _acceptItem = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
                _showAccepted = false;
            }
            if (_acceptItem && memberListGrid)
            {
                TribeApplicationPanel memberPanel = _acceptItem.GetComponent<TribeApplicationPanel>();
                _acceptItem.transform.parent = memberListGrid.transform;
                _acceptItem.transform.localPosition = Vector3.zero;
                _acceptItem.transform.localScale = Vector3.one;
                memberPanel._applicationID = tribeid;
                memberPanel.ShowInviteInfo(_membersCount <= 50);
                memberPanel.ParentPanel = this;
            }
        }
        // A player in a tribe gets LEAVE on their own tribe and the hidden DECLARE_WAR on any
        // other. A player without a tribe gets FULL at 50 or more members. If the tribe has
        // members and the player neither applied nor was invited, eligibility is checked;
        // otherwise the button is hidden.
        if (GameManager.Instance.TribeId != string.Empty)
        {
            if (tribeid == GameManager.Instance.TribeId)
            {
                SetJoinButtonState(JoinButtonState.LEAVE);
            }
            else
            {
                SetJoinButtonState(JoinButtonState.DECLARE_WAR);
            }
            if (_modifyButton)
            {
                NGUITools.SetActive(_modifyButton, Role == TribeRole.LEADER && tribeid == GameManager.Instance.TribeId);
            }
        }
        else
        {
            if (_modifyButton)
            {
                NGUITools.SetActive(_modifyButton, false);
            }

            if (_membersCount >= 50)
            {
                SetJoinButtonState(JoinButtonState.FULL);
            }
            else
            {
                if (_membersCount > 0 && !foundSelf && !GameManager.Instance.GangInvitations.Contains(tribeid))
                {
                    // Player info is requested again only when no request is pending. The
                    // coroutine waits for it so that TribeId is current before it chooses the
                    // state.
                    if (_playerDataRequestID == -1)
                    {
                        _playerDataRequestID = NetworkManager.Instance.SecureRequest(
                            new GetPlayerInfoRequest(
                                GameManager.Instance.PlayerId,
                                false,
                                GangProfileOnPlayerDataReceived
                                )
                            );
                    }
                    if (!_verificationRunning)
                    {
                        _verificationRunning = true;
                        StartCoroutine(CheckForPlayerTribeVerification(gangType));
                    }
                }
                else
                {
                    SetJoinButtonState(JoinButtonState.NONE);
                }
            }
        }
        // Rows are built after the button logic. Raising OnGangUpdated afterwards also reaches
        // this panel's own OnGangUpdate.
        DisplayRudder(false);
        PopulateMembers(ref clanMembers);
        if (GameManager.OnGangUpdated != null)
        {
            GameManager.OnGangUpdated();
        }
    }

    /// <summary>
    /// Orders by notoriety, highest first. Ties go to the rank parsed as TribeRole with the larger
    /// enum value first; a rank that fails to parse stays UNKNOWN. Remaining ties are ordered by
    /// name ascending.
    /// </summary>
    private int SortMembers(PlayerData p1, PlayerData p2)
    {
        int result = p2.notoriety.CompareTo(p1.notoriety);

        if (result == 0)
        {
            if (p1.rank == p2.rank)
            {
                result = 0;
            }
            else
            {
                TribeRole tr1 = TribeRole.UNKNOWN,
                                  tr2 = TribeRole.UNKNOWN;

                ToolKit.TryParseEnum(ref tr1, p1.rank);
                ToolKit.TryParseEnum(ref tr2, p2.rank);

                result = tr2.CompareTo(tr1);
            }
        }

        if (result == 0)
        {
            result = p1.name.CompareTo(p2.name);
        }

        return result;
    }

    private int SortByRank(string rank1, string rank2)
    {
        if (rank1 == rank2)
        {
            return 0;
        }
        TribeRole tr1 = TribeRole.UNKNOWN,
                          tr2 = TribeRole.UNKNOWN;

        ToolKit.TryParseEnum(ref tr1, rank1);
        ToolKit.TryParseEnum(ref tr2, rank2);

        return tr2.CompareTo(tr1);
    }

    /// <summary>
    /// Hands the raw reply to GameManager to update the invitation list, then loads requests.
    /// ReloadRequests checks its own id, so this id can be reset afterwards.
    /// </summary>
    private void OnGangInvitationsReceived(string data)
    {
        if (this == null)
        {
            return;

        }
        GameManager.Instance.OnGangInvitationPollReceived(data);
        ReloadRequests();
        _loadInvitationsID = -1;
    }

    /// <summary>
    /// Replaces all tracked rows with one row per request entry. Entries whose _id matches a
    /// pending invitation are listed first as invitations; the rest follow as pending approval.
    /// Entries without _id are dropped.
    /// </summary>
    private void OnGangRequestsReceived(string data)
    {
        for (int i = 0; i < MemberItemList.Count; ++i)
        {
            DestroyImmediate(MemberItemList[i]);
        }
        MemberItemList.Clear();

        Object gangApplicationItem = Resources.Load("GUI/Buttons/GangApplicationItem");

        GangApplicationItem gangApplicationPanel = null;

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);

        var invitations = GameManager.Instance.playerData.GangInvitations;
        var invitationsList = json.list.Where(item =>
            item.HasField("_id"))
            .Where(item => invitations.Contains(item["_id"].str))
            .ToList();
        var otherList = json.list.Where(item =>
            item.HasField("_id"))
            .Where(item => !invitations.Contains(item["_id"].str))
            .ToList();

        foreach (var item in invitationsList)
        {
            gangApplicationPanel = ((GameObject)Instantiate(gangApplicationItem)).GetComponent<GangApplicationItem>();
            if (gangApplicationPanel && memberListGrid)
            {
                var newItemTransform = gangApplicationPanel.transform;
                newItemTransform.parent = memberListGrid.transform;
                newItemTransform.localPosition = Vector3.zero;
                newItemTransform.localScale = Vector3.one;
                gangApplicationPanel.Init(item, this);
                gangApplicationPanel.ShowInvitation();
                MemberItemList.Add(gangApplicationPanel.gameObject);
            }
        }

        foreach (var item in otherList)
        {
            gangApplicationPanel = ((GameObject)Instantiate(gangApplicationItem)).GetComponent<GangApplicationItem>();
            if (gangApplicationPanel && memberListGrid)
            {
                var newItemTransform = gangApplicationPanel.transform;
                newItemTransform.parent = memberListGrid.transform;
                newItemTransform.localPosition = Vector3.zero;
                newItemTransform.localScale = Vector3.one;
                gangApplicationPanel.Init(item, this);
                gangApplicationPanel.ShowPendingApproval();
                MemberItemList.Add(gangApplicationPanel.gameObject);
            }
        }

        if (memberListGrid)
        {
            memberListGrid.repositionNow = true;
        }
        DisplayRudder(false);
        _loadRequestsID = -1;
    }

    /// <summary>
    /// Clears the id first, which lets the verification coroutine leave its wait loop. A reply with
    /// no "tribe" field sets TribeId to empty.
    /// </summary>
    private void GangProfileOnPlayerDataReceived(string data)
    {
        if (this == null)
        {
            return;

        }
        _playerDataRequestID = -1;

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);

        // TribeId is written only when it changed.
        if (json == null) return;

        string tribeId = json.HasField("tribe") ? json["tribe"].str : string.Empty;

        if (GameManager.Instance.TribeId != tribeId)
        {
            GameManager.Instance.TribeId = tribeId;
        }
    }

    /// <summary>
    /// Polls every 0.2 s until the player-info reply arrives, then allows joining only for a
    /// tribeless player with enough notoriety and a matching faction. Example: notoriety 120,
    /// requirement 100, same faction and gangType 1 gives ON_REQUEST. If any condition fails, the
    /// button is hidden.
    /// </summary>
    private IEnumerator CheckForPlayerTribeVerification(int gangType)
    {
        while (_playerDataRequestID != -1)
        {
            yield return _waitForPlayerGangVerification;
        }
        if (GameManager.Instance.TribeId == string.Empty && 
            GameManager.Instance.Notoriety >= _notorityRequirement &&
            GameManager.Instance.Faction == _tribeFaction)
        {
            if (gangType == 0)
            {
                SetJoinButtonState(JoinButtonState.JOIN);
            }
            else
            {
                SetJoinButtonState(JoinButtonState.ON_REQUEST);
            }
        }
        else 
        {
            SetJoinButtonState(JoinButtonState.NONE); 
        }
        _verificationRunning = false;
    }

    /// <summary>
    /// Uses the tribe currently on display.
    /// </summary>
    internal override void CancelJoin(string playerId, GameObject go)
    {
        CancelJoin(playerId, _selectedTribe, go);
    }

    /// <summary>
    /// With a row object, it removes the row and tracks the rejectjoin request so its completion
    /// reloads the panel. Without one, the request is sent with no callback and no row changes.
    /// </summary>
    internal override void CancelJoin(string playerId, string tribeId, GameObject go)
    {
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.Object);
        json.AddField("action", "rejectjoin");
        json.AddField("playerid", playerId);
        if (go != null)
        {
            MemberItemList.Remove(go);
            DestroyImmediate(go);
            if (memberListGrid)
            {
                memberListGrid.repositionNow = true;
            }
            _cancelJoinRequestID = NetworkManager.Instance.SecureRequest(
                new ModifyTribeRequest(
                    tribeId,
                    new System.Collections.Hashtable {{"data", json.Print(false)}},
                    OnCancelJoinRequestCompleted,
                    false)
                );
        }
        else
        {
            NetworkManager.Instance.SecureRequest(
                new ModifyTribeRequest(
                    tribeId,
                    new System.Collections.Hashtable {{"data", json.Print(false)}},
                    null,
                    false)
                );
            if (memberListGrid)
            {
                memberListGrid.repositionNow = true;
            }
        }
    }

    /// <summary>
    /// Reloads the selected tribe only while its panel is visible.
    /// </summary>
    private void OnCancelJoinRequestCompleted(string data)
    {
        if (this == null)
        {
            return;

        }
        _cancelJoinRequestID = -1;
        if (tribePanel.activeSelf)
        {
            Init(_selectedTribe);
        }
    }

    /// <summary>
    /// Fetches the tribe's member list first and accepts only when fewer than 50 members are
    /// returned; otherwise it shows the full dialog. A reply without a "results" container does
    /// nothing.
    /// </summary>
    internal override void AcceptJoin(string playerId, GameObject go)
    {
        NetworkManager.Instance.Request(
                new UrlRequest(string.Concat("/tribemembers/", _selectedTribe), null, data => {
                    JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);
                    if (json.HasField("results") && json["results"].isContainer)
                    {
                        int playerCount = json["results"].list.Count;
                        if (playerCount < 50)
                        {
                            AcceptJoinForReal(playerId, go);
                        }
                        else
                        {
                            ShowFullDialog();
                        }
                    }
                }, false)
            );

    }

    /// <summary>
    /// Logs Join, sends acceptjoin only when a row object was given, and removes that row. The
    /// completion reloads the player's tribe.
    /// </summary>
    private void AcceptJoinForReal(string playerId, GameObject go)
    {
        PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, _selectedTribe);
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.Object);
        json.AddField("action", "acceptjoin");
        json.AddField("playerid", playerId);
        if (go != null)
        {
            MemberItemList.Remove(go);
            DestroyImmediate(go);
            if (memberListGrid)
            {
                memberListGrid.repositionNow = true;
            }
            NetworkManager.Instance.SecureRequest(
                new ModifyTribeRequest(
                    _selectedTribe,
                    new System.Collections.Hashtable { { "data", json.Print(false) } },
                    OnJoinCompleted,
                    false)
                );
        }
    }

    /// <summary>
    /// Asks GameManager to refresh the player's tribe info, then rebuilds the view for the player's
    /// current tribe.
    /// </summary>
    private void OnJoinCompleted(string data)
    {
        if (this == null)
        {
            return;

        }
        DeltaDNA.Singleton<GameManager>.Instance.GetMyTribeInfo();
        Init(DeltaDNA.Singleton<GameManager>.Instance.TribeId);
    }

    private void ShowFullDialog()
    {
        string title = Language.Get("GANG_FULL");
        string message = Language.Get("GANG_FULL_DESC");
        string ok = Language.Get("IDLE_BUTTON", "Backend");
        GUIManager.Instance.ShowOkDialog(title, message, ok, null);
    }

    /// <summary>
    /// Uses the tribe currently on display.
    /// </summary>
    internal override void AcceptInvite(string playerId, GameObject go)
    {
        AcceptInvite(playerId, _selectedTribe, go);
    }

    /// <summary>
    /// Runs the same 50-member check as AcceptJoin. A null playerId means the local player is
    /// accepting.
    /// </summary>
    internal override void AcceptInvite(string playerId, string tribeId, GameObject go)
    {
        NetworkManager.Instance.Request(
                new UrlRequest(string.Concat("/tribemembers/", tribeId), null, data => {
                    JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, maxDepth: -2, strict: false, sanitize: false);
                    if (json.HasField("results") && json["results"].isContainer)
                    {
                        int playerCount = json["results"].list.Count;
                        if (playerCount < 50)
                        {
                            if (playerId == null)
                            {
                                playerId = GameManager.Instance.PlayerId;
                            }
                            AcceptInviteForReal(playerId, tribeId, go);
                        }
                        else
                        {
                            ShowFullDialog();
                        }
                    }
                }, false)
            );

    }

    /// <summary>
    /// Sends acceptjoin, then clears every pending invitation, including the accepted one. The loop
    /// runs backwards because ClearInvite removes entries from the list: three invites are cleared
    /// at indices 2, 1 and 0.
    /// </summary>
    private void AcceptInviteForReal(string playerId, string tribeId, GameObject go)
    {
        PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, tribeId);
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.Object);
        json.AddField("action", "acceptjoin");
        json.AddField("playerid", playerId);

        NetworkManager.Instance.SecureRequest(
            new ModifyTribeRequest(
                tribeId,
                new System.Collections.Hashtable { { "data", json.Print(false) } },
                OnRequestHandled,
                false)
            );
        for (int i = GameManager.Instance.GangInvitations.Count; i >= 1; --i)
        {
            ClearInvite(playerId, GameManager.Instance.GangInvitations[i - 1]);
        }

        MemberItemList.Remove(go);
        DestroyImmediate(go);
        if (memberListGrid)
        {
            memberListGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Tells the server to drop the invitation from tribeId, removes it from the local list and
    /// refreshes the hub's gang indicator.
    /// </summary>
    private void ClearInvite(string playerId, string tribeId)
    {
        string reply2 = string.Format("/player/{0}/invitation", playerId);
        NetworkManager.Instance.SecureRequest(
            new UrlRequest(reply2, new System.Collections.Hashtable { { "tribeid", tribeId } }, null, false));
        DeltaDNA.Singleton<GameManager>.Instance.GangInvitations.Remove(tribeId);
        if (SocialHubMenu.Instance)
        {
            SocialHubMenu.Instance.UpdateGangIndicator();
        }
    }

    internal override void RejectInvite(string playerId, GameObject go)
    {

        // Clears the invitation shown by the item (a gang row or the invitation item); without one,
        // the first pending invitation is cleared, whatever player id is passed. That fallback
        // throws when the list is empty.
        GangApplicationItem gangItem = go != null ? go.GetComponent<GangApplicationItem>() : null;
        TribeApplicationPanel invitePanel = go != null ? go.GetComponent<TribeApplicationPanel>() : null;
        string tribeId = gangItem != null && !string.IsNullOrEmpty(gangItem._tribeId)
            ? gangItem._tribeId
            : invitePanel != null && !string.IsNullOrEmpty(invitePanel._applicationID)
            ? invitePanel._applicationID
            : GameManager.Instance.GangInvitations[0];
        ClearInvite(GameManager.Instance.PlayerId, tribeId);
        MemberItemList.Remove(go);
        DestroyImmediate(go);
        memberListGrid.repositionNow = true;

    }

    /// <summary>
    /// Runs the base handling, logs Rejected, then sends rejectjoin for the selected tribe without
    /// waiting for a reply. The row is removed only if one was given.
    /// </summary>
    internal override void RejectJoin(string playerId, GameObject go)
    {
        base.RejectJoin(playerId, go);
        PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Rejected, _selectedTribe);
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.Object);
        json.AddField("action", "rejectjoin");
        json.AddField("playerid", playerId);
        NetworkManager.Instance.SecureRequest(
            new ModifyTribeRequest(
                _selectedTribe,
                new System.Collections.Hashtable { { "data", json.Print(false) } },
                null,
                false)
            );
        if (go != null)
        {
            MemberItemList.Remove(go);
            DestroyImmediate(go);
            memberListGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Opens the profile of playerId in the PLAYERPROFILE container.
    /// </summary>
    internal override void ShowPlayerInfo(string playerId)
    {
        GUIManager.Instance.ShowProfile(playerId, global::PanelContainer.ContainerID.PLAYERPROFILE);
    }
}
