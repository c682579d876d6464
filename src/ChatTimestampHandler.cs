using System;
using System.Collections.Generic;

/// <summary>
/// Time of the last message exchanged with each friend, so the friend list can put recent chats
/// first. UpdateTimestamps asks the server again; the reply is an object of player id to date.
/// </summary>
public class ChatTimestampHandler
{
	public static ChatTimestampHandler instance;

	private Dictionary<string, DateTime> _timestamps = new Dictionary<string, DateTime>();

	public ChatTimestampHandler()
	{
		instance = this;
	}

	public static void UpdateTimestamps()
	{
		if (instance == null || NetworkManager.Instance == null || GameManager.Instance == null || string.IsNullOrEmpty(GameManager.Instance.PlayerId))
		{
			return;
		}
		NetworkManager.Instance.SecureRequest(new UrlRequest("/message_timestamps/" + GameManager.Instance.PlayerId, null, instance.OnTimestampsReceived));
	}

	/// <summary>
	/// A player never chatted with gives DateTime.MinValue.
	/// </summary>
	public DateTime GetTimestamp(string playerId)
	{
		DateTime time;
		if (playerId != null && _timestamps.TryGetValue(playerId, out time))
		{
			return time;
		}
		return DateTime.MinValue;
	}

	internal void OnTimestampsReceived(string data)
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
		for (int i = 0; i < json.keys.Count; i++)
		{
			string date = json.list[i].str;
			if (!string.IsNullOrEmpty(date))
			{
				_timestamps[json.keys[i]] = NetworkManager.DateStringToDateTimeUtc(date);
			}
		}
	}
}
