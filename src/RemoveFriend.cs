using System;
using UnityEngine;

/// <summary>
/// Remove button on a friend's profile: drops the friend from the player's list.
/// </summary>
public class RemoveFriend : MonoBehaviour
{
	// Called once the friend has been removed.
	internal Action RefreshCallback;

	private string playerId = string.Empty;

	internal void init(string id)
	{
		playerId = id;
	}

	void OnClick()
	{
		if (string.IsNullOrEmpty(playerId) || GameManager.Instance == null || !GameManager.Instance.IsFriend(playerId))
		{
			return;
		}
		GameManager.Instance.RemoveFriend(playerId);
		if (RefreshCallback != null)
		{
			RefreshCallback();
		}
	}
}
