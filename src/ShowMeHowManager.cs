using GameDataEditor;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class ShowMeHowManager : MonoBehaviour 
{
	public enum ShowMeHow
	{
		NONE = 0,
		LeadersLounge = 1, // build leaders lounge on the mainframe
		UpgradeBuilding = 2, // upgrade building on the mainframe
		RaidPvP = 3, // Do one targeted PvP raid. Can be building OR consumables OR leader
		RaidPvE = 4, // do <x> PvE raids on friends
        GiveGifts = 6, // allow gifting or ask for the gift
        TrainUnits = 7, // train the unit
		UpgradeUnits = 8, // upgrade my batallion (uncard)
		RepairUnits = 17, // repair (broken cards)
        OpenDailyMissions = 9, // directs player to the daily missions buttona nd opens the mission section
        SuggestBuilding = 10, // checks buildings and suggets building->Everything's ready to build something new etc
		ConstructBuilding = 18, // override actual path showing
        FinishNow = 11, // Select building - under construction - tap for finishing instantly for coins(Pro tip: Go to Send Gifts Tab and start showing the battaglion)
		ShowBuilding = 12, // Show this building to user - can't build again
        UpgradeCarpenter = 13, // Click on carpenter to upgrade him to next lvl + info(carpenters need to be/mainframe needs to be upgraded for more builders)
        UpgradeLeader = 14, // Select leader -> tap the level up arrows -> Your leader is more powerful now. You can upgrade your leaders stats by raiding and collecting medals. Click on the medal button to see more information about medals and how you can extend the stats of your leader.
        BrewConsumables = 15, // Select mad alchemist -> Tap Tito to brew a consumable(need rest resources, mad alchemist needs at least 1 lvl)
        ChangeLeader = 16, // If it is locked show hot to unlock, else choose own leader(leader needs to be select )
		Alliance = 19, // PVP on any allience member base
		BuyChests = 20, //allow purchasing a chest
	};
	/// <summary>
	/// Holds one instance per enum value that has a matching class named "ShowMeHow" plus the
	/// value's name. See LoadShowMeHow.
	/// </summary>
	private Dictionary<ShowMeHow, ShowMeHowBase> _showMeHowDictionary;


    /// <summary>
    /// Only these building types are considered by the suggestion properties. It is filled in
    /// Awake, so the properties must not be used before Awake runs.
    /// </summary>
    private List<eBuildingType> _buildingsToCheck;

    #region properties

    public eBuildingType _buildingType;

	/// <summary>
	/// True when a carpenter has work to do: some checked type is below its count limit and
	/// buildable at level 0, or a built one is under its max level and its next level can be built.
	/// </summary>
	public bool CarpenterNeeded
	{
		get
		{
            var buildings = Building.AllInstances;
            // With no buildings placed, the base is treated as not loaded yet, and false is
            // returned.
            if (BuildingManager.Instance == null || buildings.Count == 0)
			{
				return false;
			}

            // count at existing buildings or buildings being built
            foreach (eBuildingType type in _buildingsToCheck)
            {
                if (BuildingManager.Instance.GetAmountOfBuilding(type, true) < BuildingManager.Instance.GetMaxAmountOfBuilding(type) && BuildingManager.Instance.CanBuild(type, 0))
                {
                    return true;
                }
            }            

            // count in buildings, that are already at their level cap (if they can get upgraded)
            foreach (Building building in buildings)
            {
                var buildingType = building.buildingType;
                if (_buildingsToCheck.Contains(buildingType) && building.Level < BuildingManager.Instance.GetBuildingMaxLevel(buildingType) && BuildingManager.Instance.CanBuild(buildingType, building.Level + 1))
                {
                    return true;
                }
            }

            return false;
		}
	}

	/// <summary>
	/// Types not built at all are preferred. If there are none, the property falls back to types
	/// still below their count limit. It returns NONE when neither list has anything.
	/// </summary>
	public eBuildingType RandomUnbuildBuilding
	{
		get
		{
			List<eBuildingType> possibleBuildings = new List<eBuildingType>();
            if (BuildingManager.Instance == null)
			{
				return eBuildingType.NONE;
			}

            foreach (eBuildingType type in _buildingsToCheck)
            {
                if (BuildingManager.Instance.GetAmountOfBuilding(type, true) == 0 && BuildingManager.Instance.CanBuild(type, 0))
                {
                    possibleBuildings.Add(type);
                }                
            }

            // if no building can get newly built, return buildings that can be upgraded
            if (possibleBuildings.Count == 0)
            {
                foreach (eBuildingType type in _buildingsToCheck)
                {
                    if (BuildingManager.Instance.GetAmountOfBuilding(type, true) < BuildingManager.Instance.GetMaxAmountOfBuilding(type) && BuildingManager.Instance.CanBuild(type, 0))
                    {
                        possibleBuildings.Add(type);
                    }
                }
            }

            if (possibleBuildings.Count == 0)
            {
                return eBuildingType.NONE;
            }

			// The int overload of Random.Range excludes the max, so every index from 0 to Count-1
			// can be picked.
			return possibleBuildings[UnityEngine.Random.Range(0, possibleBuildings.Count)];

		}
	}

	public Building RandomUpgradeableBuilding
	{
		get
		{
			List<Building> upgradeableBuildings = new List<Building>();
            if (BuildingManager.Instance == null || Building.AllInstances.Count == 0)
			{
				return null;
			}

            foreach (Building building in Building.AllInstances)
            {
                var type = building.buildingType;
                // Buildings already being upgraded are skipped so the guide never points at one
                // that is busy.
                if (_buildingsToCheck.Contains(type) && building.Level < BuildingManager.Instance.GetBuildingMaxLevel(type) && BuildingManager.Instance.CanBuild(type, building.Level + 1) && !building.Upgrading)
                {
                    // A mansion that can be upgraded is returned right away instead of being
                    // entered in the random pick.
                    if (BuildingManager.IsMansion(type))
                    {
                        return building;
                    }
                    else
                    {
                        upgradeableBuildings.Add(building);
                    }
                }
            }

            if (upgradeableBuildings.Count == 0)
            {
                return null;
            }
			return upgradeableBuildings[UnityEngine.Random.Range(0, upgradeableBuildings.Count)];
		}
	}

	public bool CanTrainUnits
	{
		get
		{
			if(UnitManager.Instance == null || BuildingManager.Instance == null)
			{
				return false;
			}

			int currentPopulation = UnitManager.Instance.GetCurrentPopulation();
			int populationCap = BuildingManager.Instance.GetPopulationCap();
			int currentlyTrainingUnits = UnitManager.Instance.GetCurrentPopulationTraining();
			
			// Units still in training count against the cap. For example, 18 present plus 2
			// training against a cap of 20 gives false.
			return (currentPopulation + currentlyTrainingUnits) < populationCap;
		}
	}

	public bool AlchemistNeeded
	{
		get
		{
			if (UnitManager.Instance == null)
			{
				return false;
			}

			// If brewing or upgrading is already in progress the alchemist is busy, so no guide is
			// suggested.
			if (UnitManager.Instance.IsAnyConsumableBeingBrewed() || UnitManager.Instance.IsAnyConsumableBeingUpgraded())
			{
				return false;
			}

			foreach (PowerupType consumableType in Enum.GetValues(typeof(PowerupType)))
			{
				if (consumableType == PowerupType.NONE)
				{
					continue;
				}

				if (UnitManager.Instance.CanBrewConsumable(consumableType) || UnitManager.Instance.CanUpgradeConsumable(consumableType))
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool CanCreateNewCarpenter
	{
		get
		{
			if(BuildingManager.Instance == null)
			{
				return false;
			}


			int currentCarpenter = BuildingManager.Instance.GetCarpenterAmount();
			// The number of carpenters allowed is taken as the carpenter building's max level. For
			// example, a max level of 5 with 3 carpenters gives true.
			int maxAmountOfCarpenters = BuildingManager.Instance.GetBuildingMaxLevel(eBuildingType.CARPENTER);
			
			return currentCarpenter < maxAmountOfCarpenters;
		}
	}

	public bool AnyUnspentTalentPoints
	{
		get
		{
			// The NONE check comes before GetLeaderByUnit, so the lookup only runs when a leader
			// is chosen.
			return LeaderManager.Instance && LeaderManager.Instance.Leader != UnitTypes.NONE &&
                LeaderManager.Instance.GetLeaderByUnit(LeaderManager.Instance.Leader).RemainingSkillpoint > 0;
		}
	}

	public bool BlacksmithNeeded
	{
		get
		{
			if(UnitManager.Instance)
			{
				//upgradeable normal unit card
				foreach(UnitTypes normalUnitType in UnitManager.Instance.UpgradeStats.Keys)
				{  
					//check if this unit is a leader (leaders cannot be upgraded in blacksmith)
					if (LeaderManager.Instance.UnitIsLeader(normalUnitType))
						continue;

					//go back to unlocked unit -> than check upgrades -> if one can be done in the next level than open popup (ill or whatever can be done anywhere)
					foreach (var upgradeType in UnitManager.Instance.UpgradeStats[normalUnitType].Keys) 
					{	
						int currentLevel;

						// An upgrade type the player has no entry for counts as level 0 and is
						// always available.
						if(!UnitManager.Instance.PlayerUpgrades.ContainsKey(normalUnitType) || !UnitManager.Instance.PlayerUpgrades[normalUnitType].ContainsKey(upgradeType))
						{
							return true;

						}
						else
						{
							currentLevel = UnitManager.Instance.PlayerUpgrades[normalUnitType][upgradeType];
						}

						// The current level is checked against the level caps set by the
						// blacksmith in CanUpgrade.
						if (CanUpgrade(currentLevel))
							return true;
					}
				}
			}

			return false;
		}
	}	

	#endregion

    #region singleton
	private static ShowMeHowManager s_Instance = null;
	
	public static ShowMeHowManager Instance 
	{
		get
		{
			return s_Instance;
		}
	}
	
	private bool CreateSingleton() 
	{
		if (s_Instance != null) 
		{ 
			Destroy(gameObject);
			return false;
		}
		
		ToolKit.DontDestroyOnLoad(gameObject);
		s_Instance = this;
		
		return true;
	}

	private void Awake() 
	{
		if(!CreateSingleton())
			return;

		LoadShowMeHow();

        // initialize buildings that should be checked for upgrades etc
        _buildingsToCheck = new List<eBuildingType>()
        {
            eBuildingType.TAVERN,
            eBuildingType.TAVERN_ALIEN,
            eBuildingType.MANSION,
            eBuildingType.MANSION_ALIEN,
            eBuildingType.RAID_CAMP,
            eBuildingType.RAID_CAMP_ALIEN,
            eBuildingType.GOLD_STORAGE,
            eBuildingType.GOLD_STORAGE_ALIEN,
            eBuildingType.DISTILLERY,
            eBuildingType.DISTILLERY_ALIEN,
            eBuildingType.RUM_STORAGE,
            eBuildingType.RUM_STORAGE_ALIEN,
            eBuildingType.SHOOTING_RANGE,
            eBuildingType.SHOOTING_RANGE_ALIEN,
            eBuildingType.BASIC_BARRACKS,
            eBuildingType.BASIC_BARRACKS_ALIEN,
            eBuildingType.LEADERS_LOUNGE,
            eBuildingType.LEADERS_LOUNGE_ALIEN,
            eBuildingType.MAD_ALCHEMIST,
            eBuildingType.MAD_ALCHEMIST_ALIEN,
            eBuildingType.BLACKSMITH,
            eBuildingType.BLACKSMITH_ALIEN,
        };
	}

	private void OnDestroy()
	{
		StopAllCoroutines();
	}

	/// <summary>
	/// Escape cancels only the guide started most recently.
	/// </summary>
	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape) && _currentShowMeHow != ShowMeHow.NONE)
		{
			Abort(_currentShowMeHow);
		}
	}

	#endregion

	#region private methods

	private ShowMeHow _currentShowMeHow;
	private void LoadShowMeHow()
	{
		_showMeHowDictionary = new Dictionary<ShowMeHow, ShowMeHowBase>();
		
		foreach (ShowMeHow type in Enum.GetValues(typeof(ShowMeHow)))
		{
			if(type == ShowMeHow.NONE)
			{
				continue;
			}
			
			// The class is found by its name. Renaming an enum value or its class without the
			// other silently drops that guide from the dictionary.
			string className = "ShowMeHow" + type.ToString();
			// Type.GetType with a plain name only searches the calling assembly and mscorlib, so
			// the class must have no namespace and live in this assembly.
			Type showMeHowType = Type.GetType(className);
			
			if(showMeHowType != null)
			{
				ShowMeHowBase showMehowInstance = (ShowMeHowBase)Activator.CreateInstance(showMeHowType);
				
				if(showMehowInstance != null)
				{
					_showMeHowDictionary.Add(type, showMehowInstance);
				}
			}
		}
	}

    public ShowMeHowBase GetShowMeHowByType(ShowMeHow type)
    {
        if (_showMeHowDictionary == null || !_showMeHowDictionary.ContainsKey(type))
        {
            return null;
        }

        return _showMeHowDictionary[type];
    }

    /// <summary>
    /// Mission types not listed here map to NONE, which means no guide is offered.
    /// </summary>
    public ShowMeHow GetShowMeHowTypeOfMission(BaseAchievement mission)
    {
        switch (mission.MissionType)
        {
            case MissionManager.AchievementTypes.PLACE_DEFENCE:
                return ShowMeHow.ConstructBuilding;
            case MissionManager.AchievementTypes.REPAIR_UNITS:
                return ShowMeHow.RepairUnits;
            case MissionManager.AchievementTypes.BE_SOCIAL:
                return ShowMeHow.Alliance;
            case MissionManager.AchievementTypes.DESTROY_BUILDING:
                return ShowMeHow.RaidPvP;
        }
        return ShowMeHow.NONE;
    }

    public ShowMeHow GetShowMeHowTypeOfMission(BaseQuest mission)
    {
        switch (mission.QuestType)
        {
            case MissionManager.QuestTypes.DESTROY_BUILDINGS_WITH_LEADER:
                // If the quest needs a specific leader other than the active one, the player is
                // sent to change leader first. A quest with no leader requirement goes straight to
                // a raid.
                if(mission.Unit != LeaderManager.Instance.Leader && mission.Unit != UnitTypes.NONE)
                    return ShowMeHow.ChangeLeader;
                else
                    return ShowMeHow.RaidPvP;
            case MissionManager.QuestTypes.COLLECT_GOLD:
            case MissionManager.QuestTypes.COLLECT_RUM:
            case MissionManager.QuestTypes.LOOT_GOLD:
            case MissionManager.QuestTypes.LOOT_RUM:
            case MissionManager.QuestTypes.RAID_PLAYERS:
            case MissionManager.QuestTypes.DESTROY_BUILDINGS:
            case MissionManager.QuestTypes.DESTROY_BUILDINGS_WITH_UNIT:
            case MissionManager.QuestTypes.SHIELD_DAMAGE_WITH_LASER:
            case MissionManager.QuestTypes.MEDALS:
                return ShowMeHow.RaidPvP;
            case MissionManager.QuestTypes.USE_CONSUMABLES:
                // For a specific consumable the player has none of, they are sent to brew it
                // first. For any consumable, owning at least one of any type is enough to go and
                // raid.
                if (mission.Consumable != PowerupType.NONE && UnitManager.Instance.GetConsumableAmount(mission.Consumable) == 0)
                    return ShowMeHow.BrewConsumables;
                else if (mission.Consumable == PowerupType.NONE)
                {
                    foreach (PowerupType type in Enum.GetValues(typeof (PowerupType)))
                    {
                        if (UnitManager.Instance.GetConsumableAmount(type) > 0)
                            return ShowMeHow.RaidPvP;
                    }
                    return ShowMeHow.BrewConsumables;
                }
                else
                    return ShowMeHow.RaidPvP;
            case MissionManager.QuestTypes.TRAIN_UNITS:
                return ShowMeHow.TrainUnits;
            case MissionManager.QuestTypes.UPGRADE_UNITS:
            case MissionManager.QuestTypes.UPGRADE_CARD:
                return ShowMeHow.UpgradeUnits;
            case MissionManager.QuestTypes.RAID_PVE:
                return ShowMeHow.RaidPvE;
            case MissionManager.QuestTypes.UPGRADE_BUILDING:
                return ShowMeHow.UpgradeBuilding;
            case MissionManager.QuestTypes.BUILD_LEADERS_LOUNGE:
                return ShowMeHow.LeadersLounge;
            case MissionManager.QuestTypes.GIVE_GIFTS:
                return ShowMeHow.GiveGifts;
            case MissionManager.QuestTypes.BUY_CHEST:
                return ShowMeHow.BuyChests;
            case MissionManager.QuestTypes.BUILD_MULTIPLE_BUILDINGS:
                return ShowMeHow.ConstructBuilding;
            // Repairing a card is mapped to the TrainUnits guide, not RepairUnits.
            case MissionManager.QuestTypes.REPAIR_CARD:
                return ShowMeHow.TrainUnits;
        }
        return ShowMeHow.NONE;
    }


	public ShowMeHowBase Play(ShowMeHow type)
	{
		if(type == ShowMeHow.NONE)
		{
			return null;
		}

		// The current guide is set before the lookup, so an enum value with no class is still
		// recorded as current.
		_currentShowMeHow = type;

		ShowMeHowBase showMeHow = GetShowMeHowByType(type);
		
		if(showMeHow == null)
		{
			return null;
		}
		
		// Guides run in coroutines on this object. OnDestroy stops all of them.
		StartCoroutine(Run(showMeHow));

		return showMeHow;
	}
	public void Abort(ShowMeHow type)
	{
		if(type == ShowMeHow.NONE)
		{
			return;
		}

		ShowMeHowBase showMeHow = GetShowMeHowByType(type);
		
		if(showMeHow == null)
		{
			return;
		}

		_currentShowMeHow = ShowMeHow.NONE;

		showMeHow.Abort();
	}

    public GameObject Target { get; set; }

	IEnumerator Run(ShowMeHowBase showMeHow)
	{
		if(showMeHow == null)
		{
			yield break;
		}
		
		// The one-frame wait lets the caller configure the returned instance, such as Target,
		// before PrepareRun is called.
		yield return null;
		showMeHow.PrepareRun();
		
		// Run is called once per frame until the guide sets _shouldAbort itself or Abort sets it.
		while (!showMeHow._shouldAbort)
		{
			showMeHow.Run();
			yield return null;
		}
	}

    public ShowMeHowHeader GetHeaderOfInstigator(ShowMeHowInstigator instigator)
    {
        switch (instigator)
        {
            case ShowMeHowInstigator.CARPENTER:
            case ShowMeHowInstigator.BARRACKS:
            case ShowMeHowInstigator.SHOOTING_RANGE:
            case ShowMeHowInstigator.MAD_ALCHEMIST:
            case ShowMeHowInstigator.BLACKSMITH:
            case ShowMeHowInstigator.NEW_CARPENTER:
            case ShowMeHowInstigator.LEADER:
			case ShowMeHowInstigator.OUTPOST:
                return ShowMeHowHeader.STRONGHOLD;
            case ShowMeHowInstigator.DAILY_MISSIONS:
            case ShowMeHowInstigator.COIN_SMITH:
                return ShowMeHowHeader.MISSIONS;
            default:
                return ShowMeHowHeader.NONE;
        }
    }

	#endregion

    /// <summary>
    /// The blacksmith level limits how far a unit upgrade can go. Levels 0 to 2 always pass, 3 to 5
    /// need a blacksmith at level 2 or more, 6 to 8 need level 3 or more, and 9 or above never
    /// passes.
    /// </summary>
    private bool CanUpgrade(int currentLevel)
    {
        if (!BuildingManager.Instance)
            return false;

        int level = BuildingManager.Instance.GetBuildingLevel(eBuildingType.BLACKSMITH);
        if (currentLevel >= 3 && level < 2)
            return false;
        if (currentLevel >= 6 && level < 3)
            return false;
        if (currentLevel >= 9)
            return false;

        return true;
    }

}
