using UnityEngine;

/// <summary>
/// Row of the chat room list: the global chat, the gang chat or a friend. Shows the name and the
/// unread count; a tap marks the room selected and read and opens it in the chat panel.
/// </summary>
public class ChannelSelectionItem : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel unreadLabel;
	public GameObject unreadObject;
	public GameObject selected;

	private SocialHubChat _parent;
	private SocialHubChat.ChatType _type = SocialHubChat.ChatType.GlobalChat;
	private string _id = string.Empty;
	private ChatMessageCountHandler _counter;

	public string Name { get; private set; }

	public void InitGlobalItem(SocialHubChat parent)
	{
		Init(parent, SocialHubChat.ChatType.GlobalChat, Language.Get("UI_LABEL_GLOBAL", "Text"), string.Empty, null);
	}

	public void InitTribeItem(SocialHubChat parent, string tribeName, string tribeId, ChatMessageCountHandler counter)
	{
		Init(parent, SocialHubChat.ChatType.TribeChat, tribeName, tribeId, counter);
		// Without a gang there is no gang chat to open.
		NGUITools.SetActive(gameObject, !string.IsNullOrEmpty(tribeId));
	}

	public void InitFriendItem(SocialHubChat parent, string playerName, string playerId, ChatMessageCountHandler counter)
	{
		Init(parent, SocialHubChat.ChatType.PlayerChat, playerName, playerId, counter);
	}

	private void Init(SocialHubChat parent, SocialHubChat.ChatType type, string displayName, string id, ChatMessageCountHandler counter)
	{
		_parent = parent;
		_type = type;
		_id = id ?? string.Empty;
		_counter = counter;
		Name = displayName ?? string.Empty;
		if (nameLabel)
		{
			nameLabel.text = Name;
		}
		if (selected)
		{
			selected.SetActive(false);
		}
		RefreshUnread();
	}

	void Update()
	{
		RefreshUnread();
	}

	private void RefreshUnread()
	{
		int unread = _counter != null ? _counter.GetUnread(_id) : 0;
		if (unreadLabel)
		{
			unreadLabel.text = unread.ToString();
		}
		if (unreadObject)
		{
			NGUITools.SetActive(unreadObject, unread > 0);
		}
	}

	public void OnClick()
	{
		if (_parent == null)
		{
			return;
		}
		_parent.OnChatSelected();
		if (selected)
		{
			selected.SetActive(true);
		}
		if (_counter != null)
		{
			_counter.MarkRead(_id);
		}
		if (_type == SocialHubChat.ChatType.PlayerChat)
		{
			_parent.SetChat(_type, _id);
		}
		else
		{
			_parent.SetChat(_type);
		}
	}
}
