using System;
using UnityEngine;

/// <summary>
/// Friend request button on a player's profile: opens the dialog to write the request, then
/// sends it.
/// </summary>
public class InviteFriend : MonoBehaviour
{
	// Called when the request has been sent.
	internal Action RefreshCallback;

	private string playerId = string.Empty;

	internal void init(string id)
	{
		playerId = id;
	}

	void OnClick()
	{
		if (string.IsNullOrEmpty(playerId) || GameManager.Instance == null || GameManager.Instance.IsCurrentPlayer(playerId))
		{
			return;
		}
		if (GameManager.Instance.IsFriend(playerId) || GameManager.Instance.IsInvitationSent(playerId))
		{
			return;
		}
		GUIManager.Instance.ShowFriendRequestDialog(true, Language.Get("FRIEND_REQUEST_TITLE"), string.Empty, playerId, OnMessageWritten);
	}

	void OnMessageWritten(string message)
	{
		if (GameManager.Instance == null)
		{
			return;
		}
		GameManager.Instance.InviteFriend(playerId, message);
		if (this != null && RefreshCallback != null)
		{
			RefreshCallback();
		}
	}
}
