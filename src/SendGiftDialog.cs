using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Dialog to send the daily gift barrel to another player, with an optional message. Sending adds
/// the barrel to the recipient's buildings; OnGiftSent gets the server's reply and the dialog closes.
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
		// The gift is a barrel buried on the recipient's beach, stored under the recipient as every
		// gift building is.
		BuildingData gift = new BuildingData();
		gift.Id = Guid.NewGuid().ToString();
		gift.Type = eBuildingType.GIFT_BARREL;
		gift.Level = 1;
		gift.Position = SpawnZone.instance != null ? SpawnZone.instance.cachedTransform.position : Vector3.zero;
		gift.Rotation = Quaternion.identity;
		gift.messageAuthor = GameManager.Instance.PlayerId;
		gift.messageAuthorName = GameManager.Instance.PlayerName;
		gift.messageText = message;
		NetworkManager.Instance.Request(new BuildingAddRequest(gift, new Hashtable { { "id", _recipientId }, { "data", gift.ToJson().Print() } }, (reply, data) => OnSent(reply)));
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
