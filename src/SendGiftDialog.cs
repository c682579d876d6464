using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Dialog to send the daily gift barrel to another player, with an optional message. Sending posts
/// the gift; OnGiftSent gets the server's reply and the dialog closes.
/// </summary>
public class SendGiftDialog : MonoBehaviour
{
	public UILabel titleLabel;
	public UIInput messageInput;

	public event Action<string> OnGiftSent;

	private string _recipientId = string.Empty;
	private bool _sending;

	public void Init(string playerId)
	{
		_recipientId = playerId ?? string.Empty;
		if (titleLabel)
		{
			titleLabel.text = Language.Get("TREASURE_CHEST_SEND_TITLE", "Text");
		}
		if (messageInput)
		{
			messageInput.characterLimit = NetworkManager.CHAT_MAX_MSG_LENGTH;
		}
	}

	public void SendClicked()
	{
		if (_sending || string.IsNullOrEmpty(_recipientId))
		{
			return;
		}
		string message = messageInput != null ? messageInput.value : string.Empty;
		if (!string.IsNullOrEmpty(message) && NetworkManager.Instance.CheckForUglyLanguage(message))
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		_sending = true;
		JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		data.AddField("recipient", _recipientId);
		data.AddField("name", GameManager.Instance.PlayerName);
		data.AddField("message", NetworkManager.SanitizeString(message));
		NetworkManager.Instance.Request(new UrlRequest("/sendgift/" + GameManager.Instance.PlayerId, new Hashtable { { "data", data.Print(false) } }, OnSent));
	}

	private void OnSent(string reply)
	{
		if (OnGiftSent != null)
		{
			OnGiftSent(reply);
		}
		if (this != null)
		{
			CloseClicked();
		}
	}

	public void CloseClicked()
	{
		GUIManager.Instance.HideCurrentInGamePanel();
	}
}
