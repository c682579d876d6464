/*
 * Tracks the player's daily missions. It keeps a catalogue of timed and general quests read from
 * the shared config dataset, the player's own saved quests fetched from the server, one active
 * timed quest picked by weighted random draw, and a list of current general quests. Awake keeps a
 * single persistent instance; once the player is loaded it requests the swap price, the catalogue,
 * the raid camp list and the player quests, and the player quests wait in a coroutine until the
 * catalogue, unit data and buildings are ready before they are cleaned up and refreshed. Gameplay
 * events such as IncStat, UnitCreated and BuildingDestroyed are forwarded to the current general
 * quests and the active timed quest. Changed quests carry a Modified flag; SaveQuestsData sends
 * one update per flagged quest, OnQuestDataSaved copies server IDs back, and Update refreshes the
 * mission indicator once a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unity component of which only one instance survives (see CreateSingleton); other classes reach
/// it through Instance.
/// </summary>
public class MissionManager : MonoBehaviour 
{
	public enum CollectType
	{
		NONE = 0,
		GOLD,
		RUM,
	}
	
	public enum QuestCategory
	{
		NONE = 0,
		TIMED,
		GENERAL,
		ACHIEVEMENT	// Not currently used
	}
		
	/// <summary>
	/// Members take implicit values from 0, so inserting one in the middle renumbers every later
	/// member. NONE is last here, unlike the other enums, so default(QuestTypes) is COLLECT_GOLD
	/// rather than NONE.
	/// </summary>
	public enum QuestTypes
	{
		// Resource collection
		COLLECT_GOLD = 0,
		COLLECT_RUM,
		LOOT_GOLD,
		LOOT_RUM,
		
		// Units
		TRAIN_UNITS,
		UPGRADE_UNITS,
		REPAIR_UNITS,
		
		// Raids & PvE
		RAID_PLAYERS,
		RAID_PVE,
		
		// Buildings
		UPGRADE_BUILDINGS,
		DESTROY_BUILDINGS,
		DESTROY_BUILDINGS_WITH_LEADER,
		REPAIR_LIGHTHOUSE,
		BUILD_LEADERS_LOUNGE,
		UPGRADE_BUILDING,
		
		// Items and misc
		USE_CONSUMABLES,
		GIVE_GIFTS,
		DESTROY_BUILDINGS_WITH_UNIT,
		SHIELD_DAMAGE_WITH_LASER,
		COMPLETE_PVE_MISSION,
		BUY_CHEST,
		MEDALS,
		BUILD_MULTIPLE_BUILDINGS,
		
		UPGRADE_CARD,
		REPAIR_CARD,
		
		NONE
	}

	/// <summary>
	/// Values are implicit and counted from NONE = 0. The per-unit TRAINED and DESTROYED_BUILDING
	/// members are reached from UnitTypes through the two lookup tables built in
	/// InitUnitToTrainingStat and InitUnitBuildingDestroyedStat.
	/// </summary>
	public enum StatsTypes
	{
		NONE = 0,
		GOLD_COLLECTED,
		RUM_COLLECTED,
		STARS_COLLECTED,
		
		GOLD_LOOTED,
		RUM_LOOTED,
		
		UNITS_TRAINED,
		UNITS_UPGRADED,
		UNITS_HEALED,
		
		SCALLYWAGS_TRAINED,
		SCOUNDRELS_TRAINED,
		SEADOGS_TRAINED,
		CANNONS_TRAINED,
		CLUBBERS_TRAINED,
		ZEPPELINS_TRAINED,
		FIRST_MAIDS_TRAINED,
		SAPPERS_TRAINED,
		CALICO_KONGS_TRAINED,
		
		TUTORIAL_COMPLETED,
		
		BUILDINGS_DESTROYED,
		TOWERS_DESTROYED,
		EASY_COLONY_RAIDED,
		ENEMIES_RAIDED,
		EVIL_PIRATES_RAIDED,
		GIFTS_GIVEN,
		HARD_COLONY_RAIDED,
		MEDIUM_COLONY_RAIDED,
		PLAYERS_VISITED,
		ATTACKS_DEFENDED,
		BIRDS_POPPED,
		RATS_POPPED,
		
		// unit specific destroyed building stats
		SCALLYWAG_DESTROYED_BUILDING,
		SCOUNDRELS_DESTROYED_BUILDING,
		CLUBBERS_DESTROYED_BUILDING, 
		SEADOGS_DESTROYED_BUILDING, 
		CANNONS_DESTROYED_BUILDING, 
		ZEPPELINS_DESTROYED_BUILDING, 
		SAPPERS_DESTROYED_BUILDING,
		CALICO_KONGS_DESTROYED_BUILDING,
		
		LASER_SHIELD_DAMAGE,
	}
	
	public enum AchievementTypes
	{
		NONE = 0,
		UPGRADE = 1,
		RAID = 2,
		TRAIN = 3,
		COLLECT = 4,
		NOTORIETY = 5,
		
		LEADER_LEVEL = 6,
		UPGRADE_UNITS = 7,
		REPAIR_UNITS = 8,
		BE_SOCIAL = 9,
		DEFEND = 10,
		PLACE_DEFENCE = 11,
		TUTORIAL = 12,
		UNLOCK_AREAS = 13,
		HAVE_UNITS = 14,
		DEFENSIVE_POINTS = 15,
		DESTROY_BUILDING = 16,
		VISIT = 17,
		GIFT = 18,
		PLACE_DECORATION = 19,
		ANGRY_BIRDS = 20,
	}

	/// <summary>
	/// Equality comparer for the stats dictionary: two keys match when the enum values are equal,
	/// and the hash is the enum's integer value.
	/// </summary>
	private class StatsTypesComparer : IEqualityComparer<StatsTypes>
	{
		public static readonly StatsTypesComparer Instance = new StatsTypesComparer();
		public bool Equals(StatsTypes x, StatsTypes y)
		{
			return x == y;
		}
		public int GetHashCode(StatsTypes obj)
		{
			return (int)obj;
		}
	}

	/// <summary>
	/// Set only by CreateSingleton on the first instance to wake; stays null until then, so
	/// Instance is null before any Awake.
	/// </summary>
	static MissionManager s_Instance;
	public static MissionManager Instance { get { return s_Instance; } }
	static private Dictionary<UnitTypes, MissionManager.StatsTypes> _UnitBuildingDestroyedStat;
	/// <summary>
	/// Built on first read by InitUnitBuildingDestroyedStat and reused after that;
	/// BuildingDestroyed uses it to turn the unit that destroyed a building into its stat.
	/// </summary>
	public static Dictionary<UnitTypes, MissionManager.StatsTypes> UnitBuildingDestroyedStat
	{
		get
		{
			if ( _UnitBuildingDestroyedStat == null )
			{
				InitUnitBuildingDestroyedStat();
			}
			return _UnitBuildingDestroyedStat;
		}
	}

	static private Dictionary<UnitTypes, MissionManager.StatsTypes> _UnitToTrainingStat;
	/// <summary>
	/// Built on first read by InitUnitToTrainingStat; UnitCreated uses it to turn a trained unit
	/// type into its training stat.
	/// </summary>
	public static Dictionary<UnitTypes, MissionManager.StatsTypes> UnitToTrainingStat
	{
		get
		{
			if ( _UnitToTrainingStat == null )
			{
				InitUnitToTrainingStat();
			}
			return _UnitToTrainingStat;
		}
	}
	
	#region New mission stuff
	#region Singleton implementation
	/// <summary>
	/// Returns false and destroys this object's GameObject when an instance already exists, so
	/// Awake stops before subscribing to any events. Otherwise the object is kept across scene
	/// loads and becomes the instance.
	/// </summary>
	bool CreateSingleton()
	{
		if(s_Instance != null)
		{
			Destroy(this.gameObject);
			return false;
		}
		ToolKit.DontDestroyOnLoad(gameObject);
		s_Instance = this;
		return true;
	}
	#endregion

	#region RaidCamp missions
	/// <summary>
	/// Plain data holder for one raid camp mission. Every field starts at an empty string or zero
	/// and is filled from JSON in OnRaidCampMissionListReceived, where a missing key keeps that
	/// default.
	/// </summary>
	public class RaidCampMission 
	{
		string id = string.Empty;
		string name = string.Empty;
		int duration = 0;
		int gold = 0;
		float skullchance = 0.0f;
		int skullmin = 0;
		int skullmax = 0;
		int levelRequirement = 0;
		int price = 0;

		public RaidCampMission() {  }
		public string Id {
			get {
				return id;
			}
			set {
				id = value;
			}
		}
		
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}
		
		public int Duration {
			get {
				return duration;
			}
			set {
				duration = value;
			}
		}
		public int Gold {
			get {
				return gold;
			}
			set {
				gold = value;
			}
		}
		public float Skullchance {
			get {
				return skullchance;
			}
			set {
				skullchance = value;
			}
		}
		public int Skullmin {
			get {
				return skullmin;
			}
			set {
				skullmin = value;
			}
		}
		public int Skullmax {
			get {
				return skullmax;
			}
			set {
				skullmax = value;
			}
		}
		public int LevelRequirement {
			get {
				return levelRequirement;
			}
			set {
				levelRequirement = value;
			}
		}
		public int Price {
			get {
				return price;
			}
			set {
				price = value;
			}
		}
	}
	
	private List<RaidCampMission> _raidCampMissions = null;
	public List<RaidCampMission> RaidCampMissions
	{
		get
		{
			return _raidCampMissions;
		}
	}
	
	/// <summary>
	/// True only when the list exists and holds at least one mission, so an empty dataset counts as
	/// not loaded and keeps DataLoaded false.
	/// </summary>
	public bool RaidCampMissionsLoaded
	{
		get
		{
			return _raidCampMissions != null && _raidCampMissions.Count > 0;
		}
	}

	/// <summary>
	/// IDs of quests collected in this session, added by CollectQuest and CollectGeneralQuest. A
	/// general quest collected that way adds its ID twice, which does not change the result of
	/// Contains.
	/// </summary>
	List<string> m_recentlyCollectedMissions = new List<string>();

	/// <summary>
	/// CheckIndicator uses this to leave just-collected general quests out of the "reward ready"
	/// indicator.
	/// </summary>
	public bool HasBeenRecentlyCollected( string missionId )
	{
		return m_recentlyCollectedMissions.Contains( missionId );
	}

	#endregion
		
	#region Daily missions

	/// <summary>
	/// Comparison for List.Sort over general quests. Nulls sort last, then visible before hidden,
	/// then uncollected before collected, then completed before incomplete, then lower
	/// Rarity._priority first, then higher progress first, and finally ascending ID. The bool
	/// comparisons rely on false sorting before true, which is why some arguments are swapped.
	/// </summary>
	public static int SortGeneralQuests(BaseQuest x, BaseQuest y)
	{
		if (x == null)
		{
			return 1;
		}
		
		if (y == null)
		{
			return -1;
		}
			
		// Priority to visible quests (should always be possible to swap any quest, though..)
		if (x.Visible != y.Visible)
		{
			return y.Visible.CompareTo( x.Visible );
		}
		
		// Priority to not collected
		if (x.Collected != y.Collected)
		{
			return x.Collected.CompareTo(y.Collected);
		}
			
		// Priority to quests that are completed
		float progressX = ((float)x.Progress/(float)x.Rarity._requirement);
		float progressY = ((float)y.Progress/(float)y.Rarity._requirement);
		bool completedX = progressX >= 1.0f;
		bool completedY = progressY >= 1.0f;
		if (completedX != completedY)
		{
			return completedY.CompareTo( completedX );
		}
		
		// Priority by rarity
		if (x.Rarity._priority != y.Rarity._priority)
		{
			// Ascending order, so a quest whose rarity has _priority 1 is listed before one with
			// _priority 2.
			return x.Rarity._priority.CompareTo( y.Rarity._priority );
		}
		
		// If we still are at the same level.. Priority by progess
		if (progressX != progressY)
		{
			return progressY.CompareTo( progressX ); // Negated, more progress is better..
		}
		
		// Final tiebreaker, by ID..
		return x.ID.CompareTo(y.ID);
	}

	/// <summary>
	/// Gets the cost of the swap skull cost.
	/// </summary>
	/// <value>The swap skull cost.</value>
	public int SWAP_SKULL_COST
	{
		get;
		private set;
	}
		
	/// <summary>
	/// Catalogue of timed quest templates from the dataset. Entries are never handed out directly;
	/// RefreshCurrentActiveTimedQuest offers clones of them.
	/// </summary>
	private List<BaseQuest> _timedQuests = null;
	public List<BaseQuest> TimedQuests
	{
		get
		{
			return _timedQuests;
		}
	}
	
	public bool TimedQuestsLoaded
	{
		get
		{
			return _timedQuests != null && _timedQuests.Count > 0;
		}
	}
	
	/// <summary>
	/// The player's timed quests from the server plus earlier active quests that were skipped or
	/// collected. A newly chosen active quest is removed from this list, while a previous active
	/// quest is appended back when it is replaced.
	/// </summary>
	private List<BaseQuest> _currentTimedQuests = null;
	public List<BaseQuest> CurrentTimedQuests
	{
		get
		{
			return _currentTimedQuests;
		}
	}
	
	public bool CurrentTimedQuestsLoaded
	{
		get
		{
			return _currentTimedQuestsLoaded;
		}
	}
		
	/// <summary>
	/// Set only at the end of LoadPlayerQuestsFromJSON and cleared by LoadPlayerQuests;
	/// RefreshCurrentActiveTimedQuest and SaveQuestsData-driven paths depend on it through
	/// PlayerDataLoaded.
	/// </summary>
	private bool _currentTimedQuestsLoaded = false;
	
	private BaseQuest _currentActiveTimedQuest = null;
	public BaseQuest CurrentActiveTimedQuest
	{
		// Reading this has side effects: when the held quest is collected or skipped, a new one is
		// chosen and saved before returning. CheckIndicator reads it once a second, so replacement
		// normally happens there. Right after a collection the refresh finds a collected entry and
		// leaves the quest null.
		get
		{
			if (_currentActiveTimedQuest != null)
			{
				if (_currentActiveTimedQuest.Collected || _currentActiveTimedQuest.Skipped)
				{
					if (RefreshCurrentActiveTimedQuest())
					{
						SaveQuestsData();
					}
				}
			}
				
			return _currentActiveTimedQuest;
		}
	}
	
	/// <summary>
	/// True when the active quest came from the server already visible, set back to false whenever
	/// RefreshCurrentActiveTimedQuest picks a new quest.
	/// </summary>
	public bool CurrentActiveTimedMissionSeen;
	
	/// <summary>
	/// Catalogue of general quests. RefreshGeneralQuest adds these same objects, not clones, into
	/// the current general list, so flags set on one are seen through both lists.
	/// </summary>
	private List<BaseQuest> _generalQuests = null;
	public List<BaseQuest> GeneralQuests
	{
		get
		{
			return _generalQuests;
		}
	}
				
	public bool GeneralQuestsLoaded
	{
		get
		{
			return _generalQuests != null && _generalQuests.Count > 0;
		}
	}
		
	private List<BaseQuest> _currentGeneralQuests = null;	
	public List<BaseQuest> CurrentGeneralQuests
	{
		get 
		{
			return _currentGeneralQuests;
		}
	}
	
	public bool CurrentGeneralQuestsLoaded
	{
		get
		{
			return _currentGeneralQuestsLoaded;
		}
	}
	
	private bool _currentGeneralQuestsLoaded = false;
		
	public static Action<BaseAchievement> onMissionRewardsCollected;
	/// <summary>
	/// Only a completed quest pays out. Skulls and XP are added when the rarity reward is positive,
	/// the quest is marked collected and hidden, an analytics event is logged and the update is
	/// sent immediately. The quest then goes down the timed or general path.
	/// </summary>
	public void CollectQuest( BaseQuest quest)
	{
		if (quest == null || !quest.Completed())
		{
			return;
		}

		// keep track of quest ids the player has collected recently
		m_recentlyCollectedMissions.Add( quest.ID );

		// Taken before any flags change; a quest is treated as timed only when it is the same
		// active timed quest object, so every other quest, including old timed ones, goes down the
		// general path.
		bool isTimedQuest = quest == _currentActiveTimedQuest;
		
		if (quest.Rarity._reward > 0)
		{
			GameManager.Instance.Skulls += quest.Rarity._reward;
		}
		
		if (quest.Rarity._xpReward > 0 )
		{
			GameManager.Instance.XP += quest.Rarity._xpReward;
		}

		quest.Collected = true;
		quest.Visible = false;
		quest.Modified = true;

		PirateEventCreator.DailyMission(quest, false);

		// This direct update is not recorded in pendingRequests, so it does not affect
		// RequestsPending; its reply still runs OnQuestDataSaved.
		NetworkManager.Instance.RequestImmediate(new DailyMissionsUpdateRequest(quest, OnQuestDataSaved));

		bool needSave = false;
		if (isTimedQuest)
		{
			GameManager.Instance.CompletedDailyMissions ++;
			// With the collected quest in _currentTimedQuests the refresh stops at it and returns
			// without picking a new quest, leaving the active quest null until the quests expire
			// on a later load.
			needSave = RefreshCurrentActiveTimedQuest();
		}
		else
		{
			CollectGeneralQuest(quest);
		}
			
		if (needSave)
		{
			SaveQuestsData ();
		}
	}

	/// <summary>
	/// Marks the matching catalogue entry collected, drops the quest from the current list, tops
	/// the list up from the catalogue and saves. The refill skips the quest just collected because
	/// its Collected flag is now set.
	/// </summary>
	void CollectGeneralQuest(BaseQuest quest)
	{
		// Locate the quest in the list of all general quests and mark it as collected
		for (int i=0; i<_generalQuests.Count; i++)
		{
			if (_generalQuests[i] == quest)
			{
				m_recentlyCollectedMissions.Add( _generalQuests[ i ].ID );
				_generalQuests[i].Collected = true;
				_generalQuests[i].Modified = true;
				_generalQuests[i].Visible = false;
				break;
			}
		}

		int listIndex = QuestIndex(_currentGeneralQuests, quest);
		if (listIndex != -1)
		{
			_currentGeneralQuests.RemoveAt( listIndex );
		}

		// Replace the general quest we've just removed
		RefreshGeneralQuest();

		SaveQuestsData ();
	}
	
	public bool SwapCurrentActiveGeneralQuest()
	{
		return true;
	}
	
	/// <summary>
	/// Refuses (returns false) when there is no active timed quest or it is already completed.
	/// Otherwise it marks the quest skipped, deducts SWAP_SKULL_COST skulls, picks a replacement
	/// and saves. The callback parameter is not used.
	/// </summary>
	public bool SwapCurrentActiveTimedQuest(Action<string> callback = null)
	{
		if (_currentActiveTimedQuest == null)
		{
			return false;
		}
		if (_currentActiveTimedQuest.Completed())
		{
			return false;
		}
		
		_currentActiveTimedQuest.Skipped = true;
		_currentActiveTimedQuest.Modified = true;

		PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.DailyMissionSwap, SWAP_SKULL_COST, false, _currentActiveTimedQuest.QuestType.ToString());
		PirateEventCreator.DailyMissionSwap(_currentActiveTimedQuest);

		// Nothing here checks that the player has enough skulls.
		GameManager.Instance.Skulls = GameManager.Instance.Skulls - SWAP_SKULL_COST;

		// The skipped quest stays in _currentTimedQuests, so its QuestType is excluded from the
		// draw both as the previous active type and through QuestExists.
		RefreshCurrentActiveTimedQuest();

		SaveQuestsData();
		return true;
	}
	#endregion
		
	#endregion
		
	/// <summary>
	/// Requires both the timed catalogue and the raid camp list to be non-empty; Update does
	/// nothing until this and PlayerDataLoaded are true.
	/// </summary>
	public bool DataLoaded
	{
		get
		{
			return TimedQuestsLoaded && RaidCampMissionsLoaded;
		}
	}
	
	public bool PlayerDataLoaded
	{
		get
		{
			return CurrentTimedQuestsLoaded;
		}
	}

	/// <summary>
	/// Set once BuildingManager reports a non-empty building list; LoadPlayerQuestsFromJSON waits
	/// on it before refreshing quests, since unlock checks read building levels.
	/// </summary>
	private bool _buildingsLoaded = false;

	/// <summary>
	/// Duplicate instances stop after CreateSingleton, so only the surviving instance resets its
	/// state and subscribes.
	/// </summary>
	void Awake()
	{
		if(CreateSingleton() == false)
		{
			return;
		}
		
		_currentActiveTimedQuest = null;
		_buildingsLoaded = false;
		_currentTimedQuestsLoaded = false;
		_currentGeneralQuestsLoaded = false;
		
		// Default swap price, used until DatabaseValueLoaded replaces it with the server value.
		SWAP_SKULL_COST = 5;


		// Subscribing first and then checking PlayerLoaded covers a player that finished loading
		// before this Awake; OnPlayerLoaded unsubscribes itself, so the handler runs at most once
		// either way.
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		if (GameManager.PlayerLoaded)
			OnPlayerLoaded ();

		BuildingManager.onBuildingsLoaded += OnBuildingsLoaded;
	}
		
	/// <summary>
	/// Calls that arrive with an empty building list are ignored and the subscription kept, so the
	/// first non-empty load is the one that sets _buildingsLoaded.
	/// </summary>
	private void OnBuildingsLoaded(bool bEnemyColony)
	{
		if ( BuildingManager.Instance.dataList.Count == 0 )
		{
			return;
		}

		BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;
		_buildingsLoaded = true;
	}

	/// <summary>
	/// Runs once per instance. The three loads may finish in any order, because
	/// LoadPlayerQuestsFromJSON waits for the catalogue before using it.
	/// </summary>
	private void OnPlayerLoaded()
	{
		GameManager.onPlayerLoaded -= OnPlayerLoaded;
		NetworkManager.Instance.Request( new GameParameterRequest( "DAILY_MISSION_SWAP_PRICE", DatabaseValueLoaded, true ) );

		LoadQuestsList();
		LoadRaidCampMissionList();
		LoadPlayerQuests();
	}

	/// <summary>
	/// Reads a key/value reply; when the key is the swap price, the current cost is passed as the
	/// fallback, so a reply without "value" keeps 5 or the last loaded price.
	/// </summary>
	private void DatabaseValueLoaded(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2);
		string key = json.GetString("key", null);
		if (key == null)
		{
			return;
		}

		switch (key)
		{
		case "DAILY_MISSION_SWAP_PRICE":
			SWAP_SKULL_COST = json.GetInt("value", SWAP_SKULL_COST);
			break;
		}
	}

	/// <summary>
	/// Only the live singleton subscribed to these events, so only it unsubscribes; removing a
	/// handler that was never added has no effect on a delegate.
	/// </summary>
	void OnDestroy()
	{
		if (s_Instance == this)
		{
			GameManager.onPlayerLoaded  -= OnPlayerLoaded;
			BuildingManager.onBuildingsLoaded -= OnBuildingsLoaded;

			LoadConfigDataRequest.OnDataLoaded -= OnRaidCampMissionListLoaded;
			LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
		}
	}
		
	/// <summary>
	/// Empties both catalogue lists, then fills them from the dataset right away if it is already
	/// loaded, or subscribes and requests it. Until the lists refill, TimedQuestsLoaded and
	/// GeneralQuestsLoaded read false.
	/// </summary>
	public void LoadQuestsList()
	{
		if (_timedQuests == null)
		{
			_timedQuests = new List<BaseQuest>();
		}
		else
		{
			_timedQuests.Clear();
		}
			
		if (_generalQuests == null)
		{
			_generalQuests = new List<BaseQuest>();
		}
		else
		{
			_generalQuests.Clear();
		}

		if (LoadConfigDataRequest.dataLoaded)
		{
			OnConfigDataLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnConfigDataLoaded;
			NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false));
		}
	}

	/// <summary>
	/// Unsubscribes first so a later OnDataLoaded raise does not parse the catalogue a second time.
	/// </summary>
	void OnConfigDataLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
		LoadConfigDataRequest.GetDatasetValue("daily_missions", OnQuestsListReceived);
	}

	void OnQuestsListReceived(string data)
	{
		StartCoroutine(LoadQuestsDataFromJSON(new JALROTIA_JSONObject(data, -2)));
	}
	
	/// <summary>
	/// Runs to completion inside StartCoroutine because it never yields after the null check. The
	/// same JSON is read twice, once keeping timed quests and once keeping general quests.
	/// </summary>
	IEnumerator LoadQuestsDataFromJSON(JALROTIA_JSONObject json)
	{
		if (json == null)
		{
			Debug.LogError("Quest list received was invalid");
			yield break;
		}

		PopulateQuestDataFromJSON(json, QuestCategory.TIMED, _timedQuests);
		PopulateQuestDataFromJSON(json, QuestCategory.GENERAL, _generalQuests);
	}
	
	/// <summary>
	/// Parses each entry under "missions" into a BaseQuest and appends it to resultList. Empty
	/// entries, entries that do not parse and entries of another category (unless category is NONE)
	/// are skipped. A quest equal to one already in the list is logged and a delete request for it
	/// is sent to the server instead of adding it.
	/// </summary>
	void PopulateQuestDataFromJSON( JALROTIA_JSONObject json, QuestCategory category, List<BaseQuest> resultList )
	{
		if (json == null)
		{
			Debug.LogError("Daily mission list received was invalid");
			return;
		}

		JALROTIA_JSONObject missionsJson = json.GetField("missions");
		
		if (missionsJson == null || missionsJson.list == null)
		{
			Debug.LogWarning( "No quests received" );
			return;
		}
				
		int jsonCount = missionsJson.Count;
		for (int jsonIter=0; jsonIter<jsonCount; jsonIter++)
		{
			JALROTIA_JSONObject json2 = missionsJson.list[jsonIter];
			// This uses the implicit bool conversion of JALROTIA_JSONObject to skip empty entries.
			if (!json2)
				continue;
			
			BaseQuest receivedQuest = BaseQuest.CreateFromJson (json2);
			
			if (receivedQuest == null)
			{
				continue;
			}

			if (category != QuestCategory.NONE)
			{
				if (receivedQuest.Category != category)
					continue;
			}

			// Equality is by the == used in QuestIndex, so two separately parsed quests count as
			// duplicates only if that comparison treats them as equal.
			int duplicateQuests = QuestIndex (resultList, receivedQuest);
			if (duplicateQuests != -1)
			{
				Debug.LogError("Quest already exists.. Removing:\n" + json2.Print(true) + "\nExisting:\n" + resultList[duplicateQuests].ToString());
				
				NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", receivedQuest.ToJson().Print(false) } }));
			}
			else
				resultList.Add(receivedQuest);
		}
	}
	
	/// <summary>
	/// Clears the player's lists and loaded flags before the request, so PlayerDataLoaded and
	/// CheckIndicator treat player data as missing until the reply is fully processed.
	/// </summary>
	private void LoadPlayerQuests()
	{
		if (_currentTimedQuests == null)
		{
			_currentTimedQuests = new List<BaseQuest>();
		}
		else
		{
			_currentTimedQuests.Clear ();
		}
		
		if (_currentGeneralQuests == null)
		{
			_currentGeneralQuests = new List<BaseQuest>();
		}
		else
		{
			_currentGeneralQuests.Clear ();
		}
		
		_currentTimedQuestsLoaded = false;
		_currentGeneralQuestsLoaded = false;
		
		NetworkManager.Instance.SecureRequest(new PlayerCurrentDailyMissionRequest( GameManager.Instance.PlayerId, OnPlayerQuestsReceived ));
	}
	
	private void OnPlayerQuestsReceived(string data)
	{
		StartCoroutine(LoadPlayerQuestsFromJSON(new JALROTIA_JSONObject(data,-2)));		
	}
		
	/// <summary>
	/// Waits frame by frame for three things: both catalogue lists to hold at least one quest, unit
	/// data from the backend, and the building list. The reply is then split into timed and general
	/// quests and reconciled.
	/// </summary>
	IEnumerator LoadPlayerQuestsFromJSON(JALROTIA_JSONObject json)
	{
		if (json == null)
		{
			Debug.LogError("Player quest request got empty reply");
			yield break;
		}
			
		while(!TimedQuestsLoaded || !GeneralQuestsLoaded) // Need to load the actual available quests first..
		{
			yield return null;
		}

		while(!UnitManager.Instance.IsDataLoadedFromBackend())
		{
			yield return null;
		}

		while ( !_buildingsLoaded )
		{
			yield return null;
		}

		Debug.Log ("Loaded player quests\n" + json.Print(true));
		
		// Both lists were cleared in LoadPlayerQuests, so entries here mean another load filled
		// them in the meantime; the code only logs and then appends.
		if (_currentTimedQuests.Count > 0)
		{
			Debug.LogError ("Timed quests available when there' shouldn't be");
		}
		
		if (_currentGeneralQuests.Count > 0)
		{
			Debug.LogError ("General quests available when there' shouldn't be");
		}
		
		PopulateQuestDataFromJSON(json, QuestCategory.TIMED, _currentTimedQuests);
		PopulateQuestDataFromJSON(json, QuestCategory.GENERAL, _currentGeneralQuests);

		// we should only have two sets of data here. 
		_currentTimedQuestsLoaded = true;
		_currentGeneralQuestsLoaded = true;
								
		// Handle timed quests..
		_currentActiveTimedQuest = null;
		CurrentActiveTimedMissionSeen = false;
		// Expiry is by calendar day in NetworkManager time: a quest created yesterday at 23:00
		// with now at 00:10 today has created (yesterday midnight) < expiredate (today midnight)
		// and is deleted, while one created at 00:05 today is kept.
		DateTime now = NetworkManager.Now;
		DateTime expiredate = new DateTime (now.Year, now.Month, now.Day);
		
		bool anyModified = false;
		bool anyCollected = false;
		// clean up old timed quests, and look for the active timed quest
		for ( int iter=_currentTimedQuests.Count-1; iter>=0; iter-- )
		{
			BaseQuest mission = _currentTimedQuests[iter];
			DateTime created = new DateTime (mission.CreationDate.Year, mission.CreationDate.Month, mission.CreationDate.Day);
			
			// Delete expired quests from server
			if (anyCollected || created < expiredate)
			{
				Debug.LogWarning( "Deleted expired timed quest " + mission.ToString() );
				NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", mission.ToJson().Print(false) } }));
				_currentTimedQuests.RemoveAt(iter);
			}
			// Delete invalid quests
			else if (!mission.Visible && !mission.Skipped && !mission.Collected)
			{
				Debug.LogWarning( "Deleted invalid timed quest " + mission.ToString() );
				NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", mission.ToJson().Print(false) } }));
				_currentTimedQuests.RemoveAt(iter);
			}
			// Candidate for active timed quests..
			else
			{
				// If a mission is collected all we should have is collected missions and no active mission
				if (mission.Collected)
				{
					// So if we find ANY collected missions, any other quest should be deleted (by force)
					anyCollected = true;
					// Uncollected quests are removed from the whole list, and the loop stops
					// because indices below iter may have shifted; the collected quest itself
					// stays, which later keeps RefreshCurrentActiveTimedQuest from picking a new
					// one.
					RemoveUncollectedQuests( _currentTimedQuests );
					// And end the loop and proceed to refreshing the quest and handling general quests.. 
					break;
				}

				else if (mission.Visible)
				{
					// The first visible quest met, counting from the end of the list, becomes
					// active; any further visible one is hidden and flagged for saving.
					if (_currentActiveTimedQuest == null)
					{
						_currentActiveTimedQuest = mission;
						CurrentActiveTimedMissionSeen = true;
					}
					else // Multiple active missions (shouldn't happen, but anyway..)
					{
						mission.Visible = false;
						mission.Modified = true;
						anyModified = true;
					}
				}
			}
		}
		
		// A new timed quest is drawn only when none is active and none was collected today.
		if (_currentActiveTimedQuest == null && (!anyCollected))
		{
			if (RefreshCurrentActiveTimedQuest())
			{
				anyModified = true;
			}
		}
					
		if (RefreshGeneralQuest())
		{
			anyModified = true;
		}
		
		if (anyModified)
		{
			SaveQuestsData ();
		}
	}

	/// <summary>
	/// Deletes from the server and from the list every non-null quest that is not collected,
	/// walking backwards for safe removal; returns whether anything was removed.
	/// </summary>
	bool RemoveUncollectedQuests( List<BaseQuest> list )
	{
		bool foundStuff = false;
		for ( int i=list.Count-1; i>=0; --i )
		{
			BaseQuest quest = list[i];
			if ( quest == null )
				continue;

			if ( !quest.Collected )
			{
				// Something is very wrong!
				Debug.LogWarning( "Deleted uncollected quest " + quest.ToString() );
				NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", quest.ToJson().Print(false) } }));
				list.RemoveAt( i );

				foundStuff = true;
			}
		}

		return foundStuff;
	}
				
	/// <summary>
	/// Same as RemoveUncollectedQuests but for skipped quests. RefreshCurrentActiveTimedQuest uses
	/// it to free skipped types when nothing else can be offered.
	/// </summary>
	bool RemoveSkippedQuests( List<BaseQuest> list )
	{
		bool foundStuff = false;
		for ( int i=list.Count-1; i>=0; --i )
		{
			BaseQuest quest = list[i];
			if ( quest == null )
				continue;

			if ( quest.Skipped )
			{
				// Something is very wrong!
				Debug.LogWarning( "Deleted skipped quest " + quest.ToString() );
				NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", quest.ToJson ().Print( false ) } } ));
				list.RemoveAt( i );

				foundStuff = true;
			}
		}

		return foundStuff;
	}
	
	/// <summary>
	/// Draws a new active timed quest. It needs both the timed catalogue and the player's timed
	/// quests to be loaded, and it returns whether any quest changed and needs saving. The previous
	/// active quest is hidden and kept in _currentTimedQuests. Candidates are uncollected,
	/// unskipped player quests plus clones of catalogue quests that are available, unlocked by
	/// building level, and of a type not already present. One candidate is picked by weight.
	/// </summary>
	bool RefreshCurrentActiveTimedQuest()
	{
		if (!TimedQuestsLoaded || !CurrentTimedQuestsLoaded)
		{
			Debug.LogError( "Trying to refresh active timed quest when quests not loaded" );
			return false;
		}
		
		bool changesMade = false;
		
		// Cache away the current timed quest
		BaseQuest previousActiveQuest = _currentActiveTimedQuest;
		int previousActiveQuestIndex;
		
		if (previousActiveQuest != null)
		{
			// A previous active quest missing from the list is appended, so its type counts in
			// QuestExists and it can be saved as an inactive quest.
			previousActiveQuestIndex = QuestIndex(_currentTimedQuests, previousActiveQuest);
			if (previousActiveQuestIndex == -1)
			{
				previousActiveQuestIndex = _currentTimedQuests.Count;
				_currentTimedQuests.Add(previousActiveQuest);					
			}
				
			previousActiveQuest = _currentTimedQuests[previousActiveQuestIndex];

			if (previousActiveQuest.Visible)
			{
				previousActiveQuest.Visible = false;
				previousActiveQuest.Modified = true;
				changesMade = true;
			}
		}
		
		// Clear out the forced timed quest
		_currentActiveTimedQuest = null;
		
		// Build list to choose from
		List<BaseQuest> availableQuests = new List<BaseQuest>();
		// Any collected entry ends the refresh with no active quest, so the player gets no further
		// timed quest until the collected one expires.
		for (int i=0; i<_currentTimedQuests.Count; i++)
		{
			BaseQuest questInList = _currentTimedQuests[i];
		
			// Ignore invalid quests
			if (questInList == null)
			{
				continue;
			}
			
			// Don't hassle the player with more if they are completed
			if (questInList.Collected)
			{
				// Don't replace one of those, should be handled by HandleRefresh!
				return changesMade;
			}
			
			if (questInList.Skipped)
				// Skip
			{
				continue;			
			}
			
			// Add quest to list of available quests..
			if (QuestIndex(availableQuests, questInList) != -1)
			{
				continue;
			}
			
			availableQuests.Add(questInList);
		}
		
		if (availableQuests.Count > 0)
		{
			Debug.Log( "There was already " + availableQuests.Count + " quests in the current list" );
		}

		// The previous active quest's type is skipped so a swap or collection never offers the
		// same type straight back.
		foreach (BaseQuest quest in _timedQuests)
		{
			if (previousActiveQuest != null && quest.QuestType == previousActiveQuest.QuestType)
			{
				continue;
			}
					
			if (!quest.Available())
			{
				continue;
			}
					
			if (quest.BuildingRequiredTypeForUnlock != eBuildingType.NONE) 
			{
				// A quest tied to a building is offered only when that building's level is at
				// least the unlock level, for example level 3 required and level 2 built means it
				// is skipped.
				int buildingLvl = BuildingManager.Instance.GetBuildingLevel (quest.BuildingRequiredTypeForUnlock);
					
				if (buildingLvl < quest.BuildingRequiredLevelForUnlock)
				{
					continue;
				}
			}
			
			if (QuestIndex(availableQuests, quest) != -1)
			{
				continue;
			}

			if (QuestExists(_currentTimedQuests, quest.QuestType) )
			{
				continue;
			}
			
			// Catalogue entries are cloned so flags and progress on the player's quest do not
			// change the template.
			BaseQuest newQuest = quest.CreateClone();
			availableQuests.Add(newQuest);
		}		
			
		// If we don't have any quests, clear away skipped quests and try again..
		if (availableQuests.Count == 0)
		{
			if (RemoveSkippedQuests( _currentTimedQuests ) )
			{
				return RefreshCurrentActiveTimedQuest();
			}
		}
		
		// New implementation - choose a timed quest based on weights..

		availableQuests.Sort(SortByWeight);
		// calculate total weight value sum of currently available quests in the list -
		// used to calculate what quest we should be rolling
		int weightSum = 0;
		for (int i=0; i<availableQuests.Count; i++)
		{
			BaseQuest quest = availableQuests[i];
			weightSum += quest.Rarity._weight;
		}
			
		// This gives us the quest we should start selecting from!
		int chosenWeight = UnityEngine.Random.Range(0, weightSum);
		
		// This tells us the weight of the quest we're currently looking at..
		int runningWeight = 0;
			
		// This will store our chosen quest
		BaseQuest chosenQuest = null;
		
		// Find the first quest that has a weight sum greater than the value chosen
		for (int i=0; i<availableQuests.Count; i++)
		{
			BaseQuest quest = availableQuests[i];
			
			if (runningWeight <= chosenWeight)
			{
				chosenQuest = quest;
				runningWeight += quest.Rarity._weight;
			}
			else
			{
				break;
			}
		}
			
		// If we've found a quest, process it!
		if (chosenQuest != null)
		{
			_currentActiveTimedQuest = chosenQuest;
			_currentActiveTimedQuest.CreationDate = NetworkManager.Now;
			_currentActiveTimedQuest.Visible = true;
			_currentActiveTimedQuest.Modified = true;
			changesMade = true;
			
			Debug.Log ("Selected new timed quest " + _currentActiveTimedQuest.ToString());

			// The chosen quest is removed from the player list because it is now held only as the
			// active quest; SaveQuestsData saves it separately.
			for (int i=_currentTimedQuests.Count-1; i>=0; i--)
			{
				BaseQuest tmpQuest = _currentTimedQuests[i];
				if (tmpQuest == _currentActiveTimedQuest)
				{
					_currentTimedQuests.RemoveAt( i );
				}
			}

			CurrentActiveTimedMissionSeen = false;
		}
		
		return changesMade;
	}
		
	/// <summary>
	/// Ascending by rarity weight; it only fixes the order the weighted draw walks through, not the
	/// odds.
	/// </summary>
	static public int SortByWeight(BaseQuest x, BaseQuest y)
	{
		return x.Rarity._weight.CompareTo( y.Rarity._weight );
	}

	/// <summary>
	/// Adds every available, uncollected catalogue general quest not already present to the current
	/// list, then sorts it with SortGeneralQuests. Returns whether anything was added; an empty
	/// result only logs a warning.
	/// </summary>
	private bool RefreshGeneralQuest()
	{
		if (!GeneralQuestsLoaded || !CurrentGeneralQuestsLoaded)
		{
			Debug.LogError( "Trying to refresh active general quest when quests not loaded" );
			return false;
		}

		bool changesMade = false;
		for(int i=0; i<_generalQuests.Count; i++)
		{
			BaseQuest quest = _generalQuests[i];
			if (!quest.Available())
			{
				continue;
			}

			if (QuestIndex(_currentGeneralQuests, quest) != -1)
			{
				continue;
			}

			if( quest.Collected ) // because we might have just collected it, just because the collected list 
								  // on the server hasn't been updated yet
			{
				continue;
			}

			_currentGeneralQuests.Add (quest);
			changesMade = true;
		}
		
		if (_currentGeneralQuests.Count == 0)
		{
			Debug.LogWarning( "No current general quests found" );
			return changesMade;
		}

		_currentGeneralQuests.Sort( SortGeneralQuests );

		return changesMade;
	}
	
	/// <summary>
	/// Linear search using the == comparison of BaseQuest; returns -1 for a null list or no match.
	/// With onlyUncollected, collected entries are never matched.
	/// </summary>
	private int QuestIndex(List<BaseQuest> searchList, BaseQuest searchQuest, bool onlyUncollected=false)
	{
		if (searchList == null)
		{
			return -1;
		}
		
		for (int i=0; i<searchList.Count; i++)
		{
			BaseQuest searchResult = searchList[i];
			if (onlyUncollected && searchResult.Collected)
			{
				continue;
			}
			
			if (searchResult == searchQuest)
			{
				return i;
			}
		}
		
		return -1;
	}

	/// <summary>
	/// Like QuestIndex but matches on QuestType only, so any quest of that type, skipped or
	/// collected included, counts unless onlyUncollected is set.
	/// </summary>
	private bool QuestExists(List<BaseQuest> searchList, MissionManager.QuestTypes searchType, bool onlyUncollected=false)
	{
		if (searchList == null)
		{
			return false;
		}
		
		for (int i=0; i<searchList.Count; i++)
		{
			BaseQuest searchResult = searchList[i];
			if (onlyUncollected && searchResult.Collected)
			{
				continue;
			}
			
			if (searchResult.QuestType == searchType)
			{
				return true;
			}
		}
		
		return false;
	}
	/// <summary>
	/// Sets Modified on the active timed quest and on every entry of _currentTimedQuests equal to
	/// quest; returns true if any of them matched.
	/// </summary>
	private bool SetPlayerQuestModified(BaseQuest quest, bool status)
	{
		bool result = false;
		if (_currentActiveTimedQuest == quest)
		{
			result = true;
			_currentActiveTimedQuest.Modified = status;
			if (!status)
			{
				_currentActiveTimedQuest.ID = quest.ID;
			}
		}
		
		if (_currentTimedQuests != null)
		{
			for (int k=0; k<_currentTimedQuests.Count; k++)
			{
				BaseQuest tq = _currentTimedQuests[k];
				if (tq == quest)
				{
					result = true;
					tq.Modified = status;
					if (!status)
					{
						tq.ID = quest.ID;
					}
				}
			}
		}
		
		return result;
	}
		
	#region Raid Camp Mission
	
	/// <summary>
	/// Same load pattern as LoadQuestsList: clear the list, then parse now or subscribe and request
	/// the dataset. RaidCampMissionsLoaded stays false until the reply adds at least one mission.
	/// </summary>
	public void LoadRaidCampMissionList()
	{
		if (_raidCampMissions == null)
		{
			_raidCampMissions = new List<RaidCampMission> ();
		}
		else
		{
			_raidCampMissions.Clear ();
		}

		if( LoadConfigDataRequest.dataLoaded )
		{
			OnRaidCampMissionListLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnRaidCampMissionListLoaded;
			NetworkManager.Instance.Request( new LoadConfigDataRequest( "/dataset", false ) );
		}
	}

	void OnRaidCampMissionListLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnRaidCampMissionListLoaded;
		LoadConfigDataRequest.GetDatasetValue( "raidcampmissions", OnRaidCampMissionListReceived );
	}
	
	/// <summary>
	/// Builds one RaidCampMission per non-null entry under "raidcamp_missions", appending to the
	/// cleared list.
	/// </summary>
	void OnRaidCampMissionListReceived(string data)
	{
		JALROTIA_JSONObject missionsJson = new JALROTIA_JSONObject(data, -2);
		
		if (missionsJson == null)
		{
			Debug.LogError("Raid camp mission list received was invalid");
			return;
		}
		
		JALROTIA_JSONObject jsonMissions = missionsJson.GetField("raidcamp_missions");
		
		if (jsonMissions == null || jsonMissions.list == null)
		{
			Debug.LogWarning( "No raid camp missions received" );
			return;
		}
		
		int jsonCount = jsonMissions.list.Count;
		for (int jsonIter=0; jsonIter<jsonCount; jsonIter++)
		{
			JALROTIA_JSONObject json = jsonMissions.list[jsonIter];
			if (json == null)
				continue;
			
			RaidCampMission rcm = new RaidCampMission();
			// Each getter is given the object's current default as the fallback, so a missing key
			// leaves an empty string or zero.
			rcm.Id = json.GetString ("_id", rcm.Id);
			rcm.Name = json.GetString ("name", rcm.Name);
			rcm.Duration = json.GetInt ("duration", rcm.Duration);
			rcm.Gold = json.GetInt ("gold", rcm.Gold);
			rcm.Skullchance = json.GetFloat ("skullchance", rcm.Skullchance);
			rcm.Skullmin = json.GetInt ("skullmin", rcm.Skullmin);
			rcm.Skullmax = json.GetInt ("skullmax", rcm.Skullmax);
			rcm.LevelRequirement = json.GetInt ("level_requirement", rcm.LevelRequirement);
			rcm.Price = json.GetInt ("price", rcm.Price);
			
			_raidCampMissions.Add (rcm);
		}
	}
	
	#endregion // Raid Camp Mission

	#region Helpers
	
	/// <summary>
	/// True while updates sent by SaveQuestsData have not yet been answered through
	/// OnQuestDataSaved.
	/// </summary>
	public bool RequestsPending
	{
		get
		{
			return pendingRequests.Count > 0;
		}
	}
	
	/// <summary>
	/// Starts at MinValue, so the first non-important save is not throttled.
	/// </summary>
	private DateTime NextDailyMissionSaveTime = DateTime.MinValue;
	List<int> pendingRequests = new List<int>();

	/// <summary>
	/// Set at the start of every save attempt and cleared only when the attempt reaches the end, so
	/// a throttled or empty attempt leaves it set for Update and OnApplicationPause to retry.
	/// </summary>
	internal bool SaveScheduled=false;
	
	/// <summary>
	/// Sends one update request per quest whose Modified flag is set: the active timed quest first,
	/// then the other timed quests, then the general quests. A non-important call made before
	/// NextDailyMissionSaveTime only marks the save as scheduled.
	/// </summary>
	public void SaveQuestsData(bool important = true) 
	{
		SaveScheduled = true;
		if (!important && NetworkManager.Now < NextDailyMissionSaveTime)
		{
			return;
		}

		// Nothing is sent when there is no active quest and both player lists are empty or null.
		if (_currentActiveTimedQuest == null)
		{
			if (_currentTimedQuests == null || _currentTimedQuests.Count == 0)
			{
				if (_currentGeneralQuests == null || _currentGeneralQuests.Count == 0)
				{
					return;
				}
			}
		}
		
		// Every real save moves the throttle window UpdateDelay seconds (3 by default) ahead, for
		// example a save at 12:00:00 blocks non-important saves until 12:00:03.
		NextDailyMissionSaveTime = NetworkManager.Now + new TimeSpan (0, 0, UpdateDelay);
		if (_currentActiveTimedQuest != null && _currentActiveTimedQuest.Modified) 
		{
			// The flag is cleared before the request, so a change made while the request is in
			// flight sets it again and is picked up by the next save.
			_currentActiveTimedQuest.Modified = false;			
			Debug.LogWarning( "Saving active timed quest data: " + _currentActiveTimedQuest.ToString());
			int pendingRequest = NetworkManager.Instance.RequestImmediate(new DailyMissionsUpdateRequest(_currentActiveTimedQuest, OnQuestDataSaved));
			pendingRequests.Add (pendingRequest);
		}

		for (int i=0; i<_currentTimedQuests.Count; i++)
		{
			BaseQuest quest = _currentTimedQuests[i];
			if (quest == _currentActiveTimedQuest)
			{
				continue; // Saved above explicitly..
			}
			
			if (quest.Modified)
			{
				quest.Modified = false;
				Debug.LogWarning( "Saving modified inactive timed quest data: " + quest.ToString());
				int pendingRequest = NetworkManager.Instance.RequestImmediate(new DailyMissionsUpdateRequest(quest, OnQuestDataSaved));
				pendingRequests.Add (pendingRequest);
			}
		}
		
		for (int i=0; i<_currentGeneralQuests.Count; i++)
		{
			BaseQuest quest = _currentGeneralQuests[i];
			if (quest.Modified)
			{
				quest.Modified = false;
				Debug.LogWarning( "Saving modified general quest data: " + quest.ToString());
				int pendingRequest = NetworkManager.Instance.RequestImmediate(new DailyMissionsUpdateRequest(quest, OnQuestDataSaved));
				pendingRequests.Add (pendingRequest);
			}
		}

		SaveScheduled = false;
	}
	
	/// <summary>
	/// Reply handler for quest updates. It drops the request ID from pendingRequests, then, unless
	/// the reply is the literal text "null", parses the returned quest and gives its server ID to
	/// the matching local quest. Further timed matches are deleted as duplicates.
	/// </summary>
	void OnQuestDataSaved(string data, int requestId)
	{
		// And "confirm" that the request has been completed stop using it
		
		if (requestId != -1)
		{
			for (int i=0; i<pendingRequests.Count; i++)
			{
				if (pendingRequests[i] == requestId)
				{
					pendingRequests.RemoveAt(i);
					break;
				}
			}
		}
		
		// A "null" body returns before any ID is copied back, so local quests keep whatever ID
		// they already had.
		if (data == "null")
		{
			Debug.LogWarning( "Quest was updated succesfully" );
			return;
		}
		
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2);
		
		BaseQuest receivedQuest = BaseQuest.CreateFromJson(json);
		
		if (receivedQuest == null)
		{
			return;
		}
		
		// The reply is matched to local quests with ==. For timed quests, the first match takes
		// the server ID and any later matches are deleted as duplicates; the active quest, also
		// held in the list after a load, is one quest.
		if (receivedQuest.Category == QuestCategory.TIMED)
		{		
			bool foundQuest = false;
			if (_currentActiveTimedQuest == receivedQuest)
			{
				Debug.LogWarning ("Current active timed quest id received for " + receivedQuest.QuestType);
				_currentActiveTimedQuest.ID = receivedQuest.ID;
				_currentActiveTimedQuest.Modified = false;
				foundQuest = true;
			}
			
			// Lookup the quest..
			for (int i=_currentTimedQuests.Count-1; i>=0; i--)
			{
				BaseQuest quest = _currentTimedQuests[i];
				if (quest == receivedQuest && !ReferenceEquals(quest, _currentActiveTimedQuest))
				{
					if (foundQuest)
					{
						// Duplicate..
						Debug.LogWarning ("Removing duplicate timed quest\n" + quest.ToString());
						NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", quest.ToJson().Print(false) } }));
						_currentTimedQuests.RemoveAt(i);
					}
					else
					{
						Debug.LogWarning ("Timed quest id received for " + receivedQuest.QuestType);
						quest.ID = receivedQuest.ID;
						quest.Modified = false;
						foundQuest = true;
					}
				}
			}
		}
		else if (receivedQuest.Category == QuestCategory.GENERAL)
		{
			// Stops at the first match found from the end of the list, so only that entry takes
			// the ID.
			bool foundQuest = false;
			// Lookup the quest..
			for (int i=_currentGeneralQuests.Count-1; i>=0; i--)
			{
				BaseQuest quest = _currentGeneralQuests[i];
				if (quest == receivedQuest)
				{
					if (foundQuest)
					{
						Debug.LogWarning ("Removing duplicate general quest\n" + quest.ToString());
						NetworkManager.Instance.RequestImmediate(new DailyMissionsDeleteRequest(GameManager.Instance.PlayerId, new System.Collections.Hashtable { { "mission", quest.ToJson().Print(false) } }));
						_currentGeneralQuests.RemoveAt(i);
					}
					else
					{						
						Debug.LogWarning ("General quest id received for " + receivedQuest.QuestType);
						quest.ID = receivedQuest.ID;
						quest.Modified = false;
						foundQuest = true;
						return; // Only one quest of each type supported for generals..!
					}
				}
			}
		}
	}

	/// <summary>
	/// Defaults to DateTime.MinValue, so the indicator check runs on the first frame that has data
	/// loaded.
	/// </summary>
	private System.DateTime m_nextIndicatorUpdateTime;
	/// <summary>
	/// Does nothing until the catalogue, raid camp list and player quests are all loaded.
	/// </summary>
	void Update()
	{				
		if (!DataLoaded || !PlayerDataLoaded)
		{
			return;
		}
		
		// A scheduled save is retried only while the current time is still before
		// NextDailyMissionSaveTime.
		if (SaveScheduled && NetworkManager.Now < NextDailyMissionSaveTime)
		{
			SaveQuestsData ();
		}

		// check if mission indicator needs visibility update
		if( NetworkManager.Now > m_nextIndicatorUpdateTime )
		{
			// only run this check once a second
			m_nextIndicatorUpdateTime = NetworkManager.Now.AddSeconds( 1 );
			CheckIndicator();
		}
	}

	/// <summary>
	/// immediate maps to SaveQuestsData's important flag, so false lets the throttle apply.
	/// </summary>
	public void SaveData(bool immediate = true)
	{
		SaveQuestsData( immediate );
	}

	/// <summary>
	/// Seconds added to NextDailyMissionSaveTime after each save.
	/// </summary>
	internal int UpdateDelay=3;
	
	/// <summary>
	/// Waits three seconds, or the "mission_send_delay" app parameter when present, then sends
	/// _queuedMissionInfo if one is set and clears it.
	/// </summary>
	IEnumerator DelayedMissionSave()
	{
		float delay = 3.0f;
		if ( LocalGame.HasAppParameter( "mission_send_delay" ) )
		{
			delay = LocalGame.GetAppParameterValue( "mission_send_delay" ).n;
		}

		yield return Yielders.Get( delay );

		if( _queuedMissionInfo != null )
		{
			NetworkManager.Instance.RequestImmediate( _queuedMissionInfo );
		}
		_queuedMissionInfo = null;
	}

	/// <summary>
	/// Only the pause transition is handled: the queued mission request and any scheduled quest
	/// save are sent before the app goes to the background.
	/// </summary>
	void OnApplicationPause( bool bPause )
	{
		if( !bPause )
			return;

		if( _queuedMissionInfo != null )
		{
			NetworkManager.Instance.RequestImmediate( _queuedMissionInfo );
			_queuedMissionInfo = null;
		}

		if( SaveScheduled )
			SaveQuestsData();
	}

	private MissionSaveRequest _queuedMissionInfo;

	/// <summary>
	/// Works out whether a reward is ready to collect and shows that on the HUD panel and the
	/// mansion building, when they exist. A reward is ready when the active timed quest or a
	/// general quest not collected this session is completed but not yet collected.
	/// </summary>
	void CheckIndicator()
	{
		// no point trying to display an indicator if player missions aren't loaded yet
		if(!PlayerDataLoaded  )
		{
			return;
		}

		// if we collected the mission already but not yet taken the reward, show indicator
		bool hasCompletedCollectableMissions = false;
		// Goes through the property rather than the field, so reading it may replace a collected
		// or skipped active quest and save.
		BaseQuest quest = CurrentActiveTimedQuest;
		if(!hasCompletedCollectableMissions && quest != null)
		{
			if( quest.Completed() && !quest.Collected )
			{
				hasCompletedCollectableMissions = true;
			}
		}

		if (!hasCompletedCollectableMissions)
		{
			for( int i = 0; i < CurrentGeneralQuests.Count; i++ )
			{
				if( Instance.HasBeenRecentlyCollected( CurrentGeneralQuests[i].ID ) )
					continue;

				if( CurrentGeneralQuests[i].Completed() && !CurrentGeneralQuests[i].Collected )
				{
					hasCompletedCollectableMissions = true;
					break;
				}
			}
		}

		if( HUDPanel.instance )
		{
			HUDPanel.instance.ShowMissionIndicator(hasCompletedCollectableMissions ? 1 : 0);
		}

		// The mansion type is resolved through GetCorrectBuildingType and the result cast with as,
		// so a missing or differently typed building leaves the mansion indicator untouched.
		BuildingMansion mansion = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.MANSION)) as BuildingMansion;
		if( mansion )
		{
			mansion.ShowMissionIndicator(hasCompletedCollectableMissions);
		}
	}

	void OnEventCompleted(string data)
	{
	}
	
	/// <summary>
	/// Replaces the stats dictionary with an empty one using the same comparer; it does not touch
	/// quest progress.
	/// </summary>
	internal void Reset()
	{
		stats = new Dictionary<StatsTypes, int>( StatsTypesComparer.Instance );
	}

	#region New mission stuff
	private Dictionary<StatsTypes,int> stats = new Dictionary<StatsTypes, int>(StatsTypesComparer.Instance);
	
	/// <summary>
	/// Stores value as the stat's total and saves. A value of 0 is ignored, so this method cannot
	/// reset a stat to zero; Reset clears all stats instead.
	/// </summary>
	public void SetStat(StatsTypes type, int value)
	{
		if (stats == null)
			return;
		
		if(value == 0)
			return;
		
		if (!stats.ContainsKey(type))
			stats.Add (type, value);
		else
			stats[type] = value;		
		
		SaveData (true);
	}
	
	/// <summary>
	/// Adds a positive amount to a stat, ignoring NONE and amounts of 0 or less. For the eight stat
	/// types in the switch, the amount is also passed to each current general quest and the active
	/// timed quest. Other stats are only counted. Every accepted call ends with a save.
	/// </summary>
	public void IncStat(StatsTypes type, int amount)
	{
		if (amount <= 0)
			return;
		
		if (stats == null)
			return;
		
		if (type == StatsTypes.NONE)
			return ;
		
		if (!stats.ContainsKey(type))
			stats.Add (type, amount);
		else
			stats[type] += amount;

		// A copy is iterated, with the active timed quest added at the end. _currentGeneralQuests
		// must be non-null here, since the List constructor throws on a null source.
		List<BaseQuest> list = new List<BaseQuest>(_currentGeneralQuests);
		if(_currentActiveTimedQuest != null)
				list.Add(_currentActiveTimedQuest);

		for(int i = 0; i < list.Count; i++)
		{
			BaseQuest quest = list[i];
			if(quest == null)
				continue;
			
			switch(type)
			{
			case StatsTypes.GOLD_COLLECTED:
				quest.AddGoldCollected(amount);
				break;
			case StatsTypes.RUM_COLLECTED:
				quest.AddRumCollected(amount);
				break;
			case StatsTypes.GOLD_LOOTED:
				quest.AddGoldLooted(amount);
				break;
			case StatsTypes.RUM_LOOTED:
				quest.AddRumLooted(amount);
				break;
			case StatsTypes.ENEMIES_RAIDED:
				quest.PlayerRaided(amount);
				break;
			case StatsTypes.STARS_COLLECTED:
				quest.PveStarsGained(amount);
				break;
			case StatsTypes.UNITS_UPGRADED:
				quest.AddUnitUpgraded(amount);
				break;
			case StatsTypes.GIFTS_GIVEN:
				quest.PlayerGifted(amount);
				break;
			}
		}
		SaveData (true);
	}
	
	/// <summary>
	/// Returns 0 for a stat never set and when the dictionary is missing.
	/// </summary>
	public int GetStat(StatsTypes type)
	{
		if (stats == null)
			return 0;
		
		if (!stats.ContainsKey(type))
			return 0;
		return stats[type];
	}
	
	/// <summary>
	/// CRAZY_CANNONEER is counted under the SEADOGS stat, and FIRST_MAID has no entry, so a
	/// building destroyed by a FIRST_MAID only logs a warning in BuildingDestroyed.
	/// </summary>
	static private void InitUnitBuildingDestroyedStat()
	{
		_UnitBuildingDestroyedStat = new Dictionary<UnitTypes, StatsTypes>(UnitTypesComparer.Instance);
		_UnitBuildingDestroyedStat.Add(UnitTypes.SCALLYWAG, StatsTypes.SCALLYWAG_DESTROYED_BUILDING);
	    _UnitBuildingDestroyedStat.Add(UnitTypes.SCOUNDRELL, StatsTypes.SCOUNDRELS_DESTROYED_BUILDING);
	    _UnitBuildingDestroyedStat.Add(UnitTypes.CLUBBER, StatsTypes.CLUBBERS_DESTROYED_BUILDING);
        _UnitBuildingDestroyedStat.Add(UnitTypes.CRAZY_CANNONEER, StatsTypes.SEADOGS_DESTROYED_BUILDING);
        _UnitBuildingDestroyedStat.Add(UnitTypes.CANNON_UNIT, StatsTypes.CANNONS_DESTROYED_BUILDING);
        _UnitBuildingDestroyedStat.Add(UnitTypes.ZEPPELIN, StatsTypes.ZEPPELINS_DESTROYED_BUILDING);
        _UnitBuildingDestroyedStat.Add(UnitTypes.SAPPER, StatsTypes.SAPPERS_DESTROYED_BUILDING);
        _UnitBuildingDestroyedStat.Add(UnitTypes.CALICO_KONG, StatsTypes.CALICO_KONGS_DESTROYED_BUILDING);
	}
	
	/// <summary>
	/// Covers nine unit types, including FIRST_MAID; CRAZY_CANNONEER maps to SEADOGS_TRAINED. Units
	/// not listed reach the warning in UnitCreated.
	/// </summary>
	static private void InitUnitToTrainingStat()
	{
		_UnitToTrainingStat = new Dictionary<UnitTypes, StatsTypes>(UnitTypesComparer.Instance);
		_UnitToTrainingStat.Add(UnitTypes.SCALLYWAG, StatsTypes.SCALLYWAGS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.SCOUNDRELL, StatsTypes.SCOUNDRELS_TRAINED);
	    _UnitToTrainingStat.Add(UnitTypes.CLUBBER, StatsTypes.CLUBBERS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.CRAZY_CANNONEER, StatsTypes.SEADOGS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.CANNON_UNIT, StatsTypes.CANNONS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.ZEPPELIN, StatsTypes.ZEPPELINS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.FIRST_MAID, StatsTypes.FIRST_MAIDS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.SAPPER, StatsTypes.SAPPERS_TRAINED);
        _UnitToTrainingStat.Add(UnitTypes.CALICO_KONG, StatsTypes.CALICO_KONGS_TRAINED);
	}

	/// <summary>
	/// Each current quest gets the unit type and amount directly, then the per-unit training stat
	/// is raised. That stat is not in IncStat's switch, so quests are not counted twice.
	/// </summary>
	internal void UnitCreated(UnitTypes unit, int amount)
	{
		List<BaseQuest> list = new List<BaseQuest>(_currentGeneralQuests);
		if(_currentActiveTimedQuest != null)
			list.Add(_currentActiveTimedQuest);
		for(int i = 0; i < list.Count; i++)
		{
			BaseQuest quest = list[i];
			if(quest == null)
				continue;

			quest.AddUnitTrained(unit, amount);
		}
		
		StatsTypes statType;
		if (UnitToTrainingStat.TryGetValue(unit, out statType))
		{
			IncStat(statType, amount);
		}
		else
		{
			Debug.LogWarning ("UnitCreated stat type not found for unit " + unit.ToString());
		}
	}
			
	/// <summary>
	/// Counts one destroyed building per call on every current quest, and a second time through the
	/// leader variant while the squad's leader is spawned. It then raises BUILDINGS_DESTROYED and
	/// the destroying unit's stat. Neither stat is forwarded to quests by IncStat.
	/// </summary>
	internal void BuildingDestroyed(eBuildingType building, UnitTypes unit)
	{
		List<BaseQuest> list = new List<BaseQuest>(_currentGeneralQuests);
		if(_currentActiveTimedQuest != null)
			list.Add(_currentActiveTimedQuest);
		for(int i = 0; i < list.Count; i++)
		{
			BaseQuest quest = list[i];
			if(quest == null)
				continue;
			
			quest.AddBuildingDestroyed(building, 1);

			if( SquadManager.Instance.IsLeaderSpawned )
			{
				quest.AddBuildingDestroyedWithLeader(building, LeaderManager.Instance.Leader, 1);
			}
		}
		
		IncStat(StatsTypes.BUILDINGS_DESTROYED, 1);
		
		StatsTypes statType;
		if (UnitBuildingDestroyedStat.TryGetValue(unit, out statType))
		{
			IncStat(statType, 1);
		}
		else
		{
			Debug.LogWarning ("UnitBuilding Destroyed stat type not found for unit " + unit.ToString());
		}
	}

	/// <summary>
	/// Only forwards the consumable type and amount to the current quests; no stat is recorded and
	/// nothing is saved here.
	/// </summary>
	internal void UseConsumable(PowerupType type, int amount)
	{
		List<BaseQuest> list = new List<BaseQuest>(_currentGeneralQuests);
		if(_currentActiveTimedQuest != null)
			list.Add(_currentActiveTimedQuest);
		for(int i = 0; i < list.Count; i++)
		{
			BaseQuest quest = list[i];
			if(quest == null)
				continue;

			quest.AddConsumableUsed(type, amount);
		}
	}
		
	/// <summary>
	/// Only forwards the chest ID to the current quests; no stat is recorded and nothing is saved
	/// here.
	/// </summary>
	internal void ChestPurchased(string chestId)
	{
		List<BaseQuest> list = new List<BaseQuest>(_currentGeneralQuests);
		if(_currentActiveTimedQuest != null)
			list.Add(_currentActiveTimedQuest);
		for(int i = 0; i < list.Count; i++)
		{
			BaseQuest quest = list[i];
			if(quest == null)
				continue;

			quest.ChestPurchased(chestId);
		}		
	}
	
	#endregion
	#endregion
}
