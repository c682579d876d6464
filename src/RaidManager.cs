/*
 * Runs one battle against an enemy base or a campaign camp and keeps its running tally of
 * destroyed buildings, loot, XP, spawned and lost units, and time. The object is a single instance
 * that survives scene loads. Once the network is authenticated it fetches tuning values from the
 * server into its fields. InitRaid records which buildings count toward progress, resets every
 * counter, assigns raidable gold and rum to buildings, and starts UpdateRaidStatus, which checks
 * each frame for the end of the battle and then raises RaidEnd. Other code reports events during
 * play and calls AfterAttack, CalculateNotoriety, GiveLoot and RaidEnded afterwards.
 * CalculateNotoriety starts a chain of server callbacks: OnNotorietyUpdated, then AddAttack, then
 * OnAttackAdded.
 */
using UnityEngine;

using DeltaDNA;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

public class RaidManager : MonoBehaviour
{
	/// <summary>
	/// The single live instance, assigned in Awake. OnDestroy only removes the event handlers when
	/// the destroyed object is this instance.
	/// </summary>
	private static RaidManager s_Instance = null;
    /// <summary>
    /// These three defaults are combined in Awake into a limit of 0h 4m 0s. That limit stays in use
    /// until the RAID_TIME_SECONDS reply replaces maxRaidTime.
    /// </summary>
    private int raidHoursMax = 0;
    private int raidMinutesMax = 4;
    private int raidSecondsMax = 0;
	/// <summary>
	/// The buildings that count toward progress, filled by InitRaid. The list size is the
	/// denominator of RaidProgressPercent, and AreBuildingsAlive scans the list to decide whether
	/// every target is down.
	/// </summary>
	private List<Building> m_EnemyBuildings = new List<Building>();
	/// <summary>
	/// The raid length for future raids. InitRaid copies it into maxRaidTimeTemp, so a server reply
	/// that arrives mid-battle does not change the running raid.
	/// </summary>
	public TimeSpan maxRaidTime;
	
	private int m_iDestroydEnemyBuildings = 0;
	private int m_iKilledEnemySoldiers = 0;
    /// <summary>
    /// Makes GiveAdLootBonus pay out at most once per raid. InitRaid resets it.
    /// </summary>
    private bool _adLootReceived = false;
    
    public enum AttackType { REGULAR_PVP_BATTLE, BRAWL_MATCH }

    /// <summary>
    /// Invoked by GiveAdLootBonus with the bonus gold, the bonus rum and 0.
    /// </summary>
    public static Action<int, int, int> onBattleAdSeen;

	/// <summary>
	/// Chest tallies are kept apart from building loot. Chest gold is paid out in GiveLoot and
	/// counted in the ad bonus, while skulls, pearls and specials are only reported.
	/// </summary>
	private int m_iGoldFromChests = 0;
    private int m_iSkullsFromChests = 0;
    private int m_iPearlsFromChests = 0;
    private int m_iSpecialFromChests = 0;
    private int m_iChestsPickedUp = 0;
	/// <summary>
	/// Loot taken from buildings. AddCollectedGold and AddCollectedRum leave these at zero in brawl
	/// matches.
	/// </summary>
	private int m_iCollectedGold = 0;
	private int m_iCollectedRum = 0;
    private int m_iCollectedExp = 0;
    private int m_iNotorietyGained = 0;
	/// <summary>
	/// The raidable totals fixed when the raid starts. GetAvailableGold and GetAvailableRum
	/// subtract the collected amounts from them to show what is left.
	/// </summary>
	private int m_iAvailableGold = 0;
	private int m_iAvailableRum = 0;
    private int m_iAvailableNotoriety = 0;
    /// <summary>
    /// The start time read from NetworkManager.Now. GetRaidTime measures elapsed time from it.
    /// </summary>
    private DateTime m_dtRaidStarted;
	/// <summary>
	/// True from InitRaid or StartRaid until StopRaid. While it is false, both the elapsed time and
	/// the remaining time read as zero.
	/// </summary>
	internal bool startRaidTimer = false;
	/// <summary>
	/// Makes AfterAttack send a shield time of 1 at most once per raid.
	/// </summary>
	private bool m_bShieldActivated = false;
	/// <summary>
	/// Set by InstantFinish. UpdateRaidStatus copies it into raidFinishedStatus at the start of
	/// every check.
	/// </summary>
	private bool m_bInstantFinish = false;
    private bool m_bConquered = false;
    /// <summary>
    /// Set when a mansion of either faction is destroyed. It is worth one star in GetStarAmount.
    /// </summary>
    private bool m_bMainbuildingDestroyed = false;
    private int m_iGoldFlowAmount = 0;
    private string m_LastAttackId = string.Empty;
    /// <summary>
    /// Three values in turn: 5 here, 6 once Start runs, and then the XP_PER_DESTROYED_BUILDING
    /// value from the server when it arrives.
    /// </summary>
    private int _xpPerBuilding = 5;
    /// <summary>
    /// Both dictionaries are recreated in InitRaid with UnitTypesComparer. Until then they are
    /// null, so UnitSpawned and UnitLost ignore calls made before the first raid.
    /// </summary>
    private Dictionary<UnitTypes, int> spawnedUnits;
    private Dictionary<UnitTypes, int> lostUnits;
    private BattleHudAnimation animations;

    /// <summary>
    /// Rebuilt in InitRaid from the player's cards that currently have damage above zero, keyed by
    /// card name.
    /// </summary>
    public Dictionary<eCardName, PlayerCard> allDamages = new Dictionary<eCardName, PlayerCard>();

    private int _baseGoldAmount;
    private int _baseRumAmount;

    /// <summary>
    /// The string behind CurrentCampaignMission is separate from currentCampaignMission. Only
    /// SetCurrentColony assigns the mission object, and the campaign loot and star code reads that
    /// object.
    /// </summary>
    private string m_curentCampaignMission = string.Empty;
    private CampaignMission currentCampaignMission;

    /// <summary>
    /// Selects brawl behaviour. In a brawl, gold and rum collection is ignored and AfterAttack
    /// sends brawl points.
    /// </summary>
    public AttackType _attackType;

    /// <summary>
    /// Loaded from the server parameters and zero until then. They are indexed by stars in
    /// AfterAttack and GetCollectedBrawlPoints.
    /// </summary>
    private int _brawlPointsFor1Star;
    private int _brawlPointsFor2Star;
    private int _brawlPointsFor3Star;
    private int _brawlPointsForLoss;

    /// <summary>
    /// Filled from the /available_glory reply for the current PvP target. If a reply lacks exactly
    /// four values, the previous target's figures remain.
    /// </summary>
    private int _NotorietyFor1Star;
    private int _NotorietyFor2Star;
    private int _NotorietyFor3Star;
    private int _NotorietyForLoss;

    /// <summary>
    /// Both start as empty lambdas, so they can be invoked before anyone subscribes. CallDelegates
    /// still checks them for null.
    /// </summary>
    public static Action<int, int> OnPvpBattleWon = (a, b) => {};
    public static Action<int, string> OnPveBattleWon = (a, b) => {};
    public static Action RaidEnd;

    /// <summary>
    /// Static, and only updated with non-empty ids, so it keeps the last campaign id after
    /// SetCurrentColony(string.Empty) clears the current mission.
    /// </summary>
    public static string LastCampaignId = string.Empty;

    /// <summary>
    /// Loot factors chosen by the mansion level difference in GetLootPenalty. For example, a player
    /// at mansion 7 attacking mansion 5 has a difference of 2 and gets _lootPenalty2LevelsLower,
    /// which defaults to 0.5. Server values replace these defaults.
    /// </summary>
    private float _lootPenalty4LevelsHigher = 1.0f;
    private float _lootPenalty3LevelsHigher = 1.0f;
    private float _lootPenalty2LevelsHigher = 1.0f;
    private float _lootPenalty1LevelHigher = 1.0f;
    private float _lootPenaltySameLevel = 1.0f;
    private float _lootPenalty1LevelLower = 0.9f;
    private float _lootPenalty2LevelsLower = 0.5f;
    private float _lootPenalty3LevelsLower = 0.25f;
    private float _lootPenalty4LevelsLower = 0.05f;

    /// <summary>
    /// Applies only to raid camps and distilleries in InitPvpRaid. By default a quarter of their
    /// stored resources plus their uncollected output can be looted.
    /// </summary>
    private float _productionMultiplier = 0.25f;
    /// <summary>
    /// Storage buildings use a factor chosen from the enemy mansion level in GetStorageMultiplier.
    /// Levels below 6, including 0 when no mansion was found, use the first value.
    /// </summary>
    private float _storageMultiplierBelowMansion6 = 0.75f;
    private float _storageMultiplierAtMansion6 = 0.6f;
    private float _storageMultiplierAtMansion7 = 0.5f;
    private float _storageMultiplierAtMansion8 = 0.5f;
    private float _storageMultiplierAtMansion9 = 0.35f;
    private float _storageMultiplierAtMansion10 = 0.25f;
    
	//---------------------------------------------------------------------------
	// Start()
	//---------------------------------------------------------------------------
    private void Start()
    {
		// Set before the server reply so that XP per building is 6 even if the parameter never
		// arrives.
		_xpPerBuilding = 6;   
		
		// Listen to building loaded events
		BuildingManager.onBuildingsLoaded += BuildingsLoaded;
        // Authentication may already have happened before this object started, so the requests are
        // sent at once. The handler also stays subscribed for later authentications, which repeat
        // the requests and simply overwrite the same fields.
        if (NetworkManager.authenticated)
        {
            OnNetworkAuthenticated();
        }
        NetworkManager.onAuthenticated += OnNetworkAuthenticated;
    }

    private void OnDestroy()
    {
        // Only the registered instance removes the handlers.
        if(s_Instance == this)
        {
            NetworkManager.onAuthenticated -= OnNetworkAuthenticated;
            BuildingManager.onBuildingsLoaded -= BuildingsLoaded;
        }
    }

    public string GetLastAttackId()
    {
        // Empty until OnAttackAdded receives an insertId. InitRaid and AddAttack both clear it, so
        // it never reports an earlier raid's id once a new attack is being posted.
        return m_LastAttackId;
    }

    public Dictionary<UnitTypes, int> GetLostUnits()
    {
        // Returns the live dictionary rather than a copy. It is null before the first InitRaid.
        return lostUnits;
    }

    // campaing colony Id
    public string CurrentCampaignMission
    {
        get
        {
            return m_curentCampaignMission;
        }
        set
        {
            m_curentCampaignMission = value;
        }
    }

    /// <summary>
    /// These are zero until the matching server parameter arrives.
    /// </summary>
    internal int BrawlPointsFor1Star { get { return _brawlPointsFor1Star; } }
    internal int BrawlPointsFor2Star { get { return _brawlPointsFor2Star; } }
    internal int BrawlPointsFor3Star { get { return _brawlPointsFor3Star; } }
    internal int BrawlPointsForLoss { get { return _brawlPointsForLoss; } }

    internal int NotorietyFor1Star { get { return _NotorietyFor1Star; } }
    internal int NotorietyFor2Star { get { return _NotorietyFor2Star; } }
    internal int NotorietyFor3Star { get { return _NotorietyFor3Star; } }
    internal int NotorietyForLoss { get { return _NotorietyForLoss; } }
    /// <summary>
    /// Whether previous battle ended in victory.
    /// </summary>
    internal bool PreviousBattleResult { get; set; }

    /// <summary>
    /// Cleared by InitRaid. When set, IsRaidFinished(true) reports the raid as finished.
    /// </summary>
    internal bool Retreated { get; set; }

    /// <summary>
    /// Level of opposer player.
    /// </summary>
    internal int TargetPlayerLevel { get; set; }
    /// <summary>
    /// Mansion level of the opposer player.
    /// </summary>
    private int enemyPlayerMansionLevel = -1;

    /// <summary>
    /// Every request is answered through DatabaseValueLoaded. The replies arrive independently and
    /// in any order, and each reply sets the one field that matches its key. A field keeps its
    /// default until its own reply comes in.
    /// </summary>
    private void OnNetworkAuthenticated()
    {
        NetworkManager.Instance.Request(new GameParameterRequest ("RAID_TIME_SECONDS", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request (new GameParameterRequest ("XP_PER_DESTROYED_BUILDING", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_POINTS_FOR_1_STAR", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_POINTS_FOR_2_STAR", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_POINTS_FOR_3_STAR", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("BRAWL_POINTS_FOR_LOSS", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_4HIGHER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_3HIGHER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_2HIGHER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_1HIGHER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_STANDARD", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_1LOWER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_2LOWER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_3LOWER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("LOOT_PENALTY_4LOWER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("PRODUCTION_MULTIPLIER", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("STORAGE_MULTIPLIER_BELOW6", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("STORAGE_MULTIPLIER_6", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("STORAGE_MULTIPLIER_7", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("STORAGE_MULTIPLIER_8", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("STORAGE_MULTIPLIER_9", DatabaseValueLoaded, true));
        NetworkManager.Instance.Request(new GameParameterRequest("STORAGE_MULTIPLIER_10", DatabaseValueLoaded, true));
    }
    
    private void DatabaseValueLoaded(string data)
    {
        // A reply is used only when it carries both a key and a non-null value. Anything else, and
        // any key not listed below, leaves all fields unchanged.
        JALROTIA_JSONObject returnObject = new JALROTIA_JSONObject(data, -2, false, false);
        if (returnObject.HasField("key") && returnObject.HasField("value") && !returnObject["value"].IsNull)
        {

            if (returnObject["key"].str == "RAID_TIME_SECONDS")
            {
                // The value is taken as whole seconds. For example, 180 becomes 0:03:00. It only
                // affects the next InitRaid, because the running raid uses maxRaidTimeTemp.
                int raidTime = (int)returnObject["value"].n;
                maxRaidTime = new TimeSpan(0,0,raidTime);
            }
            if (returnObject["key"].str == "XP_PER_DESTROYED_BUILDING")
            {
                _xpPerBuilding = (int)returnObject["value"].n;
            }
            if(returnObject["key"].str == "BRAWL_POINTS_FOR_1_STAR")
            {
                _brawlPointsFor1Star = (int)returnObject["value"].n;
            }
            if (returnObject["key"].str == "BRAWL_POINTS_FOR_2_STAR")
            {
                _brawlPointsFor2Star = (int)returnObject["value"].n;
            }
            if (returnObject["key"].str == "BRAWL_POINTS_FOR_3_STAR")
            {
                _brawlPointsFor3Star = (int)returnObject["value"].n;
            }
            if (returnObject["key"].str == "BRAWL_POINTS_FOR_LOSS")
            {
                _brawlPointsForLoss = (int)returnObject["value"].n;
            }

            // Penalty and multiplier values are stored as floats without rounding, unlike the
            // integer parameters above.
            if (returnObject["key"].str == "LOOT_PENALTY_4HIGHER")
            {
                _lootPenalty4LevelsHigher = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_3HIGHER")
            {
                _lootPenalty3LevelsHigher = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_2HIGHER")
            {
                _lootPenalty2LevelsHigher = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_1HIGHER")
            {
                _lootPenalty1LevelHigher = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_STANDARD")
            {
                _lootPenaltySameLevel = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_1LOWER")
            {
                _lootPenalty1LevelLower = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_2LOWER")
            {
                _lootPenalty2LevelsLower = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_3LOWER")
            {
                _lootPenalty3LevelsLower = returnObject["value"].n;
            }
            if (returnObject["key"].str == "LOOT_PENALTY_4LOWER")
            {
                _lootPenalty4LevelsLower = returnObject["value"].n;
            }

            if (returnObject["key"].str == "PRODUCTION_MULTIPLIER")
            {
                _productionMultiplier = returnObject["value"].n;
            }
            if (returnObject["key"].str == "STORAGE_MULTIPLIER_BELOW6")
            {
                _storageMultiplierBelowMansion6 = returnObject["value"].n;
            }
            if (returnObject["key"].str == "STORAGE_MULTIPLIER_6")
            {
                _storageMultiplierAtMansion6 = returnObject["value"].n;
            }
            if (returnObject["key"].str == "STORAGE_MULTIPLIER_7")
            {
                _storageMultiplierAtMansion7 = returnObject["value"].n;
            }
            if (returnObject["key"].str == "STORAGE_MULTIPLIER_8")
            {
                _storageMultiplierAtMansion8 = returnObject["value"].n;
            }
            if (returnObject["key"].str == "STORAGE_MULTIPLIER_9")
            {
                _storageMultiplierAtMansion9 = returnObject["value"].n;
            }
            if (returnObject["key"].str == "STORAGE_MULTIPLIER_10")
            {
                _storageMultiplierAtMansion10 = returnObject["value"].n;
            }
            
        }
    }

    /// <summary>
    /// The lowest Time.timeScale that slowing down reaches.
    /// </summary>
    private float bulletTimeFactor = 0.05f;
    /// <summary>
    /// The target direction: true ramps toward bulletTimeFactor, false ramps back to 1. It starts
    /// as true, so a first BulletTime(true) plays no sound.
    /// </summary>
    private bool bulletTimeStatus = true;
    /// <summary>
    /// Ensures only one ramp coroutine runs. BulletTime only starts a new one when this is false.
    /// </summary>
    private bool bulletTimeRunning = false;
    /// <summary>
    /// While set, the coroutine keeps looping but leaves the time scale where it is.
    /// </summary>
    internal bool bulletTimePause = false;

    /// <summary>
    /// Slowing down is refused while the tutorial disallows it, but speeding up is always allowed.
    /// A call made while the ramp is running just flips bulletTimeStatus, and the running loop
    /// follows the new direction on its next frame. The sound plays only when the status actually
    /// changes.
    /// </summary>
    public void BulletTime(bool status)
    {
        if (status && !TutorialsManager.Instance.CanSlowDown())
            return;
        if (bulletTimeStatus != status)
            AudioManager.sharedInstance.PlaySound(status ? "Slow_Down_01" : "Speed_Up_01");
        bulletTimeStatus = status;
        if (!bulletTimeRunning)
        {
            StartCoroutine(BulletTimeCoroutine());
        }
    }

    private IEnumerator BulletTimeCoroutine()
    {
        bulletTimeRunning = true;

        // The loop ends once the scale has reached the target for the current direction: 1 when
        // speeding up, or the factor when slowing down.
        while ((Time.timeScale < 1 && !bulletTimeStatus) || (Time.timeScale > bulletTimeFactor && bulletTimeStatus))
        {
            if (!bulletTimePause)
            {
                if (bulletTimeStatus)
                {
                    // Uses unscaled delta time, because the scaled delta would shrink as the scale
                    // falls. At a dt of about 0.0167 it drops roughly 0.083 per frame, so going
                    // from 1 to 0.05 takes about 12 frames.
                    Time.timeScale = Mathf.Max(bulletTimeFactor, Time.timeScale - Time.unscaledDeltaTime * 5);
                }
                else
                {
                    // The rate is max(0.5, 2 × scale) per second. From 0.05 the scale climbs
                    // linearly at 0.5/s until it reaches 0.25, then grows in proportion to itself,
                    // so the speed-up starts gently and then accelerates toward 1.
                    Time.timeScale = Mathf.Min(1.0f, Time.timeScale + Time.unscaledDeltaTime * Mathf.Max(0.5f, Time.timeScale*2));
                }
            }
            yield return null;
        }

        bulletTimeRunning = false;
        yield break;
    }

    private void Awake()
    {
        // A second copy destroys its own game object and returns before registering. This keeps
        // s_Instance pointing at the first copy.
        if (s_Instance)
        {
            Destroy(gameObject);
            return;
        }

        s_Instance = this;
        ToolKit.DontDestroyOnLoad(gameObject);

        // Sets the default limit built from the three max fields, used until the server value
        // arrives.
        maxRaidTime = new TimeSpan(raidHoursMax, raidMinutesMax, raidSecondsMax);
    }

	//---------------------------------------------------------------------------
	// Instance
	//---------------------------------------------------------------------------
	public static RaidManager Instance
	{
		get
		{
			return s_Instance;
		}
	}

	//---------------------------------------------------------------------------
	// EnemyBuildings
	//---------------------------------------------------------------------------
	internal int EnemyBuildings
	{
		get
		{
			return m_EnemyBuildings.Count;
		}

	}

	//---------------------------------------------------------------------------
	// DestroydEnemyBuildings
	//---------------------------------------------------------------------------
	internal int DestroydEnemyBuildings
	{
		// This class only resets the counter in InitRaid. It is the numerator of
		// RaidProgressPercent, so GetStarAmount depends on whatever writes it.
		get
		{
			return m_iDestroydEnemyBuildings;
		}
		set
		{
			m_iDestroydEnemyBuildings = value;
		}
			
	}

	//---------------------------------------------------------------------------
	// KilledEnemySoldiers
	//---------------------------------------------------------------------------
	internal int KilledEnemySoldiers
	{
		get
		{
			return m_iKilledEnemySoldiers;
		}
		set
		{
			m_iKilledEnemySoldiers = value;
		}
	}

    internal int GetGoldFlow()
    {
        return m_iGoldFlowAmount;
    }

	//---------------------------------------------------------------------------
	// RaidProgressPercent
	//---------------------------------------------------------------------------
	internal int RaidProgressPercent
	{
		get
		{
			// The result is truncated. For example, 7 destroyed out of 12 gives 58.33, which
			// returns 58. An empty building list returns 0 instead of dividing by zero.
			float fEnemyBuildings = (float)m_EnemyBuildings.Count;
			float fDestroydEnemyBuildings = (float)m_iDestroydEnemyBuildings;

			if (fEnemyBuildings > 0)
			{
				float fPercent = 100 * (fDestroydEnemyBuildings / fEnemyBuildings);

				return (int)fPercent;
			}

			return 0;

		}

	}
	
	//--------------------------------------------------------------------------
	// AddRewardByBuildingType
	//--------------------------------------------------------------------------
	internal void AddRewardByBuildingType(Building building, UnitTypes destroyerOfBuilding)
	{
        // The tutorial is told about the destruction first. While the tutorial holds the raid
        // open, no XP or stats are granted at all.
        if (TutorialsManager.Instance != null)
        {
            TutorialsManager.Instance.BuildingDestroyed(building.buildingType);
            if (!TutorialsManager.Instance.AllowRaidToEnd())
                return;
        }

        if (!GameManager.Instance.IsTestingDefenses())
            PirateEventCreator.RecordDestroyBuildings(building.buildingType);

        string p;

		// Defensive buildings and walls of both factions fall through with no action here. Only a
		// mansion changes state: it marks the main building as destroyed, which is worth a star.
		switch (building.buildingType)
		{	
			// Aliens building
			case eBuildingType.WALL_ALIEN:
			case eBuildingType.RIFLE_TOWER_ALIEN:
			case eBuildingType.MINE_ALIEN:
			case eBuildingType.CANNON_TOWER_ALIEN:
			case eBuildingType.BOMB_O_CLOCK_ALIEN:
			case eBuildingType.VOODOO_TOWER_ALIEN:
			case eBuildingType.PIRATE_TRAP_ALIEN:
            case eBuildingType.ANTI_AIR_TOWER_ALIEN:
            case eBuildingType.BUFF_TOTEM_ALIEN:
            case eBuildingType.WALL_CORNER_ALIEN:

			case eBuildingType.RIFLE_TOWER: 
			case eBuildingType.CANNON_TOWER: 
			case eBuildingType.WALL:
			case eBuildingType.RIFLE_TOWER2:
            case eBuildingType.ANTI_AIR_TOWER:
            case eBuildingType.VOODOO_TOWER:
            case eBuildingType.WALL_CORNER:
                // towers are done in this class
                break;

            case eBuildingType.MANSION:
            case eBuildingType.MANSION_ALIEN:
                m_bMainbuildingDestroyed = true;

                // The FTUE event is recorded only until the tavern tutorial is complete. Its key
                // depends on the player's faction.
                if (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Tavern))
                {
                    p = "400_FTUE_HUMAN_HQ_DESTROYED";
                    if (GameManager.Instance.Faction == Faction.ALIENS)
                    {
                        p = "400_FTUE_ALIENS_HQ_DESTROYED";
                    }
                    PirateEventCreator.RecordFTUE(p);
                }
                DeltaDNA.Singleton<AchievementManager>.Instance.DestroyHQa++;
				break;

            default:
                break;
		}

        // The towers-destroyed mission stat counts only in PvP stronghold raids, not in campaign
        // camps.
        if (building.buildingType == eBuildingType.RIFLE_TOWER
            || building.buildingType == eBuildingType.RIFLE_TOWER2
            || building.buildingType == eBuildingType.CANNON_TOWER
            || building.buildingType == eBuildingType.ANTI_AIR_TOWER
            || building.buildingType == eBuildingType.VOODOO_TOWER
            || building.buildingType == eBuildingType.RIFLE_TOWER_ALIEN
            || building.buildingType == eBuildingType.CANNON_TOWER_ALIEN
            || building.buildingType == eBuildingType.ANTI_AIR_TOWER_ALIEN
            || building.buildingType == eBuildingType.VOODOO_TOWER_ALIEN)
        {
            if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
            {
                MissionManager.Instance.IncStat(MissionManager.StatsTypes.TOWERS_DESTROYED, 1);
            }
        }

        if (building.buildingType == eBuildingType.WALL
            || building.buildingType == eBuildingType.WALL_ALIEN
            || building.buildingType == eBuildingType.WALL_CORNER
            || building.buildingType == eBuildingType.WALL_CORNER_ALIEN)
        {
            DeltaDNA.Singleton<AchievementManager>.Instance.DestroyWalls++;
        }

        // we don't want to count walls in the percentage
        // in the case of ftue it needs to be skipped due to breach tutorial
        if (!BuildingManager.IsWall(building.buildingType) && !BuildingManager.IsWallCorner(building.buildingType) && !GameManager.Instance.IsTestingDefenses())
		{
            MissionManager.Instance.BuildingDestroyed(building.buildingType, destroyerOfBuilding);

            // add to leader xp
            if (SquadManager.Instance.IsLeaderSpawned)
            {
                LeaderManager.Instance.Leader_XP += Mathf.FloorToInt((_xpPerBuilding * BuildingManager.Instance.GetLeaderXpBonus()));
            }

			// add xp to player
            GameManager.Instance.XP += _xpPerBuilding;
			// Keeps the raid's XP total for GetCollectedExp, separately from the player's overall
			// XP.
			m_iCollectedExp += _xpPerBuilding;

            GUIManager.Instance.ShowCollectMessage3D(_xpPerBuilding, "xp_icon_small", building.transform.position, new Color(75f / 255f, 219f / 255f, 121f / 255f));
        }
	}

    internal void AddRewardBySoldierType(BaseSoldierAI soldier)
    {
		// Soldiers always give a fixed 1 XP. Nothing is granted while the tutorial holds the raid
		// or during a defence test.
		if (TutorialsManager.Instance != null && !TutorialsManager.Instance.AllowRaidToEnd())
			return;

        if (GameManager.Instance.IsTestingDefenses())
            return;

        int reward = 1;

        // add to leader xp
        if (SquadManager.Instance.IsLeaderSpawned)
        {
            // The leader's share is floored, so a bonus below 2 still yields 1 XP, and a bonus
            // below 1 yields 0.
            LeaderManager.Instance.Leader_XP += Mathf.FloorToInt((reward * BuildingManager.Instance.GetLeaderXpBonus()));
        }
        
        // add xp to player
        GameManager.Instance.XP += reward;
        m_iCollectedExp += reward;

        GUIManager.Instance.ShowCollectMessage3D(reward, "xp_icon_small", soldier.transform.position, new Color(75f / 255f, 219f / 255f, 121f / 255f));
    }

    internal void SetCurrentColony(string id)
    {
        // LastCampaignId only changes for a non-empty id. The mission object, however, is replaced
        // by whatever the lookup returns, even for an empty id. If GameManager or its mission list
        // is missing, the previous mission stays.
        if (!string.IsNullOrEmpty(id))
        {
            LastCampaignId = id;
        }

        if (GameManager.Instance != null)
        {
            CampaignMissions missions = GameManager.Instance.CampaignMissions;
            if(missions != null)
            {
                currentCampaignMission = missions.FindMissionWithId(id);
            }  
        }

        // The error is logged only for a real id that has no mission. A deliberate clear with
        // string.Empty stays silent.
        if (currentCampaignMission == null && id != string.Empty)
            Debug.LogError("Couldn't find colony data for " + id);
    }

    internal CampaignMission GetCurrentCampaignMission()
    {
        return currentCampaignMission;
    }

    /// <summary>
    /// Walls, defences, traps and the listed special buildings do not count. Everything else counts
    /// toward progress stars and toward AreBuildingsAlive, which can end the raid.
    /// </summary>
    public bool AffectsRaidPercentage(Building building)
    {
        if (building.buildingClass == eBuildingClass.WALL)
        {
            return false;
        }

        if (building.buildingClass == eBuildingClass.DEFENCE)
        {
            return false;  
        }

        if (building.IsDefensiveTrap())
        {
            return false;
        }

        if(building.buildingType== eBuildingType.BRAWL_MERMAID)
        {
            return false;
        }
        
        if (building.buildingType == eBuildingType.SPECIAL_SHOP)
        {
            return false;
        }

        if (building.buildingType == eBuildingType.GIFT_BARREL)
        {
            return false;
        }

        if (building.buildingType == eBuildingType.GIFT_SIGN)
        {
            return false;
        }

        if (building.buildingType == eBuildingType.SPECIAL_GIFT)
        {
            return false;
        }
        return true;
    }

    //---------------------------------------------------------------------------
    // InitRaid
    //---------------------------------------------------------------------------
    internal void InitRaid()
	{
        // Dictionary.Add throws on a repeated key, so damaged cards need distinct names.
        allDamages.Clear();
        for (int i = 0, imax = CardManager.PlayersCards.Count; i < imax; ++i)
        {
            PlayerCard card = CardManager.PlayersCards [i];

            if (card == null)
                continue;

            if (card.GetDamagedAmount () <= 0)
                continue;

            allDamages.Add(card.Name, card);
        }

        //Get enemy buildings and display it in the GUI
        StringBuilder destroyableBuildingsMsg = new StringBuilder("Destroyable enemy buildings:\n");

        // Clears the previous raid's list before the scene's buildings are scanned again.
        CleanBuildings();


        // A building counts only if it is active, has level data and passes AffectsRaidPercentage.
        for (int i = 0; i < Building.AllInstances.Count; ++i)
		{
			Building building = Building.AllInstances[i];

			if (!building.isActiveAndEnabled)
			{
				continue;
			}

            if (!building.HasData)
            {
                continue;
            }
			
            if (!AffectsRaidPercentage(building))
            {
                continue;
            }

            destroyableBuildingsMsg.Append(building.name).AppendLine();

            m_EnemyBuildings.Add(building);
		}

        destroyableBuildingsMsg.AppendNumber(m_EnemyBuildings.Count, allowColours: false);
        destroyableBuildingsMsg.Append(" buildings total.");
        Debug.Log(destroyableBuildingsMsg.ToString());

		// Every tally is reset here, so nothing carries over from the previous battle. StartRaid
		// does not do this reset.
		m_iDestroydEnemyBuildings = 0;
		m_iKilledEnemySoldiers = 0;

        _adLootReceived = false;
		m_iCollectedGold = 0;
		m_iCollectedRum = 0;
        m_iCollectedExp = 0;
        m_iNotorietyGained = 0;

        m_iAvailableGold = 0;
        m_iAvailableRum = 0;
        m_iAvailableNotoriety = 0;

        m_iSkullsFromChests = 0;
        m_iPearlsFromChests = 0;
        m_iSpecialFromChests = 0;
        m_iGoldFromChests = 0;
        m_iChestsPickedUp = 0;

		m_dtRaidStarted = NetworkManager.Now;
		startRaidTimer = true;

        // Pause extensions in GetRaidTimeCounter change only this copy, so maxRaidTime stays the
        // base value for the next raid.
        maxRaidTimeTemp = maxRaidTime;

		
		m_bShieldActivated = false; 
		m_bInstantFinish = false;
		m_bConquered = false;
        m_bMainbuildingDestroyed = false;
        m_iGoldFlowAmount = 0;
        m_LastAttackId = string.Empty;

        // Called on every raid start, before the leader earns any XP in this battle.
        LeaderManager.Instance.RaidStart_LeaderXPSave();

        Retreated = false;
        TargetPlayerLevel = 0;

        // Only strongholds and campaign camps get loot assigned to buildings. Other level types
        // leave the available totals at zero.
        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            InitPvpRaid(m_EnemyBuildings);
        }
        else if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            // Campaign loot is the mission's full amount minus what earlier attempts already
            // looted, floored at zero. For example, 1000 gold with 300 already looted leaves 700
            // to distribute.
            int prevGoldValue = 0;
            int prevRumValue = 0;
            
            int goldValue = 0;
            int rumValue = 0;

            if (currentCampaignMission != null)
            { 
                CampaignMissions missions = GameManager.Instance.CampaignMissions;
                if (missions)
                {
                    CampaignMissions.CampaignMissionData missionData = missions.FindCampaignMissionDataWithId(currentCampaignMission.Id);
                    var loot = missionData.LootData;
                    if (loot != null)
                    {
                        loot.TryGetPrice(InGameCurrency.GOLD, out prevGoldValue);
                        loot.TryGetPrice(InGameCurrency.RUM, out prevRumValue);
                    }
                }
               

                PriceData priceData = currentCampaignMission.LootAmounts;
                if(priceData != null)
                {
                    priceData.TryGetPrice(InGameCurrency.GOLD, out goldValue);
                    priceData.TryGetPrice(InGameCurrency.RUM, out rumValue);
                }
            }

            int goldLeftover = Mathf.Max(0, goldValue - prevGoldValue);
            int rumLeftover = Mathf.Max(0, rumValue - prevRumValue);

            Dictionary<Building, float> goldBuildings  = new Dictionary<Building, float>();
            Dictionary<Building, float> rumBuildings  = new Dictionary<Building, float>();

            float totalGoldWeight = 0;
            float totalRumWeight = 0;

            Building mansionBuilding = null;

            // Each building's weight comes from its level data. Buildings without data are
            // skipped, and if several mansions exist, the last one found receives the remainder.
            for (int i = 0, imax = m_EnemyBuildings.Count; i < imax; ++i)
            {
                Building building =  m_EnemyBuildings[i];
                BuildingLevel data = BuildingManager.Instance.GetBuildingLevelDataFor(building.buildingType, building.Level);
                if (data == null)
                {
                   continue; 
                }
                if (BuildingManager.IsMansion(building.buildingType))
                {
                    mansionBuilding = building;
                }
                if (data.evilPirateGold > 0)
                {
                    float weight = data.evilPirateGold;
                    totalGoldWeight += weight;
                    goldBuildings.Add( building, weight);    
                }
                if (data.evilPirateRum > 0)
                {
                    float weight = data.evilPirateRum;
                    totalRumWeight += weight;
                    rumBuildings.Add( building, weight);    
                }
            }

            if (totalGoldWeight > 0)
            {
                foreach ( KeyValuePair<Building,float> kvp in goldBuildings)
                {
                    Building building = kvp.Key;
                    // Each building gets floor(leftover × weight / total weight). For example,
                    // weights of 3 and 1 split 700 gold into 525 and 175, while three equal
                    // weights split 100 into 33 each, leaving 1 over.
                    float allocated = kvp.Value/totalGoldWeight;
                    building.RaidableGold = Mathf.FloorToInt(goldLeftover * allocated);
                    m_iAvailableGold += building.RaidableGold;
                    Debug.Log("Added " + building.RaidableGold + " gold to " + building.name);
                }
            }
            
            if (totalRumWeight > 0)
            {
                foreach ( KeyValuePair<Building,float> kvp in rumBuildings)
                {
                    Building building = kvp.Key;
                    float allocated = kvp.Value/totalRumWeight;
                    building.RaidableRum = Mathf.FloorToInt(rumLeftover * allocated);
                    m_iAvailableRum += building.RaidableRum;
                    Debug.Log("Added " + building.RaidableRum + " rum to " + building.name);
                }
            }
            // The amount lost to flooring goes to the mansion. If no building had a gold weight,
            // the mansion receives the whole leftover. Without a mansion the remainder is not
            // placed anywhere.
            if (mansionBuilding)
            {
                // Add leftover
                int leftoverGold = goldLeftover - m_iAvailableGold;
                if (leftoverGold > 0)
                {
                    mansionBuilding.RaidableGold += leftoverGold;
                }
                int leftoverRum = rumLeftover - m_iAvailableRum;
                if (leftoverRum > 0)
                {
                    mansionBuilding.RaidableRum += leftoverRum;
                }
                Debug.Log("Distributed leftover to mansion g:" + leftoverGold + " r:"+leftoverRum);
            }
            // Reports the camp's mansion level, or 0 when it has none.
            PirateEventCreator.RaidStarted(LevelType.EVIL_PIRATE_CAMP, mansionBuilding != null ? mansionBuilding.Level : 0);
        }
        
        // Fresh dictionaries, so UnitSpawned and UnitLost begin counting from zero for this raid.
        spawnedUnits = new Dictionary<UnitTypes, int>(UnitTypesComparer.Instance);
        lostUnits = new Dictionary<UnitTypes, int>(UnitTypesComparer.Instance);

        if (HUDPanel.instance)
            animations = HUDPanel.instance.GetComponentInChildren<BattleHudAnimation>();

        // Both pools are sized to 8. The damage message pool is only initialized when fewer than 8
        // are already set up.
        if (DamageMessage.initCount < 8)
            DamageMessage.InitializePool(8);
        GUIManager.Instance.InitializeHealthBarPool(8);

        // UpdateRaidStatus checks UpdateRunning and exits at once if a check loop is already
        // active, so repeated InitRaid calls do not stack loops.
        StartCoroutine (UpdateRaidStatus ());

	}

    /// <summary>
    /// Removes index 0 on every pass until the list is empty. DestroyImmediate receives the
    /// Building component, not its game object. A forced garbage collection follows.
    /// </summary>
    public void CleanBuildings()
    {
        int i = 0;
        while (i < m_EnemyBuildings.Count)
        {
            DestroyImmediate(m_EnemyBuildings[i]);
            m_EnemyBuildings.RemoveAt(i);
        }

        System.GC.Collect();
    }

    private void InitPvpRaid(List<Building> buildings)
    {
        // Both requests are asynchronous. The target's level and the notoriety values arrive
        // through callbacks, possibly after the battle has begun.
        NetworkManager.Instance.SecureRequest( new GetPlayerInfoRequest(GameManager.Instance.CurrentLevel.PlayerId, false, OnTargetPlayerDataReceived));
        NetworkManager.Instance.Request(new UrlRequest("/available_glory/" + GameManager.Instance.PlayerId + "/" + GameManager.Instance.CurrentLevel.PlayerId, null, OnNotorietyForStarsReceived));
        // The mansion level is the highest among all Building objects in the scene, not only those
        // in the raid list. If there is no mansion it stays 0.
        Building[] mansions = FindObjectsOfType(typeof(Building)) as Building[];
        Building[] mansionBuildings = mansions.Where(building => BuildingManager.IsMansion(building.buildingType)).ToArray();
        int mansionLevel = 0;
        foreach (Building building in mansionBuildings)
        {
            mansionLevel = Mathf.Max(mansionLevel, building.Level);
        }
        enemyPlayerMansionLevel = mansionLevel;

        int playerMansionLevel = BuildingManager.Instance.GetMansionLevel();
        float lootPenalty = GetLootPenalty(mansionLevel, playerMansionLevel);
        float storageMultiplier = GetStorageMultiplier(mansionLevel);

        float hsMultiplier = 1;
        if (BuffManager.Instance)
        {
            // The hidden-stash factor is the reciprocal of one buff amount, multiplied by the
            // other buff amount in strongholds. For example, amounts of 2 and 1.5 give 0.75.
            // Without a BuffManager it stays 1.
            hsMultiplier = 1.0f / BuffManager.Instance.GetBuffAmountByID(true, BuffID.HIDDEN_STASH);
            if(GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
            {
                hsMultiplier *= BuffManager.Instance.GetBuffAmountByID(false, BuffID.HIDDEN_STASH);
            }
        }

        if (!GameManager.Instance.IsTestingDefenses())
        {
            foreach (Building building in buildings)
            {
                if (BuildingManager.IsRaidCamp(building.buildingType) || BuildingManager.IsDistillery(building.buildingType))
                {
                    ResourceBuilding resourceBuilding = (ResourceBuilding)building;
                    // Raid camps and distilleries offer their stored amount plus their uncollected
                    // output, capped at their maximum space and scaled by every factor. For
                    // example, 1000 stored plus 200 uncollected, capped at 1100, gives 1100 × 0.25
                    // × 0.9 × 1 = 247.5, rounded up to 248.
                    float rumAmountInStorage = building.GetRumAmountInStorage() + resourceBuilding.GetUncollectedResourceAmount();
                    rumAmountInStorage = Mathf.Min(rumAmountInStorage, building.GetRumStorageMaxSpace());
                    int rumLoot = Mathf.CeilToInt(rumAmountInStorage * _productionMultiplier * lootPenalty * hsMultiplier);
                    // Rounding up could exceed the stock when the factors multiply to above 1, so
                    // the clamp keeps the loot within what the building holds.
                    rumLoot = Mathf.Clamp(rumLoot, 0, (int)rumAmountInStorage);
                    building.RaidableRum = rumLoot;
                    m_iAvailableRum += rumLoot;

                    float goldAmountInStorage = building.GetGoldAmountInStorage() + resourceBuilding.GetUncollectedResourceAmount();
                    goldAmountInStorage = Mathf.Min(goldAmountInStorage, building.GetGoldStorageMaxSpace());
                    int goldLoot = Mathf.CeilToInt(goldAmountInStorage * _productionMultiplier * lootPenalty * hsMultiplier);
                    goldLoot = Mathf.Clamp(goldLoot, 0, (int) goldAmountInStorage);
                    building.RaidableGold = goldLoot;
                    m_iAvailableGold += goldLoot;
                    Debug.Log(building.buildingType + " has available gold " + goldLoot + " and available rum " + rumLoot);
                }
                else if (BuildingManager.IsMansion(building.buildingType))
                {
                    // Mansions skip the production and storage factors and use only the level
                    // penalty and the hidden-stash factor.
                    int rumLoot = Mathf.CeilToInt(building.GetRumAmountInStorage() * lootPenalty * hsMultiplier);
                    rumLoot = Mathf.Clamp(rumLoot, 0, building.GetRumAmountInStorage());
                    building.RaidableRum = rumLoot;
                    m_iAvailableRum += rumLoot;

                    int goldLoot = Mathf.CeilToInt(building.GetGoldAmountInStorage() * lootPenalty * hsMultiplier);
                    goldLoot = Mathf.Clamp(goldLoot, 0, building.GetGoldAmountInStorage());
                    building.RaidableGold = goldLoot;
                    m_iAvailableGold += goldLoot;
                    Debug.Log(building.buildingType + " has available gold " + goldLoot + " and available rum " + rumLoot);
                }
                else if (BuildingManager.IsGoldStorage(building.buildingType) || BuildingManager.IsRumStorage(building.buildingType))
                {
                    // Storage buildings use the multiplier chosen from the enemy mansion level in
                    // place of the production multiplier.
                    int rumLoot = Mathf.CeilToInt(building.GetRumAmountInStorage() * storageMultiplier * lootPenalty * hsMultiplier);
                    rumLoot = Mathf.Clamp(rumLoot, 0, building.GetRumAmountInStorage());
                    building.RaidableRum = rumLoot;
                    m_iAvailableRum += rumLoot;

                    int goldLoot = Mathf.CeilToInt(building.GetGoldAmountInStorage() * storageMultiplier * lootPenalty * hsMultiplier);
                    goldLoot = Mathf.Clamp(goldLoot, 0, building.GetGoldAmountInStorage());
                    building.RaidableGold = goldLoot;
                    m_iAvailableGold += goldLoot;
                    Debug.Log(building.buildingType + " has available gold " + goldLoot + " and available rum " + rumLoot);
                }
            }

            // Battle counters only advance outside defence tests, counting brawl and regular PvP
            // battles separately.
            if (_attackType == AttackType.BRAWL_MATCH)
            {
                GameManager.Instance.BrawlBattleCount++;
            }
            else
            {
                GameManager.Instance.PVPBattleCount++;
            }
        }


        PirateEventCreator.RaidStarted(LevelType.ENEMY_STRONGHOLD, enemyPlayerMansionLevel);

        Debug.Log("Total available gold: " + m_iAvailableGold);
        Debug.Log("Total available rum: " + m_iAvailableRum);
    }

    /// <summary>
    /// The difference is player level minus enemy level, so a positive value means a weaker target.
    /// For example, a player at mansion 8 attacking mansion 3 has a difference of 5, which is at
    /// least 4, so _lootPenalty4LevelsLower applies (0.05 by default). A difference of 0 keeps the
    /// same-level value.
    /// </summary>
    private float GetLootPenalty(int mansionLevel, int playerMansion)
    {
        float lootPenalty = _lootPenaltySameLevel;
        int diffInMansionLevel = playerMansion - mansionLevel;
        if (diffInMansionLevel >= 4)
        {
            lootPenalty = _lootPenalty4LevelsLower;
        }
        else if (diffInMansionLevel == 3)
        {
            lootPenalty = _lootPenalty3LevelsLower;
        }
        else if (diffInMansionLevel == 2)
        {
            lootPenalty = _lootPenalty2LevelsLower;
        }
        else if (diffInMansionLevel == 1)
        {
            lootPenalty = _lootPenalty1LevelLower;
        }
        else if (diffInMansionLevel == -1)
        {
            lootPenalty = _lootPenalty1LevelHigher;
        }
        else if (diffInMansionLevel == -2)
        {
            lootPenalty = _lootPenalty2LevelsHigher;
        }
        else if (diffInMansionLevel == -3)
        {
            lootPenalty = _lootPenalty3LevelsHigher;
        }
        else if (diffInMansionLevel <= -4)
        {
            lootPenalty = _lootPenalty4LevelsHigher;
        }

        return lootPenalty;
    }

    /// <summary>
    /// Levels 6 to 9 each have their own value. Every level from 10 up shares the level-10 value.
    /// </summary>
    private float GetStorageMultiplier(int mansionLevel)
    {
        float storageMultiplier = _storageMultiplierBelowMansion6;
        if (mansionLevel == 6)
        {
            storageMultiplier = _storageMultiplierAtMansion6;
        }
        else if (mansionLevel == 7)
        {
            storageMultiplier = _storageMultiplierAtMansion7;
        }
        else if (mansionLevel == 8)
        {
            storageMultiplier = _storageMultiplierAtMansion8;
        }
        else if (mansionLevel == 9)
        {
            storageMultiplier = _storageMultiplierAtMansion9;
        }
        else if (mansionLevel >= 10)
        {
            storageMultiplier = _storageMultiplierAtMansion10;
        }
        return storageMultiplier;
    }

    private void OnTargetPlayerDataReceived(string data)
    {
        // A Unity object compares equal to null once destroyed, so a reply that arrives after this
        // manager is gone is ignored.
        if(this == null)
        {
            return;
        }

        JALROTIA_JSONObject returnObject = new JALROTIA_JSONObject(data, -2, false, false);
        if (returnObject == null)
        {
            return;
        }

        // A reply without xplevel sets the level to 0.
        TargetPlayerLevel = returnObject.HasField("xplevel") ? (int)returnObject["xplevel"].n : 0;
    }

    private void OnNotorietyForStarsReceived(string data)
    {
        if(this == null)
        {
            return;
        }
        var json = new JALROTIA_JSONObject(data, -2, false, false);

        // The array must hold exactly four values, read in order as loss, 1 star, 2 stars and 3
        // stars. Any other shape keeps the previous values.
        if (json["values"] != null && json["values"].type == JALROTIA_JSONObject.Type.ARRAY && json["values"].list.Count == 4)
        {
            _NotorietyForLoss = (int)json["values"][0].n;
            _NotorietyFor1Star = (int)json["values"][1].n;
            _NotorietyFor2Star = (int)json["values"][2].n;
            _NotorietyFor3Star = (int)json["values"][3].n;
            Debug.LogWarning(_NotorietyForLoss + ", " + _NotorietyFor1Star + ", " + _NotorietyFor2Star + ", " + _NotorietyFor3Star);
        }
    }

	//---------------------------------------------------------------------------
	// GetRaidTime
	//---------------------------------------------------------------------------
    internal TimeSpan GetRaidTime()
    {
        TimeSpan raidTime;

        // While the timer is stopped the elapsed time is zero. This also makes
        // GetTimeSpentInSeconds return 0.
        if (startRaidTimer)
        {
             raidTime = NetworkManager.Now.Subtract(m_dtRaidStarted);
        }
        else
            raidTime = new TimeSpan(0, 0, 0);

        return raidTime;
    }

    private TimeSpan maxRaidTimeTemp;
    //---------------------------------------------------------------------------
    // GetRaidTimeCounter
    //---------------------------------------------------------------------------
    internal TimeSpan GetRaidTimeCounter()
    {
        TimeSpan remainingTime;

        if (startRaidTimer)
        {
            // Can become negative once the elapsed time passes the limit. IsRaidTimeLapsed ends
            // the raid at that point.
            remainingTime = maxRaidTimeTemp - GetRaidTime();

            // This method consumes the pause flag. It adds the paused seconds plus 1 to both the
            // remaining time and the raid limit. For example, 2:30 remaining and a 4.7 s pause
            // gives 4 + 1 = 5 s, so 2:35, and a 4:00 limit becomes 4:05. The values are rebuilt
            // from hours, minutes and seconds only, so days and milliseconds are dropped.
            if (GameManager.Instance.GameIsPaused)
            {
                GameManager.Instance.GameIsPaused = false;
                int pausedTimeSec = (int)GameManager.Instance.pausedTime;
                pausedTimeSec++;
                remainingTime = new TimeSpan(remainingTime.Hours, remainingTime.Minutes, remainingTime.Seconds + pausedTimeSec);
                maxRaidTimeTemp = new TimeSpan(maxRaidTimeTemp.Hours, maxRaidTimeTemp.Minutes, maxRaidTimeTemp.Seconds+pausedTimeSec);
            }            
        }
        else
        {
            remainingTime = new TimeSpan(0, 0, 0);
        }

        return remainingTime;
	}


    /// <summary>
    /// Should be called on retry of battle.
    /// </summary>
    internal void StartRaid()
    {
        // A retry only restarts the clock and the check loop. Counters, loot and maxRaidTimeTemp
        // keep their values from InitRaid.
        m_dtRaidStarted = NetworkManager.Now;
        startRaidTimer = true;
		StartCoroutine (UpdateRaidStatus ());
    }

	//---------------------------------------------------------------------------
	// StopRaid
	//---------------------------------------------------------------------------
    internal void StopRaid()
    {
        // Once stopped, the elapsed time reads as zero, so IsRaidTimeLapsed stays false unless the
        // limit is zero or less.
        startRaidTimer = false;
    }

	//---------------------------------------------------------------------------
	// CollectAlivePlayerUnits
	//---------------------------------------------------------------------------
    internal void CollectAlivePlayerUnits()
    {
        //Retreat spawned players if present
        if (SquadManager.Instance) SquadManager.Instance.ClearRetreat();

        // When the level belongs to the player, every spawned unit is handed back and the spawn
        // tally is cleared. This return skips the alive-unit count below.
        if (GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId)
        {
            foreach (KeyValuePair<UnitTypes, int> kvp in spawnedUnits)
            {
                UnitManager.Instance.AddUnit(kvp.Key, kvp.Value);
            }
            spawnedUnits.Clear();
            return;
        }

        // Counts the player's surviving squad members by type. Enemies and dead members are
        // skipped, and the result is reported through UnitCreated.
        Dictionary<UnitTypes, int> aliveUnits = new Dictionary<UnitTypes, int>(UnitTypesComparer.Instance);
        SquadMemberAI []squadMembers = FindObjectsOfType<SquadMemberAI>();
        foreach (SquadMemberAI member in squadMembers)
        {
            if (member.IsEnemy())
            {
                continue;
            }
            else if (!member.isAlive)
            {
                continue;
            }
            else if (aliveUnits.ContainsKey(member.unitType))
            {
				aliveUnits[member.unitType]++;
            }
            else
            {
				aliveUnits.Add(member.unitType, 1);
            }
        }

        foreach (KeyValuePair<UnitTypes, int> kvp in aliveUnits)
        {
            UnitManager.Instance.UnitCreated(kvp.Key, kvp.Value);
        }
    }

    //---------------------------------------------------------------------------
    // BuildingsLoaded
    //---------------------------------------------------------------------------
	internal void BuildingsLoaded(bool bEnemyBuildings)
	{
		// Only loading enemy buildings starts a colony raid.
		if (bEnemyBuildings)
		{
			StartColonyRaid();
		}
	}

	//--------------------------------------------------------------------------
	// StartColonyRaid
	//--------------------------------------------------------------------------
    internal void StartColonyRaid()
    {
		// Ensures that an EnemyColony exists, creating it on a new empty game object when none is
		// found.
		EnemyColony enemyColony = (EnemyColony)FindObjectOfType(typeof(EnemyColony));
        
		if (enemyColony == null)
		{
            GameObject go = new GameObject();
			go.AddComponent(typeof(EnemyColony));
		}
		
    }

	//---------------------------------------------------------------------------
	// IsRaidTimeLapsed
	//---------------------------------------------------------------------------
    internal bool IsRaidTimeLapsed()
    {
        bool bRaidTimeLapsed = false;
        TimeSpan raidTime = GetRaidTime();

        // An elapsed time equal to the limit already counts as lapsed.
        int compareValue = TimeSpan.Compare(raidTime, maxRaidTimeTemp);

        if (compareValue >= 0)
        {
            bRaidTimeLapsed = true;
        }

        return bRaidTimeLapsed;
    }

	//---------------------------------------------------------------------------
	// InstantFinish
	//---------------------------------------------------------------------------
	internal void InstantFinish()
	{
        m_bInstantFinish = true;
	}

	//---------------------------------------------------------------------------
	// IsRaidFinished
	//---------------------------------------------------------------------------
    private bool raidFinishedStatus = false;
    internal bool IsRaidFinished(bool checkRetreated = false)
	{
        // A tutorial hold and a replay each keep the raid open regardless of anything else. A
        // retreat only ends it when the caller asks for that check.
        if (TutorialsManager.Instance != null && !TutorialsManager.Instance.AllowRaidToEnd())
			return false;

        if (ReplayManager.Instance.IsReplaying())
            return false;

        if (checkRetreated && Retreated)
            return true;

        return raidFinishedStatus;
        
	}

    private bool UpdateRunning = false;

	//---------------------------------------------------------------------------
	// UpdateRaidStatus
	//---------------------------------------------------------------------------
	private IEnumerator UpdateRaidStatus()
    {
        // Only one check loop runs at a time. A second start returns immediately.
        if (UpdateRunning)
            yield break;
        UpdateRunning = true;

		raidFinishedStatus = false;

        while (!raidFinishedStatus)
        {
			// Checks run once per frame, after rendering.
			yield return Yielders.EndOfFrame;

			// InstantFinish is assigned first. The checks below can only turn the status to true,
			// never back to false.
			raidFinishedStatus = m_bInstantFinish;

            // The time limit is ignored while main tutorials remain. A raid with no players left,
            // or with no target buildings left, still ends.
            if (IsRaidTimeLapsed() && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				raidFinishedStatus = true;
            }
            else if (!ArePlayerSoldiersAlive())
			{
				raidFinishedStatus = true; //Mission Failed - All Player Soldiers died
			}
			else if (!AreBuildingsAlive())
			{
				raidFinishedStatus = true;
			}
        }

        // Defence tests heal every card in the battle deck, so a test costs the deck nothing.
        if (GameManager.Instance.IsTestingDefenses())
        {
            for (int i = 0, imax = CardManager.BattleDeck.Count; i < imax; ++i)
            {
                var battleCard = CardManager.BattleDeck[i];
                CardManager.HealCard(battleCard.First);
            }
        }
        RaidManager.Instance.BulletTime(false);

        // The guard is cleared before RaidEnd fires, so a handler can start a new check loop.
        UpdateRunning = false;

        if (RaidEnd != null)
            RaidEnd();
    }

    internal void AfterAttack()
    {
        if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            // Sends the shield time as 1 for the first attack with at least one star. The checksum
            // key is built from the two player ids, rum, gold and shield time, not from the stars.
            int stars = GetStarAmount();
            int shieldTime = 0;
            
            if (stars >= 1 && !m_bShieldActivated)
            {
                m_bShieldActivated = true;
                shieldTime = 1;
            }
			JALROTIA_JSONObject message = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            message.AddField("defender", GameManager.Instance.CurrentLevel.PlayerId);
            message.AddField("rm", m_iCollectedRum);
            message.AddField("go", m_iCollectedGold);
            message.AddField("sh", shieldTime);
            message.AddField("stars", GetStarAmount());
            message.AddField("key", ToolKit.Md5Sum(GameManager.Instance.PlayerId + "vs" + GameManager.Instance.CurrentLevel.PlayerId + m_iCollectedRum.ToString() + m_iCollectedGold.ToString() + shieldTime.ToString()));
            Debug.Log(message.Print());
            NetworkManager.Instance.SecureRequest(new UrlRequest("/afterattack/" + GameManager.Instance.PlayerId, new Hashtable { { "data", message.Print() } }));

            PirateEventCreator.ResourcesLost("Lost in battle", GameManager.Instance.CurrentLevel.PlayerId, enemyPlayerMansionLevel, m_iCollectedGold, m_iCollectedRum);

            if (Instance._attackType == AttackType.BRAWL_MATCH)
            {
                message = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
                message.AddField("league_id", GameManager.Instance.LeagueLevel);
                message.AddField("brawl_nr", GameManager.Instance.LeagueNumber);

                // Brawl points are added locally and sent together. Zero stars sends 0 points,
                // whereas GetCollectedBrawlPoints returns the loss value in that case.
                switch (GetStarAmount())
                {
                    case 1:
                        GameManager.Instance.LeagueBrawlPoints += BrawlPointsFor1Star;
                        message.AddField("brawl_pts", BrawlPointsFor1Star);
                        break;
                    case 2:
                        GameManager.Instance.LeagueBrawlPoints += BrawlPointsFor2Star;
                        message.AddField("brawl_pts", BrawlPointsFor2Star);
                        break;
                    case 3:
                        GameManager.Instance.LeagueBrawlPoints += BrawlPointsFor3Star;
                        message.AddField("brawl_pts", BrawlPointsFor3Star);
                        break;
                    default:
                        message.AddField("brawl_pts", 0);
                        break;
                }

                NetworkManager.Instance.SecureRequest(new BrawlAddPoints(new Hashtable { { "data", message.Print() } }));
            }

        }
    }


    internal void CallDelegates(bool victory)
    {
        // Fires only on victory. The campaign path reads currentCampaignMission.Id, so the mission
        // has to still be set when this runs.
        if (!victory || GameManager.Instance == null || GameManager.Instance.CurrentLevel == null)
            return;
        var levelType = GameManager.Instance.CurrentLevel.LevelType;
        if (levelType == LevelType.ENEMY_STRONGHOLD && OnPvpBattleWon != null)
        {
            OnPvpBattleWon(GetStarAmount(), enemyPlayerMansionLevel);
        }
        else if (levelType == LevelType.EVIL_PIRATE_CAMP && OnPveBattleWon != null)
        {
            OnPveBattleWon(GetStarAmount(), currentCampaignMission.Id);
        }
    }

    internal void GiveLoot()
    {
        // Gold includes chest gold, but rum is only what was taken from buildings. Mission stats
        // are recorded before the player is credited.
        int gold = m_iCollectedGold + m_iGoldFromChests;
        MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_LOOTED, gold);
        int rum = m_iCollectedRum;
        MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_LOOTED, rum);
        GameManager.Instance.AddGold(gold, false);
        GameManager.Instance.AddRum(rum, false);

        int totalUnitLoss = 0;
        foreach (KeyValuePair<UnitTypes, int> kvp in lostUnits)
        {
            totalUnitLoss += kvp.Value;
        }

        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
        {
            int attackingUnits = 0;
            foreach (KeyValuePair<UnitTypes, int> kvp in spawnedUnits)
            {
                attackingUnits += kvp.Value;
            }
            int tries = 0;

            CampaignMissions missions = GameManager.Instance.CampaignMissions;
            if (missions != null)
            {
                // The attempt number reported is the stored tries plus 1, which counts the current
                // battle.
                tries = missions.FindCampaignMissionDataWithId(currentCampaignMission.Id).Tries;
            }
            PirateEventCreator.AttackEvilPirate(CheckForVictory(),
                                                GameManager.Instance.CurrentLevel.PlayerName,
                                                m_iChestsPickedUp,
                                                m_iCollectedGold,
                                                m_iCollectedRum,
                                                m_iGoldFromChests,
                                                m_iSkullsFromChests,
                                                m_iPearlsFromChests,
                                                GetStarAmount(),
                                                RaidProgressPercent,
                                                GetTimeSpentInSeconds(),
                                                attackingUnits,
                                                tries + 1);
        }
    }

    private int GetTimeSpentInSeconds()
    {
        // Truncated to whole seconds. It is 0 once StopRaid has run.
        return (int) GetRaidTime().TotalSeconds;
    }

    internal bool CheckForConquer()
    {
        // In strongholds the result is always false. Elsewhere it returns the flag as InitRaid
        // left it.
        if (GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            //Old version, now only for PVE
            m_bConquered = false;
        }
		return m_bConquered;
    }

	//---------------------------------------------------------------------------
	// CheckForVictory
	//---------------------------------------------------------------------------
    internal bool CheckForVictory()
    {
        return GetStarAmount() >= 1;
    }

	//---------------------------------------------------------------------------
	// ArePlayerSoldiersAlive
	//---------------------------------------------------------------------------
	internal bool ArePlayerSoldiersAlive()
	{
        // Null entries and enemies are skipped, and the first living player soldier ends the
        // search.
        for (int i = 0, imax = BaseSoldierAI.PlayerInstances.Count; i < imax; ++i)
        {
            var soldier = BaseSoldierAI.PlayerInstances[i];

            if (soldier == null)
                continue;

			if (soldier.IsEnemy())
			{
				continue;
			}
			else if(soldier.isAlive )
			{
				// We found a living soldier
                return true;
            }
        }

        // Cards not yet deployed count as a living force, so the raid does not end just because
        // nothing is on the field.
        if (BattleControl.Instance.HasUnspawnedCards())
            return true;

        return false;
	}

	//---------------------------------------------------------------------------
	// AreBuildingsAlive
	//---------------------------------------------------------------------------
	internal bool AreBuildingsAlive()
	{
        // Destroyed Unity objects compare equal to null and are skipped along with destroyed
        // buildings. An empty list returns false, which ends the raid on its first check.
        for (int i = 0, imax = m_EnemyBuildings.Count; i < imax; ++i)
        {
            var building = m_EnemyBuildings[i];
			
			if (building == null)
			{
				continue;
			}
			else if(building.Destroyed )
			{
				continue;				
			}
            // We found a living building
			return true;
        }

        return false;
	}

    internal void IncreasePickedUpChests()
	{
        m_iChestsPickedUp++;
	}
    
    //---------------------------------------------------------------------------
	// AddCollectedGold
	//---------------------------------------------------------------------------
    internal void AddCollectedGold(int amount)
	{
        // Brawl matches ignore building loot, so collected gold stays 0 and the available gold
        // stays at its maximum.
        if (Instance._attackType == AttackType.BRAWL_MATCH)
        {
            return;
        }
        m_iCollectedGold += amount;

        // The animation only plays when InitRaid found a BattleHudAnimation under the HUD.
        if (animations)
            animations.PlayGoldGained();
    }

    internal void AddGoldFromChest(int amount)
    {
        // Chest gold is added even in brawl matches, unlike building gold.
        m_iGoldFromChests += amount;
    }

    internal int GetGoldFromChests()
    {
        return m_iGoldFromChests;
    }

    //---------------------------------------------------------------------------
	// AddCollectedRum
	//---------------------------------------------------------------------------
    internal void AddCollectedRum(int amount)
    {
        if (Instance._attackType == AttackType.BRAWL_MATCH)
        {
            return;
        }
        m_iCollectedRum += amount;

        if (animations)
            animations.PlayRumGained();
    }

    //---------------------------------------------------------------------------
	// GetCollectedGold
	//---------------------------------------------------------------------------
    internal int GetCollectedGold()
    {
        return m_iCollectedGold;
    }

	//---------------------------------------------------------------------------
	// GetCollectedRum
	//---------------------------------------------------------------------------
    internal int GetCollectedRum()
    {
        return m_iCollectedRum;
    }

    internal int GetCollectedBrawlPoints()
    {
        // Zero stars returns the loss value rather than 0.
        int stars = GetStarAmount();
        switch (stars)
        {
            case 1:
                return _brawlPointsFor1Star;
            case 2:
                return _brawlPointsFor2Star;
            case 3:
                return _brawlPointsFor3Star;
            default:
                return _brawlPointsForLoss;
        }
    }

    internal int GetCollectedNotoriety()
    {
        int stars = GetStarAmount();
        switch (stars)
        {
            case 1:
                return _NotorietyFor1Star;
            case 2:
                return _NotorietyFor2Star;
            case 3:
                return _NotorietyFor3Star;
            default:
                return _NotorietyForLoss;
        }
    }

    internal int GetMaxAvailableBrawlPoints()
    {
        // Three stars is treated as the highest possible reward.
        return _brawlPointsFor3Star;
    }

    internal int GetCollectedExp()
    {
        return m_iCollectedExp;
    }

    internal int GetGainedNotoriety()
    {
        return m_iNotorietyGained;
    }

    internal void AddSkullsFromChest(int amount)
	{
        this.m_iSkullsFromChests += amount;
	}

    internal int GetCollectedSkulls()
	{
        return m_iSkullsFromChests;
	}

    internal void AddPearlsFromChest(int amount)
    {
        this.m_iPearlsFromChests += amount;
    }

    internal int GetCollectedPearls()
    {
        return m_iPearlsFromChests;
    }

    internal void AddSpecialFromChest(int amount)
	{
        this.m_iSpecialFromChests += amount;
    }

    internal int GetCollectedSpecial()
	{
        return m_iSpecialFromChests;
    }

    internal bool IsMainbuildingDestroyed()
	{
        return m_bMainbuildingDestroyed;
    }

    internal void UpdateStarsAndPercentages()
    {
        // Only campaign camps store stars and loot in the mission data.
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
        {
            return;
        }
        if (currentCampaignMission == null)
        {
            Debug.LogWarning("Can't update star amounts, no campaign mission data!");
            return;
        }
        CampaignMissions missions = GameManager.Instance.CampaignMissions;
        if (missions != null)
        {
            // Writes this attempt's stars, gold and rum to the mission data. This is the data
            // InitRaid later subtracts when it computes the leftover loot for the next attempt.
            missions.UpdateCampaignMissionData(currentCampaignMission.Id, GetStarAmount(), m_iCollectedGold, m_iCollectedRum);
        }
        // Clears the current mission. LastCampaignId is kept.
        SetCurrentColony(string.Empty);
    }

    internal void IncColonyTries()
    {
    }

    internal int GetStarAmount()
    {
        // One star for the mansion, one for reaching 50% and one for reaching 100%. For example,
        // the mansion plus 58% gives 2, and 100% without the mansion also gives 2. The percentage
        // is truncated, so 49.9% earns no progress star.
        int starAmount = 0;

        if (Instance.IsMainbuildingDestroyed())
            starAmount++;

        if (RaidProgressPercent >= 50)
            starAmount++;

        if (RaidProgressPercent >= 100)
            starAmount++;

        return starAmount;
    }

    internal void CalculateNotoriety()
    {
        if (GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
            return;

        // Attacking one's own base sends nothing.
        if (GameManager.Instance.PlayerId == GameManager.Instance.CurrentLevel.PlayerId) // Do not update own notoriety!
            return;

        int starAmount  = Instance.GetStarAmount ();       

        JALROTIA_JSONObject message = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        message.AddField("attacker", GameManager.Instance.PlayerId);
        message.AddField("defender", GameManager.Instance.CurrentLevel.PlayerId);
        // Sends progress as a fraction, so 58 becomes 0.58. AddAttack sends the integer percent
        // instead.
        message.AddField("percent", Instance.RaidProgressPercent / 100f);
        message.AddField("main_building", Instance.IsMainbuildingDestroyed());
        message.AddField("stars", starAmount);

        NetworkManager.Instance.SecureRequest(new UrlRequest("/notoriety", new Hashtable { { "data", message.Print() } }, OnNotorietyUpdated));

        // A zero-star attack adds to the failed-attack streak.
        if (starAmount <= 0)
        {
            GameManager.Instance.FailedAttacksInRow++;
        }
    }

    internal void IncrementMissionStats(bool victory)
    {
        if (GameManager.Instance == null || GameManager.Instance.CurrentLevel == null)
            return;
        // Only victories count. In campaign camps the raided stat also needs some building gold
        // collected, while stars are counted in any case.
        if(victory)
        {
            switch(GameManager.Instance.CurrentLevel.LevelType)
            {
                case LevelType.ENEMY_STRONGHOLD:
                    if (!GameManager.Instance.IsTestingDefenses())
                        MissionManager.Instance.IncStat(MissionManager.StatsTypes.ENEMIES_RAIDED, 1);
                    break;
                case LevelType.EVIL_PIRATE_CAMP:
                    MissionManager.Instance.IncStat(MissionManager.StatsTypes.STARS_COLLECTED, Instance.GetStarAmount());
                    if(Instance.GetCollectedGold() > 0)
                        MissionManager.Instance.IncStat(MissionManager.StatsTypes.EVIL_PIRATES_RAIDED, 1);
                    break;
            }
        }
    }

    private void OnNotorietyUpdated(string data)
    {
        JALROTIA_JSONObject notorietyObject = new JALROTIA_JSONObject(data, -2, false, false);
        if (notorietyObject.HasField("notoriety"))
        {
            // The reply's total replaces the player's notoriety whenever it is present.
            GameManager.Instance.Notoriety = (int)notorietyObject["notoriety"].n;
        }

        int notorietyDiff;
        // Only show gained notoriety
        if (notorietyObject.HasField("notoriety") && notorietyObject.HasField("notoriety_gained"))
        {
            // The gain works out to the reply's notoriety_gained. For example, a total of 1200 and
            // a gain of 35 give 1165, and 1200 minus 1165 is 35. If either field is missing, the
            // value keeps its previous figure, which InitRaid resets to 0.
            notorietyDiff = (int) (notorietyObject["notoriety"].n - notorietyObject["notoriety_gained"].n);
            m_iNotorietyGained = GameManager.Instance.Notoriety - notorietyDiff;
        }
        int skullReward = 0;
        if (notorietyObject.HasField("skull_reward"))
        {
            skullReward = (int) notorietyObject["skull_reward"].n;
        }
        // The attack is posted whether or not the notoriety fields were present, with the skull
        // reward defaulting to 0.
        AddAttack(m_iNotorietyGained, skullReward);
    }

    private void AddAttack(int diff, int skullReward)
    {
        int gold = Instance.GetCollectedGold();
        int rum = Instance.GetCollectedRum();
        int stars = Instance.GetStarAmount();

        JALROTIA_JSONObject message = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        message.AddField("attacker", GameManager.Instance.PlayerId);
        message.AddField("defender", GameManager.Instance.CurrentLevel.PlayerId);
        message.AddField("percent", Instance.RaidProgressPercent);
        message.AddField("notoriety", diff);
        message.AddField("gold", gold);
        message.AddField("rum", rum);
        message.AddField("stars", stars);
        message.AddField("skull_reward", skullReward);

        // Lists every spawned unit type with its count.
        JALROTIA_JSONObject unitsSkillLevels = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
        message.AddField("units", unitsSkillLevels);
        foreach (KeyValuePair<UnitTypes, int> kvp in spawnedUnits)
        {
            JALROTIA_JSONObject unit = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            unit.AddField("type", kvp.Key.ToString());
            unit.AddField("count", kvp.Value);
            unitsSkillLevels.Add(unit);
        }


        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            if (_attackType == AttackType.REGULAR_PVP_BATTLE)
            {
                // Analytics are sent for regular PvP only. GetRaidTimeCounter here can also
                // consume a pending pause flag.
                PirateEventCreator.AttackPvPAny( CheckForVictory(),
                    enemyPlayerMansionLevel,
                    TargetPlayerLevel,
                    m_iChestsPickedUp,
                    m_iCollectedGold,
                    m_iCollectedRum,
                    skullReward,
                    m_iGoldFromChests,
                    m_iSkullsFromChests,
                    GetStarAmount(),
                    GetRaidTimeCounter(),
                    m_iNotorietyGained,
                    spawnedUnits,
                    GetTimeSpentInSeconds(),
                    RaidProgressPercent);
            }

            // The win and loss tallies skip defence tests.
            if (!GameManager.Instance.IsTestingDefenses())
            {
                if (CheckForVictory())
                {
                    GameManager.Instance.MultiplayerWins++;
                }
                else
                {
                    GameManager.Instance.MultiplayerDefeats++;
                }
            }
        }

        // Cleared before the request, so GetLastAttackId stays empty until the new insertId
        // arrives.
        m_LastAttackId = string.Empty;
        NetworkManager.Instance.SecureRequest(new UrlRequest("/attack", new Hashtable { { "data", message.Print() } }, OnAttackAdded));
    }

    private void OnAttackAdded(string data)
    {
        JALROTIA_JSONObject res = new JALROTIA_JSONObject(data, -2, false, false);
        // A reply without insertId leaves the id empty, and that empty id is still sent when a
        // replay is attached.
        if (res.HasField("insertId"))
            m_LastAttackId = res["insertId"].str;

        Debug.Log(name + ".OnAttackAdded() Attack inserted with id " + m_LastAttackId);

        string replayid = ReplayManager.Instance.GetReplayInsertId();
        // A replay is attached only when its id is longer than five characters.
        if (replayid.Length > 5)
        {
			JALROTIA_JSONObject message = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            message.AddField("attacker", GameManager.Instance.PlayerId);
            message.AddField("attackId", m_LastAttackId);
            message.AddField("replayId", replayid);
            
            NetworkManager.Instance.SecureRequest(new UrlRequest("/attachreplay/" + GameManager.Instance.PlayerId, new Hashtable { { "data", message.Print() } }));            
        }
    }

    internal int GetAvailableNotoriety()
    {
        return m_iAvailableNotoriety;
    }

	//---------------------------------------------------------------------------
	// GetAvailableRum
	//---------------------------------------------------------------------------
	internal int GetAvailableRum()
    {
		// For example, 5000 available minus 1200 collected gives 3800. In brawls collected rum
		// stays 0, so the full amount shows.
		return m_iAvailableRum - m_iCollectedRum;
    }

	//---------------------------------------------------------------------------
	// GetAvailableGold
	//---------------------------------------------------------------------------	
    internal int GetAvailableGold()
    {
        return m_iAvailableGold - m_iCollectedGold;
    }

    internal int GetMaxAvailableRum()
    {
        return m_iAvailableRum;
    }

	//---------------------------------------------------------------------------
	// GetMaxAvailableGold
	//---------------------------------------------------------------------------	
    internal int GetMaxAvailableGold()
    {
        return m_iAvailableGold;
    }

    internal void UnitSpawned(UnitTypes selectedType)
    {
        // Calls made before InitRaid creates the dictionary are dropped.
        if(spawnedUnits == null)
            return;

        if (spawnedUnits.ContainsKey(selectedType))
        {
            ++spawnedUnits[selectedType];
        }
        else
        {
            spawnedUnits.Add(selectedType, 1);
        }
    }

    internal void UnitLost(UnitTypes type)
    {
        // Dropped before InitRaid, as in UnitSpawned.
        if(lostUnits == null)
            return;

        if (lostUnits.ContainsKey(type))
        {
            ++lostUnits[type];
        }
        else
        {
            lostUnits.Add(type, 1);
        }
    }

    internal void SetBaseLoot(int gold, int rum)
    {
        _baseGoldAmount = gold;
        _baseRumAmount = rum;
    }

    internal void RaidEnded(bool victory)
    {
        // Units are returned before damaged cards are sent. The result is stored last, for
        // PreviousBattleResult.
        CollectAlivePlayerUnits();
        CardManager.SendDamagedCards();
        PreviousBattleResult = victory;
    }

    public void GiveAdLootBonus(float battleEndPercentBonus)
    {
        // Pays only once per raid, because InitRaid resets the flag.
        if (_adLootReceived)
        {
            return;
        }

        // The bonus is a percentage, truncated. For example, 1000 collected plus 200 chest gold at
        // 50 gives 600 gold, and 300 rum gives 150. Chest gold counts, but chest skulls and pearls
        // do not.
        int gold = (int) ((m_iCollectedGold + m_iGoldFromChests) * battleEndPercentBonus / 100.0f);
        int rum = (int) (m_iCollectedRum * battleEndPercentBonus / 100.0f);
        GameManager.Instance.AddGold(gold, false);
        GameManager.Instance.AddRum(rum, false);
        _adLootReceived = true;

        onBattleAdSeen(gold, rum, 0);
    }
}
