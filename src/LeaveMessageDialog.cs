using System.Collections;
using UnityEngine;

/// <summary>
/// This class controls the dialog for leaving a valentine's message for a player.
/// </summary>
public class LeaveMessageDialog : MonoBehaviour {
	#region Members

	// The title text of this dialog
	public UILabel titleTextLabel;

	// The text for the amount of characters available
	public UILabel charCountLabel;

	// This panel's input
	public UIInput messageInput;

	// The valentine particle system resource
	public GameObject               m_CollectParticleResource;

	// The building the message is left at
	public Building parentBuilding = null;

	// The character limit
	public int characterLimit = 160;

	// The used characters
	private int usedCharacters;

	#endregion

	#region MonoBehaviour

	/// <summary>
	/// Start. Updates the message input's character limit. Updates the input label.
	/// </summary>
	void Start() {
		// Input and counter share characterLimit, so the remaining count never goes below zero
		// from typing.
		messageInput.characterLimit = characterLimit;
		messageInput.label.text = Language.Get( "VALENTINE_GIFT_A_HEART_MESSAGE", "Events" );

		EventDelegate.Add( messageInput.onChange, OnInputChange );
	}

	#endregion

	#region Methods

	/// <summary>
	/// OnInputChange. Updates the character count label and the input label.
	/// </summary>
	[System.Reflection.ObfuscationAttribute( Feature = "renaming" )]
	public void OnInputChange() {
		if ( UIInput.current ) {
			// Emoji are removed from the input value and the shown label so the count matches what
			// gets sent.
			UIInput.current.value = NetworkManager.RemoveEmoji( UIInput.current.value, string.Empty );
		}

		messageInput.label.text = NetworkManager.RemoveEmoji( messageInput.label.text, string.Empty );

		// The count is taken from the label text after emoji removal.
		usedCharacters = messageInput.label.text.Length;

		charCountLabel.text = ( characterLimit - usedCharacters ).ToString();
	}

	/// <summary>
	/// ok button was clicked
	/// </summary>
	public void OkClicked() {
		string strText = string.Empty;

		// An empty message is allowed and still sent as a gift.
		if ( usedCharacters > 0 ) {
			strText = messageInput.label.text;
			strText = NetworkManager.UnEscapeString( strText );
			strText = NetworkManager.RemoveEmoji( strText, string.Empty );
			NetworkManager.Instance.CleanUpString( ref strText );
		} else {
			strText = string.Empty;
		}

		// Newlines become spaces only for the word check; the saved text keeps them.
		string processedText = strText.Replace( "\n", " " );

		// On bad words the text is cleared and nothing is saved, placed or sent, and the dialog
		// stays open.
		if ( NetworkManager.Instance.CheckForUglyLanguage( processedText ) ) {
			string message = Language.Get( "ERROR_MESSAGE_CONTAINS_BAD_WORDS", "Errors" );
			GUIManager.Instance.ShowImportantMessage( message, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE );

			messageInput.label.text = string.Empty;
			usedCharacters = 0;
			charCountLabel.text = ( characterLimit - usedCharacters ).ToString();

			Debug.LogWarning( "Message contains bad words!" );
			return;
		}

		// Save the message to the building
		parentBuilding.Data.messageText = strText;
		BuildingManager.Instance.AddBuildingDataToBackEnd( parentBuilding.Data );

		// The message has been saved. Place the building now.
		parentBuilding.PlaceBuilding( true, true );

		// Track the gift
		GameManager.Instance.SpecialCurrency += 1;
		GameManager.Instance.SpecialSent += 1;

		// Show an effect
		Vector2 lastPos = GUIManager.Instance.CalcLastTouchPosition();

		if ( m_CollectParticleResource ) {
			GameObject effect = Instantiate( m_CollectParticleResource, Vector3.zero, Quaternion.identity ) as GameObject;
			effect.transform.parent = GUIManager.Instance.uiRoot.transform;
			effect.transform.localScale = Vector3.zero;
			effect.transform.localPosition = lastPos;
			Destroy( effect, 2f );
		}

		// Sending the gift ends any re-gift started from ReceiveMessageDialog.
		GameManager.Instance.regift = false;
		// Once the message is left the gift building cannot be moved.
		parentBuilding.canMove = false;
		JALROTIA_JSONObject jsonobj = new JALROTIA_JSONObject( JALROTIA_JSONObject.Type.OBJECT );
		jsonobj.AddField( "giver", GameManager.Instance.PlayerId );
		// The receiver is the owner of the level being visited.
		jsonobj.AddField( "receiver", GameManager.Instance.CurrentLevel.PlayerId );

		// Tell the backend we gave a gift
		string url = "/gift_given_special_event/" + GameManager.Instance.PlayerId;
		Hashtable urlArguments = new Hashtable();
		urlArguments.Add( "data", jsonobj.Print( false ) );

		NetworkManager.Instance.Request( new UrlRequest( url, urlArguments, null, false, 0 ) );

		CloseWindow();
	}

	/// <summary>
	/// Resets the input label and input value.
	/// </summary>
	public void ResetClicked() {
		messageInput.label.text = string.Empty;
		messageInput.value = string.Empty;
	}

	/// <summary>
	/// The close button was clicked. Hides the placement helpers, destroys the
	/// building and closes the window.
	/// </summary>
	public void CloseClicked() {
		BuildingManager.Instance.ShowPlacementGrid( false );
		BuildingManager.Instance.ShowSpawnZones( false );

		// Closing without sending removes the unplaced gift building.
		BuildingManager.Instance.DestroyBuilding( parentBuilding );

		CloseWindow();
	}

	private void CloseWindow() {
		GUIManager.Instance.HideCurrentInGamePanel();
		BuildingManager.Instance.activeBuilding = null;
	}

	#endregion
}
