/*
 * Displays one chat line in the social hub chat and handles the actions a viewer can take on its
 * sender. Init, InitTribeChat or InitSystemMessage record who sent the line and which chat it
 * belongs to. They also lay the line out on the left or right, depending on whether the sender is
 * the current player. Refresh then fills the text, name, tribe, timestamp and rank from a
 * ChatItem. Clicking the line toggles an options area; in tribe chat, its promote, demote and kick
 * buttons depend on the sender's and viewer's roles once the chat handler has loaded them.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class TribeChatListItem : BaseTribePanel
{
    public GameObject PlayerOptions;
    public GameObject TribeOptions;
    public GameObject InfoButton;
    public GameObject KickButton;
    public GameObject PromoteButton;
    public GameObject DemoteButton;
    public GameObject ReportButton;
    public UISprite ReportButtonBackGround;
    public GameObject ShowMoreArrow;
    public GangLogo Logo;
    public UISprite Bg;
    public UILabel RankLabel;
    public GameObject ContentRoot;
    public UISprite greyBg;
    public GameObject nameLabel;
    public UILabel Message;
    public UILabel TimeStamp;

    /// <summary>
    /// True for system lines set up by InitSystemMessage; these get green text, no rank and a
    /// different click behaviour.
    /// </summary>
    private bool systemTribeMSG;
    private string senderId;
    private string tribeId;
    private bool isCurrentPlayer;
    private SocialHubChat.ChatType chatType;
    /// <summary>
    /// Records whether OpenOptions or CloseOptions ran last, so OnClick can toggle between them.
    /// </summary>
    private bool isOptionsDisplayed;

    private PromoteMember promoteScript;
    private DemoteMember demoteScript;
    private KickMember kickScript;

    private TribeChatHandler tribeChatHandler;
    private ChatItem data;

    /// <summary>
    /// Blocks repeat reports while the options stay open; CloseOptions clears it, so closing and
    /// reopening allows another report.
    /// </summary>
    private bool alreadyReportedPlayer;
    
    public SocialHubChat parentPanel { get; set; }

    void OnDestroy()
    {
        if (InfoButton)
        {
            UIEventListener.Get(InfoButton).onClick -= OnMoreClicked;
        }
        if (ReportButton)
        {
            UIEventListener.Get(ReportButton).onClick -= OnReportClicked;
        }
    }

    void Awake()
    {
        if (InfoButton)
        {
            UIEventListener.Get(InfoButton).onClick += OnMoreClicked;
        }
        if (ReportButton)
        {
            UIEventListener.Get(ReportButton).onClick += OnReportClicked;
        }

        // Starts every item with its options hidden and the arrow in its closed rotation.
        CloseOptions();
    }

    private void OnReportClicked(GameObject go)
    {
        // Reporting is ignored for the player's own lines, and after the first report since the
        // options were last closed.
        if (isCurrentPlayer)
        {
            return;
        }

        if (alreadyReportedPlayer)
        {
            return;
        }

        alreadyReportedPlayer = true;

        string chatMessage = null;
        if (Message)
        {
            chatMessage = Message.text;
        }

        // The report body is a JSON object holding the sender id and the displayed message text
        // (null if there is no Message label). It is sent as a printed string under the data key,
        // with no reply handler.
        JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        data.AddField("senderid", senderId);
        data.AddField("message", chatMessage);

        NetworkManager.Instance.Request(new UrlRequest(
                "/report/" + GameManager.Instance.PlayerId,
                new System.Collections.Hashtable() { { "data", data.Print(false) } },
                null,
                false,
                0));

        if (ReportButton && ReportButtonBackGround)
        {
            ReportButtonBackGround.color = Color.grey;
        }

        string reportText = Language.Get("CHAT_USER_REPORTED");
        GUIManager.Instance.ShowImportantMessage(reportText, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
    }

    private void OnGiftClicked(GameObject go)
    {
        GUIManager.Instance.ShowSendGiftDialog(senderId);
    }

    private void OnMoreClicked(GameObject go)
    {
        GUIManager.Instance.ShowPlayerInfo(senderId);
    }

    public void OnClick()
    {
        if (chatType == SocialHubChat.ChatType.PlayerChat)
        {
            return;
        }

        if (systemTribeMSG)
        {
            // Only consumable system lines react to a click. They open the tab at index 2 of the
            // panel of the building returned for MAD_ALCHEMIST and select the Gang power-up
            // category. A missing building or panel ends the click quietly.
            if (data.messageType == "consumable")
            {
                //when a user clicks on a consumable type tribe chat item,
                //open mad alchemist power ups that they need
                Building building = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.MAD_ALCHEMIST));

                if (!building)
                {
                    return;
                }

                BuildingPanel panel = building.OpenBuildingPanel();

                if (!panel)
                {
                    return;
                }

                UITab tab = panel.SelectTab(2);
                BuildingMadAlchemist buildingMadAlchemist = tab.GetComponentInChildren<BuildingMadAlchemist>();

                if (buildingMadAlchemist)
                {
                    // The alchemist component is given its building before the category is
                    // selected.
                    buildingMadAlchemist.ParentBuilding = building;
                    buildingMadAlchemist.SelectCategory(PowerupCategory.Gang);
                }
            }
            // System lines return here, so parentPanel.ItemClicked is never called for them;
            // PlayerChat lines returned even earlier.
            return;
        }
        else
        {
            if (!isOptionsDisplayed)
            {   //True: not yet being displayed
                OpenOptions();
            }
            else
            {
                CloseOptions();
            }
        }

        // Reached only for non-system lines outside player chat, after the options were toggled.
        if (parentPanel)
        {
            parentPanel.ItemClicked(this);
        }
    }

    void OpenOptions()
    {
        isOptionsDisplayed = true;
        // The info button appears only on other players' lines. The arrow turns to 90 degrees
        // while open and back to 270 when closed.
        NGUITools.SetActive(InfoButton, !isCurrentPlayer);
        if (ShowMoreArrow)
        {
            ShowMoreArrow.transform.localEulerAngles = new Vector3(0, 0, 90);
        }

        if (!isCurrentPlayer)
        {
            // Player info is requested each time the options open on another player's line.
            NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(senderId, true, OnPlayerFactionReceived));

            // Tribe chat shows the tribe options; every other chat type falls back to the player
            // options.
            switch (chatType)
            {
                case SocialHubChat.ChatType.TribeChat:
                    NGUITools.SetActive(TribeOptions, true);
                    break;
                case SocialHubChat.ChatType.GlobalChat:
                case SocialHubChat.ChatType.PlayerChat:
                default:
                    NGUITools.SetActive(PlayerOptions, true);
                    break;
            }
        }
    }
    
    internal void CloseOptions()
    {
        alreadyReportedPlayer = false;

        isOptionsDisplayed = false;
        NGUITools.SetActive(TribeOptions, false);
        NGUITools.SetActive(PlayerOptions, false);
        NGUITools.SetActive(InfoButton, false);
        if (ShowMoreArrow)
        {
            ShowMoreArrow.transform.localEulerAngles = new Vector3(0, 0, 270);
        }
    }
    
    internal void Init(string id, SocialHubChat.ChatType chatType)
    {
        this.chatType = chatType;
        // Player chat items never open options, so their arrow is hidden.
        if (chatType == SocialHubChat.ChatType.PlayerChat)
        {
            NGUITools.SetActive(ShowMoreArrow, false);
        }
        senderId = id;
        systemTribeMSG = false;
        InitNamePosition(GameManager.Instance.IsCurrentPlayer(senderId));
        CloseOptions();
    }

    internal void InitTribeChat(string id, string tribeId, TribeChatHandler chatHandler)
    {
        chatType = SocialHubChat.ChatType.TribeChat;
        this.tribeId = tribeId;
        senderId = id;
        systemTribeMSG = false;
        tribeChatHandler = chatHandler;

        NGUITools.SetActive(ShowMoreArrow, true);

        InitNamePosition(GameManager.Instance.IsCurrentPlayer(senderId));

        CloseOptions();

        // Button visibility is decided only after the coroutine has loaded roles, so promote,
        // demote and kick keep their current state until then.
        StartCoroutine(WaitForTribeInfo(chatHandler));
    }

    private void InitNamePosition(bool isPlayer)
    {
        isCurrentPlayer = isPlayer;
        // The labels and timestamp are first set to the left-aligned layout used for other
        // senders, then mirrored when the sender is the current player. Pivots swap sides and x
        // positions change sign: name and message move from -731 to 731, and the timestamp from
        // 761 to -761.
        nameLabel.GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
        Message.pivot = UIWidget.Pivot.TopLeft;
        TimeStamp.pivot = UIWidget.Pivot.BottomRight;
        TimeStamp.transform.localPosition = new Vector3(761, TimeStamp.transform.localPosition.y, 0);
        float pos = -731.0f;
        if (isCurrentPlayer)
        {
            nameLabel.GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;
            Message.pivot = UIWidget.Pivot.TopRight;
            TimeStamp.pivot = UIWidget.Pivot.BottomLeft;
            pos *= -1;

            Bg.spriteName = "HUDAddButton_Full";
            Bg.color = new Color(0.3019608f, 0.44705883f, 0.53333336f, 0.5f);
            TimeStamp.transform.localPosition = new Vector3(-761, TimeStamp.transform.localPosition.y, 0);
        }

        nameLabel.transform.localPosition = new Vector3(pos, nameLabel.transform.localPosition.y, 0);
        Message.transform.localPosition = new Vector3(pos, Message.transform.localPosition.y, 0);

        // The whole content block shifts to x -130 for other senders and to 130 for the current
        // player.
        ContentRoot.gameObject.transform.localPosition = new Vector3(!isPlayer ? -130 : 130, ContentRoot.gameObject.transform.localPosition.y, ContentRoot.gameObject.transform.localPosition.z);
    }

    public void InitLogo(ChatItem item)
    {
        if (Logo)
        {
            Logo.SetActive(false);
            Logo.autoDisplay = true;

            // The player's own tribe is known locally. Other senders need a player info request,
            // and their logo is set only when the reply has a tribe field.
            if (item.senderId == GameManager.Instance.PlayerId)
            {
                Logo.SetID(GameManager.Instance.TribeId, true);
            }
            else if(NetworkManager.Instance)
            {
                NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(item.senderId, false, OnPlayerReceived));
            }
        }
    }

    void OnPlayerReceived(string data)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so
        // replies that arrive after the item is destroyed are dropped.
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject jsonData = new JALROTIA_JSONObject(data, -2);

        if (Logo)
        {
            if (jsonData.HasField("tribe"))
            {
                Logo.SetID(jsonData["tribe"].str, true);
            }
        }
    }

    void OnPlayerFactionReceived(string data)
    {
        if (this == null)
        {
            return;
        }

        JALROTIA_JSONObject jsonData = new JALROTIA_JSONObject(data, -2);

        string faction = jsonData.GetString("faction", string.Empty);
    }

    private void RefreshTribeChat()
    {
        // Used as the refresh callback of the promote, demote and kick scripts. Re-running
        // InitTribeChat reloads roles and recomputes which of those buttons show, and the parent
        // is asked to refresh its roles.
        InitTribeChat(senderId, tribeId, tribeChatHandler);

        if (parentPanel)
        {
            parentPanel.RefreshTribeRoles();
        }
    }

    private IEnumerator WaitForTribeInfo(TribeChatHandler chatHandler)
    {
        chatHandler.LoadRoles();

        //async method to get the tribe data
        while (!chatHandler.AreRolesLoaded())
        {
            // Roles are polled once per second, so the buttons can appear up to a second after
            // loading finishes.
            yield return new WaitForSeconds(1.0f);
        }

        InitTribeButtons(chatHandler.GetRole(senderId), chatHandler.GetRole(GameManager.Instance.PlayerId));
    }

    internal void InitSystemMessage(string id, SocialHubChat.ChatType chatType)
    {
        this.chatType = chatType;
        senderId = id;
        systemTribeMSG = true;
        NGUITools.SetActive(ShowMoreArrow, false);
        // System lines always use the other-sender layout, whatever their id.
        InitNamePosition(false);
    }

    void InitTribeButtons(BaseTribePanel.TribeRole selectedRole, BaseTribePanel.TribeRole myRole)
    {
        // Own lines get none of the promote, demote or kick buttons, whatever the roles.
        bool isCurrentPlayer = senderId == GameManager.Instance.PlayerId;

        if (isCurrentPlayer)
        {
            NGUITools.SetActive(PromoteButton, false);
            NGUITools.SetActive(DemoteButton, false);
            NGUITools.SetActive(KickButton, false);
        }
        else
        {
            UpdatePromoteButton(selectedRole, myRole);
            UpdateDemoteButton(selectedRole, myRole);
            UpdateKickButton(selectedRole, myRole);
        }
    }

    /// <summary>
    /// Like the kick button, this and the demote button are shown only when the viewer's role
    /// allows the action.
    /// </summary>
    void UpdatePromoteButton(BaseTribePanel.TribeRole selectedRole, BaseTribePanel.TribeRole myRole)
    {
        if (PromoteButton)
        {
            bool a = CanPromote(myRole, selectedRole);
            NGUITools.SetActive(PromoteButton, a);
            if (a)
            {
                // Reuses the PromoteMember already on the button or adds one, then points it at
                // this sender and tribe.
                promoteScript = (PromoteButton.GetComponent<PromoteMember>() ?? PromoteButton.AddComponent<PromoteMember>());
                if (promoteScript)
                {
                    promoteScript.ParentPanel = this;
                    promoteScript.PlayerId = senderId;
                    promoteScript.TribeId = tribeId;
                    // The next rank is the role's enum value plus one: a sender whose role has
                    // value 2 gets the role with value 3.
                    promoteScript.nextRank = (BaseTribePanel.TribeRole)((int)selectedRole + 1);
                    promoteScript.RefreshCallback = RefreshTribeChat;
                }
            }
        }
    }

    void UpdateDemoteButton(BaseTribePanel.TribeRole selectedRole, BaseTribePanel.TribeRole myRole)
    {
        if (DemoteButton)
        {
            bool a = CanDemote(myRole, selectedRole);
            NGUITools.SetActive(DemoteButton, a);
            if (a)
            {
                demoteScript = (DemoteButton.GetComponent<DemoteMember>() ?? DemoteButton.AddComponent<DemoteMember>());
                if (demoteScript)
                {
                    demoteScript.ParentPanel = this;
                    demoteScript.PlayerId = senderId;
                    demoteScript.TribeId = tribeId;
                    // Demotion targets the role one below, stored as its name string rather than
                    // as the enum; value 2 becomes the name of value 1.
                    demoteScript.nextRank = ((BaseTribePanel.TribeRole)((int)selectedRole - 1)).ToString();
                    demoteScript.RefreshCallback = RefreshTribeChat;
                }
            }
        }
    }

    void UpdateKickButton(BaseTribePanel.TribeRole selectedRole, BaseTribePanel.TribeRole myRole)
    {
        if (KickButton)
        {
            bool a = CanKick(myRole, selectedRole);
            NGUITools.SetActive(KickButton, a);
            if (a)
            {
                kickScript = (KickButton.GetComponent<KickMember>() ?? KickButton.AddComponent<KickMember>());
                if (kickScript)
                {
                    // Kicking needs no target rank, only the member and the tribe.
                    kickScript.ParentPanel = this;
                    kickScript.PlayerId = senderId;
                    kickScript.TribeId = tribeId;
                    kickScript.RefreshCallback = RefreshTribeChat;
                }
            }
        }
    }

    public void Refresh(GameObject chatItem, ChatItem item)
    {
        if (systemTribeMSG)
        {
            // System lines are redrawn with green message text; other lines keep their Message
            // colour.
            UpdateItem(chatItem, item, Color.green);
        }
        else
        {
            UpdateItem(chatItem, item);
        }
    }

    private void UpdateItem(GameObject chatItem, ChatItem item, Color colour)
    {
        UpdateItem(chatItem, item);

        if (Message)
        {
            Message.color = colour;
        }
    }

    private void UpdateItem(GameObject chatItem, ChatItem item)
    {
        // The item is kept so that SetRole and OnClick can read its system flag, message type and
        // rank.
        data = item;
        Transform visuals = chatItem.transform;
        if (Message)
        {
            Message.text = item.message;
        }
        // The name gets a trailing colon, so an empty sender shows the CHAT_EMPTY_STRING text
        // followed by a colon.
        string senderName = item.sender != string.Empty ? item.sender : Language.Get("CHAT_EMPTY_STRING");
        SetLabel(visuals, "Root/Name", string.Format("{0}:", senderName));
        SetLabel(visuals, "Clan/Name", item.tribe);
        StartCoroutine(SetRole(false));

        System.DateTime messageDate = NetworkManager.DateStringToDateTimeUtc(item.date);
        // The age is NetworkManager.Now minus the message's UTC date, formatted by
        // ToolKit.TimeLeftToString.
        System.TimeSpan timeAgo = NetworkManager.Now - messageDate;
        System.Text.StringBuilder timeAgoString = new System.Text.StringBuilder();
        ToolKit.TimeLeftToString(timeAgo, ref timeAgoString);

        if (TimeStamp)
        {
            TimeStamp.text = timeAgoString.ToString();
        }
    }

    public IEnumerator SetRole(bool reload)
    {
        // System lines get an empty rank and never wait for roles.
        if (data.systemMessage)
        {
            RankLabel.text = string.Empty;
        }
        else
        {
            if (reload)
            {
                tribeChatHandler.LoadRoles();
            }

            RankLabel.text = string.Empty;
            if (tribeChatHandler && RankLabel)
            {
                // Waits one frame at a time until the handler reports that roles are loaded.
                while (!tribeChatHandler.AreRolesLoaded())
                {
                    yield return null;
                }

                // The rank name and its localized text are written back into the ChatItem. An
                // UNKNOWN rank leaves the label empty, and any rank other than MEMBER gets the
                // second colour.
                data.rank = tribeChatHandler.GetRole(senderId).ToString();
                data.rankString = data.rank != string.Empty ? Language.Get(data.rank) : string.Empty;
                if (data.rank != "UNKNOWN")
                {
                    RankLabel.text = data.rankString;
                }

                if (data.rank == "MEMBER" && !data.systemMessage)
                {
                    RankLabel.color = new Color(0.5568628f, 0.8901961f, 1f);
                }
                else
                {
                    RankLabel.color = new Color(1f, 0.9019608f, 0.3254902f);
                }
            }
        }
    }
}
