/*
 * Drives one row of a tribe membership list: it shows one of four sections (player, other, invite,
 * accept) and turns button clicks into calls on a parent tribe panel. Awake wires each assigned
 * button to a handler, and OnDestroy removes the same pairs. Every handler passes the row's
 * PlayerId, and in most cases the row's own GameObject, to ParentPanel, which decides what
 * happens. The Show methods choose the visible section, and for join-capable sections they can
 * disable the action button and turn its sprite grey when joining is not allowed.
 */
using UnityEngine;
using DeltaDNA;

public class TribeApplicationPanel : MonoBehaviour
{
    public GameObject allowButton;
    public GameObject moreButton;
    public GameObject rejectButton;
    public GameObject cancelButton;
    public GameObject joinButton;
    public GameObject rejectJoinButton;
    public GameObject okButton;
    public GameObject playerInfo;
    public GameObject otherInfo;
    public GameObject inviteInfo;
    public GameObject acceptInfo;
    public UISprite joinSprite;
    public UISprite allowSprite;
    public UILabel NameLabel;
    public UILabel LevelLabel;
    public UILabel GloryLabel;

    internal string _applicationID = string.Empty;

    /// <summary>
    /// Identifier forwarded with every click to ParentPanel. Nothing in this class checks it, so it
    /// must be set before the row is clickable.
    /// </summary>
    public string PlayerId { get; set; }

    /// <summary>
    /// Receiver for all click actions; while it is null, every handler returns without effect.
    /// </summary>
    public BaseTribePanel ParentPanel { get; set; }

    void OnDestroy()
    {
        // Removes the handlers Awake added, button by button, so a still-existing button's
        // listener stops calling into this destroyed row. Unassigned buttons are skipped, as in
        // Awake.
        if (allowButton)
        {
            UIEventListener.Get(allowButton).onClick -= AllowJoin;
        }
        if (moreButton)
        {
            UIEventListener.Get(moreButton).onClick -= ShowPlayerInfo;
        }
        if (rejectButton)
        {
            UIEventListener.Get(rejectButton).onClick -= RejectJoin;
        }
        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick -= CancelJoin;
        }
        if (okButton)
        {
            UIEventListener.Get(okButton).onClick -= AcceptedOK;
        } 
        if (joinButton)
        {
            UIEventListener.Get(joinButton).onClick -= AcceptedInvite;
        }
        if (rejectJoinButton)
        {
            UIEventListener.Get(rejectJoinButton).onClick -= RejectedInvite;
        }
        // The tribe ID update is skipped when no GameManager instance exists.
        if (GameManager.Instance != null)
        {
            DeltaDNA.Singleton<GameManager>.Instance.UpdateTribeID();
        }
    }

    void Awake()
    {
        // Each button gets exactly one handler; a button left unassigned has no click behaviour.
        if (allowButton)
        {
            UIEventListener.Get(allowButton).onClick += AllowJoin;
        }
        if (moreButton)
        {
            UIEventListener.Get(moreButton).onClick += ShowPlayerInfo;
        }
        if (rejectButton)
        {
            UIEventListener.Get(rejectButton).onClick += RejectJoin;
        }
        if (cancelButton)
        {
            UIEventListener.Get(cancelButton).onClick += CancelJoin;
        }
        if (okButton)
        {
            UIEventListener.Get(okButton).onClick += AcceptedOK;
        }
        if (joinButton)
        {
            UIEventListener.Get(joinButton).onClick += AcceptedInvite;
        }
        if (rejectJoinButton)
        {
            UIEventListener.Get(rejectJoinButton).onClick += RejectedInvite;
        }
    }

    void CheckForApplication()
    {

    }

    void AcceptedOK(GameObject go)
    {
        if (ParentPanel)
        {
            // The row's own GameObject is passed so the parent knows which row the click came
            // from.
            ParentPanel.AcceptOK(PlayerId, this.gameObject);
        }
    }

    void AllowJoin(GameObject go)
    {
        if (ParentPanel)
        {
            ParentPanel.AcceptJoin(PlayerId, this.gameObject);
        }
    }

    void AcceptedInvite(GameObject go)
    {
        if (ParentPanel)
        {
            ParentPanel.AcceptInvite(PlayerId, this.gameObject);
        }
    }

    void RejectedInvite(GameObject go)
    {
        if (ParentPanel)
        {
            ParentPanel.RejectInvite(PlayerId, this.gameObject);
        }
    }

    void RejectJoin(GameObject go)
    {
        if (ParentPanel)
        {
            ParentPanel.RejectJoin(PlayerId, this.gameObject);
        }
    }

    void ShowPlayerInfo(GameObject go)
    {
        if (ParentPanel)
        {
            // Only the PlayerId is passed here, not the row.
            ParentPanel.ShowPlayerInfo(PlayerId);
        }
    }

    void CancelJoin(GameObject go)
    {
        if (ParentPanel)
        {
            ParentPanel.CancelJoin(PlayerId, this.gameObject);
        }
    }

    /// <summary>
    /// Makes the player section the only active one of the four; each section reference is checked,
    /// so a missing one is skipped.
    /// </summary>
    internal void ShowPlayerInfo()
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, true);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, false);
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, false);
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, false);
        }
    }

    internal void ShowOtherInfo(bool canJoin = true)
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, false);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, true);
            // When canJoin is false, the allow button stays visible, but its UIButton component is
            // disabled and allowSprite turns grey. This only happens when the other section
            // exists.
            if (!canJoin)
            {
                UIButton button = allowButton.GetComponent<UIButton>();
                if (button)
                {
                    button.enabled = false;
                }
                allowSprite.color = Color.grey;
            }
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, false);
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, false);
        }
    }

    internal void ShowInviteInfo(bool canJoin = true)
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, false);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, false);
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, true);
            // Same rule as ShowOtherInfo, applied to the join button and joinSprite of the invite
            // section.
            if (!canJoin)
            {
                UIButton button = joinButton.GetComponent<UIButton>();
                if (button)
                {
                    button.enabled = false;
                }
                joinSprite.color = Color.grey;
            }
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, false);
        }
    }

    /// <summary>
    /// Shows only the accept section, whose ok button routes to AcceptedOK.
    /// </summary>
    internal void ShowAcceptInfo()
    {
        if (playerInfo)
        {
            NGUITools.SetActive(playerInfo, false);
        }
        if (otherInfo)
        {
            NGUITools.SetActive(otherInfo, false);
        }
        if (inviteInfo)
        {
            NGUITools.SetActive(inviteInfo, false);
        }
        if (acceptInfo)
        {
            NGUITools.SetActive(acceptInfo, true);
        }
    }
}
