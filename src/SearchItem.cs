using UnityEngine;

/// <summary>
/// Row of the search results: a gang (_gangObject) or a player (_playerObject). A player row shows
/// the friend button that fits: add (sends a request), pending, or remove. None for the player.
/// </summary>
public class SearchItem : MonoBehaviour
{
	public enum FriendStatus
	{
		ADD,
		PENDING,
		REMOVE
	}

	public GameObject _gangObject;
	public GameObject _playerObject;
	public InviteFriend addButton;
	public RemoveFriend removeButton;
	public GameObject pendingObject;

	private FriendStatus _status = FriendStatus.ADD;
	private bool _self;

	public FriendStatus Status
	{
		get { return _status; }
		set
		{
			_status = value;
			UpdateButtons();
		}
	}

	public void SetPlayerId(string playerId)
	{
		if (addButton)
		{
			addButton.init(playerId);
			addButton.RefreshCallback = OnRequestSent;
		}
		if (removeButton)
		{
			removeButton.init(playerId);
			removeButton.RefreshCallback = OnFriendRemoved;
		}
		UpdateButtons();
	}

	public void IsSelf(bool self)
	{
		_self = self;
		UpdateButtons();
	}

	private void OnRequestSent()
	{
		Status = FriendStatus.PENDING;
	}

	private void OnFriendRemoved()
	{
		Status = FriendStatus.ADD;
	}

	private void UpdateButtons()
	{
		if (addButton)
		{
			NGUITools.SetActive(addButton.gameObject, !_self && _status == FriendStatus.ADD);
		}
		if (removeButton)
		{
			NGUITools.SetActive(removeButton.gameObject, !_self && _status == FriendStatus.REMOVE);
		}
		if (pendingObject)
		{
			NGUITools.SetActive(pendingObject, !_self && _status == FriendStatus.PENDING);
		}
	}
}
