/*
 * Builds the about screen, which shows the localized version text and support id, opens the
 * faction selection dialog, and grants cards by name for a chosen amount. Start wires the faction
 * button, fills the labels and loads the card type list. OnEnable refreshes the labels and hides
 * the popup, and SetLabels can be called again after a language switch.
 */
using UnityEngine;

public class AboutScreen : MonoBehaviour
{
    public AboutPopupWindow PopupWindow;
    public UILabel versionLabel;
    public UILabel supportIdLabel;
    public GameObject factionButton;

    public UIPopupList addCardList;
    public UILabel cardIdxTxt;
    public UILabel cardAmountTxt;

    public UILabel hashLabel;
    private string cardLeaderName = "LEADER";
    private string cardSquadName = "SQUAD";
    private string cardPowerupName = "POWERUP";

    /// <summary>
    /// Appends " (64bit)" when pointers are 8 bytes, so the label tells 64-bit builds apart from
    /// 32-bit ones.
    /// </summary>
    string GetBundleVersion()
    {
        string version = NetworkManager.GetBundleVersion();

        if (System.IntPtr.Size == 8)
        {
            version += " (64bit)";
        }

        return version;
    }

    void Start()
    {
        // The click handler is only attached when both references are set.
        if (PopupWindow != null && factionButton != null)
            UIEventListener.Get(factionButton).onClick += OnFactionButtonClicked;

        SetLabels();

        SetAddCardList();
    }

    void SetAddCardList()
    {
        addCardList.AddItem(cardLeaderName);
        addCardList.AddItem(cardSquadName);
        addCardList.AddItem(cardPowerupName);
    }

    public void OnClickAddBtn()
    {
        // The enum name is the list selection followed by the index text. For example, "SQUAD"
        // with "3" gives "SQUAD3", which must be a member of eCardName.
        string cardName = addCardList.value + cardIdxTxt.text;
        var value = System.Enum.Parse(typeof(eCardName), cardName);

        if (value == null)
        {
            return;
        }

        int finalAmount = 1;
        // Amount 1 is the default, and TryParse overwrites it with the parsed text.
        int.TryParse(cardAmountTxt.text, out finalAmount);

        ChestManager.GiveCard(cardName, finalAmount, 0);
    }

    private void OnFactionButtonClicked(GameObject go)
    {
        GUIManager.Instance.HideHUD();
        GUIManager.Instance.ShowFactionSelectionDialog();
        GUIManager.Instance.HideCurrentInGamePanel();
    }

    /// <summary>
    /// Reload labels, can be used for when switching languages.
    /// </summary>
    public void SetLabels()
    {
        if (versionLabel != null)
            versionLabel.text = Language.Get("VERSION_TEXT", "Text").Replace("{X}", GetBundleVersion());

        if (supportIdLabel != null)
            supportIdLabel.text = Language.Get("ERROR_ABOUTID", "Errors") + ": " + GameManager.Instance.SupportId;

        // The hash label is always hidden here.
        if (hashLabel)
            NGUITools.SetActive(hashLabel.cachedGameObject, false);
    }

    void OnEnable()
    {
        SetLabels();

        // Disable popup on enable incase it's in use.
        NGUITools.SetActive(PopupWindow.gameObject, false);
    }
}
