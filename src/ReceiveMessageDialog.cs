using UnityEngine;

/// <summary>
/// This class manages the dialog for the valentine's gifts.
/// </summary>
public class ReceiveMessageDialog : MonoBehaviour {
	#region Members

	// The window label
	public UILabel titleLabel;

	// The message text label
	public UILabel textLabel;

	// The stronghold loader
	public LoadFriendStronghold loadFriend;

	// The parent building
	Building parentBuilding = null;

	#endregion

	#region Methods

	/// <summary>
	/// Initializes the dialog with an author name, stronghold avatar, and the message.
	/// </summary>
	/// <param name="parent"></param>
	public void Init( Building parent ) {
		parentBuilding = parent;

		titleLabel.text = Language.Get( "VALENTINE_GIFT_FROM", "Events" ).Replace( "{X}", parentBuilding.Data.messageAuthorName );

		textLabel.text = parentBuilding.Data.messageText;
		loadFriend.SetData( parentBuilding.Data.messageAuthor, parentBuilding.Data.messageAuthorName, false );
		// Clicking the author's avatar acts like OK and starts a re-gift.
		UIEventListener.Get( loadFriend.gameObject ).onClick += this.OKClicked;
	}

	/// <summary>
	/// Called when OK is clicked. Sets the re-gift flag to true.
	/// </summary>
	public void OKClicked( GameObject go ) {
		GameManager.Instance.regift = true;
		CloseWindow();
	}

	/// <summary>
	/// Closes the window. Removes the gift from the building. Calls parent close
	/// function.
	/// </summary>
	public void CloseWindow() {
		GUIManager.Instance.HideCurrentInGamePanel();

		// The gift building is removed through BuildingManager only on the player's own home base;
		// elsewhere only its game object is destroyed.
		if ( parentBuilding != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD ) {
			BuildingManager.Instance.DestroyBuilding( parentBuilding );
		} else {
			Debug.LogWarning( name + ": RemoveGift() failed" );
			if ( parentBuilding != null ) {
				Destroy( parentBuilding.gameObject );
			}
		}
	}

	#endregion
}
