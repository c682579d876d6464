/*
 * Runs a gang panel with two views. The info view shows a tribe's name, emblem, members,
 * applicants and a join or leave button. The create view edits a name, description, emblem symbol
 * and colours, gang type and notoriety threshold, and is reused for modifying the player's own
 * tribe. Start picks the view: the player's tribe, else the first pending invitation, else the
 * create form. Server replies arrive through callbacks that rebuild labels and rows and update
 * GameManager's tribe id. Request ids use -1 for "nothing in flight", and a coroutine waits on
 * that before deciding whether joining is allowed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Tribes : BaseTribePanel
{    
    /// <summary>
    /// One row of the member list, for either a member or an applicant. As a struct it is copied by
    /// value, so rows are built fully before being added to the list that PopulateMembers reads.
    /// </summary>
    public struct PlayerData
    {
        public string name;
        public int notoriety;
        /// <summary>
        /// Raw role string from the server, which PopulateMembers passes to Language.Get as a key;
        /// applicants leave it unset.
        /// </summary>
        public string rank;
        public int level;
        /// <summary>
        /// Chooses the row prefab and panel type in PopulateMembers: TribeApplication with
        /// TribeApplicationPanel when true, TribeMember with TribeMemberPanel when false.
        /// </summary>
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
    /// Parent of every instantiated row; Awake replaces memberListTable with the UITable found on
    /// this object, overriding any inspector value.
    /// </summary>
    public GameObject memberList;
    public UITable memberListTable;

    public GameObject tribeInfo;
    public GameObject tribeBackButton;

    public GameObject createTribe;
    public GameObject createTribeButton;
    public UISprite createTribeBGLeft;
    public UISprite createTribeBGRight;
    public UISprite createTribeBGCenter;
    public UISprite createTribeIcon;
    public UISprite createTribeEdge;
    public UISprite createTribeSymbol;
    public UILabel gangTypeText;
    public UILabel createNotorietyRequiredLabel;

    public GameObject infoJoinButton;
    public UISprite infoJoinButtonSprite;
    public UILabel infoJoinButtonLabel;
    public UIButton infoJoinButtonBtn;

    /// <summary>
    /// Tab label found in Start under the current in-game window; it stays null when that path is
    /// missing, and SetNewTribeButtonLabel then does nothing.
    /// </summary>
    private UILabel TabButtonLabel;

    public Transform symbolGrid;
    public Transform primaryGrid;
    public Transform secondaryGrid;
    public UIInput NameInput;
    public UIInput DescriptionInput;
    public UIInput NotorietyInput;

    /// <summary>
    /// Threshold and faction of the tribe last received in OnTribeReceived;
    /// CheckForPlayerTribeVerification compares the player against both before allowing a join. The
    /// threshold keeps its old value when a reply lacks apply_notority_req.
    /// </summary>
    private int notorityRequirement = 0;
    private Faction _tribeFaction;

    /// <summary>
    /// -1 means no player info request is outstanding. TribesOnPlayerDataReceived resets it to -1,
    /// and that reset is what CheckForPlayerTribeVerification polls for.
    /// </summary>
    private int playerDataRequestID = -1;
    /// <summary>
    /// Holds the id of an in-flight creation request so CreateNewTribe sends at most one at a time;
    /// OnTribeCreated resets it to -1 on success and on error.
    /// </summary>
    private int _tribeCreationRequest = -1;

    /// <summary>
    /// True from the moment the verification coroutine is started until it finishes. Coroutines
    /// stop when the object is deactivated, so OnEnable uses this flag to start it again.
    /// </summary>
    private bool verificationRunning = false;

    public GameObject gangTypeButton;
    public GameObject modifyButton;
    public GameObject cancelButton;
    public GameObject applyButton;
    public GameObject nameBox;
    public UILabel nameBoxText;
    public UILabel descBoxText;
    public UILabel GangNameLabel;
    public UILabel headerName;

    #region Tribe Info UI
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
    #endregion

    public DisplayRudder rudderScript;
    public GameObject rudderPosition;
    /// <summary>
    /// True while the rudder shown by ShowTribeInfo is visible; OnTribeReceived hides it only when
    /// this is set.
    /// </summary>
    private bool rudderVisible = false;

    /// <summary>
    /// Only 0 and 1 are produced by GangTypeClick. The value 1 shows the invite-only text and any
    /// other value shows the request text, and the number is sent as gang_type.
    /// </summary>
    private int GangType = 0;

    /// <summary>
    /// Id of the tribe currently shown. Empty means the create view or nothing is shown. Join,
    /// accept, reject and apply-modification requests all target this id.
    /// </summary>
    private string selectedTribe = string.Empty;
    private string selectedPlayer = string.Empty;

    /// <summary>
    /// Rows created by PopulateMembers, destroyed when the list is rebuilt and when a row is
    /// accepted, rejected or cancelled. The invitation row in acceptItem is kept out of this list,
    /// so rebuilding never destroys it.
    /// </summary>
    private List<GameObject> MemberItemList = new List<GameObject>();
    /// <summary>
    /// The invitation row is instantiated only once per panel, when showAccepted is still true;
    /// later OnTribeReceived calls reparent and reconfigure the same object.
    /// </summary>
    private bool showAccepted = true;
    private GameObject acceptItem;

    /// <summary>
    /// Current emblem choices for the create or modify form. These defaults match the fallbacks
    /// used when a tribe reply lacks symbol or colour fields.
    /// </summary>
    private int _newTribeSymbol = 1;
    private EmblemColor _newTribePrimaryColor = EmblemColor.DarkBlue;
    private EmblemColor _newTribeSecondaryColor = EmblemColor.LightGreen;

    /// <summary>
    /// Grids, input limits and validation are built only on the first InitTribeCreation call;
    /// button visibility is still switched on every call.
    /// </summary>
    private bool tribeCreationInitialized = false;

    /// <summary>
    /// Join button states; SetJoinButtonState makes the button visible only for JOIN and LEAVE.
    /// </summary>
    private enum JoinButtonState : int
    {
        NONE,
        LEAVE,
        JOIN,
        DECLARE_WAR
    }

    /// <summary>
    /// Translated in place by SetRanksLanguage during Awake.
    /// </summary>
    private string[] ranks = new string[] { "LEADER", "OFFICER", "VETERAN", "MEMBER" };

    /// <summary>
    /// Cached and reused by the verification coroutine, which gives a 0.2 second poll interval
    /// without allocating a new wait object each loop.
    /// </summary>
    private WaitForSeconds waitForPlayerGangVerification = new WaitForSeconds(0.2f);

    /// <summary>
    /// Member count from the last tribe reply, displayed against a cap of 50 and passed to row
    /// panels as membersCount &lt;= 50.
    /// </summary>
    private int membersCount = 0;

    /// <summary>
    /// Subscribes every button handler that OnDestroy later removes and links the RefreshOnEnable
    /// components on both views to this panel. It also places the rudder at rudderPosition, or at
    /// this object when that is missing, then starts a player info request so GameManager's tribe
    /// id reflects the server.
    /// </summary>
    private void Awake()
    {
        // setup button events
        if (tribeBackButton)
        {
            UIEventListener.Get(tribeBackButton).onClick += CloseTribeInfo;
        }

        if (createTribeButton)
        {
            UIEventListener.Get(createTribeButton).onClick += CreateNewTribe;
        }

        if (modifyButton)
        {
            UIEventListener.Get(modifyButton).onClick += ShowModifyTribe;
        }

        if (infoJoinButton)
        {
            UIEventListener.Get(infoJoinButton).onClick += InfoJoinTribe;

            // The join button stays hidden until a tribe reply lets SetJoinButtonState choose a
            // state.
            NGUITools.SetActive(infoJoinButton, false);
        }

        if (gangTypeButton)
        {
            UIEventListener.Get(gangTypeButton).onClick += GangTypeClick;
        }

        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick += ModifyTribeCancelClicked;
        }

        if (applyButton)
        {
            UIEventListener.Get(applyButton).onClick += ModifyTribeApplyClicked;
        }

        if (memberList)
        {
            memberListTable = memberList.GetComponent<UITable>();
        }

        if (tribeInfo)
        {
            RefreshOnEnable ro = tribeInfo.GetComponent<RefreshOnEnable>();
            if (ro)
            {
                // Lets the component reach this panel; RefreshPanel here only reacts when it is
                // given tribeInfo.
                ro.ParentPanel = this;
            }
        }
        if (createTribe)
        {
            RefreshOnEnable ro = createTribe.GetComponent<RefreshOnEnable>();
            if (ro)
            {
                ro.ParentPanel = this;
            }
        }

        if (rudderScript)
        {
            if (rudderPosition)
            {
                rudderScript.Init(rudderPosition);
            }
            else
            {
                rudderScript.Init(gameObject);
            }
        }

        // The id is kept so OnDestroy can cancel the request and the verification coroutine can
        // wait for its reply.
        playerDataRequestID = NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(GameManager.Instance.PlayerId, false, TribesOnPlayerDataReceived));

        SetRanksLanguage();
    }

    /// <summary>
    /// Chooses the first view and the tab caption from GameManager's tribe id and invitation list,
    /// both read once here.
    /// </summary>
    private void Start()
    {
        // decide what panel to show

        // If we have a gang show it
        if (GameManager.Instance.TribeId != string.Empty && GameManager.Instance.TribeId != string.Empty)
        {
            Transform current = GUIManager.Instance.GetCurrentInGameWindow().transform;

            if (current)
            {
                // Path relative to the current in-game window; when it is missing, TabButtonLabel
                // stays null and later caption updates are skipped.
                Transform buttonLabel = current.FindChild("Tabs/Tab3/Buttons/Button_Label");
                TabButtonLabel = (buttonLabel == null) ? null : buttonLabel.GetComponent<UILabel>();

                if (TabButtonLabel)
                {
                    TabButtonLabel.text = Language.Get("TAB_MY_GANG", "Buildings");
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
            }
        }
        // If we don't have a gang but we have invitations show the first one
        else if (GameManager.Instance.GangInvitations.Count != 0)
        {
            Debug.Log(GameManager.Instance.GangInvitations[0]);
            // Only the first invitation is shown; AcceptInvite and RejectInvite also act on index
            // 0.
            ShowTribeInfo(GameManager.Instance.GangInvitations[0], false);

            Transform current = GUIManager.Instance.GetCurrentInGameWindow().transform;

            if (current)
            {
                Transform buttonLabel = current.FindChild("Tabs/Tab3/Buttons/Button_Label");
                TabButtonLabel = (buttonLabel == null) ? null : buttonLabel.GetComponent<UILabel>();

                if (TabButtonLabel)
                {
                    TabButtonLabel.text = Language.Get("TAB_MY_GANG", "Buildings");
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
            }
        }
        // Otherwise show the create gang panel
        else
        {
            // ShowCreateNewTribe checks the tribe id and invitations again, and both are empty on
            // this branch, so it opens the blank create form.
            ShowCreateNewTribe(null);

            Transform current = GUIManager.Instance.GetCurrentInGameWindow().transform;

            if (current)
            {
                Transform buttonLabel = current.FindChild("Tabs/Tab3/Buttons/Button_Label");
                TabButtonLabel = (buttonLabel == null) ? null : buttonLabel.GetComponent<UILabel>();

                if (TabButtonLabel)
                {
                    TabButtonLabel.text = Language.Get("TAB_NEW_GANG", "Buildings");
                }
            }
            else
            {
                Debug.LogWarning("Couldn't find GetCurrentInGameWindow");
            }
        }
    }

    /// <summary>
    /// Reverses every subscription made in Awake and cancels the player info request. The Unity
    /// truth test on NetworkManager.Instance skips the cancel when that object is null or
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // clean up button events
        if (tribeBackButton)
        {
            UIEventListener.Get(tribeBackButton).onClick -= CloseTribeInfo;
        }
        if (createTribeButton)
        {
            UIEventListener.Get(createTribeButton).onClick -= CreateNewTribe;
        }
        if (infoJoinButton)
        {
            UIEventListener.Get(infoJoinButton).onClick -= InfoJoinTribe;
        }
        if (modifyButton)
        {
            UIEventListener.Get(modifyButton).onClick -= ShowModifyTribe;
        }
        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick -= ModifyTribeCancelClicked;
        }
        if (applyButton)
        {
            UIEventListener.Get(applyButton).onClick -= ModifyTribeApplyClicked;
        }

        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelRequest(playerDataRequestID);
        }
    }

    /// <summary>
    /// verificationRunning is still true only if the panel was disabled before the coroutine
    /// reached its end.
    /// </summary>
    private void OnEnable()
    {
        // Restarts a join button verification that was stopped when the panel was deactivated.
        if (verificationRunning)
        {
            StartCoroutine(CheckForPlayerTribeVerification());
        }
    }

    /// <summary>
    /// Sets the tab caption from GameManager's tribe id: "my gang" when it is set, "new gang" when
    /// it is empty.
    /// </summary>
    private void SetNewTribeButtonLabel()
    {
        if (!TabButtonLabel)
        {
            return;
        }

        if (GameManager.Instance.TribeId != string.Empty)
        {
            TabButtonLabel.text = Language.Get("TAB_MY_GANG", "Text");
        }
        else
        {
            TabButtonLabel.text = Language.Get("TAB_NEW_GANG", "Text");
        }
    }

    /// <summary>
    /// The button does nothing while no tribe is selected, for example on the create form.
    /// </summary>
    private void InfoJoinTribe(GameObject go)
    {
        if (selectedTribe == string.Empty)
        {
            return;
        }

        WarJoinLeaveFunction(selectedTribe);
    }

    /// <summary>
    /// Cycles the type 0 to 1 to 0; for example a value of 1 becomes 2, which wraps to 0.
    /// </summary>
    private void GangTypeClick(GameObject go)
    {
        GangType++;

        if (GangType > 1)
        {
            GangType = 0;
        }

        UpdateGangType();
    }

    /// <summary>
    /// Only rewrites the label; GangType itself is sent later by create or modify.
    /// </summary>
    private void UpdateGangType()
    {
        if (gangTypeText != null)
        {
            switch (GangType)
            {
                case 1:
                    {
                        gangTypeText.text = Language.Get("GANG_TYPE_INVITE_ONLY", "Text").ToUpper();
                        break;
                    }
                default:
                    {
                        gangTypeText.text = Language.Get("GANG_TYPE_REQUEST", "Text").ToUpper();
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// With a tribe id and a different target, it only records an Unknown gang action and sends no
    /// request; that case matches the hidden DECLARE_WAR state. For the player's own tribe it
    /// records Left, calls LeaveTribe and lets ShowCreateNewTribe choose the next view from
    /// GameManager's state. A player without a tribe instead sends a requestjoin, whose reply
    /// OnRequestHandled turns into a reload of the tribe it names.
    /// </summary>
    internal override void WarJoinLeaveFunction(string tribe)
    {
        // check the current gang against what we are trying to join
        if (GameManager.Instance.TribeId != string.Empty)
        {
            if (tribe != GameManager.Instance.TribeId)
            {
                PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, tribe);
            }
            else
            {
                PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Left, tribe);

                GameManager.Instance.LeaveTribe(tribe);
                SetNewTribeButtonLabel();
                ShowCreateNewTribe(null);
            }
        }
        else // otherwise let the player try to join it
        {
            PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Apply, tribe);

            JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.CONTAINER);
            data.AddField("action", "requestjoin");
            data.AddField("playerid", GameManager.Instance.PlayerId);

            // The payload is the JSON container printed to a string under the "data" key, the same
            // shape every ModifyTribeRequest in this panel uses.
            NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(tribe, new Hashtable() { { "data", data.Print(false) } }, OnRequestHandled));
        }
    }

    private void CreateNewTribe(GameObject go)
    {
        // An earlier creation is still pending, so this click is ignored instead of queued.
        if (_tribeCreationRequest != -1)
        {
            //only 1 request at a time
            return;
        }

        // adjust name
        string tribeName = NetworkManager.SanitizeGangName(nameBoxText != null ? nameBoxText.text : string.Empty);
        // The name is checked after SanitizeGangName, so a name that sanitizes to nothing counts
        // as empty.
        if (string.IsNullOrEmpty(tribeName))
        {
            string text = Language.Get("ERROR_ALLIANCE_NAME_EMPTY", "Errors");
            GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            Debug.LogWarning("Gang name is empty!");
            return;
        }

        if (NetworkManager.Instance.CheckForUglyLanguage(tribeName))
        {
            string text = Language.Get("ERROR_ALLIANCE_NAME_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            Debug.LogWarning("Gang name is invalid!");
            return;
        }

        // adjust description string
        string tribeDecription = NetworkManager.EscapeString(GetLabel("CreateTribe/DescriptionBox/Label"));

        if (NetworkManager.Instance.CheckForUglyLanguage(tribeDecription))
        {
            string text = Language.Get("ERROR_ALLIANCE_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            Debug.LogWarning("Gang description is invalid!");
            return;
        }

        // adjust notoriety threshold
        int n = 0;
        // Reads the threshold label rather than NotorietyInput. Non-numeric text and negative
        // numbers both fall back to 0, and the label is rewritten with the value used: "abc"
        // becomes 0, "-5" becomes 0, "120" stays 120.
        if (!int.TryParse(createNotorietyRequiredLabel.text, out n))
        {
            n = 0;
        }

        if (n < 0)
        {
            n = 0;
        }

        createNotorietyRequiredLabel.text = n.ToString();
        
        JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.CONTAINER);
        data.AddField("name", tribeName);
        data.AddField("description", tribeDecription);
        // Colours are sent as enum names; OnTribeReceived and OnShowModifyTribe parse them back
        // with case ignored.
        data.AddField("primary_color", _newTribePrimaryColor.ToString());
        data.AddField("secondary_color", _newTribeSecondaryColor.ToString());
        data.AddField("symbol", _newTribeSymbol);
        data.AddField("gang_type", GangType);
        data.AddField("apply_notority_req", n);

        // Sent to /tribes with the player id; the stored request id blocks further creation clicks
        // until OnTribeCreated.
        _tribeCreationRequest = NetworkManager.Instance.SecureRequest(new UrlRequest("/tribes", new Hashtable() { { "id", GameManager.Instance.PlayerId }, { "data", data.Print(false) } }, OnTribeCreated));
    }

    /// <summary>
    /// Runs only while the create view is active, and rebuilds the name preview only when the name
    /// or description text changed since the last frame.
    /// </summary>
    private void Update()
    {
        if (createTribe == null || !createTribe.activeSelf)
        {
            return;
        }

        string tribeName = nameBoxText != null ? nameBoxText.text : string.Empty;
        string tribeDecription = descBoxText != null ? descBoxText.text : string.Empty;

        // oldName and oldDescription start as null, and string.CompareTo(null) returns 1, so the
        // first active frame always refreshes the preview.
        if (tribeName.CompareTo(oldName) == 0 && tribeDecription.CompareTo(oldDescription) == 0)
        {
            return;
        }
        oldName = tribeName;
        oldDescription = tribeDecription;

        string temp = NetworkManager.SanitizeGangName(tribeName);

        if (GangNameLabel)
        {
            GangNameLabel.text = NetworkManager.Instance.CleanUpString(ref temp);
        }
    }

    /// <summary>
    /// The Unity null test catches a panel destroyed while the request was in flight. The request
    /// id is cleared before parsing so a new attempt is possible after an error, which is only
    /// logged. On success the new id becomes GameManager's tribe id and the info view opens on it.
    /// </summary>
    private void OnTribeCreated(string data)
    {
        if (this == null)
        {
            return;
        }

        _tribeCreationRequest = -1;

        JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

        if (dataJson.HasField("error"))
        {
            string error = dataJson["error"].str;
            Debug.LogWarning("Error creating Gang: " + error);
        }
        else if (dataJson.HasField("tribe"))
        {
            string tribeId = dataJson["tribe"].str;
            GameManager.Instance.TribeId = tribeId;

            ShowTribeInfo(tribeId, false);
            SetNewTribeButtonLabel();
            PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Create, tribeId);
        }
    }
    /// <summary>
    /// Name and description text last seen by Update, used only to skip unchanged frames.
    /// </summary>
    private string oldName;
    private string oldDescription;

    /// <summary>
    /// Opens the player's tribe when there is one, else the first invitation; only with neither
    /// does it clear selectedTribe and show the blank create form. The go argument is not read, so
    /// this also works as a click handler.
    /// </summary>
    private void ShowCreateNewTribe(GameObject go)
    {
        if (GameManager.Instance.TribeId != string.Empty)
        {
            // load gang page
            ShowTribeInfo(GameManager.Instance.TribeId, false);
        }
        // otherwise if we have an invitation show that gang panel
        else if (GameManager.Instance.GangInvitations.Count != 0)
        {
            // load invitation
            ShowTribeInfo(GameManager.Instance.GangInvitations[0], false);
        }
        else
        {
            // load create gang
            selectedTribe = string.Empty;
            NGUITools.SetActive(tribeInfo, false);
            NGUITools.SetActive(createTribe, true);

            InitTribeCreation(false);
            RefreshLogo();
        }
    }

    /// <summary>
    /// In modify mode, create is swapped for apply and cancel and the name box is hidden. The
    /// tribe's current settings are then fetched for OnShowModifyTribe to fill in. Either mode then
    /// falls through to the one-time grid setup.
    /// </summary>
    private void InitTribeCreation(bool modifyTribe = false)
    {
        if (modifyTribe)
        {
            NGUITools.SetActive(createTribeButton, false);
            NGUITools.SetActive(applyButton, true);
            NGUITools.SetActive(cancelButton, true);
            NGUITools.SetActive(nameBox, false);

            NetworkManager.Instance.Request(new GetTribeInfoRequest(GameManager.Instance.TribeId, false, OnShowModifyTribe));
        }
        else
        {
            NGUITools.SetActive(createTribeButton, true);
            NGUITools.SetActive(applyButton, false);
            NGUITools.SetActive(cancelButton, false);
            NGUITools.SetActive(nameBox, true);
        }

        if (tribeCreationInitialized)
        {
            return;
        }

        tribeCreationInitialized = true;

        // clear out symbol grid
        List<GameObject> tmpList = new List<GameObject>();
        // Existing children are copied into a list before destruction so the transform hierarchy
        // is not changed while it is being enumerated; the grid then holds only the instances
        // built below.
        foreach (Transform child in symbolGrid)
        {
            tmpList.Add(child.gameObject);
        }
        tmpList.ForEach((child) =>
        {
            Destroy(child);
        });

        if (NameInput)
        {
            // Limits are 24 characters for the name and 84 for the description, and RemoveEmoji
            // runs on every edit of either field.
            NameInput.characterLimit = 24;
            EventDelegate.Add(NameInput.onChange, NetworkManager.RemoveEmoji);
        }

        if (DescriptionInput)
        {
            DescriptionInput.characterLimit = 84;
            EventDelegate.Add(DescriptionInput.onChange, NetworkManager.RemoveEmoji);
        }

        UpdateGangType();

        if (NotorietyInput)
        {
            // Integer validation keeps the threshold field to whole numbers, which CreateNewTribe
            // parses later.
            NotorietyInput.validation = UIInput.Validation.Integer;
        }
        
        UIGrid grid = symbolGrid != null ? symbolGrid.GetComponent<UIGrid>() : null;
        UIScrollView scrollView = symbolGrid != null ? symbolGrid.GetComponent<UIScrollView>() : null;

        // instantiate symbol list
        Object SymbolPrefab = Resources.Load("GUI/Buttons/TribeColorSelection");
        if (grid && scrollView && SymbolPrefab)
        {
            // Builds nine symbol buttons with emblem numbers 1 to 9; i = 0 gives emblem 1, which
            // RefreshLogo draws as sprite "Emblem_symbol_1".
            for (int i = 0; i < 9; i++)
            {
                GameObject element = (GameObject)Instantiate(SymbolPrefab);

                if (element)
                {
                    Transform elementTransform = element.transform;
                    // The parent is set first and then local position and scale are reset, so each
                    // button sits under the grid at unit scale before the grid lays it out.
                    elementTransform.parent = symbolGrid;
                    elementTransform.localPosition = Vector3.zero;
                    elementTransform.localScale = Vector3.one;
                    TribeColorSelection ts = element.GetComponent<TribeColorSelection>();
                    if (ts)
                    {
                        ts.type = TribeColorSelection.Type.Symbol;
                        ts.emblem = i + 1;
                        ts.SetSprite();
                    }
                }
            }

            if (grid != null)
            {
                // repositionNow makes the UIGrid lay out its children on its next update, and
                // ResetPosition returns the scroll view to its start.
                grid.repositionNow = true;
            }
            scrollView.ResetPosition();
        }

        // The primary and secondary grids repeat the symbol pattern with the same prefab, marked
        // PrimaryColor or SecondaryColor and given one entry of PrimaryColors or SecondaryColors
        // each.
        grid = primaryGrid != null ? primaryGrid.GetComponent<UIGrid>() : null;
        scrollView = primaryGrid != null ? primaryGrid.GetComponent<UIScrollView>() : null;

        // clear out gird then instantiate primary color list
        tmpList = new List<GameObject>();
        foreach (Transform child in primaryGrid)
        {
            tmpList.Add(child.gameObject);
        }
        tmpList.ForEach((child) =>
        {
            Destroy(child);
        });

        if (SymbolPrefab && grid && scrollView)
        {
            foreach (EmblemColor c in PrimaryColors)
            {
                GameObject element = (GameObject)Instantiate(SymbolPrefab);

                if (element)
                {
                    Transform elementTransform = element.transform;
                    elementTransform.parent = primaryGrid;
                    elementTransform.localPosition = Vector3.zero;
                    elementTransform.localScale = Vector3.one;

                    TribeColorSelection ts = element.GetComponent<TribeColorSelection>();
                    if (ts)
                    {
                        ts.type = TribeColorSelection.Type.PrimaryColor;
                        ts.color = c;
                        ts.SetSprite();
                    }
                }
            }

            if (grid != null)
            {
                grid.repositionNow = true;
            }
            scrollView.ResetPosition();
        }

        grid = secondaryGrid != null ? secondaryGrid.GetComponent<UIGrid>() : null;
        scrollView = secondaryGrid != null ? secondaryGrid.GetComponent<UIScrollView>() : null;

        // clear out secondary gird then instantiate secondary color list
        tmpList = new List<GameObject>();
        foreach (Transform child in secondaryGrid)
        {
            tmpList.Add(child.gameObject);
        }
        tmpList.ForEach((child) =>
        {
            Destroy(child);
        });

        if (SymbolPrefab && grid && scrollView)
        {
            foreach (EmblemColor c in SecondaryColors)
            {
                GameObject element = (GameObject)Instantiate(SymbolPrefab);

                if (element)
                {
                    Transform elementTransform = element.transform;
                    elementTransform.parent = secondaryGrid;
                    elementTransform.localPosition = Vector3.zero;
                    elementTransform.localScale = Vector3.one;

                    TribeColorSelection ts = element.GetComponent<TribeColorSelection>();
                    if (ts)
                    {
                        ts.type = TribeColorSelection.Type.SecondaryColor;
                        ts.color = c;
                        ts.SetSprite();
                    }
                }
            }

            if (grid != null)
            {
                grid.repositionNow = true;
            }
            scrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Goes back to the player's tribe without sending anything; edited emblem values stay in the
    /// _newTribe fields until the next OnShowModifyTribe.
    /// </summary>
    private void ModifyTribeCancelClicked(GameObject go)
    {
        ShowTribeInfo(GameManager.Instance.TribeId, false);
    }

    /// <summary>
    /// Repeats the creation checks on name, description and threshold, then sends updateinfo. The
    /// target is selectedTribe, which ShowModifyTribe leaves on the tribe whose info showed the
    /// modify button. That button is only enabled when the player is listed there as LEADER.
    /// </summary>
    private void ModifyTribeApplyClicked(GameObject go)
    {
        string tribeName = nameBoxText != null ? nameBoxText.text : string.Empty;
        string temp = NetworkManager.SanitizeGangName(tribeName);

        if (string.IsNullOrEmpty(temp))
        {
            string text = Language.Get("ERROR_ALLIANCE_NAME_EMPTY", "Errors");
            GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            Debug.LogWarning("Gang name is empty!");
            return;
        }

        if (NetworkManager.Instance.CheckForUglyLanguage(temp))
        {
            string text = Language.Get("ERROR_ALLIANCE_NAME_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            Debug.LogWarning("Gang name is invalid!");
            return;
        }

        string tribeDecription = NetworkManager.EscapeString(GetLabel("CreateTribe/DescriptionBox/Label"));

        if (NetworkManager.Instance.CheckForUglyLanguage(tribeDecription))
        {
            string text = Language.Get("ERROR_ALLIANCE_DESCRIPTION_CONTAINS_BAD_WORDS", "Errors");
            GUIManager.Instance.ShowImportantMessage(text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            Debug.LogWarning("Gang description is invalid!");
            return;
        }

        // adjust notoriety threshold
        int n = 0;
        if (!int.TryParse(createNotorietyRequiredLabel.text, out n))
        {
            n = 0;
        }

        if (n < 0)
        {
            n = 0;
        }

        createNotorietyRequiredLabel.text = n.ToString();

        JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.CONTAINER);

        data.AddField("action", "updateinfo");
        data.AddField("name", temp);
        data.AddField("description", tribeDecription);
        data.AddField("primary_color", _newTribePrimaryColor.ToString());
        data.AddField("secondary_color", _newTribeSecondaryColor.ToString());
        data.AddField("symbol", _newTribeSymbol);
        data.AddField("gang_type", GangType);
        data.AddField("apply_notority_req", n);
        data.AddField("playerid", GameManager.Instance.PlayerId);

        NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable() { { "id", GameManager.Instance.PlayerId }, { "data", data.Print(false) } }, OnTribeModified));
    }

    /// <summary>
    /// On success it reloads the player's own tribe rather than the id in the reply, which is only
    /// used for the Unknown gang action; errors are only logged.
    /// </summary>
    private void OnTribeModified(string data)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

        if (dataJson.HasField("error"))
        {
            string error = dataJson["error"].str;
            Debug.LogWarning("Error modifying Gang: " + error);
        }
        else if (dataJson.HasField("tribe"))
        {
            string tribeId = dataJson["tribe"].str;

            ShowTribeInfo(GameManager.Instance.TribeId, false);
            SetNewTribeButtonLabel();
            PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Unknown, tribeId);
        }
    }

    /// <summary>
    /// Fills the modify form from the tribe reply, falling back to DarkBlue, LightGreen and symbol
    /// 1 when fields are absent. Colour names must match an EmblemColor member, ignoring case, for
    /// Enum.Parse.
    /// </summary>
    private void OnShowModifyTribe(string data)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

        string description = string.Empty;

        _newTribePrimaryColor = dataJson.HasField("primary_color") ? (EmblemColor)System.Enum.Parse(typeof(EmblemColor), dataJson["primary_color"].str, true) : EmblemColor.DarkBlue;
        _newTribeSecondaryColor = dataJson.HasField("secondary_color") ? (EmblemColor)System.Enum.Parse(typeof(EmblemColor), dataJson["secondary_color"].str, true) : EmblemColor.LightGreen;
        // The JSON number is cast to int, so any fractional part is dropped.
        _newTribeSymbol = dataJson.HasField("symbol") ? (int)dataJson["symbol"].n : 1;
        RefreshLogo();

        if (dataJson.HasField("gang_type"))
        {
            GangType = dataJson.HasField("gang_type") ? (int)dataJson["gang_type"].n : 0;
            UpdateGangType();
        }
        if (dataJson.HasField("apply_notority_req"))
        {
            createNotorietyRequiredLabel.text = ((int)dataJson["apply_notority_req"].n).ToString();
        }

        if (dataJson.HasField("name"))
        {
            // The name goes to the name box label by path, and the description to descBoxText
            // after unescaping and RemoveEmoji, mirroring how OnTribeReceived displays them.
            SetLabel(cachedTransform, "CreateTribe/NameBox/Label", NetworkManager.SanitizeGangName(GetString(dataJson, "name")));
        }
        if (dataJson.HasField("description"))
        {
            description = NetworkManager.UnEscapeString(GetString(dataJson, "description"));
            description = NetworkManager.RemoveEmoji(description, "@");
            descBoxText.text = description;
        }
    }

    /// <summary>
    /// Switches to the info view, hides the join button until OnTribeReceived chooses its state,
    /// and shows the rudder while the tribe info request is pending.
    /// </summary>
    internal override void ShowTribeInfo(string tribeId, bool showBack)
    {
        selectedTribe = tribeId;
        NGUITools.SetActive(tribeInfo, true);
        NGUITools.SetActive(infoJoinButton, false);
        NGUITools.SetActive(createTribe, false);

        if (tribeBackButton)
        {
            NGUITools.SetActive(tribeBackButton, showBack);
        }

        if (rudderScript)
        {
            rudderScript.SetActive(true, 20);
            rudderVisible = true;
        }

        NetworkManager.Instance.Request(new GetTribeInfoRequest(tribeId, false, OnTribeReceived));
    }

    /// <summary>
    /// Destroys every previous row and builds one per entry. DestroyImmediate removes the old rows
    /// at once, so they are gone before the table lays out the new ones.
    /// </summary>
    private void PopulateMembers(ref List<PlayerData> players)
    {
        int i = 0;
        for (i = 0; i < MemberItemList.Count; ++i)
        {
            DestroyImmediate(MemberItemList[i]);
        }

        MemberItemList.Clear();

        // position counts members only, while NumberLabel uses the overall index. With two
        // applicants first, the first member shows number 3 and position 1.
        int position = 1;
        for (i = 0; i < players.Count; ++i)
        {
            PlayerData player = players[i];

            GameObject element = null;
            if (player.applicant)
            {
                element = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));
            }
            else
            {
                element = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeMember"));
            }

            if (element != null)
            {
                Transform elementTransform = element.transform;
                elementTransform.parent = memberList.transform;
                elementTransform.localPosition = Vector3.zero;
                elementTransform.localScale = Vector3.one;

                if (player.applicant)
                {
                    TribeApplicationPanel pa = element.GetComponent<TribeApplicationPanel>();
                    if (pa)
                    {
                        pa.PlayerId = player.id;
                        pa.ParentPanel = this;
                        pa.NameLabel.text = player.name;
                        pa.GloryLabel.text = player.notoriety.ToString();
                        // The LEVEL_X text has its {X} replaced by the level; a level of 12 puts
                        // 12 in its place.
                        pa.LevelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", player.level.ToString());
                        // The player's own application gets ShowPlayerInfo; other applications get
                        // ShowOtherInfo with membersCount <= 50, which is still true at exactly
                        // 50. AcceptJoin later checks the server's list and refuses at 50 or more.
                        if (player.id == GameManager.Instance.PlayerId)
                        {
                            pa.ShowPlayerInfo();
                        }
                        else
                        {
                            pa.ShowOtherInfo(membersCount <= 50);
                        }
                    }
                }
                else
                {
                    TribeMemberPanel pm = element.GetComponent<TribeMemberPanel>();
                    if (pm)
                    {
                        pm.PlayerId = player.id;
                        pm.ParentPanel = this;
                        pm.NumberLabel.text = (i + 1).ToString();
                        // An empty member name is shown as the CHAT_EMPTY_STRING text instead of a
                        // blank.
                        pm.NameLabel.text = string.IsNullOrEmpty(player.name) ? Language.Get("CHAT_EMPTY_STRING", "Text") : player.name;
                        pm.PositionLabel.text = position.ToString();
                        ++position;

                        // The rank string from the server is used as a language key.
                        pm.RankLabel.text = Language.Get(player.rank, "Text");

                        pm.NotorietyLabel.text = player.notoriety.ToString();

                        pm.LevelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", player.level.ToString());
                    }
                }

                MemberItemList.Add(element);
            }
        }

        // Asks the table to lay out the new rows on its next update.
        memberListTable.repositionNow = true;
    }

    /// <summary>
    /// Hides both views and clears the selection, so InfoJoinTribe ignores clicks until a tribe is
    /// shown again.
    /// </summary>
    private void CloseTribeInfo(GameObject o)
    {
        NGUITools.SetActive(tribeInfo, false);
        NGUITools.SetActive(createTribe, false);
        selectedTribe = string.Empty;
    }

    /// <summary>
    /// Sends acceptjoin for the applicant. When a row is given, it is removed at once and the reply
    /// reloads the player's tribe through OnJoinCompleted. With no row, the request has no callback
    /// and ShowPlayerInfo is called with selectedPlayer.
    /// </summary>
    private void AcceptJoinForReal(string playerId, GameObject go)
    {
        PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, selectedTribe);

        JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.CONTAINER);
        data.AddField("action", "acceptjoin");
        data.AddField("playerid", playerId);

        if (go != null)
        {
            MemberItemList.Remove(go);
            DestroyImmediate(go);
            memberListTable.repositionNow = true;
            NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable() { { "data", data.Print(false) } }, OnJoinCompleted));
        }
        else
        {
            NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable() { { "data", data.Print(false) } }));
            ShowPlayerInfo(selectedPlayer);
        }
    }

    /// <summary>
    /// Fetches the tribe's member list first and accepts only when its results array has fewer than
    /// 50 entries: 49 accepts, 50 shows the full dialog. When the reply has no results container,
    /// nothing happens.
    /// </summary>
    internal override void AcceptJoin(string PlayerId, GameObject go)
    {
        var req = new UrlRequest("/tribemembers/" + selectedTribe, null, (string data) =>
        {
            JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

            if (dataJson.HasField("results") && dataJson["results"].isContainer)
            {
                int count = dataJson["results"].list.Count;

                if (count < 50)
                {
                    AcceptJoinForReal(PlayerId, go);
                }
                else
                {
                    ShowFullDialog();
                }
            }

        });
        NetworkManager.Instance.Request(req);
    }

    /// <summary>
    /// Localised "gang full" message with a single OK button.
    /// </summary>
    void ShowFullDialog()
    {
        string title = Language.Get("GANG_FULL", "Text");
        string description = Language.Get("GANG_FULL_DESC", "Text");
        string ok = Language.Get("IDLE_BUTTON", "Backend");

        GUIManager.Instance.ShowOkDialog(title, description, ok);
    }

    /// <summary>
    /// Only tribeInfo is handled; it re-runs the view choice in ShowCreateNewTribe, and any other
    /// object is ignored.
    /// </summary>
    internal override void RefreshPanel(GameObject panelObject)
    {
        if (panelObject == tribeInfo)
        {
            ShowCreateNewTribe(null);
        }
    }

    /// <summary>
    /// Whatever the reply holds, the player's own tribe is reloaded so the accepted member appears.
    /// </summary>
    private void OnJoinCompleted(string data)
    {
        if (this == null)
        {
            return;
        }

        ShowTribeInfo(GameManager.Instance.TribeId, false);
    }

    /// <summary>
    /// Opens the form in modify mode; selectedTribe is left as it was, so apply targets the tribe
    /// whose info was shown.
    /// </summary>
    private void ShowModifyTribe(GameObject go)
    {
        NGUITools.SetActive(tribeInfo, false);
        NGUITools.SetActive(createTribe, true);

        InitTribeCreation(true);
        RefreshLogo();
    }

    /// <summary>
    /// Runs the base rejection first, then records the event and sends rejectjoin without a
    /// callback. The row is removed locally; with no row, the player info view is refreshed
    /// instead.
    /// </summary>
    internal override void RejectJoin(string playerId, GameObject go)
    {
        base.RejectJoin(playerId, go);
        PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Rejected, selectedTribe);

        JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.CONTAINER);
        data.AddField("action", "rejectjoin");
        data.AddField("playerid", playerId);

        NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(selectedTribe, new Hashtable() { { "data", data.Print(false) } }));

        if (go != null)
        {
            MemberItemList.Remove(go);
            DestroyImmediate(go);
            memberListTable.repositionNow = true;
        }
        else
        {
            ShowPlayerInfo(selectedPlayer);
        }
    }

    /// <summary>
    /// Returns from a player view to the tribe info view.
    /// </summary>
    private void ClosePlayerInfo(GameObject go)
    {
        NGUITools.SetActive(tribeInfo, true);
        NGUITools.SetActive(createTribe, false);
    }

    /// <summary>
    /// Sends acceptjoin for the invited tribe; the reply goes to OnRequestHandled, which opens the
    /// tribe it names. Every stored invitation is then cleared on the server, indexes 0 to count -
    /// 1, and the invitation row is removed.
    /// </summary>
    private void AcceptInviteForReal(string playerId, string tribeId, GameObject go)
    {
        PirateEventCreator.GangAction(PirateEventCreator.GangActionType.Join, tribeId);

        JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.CONTAINER);
        data.AddField("action", "acceptjoin");
        data.AddField("playerid", playerId);

        NetworkManager.Instance.SecureRequest(new ModifyTribeRequest(tribeId, new Hashtable() { { "data", data.Print(false) } }, OnRequestHandled));

        // clear all the invitations
        int count = GameManager.Instance.GangInvitations.Count;
        for (int i = 1; i <= count; ++i)
        {
            clearInvite(playerId, GameManager.Instance.GangInvitations[i - 1]);
        }

        MemberItemList.Remove(go);
        DestroyImmediate(go);
        memberListTable.repositionNow = true;
    }

    /// <summary>
    /// Always uses the first invitation and GameManager's player id, not the PlayerId argument.
    /// Like AcceptJoin, it joins only when the tribe has fewer than 50 members and otherwise shows
    /// the full dialog.
    /// </summary>
    internal override void AcceptInvite(string PlayerId, GameObject go)
    {
        string tribeId = GameManager.Instance.GangInvitations[0];
        string playerId = GameManager.Instance.PlayerId;

        var req = new UrlRequest("/tribemembers/"+tribeId, null, (string data) => {
            JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

            if (dataJson.HasField("results") && dataJson["results"].isContainer)
            {
                int count = dataJson["results"].list.Count;

                if (count < 50)
                {
                    AcceptInviteForReal(playerId, tribeId, go);
                }
                else
                {
                    ShowFullDialog();
                }
            }

        });
        NetworkManager.Instance.Request(req);
    }

    /// <summary>
    /// Clears the first invitation on the server and removes its row; the local GangInvitations
    /// list is not changed here.
    /// </summary>
    internal override void RejectInvite(string PlayerId, GameObject go)
    {
        clearInvite(GameManager.Instance.PlayerId, GameManager.Instance.GangInvitations[0]);
        MemberItemList.Remove(go);
        DestroyImmediate(go);
        memberListTable.repositionNow = true;
    }

    /// <summary>
    /// Builds a per-player invitation URL; a player id "abc" gives "/player/abc/invitation", with
    /// the tribe id sent as tribeid.
    /// </summary>
    private void clearInvite(string playerId, string tribeId)
    {
        string url = string.Format("/player/{0}/invitation", playerId);
        NetworkManager.Instance.SecureRequest(new UrlRequest(url, new Hashtable() { { "tribeid", tribeId } }));
    }

    /// <summary>
    /// Only removes the row locally; no request is sent.
    /// </summary>
    internal override void AcceptOK(string PlayerId, GameObject go)
    {
        MemberItemList.Remove(go);
        DestroyImmediate(go);
        memberListTable.repositionNow = true;
    }

    /// <summary>
    /// Removes the row locally without any request.
    /// </summary>
    internal override void CancelJoin(string PlayerId, GameObject go)
    {
        MemberItemList.Remove(go);
        DestroyImmediate(go);
        memberListTable.repositionNow = true;
    }
         
    /// <summary>
    /// Hides both views and blanks the search results text found by path.
    /// </summary>
    private void ShowSearch(GameObject go)
    {
        NGUITools.SetActive(tribeInfo, false);
        NGUITools.SetActive(createTribe, false);

        SetLabel(cachedTransform, "Search/ResultsText", string.Empty);
    }

    /// <summary>
    /// Opens the tribe named in the reply's tribe field; when that field is absent nothing changes.
    /// </summary>
    private void OnRequestHandled(string data)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

        if (dataJson["tribe"] != null)
        {
            string tribeId = dataJson["tribe"].str;

            ShowTribeInfo(tribeId, false);
        }
    }

    /// <summary>
    /// Rebuilds the whole info view from one tribe reply. It fills emblem and labels, gathers
    /// members and visible applicants into one list and adds the invitation row when needed. It
    /// then sets the join button state, hides the rudder and populates the rows last.
    /// </summary>
    private void OnTribeReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

        // The reply's _id is compared with GameManager's tribe id to decide whether applicants are
        // visible and which join state applies.
        string tribeId = GetString(dataJson, "_id");

        // grab the colours and symbol
        EmblemColor primary = EmblemColor.DarkBlue;
        EmblemColor secondary = EmblemColor.LightGreen;
        int symbol = 1;
        int gangType = 0;
        if (dataJson.HasField("primary_color"))
        {
            primary = (EmblemColor)System.Enum.Parse(typeof(EmblemColor), dataJson["primary_color"].str, true);
        }
        if (dataJson.HasField("secondary_color"))
        {
            secondary = (EmblemColor)System.Enum.Parse(typeof(EmblemColor), dataJson["secondary_color"].str, true);
        }
        if (dataJson.HasField("symbol"))
        {
            symbol = (int)dataJson["symbol"].n;
        }
        if (dataJson.HasField("gang_type"))
        {
            gangType = (int)dataJson["gang_type"].n;
        }
        if (dataJson.HasField("apply_notority_req"))
        {
            notorityRequirement = (int)dataJson["apply_notority_req"].n;
        }
        // Faction falls back to HUMANS when the reply has none; the join check requires the
        // player's faction to match it.
        dataJson.GetFieldEnum(ref _tribeFaction, "faction", Faction.HUMANS);

        // show the clan name but strip scum channel tags out of it
        string tribeName = NetworkManager.SanitizeGangName(GetString(dataJson, "name"));
        clanName.text = tribeName;
        if (headerName)
        {
            headerName.text = tribeName;
        }

        string description = NetworkManager.UnEscapeString(GetString(dataJson, "description"));

        description = NetworkManager.RemoveEmoji(description, "@");
        clanDescription.text = description;

        // set colors and emblem
        UISprite bg = clanBGLeft;
        // Chained assignment gives all four background pieces the primary colour, while symbol and
        // edge take the secondary; symbol 3 selects sprite "Emblem_symbol_3".
        clanIcon.color = clanBGCenter.color = clanBGRight.color = bg.color = EnumToColor(primary);
        clanSymbol.color = clanEdge.color = EnumToColor(secondary);
        clanSymbol.spriteName = "Emblem_symbol_" + symbol;

        // add each player to the member list
        int notoriety = 0;
        TribeRole userRole = TribeRole.UNKNOWN;
        bool calculateNotoriety = true;

        List<PlayerData> returnedPlayers = new List<PlayerData>();
        // A notoriety value from the server wins; otherwise members are summed, so members with
        // 100 and 250 give 350.
        if (dataJson.HasField("notoriety"))
        {
            notoriety = GetInt(dataJson, "notoriety");
            calculateNotoriety = false;
        }

        if (dataJson["members"] != null && dataJson["members"].isContainer)
        {
            // membersCount keeps its previous value when the reply has no members array.
            membersCount = dataJson["members"].list.Count;
            foreach (JALROTIA_JSONObject memberData in dataJson["members"].list)
            {
                membersCount = dataJson["members"].list.Count;

                PlayerData player = new PlayerData();
                player.name = GetString(memberData, "name");
                string PlayerId = GetString(memberData, "id");
                player.id = PlayerId;
                string userRank = GetString(memberData, "role");

                // Only the player's own entry sets userRole, and the modify button is shown just
                // for LEADER; the role must parse as a TribeRole name, ignoring case.
                if (PlayerId == GameManager.Instance.PlayerId)
                {
                    userRole = (TribeRole)System.Enum.Parse(typeof(TribeRole), userRank, true);

                    NGUITools.SetActive(modifyButton, userRole == TribeRole.LEADER);
                }

                player.rank = userRank;
                player.applicant = false;

                int memberNotority = GetInt(memberData, "notoriety");

                player.notoriety = memberNotority;

                if (calculateNotoriety)
                {
                    notoriety += memberNotority;
                }

                memberData.GetField(ref player.level, "xplevel");

                returnedPlayers.Add(player);
            }
        }

        // Shows the count against a fixed cap, for example 12/50.
        memberLabel.text = Language.Get("ALLIANCE_MEMBERS", "Sheet1") + "\n" + membersCount + "/50";
        notorietyAmountLabel.text = notoriety.ToString();
        notorietyRequirementLabel.text = notorityRequirement.ToString();
        switch (gangType)
        {
            // Any gang type other than 1 is shown as request-to-join.
            default:
            case 0:
                requestTypeLabel.text = Language.Get("GANG_TYPE_REQUEST", "Text");
                break;
            case 1:
                requestTypeLabel.text = Language.Get("GANG_TYPE_INVITE_ONLY", "Text");
                break;
        }
        

        //order by notoriety
        returnedPlayers.Sort(delegate (PlayerData p1, PlayerData p2)
       {
           return p2.notoriety.CompareTo(p1.notoriety);
       });

       
        bool foundOurApplication = false;
        // add the applicants to the player list
        if (dataJson["applications"] != null && dataJson["applications"].isContainer)
        {
            foreach (JALROTIA_JSONObject applicationData in dataJson["applications"].list)
            {
                PlayerData player = new PlayerData();
                string PlayerId = GetString(applicationData, "id");
                player.id = PlayerId;
                player.name = GetString(applicationData, "name");
                player.notoriety = GetInt(applicationData, "notoriety");
                applicationData.GetField(ref player.level, "xplevel");
                player.applicant = true;

                if (PlayerId == GameManager.Instance.PlayerId)
                {
                    foundOurApplication = true;
                }

                if (tribeId != string.Empty && tribeId == GameManager.Instance.TribeId)    //if everything is loaded
                {
                    if (userRole != TribeRole.MEMBER && userRole != TribeRole.UNKNOWN)  // and we are in higher or equal to the ROLE to see the applications
                    {
                        returnedPlayers.Insert(0, player);
                    }
                }
                else if (GameManager.Instance.TribeId == string.Empty && PlayerId == GameManager.Instance.PlayerId)   // a player without a gang only sees their own application
                {
                    returnedPlayers.Insert(0, player);
                }
            }
        }

        // Whenever the player holds any invitation, the single invitation row is attached to this
        // list, whichever tribe is shown.
        if (GameManager.Instance.GangInvitations.Count != 0)
        {
            if (showAccepted)
            {
                acceptItem = (GameObject)Instantiate(Resources.Load("GUI/Buttons/TribeApplication"));

                showAccepted = false;
            }

            if (acceptItem != null)
            {
                TribeApplicationPanel pa = acceptItem.GetComponent<TribeApplicationPanel>();

                acceptItem.transform.parent = memberList.transform;
                acceptItem.transform.localPosition = Vector3.zero;
                acceptItem.transform.localScale = Vector3.one;

                pa.ShowInviteInfo(membersCount <= 50);
                pa.ParentPanel = this;
            }
        }

        // update join button state
        if (GameManager.Instance.TribeId != string.Empty)
        {
            if (tribeId == GameManager.Instance.TribeId)
            {
                SetJoinButtonState(JoinButtonState.LEAVE);
            }
            else
            {
                SetJoinButtonState(JoinButtonState.DECLARE_WAR);
            }
        }
        else
        {
            // A player without a tribe may join only a tribe with 1 to 50 members, with no pending
            // application of their own and no invitations. The decision is deferred until fresh
            // player data arrives, and a second request or coroutine is never started while one is
            // active.
            if (membersCount > 0 && membersCount <= 50 && foundOurApplication == false && GameManager.Instance.GangInvitations.Count == 0)
            {
                // ask server for latest notoriety
                if (playerDataRequestID == -1)
                {
                    playerDataRequestID = NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(GameManager.Instance.PlayerId, false, TribesOnPlayerDataReceived));
                }

                // wait for server response then check against notoriety threshold
                if (!verificationRunning)
                {
                    verificationRunning = true;
                    StartCoroutine(CheckForPlayerTribeVerification());
                }
            }
            else
            {
                SetJoinButtonState(JoinButtonState.NONE);
            }
        }

        // The tribe reply has arrived, so the rudder shown by ShowTribeInfo is hidden.
        if (rudderVisible)
        {
            rudderScript.SetActive(false);
            rudderVisible = false;
        }

        PopulateMembers(ref returnedPlayers);
    }

    /// <summary>
    /// Polls every 0.2 seconds until the player info reply clears playerDataRequestID. JOIN is then
    /// shown only for a player without a tribe whose notoriety meets the threshold and whose
    /// faction matches. With a threshold of 500, 480 notoriety gives NONE and 500 gives JOIN.
    /// </summary>
    private IEnumerator CheckForPlayerTribeVerification()
    {
        while (playerDataRequestID != -1)
        {
            yield return waitForPlayerGangVerification;
        }

        if (GameManager.Instance.TribeId == string.Empty && GameManager.Instance.Notoriety >= notorityRequirement && GameManager.Instance.Faction == _tribeFaction)
        {
            // show join button
            SetJoinButtonState(JoinButtonState.JOIN);
        }
        else
        {
            // don't show join button - too low notoriety
            SetJoinButtonState(JoinButtonState.NONE);
        }

        verificationRunning = false;
    }

    /// <summary>
    /// All four button components must be assigned, otherwise only a warning is logged. JOIN uses
    /// the plain sprite and LEAVE the red one, while NONE and DECLARE_WAR both hide the button.
    /// </summary>
    private void SetJoinButtonState(JoinButtonState state)
    {
        if (infoJoinButton == null || infoJoinButtonLabel == null || infoJoinButtonSprite == null || infoJoinButtonBtn == null)
        {
            Debug.LogWarning("GangSearch.SetJoinButtonState() - one or multiple info button components was null - failed to set state");
            return;
        }

        switch (state)
        {
            case JoinButtonState.JOIN:
                {
                    NGUITools.SetActive(infoJoinButton, true);
                    infoJoinButtonSprite.spriteName = "upgrade_button";
                    infoJoinButtonLabel.text = Language.Get("UI_JOIN", "Text");
                    break;
                }
            case JoinButtonState.LEAVE:
                {
                    NGUITools.SetActive(infoJoinButton, true);
                    infoJoinButtonSprite.spriteName = "upgrade_button_red";
                    infoJoinButtonLabel.text = Language.Get("UI_LEAVE", "Text");
                    break;
                }
            case JoinButtonState.NONE:
            case JoinButtonState.DECLARE_WAR:
            default:
                {
                    NGUITools.SetActive(infoJoinButton, false);
                    break;
                }
        }
    }

    /// <summary>
    /// Clears the pending id before parsing so the verification coroutine is released even when the
    /// reply is unusable. A reply without a tribe field sets GameManager's tribe id to empty.
    /// </summary>
    private void TribesOnPlayerDataReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        playerDataRequestID = -1;
        JALROTIA_JSONObject dataJson = new JALROTIA_JSONObject(data);

        if (dataJson == null)
        {
            return;
        }

        string tribeId = (!dataJson.HasField("tribe")) ? string.Empty : dataJson["tribe"].str;
        if (GameManager.Instance.TribeId != tribeId)
        {
            GameManager.Instance.TribeId = tribeId;
        }
    }

    /// <summary>
    /// Looks up a UILabel by path under cachedTransform and returns empty text when the object or
    /// label is missing.
    /// </summary>
    private string GetLabel(string path)
    {
        Transform elementTransform = cachedTransform.FindChild(path);
        UILabel label = (elementTransform == null) ? null : elementTransform.GetComponent<UILabel>();

        if (!label)
        {
            return string.Empty;
        }

        return label.text;
    }

    /// <summary>
    /// Maps roles to an order where a lower number means a higher role: LEADER 0 to MEMBER 3, and
    /// anything else 4.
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
    /// Replaces each rank key with its translation in place; empty entries stay empty.
    /// </summary>
    private void SetRanksLanguage()
    {
        for (int i = 0; i < ranks.Length; ++i)
        {
            ranks[i] = (ranks[i] == string.Empty) ? string.Empty : Language.Get(ranks[i], "Text");
        }
    }

    /// <summary>
    /// Record one emblem choice each and redraw the preview at once.
    /// </summary>
    internal void SymbolSelected(int emblem)
    {
        _newTribeSymbol = emblem;
        RefreshLogo();
    }

    internal void PrimaryColorSelected(EmblemColor color)
    {
        _newTribePrimaryColor = color;
        RefreshLogo();
    }

    internal void SecondaryColorSelected(EmblemColor color)
    {
        _newTribeSecondaryColor = color;
        RefreshLogo();
    }

    /// <summary>
    /// Draws the form's preview from the _newTribe fields: background pieces and icon in the
    /// primary colour, symbol and edge in the secondary. Each sprite is null-checked on its own.
    /// </summary>
    private void RefreshLogo()
    {
        Color primaryColor = EnumToColor(_newTribePrimaryColor);
        Color secondaryColor = EnumToColor(_newTribeSecondaryColor);

        if (createTribeSymbol)
        {
            createTribeSymbol.spriteName = "Emblem_symbol_" + _newTribeSymbol;
            createTribeSymbol.color = secondaryColor;
        }

        if (createTribeBGCenter)
        {
            createTribeBGCenter.color = primaryColor;
        }
        if (createTribeBGLeft)
        {
            createTribeBGLeft.color = primaryColor;
        }
        if (createTribeBGRight)
        {
            createTribeBGRight.color = primaryColor;
        }
        if (createTribeIcon)
        {
            createTribeIcon.color = primaryColor;
        }
        if (createTribeEdge)
        {
            createTribeEdge.color = secondaryColor;
        }
    }
}
