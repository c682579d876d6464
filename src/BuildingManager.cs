/*
 * Keeps the player's building records in dataList and spawns Building objects for the player's own
 * base, a friend's base, an enemy's base or a scripted evil camp. It also answers the rule
 * questions about those buildings: build requirements, prices, storage totals, carpenter slots,
 * buffs and upgrade unlock notices. For the player's base, loading runs as a chain: a level event
 * requests the saved list, PopulateBuildingList turns the JSON into BuildingData, SpawnBuildings
 * creates objects through RequestBuilding, and the onBuildingsLoaded event starts mesh
 * optimization and construction drones. Spawning waits until LoadBuildingStats has filled
 * AllBuildings. Totals that scan dataList are cached behind Invalid flags, which must be reset
 * through the Invalidate methods after records change. movedBuildings is shared move-mode state
 * that MoveBuilding(null) ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DeltaDNA;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Singleton MonoBehaviour: Awake keeps the first instance alive across scene loads and destroys
/// any later copy, so callers reach it through Instance.
/// </summary>
public class BuildingManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake by the surviving instance; until then Instance returns null.
	/// </summary>
	static BuildingManager s_Instance = null;

	public static BuildingManager Instance
	{
		get
		{
			return s_Instance;
		}
	}

	/// <summary>
	/// The player's own building records. Entries can be null, and the index loops skip them.
	/// PopulateBuildingList recognises the player's base by reference equality with this list, so
	/// this list itself must be passed, not a copy.
	/// </summary>
	public List<BuildingData> dataList = new List<BuildingData>();
	/// <summary>
	/// LateUpdate sets this back to true whenever no finger is touching the screen.
	/// </summary>
	public bool canTouchBuilding = true;
	
	/// <summary>
	/// StartConstructing compares this with each carpenter pad's current target to choose which pad
	/// takes a new job.
	/// </summary>
	public Transform previousUpgradeBuilding;
	
	public Vector3 originalPosition = Vector3.zero;
	
	public static float gridSize = 1f;

	/// <summary>
	/// While true, LateUpdate freezes the RTS camera for the frame; it is cleared as soon as the
	/// touch count drops to zero.
	/// </summary>
	public bool isBuildingHeld = false;
	/// <summary>
	/// SpawnBuildings sets this after a spawn in the player's stronghold and clears it for other
	/// levels; LevelLoadStarted also clears it. ShowPlacementGrid does nothing while it is false.
	/// </summary>
	public bool playerStrongholdIsLoaded = false;

	public eBuildingType startedBuilding;
	public GameObject activeBuilding;
	/// <summary>
	/// The first spawned barracks whose data has a training queue. SpawnBuildings clears it at the
	/// start of every spawn, and InitPlayerBuildings fills it with the default barracks it creates
	/// when the field is still null.
	/// </summary>
	public static Building mainBarracks;

	/// <summary>
	/// Cleared by LoadBuildingStats and set by OnBuildingStatsReady; SpawnBuildings and
	/// InitPlayerBuildingsFromJSON wait every frame until it is true.
	/// </summary>
	bool _buildingStatsLoaded = false;
	int _BuildingDataRequestId = -1;
	/// <summary>
	/// Stats table for building types and levels, filled by OnBuildingStatsReady. Requirements,
	/// prices, hitpoints, capacities and buffs are all read from here.
	/// </summary>
	Buildings AllBuildings = new Buildings();

	[HideInInspector] public int statueLevel;
	/// <summary>
	/// One bit per building kind. PopulateBuildingList sets a bit when it parses a record of that
	/// kind, and InitPlayerBuildings reads the bits to decide which default buildings to create.
	/// Example: a list holding a mansion and a barracks gives Mansion | Barracks = 4 + 16 = 20.
	/// </summary>
	[Flags] public enum BuildingsFlags
	{
		None = 0,
		Lighthouse = 1 << 0,
		Carpenter = 1 << 1,
		Mansion = 1 << 2,
		Distillery = 1 << 3,
		Barracks = 1 << 4,
		Mermaid = 1 << 5,
		RaidCamp = 1 << 6
	}
	/// <summary>
	/// Reset at the start of each PopulateBuildingList call, whichever base is parsed, so it
	/// describes the most recently parsed list.
	/// </summary>
	BuildingsFlags populatedBuildingsFlags = BuildingsFlags.None;

	/// <summary>
	/// Position of each value in the '|'-separated giftamounts field: index 0 is gold, 1 is rum and
	/// 2 is skulls.
	/// </summary>
	private enum Gifts
	{
		Gold = 0,
		Rum = 1,
		Skulls = 2
	}

	/// <summary>
	/// Each capacity total has a stale flag and a cached value. The flags start true, so the first
	/// read computes the total.
	/// </summary>
	private bool InvalidGoldStorageSpace = true;
	private int CachedGoldStorageSpace = 0;
	private bool InvalidRumStorageSpace = true;
	private int CachedRumStorageSpace = 0;

	/// <summary>
	/// Sums GetGoldStorageSpace(true) over dataList only when the cache is stale. It then stamps
	/// GameManager.CacheUpdateFrame and raises onGoldChanged, so listeners re-read gold figures
	/// after each recompute. Later reads return the cached sum until InvalidateStorages or a
	/// spawned gold store marks it stale again.
	/// </summary>
	public int GoldStorageSpace
	{
		get
		{
            if (InvalidGoldStorageSpace)
			{
				CachedGoldStorageSpace = 0;
				for (int i = 0; i < dataList.Count; ++i)
				{
					BuildingData data = dataList[i];
					if ( data == null )
						continue;
					CachedGoldStorageSpace += data.GetGoldStorageSpace(true);
				}
				InvalidGoldStorageSpace = false;
				GameManager.CacheUpdateFrame = Time.frameCount;
				if (GameManager.onGoldChanged != null)
				{
					GameManager.onGoldChanged();
				}
            }
			return CachedGoldStorageSpace;
		}
	}

	/// <summary>
	/// Same lazy sum for rum, using each record's RumStorageSpace field and raising onRumChanged on
	/// every recompute.
	/// </summary>
	public int RumStorageSpace
	{
		get
		{
			if (InvalidRumStorageSpace)
			{
				CachedRumStorageSpace = 0;
				for (int i = 0; i < dataList.Count; ++i)
				{
					BuildingData data = dataList[i];
					if ( data == null )
						continue;
					CachedRumStorageSpace += data.RumStorageSpace;
				}
				InvalidRumStorageSpace = false;
				GameManager.CacheUpdateFrame = Time.frameCount;
				if (GameManager.onRumChanged != null)
				{
					GameManager.onRumChanged();
				}
			}
			return CachedRumStorageSpace;
		}
	}

	/// <summary>
	/// Marks both capacity totals stale; the next read of GoldStorageSpace or RumStorageSpace
	/// recomputes the total and fires its change event. Call it after storage records are added,
	/// removed or upgraded.
	/// </summary>
	public void InvalidateStorages()
	{
		InvalidRumStorageSpace = true;
		InvalidGoldStorageSpace = true;
	}

	/// <summary>
	/// XP grows with the square root of build time and has a floor of 3. Example: 100 seconds gives
	/// sqrt 10 × 1.5 = 15; 2 seconds gives 2.12, floored to 2 and raised to 3.
	/// </summary>
	public int GetXPGained(float fTimeToBuild)
	{
		return Mathf.Max(3, Mathf.FloorToInt(Mathf.Sqrt(fTimeToBuild) * 1.5f));
	}
		
	/// <summary>
	/// Static hooks for other systems. onMoveBuildingStart fires when the first building enters
	/// move mode, and onMoveBuildingEnd fires when MoveBuilding(null) ends it.
	/// </summary>
	public static Action onMoveBuildingStart = null;
	public static Action onMoveBuildingEnd = null;
	public static Action<Building> onBuildingDestroyed = null;
	public static Action<Building> onBuildingUpgraded = null;
	public static Action<BuildingData> onNewBuildingDataAdded = null;
	public static Action onBuildingsRequested = null;
	public static Action<Building> onBuildingFinished = null;
	/// <summary>
	/// The bool tells whether the loaded base is hostile. RegisterEvents subscribes this manager's
	/// own OnBuildingsLoaded to this event.
	/// </summary>
	public static Action<bool> onBuildingsLoaded = null;
	public static Action<bool> onBuildingsLoadedReplay = null;

    private BuildingMoved _movedBuildingHelper;
	/// <summary>
	/// On first access, creates a child GameObject that holds a BuildingMoved component.
	/// MoveBuilding creates the same child when it is missing, so once one exists it is reused.
	/// </summary>
	public BuildingMoved movedBuildingHelper
	{
		get
		{
			if (!_movedBuildingHelper)
			{
				GameObject toAdd = new GameObject("BuildingMoved");
				toAdd.transform.parent = transform;
				_movedBuildingHelper = toAdd.AddComponent<BuildingMoved>();
			}
			
			return _movedBuildingHelper;
		}
    }

	/// <summary>
	/// The buildings currently in move mode, in the order they were added. While the list is
	/// non-empty, BuildBuilding refuses to start and RequestBuilding(type, ...) hands back an
	/// existing moved building instead of creating a new one.
	/// </summary>
	private List<Building> movedBuildings = new List<Building>();
	public List<Building> MovedBuildings
	{
		get
		{
			return movedBuildings;
		}
	}

	public bool IsBuildingBeingMoved()
	{
		return movedBuildings.Count > 0;
	}

	public bool IsBuildingBeingMoved(Building building)
	{
		for (int i = 0, n = movedBuildings.Count; i < n; ++i)
		{
			if (movedBuildings[i] == building)
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Passing null ends move mode for all buildings: it turns off highlights, clears the list,
	/// raises onMoveBuildingEnd, and resets the wall-corner selection, the grid, the range
	/// indicators and the global _VisualizerAlpha shader value. A non-null building joins the list
	/// once, stores its current position and turns the placement visuals on.
	/// </summary>
	public void MoveBuilding(Building building)
	{
		if (building == null)
		{
			for (int i = 0; i < movedBuildings.Count; ++i)
			{
				if (movedBuildings[i])
				{
					movedBuildings[i].Highlight(Building.HighlightStatus.OFF);
				}
			}
			
			movedBuildings.Clear();
			
			if (onMoveBuildingEnd != null)
				onMoveBuildingEnd();

            BuildingWallCorner.ClearSelected();
			Instance.ShowPlacementGrid(false);
			Building.SetRangeIndicatorActive(false);
			Shader.SetGlobalFloat("_VisualizerAlpha", 0f);

			return;
		}
		
		// A building that is already moving is ignored, so onMoveBuildingStart cannot fire a
		// second time because of it.
		if (movedBuildings.Contains(building))
			return;

		Shader.SetGlobalFloat("_VisualizerAlpha", 1f);
		
		movedBuildings.Add(building);
		// CancelMovement moves the building back to this position.
		building.originalPosition = building.position;
		building.MoveMode = eBuildingMoveMode.MOVE;
		ForestIndicator.RemoveAllIndicators();
		Instance.ShowPlacementGrid(true);
		
		// Fires only on the change from zero to one moved building; later additions stay silent.
		if (movedBuildings.Count == 1 && onMoveBuildingStart != null)
			onMoveBuildingStart();

		if (!_movedBuildingHelper)
		{
			GameObject toAdd = new GameObject("BuildingMoved");
			toAdd.transform.parent = transform;
			_movedBuildingHelper = toAdd.AddComponent<BuildingMoved>();
		}

		// Range circles are shown only for defensive buildings in the player's own base. Gift
		// barrels are excluded even when IsDefensiveBuilding reports true.
		if (GameManager.Instance != null && GameManager.Instance.IsInPlayerStronghold() && building.buildingType != eBuildingType.GIFT_BARREL && building.IsDefensiveBuilding())
		{
			Building.SetRangeIndicatorActive(true);
		}
	}
	
	/// <summary>
	/// Removing the last moved building calls MoveBuilding(null), so the move-mode visuals end when
	/// the list empties. A building that was not in the list still gets its highlight turned off.
	/// </summary>
	public void RemoveFromMovedBuilding(Building building)
	{
		movedBuildings.Remove(building);
		building.Highlight(Building.HighlightStatus.OFF);
		
		if (movedBuildings.Count == 0)
		{
			MoveBuilding(null);
		}
    }

	/// <summary>
	/// Duplicate managers are removed here, before RegisterEvents can run in their Start.
	/// </summary>
	void Awake()
	{
        //Singleton pattern
		if (s_Instance != null)
		{
			// Destroys the duplicate's whole GameObject. Its OnDestroy then sees s_Instance !=
			// this and leaves the surviving instance's subscriptions in place.
			Destroy (gameObject);
			return;
		}
		ToolKit.DontDestroyOnLoad(gameObject);
		s_Instance = this;
		_optimizerRunning = false;

		// Preloads the listed particle, material and misc resources once through ResourceManager,
		// at startup.
		ResourceManager.Preload("Particles/Explosions/Buildings_Explosion", null);
		ResourceManager.Preload("Particles/BuildingUpgradeFinishedParticle", null);
		ResourceManager.Preload("Particles/Construction", null);
		ResourceManager.Preload("Particles/ConstructionLarge", null);
		ResourceManager.Preload("Materials/Tower_Range", null);
        ResourceManager.Preload("Misc/Plane_Rigged", null);
		ResourceManager.Preload("Misc/Move_Arrow", null);
    }

	/// <summary>
	/// Each successful authentication reloads the building stats.
	/// </summary>
	private void OnOnline()
	{
		LoadBuildingStats();
	}

	/// <summary>
	/// True once a bundle named "buildings" is in AssetBundleRequest.allLoadedBundles.
	/// PreloadBuildings checks it every frame before it starts any preload.
	/// </summary>
	private bool AssetBundleReady
	{
		get
		{
			AssetBundle bundle;
			if (AssetBundleRequest.allLoadedBundles.TryGetValue("buildings", out bundle))
				return true;
			return false;
		}
	}

	/// <summary>
	/// Unity runs Start after every Awake in the scene, so the other singletons used by
	/// RegisterEvents exist by now. The upgrade-indicator coroutine started here runs for the
	/// manager's whole lifetime.
	/// </summary>
	private void Start()
	{
		Profiler.maxNumberOfSamplesPerFrame = -1;
		RegisterEvents();
		StartCoroutine(ShowUpgradeIndicators());
	}

	/// <summary>
	/// Clears the ready flag. If config data is already loaded, it reads the "buildings" dataset at
	/// once; otherwise it subscribes to the load event and requests the dataset. OnConfigDataLoaded
	/// unsubscribes itself, so each subscription serves one load.
	/// </summary>
	private void LoadBuildingStats()
	{
		if (AllBuildings != null)
		{
			_buildingStatsLoaded = false;
			if (LoadConfigDataRequest.dataLoaded)
			{
				OnConfigDataLoaded();
			}
			else
			{
				LoadConfigDataRequest.OnDataLoaded += OnConfigDataLoaded;
				NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
			}
		}
	}

	private void OnConfigDataLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
		LoadConfigDataRequest.GetDatasetValue("buildings", OnBuildingStatsReady);
	}

	/// <summary>
	/// Receives the raw dataset text. Once AllBuildings.Load has parsed it, spawn coroutines
	/// waiting on _buildingStatsLoaded continue on their next frame.
	/// </summary>
	public void OnBuildingStatsReady(string data)
	{
		_BuildingDataRequestId = -1;
		Debug.Log(name + " received building stats.");
		AllBuildings.Load(data);
		_buildingStatsLoaded = true;
	}

	/// <summary>
	/// Authentication and player loading may already have finished before Start. Calling the
	/// handlers directly in those cases means the events are not missed.
	/// </summary>
	private void RegisterEvents()
	{
		GameManager.OnLevelLoaded += LevelLoaded;
		GameManager.OnLevelLoadRequested += LevelLoadStarted;
		if (NetworkManager.authenticated)
			OnOnline();
		NetworkManager.onAuthenticated += OnOnline;
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		if (GameManager.PlayerLoaded)
			OnPlayerLoaded();
		onBuildingsLoaded += OnBuildingsLoaded;
	}

	/// <summary>
	/// Undoes RegisterEvents and also drops any config-data subscription still pending from
	/// LoadBuildingStats.
	/// </summary>
	private void UnRegisterEvents()
	{
		onBuildingsLoaded -= OnBuildingsLoaded;
		NetworkManager.onAuthenticated -= OnOnline;
		GameManager.onPlayerLoaded -= OnPlayerLoaded;
		GameManager.OnLevelLoaded -= LevelLoaded;
		GameManager.OnLevelLoadRequested -= LevelLoadStarted;
		LoadConfigDataRequest.OnDataLoaded -= OnConfigDataLoaded;
	}

	/// <summary>
	/// Waits while there is no player stronghold, no building, or the radial menu is open. It then
	/// refreshes one building's upgrade indicator per frame. Example: a base of 50 buildings takes
	/// 50 frames per sweep, and the next sweep starts straight after.
	/// </summary>
	private IEnumerator ShowUpgradeIndicators()
	{
		while (true)
		{
			while (GameManager.Instance == null
			       || GameManager.Instance.CurrentLevel == null
			       || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD
			       || Building.AllInstances.Count == 0
			       || GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
			{
				yield return null;
			}

			// Count is re-read on every pass, so buildings added or removed during a sweep change
			// how far the sweep goes.
			for (int i = 0; i < Building.AllInstances.Count; i++)
			{
				Building b = Building.AllInstances[i];
				if (b == null)
					continue;
				b.ShowUpgradeIndicator();
				yield return null;
			}
		}
	}

	private void OnDestroy()
	{
		//Do not reset the singleton instance if the building manager is replaced as then the instance is what was the last created building manager
		if (s_Instance == this)
		{
			//Unregister from events when the manager is actually destroyed
			UnRegisterEvents();
		}
	}

	/// <summary>
	/// Unplaced buildings are collected into a separate list first, so Building.AllInstances is no
	/// longer being enumerated when DestroyBuilding runs. They are removed without a refund.
	/// </summary>
	private void OnApplicationQuit()
	{
		List<Building> unplacedBuildings = new List<Building>();
		foreach (Building b in Building.AllInstances)
		{
			if (!b.Placed)
				unplacedBuildings.Add(b);
		}
		for (int i = 0; i < unplacedBuildings.Count; i++)
		{
			DestroyBuilding(unplacedBuildings[i], false);
		}
		unplacedBuildings.Clear();
	}

    public Building PreviouslyPlacedWall { get; set; }

    /// <summary>
    /// Starts placing a building bought from the shop. It refuses while anything is moving, when
    /// CanBuild fails (showing that method's message) or when no carpenter is free. The new
    /// building appears at the ground point under the screen centre, or at the given transform when
    /// bInstantPlace is set; it is paid for at once if affordable. Callers that set bInstantPlace
    /// must pass a real rotation and scale, because the parameter defaults are all-zero structs.
    /// </summary>
    public Building BuildBuilding(eBuildingType eBType, bool bIgnoreRequirements = false, bool bInstantPlace = false,
        Vector3 bPosition = new Vector3(), Quaternion bRotation = new Quaternion(), Vector3 bScale = new Vector3())
	{
		if ( IsBuildingBeingMoved() )
			return null;

		string sMessage = string.Empty;
		if ( ! CanBuild(eBType, 0, ref sMessage, true) )
		{
			if ( sMessage.Length > 0 )
				GUIManager.Instance.ShowImportantMessage(sMessage);
			
			return null;
		}
		
		if (!Instance.IsCarpenterAvailable(eBType))
		{
			GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
            GUIManager.Instance.ShowNotEnoughCarpentersDialog();
			return null;
		}

		if (Camera.main != null)
		{
			if (!bIgnoreRequirements)
				GUIManager.Instance.HideCurrentInGamePanel();

            // The ray goes through the middle of the screen. If it hits nothing,
            // ScreenToWorldPoint at depth 0 gives the point on the camera for that pixel.
            Vector3 startPosition = new Vector3(Screen.width / 2, Screen.height / 2, 0);
			Vector3 center;
			Ray ray = Camera.main.ScreenPointToRay(startPosition);
			RaycastHit hit;
            if (Physics.Raycast(ray, out hit, Mathf.Infinity))
			{
				center = hit.point;
			}
			else
			{
				center = Camera.main.ScreenToWorldPoint(startPosition);
			}

			Quaternion rot = Quaternion.identity;
			Vector3 scale = Vector3.one;

			if (bInstantPlace)
			{
				center = bPosition;
				rot = bRotation;
				scale = bScale;
			}

			// RequestBuilding would return an existing moved building, but this method has already
			// returned when anything is moving, so a new building is created here.
			GameObject buildingIdlePrefab = RequestBuilding(eBType, ref center, ref rot, ref scale);
		
			if (buildingIdlePrefab)
			{
				Building building = buildingIdlePrefab.GetComponent<Building>();

				if (building != null)
				{
					// A new building starts with the level-1 maximum hitpoints from the stats
					// table.
					int hitpoints = GetBuildingHitPointsMax(eBType, 1);
					building.Hitpoints = building.maxHitpoints = hitpoints;

					// Affordability is checked after the object exists; an unaffordable building
					// is destroyed again without a refund.
					if (CanAfford(eBType, 1))
					{
						// Entering move mode before MoveTo and UpdateData lets the player drag the
						// building. The price is deducted here, not when the building is finally
						// placed.
						MoveBuilding(building);

						if (!bInstantPlace)
						{
							Debug.LogError("centerPos: " + center);
							building.MoveTo(center, false, true, true);
						}

						building.UpdateData(true, true);

                        PayBuilding(eBType, 1);

						// Instant placement leaves move mode straight away. This ends move mode
						// entirely when this was the only building being moved.
						if ( bInstantPlace )
							RemoveFromMovedBuilding (building);

						return building;
					}
					else
						DestroyBuilding(building, false);

				}
				else
					Destroy(buildingIdlePrefab);
			}
			else
			{
				Debug.Log("BuildButton.cs: OnClick() - something went terribly wrong");
			}
		}

		return null;
	}

    /// <summary>
    /// The setter mirrors the flag into the loading screen under the "BuildingsOptimizing" key,
    /// when a loading screen exists. Setting it true begins that loading step and setting it false
    /// finishes it.
    /// </summary>
    public bool optimizerRunning
    {
        get
        {
            return _optimizerRunning;
        }
        private set
        {
            _optimizerRunning = value;
            if (LoadingScreen.instance)
            {
                if (_optimizerRunning)
                    LoadingScreen.instance.Begin("BuildingsOptimizing", 1f);
                else
                    LoadingScreen.instance.Finish("BuildingsOptimizing");
            }
        }
    }

    private bool _optimizerRunning = false;

    /// <summary>
    /// Handle that LevelLoaded uses to stop an optimization still in progress when a new level
    /// arrives.
    /// </summary>
    private Coroutine optimizerCoroutine = null;

    private bool _playerBuildingsReceived = false;

    /// <summary>
    /// Setting it false begins a "SpawningBuildings" loading step and setting it true finishes that
    /// step. EnemyBuildingsReceived and EvilCampBuildingsReceived work the same way under their own
    /// keys.
    /// </summary>
    public bool FriendBuildingsReceived
    {
        get
        {
            return _friendBuildingsReceived;
        }
        private set
        {
            _friendBuildingsReceived = value;

            if (LoadingScreen.instance)
            {
                if (!_friendBuildingsReceived)
                    LoadingScreen.instance.Begin("SpawningBuildings", 1f);
                else
                    LoadingScreen.instance.Finish("SpawningBuildings");
            }
        }
    }
    private bool _friendBuildingsReceived = false;

    public bool EnemyBuildingsReceived
    {
        get
        {
            return _enemyBuildingsReceived;
        }
        private set
        {
            _enemyBuildingsReceived = value;

            if (LoadingScreen.instance)
            {
                if (!_enemyBuildingsReceived)
                    LoadingScreen.instance.Begin("EnemyBuildingsLoaded", 1f);
                else
                    LoadingScreen.instance.Finish("EnemyBuildingsLoaded");
            }
        }
    }
    private bool _enemyBuildingsReceived = false;

    /// <summary>
    /// OptimizeBuildings waits on this flag in an evil pirate camp, so merging starts only after
    /// the camp buildings have replaced their placeholders.
    /// </summary>
    public bool EvilCampBuildingsReceived
    {
        get
        {
            return _evilCampBuildingsReceived;
        }
        private set
        {
            _evilCampBuildingsReceived = value;

            if (LoadingScreen.instance)
            {
                if (!_evilCampBuildingsReceived)
                    LoadingScreen.instance.Begin("EvilBuildingsLoaded", 1f);
                else
                    LoadingScreen.instance.Finish("EvilBuildingsLoaded");
            }
        }
    }
    private bool _evilCampBuildingsReceived = false;
    
    /// <summary>
    /// Cached totals of stored gold and rum and of buildings under construction. Each has a flag
    /// that the matching Invalidate method sets.
    /// </summary>
    private int CachedGoldAmount = 0;
    private int CachedRumAmount = 0;
    private bool InvalidGoldAmount = true;
    private bool InvalidRumAmount = true;

    private int CachedConstructionCount = 0;
    private bool InvalidConstructionCount = true;

    /// <summary>
    /// Merge objects made by the last optimization; OptimizeBuildings destroys them before it
    /// builds new ones.
    /// </summary>
    private List<GameObject> buildingOptimizers = new List<GameObject>();
    /// <summary>
    /// Only its sign is read here: zero or less stops OnBuildingsLoaded from starting the
    /// optimizer.
    /// </summary>
    public int iMaxBuildingsInOptimizer = 1000;

    /// <summary>
    /// Running total kept by UpdateCarpenterAsleep and reset to zero by ResetCarpenterAsleep.
    /// </summary>
    private int busyCarpenters = 0;

    /// <summary>
    /// Defaults for the mansion level and carpenter count; each is clamped to at least 1 when it is
    /// recomputed.
    /// </summary>
    private int CachedMansionLevel = 1;
    private bool InvalidMansionLevel = true;
    private int CachedCarpenterAmount = 1;
    private bool InvalidCarpenterAmount = true;
    /// <summary>
    /// Training speed factor, indexed by the number of barracks not currently upgrading.
    /// OnBarracksTrainingBoostLoaded replaces it with the BARRACKS_TRAINING_BOOST game parameter.
    /// </summary>
    public float[] barracksTrainingBoost = new float[] { 1f, 1f, 1f, 1f };

    /// <summary>
    /// Ignores responses for any other key. The current array is kept when the value list is
    /// missing or empty. Example: a value of [1, 1.2, 1.5] becomes a three-entry table.
    /// </summary>
    private void OnBarracksTrainingBoostLoaded(string data)
    {
        JALROTIA_JSONObject j = new JALROTIA_JSONObject(data);
        string key = j.GetString("key", string.Empty);
        if (key != "BARRACKS_TRAINING_BOOST")
            return;
        JALROTIA_JSONObject field = j.GetField("value");
        if ( field && field.Count > 0 )
        {
            barracksTrainingBoost = new float[field.Count];
            for (int i = 0, n = field.Count; i < n; ++i )
            {
                JALROTIA_JSONObject bVal = field.list[i];
                barracksTrainingBoost[i] = (float)bVal.n;
            }
        }
    }

    /// <summary>
    /// Per-type counts of dataList records. RefreshBuildingAmounts rebuilds them at most once per
    /// frame, and GetCurrentAmount reads them.
    /// </summary>
    Dictionary<eBuildingType, int> buildingAmounts = new Dictionary<eBuildingType, int>(eBuildingTypeComparer.Instance);
    int amountCacheFrame = -1;
    /// <summary>
    /// The frame is recorded first, so later GetCurrentAmount calls in the same frame reuse these
    /// counts even if dataList changes in between.
    /// </summary>
    void RefreshBuildingAmounts()
    {
        amountCacheFrame = Time.frameCount;

        buildingAmounts.Clear();
        for ( int i = 0, n = dataList.Count; i < n; i++ )
        {
            BuildingData data = dataList[i];
            if (data == null)
                continue;
            eBuildingType type = data.Type;
            if ( !buildingAmounts.ContainsKey(type) )
                buildingAmounts.Add(type, 1);
            else
                buildingAmounts[type]++;
        }
    }

    /// <summary>
    /// Counts live barracks objects, not records, and skips any that are upgrading. Example with
    /// the table [1, 1.1, 1.2, 1.3]: two finished barracks give 1.2, six are clamped to the last
    /// index and give 1.3, and none give 1.
    /// </summary>
    public float GetUnitTrainingSpeedFactor()
    {
        if (barracksTrainingBoost.Length == 0)
            return 1f;
        int amount = 0;
        for ( int i = 0, n = Building.AllInstances.Count; i < n; ++i)
        {
            Building b = Building.AllInstances[i];
            if (!b)
                continue;
            if (!IsBarracks(b.buildingType))
                continue;
            if (b.Upgrading)
                continue;
            amount++;
        }
        if (amount >= barracksTrainingBoost.Length)
            amount = barracksTrainingBoost.Length - 1;
        return barracksTrainingBoost[amount];
    }
        
    /// <summary>
    /// Only positive GoldAmount values are added, so a negative record cannot lower the total. The
    /// result stays cached until InvalidateGoldAmount.
    /// </summary>
    public int GetGoldAmountInStorages()
    {
		if ( InvalidGoldAmount )
		{
			int totalAmount = 0;
			for (int i = 0; i < dataList.Count; ++i)
			{
				BuildingData data = dataList[i];
				if ( data == null )
					continue;
				if (data.GoldAmount > 0)
					totalAmount += data.GoldAmount;
			}
			CachedGoldAmount = totalAmount;
            InvalidGoldAmount = false;

            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return CachedGoldAmount;
	}

	public void InvalidateGoldAmount()
	{
		InvalidGoldAmount = true;
	}

    public int GetRumAmountInStorages()
    {
        if (InvalidRumAmount)
        {
            int totalAmount = 0;
            for (int i = 0; i < dataList.Count; ++i)
            {
                BuildingData data = dataList[i];
				if ( data == null )
					continue;
                if (data.RumAmount > 0)
                    totalAmount += data.RumAmount;
            }
            CachedRumAmount = totalAmount;
            InvalidRumAmount = false;

            GameManager.CacheUpdateFrame = Time.frameCount;
        }
        return CachedRumAmount;
    }

    public void InvalidateRumAmount()
    {
        InvalidRumAmount = true;
    }

	/// <summary>
	/// Reading GoldStorageSpace here may recompute the capacity and raise onGoldChanged.
	/// </summary>
	public bool AreGoldStoragesFull()
	{
		return GetGoldAmountInStorages () >= GoldStorageSpace;
	}

	/// <summary>
	/// Sums the maximum gold space of live raid camp objects of the player's faction, not of
	/// records; returns 0 when there are none.
	/// </summary>
	public int GetInternalGoldStorage()
	{
		List<Building> raidcamps = Building.GetAllBuildingsByType(GetCorrectBuildingType(eBuildingType.RAID_CAMP));
		if (raidcamps.Count == 0)
			return 0;
		
		int totalAmount = 0;
		foreach (var b in raidcamps)
		{
			if (b)
				totalAmount += b.GetGoldStorageMaxSpace();
		}
		
		return totalAmount;
	}
	
	/// <summary>
	/// Same sum for the player's distilleries, using their maximum rum space.
	/// </summary>
	public int GetInternalRumStorage()
	{
		List<Building> distilleries = Building.GetAllBuildingsByType(GetCorrectBuildingType(eBuildingType.DISTILLERY));
		if (distilleries.Count == 0)
			return 0;
		
		int totalAmount = 0;
		foreach (var b in distilleries)
		{
			if (b)
				totalAmount += b.GetRumStorageMaxSpace();
		}

		return totalAmount;
	}

	/// <summary>
	/// Fills mansion records first, then every other record with free gold space in dataList order,
	/// and returns the gold that did not fit. Each record whose amount changed is saved through
	/// SetBuildingData. Example: adding 500 with 300 free in the mansion and 400 free in a storage
	/// fills the mansion, puts 200 in the storage and returns 0.
	/// </summary>
	public int AddGoldToStorages(int amount)
	{
		InvalidateGoldAmount();

		int gold = amount;

        //Mansion is the big tank so it's always filled first
		IEnumerable<BuildingData> selectedBuildings = dataList.Where(data => data.Type == GetCorrectBuildingType(eBuildingType.MANSION));
		foreach (BuildingData d in selectedBuildings)
		{
			if ( d.GetGoldStorageSpace(true) > 0 )
			{
                // AddGold returns what did not fit. An unchanged value means nothing was stored,
                // so no save is sent.
                int remainder = d.AddGold(gold);
				if (remainder != gold)
				    SetBuildingData(d);
				gold = remainder;
				if (gold <= 0)
					break;
			}
		}

        //The rest of the storages are filled here
		if (gold > 0)
		{
			// Second pass over the remaining records; mansions are skipped because the first pass
			// already filled them.
			for (int i = 0; i < dataList.Count; ++i)
			{
				BuildingData data = dataList[i];
				if ( data == null )
					continue;
	            if (IsMansion(data.Type))
		            continue;

	            if (data.GetGoldStorageSpace(true) > 0)
	            {
	                int remainder = data.AddGold(gold);
					if (remainder != gold)
			            SetBuildingData(data);
					gold = remainder;
					if (gold <= 0)
						break;
	            }
			}
		}

		if (gold > 0)
		{
			Debug.Log ("BuildingManager.AddGoldToStorages() - Not enough storage space (" + gold + ") is overflowing");
		}

		return gold;
    }

	/// <summary>
	/// Takes gold from non-mansion records first, in dataList order, and from mansions last. Any
	/// amount that cannot be removed is only logged. RemoveGold receives the amount negated, and
	/// its result is used as the gold still to remove. Example: removing 300 when a storage holds
	/// 100 and the mansion 500 empties the storage and leaves the mansion at 300.
	/// </summary>
	public void RemoveGoldFromStorages(int amount)
	{
		InvalidateGoldAmount ();

        int gold = amount;

		//Mansion loses the gold last
		for (int i = 0; i < dataList.Count; ++i)
		{
	       	BuildingData data = dataList[i];
			if ( data == null )
				continue;
	        if (IsMansion(data.Type))
		        continue;
	        if (data.GoldAmount > 0)
	        {
				int preGold = gold;
	            // Each record that changed is saved to the backend; a record that gives nothing is
	            // not saved.
	            gold = data.RemoveGold(-gold);
				if (preGold != gold)
		            SetBuildingData(data);
				if (gold <= 0)
					break;
	        }
		}

		if (gold > 0)
		{
		    IEnumerable<BuildingData> selectedBuildings = dataList.Where(data => data.Type == GetCorrectBuildingType(eBuildingType.MANSION));
		    foreach (BuildingData d in selectedBuildings)
		    {
		        if (d.GoldAmount > 0)
		        {
					int preGold = gold;
		            gold = d.RemoveGold(-gold);
					if (preGold != gold)
			            SetBuildingData(d);
					if (gold <= 0)
						break;
		        }
			}
		}

		if (gold > 0)
		{
			Debug.Log ("BuildingManager.RemoveGoldFromStorages() - gold (" + gold + ") gold left to be removed");
		}
    }

	/// <summary>
	/// Same mansion-first order and overflow return as AddGoldToStorages, but it checks each
	/// record's RumStorageSpace field and saves when the remaining amount changes.
	/// </summary>
	public int AddRumToStorages(int amount)
	{
		InvalidateRumAmount ();

		int rum = amount;

        //Mansion is the big tank so it's always filled first
		IEnumerable<BuildingData> selectedBuildings = dataList.Where(data => data.Type == GetCorrectBuildingType(eBuildingType.MANSION));
		foreach (BuildingData d in selectedBuildings)
		{
            if (d.RumStorageSpace > 0)
			{
				int preRum = rum;
				rum = d.AddRum(rum);
				if (preRum != rum)
				    SetBuildingData(d);
				if (rum <= 0)
					break;
			}
		}

        //The rest of the storages are filled here
        if (rum > 0)
        {
			for (int i = 0; i < dataList.Count; ++i)
			{
				BuildingData data = dataList[i];
				if ( data == null )
					continue;
	            if (IsMansion(data.Type))
		            continue;

	            if (data.RumStorageSpace > 0)
	            {
		            int preRum = rum;
	                rum = data.AddRum(rum);
					if (preRum != rum)
			            SetBuildingData(data);
					if (rum <= 0)
						break;
	            }
			}
        }

        if (rum > 0)
        {
			Debug.Log ("BuildingManager.AddRumToStorages() - Not enough storage space (" + rum + ") is overflowing");
        }

		return rum;
    }

	/// <summary>
	/// Rum counterpart of RemoveGoldFromStorages: other stores are emptied before mansions, and any
	/// rest that cannot be removed is logged.
	/// </summary>
	public void RemoveRumFromStorages(int amount)
	{
		InvalidateRumAmount ();

        int rum = amount;

        for (int i = 0; i < dataList.Count; ++i)
        {
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
            if (IsMansion(data.Type))
                continue;
            if (data.RumAmount > 0)
            {
                int remainder = rum;
                rum = data.RemoveRum(-rum);
                if (remainder != rum)
				    SetBuildingData(data);
                if (rum <= 0)
                    break;
            }
        }

        if (rum > 0)
        {
            IEnumerable<BuildingData> selectedBuildings = dataList.Where(data => data.Type == GetCorrectBuildingType(eBuildingType.MANSION));
            foreach (BuildingData bd in selectedBuildings)
            {
                if (bd.RumAmount > 0)
                {
                    int remainder = rum;
                    rum = bd.RemoveRum(-rum);
                    if (remainder != rum)
			            SetBuildingData(bd);
                    if (rum <= 0)
                        break;
                }
            }
        }

        if (rum > 0)
        {
            Debug.Log("BuildingManager.RemoveRumFromStorages() - (" + rum + ") rum left to be removed");
        }
    }

	public bool AreRumStoragesFull()
	{
		return GetRumAmountInStorages () >= RumStorageSpace;
	}

	/// <summary>
	/// Returns the first record of the faction-corrected type in dataList order, or null when there
	/// is none.
	/// </summary>
	public BuildingData GetPlayerBuildingOfType(eBuildingType buildingType)
	{
		buildingType = GetCorrectBuildingType (buildingType);
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			if (data.Type == buildingType)
				return data;
		}
		
		return null;
	}

	public void InvalidateConstructionCount()
	{
		InvalidConstructionCount = true;
	}

	/// <summary>
	/// Counts records whose Upgrading flag is set, which covers new construction as well as
	/// upgrades. The count is cached until InvalidateConstructionCount.
	/// </summary>
	public int GetPlayerBuildingsBuilding()
	{
		if (InvalidConstructionCount)
		{
			CachedConstructionCount = 0;
			for (int i = 0; i < dataList.Count; ++i)
			{
				BuildingData data = dataList[i];
				if ( data == null )
					continue;
				if (data.Upgrading == true)
					CachedConstructionCount++;
			}
			InvalidConstructionCount = false;
			GameManager.CacheUpdateFrame = Time.frameCount;
		}
		return CachedConstructionCount;
	}

	/// <summary>
	/// Highest mansion level in dataList, at least 1 even with no mansion record. It is cached
	/// until InvalidateMansionLevel, which RequestBuilding calls whenever a mansion spawns.
	/// </summary>
	public int GetMansionLevel()
	{
		if ( InvalidMansionLevel )
		{
			CachedMansionLevel = GetBuildingLevel(eBuildingType.MANSION);
			if ( CachedMansionLevel <= 0 )
				CachedMansionLevel = 1;
			InvalidMansionLevel = false;
            GameManager.CacheUpdateFrame = Time.frameCount;
        }
		return CachedMansionLevel;
	}

	public void InvalidateMansionLevel()
	{
		InvalidMansionLevel = true;
	}

	public void InvalidateCarpenterAmount()
	{
		InvalidCarpenterAmount = true;
	}

	/// <summary>
	/// Number of carpenter records, including ones still being built, clamped to at least 1. A base
	/// without a carpenter therefore still has one build slot.
	/// </summary>
	public int GetCarpenterAmount()
	{
		if ( InvalidCarpenterAmount )
		{
			CachedCarpenterAmount = GetAmountOfBuilding(eBuildingType.CARPENTER, true);
			if ( CachedCarpenterAmount <= 0 )
				CachedCarpenterAmount = 1;
			InvalidCarpenterAmount = false;
			GameManager.CacheUpdateFrame = Time.frameCount;
		}
		return CachedCarpenterAmount;
	}

	/// <summary>
	/// Carpenters minus buildings under construction, which can be negative: 2 carpenters and 3
	/// constructions give -1. The result is also stored in carpenterscount.
	/// </summary>
	public int GetAvailableCarpenters()
	{
		int count = GetCarpenterAmount();
		if (count > 0)
		{
			count -= GetPlayerBuildingsBuilding();
		}
        carpenterscount = count;
		return count;
	}

    int carpenterscount = 0;

    /// <summary>
    /// Decides whether a new construction may start; BuildBuilding uses it before it creates
    /// anything.
    /// </summary>
    public bool IsCarpenterAvailable(eBuildingType type)
	{
		// Only the human CARPENTER member skips the slot check. CARPENTER_ALIEN still needs a free
		// carpenter.
		if (type == eBuildingType.CARPENTER) return true;

		if (Instance.GetAvailableCarpenters() <= 0)
			return false;

		if (Instance.carpenterscount <= 0)
			return false;
		return true;
	}
	
	/// <summary>
	/// Highest level among records of the corrected type; 0 when there are none.
	/// </summary>
	public int GetBuildingLevel(eBuildingType building)
	{
		building = GetCorrectBuildingType (building);
        int level = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			if (data.Type == building)
			{
                if (data.Level > level)
                {
                    level = data.Level;
                }
            }
		}

        return level;
    }

	/// <summary>
	/// Counts records of the corrected type. Any wall or wall corner counts toward any wall type.
	/// Example: 10 WALL and 4 WALL_CORNER records give 14 for either type.
	/// </summary>
	public int GetAmountOfBuilding(eBuildingType type, bool includeNewlyConstructing = true)
	{
		type = GetCorrectBuildingType (type);
		int amount = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			// With includeNewlyConstructing false, records at level 0 that are upgrading are left
			// out; those are buildings still being built for the first time.
			if (!includeNewlyConstructing && data.Level == 0 && data.Upgrading)
				continue;
			if (data.Type == type)
			{
				amount++;
				continue;
			}
			if (IsWall(data.Type) && IsWall(type))
			{
				amount++;
				continue;
			}
		}
		return amount;
	}

	/// <summary>
	/// Cap for the current mansion level, taken from the stats table.
	/// </summary>
	public int GetMaxAmountOfBuilding(eBuildingType type)
	{
		return AllBuildings.GetBuildingMaxAmountByMansionLevel(type, GetMansionLevel());
	}

    /// <summary>
    /// Quiet check used by the shop indicators. It corrects the faction, rejects the mermaid and
    /// the special shop outright, then runs the full check without a message.
    /// </summary>
    public bool CanBuild(eBuildingType type, int level)
	{
		type = GetCorrectBuildingType (type);

		if ( type == eBuildingType.BRAWL_MERMAID 
		     || type == eBuildingType.SPECIAL_SHOP )
			return false;

		BuildingBaseData baseData = AllBuildings.GetBuildingByType(type);

		string foo = string.Empty;
		return CanBuild(baseData, level, ref foo, false);
	}
	
	/// <summary>
	/// Same quiet check starting from base data. The stored type is used as is, without faction
	/// correction.
	/// </summary>
	public bool CanBuild(BuildingBaseData baseData, int level)
	{
		eBuildingType type = baseData.BuildingType;
		
		if ( type == eBuildingType.BRAWL_MERMAID 
		     || type == eBuildingType.SPECIAL_SHOP )
			return false;
		
		string foo = string.Empty;
		return CanBuild(baseData, level, ref foo, false);
	}

	public bool HasDefensivePoints(eBuildingType type, int level, ref string message, bool bDoReturnMessage)
	{
		return false;
	}

	/// <summary>
	/// Message-returning entry point. Unlike CanBuild(type, level), it neither corrects the faction
	/// nor rejects the mermaid and special shop before the lookup.
	/// </summary>
	public bool CanBuild(eBuildingType type, int level, ref string message, bool bDoReturnMessage)
	{
		BuildingBaseData baseData = AllBuildings.GetBuildingByType(type);
		return CanBuild (baseData, level, ref message, bDoReturnMessage);
	}

	/// <summary>
	/// Returns false at the first rule that fails, in this order: the tutorial gate, a missing
	/// requirement list, each requirement in list order, mad alchemist work in progress, and
	/// reward-building unlock. message is written only when bDoReturnMessage is true; otherwise it
	/// keeps the caller's value. A null baseData gives false with no message.
	/// </summary>
	public bool CanBuild(BuildingBaseData baseData, int level, ref string message, bool bDoReturnMessage)
	{
		if (baseData == null) return false;
		
		eBuildingType type = baseData.BuildingType;
	
		// The tutorial may hold back a type or level before any stat-based rule is looked at.
		if ( ! TutorialsManager.Instance.IsConstructionAllowed(type, level) )
		{
			if ( bDoReturnMessage )
            {
				message = Language.Get("NOT_AVAILABLE_YET", "Errors");
            }
			return false;
		}
		
		// No requirement list for this level counts as not buildable, and no message is set.
		List<BuildingRequirement> requirements = AllBuildings.GetBuildingRequirements(baseData, level);
		if (requirements == null) return false;
		
		// The per-frame count cache is used here, so walls are counted across all four wall types.
		int amount = GetCurrentAmount(type);
		int mansionLevel = GetMansionLevel();

			// The suffix picks the faction's wording for the mansion-level messages.
			string categorystring = string.Empty;
			if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
			{
				categorystring = "_ALIEN";
			}
			else
			{
				categorystring = "_HUMAN";
		}
			
		for (int i = 0, n = requirements.Count; i < n; ++i)
		{
			BuildingRequirement requirement = requirements[i];

			// Fixed cap from the requirement itself. Example: a value of 1 with one already built
			// fails.
			if ( requirement.RequirementType == eBuildingRequirementType.MAX_AMOUNT )
			{
				if ( amount >= requirement.RequirementValue )
				{
					if (bDoReturnMessage)
                    {
						message = Language.Get("MAX_BUILT", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
                    }
					return false;
				}
			}
			else if ( requirement.RequirementType == eBuildingRequirementType.MANSION_LEVEL )
			{
				if ( mansionLevel < requirement.RequirementValue )
				{
					if (bDoReturnMessage)
					{
							// A level of 0 or below means a new construction and uses the build
							// wording; higher levels use the upgrade wording.
							if (level <= 0)
							{
								message = Language.Get("MANSION_LEVEL_NOT_MET_BUILD" + categorystring, "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
							}
							else
							{
								message = Language.Get("MANSION_LEVEL_NOT_MET_UPGRADE" + categorystring, "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
							}
					}
					return false;
				}
			}
			else if (requirement.RequirementType == eBuildingRequirementType.PLAYER_LEVEL)
			{
				if (DeltaDNA.Singleton<GameManager>.Instance.XPLevel < requirement.RequirementValue)
				{
					if (bDoReturnMessage)
					{
						message = Language.Get("PLAYER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
					return false;
				}
			}
				else if (requirement.RequirementType == eBuildingRequirementType.ANTI_AIR_TOWER_LEVEL)
			{
				// Each tower or barracks level requirement passes when any record of that type,
				// faction-corrected, is at or above the required level.
				if (!Instance.CheckBuildingLevel(eBuildingType.ANTI_AIR_TOWER, requirement.RequirementValue))
				{
					if (bDoReturnMessage)
					{
						message = Language.Get("ANTI_AIR_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
					return false;
				}
			}
				else if (requirement.RequirementType == eBuildingRequirementType.ARCHER_TOWER_LEVEL)
			{
				if (!Instance.CheckBuildingLevel(eBuildingType.RIFLE_TOWER, requirement.RequirementValue))
				{
					if (bDoReturnMessage)
					{
						message = Language.Get("ARCHER_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
					return false;
				}
			}
			else if (requirement.RequirementType == eBuildingRequirementType.BARRACKS_LEVEL)
			{
				if (!Instance.CheckBuildingLevel(eBuildingType.BASIC_BARRACKS, requirement.RequirementValue))
				{
					if (bDoReturnMessage)
					{
						message = Language.Get("BARRACKS_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
					return false;
				}
			}
			else if (requirement.RequirementType == eBuildingRequirementType.CANNON_TOWER_LEVEL)
			{
				if (!Instance.CheckBuildingLevel(eBuildingType.CANNON_TOWER, requirement.RequirementValue))
				{
					if (bDoReturnMessage)
					{
						message = Language.Get("CANNON_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
					return false;
				}
			}
			else if (requirement.RequirementType == eBuildingRequirementType.VOODOO_TOWER_LEVEL)
			{
				if (!Instance.CheckBuildingLevel(eBuildingType.VOODOO_TOWER, requirement.RequirementValue))
				{
					if (bDoReturnMessage)
					{
						message = Language.Get("VOODOO_TOWER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
					return false;
				}
			}
			else if ( requirement.RequirementType == eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL )
				{
					// Unlike MAX_AMOUNT, this cap comes from the stats table for the current
					// mansion level, and the message reports the current count.
					if ( ! CheckMaxAmountByMansionLevel (type, amount, mansionLevel) )
					{
						if ( bDoReturnMessage )
						{
							message = Language.Get("MAX_BUILT", "Sheet1").Replace("{X}", amount.ToString());
						}
						return false;
					}
				}
			else if ( requirement.RequirementType == eBuildingRequirementType.IMPOSSIBLE )
			{
				// IMPOSSIBLE fails as soon as it is reached.
				if ( bDoReturnMessage )
                {
					message = Language.Get("MAX_BUILDING_LEVEL_REACHED", "Sheet1"); 
                }
				return false;
			}

		}

		// Building or upgrading the mad alchemist is blocked while any consumable is brewing or
		// upgrading.
		if(IsMadAlchemist(type))
		{
			if ( UnitManager.Instance.IsAnyConsumableBeingBrewed() || UnitManager.Instance.IsAnyConsumableBeingUpgraded() )
			{
				if (bDoReturnMessage)
					message = Language.Get ("NOT_AVAILABLE_YET", "Errors"); 
				return false;
			}
		}

			// Checked last, so requirement messages take priority over the locked-reward message.
			if (!DeltaDNA.Singleton<GameManager>.Instance.IsRewardBuildingUnlocked(type))
			{
				if (bDoReturnMessage)
					message = Language.Get("NOT_AVAILABLE", "CardGame");
				return false;
			}

		return true;
	}

	/// <summary>
	/// Example: 10 WALL, 3 WALL_ALIEN and 4 WALL_CORNER records give 17 for any wall type, while
	/// another type reads its own count or 0.
	/// </summary>
	int GetCurrentAmount(eBuildingType type)
	{
		if (amountCacheFrame < Time.frameCount)
			RefreshBuildingAmounts();

		int amount = 0;
		// Walls are summed across all four members, so both factions' walls and corners share one
		// count.
		if (IsWall(type))
		{
			if (buildingAmounts.ContainsKey(eBuildingType.WALL))
				amount += buildingAmounts[eBuildingType.WALL];
			if (buildingAmounts.ContainsKey(eBuildingType.WALL_ALIEN))
				amount += buildingAmounts[eBuildingType.WALL_ALIEN];
			if (buildingAmounts.ContainsKey(eBuildingType.WALL_CORNER))
				amount += buildingAmounts[eBuildingType.WALL_CORNER];
			if (buildingAmounts.ContainsKey(eBuildingType.WALL_CORNER_ALIEN))
				amount += buildingAmounts[eBuildingType.WALL_CORNER_ALIEN];
			return amount;
		}
		if (!buildingAmounts.TryGetValue(type, out amount))
			return 0;
		return amount;
	}
	
	/// <summary>
	/// Strict less-than: with a cap of 3 and 3 already built, a fourth is refused.
	/// </summary>
	bool CheckMaxAmountByMansionLevel (eBuildingType type, int currentAmount, int mansionLevel)
	{
		int maxAmount = AllBuildings.GetBuildingMaxAmountByMansionLevel(type, mansionLevel);
		return currentAmount < maxAmount;
	}

	/// <summary>
	/// Returns true as soon as one record of the corrected type reaches the level; with no such
	/// record it returns false.
	/// </summary>
	public bool CheckBuildingLevel (eBuildingType buildingType, int requiredLevel)
	{
		buildingType = GetCorrectBuildingType (buildingType);
		for ( int i = 0, n = dataList.Count; i < n; i++ )
		{
			BuildingData data = dataList[i];
			if (data == null)
				continue;
			if ( data.Type != buildingType )
				continue;
			if ( data.Level >= requiredLevel )
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Looks only at the tutorial gate and at IMPOSSIBLE requirements. Mansion, player-level and
	/// amount rules are left to CanBuild.
	/// </summary>
	public bool CanUpgradeToLevel(eBuildingType type, int level)
	{
		if ( ! TutorialsManager.Instance.IsConstructionAllowed(type, level) )
		{
			return false;
		}
		
		List<BuildingRequirement> Requirements = AllBuildings.GetBuildingRequirements(type, level);
		if (Requirements == null)
		{
			return false;
		}
		else
		{
			for (int i = 0, n = Requirements.Count; i < n; ++i)
			{
				BuildingRequirement requirement = Requirements[i];
				if ( requirement == null ) continue;
				
				if ( requirement.RequirementType == eBuildingRequirementType.IMPOSSIBLE )
				{
					return false;
				}
			}
		}
		
		return true;
	}

	/// <summary>
	/// Sums resourceProductionspeed over records. The filter type is faction-corrected, but each
	/// record's own stored type is used for its level lookup.
	/// </summary>
	public float GetFlow(eBuildingType type)
	{
		type = GetCorrectBuildingType (type);
		float flow = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
                continue;
            // When the corrected type has the numeric value 0, the filter is skipped and every
            // record is summed.
            if ((int)type != 0 && data.Type != type)
                continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			flow += level.resourceProductionspeed;
		}
		
		return flow;
	}

	/// <summary>
	/// Corrects the faction before the lookup, so callers may pass either faction's member.
	/// </summary>
	public BuildingLevel GetBuildingLevelDataFor(eBuildingType type, int level)
	{
		type = GetCorrectBuildingType (type);
		return (AllBuildings == null) ? null : AllBuildings.GetBuildingLevelData(type, level);
	}

	public IEnumerable<BuildingBaseData> GetBuildingsWithUnitsForHire()
	{
		return (AllBuildings == null) ? null : AllBuildings.GetBuildingsWithUnitsForHire();
	}

    public IEnumerable<UnitTypes> GetHirableUnitsForBuilding(eBuildingType type)
    {
        return (AllBuildings == null) ? null : AllBuildings.GetHireableUnits(type);
    }

	public List<UnitTypes> GetHirableUnits()
	{
		return (AllBuildings == null) ? null : AllBuildings.GetHireableUnits();
	}

	public IEnumerable<UnitTypes> GetHirableUnitsForBuilding(eBuildingType type, int level)
	{
		return (AllBuildings == null) ? null : AllBuildings.GetHireableUnits(type, level);
	}
	
	public int GetBuildingMaxLevel(eBuildingType type)
	{
		type = GetCorrectBuildingType (type);
		return (AllBuildings == null) ? 0 : AllBuildings.GetBuildingMaxLevel(type);
	}
	
	public int GetBuildingHitPointsMax(eBuildingType type, int level)
	{
		return (AllBuildings == null) ? 0 : AllBuildings.GetBuildingHitPointsMax(type, level);
	}

    public int GetBuildingShieldHitPointsMax(eBuildingType type, int level)
    {
        return (AllBuildings == null) ? 0 : AllBuildings.GetBuildingShieldHitPointsMax(type, level);
    }

	public float GetResourceProductionSpeed(eBuildingType type, int level)
	{
		type = GetCorrectBuildingType (type);
		return (AllBuildings == null) ? 0 : AllBuildings.GetResourceProductionSpeed(type, level);
	}
		
	/// <summary>
	/// Returns an empty PriceData, meaning free, when a token or reward applies. The checks run in
	/// order: an upgrade token for levels above 1, a free-building token for level 1 or below, then
	/// a free reward building. Otherwise the stats-table price is returned. Example: level 2 with
	/// an upgrade token is free even if no free-building token exists.
	/// </summary>
	public PriceData GetPriceForLevel(eBuildingType type, int level)
	{
		type = GetCorrectBuildingType (type);
		if ( level > 1 && OffersManager.Instance.HasBuildingUpgradeToken(type))
		{
			return new PriceData();
		}
		if (level <= 1 && OffersManager.Instance.HasFreeBuildingToken(type))
		{
			return new PriceData();
		}
		if (DeltaDNA.Singleton<GameManager>.Instance.IsRewardBuildingFree(type))
		{
			return new PriceData();
		}
		return (AllBuildings == null) ? new PriceData() : AllBuildings.GetPriceForLevel(type, level);
	}
	
	public void GetBuildingsByShopCategory(ref List<BuildingBaseData> result, eBuildingShopCategory cat)
	{
		if (AllBuildings != null) AllBuildings.GetBuildingsByShopCategory(ref result, cat);
	}

	public void GetFactionBuildingsByShopCategory(ref List<BuildingBaseData> result, eBuildingShopCategory category, Faction faction)
	{
		if (AllBuildings != null) AllBuildings.GetFactionBuildingsByShopCategory(ref result, category, faction);
	}

	public List<BuildingBaseData> GetAllBuildings()
	{
		return (AllBuildings == null) ? null : AllBuildings.GetBuildings(); 
	}
	
	public BuildingBaseData GetBuildingDataByType(eBuildingType type)
	{
		return (AllBuildings == null) ? null : AllBuildings.GetBuildingByType(type);
	}

	/// <summary>
	/// Adds buffValue for each record whose current level carries a POP_CAP buff. It returns the
	/// raw sum, not a multiplier.
	/// </summary>
	public float GetPopulationCapacityBonus()
	{
		float popCapBonus = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level!=null && level.buffType == BuffTypes.POP_CAP)
			{
				popCapBonus += level.buffValue;
			}
		}
		return popCapBonus;
	}

	/// <summary>
	/// Returns a multiplier of 1 plus the matching damage buffs. Example: two buildings each with a
	/// 0.1 SCALLYWAG_DAMAGE buff give 1.2 for scallywags, while other units get 1.
	/// </summary>
	public float GetUnitDamageBonus(UnitTypes unitType)
	{
		float bonusDamage = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level == null) continue;
			
			if (level.buffType == BuffTypes.SCALLYWAG_DAMAGE && unitType == UnitTypes.SCALLYWAG)
			{
				bonusDamage += level.buffValue;
				continue;
			}
			if (level.buffType == BuffTypes.SCOUNDREL_DAMAGE && unitType == UnitTypes.SCOUNDRELL)
			{
				bonusDamage += level.buffValue;
				continue;
			}
			if (level.buffType == BuffTypes.CANNONEER_DAMAGE && unitType == UnitTypes.CRAZY_CANNONEER)
			{
				bonusDamage += level.buffValue;
				continue;
			}
		}
		return 1 + bonusDamage;
	}
	
	/// <summary>
	/// Only CLUBBER_HITPOINTS buffs count, and only for clubbers; other units get 1.
	/// </summary>
	public float GetUnitHitpointBonus(UnitTypes unitType)
	{
		float bonusHitpoints = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level != null && level.buffType == BuffTypes.CLUBBER_HITPOINTS && unitType == UnitTypes.CLUBBER)
			{
				bonusHitpoints += level.buffValue;
			}
		}
		return 1 + bonusHitpoints;
	}
	
	/// <summary>
	/// Raw sum of UNIT_SPEED buffs; unlike the multiplier-style bonuses, 1 is not added.
	/// </summary>
	public float GetMovementSpeedBonus()
	{
		float bonusSpeed = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level != null && level.buffType == BuffTypes.UNIT_SPEED)
			{
				bonusSpeed += level.buffValue;
			}
		}
		return bonusSpeed;
	}

	/// <summary>
	/// Multiplier form: LEADER_XP buffs of 0.25 and 0.25 give 1.5.
	/// </summary>
	public float GetLeaderXpBonus()
	{
		float bonusSpeed = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level != null && level.buffType == BuffTypes.LEADER_XP)
			{
				bonusSpeed += level.buffValue;
			}
		}
		return 1 + bonusSpeed;
	}
	
	/// <summary>
	/// Same multiplier form for GOLD_STORAGE buffs; with none it returns 1.
	/// </summary>
	public float GetGoldStorageBonus()
	{
		float bonusSpeed = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level != null && level.buffType == BuffTypes.GOLD_STORAGE)
			{
				bonusSpeed += level.buffValue;
			}
		}
		return 1 + bonusSpeed;
	}
	
	/// <summary>
	/// Same multiplier form for RUM_STORAGE buffs.
	/// </summary>
	public float GetRumStorageBonus()
	{
		float bonusSpeed = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level);
			if (level != null && level.buffType == BuffTypes.RUM_STORAGE)
			{
				bonusSpeed += level.buffValue;
			}
		}
		return 1 + bonusSpeed;
	}

	/// <summary>
	/// Joins the player's records with hire-capable building stats on type and current level, and
	/// takes the level's resourceProductionspeed.
	/// </summary>
	public float GetPlayerBuildingUnitHireTime(UnitTypes unit)
	{
        var speeds = from building in dataList
                     from data in AllBuildings.GetBuildingsWithUnitsForHire()
                     where building.Type == data.BuildingType
                     from buildinglevel in data.GetLevels()
                     where buildinglevel.level == building.Level
                     select buildinglevel.resourceProductionspeed;
        // Starts at 1, so no matching building yields 1. With several matches, the loop keeps the
        // last one.
        float hireTime = 1f;
        foreach (var item in speeds)
        {
            hireTime = item;
        }
		return hireTime;

	}
	
	/// <summary>
	/// Sums populationcap for each record's level. The stored type is used without faction
	/// correction, and a record with no level data adds nothing.
	/// </summary>
	public int GetPopulationCap()
	{
		int sum = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			BuildingLevel level = AllBuildings.GetBuildingLevelData(data.Type, data.Level);
			if (level == null)
				continue;
			sum += level.populationcap;
		}
		return sum;
	}
	
	/// <summary>
	/// Total of unit queue lengths across all records.
	/// </summary>
	public int GetBuildingQueuePopulation ()
	{
		int sum = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			sum += data.GetUnitQueueCount();
		}
		return sum;
	}

	/// <summary>
	/// How many units of the given card wait in all queues together.
	/// </summary>
	public int GetUnitCountInQueues(eCardName card)
	{
		int sum = 0;
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			sum += data.GetNumUnitsInQueue(card);
		}
		
		return sum;
	}
	
	public BuildingData GetPlayerTavern()
	{
		return GetPlayerBuildingOfType(eBuildingType.TAVERN);
	}
	
	public BuildingData GetPlayerCarpenter()
	{
		return GetPlayerBuildingOfType(eBuildingType.CARPENTER);
	}
		
	/// <summary>
	/// Each Is* helper accepts both the human and the alien member of one building kind.
	/// </summary>
	public static bool IsCarpenter(eBuildingType type)
    {
        return type == eBuildingType.CARPENTER || type == eBuildingType.CARPENTER_ALIEN;
    }

	public static bool IsDistillery (eBuildingType type)
	{
		return type == eBuildingType.DISTILLERY || type == eBuildingType.DISTILLERY_ALIEN;
	}

	public static bool IsGoldStorage(eBuildingType type)
	{
		return type == eBuildingType.GOLD_STORAGE || type == eBuildingType.GOLD_STORAGE_ALIEN;
	}

	public static bool IsRumStorage (eBuildingType type)
	{
		return type == eBuildingType.RUM_STORAGE || type == eBuildingType.RUM_STORAGE_ALIEN;
    }

    public static bool IsLeadersLounge(eBuildingType type)
    {
        return type == eBuildingType.LEADERS_LOUNGE || type == eBuildingType.LEADERS_LOUNGE_ALIEN;
    }

    public static bool IsMadAlchemist(eBuildingType type)
    {
        return type == eBuildingType.MAD_ALCHEMIST || type == eBuildingType.MAD_ALCHEMIST_ALIEN;
    }

    public static bool IsOutpost (eBuildingType type)
	{
		return type == eBuildingType.OUTPOST || type == eBuildingType.OUTPOST_ALIEN;
	}

	public static bool IsRaidCamp (eBuildingType type)
	{
		return type == eBuildingType.RAID_CAMP || type == eBuildingType.RAID_CAMP_ALIEN;
	}

	public static bool IsTavern (eBuildingType type)
	{
		return type == eBuildingType.TAVERN || type == eBuildingType.TAVERN_ALIEN;
	}

	public static bool IsBarracks (eBuildingType type)
	{
		return type == eBuildingType.BASIC_BARRACKS || type == eBuildingType.BASIC_BARRACKS_ALIEN;
	}

    public static bool IsShootingRange(eBuildingType type)
    {
        return type == eBuildingType.SHOOTING_RANGE || type == eBuildingType.SHOOTING_RANGE_ALIEN;
    }

    public static bool IsBlacksmith (eBuildingType type)
	{
		return type == eBuildingType.BLACKSMITH || type == eBuildingType.BLACKSMITH_ALIEN;
	}

	public static bool IsMansion (eBuildingType type)
	{
		return type == eBuildingType.MANSION || type == eBuildingType.MANSION_ALIEN;
	}

	public static bool IsBuffShop (eBuildingType type)
	{
		return type == eBuildingType.BUFF_SHOP || type == eBuildingType.BUFF_SHOP_ALIEN;
	}

	public static bool IsAntiAirTower (eBuildingType type)
	{
		return type == eBuildingType.ANTI_AIR_TOWER || type == eBuildingType.ANTI_AIR_TOWER_ALIEN;
	}

	public static bool IsBombOClock (eBuildingType type)
	{
		return type == eBuildingType.BOMB_O_CLOCK || type == eBuildingType.BOMB_O_CLOCK_ALIEN;
    }

	public static bool IsCannonTower (eBuildingType type)
	{
		return type == eBuildingType.CANNON_TOWER || type == eBuildingType.CANNON_TOWER_ALIEN;
	}

	public static bool IsRocketLauncher (eBuildingType type)
	{
		return type == eBuildingType.ROCKET_LAUNCHER || type == eBuildingType.ROCKET_LAUNCHER_ALIEN;
	}

	public static bool IsMine (eBuildingType type)
	{
		return type == eBuildingType.MINE || type == eBuildingType.MINE_ALIEN;
	}

	public static bool IsPirateTrap (eBuildingType type)
	{
		return type == eBuildingType.PIRATE_TRAP || type == eBuildingType.PIRATE_TRAP_ALIEN;
	}

	public static bool IsRifleTower (eBuildingType type)
	{
		return type == eBuildingType.RIFLE_TOWER || type == eBuildingType.RIFLE_TOWER_ALIEN;
	}

	public static bool IsShieldGenerator (eBuildingType type)
	{
		return type == eBuildingType.SHIELD_GENERATOR || type == eBuildingType.SHIELD_GENERATOR_ALIEN;
	}
	
	public static bool IsVooDooTower (eBuildingType type)
	{
		return type == eBuildingType.VOODOO_TOWER || type == eBuildingType.VOODOO_TOWER_ALIEN;
	}

	/// <summary>
	/// Corners count as walls, so wall caps and counts include them.
	/// </summary>
	public static bool IsWall (eBuildingType type)
	{
		return type == eBuildingType.WALL || type == eBuildingType.WALL_ALIEN || type == eBuildingType.WALL_CORNER || type == eBuildingType.WALL_CORNER_ALIEN;
	}

	/// <summary>
	/// Narrower test: corners only, used where corners are handled apart from straight walls.
	/// </summary>
	public static bool IsWallCorner (eBuildingType type)
	{
		return type == eBuildingType.WALL_CORNER || type == eBuildingType.WALL_CORNER_ALIEN;
	}

	/// <summary>
	/// Maps a type to the local player's faction. Example: MANSION becomes MANSION_ALIEN for an
	/// alien player, and MANSION_ALIEN becomes MANSION for a human one. A type already of the
	/// player's faction is returned unchanged.
	/// </summary>
	public static eBuildingType GetCorrectBuildingType(eBuildingType type)
	{
		if (GameManager.Instance.Faction == Faction.ALIENS)
		{
			if (IsAlienBuilding(type))
				return type;
			return GetAlienVersion(type);
		}
		if (IsAlienBuilding(type))
			return GetHumanVersion(type);
		return type;
	}

	/// <summary>
	/// Opposite mapping, to the other faction's member. Example for a human player: CANNON_TOWER
	/// becomes CANNON_TOWER_ALIEN and CANNON_TOWER_ALIEN stays as it is.
	/// </summary>
	public static eBuildingType GetEnemyBuildingType(eBuildingType type)
	{
		if (GameManager.Instance.Faction == Faction.ALIENS)
		{
			if (IsAlienBuilding(type))
				return GetHumanVersion(type);
			return type;
		}
		if (IsAlienBuilding(type))
			return type;
		return GetAlienVersion(type);
	}

	/// <summary>
	/// Appends _ALIEN to the enum name and parses the result back, so TAVERN becomes TAVERN_ALIEN.
	/// </summary>
	private static eBuildingType GetAlienVersion(eBuildingType type)
	{
		string alienName = type.ToString();
		alienName += "_ALIEN";
		ToolKit.TryParseEnum<eBuildingType>(ref type, alienName);
		return type;
	}

	/// <summary>
	/// Removes _ALIEN from the enum name and parses the result back, so WALL_CORNER_ALIEN becomes
	/// WALL_CORNER.
	/// </summary>
	public static eBuildingType GetHumanVersion(eBuildingType type)
	{
		string humanName = type.ToString();
		humanName = humanName.Replace("_ALIEN", string.Empty);
		ToolKit.TryParseEnum<eBuildingType>(ref type, humanName);
		return type;
	}

	/// <summary>
	/// An explicit list rather than a name check. An alien member missing from it would be treated
	/// as human by GetCorrectBuildingType and GetEnemyBuildingType, and would gain a second suffix
	/// when converted.
	/// </summary>
	private static bool IsAlienBuilding(eBuildingType type)
	{
		switch (type)
		{
		case eBuildingType.MANSION_ALIEN:
		case eBuildingType.DISTILLERY_ALIEN:
		case eBuildingType.RUM_STORAGE_ALIEN:
		case eBuildingType.RAID_CAMP_ALIEN:
		case eBuildingType.GOLD_STORAGE_ALIEN:
		case eBuildingType.TAVERN_ALIEN:
		case eBuildingType.OUTPOST_ALIEN:
		case eBuildingType.CARPENTER_ALIEN:
		case eBuildingType.LEADERS_LOUNGE_ALIEN:
		case eBuildingType.BUFF_SHOP_ALIEN:
		case eBuildingType.MAD_ALCHEMIST_ALIEN:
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
		case eBuildingType.BASIC_BARRACKS_ALIEN:
		case eBuildingType.SHOOTING_RANGE_ALIEN:
		case eBuildingType.BLACKSMITH_ALIEN:
		case eBuildingType.LIGHTHOUSE_ALIEN:
		case eBuildingType.SHIELD_GENERATOR_ALIEN:
		case eBuildingType.ROCKET_LAUNCHER_ALIEN:
			return true;
		default:
			return false;
		}
	}

    /// <summary>
    /// Corrects the faction first; the shop-category and class lookups below use the type as
    /// passed.
    /// </summary>
    public eBuildingCategory GetBuildingCategoryFor(eBuildingType type)
    {
        type = GetCorrectBuildingType(type);
        return (AllBuildings == null) ? eBuildingCategory.NONE : AllBuildings.GetBuildingCategoryFor(type);
    }

    public eBuildingShopCategory GetBuildingShopCategoryFor(eBuildingType type)
    {
        return (AllBuildings == null) ? eBuildingShopCategory.NONE : AllBuildings.GetBuildingShopCategoryFor(type);
    }

    public eBuildingClass GetBuildingClassFor(eBuildingType type)
    {
        return (AllBuildings == null) ? eBuildingClass.NONE : AllBuildings.GetBuildingClassFor(type);
    }

    public bool IsBuildingCurrentEventBuilding(eBuildingType type)
    {
        return AllBuildings == null ? false : AllBuildings.IsBuildingCurrentEventBuilding(type);
    }

    /// <summary>
    /// Stuns enemy buildings only. With useMaxRange, distance is measured on the ground plane with
    /// both heights set to zero. Example: a source at (0, 5, 0) and a building at (3, 0, 4) are 5
    /// apart, inside the default 15.
    /// </summary>
    public void Stun(float fTime, Vector3 vSource = default(Vector3), float maxRange = 15f, bool useMaxRange = false)
	{
		foreach (Building b in Building.AllInstances)
		{
			if (b.enemyBuilding == true)
			{
				if(useMaxRange)
				{
					// vSource is a value copy, so zeroing its height here does not affect the
					// caller; it stays zero for the rest of the loop.
					vSource.y = 0f;
					Vector3 posB = b.transform.position;
					posB.y = 0f;
					if(Vector3.Distance(vSource, posB) <= maxRange)
					{
						b.Stun(fTime, vSource);
					}
				}
				else
				{
					b.Stun(fTime, vSource);
				}
			}
		}
	}

	/// <summary>
	/// Builds an icon name from the type. Example: RIFLE_TOWER and its alien member map to
	/// "archer_tower_icon", and CANNON_TOWER_ALIEN maps to "cannon_tower_alien_icon".
	/// </summary>
	public string GetSprite(eBuildingType buildingType)
	{
		string name = string.Empty;
		switch (buildingType) {
		case eBuildingType.RIFLE_TOWER:
		case eBuildingType.RIFLE_TOWER_ALIEN:
			name = "archer_tower";
			break;
		default:
			name = buildingType.ToString().ToLower();
			break;
		}
		name += "_icon";
		return name;
	}

	/// <summary>
	/// Appends notices to upgradeItems only when the upgraded building is a mansion. For each other
	/// building of the player's faction, it compares how many copies the new mansion level allows
	/// with the most allowed below it, and adds a "+difference name" item when the number grows.
	/// </summary>
	public void GetUnlocks(ref List<UpgradeNoticeItem> upgradeItems, eBuildingType building, int level)
	{
		if (IsMansion (building)) 
		{
			List<BuildingBaseData> buildings = Instance.GetAllBuildings ();
			for (int i = 0; i < buildings.Count; i++) {
				BuildingBaseData bbd = buildings [i];

				// Skips other factions' buildings, the mansion itself, shop categories other than
				// attack, production and defense, and the four decoy towers.
				if (bbd.BuildingFaction != DeltaDNA.Singleton<GameManager>.Instance.Faction)
					continue;

				if (IsMansion (bbd.BuildingType))
					continue;

				if (bbd.BuildingShopCategory != eBuildingShopCategory.ATTACK &&
				   bbd.BuildingShopCategory != eBuildingShopCategory.PRODUCTION &&
				   bbd.BuildingShopCategory != eBuildingShopCategory.DEFENSE)
					continue;

				if (bbd.BuildingType == eBuildingType.DECOY_ANTI_AIR_TOWER)
					continue;

				if (bbd.BuildingType == eBuildingType.DECOY_ARCHER_TOWER)
					continue;

				if (bbd.BuildingType == eBuildingType.DECOY_CANNON_TOWER)
					continue;

				if (bbd.BuildingType == eBuildingType.DECOY_VOODOO_TOWER)
					continue;

				int oldAmount = 0;
				int newAmount = 0;
				List<BuildingLevel> levels = bbd.GetLevels ();
				for (int j = 0; j < levels.Count; j++) {
					BuildingLevel bl = levels [j];
					if (bl == null)
						continue;
					// Only level-0 entries are read, because their requirements govern how many
					// new copies can be built.
					if (bl.level > 0)
						continue;

					List<BuildingRequirement> reqs = bl.GetRequirements ();

					for (int k = 0; k < reqs.Count; k++) {
						BuildingRequirement br = reqs [k];

						if (br == null)
							continue;

						// newAmount is the highest RequirementValue2 among mansion requirements
						// whose mansion level equals the new level.
						if (IsMansion (building))
						{
							if (br.RequirementType == eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL || br.RequirementType == eBuildingRequirementType.MANSION_LEVEL) {
	 							if(br.RequirementValue == level)
	 							{
 									if(br.RequirementValue2 > newAmount)
 										newAmount = br.RequirementValue2;
	 							}
							}
						}

						// oldAmount is the highest RequirementValue2 among per-mansion-level caps
						// set below the new level. Example: caps of 2 at level 2 and 4 at level 3
						// give old 2 and new 4 when upgrading to 3.
						if (IsMansion (building) && br.RequirementType == eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL) {
							if(br.RequirementValue < level)
							{
								if(br.RequirementValue2 > oldAmount)
									oldAmount = br.RequirementValue2;
							}
						}
					}
				}

				// With old 2 and new 4, the item text reads "+2" followed by the localized
				// building name.
				if (newAmount > oldAmount) {
					UIAtlas atlas;
					if (DeltaDNA.Singleton<GameManager>.Instance != null && DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
						atlas = QualitySetter.Instance.BuildingsReferenceAtlas_alien;
					else
						atlas = QualitySetter.Instance.BuildingsReferenceAtlas;

					// "_alien" is removed so both factions share icon names, and the atlas chosen
					// above supplies the faction art.
					UpgradeNoticeItem unt = new UpgradeNoticeItem()
					{
						imageSprite = GetSprite(bbd.BuildingType).Replace ("_alien", string.Empty),
						isLevelUp = false,
						imageAtlas = atlas,
						text = "+" + (newAmount - oldAmount) + " " + Language.Get (BuildingLocalization.GetBuildingName (bbd.BuildingType, true), "Buildings")
					};
					upgradeItems.Add(unt);
				}
			}
		}
	}

	/// <summary>
	/// Adds one item per powerup unlocked at this mad alchemist level. Powerups already unlocked at
	/// the level below are labelled as upgrades instead.
	/// </summary>
	private void CheckForMadAlchemistUnlocks(int level, ref List<UpgradeNoticeItem> upgradeItems)
	{
		List<PowerupType> currentPowerups = UnitManager.Instance.GetUnlockedPowerups(level);
		List<PowerupType> prevPowerups = UnitManager.Instance.GetPreviouslyUnlockedPowerups(level - 1);
		// Duplicates are removed, so a powerup listed twice gets a single item.
		currentPowerups = currentPowerups.Distinct().ToList();
		prevPowerups = prevPowerups.Distinct().ToList();
		if (currentPowerups.Count > 0)
		{
			foreach (PowerupType p in currentPowerups)
			{
				UpgradeNoticeItem unt = new UpgradeNoticeItem()
				{
					imageSprite = UnitManager.Instance.GetConsumableSprite(p),
					isLevelUp = false,
					imageAtlas = QualitySetter.Instance.MainGUIReferenceAtlas,
				};
				if (prevPowerups.Contains(p))
				{
					unt.text = "+" + Language.Get("UI_UPGRADE", "Text");
				}

				upgradeItems.Add(unt);
			}
		}
	}

	/// <summary>
	/// Two passes over all units. The first finds units the player has not unlocked whose level-1
	/// stats become reachable at exactly this blacksmith level; the second marks other units with
	/// an upgrade whose blacksmith requirement equals this level. newNames stops a unit from
	/// getting both items.
	/// </summary>
	private void CheckForBlacksmithUnlocks(int level, ref List<UpgradeNoticeItem> upgradeItems)
	{
		List<UnitTypes> newNames = new List<UnitTypes>();

		for (int i = 0; i < UnitManager.Units.Length; i++) {
			UnitTypes ut = UnitManager.Units[i];
			if (newNames.Contains (ut))
				continue;

			int uLevel = UnitManager.Instance.GetUnitLevel (ut);
			if (uLevel > 0)
				continue;

			UnitLevelStat uls = UnitManager.Instance.GetUnitLevelStats(ut, 1);

			if (uls == null) {	
				continue;
			}

			// Units whose level-1 stats were already reachable one blacksmith level lower are
			// skipped, so only those this level newly unlocks remain.
			if (uls.MeetsRequirements(eBuildingType.BLACKSMITH, level - 1))
                continue;

			if (!uls.MeetsRequirements(eBuildingType.BLACKSMITH, level))
				continue;

			newNames.Add (ut);

			string sSkin = string.Empty;
			switch (ut) {
			case UnitTypes.SCOUNDRELL:
				sSkin = "tavern_unit_scoundrel";
				break;
			case UnitTypes.CRAZY_CANNONEER:
				sSkin = "tavern_unit_cannoneer";
				break;
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				sSkin = "tavern_unit_jack_barrel";
				break;
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				sSkin = "tavern_unit_walker_de_planc";
				break;
            case UnitTypes.CATAPULT_UNIT:
                sSkin = "tavern_unit_catapult";
                break;
            case UnitTypes.CANNON_UNIT:
                sSkin = "tavern_unit_cannon";
                break;
            case UnitTypes.CALICO_KONG:
                sSkin = "tavern_unit_kong";
                break;
            default:
				sSkin = "tavern_unit_" + ut.ToString ().ToLower ();
				break;
			}

			UpgradeNoticeItem unt = new UpgradeNoticeItem()
			{
				imageSprite = sSkin,
				isLevelUp = false,
				imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas,
				text = Language.Get("INFO_WINDOW_UNLOCKS", "Buildings")
			};
			
			upgradeItems.Add(unt);
		}

		// Second pass: upgrade notices for units not listed as new above.
		for (int i = 0; i < UnitManager.Units.Length; i++) {
			UnitTypes ut = UnitManager.Units[i];
			if (newNames.Contains (ut))
				continue;

			UnitStat us = UnitManager.Instance.GetUnitStats (ut);
			// Runs of unit levels with the same blacksmith requirement are skipped. The unit is
			// listed when any distinct requirement equals this level.
			int lastlevel = -1;
			bool foundlevel = false;
			for (int j = 0; j < us.levels.Count; j++) {
				UnitLevelStat uls = us.levels [j];

                int thislevel = uls.GetBuildingRequirementLevel(eBuildingType.BLACKSMITH);
				if (thislevel == lastlevel)
					continue;
				lastlevel = thislevel;
				if (thislevel == level) {
					foundlevel = true;
					break;
				}
			}
			if (!foundlevel)
				continue;

			string sSkin = string.Empty;
			switch (ut) {
			case UnitTypes.SCOUNDRELL:
				sSkin = "tavern_unit_scoundrel";
				break;
			case UnitTypes.CRAZY_CANNONEER:
				sSkin = "tavern_unit_cannoneer";
				break;
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				sSkin = "tavern_unit_jack_barrel";
				break;
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				sSkin = "tavern_unit_walker_de_planc";
				break;
			case UnitTypes.CATAPULT_UNIT:
				sSkin = "tavern_unit_catapult";
				break;
			case UnitTypes.CANNON_UNIT:
				sSkin = "tavern_unit_cannon";
				break;
			case UnitTypes.CALICO_KONG:
				sSkin = "tavern_unit_kong";
				break;
			default:
				sSkin = "tavern_unit_" + ut.ToString ().ToLower ();
				break;
			}

			UpgradeNoticeItem unt = new UpgradeNoticeItem()
			{
				imageSprite = sSkin,
				isLevelUp = false,
				imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas,
				text = Language.Get("INFO_WINDOW_UPGRADES", "Buildings")
			};
			
			upgradeItems.Add(unt);
		}
	}

	private void CheckForRaidCampUnlocks(int level, ref List<UpgradeNoticeItem> upgradeItems)
	{
        
	}

	/// <summary>
	/// Lists the units whose minimum level in this building equals the new level, so each unit
	/// appears only at the upgrade that unlocks it.
	/// </summary>
	private void CheckForBarracksUnlocks(eBuildingType building, int level, ref List<UpgradeNoticeItem> upgradeItems)
	{
        List<UnitTypes> hireableUnits = Instance.GetHirableUnitsForBuilding(building).ToList();
        List<UnitTypes> unitsToShow = new List<UnitTypes>();
        foreach(UnitTypes unit in hireableUnits)
        {
            if (Instance.GetMinimumLevelFor(building, unit) == level)
                unitsToShow.Add(unit);
        }

        for (int i = 0; i < unitsToShow.Count; ++i)
		{
			UnitTypes type = unitsToShow[i];

			string tavernunitsprite = UnitManager.Instance.GetTavernUnitSprite (type);

			UpgradeNoticeItem unt = new UpgradeNoticeItem()
			{
				imageSprite = tavernunitsprite,
				isLevelUp = false,
				imageAtlas = QualitySetter.Instance.UnitsReferenceAtlas,
                text = UnitTypeToString.ForCurrentFaction(type)
			};
			
			upgradeItems.Add(unt);
		}
	}

	/// <summary>
	/// Adds a "+N" defense points item when the maximum grows. Example: 30 points at level 4 and 45
	/// at level 5 give "+15". Nothing is added when either level has no stats.
	/// </summary>
	private void CheckForMansionUnlocks(int level, ref List<UpgradeNoticeItem> upgradeItems)
	{

		BuildingLevel oldBuildingLevel = Instance.GetBuildingLevelDataFor (eBuildingType.MANSION, level - 1);
		BuildingLevel newBuildingLevel = Instance.GetBuildingLevelDataFor (eBuildingType.MANSION, level);

		if (oldBuildingLevel != null &&
		    newBuildingLevel != null) {
			int maxDefensePointsDifference = newBuildingLevel.MaximumDefensePoints - oldBuildingLevel.MaximumDefensePoints;
			if (maxDefensePointsDifference > 0) {
				UpgradeNoticeItem unt = new UpgradeNoticeItem () {
					imageSprite = "defense_points_icon",
					isLevelUp = false,
					imageAtlas = QualitySetter.Instance.MainGUIReferenceAtlas,
					text = "+" + maxDefensePointsDifference
				};
				
				upgradeItems.Add (unt);
			}
		}
	}

	/// <summary>
	/// Scans every enum value for level-0 requirements tied to this mansion level. A MANSION_LEVEL
	/// match lists the building name, and a per-mansion-level cap lists "+1". The human atlas is
	/// used for every item.
	/// </summary>
	public List<UpgradeNoticeItem> GetMansionUnlocks (int level)
	{
		List<UpgradeNoticeItem> list = new List<UpgradeNoticeItem>();

		foreach (eBuildingType type in Enum.GetValues(typeof(eBuildingType)))
		{
			List<BuildingRequirement> requirements = AllBuildings.GetBuildingRequirements(type, 0);
			if (requirements == null) continue;

            foreach (BuildingRequirement requirement in requirements)
			{
				if ( requirement.RequirementType == eBuildingRequirementType.MANSION_LEVEL
						|| requirement.RequirementType == eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL)
				{
					if ( requirement.RequirementValue == level )
					{
						UpgradeNoticeItem item = new UpgradeNoticeItem();
						if (requirement.RequirementType == eBuildingRequirementType.MANSION_LEVEL)
							item.text = Language.Get(type.ToString(), "Buildings");
						else
							item.text = "+1";
						item.imageSprite = (type.ToString() + "_icon").ToLower();
						item.imageAtlas = QualitySetter.Instance.BuildingsReferenceAtlas;
						list.Add(item);
					}
				}
			}
		}

		return list;
	}

    internal float GetDamageMultiplierAgainst(eBuildingType buildingType, UnitTypes unitType)
    {
        return (AllBuildings == null) ? 0 : AllBuildings.GetDamageMultiplierAgainst(buildingType, unitType);
    }

    /// <summary>
    /// Removes a building: takes it out of move mode, drops its record, frees its grid area when it
    /// is placed, asks the server to delete it and removes the object. With refund, half the
    /// current-level price is returned through Refund. A building without data is only removed
    /// locally.
    /// </summary>
    public void DestroyBuilding(Building building, bool refund)
    {
        InvalidateConstructionCount();

        // Runs before the data check, so the building leaves move mode even when it has no record.
        RemoveFromMovedBuilding(building);

        if (building == null)
            return;

        // With no record there is nothing to delete on the server. Merged buildings are parked at
        // -10000 on every axis instead of being destroyed.
        if (building.Data == null)
		{
            if (!building.merged)
            {
                Destroy(building.cachedGameObject);
            }
            else
            {
                building.cachedTransform.position = Vector3.one * -10000;
            }

            Debug.Log("The building you are trying to remove hasn't got data yet");
			return;
		}
		// The price is read before the record is removed. Since RemoveFromMovedBuilding already
		// ran, the moving check below passes, and any placed building has its grid area freed.
		PriceData price = GetPriceForLevel(building.buildingType, building.Level);

        //Remove building from local list
		dataList.Remove(building.Data);

        //Free blocker space
        if (BlockerManager.Instance != null && !IsBuildingBeingMoved(building) && building.Placed)
            BlockerManager.Instance.MarkBuildingAreaAsFree(building);

        //Delete the building from the server
        if (building.Data.Type == eBuildingType.GIFT_BARREL)
        {
            // Gift barrels and special gifts have their own removal endpoints; every other type
            // goes through BuildingRemoveRequest keyed by the player id.
            NetworkManager.Instance.SecureRequest(new UrlRequest("/removegiftbarrel",
                                                         new Hashtable
            {
                { "id", building.Data.Id }
            }, null));
        }
        else if (building.Data.Type == eBuildingType.SPECIAL_GIFT)
        {
            NetworkManager.Instance.SecureRequest(new UrlRequest("/removespecialgift",
                                                         new Hashtable
            {
                { "id", building.Data.Id }
            }, null));
        }
        else
        {
            NetworkManager.Instance.SecureRequest(new BuildingRemoveRequest(DeltaDNA.Singleton<GameManager>.Instance.PlayerId,
                                                                     new Hashtable
            {
                { "id", building.Data.Id }
            }));
        }

        // A merged building is parked at -10000 on every axis and deactivated rather than
        // destroyed.
        if (building.merged)
        {
            building.cachedTransform.position = Vector3.one * -10000;
			building.gameObject.SetActive (false);
        }
        else
        {
            Destroy(building.cachedGameObject);
        }
		// Refund pays back half the gold and rum of the price read earlier.
		if (refund) {
			Refund (price);
		}
    }

	/// <summary>
	/// Returns the text explaining why a new copy of the type cannot be built, or an empty string
	/// when nothing blocks it or the type has no stats. Requirements are checked in list order and
	/// the first failure wins. The type is used as passed, without faction correction.
	/// </summary>
	public string GetDisabledReason(eBuildingType type)
	{
		Debug.Log("Getting disabled reason for " + type.ToString());

		// The tutorial gate is checked before any stats are looked up.
		if (!TutorialsManager.Instance.IsConstructionAllowed (type, 0))
		{
			return Language.Get ("BUILDING_NOT_AVAILABLE", "Sheet1");
		}

		BuildingBaseData baseData = AllBuildings.GetBuildingByType(type);
		if (baseData == null) return string.Empty;

		List<BuildingRequirement> requirements = AllBuildings.GetBuildingRequirements(type, 0);
		if (requirements != null)
		{
			foreach (BuildingRequirement requirement in requirements)
			{
				switch (requirement.RequirementType)
				{
				case eBuildingRequirementType.MAX_AMOUNT:
					// Counts only records of exactly this type; walls are not merged here.
					int amount = dataList.Count (data => data.Type == type);
					if (amount >= requirement.RequirementValue)
					{
						return Language.Get ("BUILDING_ALREADY_BUILD", "Sheet1");
					}
					break;
				// The wording follows the player's faction.
				case eBuildingRequirementType.MANSION_LEVEL:
					int mansionLevel = GetMansionLevel ();
					if (mansionLevel < requirement.RequirementValue)
					{
						if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
						{
							return Language.Get("MANSION_LEVEL_NOT_MET_CATEGORY_ALIEN", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
						}
						else
						{
							return Language.Get("MANSION_LEVEL_NOT_MET_CATEGORY_HUMAN", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
						}
					}

				break;
				case eBuildingRequirementType.PLAYER_LEVEL:
					if (DeltaDNA.Singleton<GameManager>.Instance.XPLevel < requirement.RequirementValue)
					{
						return Language.Get("PLAYER_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
				break;
				// Walls count together. Reaching the cap for the highest mansion level means no
				// mansion upgrade will help. Otherwise, reaching the current cap reports the
				// mansion level that allows more. Example: 5 towers, a cap of 5 now and 8 at the
				// top level report AtWhatMansionLevelCanIBuildMoreThan(type, 5).
				case eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL:
						int amountMandys = 0;
						for (int i = 0; i < dataList.Count; ++i) {
							BuildingData data = dataList [i];
							if (data != null) {
								if (IsWall (type) && IsWall (data.Type)) {
									amountMandys++;
								} else if (data.Type == type) {
									amountMandys++;
								}
							}
						}
						int mansionLevel2 = GetMansionLevel ();
						int maxAmount = AllBuildings.GetBuildingMaxAmountByMansionLevel (type, mansionLevel2);
						int maxAmountMansion = AllBuildings.GetBuildingMaxLevel (eBuildingType.MANSION);
						int maxAmountMansions = AllBuildings.GetBuildingMaxAmountByMansionLevel (type, maxAmountMansion);
						if (amountMandys >= maxAmountMansions) {
							return Language.Get ("MAX_AMOUNT_REACHED", "Sheet1");
						}

						if (amountMandys >= maxAmount) {
							int atMansionLevel = AllBuildings.AtWhatMansionLevelCanIBuildMoreThan (type, amountMandys);

							if (DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS) {
								return Language.Get ("BUILDING_MORE_AT_MANSION_ALIEN", "Sheet1").Replace ("{X}", atMansionLevel.ToString ());
							} else {
								return Language.Get ("BUILDING_MORE_AT_MANSION_HUMAN", "Sheet1").Replace ("{X}", atMansionLevel.ToString ());
							}
						}
					break;
				case eBuildingRequirementType.BARRACKS_LEVEL:
					// Only records stored as the human BASIC_BARRACKS member are compared, and one
					// at the required level is enough.
					IEnumerable<BuildingData> barracks = dataList.Where(data => data.Type == eBuildingType.BASIC_BARRACKS);

					bool foundBarracksLevel = false;

					foreach (BuildingData d in barracks)
					{//only needs one barracks to meet required level, so check all barracks
						if (d.Level >= requirement.RequirementValue)
						{
							foundBarracksLevel = true;
						}
					}

					if (! foundBarracksLevel)
					{
						return Language.Get ("BARRACKS_LEVEL_NOT_MET", "Sheet1").Replace("{X}", requirement.RequirementValue.ToString());
					}
				break;
				case eBuildingRequirementType.IMPOSSIBLE:
					return Language.Get("MAX_BUILDING_LEVEL_REACHED", "Sheet1");
				}
			}
		}

        // Checked after all requirements, so requirement reasons come first.
        if (!DeltaDNA.Singleton<GameManager>.Instance.IsRewardBuildingUnlocked(type))
        {
            return Language.Get("NOT_AVAILABLE", "CardGame");
        }

        return string.Empty;
	}

	/// <summary>
	/// Number counterpart of GetDisabledReason. It returns 101 when the fixed maximum is built, 100
	/// when the top-mansion cap is reached and 102 for IMPOSSIBLE. When a mansion level or barracks
	/// level blocks, it returns that required level, or the mansion level that allows more copies.
	/// Otherwise it returns -1, including for tutorial and player-level blocks.
	/// </summary>
	public int GetDisablePriority(eBuildingType type)
	{
		if (!TutorialsManager.Instance.IsConstructionAllowed (type, 0))
		{
			return -1;
		}
		
		BuildingBaseData baseData = AllBuildings.GetBuildingByType(type);
		if (baseData == null) return -1;
		
		List<BuildingRequirement> requirements = AllBuildings.GetBuildingRequirements(type, 0);
		if (requirements != null)
		{
			foreach (BuildingRequirement requirement in requirements)
			{
				switch (requirement.RequirementType)
				{
				// 101 when the fixed maximum is already built.
				case eBuildingRequirementType.MAX_AMOUNT:
					int amount = dataList.Count (data => data.Type == type);
					if (amount >= requirement.RequirementValue)
					{
						return 101;
					}
					break;
				case eBuildingRequirementType.MANSION_LEVEL:
					int mansionLevel = GetMansionLevel ();
					if (mansionLevel < requirement.RequirementValue)
					{
						return requirement.RequirementValue;
					}
					
					break;
				case eBuildingRequirementType.PLAYER_LEVEL:
					if (DeltaDNA.Singleton<GameManager>.Instance.XPLevel < requirement.RequirementValue)
					{
						return -1;
					}

					break;
				// Same wall-merging count as in GetDisabledReason; 100 means no mansion upgrade
				// will help.
				case eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL:
					int amountMandys = 0;
					for (int i = 0; i < dataList.Count; ++i)
					{
						BuildingData data = dataList[i];
						if (data != null)
						{
							if (IsWall(type) && IsWall(data.Type))
							{
								amountMandys++;
							}
							else if (data.Type == type)
							{
								amountMandys++;
							}
						}
					}
					int mansionLevel2 = GetMansionLevel ();
					int maxAmount = AllBuildings.GetBuildingMaxAmountByMansionLevel (type, mansionLevel2);
					int maxAmountMansion = AllBuildings.GetBuildingMaxLevel (eBuildingType.MANSION);
					int maxAmountMansions = AllBuildings.GetBuildingMaxAmountByMansionLevel (type, maxAmountMansion);
					if (amountMandys >= maxAmountMansions)
					{
						return 100; //thats the max amount
					}
					
					if (amountMandys >= maxAmount) {
						int atMansionLevel = AllBuildings.AtWhatMansionLevelCanIBuildMoreThan (type, amountMandys);
						return atMansionLevel;
					}
				    break;
				// Returns the barracks level needed when no human barracks record reaches it.
				case eBuildingRequirementType.BARRACKS_LEVEL:
						IEnumerable<BuildingData> barracks = dataList.Where (data => data.Type == eBuildingType.BASIC_BARRACKS);
						
						bool foundBarracksLevel = false;
						
						foreach (BuildingData d in barracks)
						{//only needs one barracks to meet required level, so check all barracks
							if (d.Level >= requirement.RequirementValue)
							{
								foundBarracksLevel = true;
							}
						}
						
						if (! foundBarracksLevel) return requirement.RequirementValue;
					break;
				// 102 sets IMPOSSIBLE apart from the other codes.
				case eBuildingRequirementType.IMPOSSIBLE:
					return 102;
				}
			}
		}
		
		if (!DeltaDNA.Singleton<GameManager>.Instance.IsRewardBuildingUnlocked(type))
		{
			return -1;
		}
		
		return -1;
	}

	/// <summary>
	/// Clears the running busy total before InitPlayerBuildings counts constructions again.
	/// </summary>
	public void ResetCarpenterAsleep()
	{
		busyCarpenters = 0;
	}
	
	/// <summary>
	/// Adds amount to the busy total. The carpenter's sleeping particle starts while the total is
	/// below the available carpenters and stops otherwise. Example: 1 busy with 2 available starts
	/// it, and 2 busy with 2 available stops it. Only the first carpenter found by
	/// Building.GetBuilding is affected.
	/// </summary>
	public void UpdateCarpenterAsleep(int amount)
	{
		busyCarpenters += amount;
		if (busyCarpenters < GetAvailableCarpenters()) 
		{
			Building b = Building.GetBuilding(GetCorrectBuildingType(eBuildingType.CARPENTER));
			if (b)
			{
				CarpenterSleepingParticle p = b.GetComponentInChildren<CarpenterSleepingParticle>();
				if (p)
				{
					p.StartSleep();
				}
			}
		}
		else
		{
			Building b = Building.GetBuilding(GetCorrectBuildingType(eBuildingType.CARPENTER));
			if (b)
			{
				CarpenterSleepingParticle p = b.GetComponentInChildren<CarpenterSleepingParticle>();
				if (p)
				{
					p.StopSleep();
				}
			}
		}
	}

	/// <summary>
	/// Turns on canMove for the first live building of the exact type, when one exists.
	/// </summary>
	public void EnableMovement(eBuildingType type)
	{
		Building building = Building.GetBuilding(type);
		if (building != null)
			building.canMove = true;
	}


    /// <summary>
    /// Returns null for a missing or unplaced building.
    /// </summary>
    internal PriceData GetRefundFor(Building building)
    {
        if(!building)
        {
            return null;
        }

        if(!building.Placed)
        {
            return null;
        }

		// Walls are priced at level 1 whatever their current level.
		int level = building.Level;
		if (building.buildingClass == eBuildingClass.WALL)
			level = 1;

		return GetPriceForLevel(building.buildingType, level);
    }

    /// <summary>
    /// Gives back half the gold and rum, rounded down by integer division: a price of 1001 gold
    /// returns 500. Skulls and pearls are not refunded.
    /// </summary>
    internal void Refund(PriceData buildingPrice)
    {
        int goldAmount = 0;
        int rumAmount = 0;
        buildingPrice.TryGetPrice(InGameCurrency.RUM, out rumAmount);
        buildingPrice.TryGetPrice(InGameCurrency.GOLD, out goldAmount);

		DeltaDNA.Singleton<GameManager>.Instance.AddRum(rumAmount / 2, false);
        DeltaDNA.Singleton<GameManager>.Instance.AddGold(goldAmount / 2, false);
    }

    /// <summary>
    /// Raises the balance to exactly amount and never lowers it. Example: needing 500 gold with 320
    /// held adds 180. Pearls are left untouched.
    /// </summary>
    private void GiveCurrencyToBuild(InGameCurrency currency, int amount)
    {
        switch (currency)
        {
            case InGameCurrency.GOLD:
                if (amount > 0)
                {
                    int currentGold = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();
                    if (currentGold < amount)
                    {
                        int goldtoadd = Mathf.Max(0, amount - currentGold);
                        DeltaDNA.Singleton<GameManager>.Instance.AddGold(goldtoadd, true);
                    }
                }
                break;
            case InGameCurrency.RUM:
                if (amount > 0)
                {
                    int currentRum = DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount();
                    if (currentRum < amount)
                    {
                        int rumtoadd = Mathf.Max(0, amount - currentRum);
                        DeltaDNA.Singleton<GameManager>.Instance.AddRum(rumtoadd, true);
                    }
                }
                break;
            case InGameCurrency.SKULLS:
                if (amount > 0)
                {
                    int currentSkulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls;
                    if (currentSkulls < amount)
                    {
                        int skullstoadd = Mathf.Max(0, amount - currentSkulls);
                        DeltaDNA.Singleton<GameManager>.Instance.Skulls += skullstoadd;
                    }
                }
                break;
            case InGameCurrency.PEARLS:
                break;
        }
    }

	/// <summary>
	/// Shows a confirmation only for buildings that are upgrading. It states half of the next-level
	/// upgrade price and adds a storage warning when either half is more than the free space.
	/// OnCancel is passed to the dialog's confirm button.
	/// </summary>
	internal void ShowRefundDialog(Building building, Action<OkDialog> OnCancel)
	{
        if (building == null)
            return;
		if (building.Upgrading)
		{
			// Cancelling returns half of the price to the next level, the same rate Refund uses.
			PriceData buildingPrice = building.GetUpgradePriceToLevel(building.Level + 1);

            int goldAmount = 0;
            int rumAmount = 0;
            buildingPrice.TryGetPrice(InGameCurrency.RUM, out rumAmount);
            buildingPrice.TryGetPrice(InGameCurrency.GOLD, out goldAmount);

            goldAmount /= 2;
            rumAmount /= 2;

            // Free space is computed from the game manager's totals; a half-price refund larger
            // than this triggers the warning.
            int freeGoldSpace = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmountMax() - DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();
            int freeRumSpace = DeltaDNA.Singleton<GameManager>.Instance.GetRumAmountMax() - DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount();

			string message = string.Empty; 
			
			// The gold line comes first, with rum appended on its own line. With no gold, only the
			// rum line is shown, even when rum is 0.
			if (goldAmount > 0)
            {
				message = Language.Get("UI_CONFIRM_CANCEL_MESSAGE", "Text").Replace("{X}", goldAmount.ToString());
                if (rumAmount > 0)
                {
					message += "\n";
                    message += Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rumAmount.ToString());
                }
            }
            else
            {
                message = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", rumAmount.ToString());
            }

            // Example: 400 gold back with 300 free space appends the not-enough-storage line.
            if (goldAmount > freeGoldSpace || rumAmount > freeRumSpace)
                message += "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");

            GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"),
					 					   message, 
                                           Language.Get("UI_CONFIRM", "Text"),
                                           OnCancel,
                                           null,
											4);
		}
	}

	/// <summary>
	/// Tops gold, rum and skulls up to this build's price wherever the player holds less.
	/// </summary>
	internal void GiveResourcesToBuild(eBuildingType building, int level)
	{
		PriceData price = GetPriceForLevel(building, level);
		int goldAmount;
		int rumAmount;
		price.TryGetPrice(InGameCurrency.RUM, out rumAmount);
		price.TryGetPrice(InGameCurrency.GOLD, out goldAmount);
		int skullAmount;
		price.TryGetPrice(InGameCurrency.SKULLS, out skullAmount);
		int pearlAmount;
		price.TryGetPrice(InGameCurrency.PEARLS, out pearlAmount);

        if (goldAmount > DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount())
        {
            GiveCurrencyToBuild(InGameCurrency.GOLD, goldAmount);
        }

        if (rumAmount > DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount())
        {
            GiveCurrencyToBuild(InGameCurrency.RUM, rumAmount);
        }

        if (skullAmount > DeltaDNA.Singleton<GameManager>.Instance.Skulls)
        {
            GiveCurrencyToBuild(InGameCurrency.SKULLS, skullAmount);
        }
    }

    /// <summary>
    /// A null price is treated as unaffordable. Otherwise gold, rum and skulls must each be no more
    /// than the current balance.
    /// </summary>
    internal bool CanAfford(eBuildingType building, int level)
    {
        PriceData price = GetPriceForLevel(building, level);
		if (price == null)
			return false;
        int goldAmount;
        int rumAmount;
        price.TryGetPrice(InGameCurrency.RUM, out rumAmount);
        price.TryGetPrice(InGameCurrency.GOLD, out goldAmount);
        int skullAmount;
        price.TryGetPrice(InGameCurrency.SKULLS, out skullAmount);
        int pearlAmount;
        price.TryGetPrice(InGameCurrency.PEARLS, out pearlAmount);

        return goldAmount <= DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount() &&
               rumAmount <= DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount() &&
               skullAmount <= DeltaDNA.Singleton<GameManager>.Instance.Skulls;
    }

    /// <summary>
    /// Deducts each currency of the price without checking balances, so callers run CanAfford
    /// first, as BuildBuilding does.
    /// </summary>
    internal void PayBuilding(eBuildingType eBType, int level)
    {
        PriceData price = GetPriceForLevel(eBType, level);
        int goldAmount;
        int rumAmount;
        price.TryGetPrice(InGameCurrency.RUM, out rumAmount);
        price.TryGetPrice(InGameCurrency.GOLD, out goldAmount);
        int skullAmount;
        price.TryGetPrice(InGameCurrency.SKULLS, out skullAmount);
        int pearlAmount;
        price.TryGetPrice(InGameCurrency.PEARLS, out pearlAmount);

        PayCurrency(InGameCurrency.GOLD, goldAmount);
        PayCurrency(InGameCurrency.RUM, rumAmount);
        PayCurrency(InGameCurrency.SKULLS, skullAmount);
        PayCurrency(InGameCurrency.PEARLS, pearlAmount);
    }

    /// <summary>
    /// Zero or negative amounts are skipped. Gold and rum go through the game manager's remove
    /// methods, while skulls are subtracted directly.
    /// </summary>
    private void PayCurrency(InGameCurrency currency, int amount)
    {
        switch (currency)
        {
            case InGameCurrency.GOLD:
                if (amount > 0)
                {
                    DeltaDNA.Singleton<GameManager>.Instance.RemoveGold(amount);
                }
                break;
            case InGameCurrency.RUM:
                if (amount > 0)
                {
                    DeltaDNA.Singleton<GameManager>.Instance.RemoveRum(amount);
                }
                break;
            case InGameCurrency.SKULLS:
                if (amount > 0)
                {
                    DeltaDNA.Singleton<GameManager>.Instance.Skulls -= amount;
                }
                break;
            case InGameCurrency.PEARLS:
                break;
        }
    }

    /// <summary>
    /// Coroutine. When the price includes gold or rum the player cannot afford, it shows the
    /// not-enough-resources dialog with the shortfalls and waits for it to close. A price of skulls
    /// alone gets the same treatment with the skulls dialog. A message is shown only if a skull
    /// shortfall remains after that dialog closes.
    /// </summary>
    internal IEnumerator CheckEnoughResources(eBuildingType building, int level)
    {
		string msg = string.Empty;
		PriceData price = Instance.GetPriceForLevel(building, level);
		int rumAmount;
		price.TryGetPrice(InGameCurrency.RUM, out rumAmount);
		int goldAmount;
		price.TryGetPrice(InGameCurrency.GOLD, out goldAmount);
        int skullAmount;
        price.TryGetPrice(InGameCurrency.SKULLS, out skullAmount);

        if (goldAmount > 0 || rumAmount > 0)
        {
            if (!Instance.CanAfford(building, level))
            {
                int currentGold = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();
                int currentRum = DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount();

                // Shortfalls are price minus balance, so one of them may be zero or negative when
                // only the other currency is short.
                UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(goldAmount - currentGold, rumAmount - currentRum);

                // The place button is re-enabled before waiting so the player can try again after
                // the dialog.
                HUDPanel.instance.placeBuildingButton.GetComponent<PlaceBuilding>().CanPress = true;

                while (GUIManager.Instance.NotEnoughDialogOpen)
                {
                    yield return null;
                }

				if (panel)
					Destroy(panel.gameObject);

                currentGold = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();
                currentRum = DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount();
            }
        }
        else
        {
            // Skulls are checked only when the price has no gold or rum.
            int currentSkulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls;
            if (skullAmount > currentSkulls)
            {
                UIPanel panel = GUIManager.Instance.ShowNotEnoughSkullsDialog(skullAmount - currentSkulls);

                HUDPanel.instance.placeBuildingButton.GetComponent<PlaceBuilding>().CanPress = true;

                while (GUIManager.Instance.NotEnoughDialogOpen)
                {
                    yield return null;
                }

				if (panel)
					Destroy(panel.gameObject);

                // The balance is read again because the dialog may have let the player get more
                // skulls.
                currentSkulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls;

                if (skullAmount > currentSkulls)
                    msg = Language.Get("NOT_ENOUGH_SKULLS_01", "Sheet1");
            }
        }
		
		// With a message, the place button is enabled again and the important-message banner shown
		// before the coroutine ends.
		if (msg.Length > 0)
		{
            float position = 0f;

            Vector2 point = UICamera.lastEventPosition;
            float fHeight = Screen.height;
            float fMul = 1536f / fHeight;

            if (point.y < fHeight * 0.5f)
                position = -(fHeight * 0.5f - point.y);
            else if (point.y > fHeight * 0.5f)
                position = point.y - fHeight * 0.5f;

            position *= fMul;

            HUDPanel.instance.placeBuildingButton.GetComponent<PlaceBuilding>().CanPress = true;

            GUIManager.Instance.ShowImportantMessage(msg);

            yield break;
		}
    }

	/// <summary>
	/// Hands target to a carpenter pad. A pad already working on previousUpgradeBuilding is
	/// retargeted; otherwise the first idle pad takes the job. Pads busy with anything else are
	/// passed over, and the loop stops after the first handoff.
	/// </summary>
	internal void StartConstructing(GameObject target)
	{
		for (int i = 0; i < Building.AllInstances.Count; i++) {
			Building drone = Building.AllInstances[i];
			if (drone == null)
				continue;
			if (!IsCarpenter(drone.buildingType))
				continue;
			// Every carpenter Building must be a BuildingConstructionDronePad, because the cast
			// throws otherwise.
			BuildingConstructionDronePad pad = (BuildingConstructionDronePad)drone;

			if (pad.IsConstructing ()) {
				if (previousUpgradeBuilding == pad.GetCurrentTarget ()) {
					pad.StartConstructing (target);
					break;
				}
			} else {
				pad.StartConstructing (target);
				break;
			}
		}
	}

	/// <summary>
	/// Waits in one-second steps until the loading screen is off. It then gives each building under
	/// construction, except carpenters, to a pad through StartConstructing.
	/// </summary>
	private IEnumerator SpawnConstructionDrones()
	{
        while (GUIManager.Instance && GUIManager.Instance.loadingSreenIsOn)
            yield return Yielders.Get(1.0f);
        List<Building> buildingsUnderConstruction = Building.AllInstances.FindAll(b => b.Upgrading);

		foreach (Building upgrading in buildingsUnderConstruction)
		{
			if (upgrading.buildingType == eBuildingType.CARPENTER || upgrading.buildingType == eBuildingType.CARPENTER_ALIEN)
				continue;
			StartConstructing(upgrading.cachedGameObject);
		}
	}

	/// <summary>
	/// Returns 1 as soon as one attack-category building is affordable at level 1, passes CanBuild,
	/// has a free carpenter and is below its cap; otherwise it returns 0. Skull-priced types are
	/// ignored.
	/// </summary>
	public int GetAttackBuildingIndicator()
	{
		int count = 0;
		List<BuildingBaseData> allBuildings = GetAllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			BuildingBaseData data = allBuildings[i];
			
			if ( data == null )
                continue;
			
			var priceUnit = GetPriceUnit(data.BuildingType);
			if (priceUnit == InGameCurrency.SKULLS)
			{
				continue;
			}

			int amount = GetAmountOfBuilding(data.BuildingType, true);
			int maxAmount = GetMaxAmountOfBuilding(data.BuildingType);
			bool canBuild = CanBuild(data.BuildingType, 0);
			if (CanAfford(data.BuildingType, 1))
			{
				if ((canBuild && (GetAvailableCarpenters() > 0)) && ((data.BuildingShopCategory == eBuildingShopCategory.ATTACK) && (amount < maxAmount)))
				{
					count++;
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Same test for the defense category.
	/// </summary>
	public int GetDefenseBuildingIndicator()
	{
		int count = 0;
		// A stored PlayerPrefs value of 1 turns this indicator off.
		if (PlayerPrefs.GetInt("DefenseBuildingIndicator", 0) == 1)
		{
			return 0;
		}
		List<BuildingBaseData> allBuildings = GetAllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			BuildingBaseData data = allBuildings[i];
			if (data == null)
			{
				continue;
			}

			
			var priceUnit = GetPriceUnit(data.BuildingType);
			if (priceUnit == InGameCurrency.SKULLS)
			{
				continue;
			}
			
			int amount = GetAmountOfBuilding(data.BuildingType, true);
			int maxAmount = GetMaxAmountOfBuilding(data.BuildingType);
			bool canBuild = CanBuild(data.BuildingType, 0);
			if (CanAfford(data.BuildingType, 1))
			{
				if ((canBuild && (GetAvailableCarpenters() > 0)) && ((data.BuildingShopCategory == eBuildingShopCategory.DEFENSE) && (amount < maxAmount)))
				{
					count++;
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Same test for the production category, with its own PlayerPrefs switch.
	/// </summary>
	public int GetProductionBuildingIndicator()
	{
		int count = 0;
		if (PlayerPrefs.GetInt("ProductionBuildingIndicator", 0) == 1)
		{
			return 0;
		}
		List<BuildingBaseData> allBuildings = GetAllBuildings();
		for (int i = 0; i < allBuildings.Count; i++)
		{
			BuildingBaseData data = allBuildings[i];
			if (data == null)
			{
				continue;
			}

			
			var priceUnit = GetPriceUnit(data.BuildingType);
			if (priceUnit == InGameCurrency.SKULLS)
			{
				continue;
			}
			
			int amount = GetAmountOfBuilding(data.BuildingType, true);
			int maxAmount = GetMaxAmountOfBuilding(data.BuildingType);
			bool canBuild = CanBuild(data.BuildingType, 0);
			if (CanAfford(data.BuildingType, 1))
			{
				if ((canBuild && (GetAvailableCarpenters() > 0)) && ((data.BuildingShopCategory == eBuildingShopCategory.PRODUCTION) && (amount < maxAmount)))
				{
					count++;
					break;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// Decides which currency a building costs: carpenters cost skulls, decorations cost skulls, or
	/// a special currency when they are the current event's building during an event, pearl-shop
	/// items cost pearls, and everything else costs gold.
	/// </summary>
	internal InGameCurrency GetPriceUnit(eBuildingType buildingType)
	{
		if (IsCarpenter(buildingType))
			return InGameCurrency.SKULLS;

		eBuildingCategory category = GetBuildingCategoryFor(buildingType);
		if (category == eBuildingCategory.DECORATION)
		{
			if (GameManager.Instance.isEventRunning && IsBuildingCurrentEventBuilding(buildingType))
				return InGameCurrency.SPECIAL;
			return InGameCurrency.SKULLS;
		}
		if (category == eBuildingCategory.PEARLSHOP)
			return InGameCurrency.PEARLS;
		return InGameCurrency.GOLD;
	}

	/// <summary>
	/// Returns each moved building to its stored position and places it, then ends move mode.
	/// </summary>
	internal void CancelMovement()
	{
		// Runs backwards over the list, so placement callbacks that remove entries do not skip the
		// next building.
		for (int i = movedBuildings.Count - 1; i >= 0; i--)
		{
			Building b = movedBuildings[i];
			if (!b)
				continue;
			b.MoveTo(b.originalPosition, true, false, false);
			b.PlaceBuilding(true, false);
		}
		MoveBuilding(null);
	}

    internal int GetMinimumLevelFor(eBuildingType buildingType, UnitTypes type)
    {
        return AllBuildings == null ? 0 : AllBuildings.GetMinimumLevelFor(buildingType, type);
    }

    /// <summary>
    /// Highlights each free grid cell, or clears the highlight; blocked cells are left as they are.
    /// </summary>
    internal void ShowPlacementGrid(bool visible)
    {
        if (!playerStrongholdIsLoaded)
            return;

        for (int i = 0, n = GridBlocker.allInstances.Count; i < n; ++i)
        {
            GridBlocker b = GridBlocker.allInstances[i];
            if (!b)
                continue;
            if (b.blocked)
                continue;
            b.Highlight(visible);
        }
    }

    /// <summary>
    /// No-op when the scene has no spawn zone.
    /// </summary>
    internal void ShowSpawnZones(bool visible)
    {
        if (SpawnZone.instance == null)
            return;
        SpawnZone.instance.SetVisible(visible);
    }

    /// <summary>
    /// Live objects whose type equals the argument exactly, without faction correction.
    /// </summary>
    public List<Building> GetAllBuildingTypes(eBuildingType buildingType)
    {
        List<Building> found = new List<Building>();

        for (var i = 0; i < Building.AllInstances.Count; i++)
        {
            if (Building.AllInstances[i].buildingType == buildingType)
                found.Add(Building.AllInstances[i]);
        }

        return found;
    }

    /// <summary>
    /// Linear search by Id; null when no record matches.
    /// </summary>
    public BuildingData GetBuildingDataById(string id)
    {
        for (int i = 0; i < dataList.Count; ++i)
        {
            BuildingData data = dataList[i];
			if ( data == null )
				continue;
            if (id == data.Id)
            {
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Answers for the first record of exactly this type, without faction correction.
    /// </summary>
    public bool isBuildingUnderConstruction(eBuildingType type)
    {
        for (int i = 0; i < dataList.Count; ++i)
        {
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
            if (type == data.Type)
            {
                return data.Upgrading;
            }
        }

        return false;
    }

    /// <summary>
    /// Faction-corrected, and only the first matching record is checked, so an unfinished later
    /// copy of the type is not seen.
    /// </summary>
    public bool isBuildingConstructed(eBuildingType type)
    {
        type = GetCorrectBuildingType(type);

        for (int i = 0; i < dataList.Count; ++i)
        {
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			if (type == data.Type)
            {
                return !data.Upgrading;
            }
        }

        return false;
    }

    /// <summary>
    /// Among live buildings that are upgrading, returns the one with the earliest
    /// ConstructionReady, or null when none are.
    /// </summary>
    public Building GetSoonestFinishedBuilding()
    {
        Building retval = null;

        for (int i = 0; i < Building.AllInstances.Count; i++)
        {
            Building b = Building.AllInstances[i];
            if (b == null)
                continue;

            if (b.Upgrading)
            {
                if (retval == null)
                    retval = b;
                else if (b.ConstructionReady < retval.ConstructionReady)
                    retval = b;
            }
        }

        return retval;
    }

	public bool isAnyRaidMissionActive()
    {
		return dataList.Any(buildingData => buildingData.ActiveRaidMission != null);
 
    }

	/// <summary>
	/// Works only in a friend stronghold. It marks friend buildings as not received, which begins
	/// the loading step, and requests that player's saved list.
	/// </summary>
	public void SpawnFriendBuildings(string playerId)
	{
        if (GameManager.Instance.CurrentLevel == null)
            return;

        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
            return;
		FriendBuildingsReceived = false;
        NetworkManager.Instance.Request(new LoadSavedDataRequest("/buildings/" + playerId, OnFriendBuildingsReceived,false, 4000));
    }

    /// <summary>
    /// The level is checked again because it may have changed while the request was pending.
    /// </summary>
    private void OnFriendBuildingsReceived(string data)
    {
        if (GameManager.Instance.CurrentLevel == null)
            return;

        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
            return;

        StartCoroutine(SpawnFriendBuildingsFromJSON(new JALROTIA_JSONObject(data)));
    }

    /// <summary>
    /// Waits for grid blockers and a few frames, then parses the list as another player's base: no
    /// one-of-each rule, no faction correction, gifts dropped. It spawns the list, marks the
    /// buildings as a friend's, reconnects walls and raises onBuildingsLoaded(false), which sends
    /// construction drones.
    /// </summary>
    private IEnumerator SpawnFriendBuildingsFromJSON(JALROTIA_JSONObject j)
	{
        if (GameManager.Instance.CurrentLevel == null)
            yield break;

        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD)
            yield break;

        while (!BlockerManager.Instance.BlockersReceived)
        {
            yield return null;
        }

		// create 1 more frame buffter, sometimes GetCorrectBuildingType crashes
		yield return null;
		yield return null;
		yield return null;

        List<BuildingData> friendBuildings = new List<BuildingData>();

        if (j == null || j.type == 0)
		{
			Debug.LogWarning(name + ".SpawnEnemyBuildingsFromJSON() got nothing");
			if (onBuildingsLoaded != null)
					onBuildingsLoaded(true);
			GUIManager.Instance.HideLoadingScreen();
			yield return null;
        }

        PopulateBuildingList(ref friendBuildings, j);

        yield return StartCoroutine(SpawnBuildings(friendBuildings));

		// Applies to every building instance in the scene, not only those just spawned.
		foreach (Building building in Building.AllInstances)
		{
			building.SetFriend();
		}

		yield return null;
		BuildingWallCorner.UpdateAllConnections();

        FriendBuildingsReceived = true;

		if (onBuildingsLoaded != null)
			onBuildingsLoaded(false);
		GUIManager.Instance.HideLoadingScreen();
    }
	
	/// <summary>
	/// Works only in an enemy stronghold; marks enemy buildings as not received and requests the
	/// target player's saved list.
	/// </summary>
	public void SpawnEnemyBuildings(string playerId)
	{
		if (GameManager.Instance.CurrentLevel == null)
			return;

		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
			return;

		Debug.LogWarning("Requesting enemy buildings");
		EnemyBuildingsReceived = false;
        NetworkManager.Instance.Request(new LoadSavedDataRequest("/buildings/" + playerId, OnEnemyBuildingsReceived,false, 4000));
	}
	
	private void OnEnemyBuildingsReceived(string data)
	{
        // Unity's overloaded == is true once the manager has been destroyed, so a late response
        // does nothing.
        if (this == null)
			return;

		if (GameManager.Instance.CurrentLevel == null)
			return;

		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
			return;

		StartCoroutine(SpawnEnemyBuildingsFromJSON(new JALROTIA_JSONObject(data)));
	}

	/// <summary>
	/// An empty response still raises onBuildingsLoaded(true), so listeners are not left waiting.
	/// </summary>
	private IEnumerator SpawnEnemyBuildingsFromJSON(JALROTIA_JSONObject j)
	{
		if (j == null || j.type == 0)
		{
			Debug.LogWarning(name + ".SpawnEnemyBuildingsFromJSON() got nothing");
			if (onBuildingsLoaded != null)
					onBuildingsLoaded(true);
			yield break;
		}

		while (!BlockerManager.Instance.BlockersReceived)
		{
			yield return null;
		}

		// create 1 more frame buffter, sometimes GetCorrectBuildingType crashes
		yield return null;
		yield return null;
		yield return null;

		// The level is checked again after the waits, since it may have changed.
		if (GameManager.Instance.CurrentLevel == null)
			yield break;
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD)
			yield break;
		
		List<BuildingData> enemyBuildings = new List<BuildingData>();
		PopulateBuildingList(ref enemyBuildings, j);
		// Enemy types are normally swapped to the other faction's members. When the player attacks
		// their own base outside a replay, types are corrected to the player's own faction
		// instead.
		bool swapType = true;
		bool attackingYourself = false;
		if (GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId 
		    && GameManager.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD 
		    && !ReplayManager.Instance.IsReplaying())
		{
			swapType = false;
			attackingYourself = true;
		}

		yield return StartCoroutine(SpawnBuildings(enemyBuildings, swapType, attackingYourself));


		// After spawning, each building instance is marked as an enemy and its type converted to
		// the enemy faction's member.
		foreach (Building building in Building.AllInstances)
		{
			building.SetEnemy();
			building.buildingType = GetEnemyBuildingType(building.buildingType);
		}

        EnemyBuildingsReceived = true;

		yield return null;
		BuildingWallCorner.UpdateAllConnections();
        
        GUIManager.Instance.HideLoadingScreen();
    }
	
	private void OnStatueDataReceived(string data)
	{
		if (this == null)
			return;
				
		if (GameManager.Instance.CurrentLevel == null)
			return;
	
		SpawnStatueFromJSON(new JALROTIA_JSONObject(data));
	}
	
	private void SpawnStatueFromJSON(JALROTIA_JSONObject j)
	{
		
	}

	/// <summary>
	/// Handles each onBuildingsLoaded event. It starts mesh optimization unless one is running,
	/// records a spawn event per building while a replay is being recorded, and sends construction
	/// drones for non-hostile loads.
	/// </summary>
	public void OnBuildingsLoaded(bool hostile)
	{
        if(iMaxBuildingsInOptimizer > 0)
        {
			if (!optimizerRunning)
				optimizerCoroutine = StartCoroutine(OptimizeBuildings());
        }

		if (ReplayManager.Instance.IsRecording())
		{
			Debug.Log("BuildingManager.OnBuildingsLoaded() *** Recording building spawn events.");
			for (int i = 0, n = Building.AllInstances.Count; i < n; ++i)
			{
				Building building = Building.AllInstances[i];
				// The stored type is converted to the enemy faction's member in place before the
				// event is recorded.
				building.buildingType = GetEnemyBuildingType(building.buildingType);
				ReplayManager.Instance.RecordEvent(new SpawnBuildingEvent(building.cachedGameObject, building.buildingType, building.Level, building.cachedTransform.position, building.cachedTransform.rotation));
			}
			Debug.Log("BuildingManager.OnBuildingsLoaded() *** Done.");
		}

		if (hostile == false)
		{
			StartCoroutine(SpawnConstructionDrones());
		}
	}

    /// <summary>
    /// Guarded by optimizerRunning, so one optimization runs at a time. In an evil camp it first
    /// waits for the camp buildings. It then destroys the previous merge objects, waits for each
    /// unmerged building to finish initializing and loading its level model, and hands the whole
    /// set to a new MeshMerger.
    /// </summary>
    private IEnumerator OptimizeBuildings()
    {
        if (optimizerRunning)
            yield break;

        optimizerRunning = true;

        bool evilPiratecamp = GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP;
        if(evilPiratecamp)
        {
            while(!EvilCampBuildingsReceived)
            {
                yield return null;
            }
        }

        //cleanup items from last optimization
        for (int i = 0; i < buildingOptimizers.Count; i++)
        {
            GameObject go = buildingOptimizers[i];
            if (go == null)
                continue;
            Destroy(go);
        }
        buildingOptimizers.Clear();
        yield return null;

        List<GameObject> buildings = new List<GameObject>();

        for (int i = 0; i < Building.AllInstances.Count; i++)
        {
            var b = Building.AllInstances[i];
            if (b == null)
                continue;

            // A building merged earlier is left out, so it is not merged twice.
            if (b.merged)
            {
                Debug.LogWarning("Building already merged? " + b.name);
                continue;
            }
            // Waits per building, so no model is merged before it has loaded.
            while (b != null && (!b.Initialized || !b.LevelModelLoaded))
            {
                yield return null;
            }

            buildings.Add(b.cachedGameObject);
        }
        yield return null;

        GameObject BuildingOptimizer = new GameObject("Building Optimizer");
        MeshMerger meshMerger = BuildingOptimizer.AddComponent<MeshMerger>();
        meshMerger.OptimizeAnimatedBuildings(buildings, 0, -1);
        buildingOptimizers.Add(BuildingOptimizer);

        optimizerRunning = false;
    }
	
	/// <summary>
	/// Turns a saved-buildings JSON into BuildingData and appends the records to buildings without
	/// clearing it. Level stats come from AllBuildings, so building stats must be loaded first.
	/// Unit queues from every record are moved into the first barracks, and records with queues are
	/// saved back through SetBuildingData at the end.
	/// </summary>
	private void PopulateBuildingList(ref List<BuildingData> buildings, JALROTIA_JSONObject json)
	{
		populatedBuildingsFlags = BuildingsFlags.None;
		// Reference equality with dataList is what marks this as the player's own base. Only then
		// is one of each limited building kept and faction types corrected. Other bases instead drop
		// gifts and keep their stored types.
		bool doCardSwaps = dataList == buildings; // if true then its own building and we should use our cards	
		if (json == null)
		{
			Debug.LogWarning(name + ".InitPlayerBuildingsFromJSON() got nothing");
		}
			
		if (json != null)
		{
			// A version mismatch is only logged, and parsing goes on.
			int version = json.GetInt("version");
			if (version != BuildingData.BUILDING_DATA_VERSION)
			{
				Debug.LogWarning("Building data version incorrect");
			}
		}
			
		JALROTIA_JSONObject jbuildings = json == null ? null : json.GetField("buildings");

		BuildingData barracks = null;
		List<eCardName> chosenUnits = new List<eCardName>();
		DateTime firstReadyTime = DateTime.MaxValue;

		List<eBuildingType> limitedBuildings = new List<eBuildingType>();
		List<BuildingData> buildingsToSetAfter = new List<BuildingData>();
		
		int bcount = jbuildings == null ? 0 : jbuildings.Count;
		for (int i = 0; i < bcount; i++)
		{
			JALROTIA_JSONObject jbuilding = jbuildings.list[i];
			if (!jbuilding)
				continue;
			// The type is stored as its integer value; NONE records are dropped.
			eBuildingType type = (eBuildingType)jbuilding.GetInt("type");
			if (type == eBuildingType.NONE )
				continue;
			
			if (doCardSwaps)
			{
				switch (type)
				{
				case eBuildingType.BASIC_BARRACKS:
				case eBuildingType.SHOOTING_RANGE:
				case eBuildingType.TAVERN:
				case eBuildingType.BASIC_BARRACKS_ALIEN:
				case eBuildingType.SHOOTING_RANGE_ALIEN:
				case eBuildingType.TAVERN_ALIEN:
				case eBuildingType.SPECIAL_SHOP:
				case eBuildingType.BRAWL_MERMAID:
					// One of each: a repeated record is skipped.
					if (limitedBuildings.Contains(type))
						continue;
					limitedBuildings.Add(type);
					break;
				}
				// In the player's own base, stored types are mapped to the player's faction.
				type = GetCorrectBuildingType(type);
			}
			else
			{
				// Bases of other players drop gift objects.
				switch (type)
				{
				case eBuildingType.GIFT_BARREL:
				case eBuildingType.GIFT_SIGN:
				case eBuildingType.SPECIAL_GIFT:
					continue;
				}
			}
			
			BuildingData data = new BuildingData();
			data.Type = type;
			// When both id and _id are present, _id wins because it is read second.
			if (jbuilding.HasField("id"))
				data.Id = jbuilding["id"].ToString();
            if (jbuilding.HasField("_id"))
                data.Id = jbuilding.GetField("_id").str;
            // The first barracks in the file receives the combined unit queue after the loop.
            if (IsBarracks(data.Type) && barracks == null)
				barracks = data;
			// Straight human wall records are loaded as wall corners.
			if (data.Type == eBuildingType.WALL)
				data.Type = eBuildingType.WALL_CORNER;

			if (IsCarpenter(data.Type))
				populatedBuildingsFlags |= BuildingsFlags.Carpenter;

			if (IsMansion(data.Type))
				populatedBuildingsFlags |= BuildingsFlags.Mansion;
			
			if (IsDistillery(data.Type))
				populatedBuildingsFlags |= BuildingsFlags.Distillery;
			
			if (IsRaidCamp(data.Type))
				populatedBuildingsFlags |= BuildingsFlags.RaidCamp;
			
			if (IsBarracks(data.Type))
				populatedBuildingsFlags |= BuildingsFlags.Barracks;
			
			if (data.Type == eBuildingType.BRAWL_MERMAID)
				populatedBuildingsFlags |= BuildingsFlags.Mermaid;
			
			if (jbuilding.HasField("level"))
				data.Level = (int)jbuilding.GetField("level").n;

			// The statue's level is copied to the game manager as the event statue level.
			if (data.Type == eBuildingType.LEPRECHAUN_STATUE)
			{
				GameManager.Instance.eventStatueLevel = data.Level;
			}
			
			JALROTIA_JSONObject jpos = jbuilding.GetField("position");
			if (!!jpos)
			{
				Vector3 pos = Vector3.zero;
				pos.x = jpos.GetFloat("x");
				pos.y = jpos.GetFloat("y");
				pos.z = jpos.GetFloat("z");
				data.Position = pos;
			}
			else
			{
				// Records without a position fall back to one fixed point.
				data.Position = new Vector3(3.713f, 12.05f, 15.279f);
			}

			// forceToGrid defaults to true. Walls, the special shop and the mermaid are forced to
			// true here, though RequestBuilding later turns it off for the mermaid, the special
			// shop and gift barrels.
			jbuilding.GetField(ref data.forceToGrid, "forceToGrid", true);
			if (IsWall(data.Type) || IsWallCorner(data.Type) || data.Type == eBuildingType.SPECIAL_SHOP || data.Type == eBuildingType.BRAWL_MERMAID)
			{
				data.forceToGrid = true;
			}

			JALROTIA_JSONObject jrot = jbuilding.GetField("rotation");
			if (!!jrot)
			{
				Quaternion rot = Quaternion.identity;
				// Wall corners keep the identity rotation; other types read the stored quaternion.
				if (!IsWallCorner(data.Type))
				{
					rot.x = jrot.GetFloat("x");
					rot.y = jrot.GetFloat("y");
					rot.z = jrot.GetFloat("z");
					rot.w = jrot.GetFloat("w");
				}
				
				//Clamp wall rotations
				if (IsWall(data.Type))
				{
					// Snaps a straight wall whose rotation is more than 0.1° from both 0° and 90°:
					// within 45° to 135° of identity it becomes 90°, otherwise identity. Example:
					// 80° snaps to 90°, and 170° snaps to identity.
					float origDist = Mathf.Abs(Quaternion.Angle(rot, Quaternion.identity));
					float newDist = Mathf.Abs(Quaternion.Angle(rot, Quaternion.Euler(0, 90, 0)));
					
					if (origDist > 0.1f && newDist > 0.1f)
					{
						bool xAxis = true;					
						if (origDist > 45 && origDist < 135)//waall is more in Z axis(orig: y 90) so rotate it to Z too
							xAxis = false;

						rot = xAxis ? Quaternion.identity : Quaternion.Euler(0, 90, 0);
					}
				}
				data.Rotation = rot;
			}
			
			// Saved hitpoints; RequestBuilding later clamps them to the level maximum.
			data.HitPoints = jbuilding.GetInt("hitpoints");

            // Capacities come from the stats for the saved level; a level without stats gets zero
            // capacity.
            BuildingLevel buildingLevel = GetBuildingLevelDataFor (data.Type, data.Level); 
			if (buildingLevel != null)
			{
				data.GoldStorageSpace = buildingLevel.storage1;
				data.RumStorageSpace = buildingLevel.storage2;
				// Combat stats aren't stored with the building either: they come from its level.
				data.Range = buildingLevel.range;
				data.SetDamage(buildingLevel.damage);
				data.FireRate = buildingLevel.attackspeed;
			}
			else
			{
				data.GoldStorageSpace = 0;
				data.RumStorageSpace = 0;
			}

			// Stored gold and rum are set through the record's setters after capacity is known.
			int goldAmount = jbuilding.GetInt("goldamount");
			data.SetGoldAmount(goldAmount);

			int rumAmount = jbuilding.GetInt("rumamount");
			data.SetRumAmount(rumAmount);

			data.messageAuthor = jbuilding.GetString("messageauthor", string.Empty);
			data.messageAuthorName = jbuilding.GetString("messageauthorname", string.Empty);
			data.messageText = NetworkManager.UnEscapeString (jbuilding.GetString("messagetext", string.Empty));

			//GIFT
			var giftamounts = jbuilding.GetString("giftamounts", null);
			// Example: "100|50|3" gives 100 gold, 50 rum and 3 skulls. Entries past the third or
			// that are not integers are ignored.
			if (!string.IsNullOrEmpty(giftamounts))
			{
				var split = giftamounts.Split('|');
				if (split.Length > 0)
				{
					for (int l = 0; l < 3; l++)
					{
						int val;
						if (split.Length > l)
						{
							if (int.TryParse(split[l], out val))
							{
								switch ((Gifts)l)
								{
								case Gifts.Gold:
									data.giftGoldAmount = val;
									break;
								case Gifts.Rum:
									data.giftRumAmount = val;
									break;
								case Gifts.Skulls:
									data.giftSkullsAmount = val;
									break;
								}
							}
						}
					}
				}
			}

			// Dates here are parsed with the fixed fi-FI culture, so the result does not depend on
			// the device locale. An unreadable start time falls back to NetworkManager.Now.
			data.Upgrading = jbuilding.GetBool("upgrading");
			if (jbuilding.HasField("construction_started"))
			{
				DateTime dt = DateTime.MinValue;
				if (DateTime.TryParse(jbuilding["construction_started"].str, new System.Globalization.CultureInfo("fi-FI"), System.Globalization.DateTimeStyles.None, out dt))
				{
					data.ConstructionStarted 	= dt;
				}
				else
				{
					Debug.LogError("FAILED TO LOAD CONSTRUCTION START TIME, SHIT WILL HIT THE FAN! Saved value was: " + jbuilding["construction_started"].str);
					data.ConstructionStarted = NetworkManager.Now;
				}
			}
			else
			{
				data.ConstructionStarted 	= NetworkManager.Now;
			}

			// Item capacity comes from the level stats, or 0 when there are none.
			data.ItemStorageSpace 		= buildingLevel != null ? buildingLevel.itemStorageAmount : 0;
			float itemAmount = jbuilding.GetFloat("item_amount");
			data.SetItemAmount(itemAmount);

			// A missing field leaves the record's default; an unreadable one falls back to now.
			if (jbuilding.HasField("item_collected_time"))
			{
				DateTime itemCollectedTime = DateTime.MinValue;
				if (DateTime.TryParse(jbuilding["item_collected_time"].str, new System.Globalization.CultureInfo("fi-FI"), System.Globalization.DateTimeStyles.None, out itemCollectedTime))
				{
					data.ItemCollectedTime 	= itemCollectedTime;
				}
				else
				{
					data.ItemCollectedTime 	= NetworkManager.Now;
				}
			}

			if (jbuilding.HasField("item_gen_next_time"))
			{
				DateTime itemGenNextTime = DateTime.MinValue;
				if (DateTime.TryParse(jbuilding["item_gen_next_time"].str, new System.Globalization.CultureInfo("fi-FI"), System.Globalization.DateTimeStyles.None, out itemGenNextTime))
				{
					data.ItemGenNextTime 	= itemGenNextTime;
				}
				else
				{
					data.ItemGenNextTime 	= NetworkManager.Now.AddSeconds(1);
				}
			}

			// Every queued unit type that is not NONE is collected for the first barracks,
			// whichever building stored it.
			JALROTIA_JSONObject unitqueue = jbuilding.GetField("unit_queue_list");

			if (!!unitqueue)
			{
				for (int k = 0; k < unitqueue.Count; k++)
				{
					JALROTIA_JSONObject unitqueuevar = unitqueue.list[k];
					if (unitqueuevar == null)
						continue;
					eCardName unitType = unitqueuevar.GetEnum<eCardName>("unit_type");
					if (unitType != eCardName.NONE)
					{
						chosenUnits.Add(unitType);
					}
				}
	

				if (unitqueue.Count > 0)
				{
					var jnexttime = jbuilding.GetField("unit_queue_next_time");
					if (!!jnexttime)
					{
						DateTime ReadyTime = DateTime.MaxValue;
						// 2015.06.08 05:36:10
						if (DateTime.TryParse(jnexttime.str, new System.Globalization.CultureInfo("fi-FI"), System.Globalization.DateTimeStyles.None, out ReadyTime))
						{
							// Keeps the earliest next-ready time seen across all queues.
							if (firstReadyTime >= ReadyTime)
								firstReadyTime = ReadyTime;
						}
					}
					// Only records with a non-empty queue are saved back after the loop.
					buildingsToSetAfter.Add(data);
				}
			}	

            //Mission
            JALROTIA_JSONObject jmissionGroup = jbuilding.GetField("raidmission");
            // The mission is looked up in MissionManager.RaidCampMissions, which must already be
            // loaded since Find is called on it; an unknown id leaves data as null. A missing or
            // unreadable end time falls back to now.
            if (jmissionGroup != null && !jmissionGroup.IsNull)
            {
                data.ActiveRaidMission = new BuildingData.RaidMission();

                Debug.Log(jmissionGroup.Print());

                DateTime mt = DateTime.MinValue;
                if (jmissionGroup["end_time"] && DateTime.TryParse(jmissionGroup["end_time"].str, new System.Globalization.CultureInfo("fi-FI"), System.Globalization.DateTimeStyles.None, out mt))
                {
                    data.ActiveRaidMission.missionEndTime = mt;
                }
                else
                {
                    data.ActiveRaidMission.missionEndTime = NetworkManager.Now;
                }

                string id = jmissionGroup.GetString("id", string.Empty);
                data.ActiveRaidMission.id = id;

                MissionManager.RaidCampMission mission = MissionManager.Instance.RaidCampMissions.Find(m => { return m.Id == id; });

                data.ActiveRaidMission.data = mission;


            }

            data.wallConnectionID = jbuilding.GetString("wall_connection_id", string.Empty);
			buildings.Add(data);
		}

		// Example: two buildings storing 3 and 2 queued units give the first barracks a queue of
		// 5, ready at the earlier of their two times.
		if (barracks != null)
		{
			barracks.CreateTrainingQueue();
			
			for (int i = 0; i < chosenUnits.Count; i++)
			{
				barracks.AddToQueueWhenLoading (chosenUnits [i]);
			}
			if (chosenUnits.Count > 0)
			{
				// Without a parsed time, the queue is due immediately.
				if (firstReadyTime != DateTime.MaxValue)
					barracks.UnitQueueNextTime = firstReadyTime;
				else
					barracks.UnitQueueNextTime = NetworkManager.Now;

				if (!buildingsToSetAfter.Contains (barracks))
					buildingsToSetAfter.Add (barracks);

			}
		}

		// Saved after the loop, so the barracks record already holds the merged queue.
		for (int i = 0; i < buildingsToSetAfter.Count; ++i)
		{
			BuildingData data = buildingsToSetAfter [i];
			SetBuildingData (data);
		}
	}
	
	/// <summary>
	/// Empties the player's records; it does not touch spawned objects or caches.
	/// </summary>
	public void ResetData()
	{
		dataList.Clear();
	}

	/// <summary>
	/// Does nothing while a GameManager exists but has no current level. For the player's
	/// stronghold it starts loading the saved list.
	/// </summary>
	public void LevelLoadStarted(LevelType levelType)
	{
		if (GameManager.Instance && GameManager.Instance.CurrentLevel == null)
			return;

        playerStrongholdIsLoaded = false;

        if (levelType == LevelType.PLAYER_STRONGHOLD)
		{
            LoadPlayerBuildings();
        }
	}
	
	/// <summary>
	/// Stops any optimization still running, then starts spawning for the new level's type.
	/// </summary>
	public void LevelLoaded(LevelData levelData)
	{
		if (optimizerRunning)
		{
			// The running optimization is stopped through its handle, and the flag is cleared.
			if (optimizerCoroutine != null)
				StopCoroutine(optimizerCoroutine);
			optimizerCoroutine = null;
			optimizerRunning = false;
		}

        if (levelData.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            SceneScript scenescript = FindObjectOfType(typeof(SceneScript)) as SceneScript;
			// no spawning buildings in harbor background scene
			if (scenescript && scenescript.sceneId == 0)
			{
	            StartCoroutine(InitPlayerBuildings());
			}
        }
        else if (levelData.LevelType == LevelType.FRIEND_STRONGHOLD)
        {
            SpawnFriendBuildings(levelData.PlayerId);
        }
        else if (levelData.LevelType == LevelType.ENEMY_STRONGHOLD)
        {
            SpawnEnemyBuildings(levelData.PlayerId);
        }
		else if (levelData.LevelType == LevelType.EVIL_PIRATE_CAMP)
		{
            EvilCampBuildingsReceived = false;
            // A player name is treated as the name of a placement prefab under
            // Level/BuildingPlacements. Level index 1 with neither id nor name uses the buildings
            // already in the scene.
            if (!string.IsNullOrEmpty(levelData.PlayerName))
			{
				InitEvilCampBuildings(levelData.PlayerName);
			}

            else if (levelData.LevelIdx == 1 && string.IsNullOrEmpty(levelData.PlayerId) && string.IsNullOrEmpty(levelData.PlayerName))
			{
				InitEvilCampBuildings();
			}
		}
		else if (levelData.LevelType == LevelType.REPLAY)
		{
			// Replays of an evil camp rebuild the camp from the scene.
			if (ReplayManager.Instance.IsReplaying())
			{
				ReplayRecord record = ReplayManager.Instance.GetActiveRecording();
				if (record != null && record.m_LevelType == LevelType.EVIL_PIRATE_CAMP)
				{
					Debug.Log("Evil replay.");
                    EvilCampBuildingsReceived = false;
                    InitEvilCampBuildings();
				}
			}
		}
	}

	/// <summary>
	/// Clears the received flag that InitPlayerBuildings waits on, notifies listeners, requests the
	/// saved list and lets the loading screen track that request.
	/// </summary>
	private void LoadPlayerBuildings()
	{
		PlayerBuildingsReceived = false;
        if(onBuildingsRequested != null)
		{ 
			onBuildingsRequested();
		}
        int id = NetworkManager.Instance.Request(new LoadSavedDataRequest("/buildings/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId,
                                                               OnPlayerBuildingsReceived, false, 20000));
        if (LoadingScreen.instance)
            LoadingScreen.instance.TrackNetworkRequest("PlayerBuildingsLoaded", id, 1.0f);
	}

    //Init player buildings
    public IEnumerator InitPlayerBuildings()
	{
        // Waits for a current level that is the player's stronghold, for the grid blockers and for
        // the saved list, then spawns dataList. Essential buildings the parsed list lacked, with
        // no record above level 0, are created at their default spots and added to dataList.
        // Carpenter sleep state, storages and walls are refreshed before onBuildingsLoaded(false)
        // fires.
        if (LoadingScreen.instance)
            LoadingScreen.instance.Begin("SpawningBuildings", 1f);

        // The training boost request runs alongside the waits below; its response replaces
        // barracksTrainingBoost.
        NetworkManager.Instance.Request(new GameParameterRequest("BARRACKS_TRAINING_BOOST", OnBarracksTrainingBoostLoaded, true));
		while (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel == null)
		{
			yield return null;
		}

		// dont spawn anything if something else than stronghold (replay?)
		while (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
		{
			yield return null;
		}

        while(!BlockerManager.Instance.BlockersReceived)
        {
            yield return null;
        }

		while (!PlayerBuildingsReceived)
		{
			yield return null;
		}

		yield return StartCoroutine(SpawnBuildings(dataList));


        eBuildingType carpenter = GetCorrectBuildingType(eBuildingType.CARPENTER);
		// Example: an empty saved list leads to a default carpenter, mansion, distillery, raid
		// camp and barracks.
		if (( populatedBuildingsFlags & BuildingsFlags.Carpenter) == 0 && GetBuildingLevel(carpenter) <= 0)
		{
			Building creatednew = CreateDefaultBuilding(carpenter, true, true);
            if(creatednew && creatednew.HasData)
            {
                dataList.Add(creatednew.Data);
            }
		}

		eBuildingType mansion = GetCorrectBuildingType(eBuildingType.MANSION);
		if (( populatedBuildingsFlags & BuildingsFlags.Mansion) == 0 && GetBuildingLevel(mansion) <= 0)
		{
			Building creatednew = CreateDefaultBuilding(mansion, true, true);
            if (creatednew && creatednew.HasData)
            {
                dataList.Add(creatednew.Data);
            }
		}
		
		eBuildingType distillery = GetCorrectBuildingType(eBuildingType.DISTILLERY);
		if (( populatedBuildingsFlags & BuildingsFlags.Distillery) == 0 && GetBuildingLevel(distillery) <= 0)
		{
			Building creatednew = CreateDefaultBuilding(distillery, true, true);
            if (creatednew && creatednew.HasData)
            {
                dataList.Add(creatednew.Data);
            }
        }
		
		eBuildingType raidcamp = GetCorrectBuildingType(eBuildingType.RAID_CAMP);
		if (( populatedBuildingsFlags & BuildingsFlags.RaidCamp) == 0 && GetBuildingLevel(raidcamp) <= 0)
		{
			Building creatednew = CreateDefaultBuilding(raidcamp, true, true);
            if (creatednew && creatednew.HasData)
            {
                dataList.Add(creatednew.Data);
            }
		}

		eBuildingType barracks = GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS);
		if (( populatedBuildingsFlags & BuildingsFlags.Barracks) == 0 && GetBuildingLevel(barracks) <= 0)
		{
			Building creatednew = CreateDefaultBuilding(barracks, true, true);
            if (creatednew && creatednew.HasData)
            {
                dataList.Add(creatednew.Data);
            }

            // The default barracks becomes the main one when spawning found no barracks with a
            // queue.
            if (mainBarracks == null)
            {
                mainBarracks = creatednew;
            }
            if (mainBarracks != null)
            {
                mainBarracks.Data.CreateTrainingQueue();
            }
		}

		// The response decides whether the special event shop is placed.
		NetworkManager.Instance.Request(new GameParameterRequest("SPECIAL_EVENT_RUNNING_ALTERNATE", OnEventRunningLoaded, true));

		// The league's mermaid stands in the scene; its marker opens the league.
		Building mermaid = Building.GetBuilding(eBuildingType.BRAWL_MERMAID);
		GameObject brawlIndicator = mermaid != null ? GUIManager.Instance.AddBrawlIndicator() : null;
		if (brawlIndicator != null)
			brawlIndicator.GetComponent<BrawlIndicator>().Building = mermaid;

		// New default storages change capacity, so the totals are marked stale.
		InvalidateStorages ();

		yield return null;

		BuildingWallCorner.UpdateAllConnections ();

		// Busy carpenters are recounted from the construction count after spawning.
		BuildingManager.Instance.ResetCarpenterAsleep();
		int constructionCount = BuildingManager.Instance.GetPlayerBuildingsBuilding();
		if (constructionCount > 0)
		{
			BuildingManager.Instance.UpdateCarpenterAsleep(constructionCount);
		}

        // SpawnBuildings does not raise this event for the player's stronghold, so it is raised
        // here once the setup is done.
        if (onBuildingsLoaded != null)
			onBuildingsLoaded(false);

        if (LoadingScreen.instance)
            LoadingScreen.instance.Finish("SpawningBuildings");

		GUIManager.Instance.HideLoadingScreen();
		BuildingUpgradeManager.Instance.LoadBuildingComplete = true;
	}
	
	public bool PlayerBuildingsReceived
	{
		get
		{
			return _playerBuildingsReceived;
		}
		private set
		{
			_playerBuildingsReceived = value;
		}
	}

    /// <summary>
    /// Waits for building stats and raid missions, both needed by PopulateBuildingList, plus three
    /// more frames. It then rebuilds dataList from the JSON and sets PlayerBuildingsReceived, which
    /// releases InitPlayerBuildings.
    /// </summary>
    IEnumerator InitPlayerBuildingsFromJSON(JALROTIA_JSONObject j)
    {
        if (!_buildingStatsLoaded)
        {
            Debug.Log("Init player buildings from JSON waiting stats...");
        }
        while (!_buildingStatsLoaded)
        {
            yield return null;
        }


        while (MissionManager.Instance.RaidCampMissions == null)
        {
            yield return null;
        }

        yield return null;
        yield return null;
        yield return null;

        {
            Debug.Log("Init player buildings from JSON started");

            // Passing dataList itself makes PopulateBuildingList treat the data as the player's
            // own base.
            dataList.Clear();
            PopulateBuildingList(ref dataList, j);
            InvalidateStorages();
            PlayerBuildingsReceived = true;
        }
    }

    private void OnPlayerLoaded()
	{
		if (this == null) return;//shouldn't ever be null, but it sometimes has NullReferenceException: A null value was found where an object instance was required.

		LoadPlayerBuildings();
	}

	/// <summary>
	/// An empty response marks the list as received without parsing, so InitPlayerBuildings
	/// proceeds with whatever dataList already holds.
	/// </summary>
	private void OnPlayerBuildingsReceived(string data)
	{
		if (this == null)
			return;//shouldn't ever be null, but it sometimes has NullReferenceException: A null value was found where an object instance was required.
	
		if (string.IsNullOrEmpty (data)) 
        {
            PlayerBuildingsReceived = true;
			return;
		}
		
		StartCoroutine (InitPlayerBuildingsFromJSON (new JALROTIA_JSONObject (data)));
	}
	

	/// <summary>
	/// Skipped while main tutorials remain. Otherwise it stores the event flag and, when an event
	/// is running, places the special shop at its default spot without tutorial placement.
	/// </summary>
	private void OnEventRunningLoaded(string data)
	{
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			return;

		if (string.IsNullOrEmpty(data))
			return;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (!json.HasField("value"))
			return;
		
		GameManager.Instance.isEventRunning = json["value"].b;

		if (json["value"].b)
		{
			CreateDefaultBuilding(eBuildingType.SPECIAL_SHOP, false, false, false, true, false);
		}
	}

    /// <summary>
    /// Creates a building of the type at the scene's default location. instant places it directly
    /// at level 1; otherwise it goes through a short move-and-place cycle. setLevelData applies
    /// level-1 capacities and hitpoints, and sendToBackend controls whether a known record is
    /// saved. Returns null when the type is NONE or no default location exists.
    /// </summary>
    public Building CreateDefaultBuilding(eBuildingType type, bool setLevelData = false, bool sendToBackend = false, bool canMove = true, bool instant = true, bool needTutorial = true)
	{
		if (type == eBuildingType.NONE)
			return null;

		Vector3 pos = Vector3.zero;
		Quaternion rot = Quaternion.identity;
		Vector3 default_scale = Vector3.one;

		if ( DefaultBuildingLocation.GetDefaultTransformFor(type, ref pos, ref rot, ref default_scale, needTutorial) )
		{
			GameObject buildingIdlePrefab = RequestBuilding(type, ref pos, ref rot, ref default_scale);
			Building script = (buildingIdlePrefab != null) ? buildingIdlePrefab.GetComponent<Building>() : null;
			if (script != null)
			{
				// Moves the building to the default position before it is placed.
				script.MoveTo(pos, true, true, true);

				script.buildingStarted = true;
				// Instant creation marks it placed at level 1 without entering move mode.
				if (instant)
				{
					script.Placed = true;
					script.InitLevel = 1;
				}
				else
				{
					// The non-instant path places the building through move mode and then ends
					// move mode.
					MoveBuilding(script);
					script.PlaceBuilding(false, true);
					MoveBuilding(null);
				}
                
                
                // Full hitpoints and an occupied grid area are recorded for the new building.
                if (script.Data != null)
                {
					script.Data.HitPoints = script.maxHitpoints;
                    if (script.cachedCollider != null && BlockerManager.Instance != null)
                        BlockerManager.Instance.MarkBuildingAreaAsOccupied(script);
                }

				script.canMove = canMove;

				if (setLevelData)
				{
	                BuildingLevel buildingLevel = GetBuildingLevelDataFor(type, 1);
	                if (buildingLevel != null)
	                {
                        if (script.Data != null)
                        {
	                        script.Data.GoldStorageSpace = buildingLevel.storage1;
	                        script.Data.RumStorageSpace = buildingLevel.storage2;
                        }
						script.maxHitpoints = buildingLevel.hitpoints;
	                    script.Hitpoints = buildingLevel.hitpoints;
                        script.maxShieldHitPoints = buildingLevel.shieldHitpoints;
                        script.shieldHitPoints = buildingLevel.shieldHitpoints;
	                }
	                else
	                {
                        if (script.Data != null)
                        {
	                        script.Data.GoldStorageSpace = 0;
	                        script.Data.RumStorageSpace = 0;
                        }
	                    script.Hitpoints = script.maxHitpoints;
	                }
				}

                // A record already in dataList is updated, and sent only when sendToBackend is
                // set. An unknown record goes to the server and joins dataList once the server
                // accepts it.
                if (script.Data != null)
                {
                    if (ContainsData(script.Data))
                        script.UpdateData(sendToBackend, false);
                    else
                        AddBuildingDataToBackEnd(script.Data);
                }
            }
            return script;
		}
		else
		{
			Debug.LogWarning("No default position for " + type.ToString() + " found in the scene!");
		}
		return null;
	}
	
	/// <summary>
	/// Sends a new record to the server. The mermaid, the special shop and records whose Id is
	/// already in dataList are not sent. dataList itself changes only in OnBuildingDataAdded after
	/// success.
	/// </summary>
	public void AddBuildingDataToBackEnd(BuildingData data)
	{
        if (data == null)
        {
            Debug.LogWarning("Trying to add null BuildingData");
            return;
        }

		if ( data.Type == eBuildingType.BRAWL_MERMAID )
			return;
		if ( data.Type == eBuildingType.SPECIAL_SHOP )
			return;

		if (ContainsData(data))
		{
			Debug.LogWarning("Trying to add already added BuildingData to database");
			return;
		}

		string storageID = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		// Gift objects are stored under the current level owner's id; other buildings under the
		// player's own id.
		if (data.Type == eBuildingType.GIFT_SIGN || data.Type == eBuildingType.GIFT_BARREL || data.Type == eBuildingType.SPECIAL_GIFT)
			storageID = DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId;
		
		JALROTIA_JSONObject json = data.ToJson();
        NetworkManager.Instance.RequestImmediate(new BuildingAddRequest(data, new Hashtable
        {
            { "id", storageID },
            { "data", json.Print() }
        }, OnBuildingDataAdded, true));
	}

	/// <summary>
	/// Adds the record to dataList after a successful server reply. A missing or error reply, or an
	/// Id that is already present, leaves the list unchanged.
	/// </summary>
	private void OnBuildingDataAdded(string datastr, BuildingData data)
	{
        if (this == null)
        {
            return;
        }

        if (data == null)
        {
            return;
        }

        JALROTIA_JSONObject json = new JALROTIA_JSONObject(datastr);
        if (!json || json.HasField("error"))
        {
            Debug.LogWarning("Server doesn't allow the building to be added!");
            return;
        }

        if (ContainsData(data))
        {
            return;
        }

		// A new record changes capacity and construction counts, so those caches are marked stale.
		dataList.Add(data);
		InvalidateStorages();
		InvalidConstructionCount = true;
		if (onNewBuildingDataAdded != null)
		{
			onNewBuildingDataAdded(data);
		}

		// In the player's base, a mansion record's level is copied to the game manager whenever
		// the two differ.
		if (
			GameManager.Instance.CurrentLevel != null &&
			GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && 
			IsMansion(data.Type) && 
			GameManager.Instance.MansionLevel != data.Level)
		{
			GameManager.Instance.MansionLevel = data.Level;
		}
	}
	
	/// <summary>
	/// Records are matched by Id, not by reference.
	/// </summary>
	public bool ContainsData(BuildingData findData)
	{
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			if (data.Id == findData.Id)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Saves one record to the backend and then copies its fields into the dataList entry with the
	/// same Id. The special shop and the mermaid are never saved. A record with no matching entry
	/// is sent to the server but only logged locally.
	/// </summary>
	public void SetBuildingData(BuildingData data)
	{
        if (data == null)
            return;

        if (data.Type == eBuildingType.SPECIAL_SHOP)
			return;// don't save this (for now) because it occupies a building slot and 1 top ofse the server can't calculate MAX_AMOUNT_TYPE for mansion
		if ( data.Type == eBuildingType.BRAWL_MERMAID )
			return; //don't save these, we don't want to damage the building

		JALROTIA_JSONObject json = data.ToJson();
		// Gift objects are saved under the current level owner's id, everything else under the
		// player's id.
		if (data.Type == eBuildingType.GIFT_SIGN || data.Type == eBuildingType.GIFT_BARREL || data.Type == eBuildingType.SPECIAL_GIFT)
		{
			json.AddField("playerid", DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId);
		}
		else
		{
			json.AddField("playerid", DeltaDNA.Singleton<GameManager>.Instance.PlayerId);
		}
        Debug.Log("Sending building data to backend " + data.Type);
        NetworkManager.Instance.RequestImmediate(new BuildingUpdateRequest(data.Id,
                                                                    new Hashtable
        {
            { "id", data.Id },
            { "data", json.Print() },
            { "plrId", json["playerid"].str }
        }));

		if (
			GameManager.Instance.CurrentLevel != null &&
			GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && 
			IsMansion(data.Type) && 
			GameManager.Instance.MansionLevel != data.Level)
		{
			GameManager.Instance.MansionLevel = data.Level;
		}

		// When data is itself the dataList entry, copying changes nothing; a separate object with
		// the same Id has its fields copied in.
		BuildingData foundData = FindData(data.Id);
		if (foundData != null)
		{
			foundData.Id					= data.Id;
			foundData.Type					= data.Type;
			foundData.BuildingType			= data.BuildingType;
            foundData.wallConnectionID      = data.wallConnectionID;
			foundData.Level					= data.Level;
			foundData.Position				= data.Position;
			foundData.Rotation				= data.Rotation;
			foundData.forceToGrid			= data.forceToGrid;
			foundData.HitPoints				= data.HitPoints;

			// Gold capacity is copied through GetGoldStorageSpace(false).
			foundData.GoldStorageSpace 		= data.GetGoldStorageSpace(false);
			foundData.SetGoldAmount(data.GoldAmount);
			foundData.RumStorageSpace 		= data.RumStorageSpace;
			foundData.SetRumAmount(data.RumAmount);
			foundData.ConstructionStarted 	= data.ConstructionStarted;
			foundData.Upgrading 			= data.Upgrading;
			
			foundData.ItemStorageSpace 		= data.ItemStorageSpace;
			foundData.SetItemAmount(data.ItemAmount);
			foundData.ItemCollectedTime 	= data.ItemCollectedTime;
			foundData.ItemGenNextTime 		= data.ItemGenNextTime;

			foundData.UnitQueueNextTime		= data.UnitQueueNextTime;
			foundData.SetUnitQueue(data.GetUnitQueue());
			foundData.SetDamage(data.GetDamage(UnitTypes.NONE));
			foundData.Range 				= data.Range;
			foundData.FireRate 				= data.FireRate;
			foundData.DamageFalloff 		= data.DamageFalloff;
			foundData.RangeFalloff 			= data.RangeFalloff;
			foundData.ActiveRaidMission		= data.ActiveRaidMission;
			foundData.messageText			= data.messageText;
			foundData.messageAuthor			= data.messageAuthor;
			foundData.messageAuthorName		= data.messageAuthorName;
		}
		else
		{
			Debug.LogWarning(this + " SetBuildingData() -> No building data found");
		}
	}
	
	public BuildingData FindData(string id)
	{
		for (int i = 0; i < dataList.Count; ++i)
		{
			BuildingData data = dataList[i];
			if ( data == null )
				continue;
			if (data.Id == id)
				return data;
		}
		return null;
	}

	/// <summary>
	/// Sorts by descending BuildingValue, so the mansion (999) spawns before barracks-type
	/// buildings (10) and the defensive unit types (-1000) spawn last. A null record sorts ahead of
	/// the other argument.
	/// </summary>
	public static int SortByImportance(BuildingData a, BuildingData b)
	{
		if (a == null)
			return -1;
		if (b == null)
			return 1;

		int aValue = BuildingValue (a.BuildingType);
		int bValue = BuildingValue (b.BuildingType);
		return bValue.CompareTo (aValue);
	}
	
	/// <summary>
	/// Priority table for spawn order; types not listed get 0 and follow the carpenters and towers.
	/// </summary>
	private static int BuildingValue (eBuildingType type)
	{
		switch (type)
		{
		case eBuildingType.MANSION:
		case eBuildingType.MANSION_ALIEN:
			return 999;
		case eBuildingType.WALL:
		case eBuildingType.WALL_CORNER:
		case eBuildingType.WALL_ALIEN:
		case eBuildingType.WALL_CORNER_ALIEN:
			return 7;
		case eBuildingType.BASIC_BARRACKS:
		case eBuildingType.BASIC_BARRACKS_ALIEN:
		case eBuildingType.SHOOTING_RANGE:
		case eBuildingType.SHOOTING_RANGE_ALIEN:
		case eBuildingType.TAVERN:
		case eBuildingType.TAVERN_ALIEN:
		case eBuildingType.BLACKSMITH:
		case eBuildingType.BLACKSMITH_ALIEN:
		case eBuildingType.LEADERS_LOUNGE:
		case eBuildingType.LEADERS_LOUNGE_ALIEN:
		case eBuildingType.BUFF_SHOP:
		case eBuildingType.BUFF_SHOP_ALIEN:
		case eBuildingType.OUTPOST:
		case eBuildingType.OUTPOST_ALIEN:
		case eBuildingType.MAD_ALCHEMIST:
		case eBuildingType.MAD_ALCHEMIST_ALIEN:
			return 10;
		case eBuildingType.GOLD_STORAGE:
		case eBuildingType.RUM_STORAGE:
		case eBuildingType.GOLD_STORAGE_ALIEN:
		case eBuildingType.RUM_STORAGE_ALIEN:
			return 9;
		case eBuildingType.DISTILLERY:
		case eBuildingType.RAID_CAMP:
		case eBuildingType.DISTILLERY_ALIEN:
		case eBuildingType.RAID_CAMP_ALIEN:
			return 8;
		case eBuildingType.CARPENTER:
		case eBuildingType.CARPENTER_ALIEN:
			return 5;
		case eBuildingType.DEFENSIVE_UNIT_SCALLYWAG:
		case eBuildingType.DEFENSIVE_UNIT_SCOUNDREL:
		case eBuildingType.DEFENSIVE_UNIT_CLUBBER:
		case eBuildingType.DEFENSIVE_UNIT_SEADOG:
			return -1000;
		case eBuildingType.RIFLE_TOWER:
		case eBuildingType.CANNON_TOWER:
		case eBuildingType.ANTI_AIR_TOWER:
		case eBuildingType.VOODOO_TOWER:
		case eBuildingType.RIFLE_TOWER_ALIEN:
		case eBuildingType.CANNON_TOWER_ALIEN:
		case eBuildingType.ANTI_AIR_TOWER_ALIEN:
		case eBuildingType.VOODOO_TOWER_ALIEN:
		case eBuildingType.ROCKET_LAUNCHER:
		case eBuildingType.ROCKET_LAUNCHER_ALIEN:
			return 3;
		}
		return 0;
	}

	/// <summary>
	/// Sorts the list in place by importance, waits for stats, preloads the assets, then creates
	/// and places a Building for each record. swapType converts types to the enemy faction;
	/// attackingYourself corrects them to the player's own faction. The load event is raised here
	/// only for levels other than friend and player bases.
	/// </summary>
	private IEnumerator SpawnBuildings(List<BuildingData> buildingList, bool swapType = false, bool attackingYourself = false)
	{
		// Cleared so the main barracks is picked again from this spawn.
		mainBarracks = null;

        if (TutorialBuildings.instance)
            TutorialBuildings.instance.Init();

		buildingList.Sort(SortByImportance);

		while (!_buildingStatsLoaded)
			yield return null;

		Debug.Log(this + " LOAD BUILDINGS");
		
		bool bHostile = GameManager.Instance.CurrentLevel.IsHostile();

        // Every prefab the list needs has finished loading before the first object is created.
        yield return StartCoroutine(PreloadBuildings(buildingList));

        for (int i = 0; i < buildingList.Count; ++i)
		{
			BuildingData data = buildingList[i];
			if ( data == null )
				continue;

            // no gifts for enemies (they don't want gifts)
            if (bHostile && (data.Type == eBuildingType.GIFT_SIGN || data.Type == eBuildingType.GIFT_BARREL || data.Type == eBuildingType.SPECIAL_GIFT))
            {
                continue;
            }

			if ( data.Type == eBuildingType.BRAWL_MERMAID )
				continue; //never show more than one mermaid. replay should handle these as well
			
			// With swapType, each record's type is changed to the other faction's member before
			// its object is created.
			if (swapType)
			{
				// swap all enemy building types
				data.BuildingType = GetEnemyBuildingType(data.BuildingType);
			}
			else if (attackingYourself) {
				data.BuildingType = GetCorrectBuildingType(data.BuildingType);
			}

            LevelData levelData = GameManager.Instance.CurrentLevel;
            // In a friend's base, a scene whose name contains "alien" forces alien models and any
            // other scene forces human models. Example: a scene named "harbor_alien" turns MANSION
            // into MANSION_ALIEN.
            if (levelData != null && levelData.LevelType == LevelType.FRIEND_STRONGHOLD)
            {
                string scene = BuildScenes.Instance.GetSceneNameByID(levelData.LevelIdx).ToLower();
                // alien scene?
                if (scene.Contains("alien"))
                {
                    data.BuildingType = GetAlienVersion(data.BuildingType);
                }
                // human scene
                else
                {
                    data.BuildingType = GetHumanVersion(data.BuildingType);
                }
            }
            
			GameObject bObj = RequestBuilding(data);
			if (bObj != null)
			{
                Building BuildingScript = bObj.GetComponent<Building>();
				if (BuildingScript != null)
				{
                    // The first barracks whose record already has a training queue becomes the
                    // main barracks.
                    if (IsBarracks(data.Type) && mainBarracks == null && data.HasTrainingQueue())
                    {
                        mainBarracks = BuildingScript;
                    }

					BuildingScript.Placed = true;
					BuildingScript.UpdateData (false, false);
				}
			}
		}

        // Construction count is marked stale after spawning.
        InvalidConstructionCount = true;

        if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            playerStrongholdIsLoaded = true;
        } else
        {
            playerStrongholdIsLoaded = false;
        }

		DeltaDNA.Singleton<GameManager>.Instance.CheckForAttacks();

		yield return null;

        LevelType currentLevel = GameManager.Instance.CurrentLevel.LevelType;
        // Friend and player bases raise onBuildingsLoaded from their own coroutines after extra
        // setup.
        if (currentLevel != LevelType.FRIEND_STRONGHOLD && currentLevel != LevelType.PLAYER_STRONGHOLD)
        {
            if (onBuildingsLoaded != null)
                onBuildingsLoaded(bHostile);
        }
        
        yield return null;
	}

    /// <summary>
    /// Waits for the "buildings" asset bundle, starts a preload for each record's type, then polls
    /// each frame and drops finished requests until none remain.
    /// </summary>
    IEnumerator PreloadBuildings(List<BuildingData> buildingList)
    {
        while (!AssetBundleReady)
            yield return null;

        List<AsyncOperation> requests = new List<AsyncOperation>(buildingList.Count);

        for (int i = 0; i < buildingList.Count; ++i)
        {
            BuildingData data = buildingList[i];
            if (data == null)
                continue;

            AsyncOperation request = BuildingLoader.PreloadBuilding(data.Type);
            if (request != null)
                requests.Add(request);
        }

        yield return null;

        while (requests.Count > 0)
        {
            for (int i = requests.Count - 1; i >= 0; --i)
            {
                AsyncOperation req = requests[i];
                if (req.isDone)
                    requests.RemoveAt(i);
            }

            yield return null;
        }
    }

	/// <summary>
	/// One-argument removal with no refund. Unlike the refund overload, it frees the grid area only
	/// for forceToGrid buildings, leaves move-mode state alone, and reconnects walls afterwards.
	/// </summary>
	public void DestroyBuilding(Building selectedBuilding)
	{
		InvalidConstructionCount = true;
        if (selectedBuilding == null)
		{
			return;
		}
        
        // A building without data is only removed locally, as in the other overload.
        if (selectedBuilding.Data == null)
		{
            if (!selectedBuilding.merged)
            {
                Destroy(selectedBuilding.cachedGameObject);
            }
            else
            {
                selectedBuilding.cachedTransform.position = Vector3.one * -10000;
            }
			
            Debug.Log("The building you are trying to remove hasn't got data yet");
			return;
		}

		//Free blocker space
		if (BlockerManager.Instance != null && !IsBuildingBeingMoved(selectedBuilding) && selectedBuilding.Placed && selectedBuilding.Data.forceToGrid) 
			BlockerManager.Instance.MarkBuildingAreaAsFree(selectedBuilding);
		
		// Deactivated before the server request, so it vanishes at once even when it is merged.
		selectedBuilding.cachedGameObject.SetActive(false);

		//Delete the building from the server
		if (selectedBuilding.Data != null)
		{
			// The record leaves dataList before the server delete is sent.
			dataList.Remove(selectedBuilding.Data);

			if (selectedBuilding.Data.Type == eBuildingType.GIFT_BARREL)
			{
				NetworkManager.Instance.SecureRequest(new UrlRequest("/removegiftbarrel",
                                                         new Hashtable
				{
					{ "id", selectedBuilding.Data.Id }
				}, null));
			}
			else if (selectedBuilding.Data.Type == eBuildingType.SPECIAL_GIFT)
			{
				NetworkManager.Instance.SecureRequest(new UrlRequest("/removespecialgift",
				                                                     new Hashtable
				                                                     {
					{ "id", selectedBuilding.Data.Id }
				}, null));
			}
			else
			{
				NetworkManager.Instance.SecureRequest(new BuildingRemoveRequest(DeltaDNA.Singleton<GameManager>.Instance.PlayerId,
                                                                                new Hashtable
				{
                    { "id", selectedBuilding.Data.Id }
				}));
			}
		}
		
		// A merged building is parked at -10000 on every axis while staying deactivated; others
		// are destroyed.
		if (selectedBuilding.merged)
		{
            selectedBuilding.cachedTransform.position = Vector3.one * -10000;
		}
		else
		{
            Destroy(selectedBuilding.cachedGameObject);
		}

        // Wall connections are rebuilt because the removed piece may have joined other walls.
        BuildingWallCorner.UpdateAllConnections();
	}

	/// <summary>
	/// LateUpdate runs after the frame's input handling. It freezes the camera while a building is
	/// held, resets the touch flags once no finger is down, and rebuilds wall connections when they
	/// are marked dirty.
	/// </summary>
	private void LateUpdate()
	{
		if (isBuildingHeld)
		{
			if (RtsCamera.instance)
				RtsCamera.instance.FreezeForThisFrame = true;
		}

		if (Input.touchCount == 0)
		{
			isBuildingHeld = false;
			canTouchBuilding = true;
		}

        if (BuildingWallCorner.connectionsDirty)
            BuildingWallCorner.UpdateAllConnections();
	}

	//Build the building on touch place
	public GameObject RequestBuilding(eBuildingType buildingType, ref Vector3 buildingPosition, ref Quaternion buildingRotation, ref Vector3 buildingScale)
	{
        // While anything is moving, returns the moved building of the same type, or null, instead
        // of creating a new one.
        if (IsBuildingBeingMoved())
		{
            for (int i = 0; i < movedBuildings.Count; ++i)
            {
                var b = movedBuildings[i];
                if (!b)
                    continue;
                if (b.buildingType == buildingType)
                {
                    return b.cachedGameObject;
                }
            }

            return null;
		}

        // A failed load yields null; a prefab without a Building component is destroyed and null
        // returned.
        GameObject prefab = BuildingLoader.CreateBuilding(buildingType);
		if (!prefab)
			return null;

		Building building = prefab.GetComponent<Building>();
		if (!building)
		{
            Destroy(prefab);
			return null;
		}
		
		building.cachedTransform.position = buildingPosition;
		building.cachedTransform.rotation = buildingRotation;
		building.cachedTransform.localScale = buildingScale;
		building.position = buildingPosition;

		// A fresh record with a new GUID and level 1. It is not added to dataList here.
		BuildingData data 			= new BuildingData();
		data.Id 					= System.Guid.NewGuid().ToString();
		data.Type 					= buildingType;
		data.Level 					= 1;
		data.Position 				= buildingPosition;
		data.Rotation 				= buildingRotation;
		data.HitPoints 				= building.maxHitpoints;
        data.ShieldHitPoints        = building.maxShieldHitPoints;

		building.Data 				= data;
		
		return building.cachedGameObject;
	}

	/// <summary>
	/// Creates the object for a saved record, snaps it to the grid and ground, applies saved
	/// hitpoints, construction and combat state, places it, and marks the caches it affects as
	/// stale.
	/// </summary>
	public GameObject RequestBuilding(BuildingData data)
	{
        GameObject prefab = BuildingLoader.CreateBuilding(data.Type);
		if (!prefab || data == null)
			return null;

		Building building = prefab.GetComponent<Building>();
        if (!building)
        {
            Destroy(prefab);
			return null;
        }

        // Temporary move mode for placement. RemoveFromMovedBuilding at the end leaves it, which
        // ends move mode entirely if nothing else was moving.
        MoveBuilding(building);

        building.InitLevel = data.Level;
		building.Data = data;
        building.buildingStarted = true;
		
		Vector3 buildingPosition = data.Position;

		if (building.cachedCollider)
		{
			Bounds bounds = building.cachedCollider.bounds;
			Vector3 size = bounds.size;
			// Aligns the position to the footprint width. An even width snaps to whole units and
			// an odd one to half units. Example: width 2 moves x 3.7 to 3, and width 3 moves it to
			// 3.5.
			bool align90 = Mathf.RoundToInt(size.x) % 2 == 0;
			if (align90)
			{
				buildingPosition.x = Mathf.FloorToInt(buildingPosition.x);
				buildingPosition.z = Mathf.FloorToInt(buildingPosition.z);
			}
			else
			{
				buildingPosition.x = Mathf.FloorToInt(buildingPosition.x) + .5f;
				buildingPosition.z = Mathf.FloorToInt(buildingPosition.z) + .5f;
			}
		}

        // Drops the position onto the ground after the grid snap.
        ToolKit.DropToGround(ref buildingPosition, 100);	

        building.cachedTransform.position = buildingPosition;

		// These types ignore the grid even when the record asks for it.
		if ( data.Type == eBuildingType.BRAWL_MERMAID 
		     || data.Type == eBuildingType.SPECIAL_SHOP 
		     || data.Type == eBuildingType.GIFT_BARREL )
			data.forceToGrid = false;

		bool forcegrid = data.forceToGrid;
		// Replays keep the saved position. Otherwise BlockerManager finds a free area for the
		// footprint, and the area is marked occupied even when no free spot was found.
		if (forcegrid && !ReplayManager.Instance.IsReplaying())
		{
			Collider collider = building.cachedCollider;
			if (!!collider)
			{
				float x = collider.bounds.extents.x * 2;
				float z = collider.bounds.extents.z * 2;
                // Offset of the collider centre from the pivot, minus centerAnchor's local
                // position when one is set.
                Vector3 centerOffset = (collider.bounds.center - building.cachedTransform.position);
                if (building.centerAnchor)
                    centerOffset -= building.centerAnchor.localPosition;

                Vector3 center = Vector3.zero;
                if (BlockerManager.Instance.GetFreePositionFor(ref center, x, z, centerOffset, buildingPosition, building))
                {
                    ToolKit.DropToGround(ref center, 100);
                    building.MoveTo(center, false, true, false);
				}
				else
				{
					Debug.LogWarning("No free position for building " + data.Type.ToString(), building);
				}
                BlockerManager.Instance.MarkBuildingAreaAsOccupied(building);
			}
		}

		// Rotation is applied after any grid move.
		building.cachedTransform.rotation = data.Rotation;

		// Saved hitpoints become both current and maximum, then the level maximum caps them.
		// Example: 800 saved with a level maximum of 600 gives 600 of 600.
		int hitpoints = data.HitPoints;
		building.Hitpoints = hitpoints;
		building.maxHitpoints = hitpoints;
        building.shieldHitPoints = data.ShieldHitPoints;
        building.maxShieldHitPoints = data.ShieldHitPoints;

        BuildingLevel dataLevel = GetBuildingLevelDataFor (data.Type, data.Level); 
		if (dataLevel != null)
        {
			building.maxHitpoints = dataLevel.hitpoints;
			building.Hitpoints = Math.Min(building.maxHitpoints, building.Hitpoints);
            building.maxShieldHitPoints = dataLevel.shieldHitpoints;
            building.shieldHitPoints = Math.Min(building.maxShieldHitPoints, building.shieldHitPoints);
        }

		building.Upgrading = data.Upgrading;
		// Ready time is the start plus the next level's buildingtime, or 1 second without stats.
		// Example: started at 12:00 with 3600 s gives 13:00.
		if (data.Upgrading)
		{
			float buildingTime = 1f; 
			building.ConstructionStarted = data.ConstructionStarted;
			BuildingLevel level = GetBuildingLevelDataFor(data.Type, data.Level + 1);
			if (level != null)
				buildingTime = level.buildingtime;
			building.BuildingTime = buildingTime;
			building.ConstructionReady = building.ConstructionStarted.AddSeconds(buildingTime);
		}

        building.Data.ItemStorageSpace 		= data.ItemStorageSpace;
		building.Data.SetItemAmount(data.ItemAmount);
		building.Data.ItemCollectedTime 	= data.ItemCollectedTime;
		building.Data.ItemGenNextTime 		= data.ItemGenNextTime;

		building.Data.SetDamage(data.GetDamage(UnitTypes.NONE));
		building.Data.Range 				= data.Range;
		building.Data.FireRate 				= data.FireRate;
		building.Data.DamageFalloff 		= data.DamageFalloff;
		building.Data.RangeFalloff 			= data.RangeFalloff;
        building.Data.wallConnectionID      = data.wallConnectionID;

		building.PlaceBuilding(false, false);

		// A spawned building with storage marks capacity stale, and its stored amount marks the
		// totals stale when it is above zero.
		if (building.HasRumStorageSpace())
		{
			InvalidRumStorageSpace = true;
			if (building.GetRumAmountInStorage() > 0)
				InvalidRumAmount = true;
		}
		if (building.HasGoldStorageSpace())
		{
			InvalidGoldStorageSpace = true;
			if (building.GetGoldAmountInStorage() > 0)
				InvalidGoldAmount = true;
		}

		// Spawning a mansion or a carpenter changes the cached level or slot count.
		if (IsMansion(data.Type))
		{
			InvalidateMansionLevel();
		}
		else if (IsCarpenter(data.Type))
		{
			InvalidateCarpenterAmount();
		}

		RemoveFromMovedBuilding(building);
		return building.cachedGameObject;
	}

	/// <summary>
	/// Replaces one scene placeholder with a real enemy-faction building at the same transform and
	/// level. It does nothing outside an evil pirate camp. During a fresh tutorial start the
	/// building is marked enemy, otherwise evil. A spawn event is recorded while a replay is being
	/// recorded.
	/// </summary>
	private void InitEvilBuilding(eBuildingType _Type, int _Level, Vector3 _Pos, Quaternion _Rot, Vector3 _Scale, eBuildingClass _class, bool fromAssetBundle)
	{
		if (GameManager.Instance.CurrentLevel == null)
			return;
		
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
			return;
		
		Debug.Log(name + ": Initializing Evil Building " + _Type + " Level " + _Level);
        // Camp types are converted to the other faction's member, as enemy bases are.
        _Type = GetEnemyBuildingType(_Type);		
		GameObject go = BuildingLoader.CreateBuilding(_Type);
		if (go != null)
		{
			go.transform.position = _Pos;
			go.transform.rotation = _Rot;
			go.transform.localScale = _Scale;
			
			Building building = go.GetComponentInChildren<Building>();
			if (!!building)
			{
                building.LoadFromAssetBundle = fromAssetBundle;

                if (TutorialsManager.Instance.FreshBeginning)
                    building.SetEnemy();
                else
                    building.SetEvil();
                BuildingData data = new BuildingData();
                data.Id = System.Guid.NewGuid().ToString();
                data.Type = _Type;
                data.Level = _Level;
                data.Position = _Pos;
                data.Rotation = _Rot;

                building.InitLevel = _Level;
                building.Data = data;

                building.buildingClass = _class;

                // Reloads level data so the stats for _Level apply.
                building.ReloadLevelData();

				if (ReplayManager.Instance.IsRecording())
				{
					ReplayManager.Instance.RecordEvent(new SpawnBuildingEvent(go, _Type, _Level, go.transform.position, go.transform.rotation));
				}
			}
		}
	}
	
	/// <summary>
	/// A prefab name loads that placement prefab; without one, the buildings already in the scene
	/// are used. Either way the received flag is cleared first and set when conversion ends.
	/// </summary>
	private void InitEvilCampBuildings(string buildingsPrefab = null)
	{
		if (GameManager.Instance.CurrentLevel == null)
			return;
		
		if (GameManager.Instance.CurrentLevel.LevelType != LevelType.EVIL_PIRATE_CAMP)
			return;
		
        EvilCampBuildingsReceived = false;

        if (!string.IsNullOrEmpty(buildingsPrefab))
		{
			StartCoroutine(LoadBuildingsPrefab(buildingsPrefab));
		}
		else
		{
			StartCoroutine(InitEvilCampBuildingsCoroutine());
		}
	}

	/// <summary>
	/// Instantiates the placement prefab, waits for the optimizer and three frames, then converts
	/// every Building in the scene.
	/// </summary>
	IEnumerator LoadBuildingsPrefab(string prefabName)
	{
		string prefaPath = "Level/BuildingPlacements/" + prefabName;
		Debug.Log("loading building from prefab: '" + prefaPath + "'");
		GameObject prefab = (GameObject)Resources.Load(prefaPath);
		GameObject prefabInstance = GameObject.Instantiate(prefab);

        while (optimizerRunning)
        {
            yield return null;
        }


        yield return null;
        yield return null;
        yield return null;
		
		Debug.Log(name + ": Initializing Evil Buildings");
		
		Building[] evilBuildings = FindObjectsOfType<Building>();
		Debug.Log(name + ": found " + evilBuildings.Count() + " Evil Buildings");
        LoadEvilBuildings(evilBuildings);
		
        EvilCampBuildingsReceived = true;
	}
	
	/// <summary>
	/// Waits until the level loader is done and no optimizer runs, then converts the buildings
	/// already in the scene.
	/// </summary>
	IEnumerator InitEvilCampBuildingsCoroutine()
	{
		if (LevelLoader.instance)
		{
			while (!LevelLoader.instance.done)
				yield return null;
		}

		while (optimizerRunning)
		{
			yield return null;
		}

		yield return null;
		yield return null;
		yield return null;
		
		Debug.Log(name + ": Initializing Evil Buildings");
		
        if (TutorialBuildings.instance)
            TutorialBuildings.instance.Init();

		Building[] evilBuildings = FindObjectsOfType<Building>();
		LoadEvilBuildings(evilBuildings);

        EvilCampBuildingsReceived = true;
	}
	
	/// <summary>
	/// Each placeholder is destroyed immediately after a real building is made from it. While a
	/// replay is playing, placeholders are removed without replacements.
	/// </summary>
	private void LoadEvilBuildings(Building[] evilBuildings)
	{
		foreach (Building b in evilBuildings)
		{
			if (!ReplayManager.Instance.IsReplaying())
            {
				InitEvilBuilding(b.buildingType, b.evilLevel, b.transform.position, b.transform.rotation, b.transform.localScale, b.buildingClass, b.LoadFromAssetBundle);
            }
			DestroyImmediate(b.gameObject);
		}
    }
}
