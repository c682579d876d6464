/*
 * Lists the player's received friend invitations and friends as prefab items in a table, and shows
 * a placeholder layer when there are none. Init runs on Awake, on every enable and whenever
 * GameManager reports a change to friends or invitations. LoadFriends adds items only for ids not
 * yet loaded, then sorts them, refreshes online status and resets the scroll view once per enable.
 * Removing a friend destroys its item and rebuilds through Init.
 */
using System.Collections.Generic;

using UnityEngine;

public class FriendsPanel : MonoBehaviour
{
	public GameObject _searchPlayersButton;
	
	public GameObject _noFriendsLayer;
	
	public UITable _friendTable;
	
	public UIScrollView _friendGrid;
	
	
	private bool _initialized = false;
	private List<GameObject> _friendItems = new List<GameObject>();
	/// <summary>
	/// Holds the ids that already have an item, so repeated Init calls, including Awake followed by
	/// OnEnable, add only new entries.
	/// </summary>
	private List<string> _loadedIds = new List<string>();
	
	public DisplayRudder _rudder;
	
	public void RemoveFriend(GameObject friend)
	{
		FriendItem item = friend.GetComponent<FriendItem>();
		if (item && _loadedIds.Contains(item.friendID))
			_loadedIds.Remove(item.friendID);
		
		_friendItems.Remove(friend);
		DestroyImmediate(friend);

		Init();
	}
	
	void Awake()
	{
		if (_searchPlayersButton)
		{
			UIEventListener.Get(_searchPlayersButton).onClick += OpenSearchPlayers;
		}
		
		if (GameManager.Instance)
		{
			// The handlers are added only if a GameManager exists at Awake. OnDestroy removes them
			// either way, which does nothing if they were never added.
			GameManager.OnFriendsUpdated += Init;
			GameManager.OnFriendInvitesUpdated += Init;
		}
		
		if (_rudder)
		{
			_rudder.Init(_rudder.gameObject);
		}
		
		Init();
	}

	void OnEnable()
	{
		// Clearing the flag makes the next LoadFriends reset the scroll position.
		_initialized = false;
		Init();
	}

	void OnDestroy()
	{
		if (_searchPlayersButton)
		{
			UIEventListener.Get(_searchPlayersButton).onClick -= OpenSearchPlayers;
		}
		
		GameManager.OnFriendsUpdated -= Init;
		GameManager.OnFriendInvitesUpdated -= Init;
	}
	
	public void Init()
	{
		if (this == null)
			return;

		bool hasFriends = DeltaDNA.Singleton<GameManager>.Instance.FriendCount > 0 || DeltaDNA.Singleton<GameManager>.Instance.friendInvitationsReceived.Count > 0;
		
		if(hasFriends)
			LoadFriends();
		
		NGUITools.SetActive(_noFriendsLayer, !hasFriends);
	}
	
	public void LoadFriends()
	{
		if (!_friendTable)
			return;
		
		GameObject prefab = (GameObject)Resources.Load("GUI/Friend_Item");
		if (!prefab)
			return;
		
		GameObject friendItem = null;

		// At most three new invitation items are added per call. The rest stay out of _loadedIds,
		// so later calls can still add them.
		int TEST_VALUE = 3;
		int friendCount = 0;
		foreach (friendInvite friend in DeltaDNA.Singleton<GameManager>.Instance.friendInvitationsReceived)
		{
			if (!_loadedIds.Contains(friend.fromID))
			{
				_loadedIds.Add(friend.fromID);

				friendItem = Instantiate(prefab) as GameObject;

				if (friendItem)
				{
					friendItem.transform.parent = _friendTable.transform;
					friendItem.transform.localScale = Vector3.one;

					_friendItems.Add(friendItem);
					FriendItem fi = friendItem.GetComponent<FriendItem>();
					if (fi)
					{
						fi.initInvitation(friend);
					}
					
					friendCount ++;
					if (friendCount >= TEST_VALUE)
						break;
				}
			}
		}
		
		List<PlayerInfo> somelist = DeltaDNA.Singleton<GameManager>.Instance.GetFriendsInfo();
		
		foreach (PlayerInfo fff in somelist)
		{
			if (!_loadedIds.Contains(fff.id))
			{
				_loadedIds.Add(fff.id);

				friendItem = Instantiate(prefab) as GameObject;

				if (friendItem)
				{
					friendItem.transform.parent = _friendTable.transform;
					friendItem.transform.localScale = Vector3.one;

					_friendItems.Add(friendItem);
					FriendItem fi = friendItem.GetComponent<FriendItem>();
					if (fi)
					{
						fi.initFriendInfo(fff);
					}
				}
			}
		}
		
		SortFriends();
		
		CheckOnlineStatus();
		
		if (_friendGrid && !_initialized)
		{
			_initialized = true;
			SpringPanel sp = _friendGrid.GetComponent<SpringPanel>();
			if (sp)
				sp.target = Vector3.zero;
			
			_friendGrid.ResetPosition();
		}
		
		if (_rudder)
		{
			_rudder.SetActive(false);
		}

	}

	void SortFriends()
	{
		_friendItems.Sort(SortFriends);

		// Sibling order follows the sort. Only friends get rank numbers, counting from 1 after the
		// invitations.
		int pos = 1;
		for (int i = 0; i < _friendItems.Count; i ++)
		{
			if (_friendItems[i])
			{
				FriendItem item = _friendItems[i].GetComponent<FriendItem>();
				if (item)
				{
					item.transform.SetSiblingIndex(i);
					if(!item.isInvite)
						item.SetPosition(pos++);
				}
			}
		}

		_friendTable.Reposition();
		_friendTable.repositionNow = true;
	}

	int SortFriends(GameObject f1, GameObject f2)
	{
		int ret = 0;
		
		if (f1 && f2)
		{
			FriendItem fi1 = f1.GetComponent<FriendItem>();
			FriendItem fi2 = f2.GetComponent<FriendItem>();

			if (fi1 && fi2)
			{
				// Invitations come first, then higher notoriety, then names in ascending order.
				// For example, friends with 80 and 50 notoriety sort 80 first, and a tie falls
				// back to the names.
				if (fi1.isInvite && !fi2.isInvite)
				{
					ret = -1;
				}
				else if (!fi1.isInvite && fi2.isInvite)
				{
					ret = 1;
				}

				if (ret == 0)
					ret = fi2.notoriety.CompareTo(fi1.notoriety);
				if (ret == 0)
					ret = fi1.PlayerName.CompareTo(fi2.PlayerName);
			}
		}

		return ret;
	}

	void ClearInvites()
	{
		for (int i = 0; i < _friendItems.Count; i ++)
		{
			DestroyImmediate(_friendItems[i]);
		}
		_friendItems.Clear();
	}
	
	void CheckOnlineStatus()
	{
		foreach (GameObject fi in _friendItems)
		{
			FriendItem item = fi.GetComponent<FriendItem>();
			// The online state for each friend item is read from GameManager's stored info for
			// that friend id.
			if (item && !item.isInvite)
				item.IsOnline(DeltaDNA.Singleton<GameManager>.Instance.GetFriendInfo(item.friendID).isOnline);
		}
	}

	void OpenSearchPlayers(GameObject go)
	{
		if (SocialHubMenu.Instance)
			SocialHubMenu.Instance.SearchPlayer(go);
		
	}
}
