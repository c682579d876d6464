/*
 * Shows the attacks made against the player, one row per attack, with loot, attacker name and
 * level, survivors, result percentage, notoriety change and stars. Start finds the grid, requests
 * the attack list and hides the HUD buttons; OnAttacksReceived parses the reply, and Init builds
 * rows from the BattleLogItem prefab. For each attack with an _id, Init sends a replay-id request
 * and stores the row's hidden replay button under the returned request id. OnReplayIdReceived uses
 * the last completed request id to find and reveal that button. OnDestroy cancels the list request
 * and any replay requests still pending, then shows the HUD buttons again.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleLog : MonoBehaviour
{
	private GameObject grid = null;
	private UIGrid uiGrid = null;
	/// <summary>
	/// Maps each pending replay-id request id to the replay button it will reveal; an entry is
	/// removed when a usable reply for it arrives.
	/// </summary>
	private Dictionary<int,GameObject> m_ReplayButtonDict = new Dictionary<int, GameObject>();
	/// <summary>
	/// Id of the attack-list request, or -1 once its reply has been handled.
	/// </summary>
	private int m_ReqID = -1;
	private void    Start()
	{
        Transform trans = transform.FindChild("List/Grid");
        if (null != trans)
            grid = trans.gameObject;

		// Without the List/Grid child no request is sent and the HUD buttons stay visible.
		if(grid == null)
		{
			Debug.LogWarning("Error initializing grid!");
			return;
		}
		
		uiGrid = grid.GetComponentInChildren(typeof(UIGrid)) as UIGrid;
		
		string request = "/attack/" + GameManager.Instance.PlayerId + "/all";
		m_ReqID = NetworkManager.Instance.Request(new UrlRequest(request, null, OnAttacksReceived));
        HUDElement.HideAllHudButtons();
	}

	private void    OnDestroy()
	{
		if(null == NetworkManager.Instance)
			return;

		NetworkManager.Instance.CancelRequest(m_ReqID);

		// Cancel any active replay requests
		foreach(KeyValuePair<int,GameObject> pair in m_ReplayButtonDict)
		{
			NetworkManager.Instance.CancelRequest(pair.Key);
		}

        HUDElement.ShowAllHudButtons();
	}

	private void    OnAttacksReceived(string _data)
	{
		// The list request has completed, so its id is cleared before the reply is parsed.
		m_ReqID = -1;

		JALROTIA_JSONObject obj = new JALROTIA_JSONObject(_data);
        JALROTIA_JSONObject attacks = obj.GetField("attacks");
        // A missing or non-container attacks field leaves the log empty.
        if (null == attacks)
            return;
        if (!attacks.isContainer)
            return;

        Init(ref attacks.list);
	}

    #region - INITIALIZATION -
    internal void   Init(ref List<JALROTIA_JSONObject> attacks)
    {
        if (null == attacks)
            return;

		int length = attacks.Count;
        Transform trans = null;
		
		// Clear existing replay request dict
		m_ReplayButtonDict.Clear();
		
        for (int index = 0; index < length; ++index)
        {
            JALROTIA_JSONObject attack = attacks[index];

            GameObject	logi = GameObject.Instantiate(Resources.Load("GUI/Buttons/BattleLogItem")) as GameObject;
			if(logi != null)	
            {
                //grab the replay button
                trans = logi.transform.FindChild("ReplayButton");
                GameObject replayButton = (null == trans) ? null : trans.gameObject;
				if(null != replayButton)
                {
					// Rows without an _id never send a replay request, so their replay button
					// stays hidden.
					if(attack.HasField("_id"))
					{
						int replayId = NetworkManager.Instance.Request(new UrlRequest("/replayid/" + attack["_id"].str, null, OnReplayIdReceived, false));
						// The request id returned by Request is the key that OnReplayIdReceived
						// later matches against.
						m_ReplayButtonDict.Add(replayId,replayButton);
					}

					// The button starts hidden and is shown only after a non-empty replay id comes
					// back for it.
					NGUITools.SetActive(replayButton,false);
                }

				logi.transform.parent 			= grid.transform;
				logi.transform.localPosition 	= Vector3.zero;
				logi.transform.localScale 		= Vector3.one;
	
				SetLabel(logi.transform,"Loot/GoldAmount",	GetInt(attack,"gold"));
				SetLabel(logi.transform,"Loot/RumAmount",	GetInt(attack,"rum"));
				// The UI_LVL text has its {X} replaced by the attacker level, so level 7 fills in
				// 7.
				SetLabel(logi.transform,"Level", Language.Get("UI_LVL", Language.Sections.Text).Replace("{X}", GetInt(attack, "attackerlevel").ToString()));
				SetLabel(logi.transform,"Name",				GetString(attack,"attackername"));
				
				//---GET SURVIVORS---
				trans = logi.transform.FindChild("Survivors/Grid");
				// Attacks with a units list show each survivor's type and count; attacks without
				// one show a fixed placeholder set.
				UIGrid survivorGrid = trans.GetComponent<UIGrid>();
                if (attack.HasField("units"))
                    ShowUnits(survivorGrid, ref attack["units"].list);
				else
                    HideUnits(survivorGrid);

				//Attack Btn
				trans = logi.transform.FindChild("AttackButton");
				if(trans.gameObject)
				{
					LoadFriendStronghold 	loadNpc = trans.gameObject.GetComponent<LoadFriendStronghold>();
					if(loadNpc != null)
					{
						string opponentPlayerId = GetString(attack,"attacker");
						loadNpc.SetData(opponentPlayerId, GetString(attack,"attackername"), false);
						loadNpc.SetSource(PirateEventCreator.VisitSource.BattleLog);
						
						// This is for debugging only, to see if this ever happens
						if(!NetworkManager.IsObjectId(opponentPlayerId))
						{
							Debug.LogError(name + ": playerId '" + opponentPlayerId + "' is not valid object id!");
							// The component sits on the AttackButton object itself, so an invalid
							// id removes the whole button.
							Destroy(loadNpc.gameObject);
						}
					}
				}

				trans = logi.transform.FindChild("ProfileButton");
				if(trans.gameObject)
				{
					ShowPlayerProfile showProfile = trans.gameObject.GetComponent<ShowPlayerProfile>();
					if(showProfile != null)
                    {
                        showProfile.playerId = GetString(attack, "attacker");
                        
						// This is for debugging only, to see if this ever happens
						if(!NetworkManager.IsObjectId(showProfile.playerId))
						{
							Debug.LogError(name + ": playerId '" + showProfile.playerId + "' is not valid object id!");
							Destroy(showProfile.gameObject);
						}
                    }
				}

                //Get the raid results, but just the basics (no survivors)
                int resultPercent = GetInt(attack, "percent");
                SetLabel(logi.transform, "Result/Percentage", resultPercent + "%");

                // The stored notoriety is negated for display: 12 shows as -12 in red, and -5
                // shows as 5 in green; zero is green.
                int resultNotoriety = GetInt(attack, "notoriety") * -1;

                int resultStars = GetInt(attack,"stars");
                // Any star counts as a successful attack; it picks the UI_YOU_LOST text, while
                // zero stars pick UI_YOU_WON.
                bool hasStars = resultStars >= 1;

                //Set the Notoriety Gain
                trans = logi.transform.FindChild("Result/Notoriety");
                if(trans)
                {
                    UILabel notorietyLabel = trans.GetComponent<UILabel>();
                    if(notorietyLabel)
                    {
                        notorietyLabel.text = resultNotoriety.ToString();
                        notorietyLabel.color = (resultNotoriety < 0) ? Color.red : Color.green;
                    }
                }

                trans = logi.transform.FindChild("BG");
                if(trans && trans.gameObject)
                {
                    // Only even-indexed rows show their BG, which gives alternating row
                    // backgrounds.
                    NGUITools.SetActive(trans.gameObject,(index % 2 == 0));
                }

                SetLabel(logi.transform,"ResultText",!hasStars ? Language.Get("UI_YOU_WON", Language.Sections.Text) : Language.Get("UI_YOU_LOST", Language.Sections.Text));
				
                //Stars
                trans = logi.transform.FindChild("Result/Stars/One");
                // Stars are lit cumulatively, so two stars show One and Two and hide Three.
                if (trans.gameObject)
                {
                    NGUITools.SetActive(trans.gameObject, (resultStars >= 1));
                }
                trans = logi.transform.FindChild("Result/Stars/Two");
                if (trans.gameObject)
                {
                    NGUITools.SetActive(trans.gameObject, (resultStars >= 2));
                }
                trans = logi.transform.FindChild("Result/Stars/Three");
                if (trans.gameObject)
                {
                    NGUITools.SetActive(trans.gameObject, (resultStars >= 3));
                }
            }
		}
		// Repositioning is requested once, after all rows have been parented to the grid.
		uiGrid.repositionNow = true;
    }
    #endregion

    #region - UNITS -

    /// <summary>
    /// Fills the survivor grid with ten placeholder entries: the current leader plus nine fixed
    /// unit types, each showing "??" and a grayed image.
    /// </summary>
    private void HideUnits(UIGrid unitGrid)
    {
        UnitTypes[] units = new UnitTypes[]
        {
            LeaderManager.Instance.Leader,
            UnitTypes.SCALLYWAG,
            UnitTypes.SCOUNDRELL,
            UnitTypes.CLUBBER,
            UnitTypes.CRAZY_CANNONEER,
            UnitTypes.CANNON_UNIT,
            UnitTypes.ZEPPELIN,
            UnitTypes.SAPPER,
            UnitTypes.FIRST_MAID,
            UnitTypes.CALICO_KONG,
        };
        
        GameObject survivor = null;
        UnityEngine.Object obj = Resources.Load("GUI/Panels/RaidSurvivor");
        if (obj && unitGrid)
        {
            foreach (UnitTypes unit in units)
            {
                survivor = Instantiate(obj, unitGrid.transform.position, Quaternion.identity) as GameObject;
                survivor.transform.parent = unitGrid.transform;
                survivor.transform.localPosition = Vector3.zero;
                survivor.transform.localScale = Vector3.one;
                
                RaidSurvivorUnit raSurUnit = survivor.GetComponent<RaidSurvivorUnit>();
                if (null == raSurUnit)
                    continue;
                
                if (raSurUnit.unitCurCount != null)
                    raSurUnit.unitCurCount.text = "??";

                //Set the rarity color
                raSurUnit.SetRarity(CardManager.UnitTypeToCardName(unit));

                if (raSurUnit.unitImg != null)
                {
                    raSurUnit.unitImg.spriteName = UnitManager.Instance.GetRoundUnitSprite(unit);
                    raSurUnit.unitImg.color = Color.gray;
                }
            }
        }
    }
    /// <summary>
    /// Adds one survivor entry per list item that has both a type and a count, showing the count as
    /// both current and maximum and hiding the level label.
    /// </summary>
    private void    ShowUnits(UIGrid unitGrid, ref List<JALROTIA_JSONObject> list)
	{
        foreach(JALROTIA_JSONObject survivor in list)
        {
            if (!survivor.HasField("type") || !survivor.HasField("count"))
                continue;

            // Enum.Parse throws on a type name that is not in UnitTypes; such entries are skipped.
            UnitTypes type;
            try
            {
                type = (UnitTypes)System.Enum.Parse(typeof(UnitTypes),survivor["type"].str);
            }
            catch (System.ArgumentException)
            {
                continue;
            }
            // The count is truncated from the JSON number, so 3.9 becomes 3.
            int       count = (int)survivor["count"].n;
            GameObject survivorUnit = null;
            UnityEngine.Object obj = Resources.Load("GUI/Panels/RaidSurvivor");
            if (obj && unitGrid)
            {
                survivorUnit = Instantiate(obj, unitGrid.transform.position, Quaternion.identity) as GameObject;
                survivorUnit.transform.parent = unitGrid.transform;
                survivorUnit.transform.localPosition = Vector3.zero;
                survivorUnit.transform.localScale = Vector3.one;
                
                RaidSurvivorUnit raSurUnit = survivorUnit.GetComponent<RaidSurvivorUnit>();
                if (null == raSurUnit)
                    continue;

                if (raSurUnit.unitLevel != null)
                    raSurUnit.unitLevel.gameObject.SetActive(false);

                if (raSurUnit.unitMaxCount != null)
                    raSurUnit.unitMaxCount.text = count.ToString();

                if (raSurUnit.unitCurCount != null)
                    raSurUnit.unitCurCount.text = count.ToString();
                
                if (raSurUnit.unitImg != null)
                {
                    raSurUnit.unitImg.spriteName = UnitManager.Instance.GetRoundUnitSprite(type);
                }
            }
        }
	}
    #endregion

	/// <summary>
	/// Relies on LastCompletedRequestID naming the request this reply belongs to. A reply with no
	/// replayId or an empty one leaves the button hidden and its entry in the dictionary, so
	/// OnDestroy still cancels that request.
	/// </summary>
	private void	OnReplayIdReceived(string _data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(_data);
		
		if(json.HasField("replayId") && !string.IsNullOrEmpty(json["replayId"].str))
		{
			int reqId = NetworkManager.Instance.LastCompletedRequestID;
			Debug.Log(name + ".OnReplayIdReceived() request " + reqId + " replay " + json["replayId"].str);
			
			GameObject	replayButton = m_ReplayButtonDict.ContainsKey(reqId) ? m_ReplayButtonDict[reqId] : null;
			if(null != replayButton)
			{
				// Removing the entry first means a later reply carrying the same id finds nothing.
				m_ReplayButtonDict.Remove(reqId);
				
				LoadReplay	loadReplay = replayButton.GetComponent<LoadReplay>();
				if(null != loadReplay)
				{
					NGUITools.SetActive(replayButton,true);
					
					replayButton.transform.parent.GetComponent<Collider>().enabled = false;
					replayButton.transform.parent.GetComponent<Collider>().enabled = true;

					loadReplay.ReplayId = json["replayId"].str;
				}
			}
		}
	}
	
	/// <summary>
	/// A missing key yields an empty string.
	/// </summary>
	private string GetString(JALROTIA_JSONObject j, string key)
	{
		return (j[key] == null) ? string.Empty : j[key].str;
	}

	/// <summary>
	/// A missing key yields 0, and numbers are truncated toward zero.
	/// </summary>
	private int GetInt(JALROTIA_JSONObject j, string key)
	{
		return (j[key] == null) ? 0 : (int)j[key].n;
	}
		
	private void SetLabel(Transform t, string path, int text)
	{
		SetLabel(t,path,text.ToString());
	}

	/// <summary>
	/// Does nothing when the path is missing or the child has no UILabel.
	/// </summary>
	private void SetLabel(Transform t, string path, string text)
	{
		Transform child = t.FindChild(path);
		UILabel label = (null == child) ? null : child.GetComponent<UILabel>();
		if(label)
		{
			label.text = text;
		}
	}
}
