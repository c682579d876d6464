/*
 * Runs a private chat between the local player and OtherPlayer on top of the ChatHandler base.
 * GetRequestUrl, GetSendUrl and GetPostData supply endpoints keyed by PlayerId and a payload that
 * names OtherPlayer. SubmitMessage validates the text, sends it and tracks the request in reqIds.
 * OnMessagesReceived turns the JSON reply into ChatItems and hands them to OnMessagesParsed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerChatHandler : ChatHandler
{
	/// <summary>
	/// Must be set before fetching or sending, since both payloads name it as the conversation
	/// partner.
	/// </summary>
	public string OtherPlayer { get; set; }
	
	protected override string GetRequestUrl()
	{
		return ("/get_message/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId);
	}
	
	protected override string GetSendUrl()
	{
		return ("/send_message/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId);
	}
	
	protected override System.Collections.Hashtable GetPostData()
	{
	    System.Collections.Hashtable result = new System.Collections.Hashtable
	    {
		    {
				"amount",
				20
			},
		    {
				"other_player",
				OtherPlayer
			}
	    };
		// Adds the paging offset only once a message has been seen and lastId is set.
		if (lastId != string.Empty)
		{
			result.Add("offset", lastId);
		}
	    
	    return result;
	}

    public override void SubmitMessage (string str)
    {
        // Empty or whitespace-only text is rejected with a localized error before any network
        // call.
        if (string.IsNullOrEmpty (str) || ToolKit.ConsistsOfWhiteSpace (str)) {
			string text = Language.Get ("ERROR_MESSAGE_EMPTY", "Errors");
			GUIManager.Instance.ShowImportantMessage (text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Debug.Log ("Not sending empty chat message.");
			return;
		}

		if (NetworkManager.Instance.CheckForUglyLanguage (str)) {
			string text = Language.Get ("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage (text, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Debug.LogWarning ("Message contains bad words!");
			return;
        }
		
        // CleanUpString receives str by ref, and SanitizeString then processes its result before
        // it is posted.
        System.Collections.Hashtable postData = new System.Collections.Hashtable {
            {
	            "message",
                NetworkManager.SanitizeString (NetworkManager.Instance.CleanUpString (ref str))
			},
            {
	            "name",
                DeltaDNA.Singleton<GameManager>.Instance.PlayerName
			},
            {
	            "receiver",
                OtherPlayer
			}
        };
        reqIds.Add (NetworkManager.Instance.SecureRequest (new UrlRequest (GetSendUrl (), postData, OnMessageSent)));
	}

    protected override void OnMessagesReceived (string data)
    {
        // Drops the finished request from reqIds even when the reply turns out to be empty.
        reqIds.Remove (NetworkManager.Instance.LastCompletedRequestID);
        
        if (string.IsNullOrEmpty(data))
        {
	        return;
        }
        
        JALROTIA_JSONObject parsedMessages = new JALROTIA_JSONObject (data);

        if (parsedMessages == null) {
            return;
        }
        List<ChatItem> list = new List<ChatItem>();

        if (parsedMessages.isContainer)
        {
	        List<JALROTIA_JSONObject> allMessages = parsedMessages.list;

	        if (allMessages.Count == 0)
	        {
		        if (OnMessagesParsed != null)
		        {
					OnMessagesParsed (list);
				}
		        return;
	        }
            // The first element's _id becomes lastId for paging and is also stored as
            // GameManager's TribeChatId.
            lastId = GetString(allMessages[0], "_id");
	        DeltaDNA.Singleton<GameManager>.Instance.TribeChatId = lastId;
	        
	        // Iterates backwards, so the list holds the messages in reverse server order: a reply
	        // of [c, b, a] yields [a, b, c].
	        for (int i = allMessages.Count - 1; i >= 0; i--)
	        {
		        JALROTIA_JSONObject jsonData = allMessages [i];
		        
				ChatItem item = new ChatItem();
				item.date = GetString (jsonData, "created");
				item.sender = GetString (jsonData, "sender_name");
				item.senderId = GetString (jsonData, "sender_id");
				item.message = GetString (jsonData, "message");
                item.id = GetString (jsonData, "_id");
                item.tribe = GetString (jsonData, "tribe");

				list.Add (item);
            }
        }

        // A reply that is not a container still reaches listeners, as an empty list.
        if (OnMessagesParsed != null)
        {
	        OnMessagesParsed (list);
        }
    }
	
	public override SocialHubChat.ChatType GetChatType()
	{
		return SocialHubChat.ChatType.PlayerChat;
	}
}
