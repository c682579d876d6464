/*
 * Renders a tribe chat entry that asks members to donate a consumable and lets the viewing player
 * donate. Init stores the sender and donation ids and starts a coroutine that waits for the chat
 * handler's donations. It then shows the donate button only if the donation can still take this
 * player's contribution. Refresh fills the message, name and timestamp labels and starts SetRole,
 * which waits for the tribe roles and shows the sender's rank.
 */
using System.Collections;
using System.Text;
using UnityEngine;

public class TribeChatDonation : MonoBehaviour
{
    public GameObject DonateButton;
    public UISprite greyBg;
    public UILabel DonatedLabel;
    public UILabel RankLabel;

    private TribeChatHandler tribeChatHandler;
    private string senderId;
    private string donationId;
    
    public SocialHubChat parentPanel { get; set; }

    void Awake()
    {
        // Hidden until WaitForDonations decides the player may donate.
        NGUITools.SetActive(DonateButton, false);
    }

    void OnDestroy()
    {
        if (DonateButton)
        {
            UIEventListener.Get(DonateButton).onClick -= OnDonateClicked;
        }
    }

    private void OnDonateClicked(GameObject go)
    {
        // The donation state is fetched again on click, so a request that filled up after the
        // button appeared shows an error instead of the donation dialog.
        NetworkManager.Instance.Request(new UrlRequest("/gang_consumable/id/" + donationId, null, obj => 
        {
            TribeChatHandler.DonationRequest request = new TribeChatHandler.DonationRequest(new JALROTIA_JSONObject(obj, -2));
            if (request.IsFull())
            {
                string noRoom = Language.Get("REQUEST_ERROR_4");
                GUIManager.Instance.ShowImportantMessage(noRoom, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
            }
            else
            {
                GUIManager.Instance.ShowConsumableDonation(donationId, senderId);
            }
        },
        false, 
        0));
        // The button is hidden as soon as the request is sent, before the reply arrives, so
        // further clicks send nothing.
        NGUITools.SetActive(DonateButton, false);
    }

    public void Init(string senderId, string tribeId, string donationId, TribeChatHandler chatHandler)
    {
        this.senderId = senderId;
        this.donationId = donationId;
        // A coroutine runs synchronously up to its first yield, so tribeChatHandler is already
        // assigned when Init returns.
        StartCoroutine(WaitForDonations(chatHandler));
    }

    public void Refresh(GameObject chatItem, ChatItem item)
    {
        Transform visuals = chatItem.transform;
        SetLabel(visuals, "Message", Language.Get("DONATE_MESSAGE"));
        SetLabel(visuals, "Name", item.sender);
        StartCoroutine(SetRole(false));

        System.DateTime messageDate = NetworkManager.DateStringToDateTimeUtc(item.date);
        System.TimeSpan timeAgo = NetworkManager.Now - messageDate;
        System.Text.StringBuilder timeAgoString = new System.Text.StringBuilder();
        ToolKit.TimeLeftToString(timeAgo, ref timeAgoString);
        SetLabel(visuals, "Timestamp", timeAgoString.ToString());
    }

    private IEnumerator WaitForDonations(TribeChatHandler chatHandler)
    {
        tribeChatHandler = chatHandler;

        while (!chatHandler.AreDonationsLoaded())
        {
            yield return new WaitForSeconds(0.5f);
        }

        chatHandler.GetDonation(donationId, donation => 
        {
            if (DonateButton)
            {
                bool hasDonated = donation.HasPlayerDonated(GameManager.Instance.PlayerId);
                // Example: a request that is not full, was sent by someone else and has no
                // donation from this player gives canDonate true; any one failing condition hides
                // the button. Only in that case is the click handler attached, and OnDestroy
                // removes it. The donated label depends only on hasDonated.
                bool canDonate = !donation.IsFull() && !donation.IsSentBy(GameManager.Instance.PlayerId) && !hasDonated;
                NGUITools.SetActive(DonateButton, canDonate);
                NGUITools.SetActive(DonatedLabel.gameObject, hasDonated);

                if (canDonate)
                {
                    UIEventListener.Get(DonateButton).onClick += OnDonateClicked;
                }
            }
        });
    }

    public IEnumerator SetRole(bool reload)
    {
        if (reload)
        {
            tribeChatHandler.LoadRoles();
        }

        RankLabel.text = string.Empty;
        if (tribeChatHandler && RankLabel)
        {
            while (!tribeChatHandler.AreRolesLoaded())
            {
                yield return null;
            }

            string rank = tribeChatHandler.GetRole(senderId).ToString();
            string rankString = rank != string.Empty ? Language.Get(rank) : string.Empty;
            // A sender whose role is UNKNOWN gets no rank text, and the donate button is hidden.
            if (rank != "UNKNOWN")
            {
                RankLabel.text = rankString;
            }
            else
            {
                NGUITools.SetActive(DonateButton, false);
            }

            if (rank == "MEMBER")
            {
                RankLabel.color = new Color(0.5568628f, 0.8901961f, 1f);
            }
            else
            {
                RankLabel.color = new Color(1f, 0.9019608f, 0.3254902f);
            }
        }
    }

    private void SetLabel(Transform t, string path, string text)
    {
        // A missing child or missing UILabel leaves the text unset rather than failing.
        Transform transform = t.FindChild(path);
        UILabel label = transform != null ? transform.GetComponent<UILabel>() : null;
        if (label)
        {
            label.text = text;
        }
    }
}
