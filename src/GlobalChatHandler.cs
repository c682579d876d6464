using System.Collections;

/// <summary>
/// Chat channel every player reads; polled from the newest message seen.
/// </summary>
public class GlobalChatHandler : ChatHandler
{
	protected override string GetRequestUrl()
	{
		return string.Format("/globalchat/{0}?from={1}", GameManager.Instance.PlayerId, lastId);
	}

	protected override string GetSendUrl()
	{
		return "/globalchat/" + GameManager.Instance.PlayerId;
	}

	protected override Hashtable GetPostData()
	{
		return null;
	}

	public override SocialHubChat.ChatType GetChatType()
	{
		return SocialHubChat.ChatType.GlobalChat;
	}
}
