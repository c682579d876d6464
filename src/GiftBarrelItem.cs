/*
 * Provides a once-available gift item shown in a friend's stronghold. It starts with no amount and
 * disabled. On enable in a friend stronghold level, it asks the server whether the player can gift
 * to that level's owner. A reply of "1" gives it an amount of 1 and enables it. Activating it with
 * an amount opens the send-gift dialog, and a coroutine hooks DiscardAmount to the dialog's
 * gift-sent event. DiscardAmount uses up the amount, disables the item and unhooks itself.
 * requestId holds the pending request, with -1 meaning none, so OnDisable can cancel it.
 */
using System.Collections;
using UnityEngine;

public class GiftBarrelItem : Item
{
	int requestId = -1;
	
	protected override void Awake() 
	{
		
		// The amount is zeroed before base.Awake runs, so the item starts with nothing to give.
		m_Amount = 0;
		base.Awake();
		
	}
	
	protected override void OnEnable()
	{
		// Every enable starts disabled; only a positive server reply turns the item on.
		IsActive = false;
		SetEnabled(false, false);
		
		if(DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null && DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
		{
			// The query names the local player in the path and the stronghold owner as the
			// recipient.
			string endpoint = string.Format("/cangift/{0}?recipient={1}", DeltaDNA.Singleton<GameManager>.Instance.PlayerId, DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId);
			requestId = NetworkManager.Instance.Request(new UrlRequest(endpoint, null, OnGiftResponse, false));
		}
	}
	
	[System.Reflection.ObfuscationAttribute(Feature="renaming")] //Prevent renaming of public method since it's used in prefab
	public override void OnPress(bool isDown)
	{
		base.OnPress(isDown);
		
		if(m_Amount <= 0)
		{
			SetSelected(false);
		}
	}
	
	void DiscardAmount(string obj)
	{
		m_Amount = 0;
		// Marking it active means a later OnActivate will not open another gift dialog.
		IsActive = true;
		SetEnabled(false, false);
		
		SendGiftDialog dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();
		if(dialog)
		{
			// Unhooking keeps a later gift from this dialog from running the handler again.
			dialog.OnGiftSent -= DiscardAmount;
		}
	}
	
	public void ResetAmount()
	{
		m_Amount = 1;
		SetEnabled(true, false);
	}
	
	void OnGiftResponse(string data)
	{
		// The reply can arrive after this object was destroyed; Unity's null check catches that.
		if(this == null) return;
		
		requestId = -1;
		
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		
		if(json && json.HasField("available"))
		{
			Debug.Log(name+".OnGiftResponse() available: "+json["available"]);
			// Only the exact string "1" enables the item; any other value leaves it disabled.
			if(json["available"].str == "1")
			{
				m_Amount = 1;
				SetEnabled(true, false);
			}
		}
	}
	
	public override void OnActivate()
	{
		Debug.Log(name+".OnActivate()");
		
		if (m_Amount <= 0)
		{
			// With nothing to give, the player sees the one-per-day message and base.OnActivate is
			// skipped.
			string message = Language.Get("TREASURE_CHEST_ONE_PER_DAY", "Text");
			GUIManager.Instance.ShowImportantMessage(message , ShowMeHowManager.ShowMeHow.NONE , eBuildingType.NONE);
			return;
		}

                    
		
		if(TouchManager.Instance != null)
		{
			Debug.Log(this+" Activated");
			
			if(!IsActive)
			{
				GUIManager.Instance.ShowSendGiftDialog( DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId );
				StartCoroutine(AttachDiscardAmountToDialog());
				SetSelected(false);
			}
		}
		
		base.OnActivate();
		PirateEventCreator.HowPlayerEndedHere = PirateEventCreator.VisitSource.Unknown;
	}
	
	IEnumerator AttachDiscardAmountToDialog()
	{
		SendGiftDialog dialog = null;
		// The dialog is looked up once per frame until it exists, and only then is the handler
		// attached.
		do
		{
			dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();
			if(!dialog)
			{
				yield return null;
			}
		} while(!dialog);
		
		dialog.OnGiftSent += DiscardAmount;
	}
	
	public void OnDisable()
	{
		SendGiftDialog dialog = GUIManager.Instance.GetComponentInChildren<SendGiftDialog>();
		if(dialog)
		{
			dialog.OnGiftSent -= DiscardAmount;
		}
		
		IsActive = false;
		
		// cancel a gift request that is still pending
		if(requestId != -1 && NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelRequest(requestId);
		}
		
		// Reset so the next enable starts with no request on record.
		requestId = -1;
	}
}
