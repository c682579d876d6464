/*
 * A row of the friends list, filled by initFriendInfo or initInvitation. Each setter records
 * whether the row is an invitation, and ShowGroups shows the matching group. Friend rows open the
 * profile on tap. Invitation rows send the reply with the stored message id, then ask the
 * enclosing FriendsPanel to remove the row.
 */
using UnityEngine;

/// <summary>
/// Row of the friends list: a friend (rank, name, notoriety, online dot; a tap opens the profile)
/// or a received friend request (its message, with accept and decline buttons).
/// </summary>
public class FriendItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel notorietyLabel;
	public UILabel positionLabel;
	public UILabel messageLabel;
	public GameObject onlineIndicator;
	public GameObject friendGroup;
	public GameObject inviteGroup;
	public GameObject acceptButton;
	public GameObject declineButton;

	public string friendID = string.Empty;
	public string PlayerName = string.Empty;
	public int notoriety;
	public bool isInvite;

	/// <summary>
	/// Message id of the invitation, used when replying. It is only set for invitation rows.
	/// </summary>
	private string _invitationId = string.Empty;

	void Start()
	{
		// Button handlers are hooked here, so they work for either kind of row. Reply itself
		// rejects friend rows.
		if (acceptButton)
		{
			UIEventListener.Get(acceptButton).onClick += OnAcceptClicked;
		}
		if (declineButton)
		{
			UIEventListener.Get(declineButton).onClick += OnDeclineClicked;
		}
	}

	public void initInvitation(friendInvite invite)
	{
		isInvite = true;
		friendID = invite.fromID;
		PlayerName = invite.fromName ?? string.Empty;
		// Invitations carry no notoriety, so it is zeroed. The notoriety label is left as it was,
		// because its group is hidden.
		notoriety = 0;
		_invitationId = invite.messageID;
		SetLabel(nameLabel, PlayerName);
		SetLabel(messageLabel, invite.message);
		ShowGroups();
	}

	public void initFriendInfo(PlayerInfo info)
	{
		isInvite = false;
		friendID = info.id;
		PlayerName = info.name ?? string.Empty;
		notoriety = info.notoriety;
		SetLabel(nameLabel, PlayerName);
		// Notoriety is shown with thousands separators.
		SetLabel(notorietyLabel, NumberFormat.ToThousandFormat(notoriety));
		IsOnline(info.isOnline);
		ShowGroups();
	}

	public void SetPosition(int position)
	{
		SetLabel(positionLabel, position.ToString());
	}

	public void IsOnline(bool online)
	{
		if (onlineIndicator)
		{
			NGUITools.SetActive(onlineIndicator, online);
		}
	}

	void OnClick()
	{
		// Taps on invitation rows, or on rows without an id, do nothing.
		if (!isInvite && !string.IsNullOrEmpty(friendID))
		{
			GUIManager.Instance.ShowProfile(friendID, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}

	private void OnAcceptClicked(GameObject go)
	{
		Reply(true);
	}

	private void OnDeclineClicked(GameObject go)
	{
		Reply(false);
	}

	/// <summary>
	/// The row goes; the list is rebuilt when the friends are updated.
	/// </summary>
	private void Reply(bool accept)
	{
		if (!isInvite)
		{
			return;
		}
		GameManager.Instance.ReplyFriendInvitation(accept, _invitationId);
		// With no FriendsPanel among the parents, the reply is still sent, but the row stays.
		FriendsPanel panel = NGUITools.FindInParents<FriendsPanel>(gameObject);
		if (panel)
		{
			panel.RemoveFriend(gameObject);
		}
	}

	private void ShowGroups()
	{
		// Exactly one of the two groups is active, chosen by isInvite.
		if (friendGroup)
		{
			NGUITools.SetActive(friendGroup, !isInvite);
		}
		if (inviteGroup)
		{
			NGUITools.SetActive(inviteGroup, isInvite);
		}
	}

	/// <summary>
	/// Missing labels are skipped, so a row prefab can leave any of them out.
	/// </summary>
	private static void SetLabel(UILabel label, string text)
	{
		if (label)
		{
			label.text = text;
		}
	}
}
