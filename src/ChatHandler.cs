using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the chat channels (global, gang, one-to-one). Polls GetRequestUrl every
/// CHAT_POLL_INTERVAL seconds while no request of its own is pending, parses the replies into
/// ChatItems (oldest first) and sends typed messages to GetSendUrl.
/// </summary>
public abstract class ChatHandler : MonoBehaviour
{
	public Action<List<ChatItem>> OnMessagesParsed;

	/// <summary>
	/// Id of the newest message received; the next poll asks only for what came after it.
	/// </summary>
	protected string lastId = string.Empty;
	protected List<int> reqIds = new List<int>();

	protected abstract string GetRequestUrl();
	protected abstract string GetSendUrl();
	protected abstract Hashtable GetPostData();
	public abstract SocialHubChat.ChatType GetChatType();

	protected virtual void Start()
	{
		StartCoroutine(PollCoroutine());
	}

	private IEnumerator PollCoroutine()
	{
		while (true)
		{
			if (reqIds.Count == 0)
			{
				RequestMessages();
			}
			yield return new WaitForSeconds(Mathf.Max(1f, NetworkManager.CHAT_POLL_INTERVAL));
		}
	}

	public void RequestMessages()
	{
		if (NetworkManager.Instance == null)
		{
			return;
		}
		int id = NetworkManager.Instance.Request(new UrlRequest(GetRequestUrl(), GetPostData(), OnMessagesReceived));
		// -1: nothing was sent (e.g. while the restart dialog is up).
		if (id >= 0)
		{
			reqIds.Add(id);
		}
	}

	public virtual bool ShouldShowTribeEmblem()
	{
		return true;
	}

	/// <summary>
	/// Only the gang chat has a filter (donation requests only); the other channels just load their
	/// messages again from the start, as the panel empties its grid first.
	/// </summary>
	public virtual void ToggleFilter()
	{
		lastId = string.Empty;
		RequestMessages();
	}

	/// <summary>
	/// Empty and filtered messages are refused locally with a shown error.
	/// </summary>
	public virtual void SubmitMessage(string str)
	{
		if (string.IsNullOrEmpty(str) || ToolKit.ConsistsOfWhiteSpace(str))
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_MESSAGE_EMPTY", "Errors"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		if (NetworkManager.Instance.CheckForUglyLanguage(str))
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		data.AddField("message", NetworkManager.SanitizeString(NetworkManager.Instance.CleanUpString(ref str)));
		data.AddField("name", GameManager.Instance.PlayerName);
		Hashtable postData = new Hashtable { { "data", data.Print(false) } };
		int id = NetworkManager.Instance.SecureRequest(new UrlRequest(GetSendUrl(), postData, OnMessageSent));
		if (id >= 0)
		{
			reqIds.Add(id);
		}
	}

	/// <summary>
	/// After a send the channel is polled at once, so the sent message shows.
	/// </summary>
	protected virtual void OnMessageSent(string data)
	{
		if (this == null)
		{
			return;
		}
		reqIds.Remove(NetworkManager.Instance.LastCompletedRequestID);
		RequestMessages();
	}

	/// <summary>
	/// The server sends newest first; the list handed on is oldest first. Reading the gang chat
	/// marks it read (TribeChatId).
	/// </summary>
	protected virtual void OnMessagesReceived(string data)
	{
		if (this == null)
		{
			return;
		}
		reqIds.Remove(NetworkManager.Instance.LastCompletedRequestID);

		List<ChatItem> list = new List<ChatItem>();
		if (!string.IsNullOrEmpty(data))
		{
			JALROTIA_JSONObject parsed = new JALROTIA_JSONObject(data);
			if (parsed != null && parsed.isContainer && parsed.list.Count > 0)
			{
				lastId = GetString(parsed.list[0], "_id");
				if (GetChatType() == SocialHubChat.ChatType.TribeChat)
				{
					GameManager.Instance.TribeChatId = lastId;
				}
				for (int i = parsed.list.Count - 1; i >= 0; i--)
				{
					list.Add(ParseItem(parsed.list[i]));
				}
			}
		}
		if (OnMessagesParsed != null)
		{
			OnMessagesParsed(list);
		}
	}

	protected ChatItem ParseItem(JALROTIA_JSONObject json)
	{
		ChatItem item = new ChatItem();
		item.id = GetString(json, "_id");
		item.date = GetString(json, "created");
		item.sender = GetString(json, "sender_name");
		item.senderId = GetString(json, "sender_id");
		item.message = GetString(json, "message");
		item.tribe = GetString(json, "tribe");
		item.messageType = GetString(json, "type");
		item.systemMessage = json.HasField("system") && json["system"].b;
		item.donationId = GetString(json, "donation_id");
		item.donationRequest = !string.IsNullOrEmpty(item.donationId);
		return item;
	}

	protected string GetString(JALROTIA_JSONObject json, string key)
	{
		if (json == null || json[key] == null)
		{
			return string.Empty;
		}
		return json[key].str;
	}
}
