/*
 * Attack button for the currently visited level. On enable it takes the target player id and name
 * from the current level. On click it checks that attacks are enabled, the battle deck is not
 * empty and the target is a valid object id, then posts a begin-attack request. ClickEnabled
 * blocks repeat clicks until the server answers: a result of 1 starts the battle sequence, and any
 * other result shows a localized error and re-enables the button after one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeginAttack : MonoBehaviour {
	public string target = "";
	public string playerName = "";
	
	public bool ClickEnabled = true;
	
	void OnEnable()
	{
		// Enabling the object always clears an earlier click block.
		ReEnableAttackButton();
		
		if(GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
		{
			target = GameManager.Instance.CurrentLevel.PlayerId;
			playerName = GameManager.Instance.CurrentLevel.PlayerName;
		}
	}
	
	void OnClick()
	{
		if(!ClickEnabled) return;
		// Clicks are ignored while a building is being moved.
		if(BuildingManager.Instance.IsBuildingBeingMoved()) return;
		
		string errorMessage = string.Empty;
		
		if(!NetworkManager.AttacksEnabled){
			errorMessage = Language.Get("ERROR_DISABLED", "Errors");
			GUIManager.Instance.ShowImportantMessage(errorMessage, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		
		if(CardManager.BattleDeck.Count <= 0)
		{
			errorMessage = Language.Get("ERROR_NEED_UNITS", "Errors");
			if(errorMessage.Length > 0){
				GUIManager.Instance.ShowImportantMessage(errorMessage, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			}
			return;
		}
		
		if(!NetworkManager.IsObjectId(target))
		{
			Debug.LogError(name+": Target '"+target+"' is not valid object id!");
			return;
		}
		
		// Disabled before sending, so repeated taps send only one request; only a result other
		// than 1 turns it back on.
		ClickEnabled = false;
		
		JALROTIA_JSONObject request = new JALROTIA_JSONObject (JALROTIA_JSONObject.Type.OBJECT);
	    request.AddField("target", target);
	    // The key is the MD5 of the player id, the text vs and the target id; the three hash
	    // fields carry UnitManager's stat data hashes.
	    request.AddField("key", ToolKit.Md5Sum(GameManager.Instance.PlayerId+"vs"+target));
        request.AddField("udh", UnitManager.unitStatsDataHash);
        request.AddField("cdh", UnitManager.consumableStatsDataHash);
        request.AddField("uudh", UnitManager.unitUpgradeDataHash);
		
		Debug.Log(request.Print(false));
		
		GameManager.Instance.regift = false;
		
		NetworkManager.Instance.Request(
			new UrlRequest("/beginattack/"+GameManager.Instance.PlayerId, new Hashtable{{"data", request.Print(false)}}, OnBeginAttackReceived)
		);
	}
	
	void OnBeginAttackReceived(string data)
	{
		// Destroyed Unity objects compare equal to null, so a reply that arrives after the button
		// is gone is dropped.
		if(this == null) return;
		
		if(string.IsNullOrEmpty(data)){ return; }
		
		JALROTIA_JSONObject dataObj = new JALROTIA_JSONObject(data);
		
		// A missing result field counts as 0, which falls through to the default error.
		int _result = !dataObj.HasField("result") ? 0 : (int)dataObj["result"].n;
		
		if (_result == 1)
		{
			StartAttack();
		}
		else
		{			
			string error = "";
			
			switch (_result)
			{
			case -1: // Needs lighthouse
				error = Language.Get("ERROR_NEEDS_LIGHTHOUSE", "Errors");
				break;
				
			case -2:
				error = Language.Get("ERROR_ENEMY_NEEDS_LIGHTHOUSE", "Errors");
				break;
				
			case -3:
				error = Language.Get("IMMUNITY_ERROR", "Errors");
				break;
				
			case -4:
				error = Language.Get("ONLINE_ERROR", "Errors");
				break;
                
            // Unlisted codes show the same message as -3.
            default:
				error = Language.Get("IMMUNITY_ERROR", "Errors");
				break;
			}
			
			GUIManager.Instance.ShowImportantMessage(error, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			Invoke("ReEnableAttackButton", 1f);
			
		}
	}
	
	void ReEnableAttackButton()
	{
		ClickEnabled = true;
	}
	
	void StartAttack()
	{
		StartCoroutine(ShowNiceGraphics());
	}
	
	IEnumerator ShowNiceGraphics()
    {
        HUDPanel hud = HUDPanel.instance;
        if (hud)
        {
            hud.HidePrebattle();
        }

        AudioManager.sharedInstance.PlaySound("SFX/begin_battle", false);
        
        // Hides the prebattle UI and plays the sound, then waits for the end of the frame. After
        // that it drops the shield, marks the level as an enemy stronghold, shows the battle HUD,
        // starts the raid and the replay timer, and raises the visit-to-attack event if it has
        // subscribers.
        yield return new WaitForEndOfFrame();
		
		GameManager.Instance.DisableShield();

        if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
        {
            GameManager.Instance.CurrentLevel.LevelType = LevelType.ENEMY_STRONGHOLD;
        }

        GUIManager.Instance.ShowBattleHud();
		
		RaidManager.Instance.StartColonyRaid();
		ReplayManager.Instance.StartEventTimer();

        if (GameManager.onChangedFromVisitToAttack != null)
        {
            GameManager.onChangedFromVisitToAttack();
        }
    }

}
