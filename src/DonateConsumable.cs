/*
 * Builds a dialog for a donation request. Init adds one button for each gang consumable kind the
 * player holds and maps each button to its kind. A click sends the donation to the server, logs an
 * event, counts it and closes the dialog. When the reply arrives, a gang consumable poll is
 * triggered.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Dialog to give one of the player's gang consumables to a gang mate who asked for it. Each owned
/// kind gets a button; the chosen one is sent to the donation request.
/// </summary>
public class DonateConsumable : MonoBehaviour
{
	public UIGrid grid;
	public GameObject consumableButtonPrefab;
	public UILabel titleLabel;
	public GameObject noConsumablesLabel;

	private string _donationId = string.Empty;
	private string _senderId = string.Empty;
	/// <summary>
	/// Maps each created button to its consumable kind, so one shared click handler can tell which
	/// was pressed.
	/// </summary>
	private Dictionary<GameObject, PowerupType> _buttons = new Dictionary<GameObject, PowerupType>();

	public void Init(string donationId, string senderId)
	{
		_donationId = donationId ?? string.Empty;
		_senderId = senderId ?? string.Empty;
		if (titleLabel)
		{
			titleLabel.text = Language.Get("MAD_ALCHEMIST_GANG_TITLE", "Text");
		}
		GameObject parent = grid != null ? grid.gameObject : gameObject;
		// Kinds with zero or negative amounts get no button.
		foreach (PowerupType type in UnitManager.Instance.GetGangConsumableTypes())
		{
			if (UnitManager.Instance.GetConsumableAmount(type) <= 0)
			{
				continue;
			}
			GameObject button = consumableButtonPrefab != null ? NGUITools.AddChild(parent, consumableButtonPrefab) : NGUITools.AddChild(parent);
			button.name = type.ToString();
			UISprite sprite = button.GetComponentInChildren<UISprite>();
			if (sprite)
			{
				sprite.spriteName = UnitManager.Instance.GetConsumableSprite(type);
			}
			UIEventListener.Get(button).onClick += OnConsumableClicked;
			_buttons.Add(button, type);
		}
		if (noConsumablesLabel)
		{
			// The empty-state label shows only when no kind got a button.
			NGUITools.SetActive(noConsumablesLabel, _buttons.Count == 0);
		}
		if (grid)
		{
			grid.Reposition();
		}
	}

	private void OnConsumableClicked(GameObject go)
	{
		PowerupType type;
		// Clicks from objects not created by Init are ignored.
		if (!_buttons.TryGetValue(go, out type))
		{
			return;
		}
		JALROTIA_JSONObject data = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		data.AddField("donation", _donationId);
		data.AddField("type", type.ToString());
		data.AddField("recipient", _senderId);
		// The body is a single data field that holds the printed JSON with the donation id, kind
		// name and recipient.
		NetworkManager.Instance.Request(new UrlRequest("/gang_consumable/donate/" + GameManager.Instance.PlayerId, new Hashtable { { "data", data.Print(false) } }, OnDonated));
		PirateEventCreator.GangConsumableDonate(type, _senderId);
		GameManager.Instance.ConsumablesDonated += 1;
		// The dialog closes right after sending, without waiting for the reply. OnDonated then
		// runs whatever the reply holds.
		CloseClicked();
	}

	private void OnDonated(string reply)
	{
		if (UnitManager.Instance != null)
		{
			UnitManager.Instance.ImmediateGangConsumablePoll();
		}
	}

	public void CloseClicked()
	{
		GUIManager.Instance.HideCurrentInGamePanel();
	}
}
