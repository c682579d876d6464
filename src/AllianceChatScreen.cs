/*
 * Runs the alliance chat panel. Awake loads the item prefabs, attaches a TribeChatHandler and
 * requests tribe info to fill the clan header. Parsed messages from the handler become row objects
 * under chatGrid, kept in a queue of at most 20. Adding a 21st message destroys the oldest row.
 * Submitting clears the input, shows the rudder and sets a flag, and the next reposition then
 * scrolls the view back to its reset position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AllianceChatScreen : MonoBehaviour
{
    public GameObject infoButton;

    public UITable chatGrid;
    public UIScrollView chatScroll;
    public GameObject sendButton;
    public UIInput input;
    public DisplayRudder rudderScript;
    private bool m_rudderVisible = false;
    private Buffer m_messages;
    /// <summary>
    /// Starts at 32768 and goes down by one per created row, so each newer row gets a smaller
    /// numeric name than the row before it.
    /// </summary>
    private int m_messageIdx = 1 << 15;
    private ChatHandler m_chatHandler;
    private GameObject m_chatItemObject;
    private GameObject m_donationItemObject;
    /// <summary>
    /// Set when rows are added or a message is sent, and consumed by Reposition, which resets the
    /// scroll only once per set.
    /// </summary>
    private bool m_resetChatScroll = true;

    [Header("AllianceInfo")]
    public GameObject clanInfoParent;
    public UILabel clanName;
    public UILabel clanMember;
    public UILabel clanScore;

    void Awake()
    {
        m_messages = new Buffer(20);

        if (infoButton)
            UIEventListener.Get(infoButton).onClick += OnInfoButtonClicked;

        if (m_chatItemObject == null)
            m_chatItemObject = Resources.Load("GUI/Buttons/TribeChat_Item_New") as GameObject;

        if (m_donationItemObject == null)
            m_donationItemObject = Resources.Load("GUI/Buttons/TribeChat_DonationRequest") as GameObject;

        m_chatHandler = gameObject.AddComponent<TribeChatHandler>();
        m_chatHandler.OnMessagesParsed += m_messagesParsed;

        if (sendButton)
            UIEventListener.Get(sendButton).onClick += OnSendClicked;

        if (input)
        {
            EventDelegate.Add(input.onChange, NetworkManager.RemoveEmoji);
            EventDelegate.Add(input.onSubmit, OnSubmit);
            input.characterLimit = NetworkManager.CHAT_MAX_MSG_LENGTH;
        }

        if (rudderScript)
        {
            rudderScript.Init(this.gameObject);
            // The rudder is shown until the first batch of messages is parsed.
            rudderScript.SetActive(true, 20);
            m_rudderVisible = true;
        }

        clanInfoParent.SetActive(false);

        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.Request(
                new GetTribeInfoRequest(
                    GameManager.Instance.TribeId
                    , false/* just reading */
                    , OnTribeReceived));
        }
    }

    void OnTribeReceived(string data)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // reply arriving after the screen is gone is ignored.
        if (this == null) return;

        JALROTIA_JSONObject jsonData = new JALROTIA_JSONObject(data);
        string clanNameStr = NetworkManager.SanitizeGangName(jsonData.GetString("name"));
        clanName.text = clanNameStr;

        int notoriety = 0;
        if (jsonData.HasField("notoriety"))
        {
            notoriety = jsonData.GetInt("notoriety", 0);
        }

        if (clanScore)
        {
            clanScore.text = notoriety.ToString();
        }

        // Stays 0 unless "members" is present and is a container. The label then reads, for
        // example, "12/50", with 50 as the fixed denominator.
        int members = 0;
        if (jsonData.GetField("members") != null && jsonData.GetField("members").isContainer)
        {
            members = jsonData.GetField("members").list.Count;
        }

        if (clanMember)
        {
            clanMember.text = members + "/" + 50;
        }

        clanInfoParent.SetActive(true);
    }

    void OnDestroy()
    {
        if (infoButton)
            UIEventListener.Get(infoButton).onClick -= OnInfoButtonClicked;

        if (sendButton)
            UIEventListener.Get(sendButton).onClick -= OnSendClicked;
    }

    void m_messagesParsed(List<ChatItem> items)
    {
        if (m_rudderVisible)
        {
            rudderScript.SetActive(false);
            m_rudderVisible = false;
        }
        // Only a non-empty batch forces the scroll reset, though the grid is repositioned every
        // time.
        bool added = false;
        for (int i = 0; i < items.Count; ++i)
        {
            ChatItem item = items[i];

            if (item.donationRequest)
                CreateDonationItem(item);
            else
                CreateDefaultItem(item);

            added = true;
        }

        if (added)
            m_resetChatScroll = true;

        Reposition();
    }

    void CreateDonationItem(ChatItem item)
    {
        if (!m_donationItemObject)
            return;

        GameObject prefab = GameObject.Instantiate(m_donationItemObject) as GameObject;
        // The item is queued before its script is checked, so a row without the script still
        // counts toward the 20-message limit.
        m_messages.Add(item);
        prefab.name = (m_messageIdx--).ToString();
        item.gameObject = prefab;

        TribeChatDonation script = prefab.GetComponentInChildren<TribeChatDonation>();

        if (!script)
            return;

        script.Init(item.senderId, GameManager.Instance.TribeId, item.donationId, (TribeChatHandler)m_chatHandler);
        script.Refresh(prefab, item);

        Transform t = prefab.transform;
        t.parent = chatGrid.transform;
        t.localScale = Vector3.one;
        prefab.layer = chatGrid.gameObject.layer;
    }

    void CreateDefaultItem(ChatItem item)
    {
        if (m_chatItemObject == null)
            return;

        GameObject prefab = GameObject.Instantiate(m_chatItemObject) as GameObject;
        m_messages.Add(item);
        prefab.name = (m_messageIdx--).ToString();
        item.gameObject = prefab;

        var script = prefab.GetComponentInChildren<TribeChatListItem>();

        if (!script)
            return;

        if (script.Logo)
            script.Logo.SetActive(false);

        if (item.systemMessage)
        {
            script.InitSystemMessage(item.senderId, m_chatHandler.GetChatType());
        }
        else
        {
            script.InitTribeChat(item.senderId, GameManager.Instance.TribeId, (TribeChatHandler)m_chatHandler);
        }

        script.Refresh(prefab, item);
        script.CloseOptions();

        Transform t = prefab.transform;
        t.parent = chatGrid.transform;
        t.localScale = Vector3.one;
        prefab.layer = chatGrid.gameObject.layer;
    }

    /// <summary>
    /// Reposition is called immediately and repositionNow is also set, which asks the table to lay
    /// out again on its next update.
    /// </summary>
    void Reposition()
    {
        if (chatGrid)
        {
            chatGrid.Reposition();
            chatGrid.repositionNow = true;
        }

        if (chatScroll && m_resetChatScroll)
        {
            m_resetChatScroll = false;
            chatScroll.ResetPosition();
        }
    }

    void OnInfoButtonClicked(GameObject go)
    {
        SocialHubMenu.Instance.AllianceDetailScreen();
    }

    void OnSendClicked(GameObject go)
    {
        OnSubmit();
    }

    void OnSubmit()
    {
        if (!input)
            return;

        if (!m_chatHandler)
            return;

        m_chatHandler.SubmitMessage(input.value);
        input.value = string.Empty;


        if (rudderScript)
        {
            rudderScript.SetActive(true, 20);
            m_rudderVisible = true;
        }

        m_resetChatScroll = true;
    }

    /// <summary>
    /// Queue that evicts the oldest chat item once it holds maxCapacity items, and destroys that
    /// item's row object too.
    /// </summary>
    class Buffer : System.Collections.Generic.Queue<ChatItem>
    {
        public Buffer() : base()
        {
            maxCapacity = null;
        }

        public Buffer(int capacity)
            : base()
        {
            maxCapacity = capacity;
        }

        private int? maxCapacity
        {
            get;
            set;
        }

        public void Add(ChatItem newElement)
        {
            // With no capacity the comparison is against -1, which Count never equals, so the
            // queue grows without limit. With 20 items in it, adding one dequeues and destroys the
            // oldest first.
            if (Count == (maxCapacity ?? -1))
            {
                ChatItem item = base.Dequeue();
                if (item.gameObject != null)
                    GameObject.DestroyImmediate(item.gameObject);
            }

            base.Enqueue(newElement);
        }
    }
}
