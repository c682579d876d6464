/*
 * Shows one top-list row for a player. Setting PlayerId requests that player's info, and the reply
 * decides whether the attack controls are shown: only for a player of another faction, and only
 * when the age check passes. InitAttackButton reads the stored id, so it should come after
 * PlayerId is set; it wires or disables the attack button and marks ranks 1 to 3 with a star and
 * header background. InitFace loads a Facebook profile picture, and the More button opens the
 * player's profile.
 */
using UnityEngine;
using SimpleJSON;
using Prime31;

public class TopListItem : MonoBehaviour {
	private string playerId;
	public string PlayerId {
		get
		{
			return playerId;
		}
		set
		{
			playerId = value;
			// Each assignment sends a new request; OnPlayerReceived handles the reply.
			NetworkManager.Instance.SecureRequest(new GetPlayerInfoRequest(playerId, true, OnPlayerReceived));
		}
	}

	public GameObject extraStuff;
	public TopLists parentPanel;
	public GameObject MoreButton;
	public GameObject AttackButtonParent;
	public GameObject AttackButton;
	public UITexture faceTexture;
    public UISprite top3Icon;
    public UILabel ClanNameLabel;
    public UILabel ClanNotorietyLabel;
    public UILabel ClanPositionLabel;
	public UISprite ClanIcon;
	public UISprite ClanEdge;
	public UISprite ClanSymbol;
    public GameObject BGGrey;
    public GameObject BGMe;
    public UISprite ranking1;
    public UISprite ranking2;
    public UISprite ranking3;
    public UISprite buttonBackground;
	public UISprite flagImg;
	public UIWidget flagOverlay;

	private void Awake()
	{
		UIEventListener.Get(MoreButton).onClick += OnMoreClicked;
	}

	private void OnEnable()
	{
		// Hides the face on each enable, so a picture appears only after InitFace receives one.
		if (faceTexture != null && faceTexture.cachedGameObject != null)
		{
			NGUITools.SetActive(faceTexture.cachedGameObject, false);
		}
	}
	private void OnDestroy()
	{
		if (MoreButton) 
		{
			UIEventListener.Get(MoreButton).onClick -= OnMoreClicked;
		}
	}

	private void OnMoreClicked(GameObject go)
	{
		if (GUIManager.Instance)
		{
			GUIManager.Instance.ShowProfile(playerId, PanelContainer.ContainerID.PLAYERPROFILE);
		}
	}
	
	internal void InitAttackButton(string name, int rank)
	{		
		// For another player, the attack button is set up to visit that player's stronghold from
		// the top list; for the current player it is only disabled.
		if( ! DeltaDNA.Singleton<GameManager>.Instance.IsCurrentPlayer(playerId) )
		{
			LoadFriendStronghold loader = AttackButton.GetComponent<LoadFriendStronghold>();
			if(loader)
			{
				loader.SetData(playerId, name, false);
				loader.SetSource(PirateEventCreator.VisitSource.Toplist);
			}

			UIButton button = AttackButton.GetComponent<UIButton>();
			if(button)
			{
				button.isEnabled = true;
			}
		}
		else
		{
			UIButton enemySigns = AttackButton.GetComponent<UIButton>();
			if(enemySigns)
			{
				enemySigns.isEnabled = false;
			}
		}

		if (top3Icon != null)
		{
			switch (rank)
			{
			case 1:
				top3Icon.spriteName = "TL_Star";
				top3Icon.enabled = true;
                BGGrey.GetComponent<UISprite>().spriteName = "TL_123_Header_BG_9Slice";
                buttonBackground.spriteName = "TL_123_Header_BG_9Slice";
													
				break;
			case 2:
                top3Icon.spriteName = "TL_Star";
				top3Icon.enabled = true;
                BGGrey.GetComponent<UISprite>().spriteName = "TL_123_Header_BG_9Slice";
                buttonBackground.spriteName = "TL_123_Header_BG_9Slice";
				break;
			case 3:
                top3Icon.spriteName = "TL_Star";
				top3Icon.enabled = true;
                BGGrey.GetComponent<UISprite>().spriteName = "TL_123_Header_BG_9Slice";
                buttonBackground.spriteName = "TL_123_Header_BG_9Slice";
				break;
			// Other ranks only hide the star; the background sprites keep whatever they were last
			// set to.
			default:
				top3Icon.enabled = false;
				break;
			}	
		}
	}

	internal void SetInfoButtonVisibility(bool visible)
	{
		NGUITools.SetActive(MoreButton, visible);
	}

	internal void InitFace(string facebookId)
	{
		if (string.IsNullOrEmpty(facebookId))
			return;

		if (!FacebookCombo.isSessionValid())
		{
			return;
		}

		if (faceTexture == null || faceTexture.cachedGameObject == null)
		{
			return;
		}

		// Ids that are not numbers go through LZFDecompress before the fetch.
		if (!facebookId.IsNumber())
			facebookId = NetworkManager.LZFDecompress(facebookId);

		// The face stays hidden until the fetch returns a non-null texture.
		NGUITools.SetActive(faceTexture.cachedGameObject, false);

		Facebook.instance.fetchProfileImageForUserId(facebookId, delegate(Texture2D pictureTexture)
		{
		    if (pictureTexture != null)
			{
				faceTexture.mainTexture = pictureTexture;
				NGUITools.SetActive(faceTexture.cachedGameObject, true);
			}
		});
	}

	private void OnPlayerReceived(string data)
	{
		// Unity reports a destroyed component as null, so a reply that arrives after this row is
		// destroyed is ignored.
		if (this == null)
		{
			return;
		}
		
		JALROTIA_JSONObject node = new JALROTIA_JSONObject(data, -2, false, false);

		string faction = node.GetString("faction", string.Empty);
		AttackButtonParent.SetActive(faction != DeltaDNA.Singleton<GameManager>.Instance.Faction.ToString() && GameDataManager.Instance.IsValidAge());
	}
}
