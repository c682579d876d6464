/*
 * Shows another player's profile in a dialog, optionally with a box for writing them a message.
 * Init hides the contents behind the rudder display and requests the player's info.
 * OnPlayerReceived fills in name, notoriety and level, and requests gang info if the player has a
 * gang; that reply colours the emblem and sets the gang name. Both handlers call CheckRudder,
 * which reveals the contents once the needed replies are in. OK checks the typed message before
 * handing it on, and OK, Cancel and Close all destroy the dialog and clear the GUI manager's
 * open-dialog flag.
 */
using System;
using UnityEngine;

public class FriendRequestDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UILabel charCountLabel;
	public UILabel NotorityLabel;
	public UILabel levelLabel;
	public UILabel playerNameLabel;
	public UILabel gangNameLabel;
	public UIInput messageInput;
	public UILabel messageLabel;

	public GameObject contentsObject;
	public UISprite playerClanEdge;
	public UISprite playerClanSymbol;
	public UISprite playerClanBGCenter;
	public UILabel playerNameHeader;

	/// <summary>
	/// The opener sets these callbacks. OnOkClicked receives the cleaned message, or an empty
	/// string when nothing was typed.
	/// </summary>
	internal Action<string> OnOkClicked;
	internal Action OnCancelClicked;

	public DisplayRudder mainRudderScript;
	public GameObject mainRudderPosition;
	private bool mainRudderInitDone = false;

	private bool playerInfoDone = false;
	private bool gangInfoDone = false;

	/// <summary>
	/// In edit mode only the player reply is awaited; otherwise the gang reply is awaited too. In
	/// edit mode, a gang reply that arrives later still updates the emblem and name.
	/// </summary>
	void CheckRudder()
	{
		if ((editMode && playerInfoDone)
            || (!editMode && (playerInfoDone && gangInfoDone)))
		{
			SetRudder(false);
			NGUITools.SetActive(contentsObject, true);
		}
	}

	internal void SetRudder(bool visible)
	{
		if (mainRudderScript)
			mainRudderScript.SetActive(visible, -10);
	}

	internal void Init(bool enableEdit, string titleText, string message, string playerID)
	{
		// The rudder is initialised once per dialog, anchored at mainRudderPosition if set, or
		// else at the dialog itself.
		if (mainRudderScript && !mainRudderInitDone)
		{
			if (mainRudderPosition)
				mainRudderScript.Init(mainRudderPosition);
			else
				mainRudderScript.Init(gameObject);
			mainRudderInitDone = true;
		}

		SetRudder(true);
		NGUITools.SetActive(contentsObject, false);

		editMode = enableEdit;
		// In read-only mode the remaining-character counter is hidden.
		if (!editMode)
		{
			if (charCountLabel != null && charCountLabel.gameObject != null)
			{
				NGUITools.SetActive(charCountLabel.gameObject, false);
			}
		}

		if (titleTextLabel)
			titleTextLabel.text = titleText;

		if (messageLabel != null)
			messageLabel.text = message;

		// This placeholder stays unless a gang reply arrives and sets the gang's name.
		if (gangNameLabel != null && editMode)
			gangNameLabel.text = Language.Get("NO_GANG");

		ID = playerID;

		BoxCollider bc = GetComponent<BoxCollider>();
		if (bc)
			bc.enabled = false;

		UIInput input = GetComponent<UIInput>();
        if (input)
            input.enabled = false;

		if (messageInput != null)
		{
			// OnInputChange is hooked here, so the counter only updates after Init.
			messageInput.characterLimit = characterLimit;
            EventDelegate.Add(messageInput.onChange, OnInputChange);
        }

		NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(ID, true, OnPlayerReceived));
	}

	/// <summary>
	/// A missing key yields 0 here and an empty string in GetString; numbers are truncated to int.
	/// </summary>
	protected int GetInt(JALROTIA_JSONObject j, string key)
	{
		if (j[key] == null)
			return 0;
		return (int)j[key].n;
	}

	protected string GetString(JALROTIA_JSONObject j, string key)
	{
		if (j[key] == null)
			return string.Empty;
		return j[key].str;
	}

	private void OnPlayerReceived(string data)
	{
		// Unity reports a destroyed object as null, so a reply that arrives after the dialog has
		// closed is ignored.
		if (this == null)
			return;

		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json == null)
			return;

		PlayerInfo info = new PlayerInfo(ID, json);

		if (NotorityLabel != null)
		{
			NotorityLabel.text = info.notoriety.ToString();
		}
		if (playerNameLabel != null)
		{
			if (editMode)
			playerNameLabel.text = Language.Get("UI_LABEL_TO") + ": " + info.name;
			else playerNameLabel.text = info.name;
		}
		if (levelLabel != null)
		{
			// UI_LVL is a template whose {X} is replaced by the xplevel field, or by 0 if that
			// field is absent.
			levelLabel.text = Language.Get("UI_LVL").Replace("{X}", GetInt(json, "xplevel").ToString());
		}

		gangID = info.tribe;
		// A player without a gang has nothing more to wait for, so gangInfoDone is set at once.
		if (gangID != string.Empty && NetworkManager.Instance != null)
		{
			NetworkManager.Instance.Request(new GetTribeInfoRequest(gangID, true, OnPlayerTribeReceived));
		}
		else
		{
			gangInfoDone = true;
		}

		playerInfoDone = true;
		CheckRudder();
	}

	private void OnPlayerTribeReceived(string data)
	{
		if (this == null)
			return;

		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json == null)
			return;

		// These defaults apply when the reply lacks a field; colour names are parsed ignoring
		// case.
		BaseTribePanel.EmblemColor primaryColor = BaseTribePanel.EmblemColor.DarkBlue;
		BaseTribePanel.EmblemColor emblemColor = BaseTribePanel.EmblemColor.LightGreen;
		int symbolIndex = 1;

		if (json.HasField("primary_color"))
		{
			primaryColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["primary_color"].str, true);
		}
		if (json.HasField("secondary_color"))
		{
			emblemColor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["secondary_color"].str, true);
		}
		if (json.HasField("symbol"))
		{
			symbolIndex = (int)json["symbol"].n;
		}

		if (playerClanBGCenter != null)
			playerClanBGCenter.color = BaseTribePanel.EnumToColor(primaryColor);

		if (playerClanEdge != null && playerClanSymbol != null)
		{
			UnityEngine.Color color = BaseTribePanel.EnumToColor(emblemColor);
			playerClanSymbol.color = playerClanEdge.color = color;
		}

		if (playerClanSymbol != null)
			playerClanSymbol.spriteName = "Emblem_symbol_" + symbolIndex;

		if (gangNameLabel != null)
		{
			gangNameLabel.text = GetString(json, "name");
		}

		gangInfoDone = true;
		CheckRudder();
	}

	private int usedCharacters = 0;
	
	private string ID = string.Empty;
	private string gangID = string.Empty;

	public int characterLimit = 160;

	private bool editMode = true;
	
	/// <summary>
	/// Strips emoji from the input and its label on every change, then shows the characters left.
	/// With the default limit of 160 and 12 characters typed, the counter reads 148.
	/// </summary>
	[System.Reflection.ObfuscationAttribute(Feature = "renaming")]
	public void OnInputChange()
	{
		if (UIInput.current)
		{
			UIInput.current.value = NetworkManager.RemoveEmoji(UIInput.current.value, string.Empty);
		}

		if (messageInput != null && messageInput.label != null)
		{
			messageInput.label.text = NetworkManager.RemoveEmoji(messageInput.label.text, string.Empty);
			usedCharacters = messageInput.label.text.Length;
		}
		if (charCountLabel != null)
		{
			charCountLabel.text = (characterLimit - usedCharacters).ToString();
		}
	}
	public void OkClicked()
	{
		string message = string.Empty;
		// Nothing typed gives an empty message; otherwise the text is unescaped, stripped of emoji
		// and cleaned before the word check.
		if (usedCharacters > 0 && NetworkManager.Instance != null && messageInput != null && messageInput.label != null)
		{
			message = messageInput.label.text;
			message = NetworkManager.UnEscapeString(message);
			message = NetworkManager.RemoveEmoji(message, string.Empty);
            NetworkManager.Instance.CleanUpString(ref message);
		}
		else
		{
			message = string.Empty;
		}
		// Newlines become spaces only for the word check; the message that is sent keeps them.
		string messageSingleLine = message.Replace("\n", " ");
		if (NetworkManager.Instance != null && GUIManager.Instance != null
			&& NetworkManager.Instance.CheckForUglyLanguage(messageSingleLine))
		{
			var textToShow = Language.Get("ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors");
			GUIManager.Instance.ShowImportantMessage(textToShow, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);

			// When a message is rejected, the input and counter are reset and the dialog stays
			// open for another try.
			if (messageInput != null && messageInput.label != null)
			{
				messageInput.label.text = string.Empty;
			}
			usedCharacters = 0;
			if (charCountLabel != null)
			{
				charCountLabel.text = (characterLimit - usedCharacters).ToString();
			}

			Debug.LogWarning("Message contains bad words!");

			return;
		}

		if (OnOkClicked != null)
		{
			// The callback gets the same cleaned message that passed the check.
			if (messageInput != null && messageInput.label != null)
				OnOkClicked(message);
			else
				OnOkClicked(string.Empty);
		}

		if (GUIManager.Instance)
			GUIManager.Instance._OkDialogOpen = false;

		Destroy(gameObject);
	}

	public void CancelClicked()
	{
		// The cancel callback runs before the dialog is destroyed.
		if (OnCancelClicked != null)
		{
			OnCancelClicked();
		}
		CloseClicked();
	}

	public void CloseClicked()
	{
		if (GUIManager.Instance)
			GUIManager.Instance._OkDialogOpen = false;

		Destroy(gameObject);
	}
}
