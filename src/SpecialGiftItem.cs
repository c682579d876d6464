/*
 * An item that lets the player place one gift building in a friend's stronghold while an event
 * runs. OnEnable hides the sprite and asks for a game parameter; DatabaseValueLoaded either hides
 * the item or shows the sprite and asks whether a gift can still be sent; OnGiftResponse stores
 * that answer in m_Amount and enables the item only when it is 1. OnActivate subscribes Action to
 * touch presses and shows the spawn zones. The next press places the gift at the hit point and
 * spends the item, and OnDisable cancels any pending gift query through requestId.
 */
using UnityEngine;
using System;

public class SpecialGiftItem : Item
{
	public UILabel m_GiftHelpLabel;

	
	/// <summary>
	/// -1 means no gift query is pending; it is set when the query is sent and reset when the
	/// answer arrives or the item is disabled.
	/// </summary>
	private int requestId = -1;
	
	protected override void Awake()
	{
		if ( m_GiftHelpLabel ) {
			m_GiftHelpLabel.text = Language.Get("TREASURE_CHEST_HELP", "Text");
			m_GiftHelpLabel.enabled = false;
		}
		
		// Starting at 0 makes the item count as already sent until OnGiftResponse or ResetAmount
		// sets it to 1.
		m_Amount = 0;
		
		base.Awake();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();
		
		NGUITools.SetActive( m_Sprite.gameObject, false );
		NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_STPATRICK_RUNNING",
                                                                  delegate(string data) { DatabaseValueLoaded(data); },
                                                                  true)); //don't destroy
	}

    private void DatabaseValueLoaded(String data)
    {
        // If the "value" field is missing, the whole item is deactivated and the event flag is
        // left unchanged.
        JALROTIA_JSONObject response = new JALROTIA_JSONObject(data, -2, false, false);

        if (response.HasField("value") == false)
        {
            // Database value missing
			NGUITools.SetActive(gameObject, false);
            return;

        }

        // The flag is stored on the GameManager before branching, so it is set even when this item
        // then hides itself.
        DeltaDNA.Singleton<GameManager>.Instance.isEventRunning = response["value"].b;
		
		if ( response["value"].b ) {
			// With no current level nothing changes, and the sprite stays hidden from OnEnable.
			if ( DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null ) {
				if ( DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD &&
					DeltaDNA.Singleton<GameManager>.Instance.currentEvent == eEventType.VALENTINE ) {
					// Show gift buttton
					NGUITools.SetActive( m_Sprite.gameObject, true );
					// Friend's stronghold. Query cangift rest api
					string url = string.Format("/cangiftToFriendOrGang/{0}?recipient={1}", DeltaDNA.Singleton<GameManager>.Instance.PlayerId, DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId);
					// The id is kept so that OnDisable can cancel the query if the item is
					// disabled before the answer arrives.
					requestId = NetworkManager.Instance.Request(new UrlRequest(url, null, delegate(string giftData) { OnGiftResponse(giftData); }, false, 0));
					
				} else {
					NGUITools.SetActive( gameObject, false );
				}
				
			}
		} else {
			// No event running
			NGUITools.SetActive( gameObject, false );
		}
        
    }
	
	public void ResetAmount()
	{
		m_Amount = 1;
		SetEnabled(true,false);
	}
	
	void OnGiftResponse(string data) {
		requestId = -1;
		Debug.Log(gameObject.name + ".OnGiftResponse() " + data);
		JALROTIA_JSONObject j = new JALROTIA_JSONObject(data, -2, false, false);
		if ( j && j.HasField("available") ) {
			Debug.Log(name + ".OnGiftResponse() available: " + j["available"]);
			// The "available" field is copied into m_Amount, and only exactly 1 enables the item,
			// so 0 or 2 both leave it disabled; if the field is absent, neither m_Amount nor the
			// enabled state changes.
			j.GetField(ref m_Amount, "available");
			if ( m_Amount == 1 ) {
				SetEnabled(true,false);
			} else {
				SetEnabled(false, false);
			}
		}
	}
	
	public override void OnActivate()
	{
		Debug.Log(name + ".OnActivate()");
		if ( m_Amount <= 0 ) {
			string msg = string.Empty;
			// 0 shows the already-sent text and any negative value, such as -1, shows the disable
			// text; in both cases nothing is registered.
			if ( m_Amount == 0 )
				msg = Language.Get("VALENTINE_ALREADY_SENT", "Events");
			else
				msg = Language.Get("VALENTINE_DISABLE_MESSAGE", "Events");
			GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		
		if ( TouchManager.Instance != null ) {		
			Debug.Log(this + " Activated");
			// The IsActive check keeps Action from being subscribed twice.
			if ( !IsActive ) {
				RegisterEvents();
			}
		}
		
		
		base.OnActivate();
	}
	
	public void OnDisable()
	{
	
		if ( IsActive ) {
			UnRegisterEvents();
		}
		
		if ( requestId != -1 ) {
			NetworkManager.Instance.CancelRequest(requestId);
		}
		requestId = -1;
	}
	
	/// <summary>
	/// IsActive mirrors whether Action is subscribed, so RegisterEvents and UnRegisterEvents must
	/// stay paired.
	/// </summary>
	private void RegisterEvents() {
		IsActive = true;
		TouchManager.onPress += Action;
		BuildingManager.Instance.ShowSpawnZones( true );
		if ( m_GiftHelpLabel ) {
			m_GiftHelpLabel.enabled = true;
		}
	}
	
	
	private void UnRegisterEvents()
	{
		IsActive = false;
		TouchManager.onPress -= Action;
		BuildingManager.Instance.ShowSpawnZones( false );
		if ( m_GiftHelpLabel ) {
			m_GiftHelpLabel.enabled = false;
		}
	}
	
	private void Action(GameObject obj)
	{
		// Unregister
		UnRegisterEvents();
		if ( m_Amount <= 0 ) {
			return;
		}
		Vector3 hit = TouchManager.Instance.HitPoint;
        Vector3 pos = hit;
        Quaternion quaternion = Quaternion.identity;
        Vector3 scale = Vector3.one;
		
		GameObject go = BuildingManager.Instance.RequestBuilding(
			eBuildingType.SPECIAL_GIFT,
			ref pos, 
			ref quaternion,
			ref scale);
		if ( go != null ) {
			BuildingSpecialGift gift = go.GetComponent<BuildingSpecialGift>();
			if ( gift != null ) {
				gift.m_Item = this;
			
				gift.Data.messageAuthorName = DeltaDNA.Singleton<GameManager>.Instance.PlayerName;
				gift.Data.messageAuthor = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
				
				gift.StartMove();
			}
		}
		// The item is spent and disabled whether or not a building was created.
		m_Amount = 0;
		SetSelected(false);
		SetEnabled(false,false); // set the item disabled
	}
	
	/// <summary>
	/// Returns true only when an entry in the "results" array has an "_id" equal to the current
	/// level's player id; returns false for a null object or when there is no current level.
	/// </summary>
	bool IsOnList(JALROTIA_JSONObject j) {
		if ( j==null ) {
			return false;
		}
		if ( DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel == null ) {
			return false;
		}
		string playerId = DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId;
		if ( j.HasField("results") && j["results"].isContainer ) {
			foreach(JALROTIA_JSONObject item in j["results"].list ) {
				
				if ( item["_id"] != null && item["_id"].str == playerId )
					return true;
			}
		}
		return false;
	}
}
