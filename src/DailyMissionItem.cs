/*
 * Shows one mission entry with its name, description, progress, rewards and its claim, skip and
 * show-me buttons. TIMED items take MissionManager's current active timed quest, while other items
 * get theirs through InitRegular. Refresh only raises a flag. Update runs DoRefresh once
 * MissionManager has no pending requests and REFRESH_TIME has passed. TIMED items also rewrite
 * their countdown labels every frame with the time left until midnight by NetworkManager.Now.
 * Claiming hands the quest to MissionManager, and the skull skip swaps the active timed quest
 * after a confirmation dialog.
 */
using UnityEngine;
using System;

public class DailyMissionItem : MissionItem {
	/// <summary>
	/// Minimum seconds between Refresh and the rebuild it requests.
	/// </summary>
	public const float REFRESH_TIME = 0.1f;

	public MissionManager.QuestCategory questCategory;
	
	public UILabel _rarityLabel;
	public UILabel _endTimeLabel;
	public UILabel _emptyContainerLabel;
	
	[Header("Hideable objects")]
	public UIWidget _missionContainer;
	public UIWidget _emptyContainer;
	public GameObject _skipWithAds;
	public GameObject _skipWithSkulls;
	public GameObject _claim;

	private BaseQuest currentDailyMission = null;

	private float m_refreshTimer=0.0f;

	/// <summary>
	/// Caches gameObject on first access.
	/// </summary>
	public GameObject cachedGamObject
	{
		get
		{
			if (thisGameObject == null)
				thisGameObject = gameObject;
			return thisGameObject;
		}
	}  
	
	public Transform cachedTransform
	{
		get
		{
			if (thisTransform == null)
				thisTransform = transform;
			return thisTransform;
		}
	}

	public Transform dragPanelTrans;

	private GameObject thisGameObject;
	private Transform thisTransform;
	
	/// <summary>
	/// TIMED items start with both containers transparent and _rudder shown. InitRegular or
	/// InitTimed later set the containers and switch _rudder off.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		if(questCategory == MissionManager.QuestCategory.TIMED)
		{
			if(_emptyContainer)
				_emptyContainer.alpha=0.0f;
			if(_missionContainer)
				_missionContainer.alpha=0.0f;
		}
		if(_rudder)
			_rudder.SetActive(true);
	}

	public BaseQuest GetMission()
	{
		return currentDailyMission;
	}
	
	void Start()
	{
		NGUITools.SetActive(_skipWithAds,false);
		Refresh ();
	}
	
	/// <summary>
	/// Set by Refresh and cleared by Update after DoRefresh runs.
	/// </summary>
	private bool refresh=false;
	/// <summary>
	/// Only schedules a rebuild; each call restarts the REFRESH_TIME wait.
	/// </summary>
	protected override void Refresh () { 
		refresh = true;
		m_refreshTimer=0.0f;
	}


	/// <summary>
	/// TIMED items reload their quest first. Other items rebuild from the quest last passed to
	/// InitRegular.
	/// </summary>
	protected void DoRefresh()
	{
		Glow(false);
		
		if(questCategory == MissionManager.QuestCategory.TIMED)
		{
			InitTimed();
		}


		InitLabels();
	}
	
	protected override void Update()
	{
		base.Update();
		
		if(refresh)
		{
			m_refreshTimer+=Time.deltaTime;
			
			// While requests are pending the timer keeps counting but no rebuild happens. The
			// early return also skips the countdown labels for that frame.
			if(MissionManager.Instance.RequestsPending)
			{
				if(questCategory == MissionManager.QuestCategory.TIMED)
				{
					if(_emptyContainer)
						_emptyContainer.alpha=0.0f;
					if(_missionContainer)
						_missionContainer.alpha=0.0f;
				}
				
				if(_rudder)
					_rudder.SetActive(true);
				return;
			}
			
			// With REFRESH_TIME 0.1, the rebuild happens on the first frame at least 0.1 s after
			// the last Refresh with no requests pending.
			if(m_refreshTimer >= REFRESH_TIME)
			{
				DoRefresh();
				refresh = false;
			}
		}
		
		if(questCategory == MissionManager.QuestCategory.TIMED)
		{
			if(_endTimeLabel)
			{
				string str = Language.Get("MISSION_END_TIME","DailyMissions");
				DateTime now = NetworkManager.Now;
				// Midnight is built from tomorrow's date, so at 22:30 the label shows 1:30
				// remaining.
				DateTime tomorrow = now.AddDays(1);
				DateTime tomorrowZeroHour = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day);
			
				str = str.Replace("{X}",ToolKit.GetTimeAsString(tomorrowZeroHour - now));
				_endTimeLabel.text = str;
			}
			if(_emptyContainerLabel)
			{
				string str = Language.Get("MISSION_COMPLETED_NEXT_MISSION","DailyMissions");
				DateTime now = NetworkManager.Now;
				DateTime tomorrow = now.AddDays(1);
				DateTime tomorrowZeroHour = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day);
			
				str = str.Replace("{X}",ToolKit.GetTimeAsString(tomorrowZeroHour - now));
				_emptyContainerLabel.text = str;			
			}
		}
	}

	/// <summary>
	/// A null quest shows the empty container for TIMED items; InitLabels then returns at once.
	/// </summary>
	public void InitRegular(BaseQuest quest)
	{
		Glow(false);
		
		currentDailyMission = quest;
		
		bool visible = currentDailyMission!=null;
		
		if(questCategory == MissionManager.QuestCategory.TIMED)
		{
			if(_emptyContainer)
				_emptyContainer.alpha=visible?0.0f:1.0f;
			if(_missionContainer)
				_missionContainer.alpha=visible?1.0f:0.0f;
		}
		
		if(_rudder)
			_rudder.SetActive(false);
		
		InitLabels();
	}

	/// <summary>
	/// On first display the quest is marked Visible and Modified. Progress is rechecked and quest
	/// data saved on every call, and the seen flag is set.
	/// </summary>
	public void InitTimed()
	{
		currentDailyMission = MissionManager.Instance.CurrentActiveTimedQuest;
		
		bool visible = currentDailyMission!=null;
		
		if(questCategory == MissionManager.QuestCategory.TIMED)
		{
			if(_emptyContainer)
				_emptyContainer.alpha=visible?0.0f:1.0f;
			if(_missionContainer)
				_missionContainer.alpha=visible?1.0f:0.0f;
		}
		
		if(_rudder)
			_rudder.SetActive(false);
		
		if(!visible)
			return;

		if(!currentDailyMission.Visible)
		{
			currentDailyMission.Visible = true;
			currentDailyMission.Modified = true;
		}
		currentDailyMission.CheckProgress();

		MissionManager.Instance.SaveQuestsData(true);


		if(!MissionManager.Instance.CurrentActiveTimedMissionSeen)
			MissionManager.Instance.CurrentActiveTimedMissionSeen=true;		
	}

	/// <summary>
	/// Builds localization keys from the quest and fills every label, reward and button state. It
	/// does nothing while no quest is set.
	/// </summary>
	private void InitLabels()
   {
	   if(currentDailyMission==null)
		   return;
	   
		if(_missionImg != null)
		{
			_missionImg.spriteName = GetMissionImgName(currentDailyMission.CharacterImage);
		}
		
		if(_name)
		{	
			// The key starts as the quest type name. For example, USE_CONSUMABLES with ShipSupport
			// becomes USE_BOMBARDMENT, and then USE_BOMBARDMENT_ALIEN for the alien faction.
			// Consumables not listed keep the type name.
			string str1 = currentDailyMission.QuestType.ToString();

			if(currentDailyMission.QuestType == MissionManager.QuestTypes.DESTROY_BUILDINGS_WITH_LEADER)
			{
				if(currentDailyMission.Unit == UnitTypes.NONE)
				{
					str1 += "_NONE";
				}
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES)
			{
				switch(currentDailyMission.Consumable)
				{
				case PowerupType.GrenadeBomb:
					str1 = "USE_SEA4";
					break;
				case PowerupType.ShipSupport:
					str1 = "USE_BOMBARDMENT";
					break;
				case PowerupType.ControlBomb:
					str1 = "USE_CONTROL_BOMB";
					break;
				case PowerupType.BottleOfGrog:
					str1 = "USE_GROG";
					break;
				case PowerupType.FoofPowder:
					str1 = "USE_STUNPOWDER";
					break;

				case PowerupType.EnragePotion:
					str1 = "USE_ENRAGEPOTION";
						break;
				}	
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.UPGRADE_BUILDING)
			{
				// An upgrade with a requirement of 1 is titled as constructing the building.
				if(currentDailyMission.Rarity._requirement == 1)
				{
					str1 = "CONSTRUCT_BUILDING";
				}
			}

			if(DeltaDNA.Singleton<GameManager>.Instance.playerData.PlayerFaction == Faction.ALIENS)
			{
				str1 += "_ALIEN";
			}
			
			_name.text = Language.Get(str1, "DailyMissions").Replace("{X}",UnitTypeToString.ForCurrentFaction(currentDailyMission.Unit));
		}
		if(_description)
		{
			// The description key follows the title's suffix rules and ends in _DESC.
			// DESTROY_BUILDINGS_WITH_LEADER with no unit, for an alien player, gives
			// DESTROY_BUILDINGS_WITH_LEADER_NONE_ALIEN_DESC.
			string str2 = currentDailyMission.QuestType.ToString();


			if(currentDailyMission.QuestType == MissionManager.QuestTypes.DESTROY_BUILDINGS_WITH_LEADER)
			{
				if(currentDailyMission.Unit == UnitTypes.NONE)
				{
					str2 += "_NONE";
				}
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES)
			{
				if(currentDailyMission.Consumable == PowerupType.NONE || currentDailyMission.Consumable == PowerupType.LAST_ITEM)
				{
					str2 += "_LAST_ITEM";
				}
			}

			
			if(DeltaDNA.Singleton<GameManager>.Instance.playerData.PlayerFaction == Faction.ALIENS)
			{
				str2 += "_ALIEN";
			}
			str2 += "_DESC";
			
			string str = Language.Get(str2, "DailyMissions");

				
			
			if(currentDailyMission.QuestType == MissionManager.QuestTypes.USE_CONSUMABLES)
			{
				// The consumable name key is the uppercased enum name plus _ALIENS, with the
				// faction read from GameManager.Instance.Faction.
				string strConsumer = currentDailyMission.Consumable.ToString().ToUpper();
				
				if(GameManager.Instance != null && GameManager.Instance.Faction == Faction.ALIENS)
				{
					strConsumer += "_ALIENS";
				}
				
				str = str.Replace("{Y}",Language.Get(strConsumer, "Text"));
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.UPGRADE_BUILDING)
			{
				if(currentDailyMission.Rarity._requirement == 1)
				{
					// Replaces the whole description; the {X} requirement is still filled below.
					str = Language.Get("CONSTRUCT_BUILDING_DESC", "DailyMissions");
				}
				str = str.Replace("{Y}",Language.Get(BuildingLocalization.GetBuildingName(currentDailyMission.Building,true),"Buildings"));
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.COMPLETE_PVE_MISSION)
			{
				// Each match is one digit: the first fills {Y} and the second fills {Z}, so a name
				// like c2m5 gives 2 and 5. With only one digit, the failed second match has an
				// empty Value, and {Z} is removed.
				System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(currentDailyMission.CampaignMissionName, @"\d");
				
				if(match.Success)
				{
					str = str.Replace("{Y}",match.Value);
					match = match.NextMatch();
					str = str.Replace("{Z}",match.Value);
				}
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.BUY_CHEST)
			{
				// Chest names become keys by uppercasing and removing spaces, so Gold Chest
				// becomes GOLDCHEST.
				string s = currentDailyMission.Chest.ToUpper();
				s = s.Replace(" ", string.Empty);
				str = str.Replace("{Y}",Language.Get(s, "DailyMissions"));
			}
			else if(currentDailyMission.QuestType == MissionManager.QuestTypes.BUILD_MULTIPLE_BUILDINGS)
			{
				str = str.Replace("{Y}",Language.Get(BuildingLocalization.GetBuildingName(currentDailyMission.Building,true),"Buildings"));
			}
			else 	if(currentDailyMission.QuestType == MissionManager.QuestTypes.DESTROY_BUILDINGS)
			{
				if(currentDailyMission.Building == eBuildingType.NONE)
				{
					// With no building, the placeholder is dropped and the double space it leaves
					// is collapsed.
					str = str.Replace("{Y}","").Replace("  "," ");
				}	
				else
				{
					str = str.Replace("{Y}",Language.Get(BuildingLocalization.GetEnemyBuildingName(currentDailyMission.Building),"Buildings"));
				}
				
			}
			else
			{
				str = str.Replace("{Y}",CardTypeToString.ForCurrentFaction(currentDailyMission.CardType));
			}
			
			
			str = str.Replace("{X}",currentDailyMission.Rarity._requirement.ToString());
			
			_description.text = str;
		}
		
		
		if(_progressLabel)
		{
			// Progress is clamped to 0..requirement, and the completed text replaces the numbers
			// once the requirement is reached.
			if(currentDailyMission.Progress < currentDailyMission.Rarity._requirement)
			{
				_progressLabel.text = NumberFormat.ToThousandFormat(Mathf.Clamp(currentDailyMission.Progress,0.0f,currentDailyMission.Rarity._requirement))
							+" / "
							+ NumberFormat.ToThousandFormat(currentDailyMission.Rarity._requirement);	
			}
			else
			{
				_progressLabel.text = Language.Get("MISSION_PROGRESS_BAR_COMPLETED","DailyMissions");
			}
		}
		
		if(_progressBar)
		{
			// A requirement of zero or less shows a full bar.
			if(currentDailyMission.Rarity._requirement>0)
				_progressBar.value = currentDailyMission.Progress/ currentDailyMission.Rarity._requirement;
			else
				_progressBar.value = 1.0f;
		}
		
		if(_rarityLabel)
			_rarityLabel.text =	Language.Get(currentDailyMission.Rarity._rarity.ToString(),"DailyMissions");

		if(_skullReward)
			_skullReward.alpha = currentDailyMission.Rarity._reward>0? 1.0f:0.0f;
		if(_skullRewardLabel)
			_skullRewardLabel.text = NumberFormat.ToThousandFormat(currentDailyMission.Rarity._reward);
		
		if(_xpReward)
			_xpReward.alpha = currentDailyMission.Rarity._xpReward>0? 1.0f:0.0f;
		if(_xpRewardLabel)
			_xpRewardLabel.text = NumberFormat.ToThousandFormat(currentDailyMission.Rarity._xpReward);

		
		// Both rewards sit side by side; a single reward is placed at x -12.
		if( currentDailyMission.Rarity._reward>0 && currentDailyMission.Rarity._xpReward>0 )
		{
			_skullReward.transform.localPosition = new Vector3(-150,-86,0);
			_xpReward.transform.localPosition = new Vector3(60,-86,0);
		}
		else
		{
			if( currentDailyMission.Rarity._reward>0 )
				_skullReward.transform.localPosition = new Vector3(-12,-86,0);
			if( currentDailyMission.Rarity._xpReward>0 )
				_xpReward.transform.localPosition = new Vector3(-12,-86,0);
		}
		
		if(_swapPriceLabel)
			_swapPriceLabel.text = NumberFormat.ToThousandFormat(MissionManager.Instance.SWAP_SKULL_COST);
		
		
		bool completed = currentDailyMission.Completed();
		
		// Toggled only when the state differs.
		if(NGUITools.GetActive(_claim)!= completed)
		{										
			NGUITools.SetActive(_claim,completed);
		}
		// The ad skip button is only ever hidden here, never shown.
		if(NGUITools.GetActive(_skipWithAds))
		{
			if(completed)
			{
				NGUITools.SetActive(_skipWithAds,!completed);
			}
		}
		
		NGUITools.SetActive(_skipWithSkulls,!completed);		
		
		NGUITools.SetActive(_showMe,!completed);

		if(completed)
		{
			Glow(true);
		}
	
		UpdateImageColor(completed);
		UpdateShowMeHowButton();
	}

	/// <summary>
	/// The upgrade hint is hidden when the player owns none of the quest's building.
	/// </summary>
	private void UpdateShowMeHowButton()
	{
		ShowMeHowManager.ShowMeHow smh = ShowMeHowManager.Instance.GetShowMeHowTypeOfMission(currentDailyMission);
		if(smh == ShowMeHowManager.ShowMeHow.UpgradeBuilding)
		{
			if(BuildingManager.Instance.GetAmountOfBuilding(currentDailyMission.Building,true) == 0)
			{
				NGUITools.SetActive(_showMe,false);
			}
		}
	}

	public void SkipGeneralMissionWithSkullsClicked() 
	{

	}

	public void SkipDailyMissionWithSkullsClicked() 
	{
		if(currentDailyMission==null)
			return;
		
		ShowSwapMissonDialog(SkipTimedQuestWithSkullsConfirmed);
	}
	

	/// <summary>
	/// The callback is added to OnClicked each time a dialog is shown.
	/// </summary>
	private void ShowSwapMissonDialog(System.Action<UseSkullsDialog> clickCb)
	{
		string title = Language.Get("DAILY_MISSION_CONFIRM_SKIP_TITLE", "DailyMissions");
		string text = Language.Get("DAILY_MISSION_CONFIRM_SWAP_MESSAGE", "DailyMissions");

		UIPanel panel = GUIManager.Instance.ShowUseSkullsDialog();
		if (panel)
		{
			UseSkullsDialog dialog = panel.GetComponent<UseSkullsDialog>();
			if (dialog)
			{
				int r = 0;
				double d = 1.0f;
				dialog.Init(0, r, d);
				
				dialog.SetTitleText(title);
				dialog.SetText(title);
				dialog.SetInstruction(text);
				
				dialog.SetButtonText(MissionManager.Instance.SWAP_SKULL_COST.ToString());
				
				dialog.OnClicked += clickCb;
			}
		}
	}
	
	/// <summary>
	/// Returns on close. When skulls fall short it shows the shortfall, for example a cost of 50
	/// with 20 owned shows 30. Otherwise it swaps the timed quest and schedules a rebuild.
	/// </summary>
	private void SkipTimedQuestWithSkullsConfirmed(UseSkullsDialog dialog)
	{
		if (!dialog || dialog.WasCloseClicked) 
		{
			return;
		}
		
		
		if (DeltaDNA.Singleton<GameManager>.Instance.Skulls < MissionManager.Instance.SWAP_SKULL_COST)
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog((int)(MissionManager.Instance.SWAP_SKULL_COST - DeltaDNA.Singleton<GameManager>.Instance.Skulls));
			return;
		}
		
		
		if(currentDailyMission==null)
			return;

		MissionManager.Instance.SwapCurrentActiveTimedQuest(null);
		
		Refresh();
		
	}
	
	public void SkipDailyMissionWithAdClicked() 
	{
		if(currentDailyMission==null)
			return;

	}

	/// <summary>
	/// Closes the current panel and clears the active building before playing the hint. The quest's
	/// building type is then passed to the upgrade or construct hint.
	/// </summary>
	public void ShowMeHowClicked()
	{
		if(currentDailyMission == null)
			return;
		
		if (GUIManager.Instance == null || ShowMeHowManager.Instance == null)
			return;
		
		GUIManager.Instance.HideCurrentInGamePanel();

		if(BuildingManager.Instance)
		{
			BuildingManager.Instance.activeBuilding = null;
		}

		ShowMeHowManager.ShowMeHow smh = ShowMeHowManager.Instance.GetShowMeHowTypeOfMission(currentDailyMission);
		PirateEventCreator.ShowMeHow(smh);
		ShowMeHowBase smhBase = ShowMeHowManager.Instance.Play(smh);

		if(smh == ShowMeHowManager.ShowMeHow.UpgradeBuilding)
		{
			ShowMeHowUpgradeBuilding smhupgradeBuilding = (smhBase as ShowMeHowUpgradeBuilding);
			if(smhupgradeBuilding != null)
			{
				smhupgradeBuilding._buildingType = currentDailyMission.Building;
			}
		}
		else if(smh == ShowMeHowManager.ShowMeHow.ConstructBuilding)
		{
			ShowMeHowManager.Instance._buildingType = BuildingManager.GetCorrectBuildingType(currentDailyMission.Building);
		}
	}

	/// <summary>
	/// GENERAL items are removed from the recommendation list, while others schedule a deferred
	/// rebuild. Because of that, CollectQuest runs before the labels change.
	/// </summary>
	public void ClaimMissionClicked()
	{
		if(currentDailyMission==null)
			return;
		
		AudioClip swooshSound = Instantiate(Resources.Load("SFX/level_up_chest")) as AudioClip;
		if (swooshSound)
		{
			NGUITools.PlaySound(swooshSound);
		}
		

		if(questCategory == MissionManager.QuestCategory.GENERAL)
		{
			RecommendationUI.Instance.RemoveQuestItem(cachedGamObject,this);
		}
		else
		{
			Refresh();
		}		

		MissionManager.Instance.CollectQuest(currentDailyMission);
	}
}
