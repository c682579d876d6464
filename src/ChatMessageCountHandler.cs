using System.Collections.Generic;

/// <summary>
/// Unread message counts from GameManager's chat poll: the gang chat's messages after the last read
/// one (TribeChatId), and per friend the count from "/count_message".
/// </summary>
public class ChatMessageCountHandler
{
	private int _gangUnread;
	private Dictionary<string, int> _playerUnread = new Dictionary<string, int>();

	/// <summary>
	/// Reply: the gang messages newer than TribeChatId; own messages do not count.
	/// </summary>
	public void OnGangPollCompleted(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json == null || !json.isContainer)
		{
			return;
		}
		int count = 0;
		string own = GameManager.Instance != null ? GameManager.Instance.PlayerId : string.Empty;
		for (int i = 0; i < json.list.Count; i++)
		{
			JALROTIA_JSONObject message = json.list[i];
			if (message["sender_id"] != null && message["sender_id"].str == own)
			{
				continue;
			}
			count++;
		}
		_gangUnread = count;
	}

	/// <summary>
	/// Reply: an object of sender id to unread count, e.g. {"5a..": 3}.
	/// </summary>
	public void OnPlayerPollCompleted(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return;
		}
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json == null || json.keys == null)
		{
			return;
		}
		_playerUnread.Clear();
		for (int i = 0; i < json.keys.Count; i++)
		{
			_playerUnread[json.keys[i]] = (int)json.list[i].n;
		}
	}

	/// <summary>
	/// A friend's id gives that friend's count, the gang's id the gang chat's.
	/// </summary>
	public int GetUnread(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return 0;
		}
		int count;
		if (_playerUnread.TryGetValue(id, out count))
		{
			return count;
		}
		if (GameManager.Instance != null && id == GameManager.Instance.TribeId)
		{
			return _gangUnread;
		}
		return 0;
	}

	/// <summary>
	/// Opening a channel marks it read.
	/// </summary>
	public void MarkRead(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		if (_playerUnread.ContainsKey(id))
		{
			_playerUnread[id] = 0;
			return;
		}
		if (GameManager.Instance != null && id == GameManager.Instance.TribeId)
		{
			_gangUnread = 0;
		}
	}
}
