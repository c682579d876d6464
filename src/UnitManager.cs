/*
 * Keeps one scene-surviving manager for the player's army. It loads unit, upgrade and consumable
 * stat tables from the shared config dataset. It also loads the player's upgrade levels, barrack
 * unit counts and three timed queues from the backend: unit upgrades, consumable upgrades and
 * consumable brews. Start hooks the player-loaded and authenticated events, each of which sends
 * its own set of requests; the private Loaded flags record which responses have arrived, and
 * Update does nothing until IsDataLoadedFromBackend sees every required flag set. Each queue
 * change is written back by resending the whole queue as JSON, with completion times formatted and
 * parsed in the fi-FI culture, and the same class also resolves prefab and sprite names, caches
 * population totals, polls for gang consumables and applies stun and enrage effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

/// <summary>
/// A MonoBehaviour singleton: the first instance to run Awake becomes Instance and is kept across
/// scene loads, and any later copy destroys its own GameObject before doing any setup.
/// </summary>
public class UnitManager : MonoBehaviour 
{
	/// <summary>
	/// Assigned only by CreateSingleton, so Instance stays null until the first instance has run
	/// Awake.
	/// </summary>
	private static UnitManager s_Instance = null;

	public static UnitManager Instance { get { return s_Instance; } }

	/// <summary>
	/// Written as the "version" field of the ongoing unit upgrade payload in SaveOngoingUpgrades.
	/// </summary>
	private static int UPGRADE_DATA_VERSION = 1;
	/// <summary>
	/// Written as the "version" field of the ongoing consumable upgrade payload in
	/// SaveOngoingConsumableUpgrades.
	/// </summary>
	private static int CONSUMABLE_UPGRADE_DATA_VERSION = 1;
	/// <summary>
	/// Written as the "version" field of the brew queue payload in SaveBrewingConsumables.
	/// </summary>
	private static int BREWING_CONSUMABLE_DATA_VERSION = 1;

	// All units. Includes hidden and restricted types like special units, leaders and enemies.
	public static readonly UnitTypes[] Units = new UnitTypes[]{ 	UnitTypes.SCALLYWAG, UnitTypes.SCOUNDRELL, 
																	UnitTypes.CLUBBER, UnitTypes.CRAZY_CANNONEER,
																	UnitTypes.FIRST_MAID, UnitTypes.SAPPER, 
																	UnitTypes.CANNON_UNIT, UnitTypes.ZEPPELIN, 
																	UnitTypes.CALICO_KONG};

	// Use to access enums from generic Enum class via Enum.GetValues(typeof(PowerupType));
	public static readonly PowerupType[] Consumables = new PowerupType[] {	PowerupType.GrenadeBomb, PowerupType.ShipSupport,
																			PowerupType.ControlBomb, PowerupType.BottleOfGrog,
																			PowerupType.FoofPowder, PowerupType.EnragePotion,
																			PowerupType.GangBottleOfGrog, PowerupType.GangBombardment, PowerupType.GangClusterBomb};

	/// <summary>
	/// Raised by LevelUpUpgrade, only when a level actually changed, with a newly built UnitUpgrade
	/// that carries the unit, upgrade type, new level and max level.
	/// </summary>
	public static System.Action<UnitUpgrade> onUpgradeValueChanged;
	/// <summary>
	/// Raised when StartBrewingConsumable queues an item and again for every item restored from the
	/// backend in LoadBrewingPowerupsFromJSON, so listeners should expect a burst right after
	/// login.
	/// </summary>
	public static System.Action<ConsumableQueueItem> onConsumableBrewStarted;
	/// <summary>
	/// Raised once per item from UpdateBrewingConsumables when its time passes, and from
	/// InstantFinishConsumableBrews when the queue is bought out with skulls.
	/// </summary>
	public static System.Action<ConsumableQueueItem> onConsumableBrewFinished;
	/// <summary>
	/// Raised by StartUpgradingConsumable and for each item restored in
	/// OnOngoingConsumableUpgradesReceived.
	/// </summary>
	public static System.Action<ConsumableQueueItem> onConsumableUpgradeStarted;
	/// <summary>
	/// Raised for a normal completion, for a skull instant finish, and also by
	/// CancelConsumableUpgrades, so listeners cannot tell a cancel from a finish through this event
	/// alone.
	/// </summary>
	public static System.Action<ConsumableQueueItem> onConsumableUpgradeFinished;

	/// <summary>
	/// Unit -&gt; upgrade type -&gt; level -&gt; stat, rebuilt from the "upgrades" dataset entry.
	/// The innermost dictionary's Count is what the upgrade code treats as the maximum level, and a
	/// stat without a "level" field is stored under key -1.
	/// </summary>
	private Dictionary<UnitTypes, Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>> upgradeStats = new Dictionary<UnitTypes, Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>>(UnitTypesComparer.Instance);
	/// <summary>
	/// Current level per unit and upgrade type. GetUpgradeLevel reads a missing unit or type as
	/// level 0, which IsLocked treats as locked.
	/// </summary>
	private Dictionary<UnitTypes, Dictionary<UpgradeType, int>> playerUpgrades = new Dictionary<UnitTypes, Dictionary<UpgradeType, int>>(UnitTypesComparer.Instance);
	/// <summary>
	/// Null until the first enemy or friend stronghold level loads; LoadDefenderUpgrades creates it
	/// then and clears it on every later load.
	/// </summary>
	private Dictionary<UnitTypes, Dictionary<UpgradeType, int>> defenderUpgrades;
	/// <summary>
	/// Ongoing timed unit upgrades. The parameterless getters (GetUpgradeUpgrading,
	/// GetUpgradeTimeLeft, GetUpgradeDuration) all read the first non-null entry.
	/// </summary>
	private List<UnitUpgrade> UpgradedUpgrades = new List<UnitUpgrade>();
	
	/// <summary>
	/// Consumable type -&gt; level -&gt; stat. Both the "powerups" and "gang_powerups" dataset
	/// entries are merged into this one dictionary, and it is never cleared, so a later (type,
	/// level) pair overwrites an earlier one.
	/// </summary>
	private Dictionary<PowerupType, Dictionary<int, PowerUpStat>> consumableStats = new Dictionary<PowerupType, Dictionary<int, PowerUpStat>>(PowerupTypeComparer.Instance);
	/// <summary>
	/// Created in Awake and filled by LoadUnitStatsFromJSON, keyed by the type each UnitStat
	/// reports.
	/// </summary>
	private Dictionary<UnitTypes, UnitStat> unitStats;
	/// <summary>
	/// Ongoing consumable upgrades. CanUpgradeConsumable refuses a new upgrade while this or the
	/// brew queue is non-empty.
	/// </summary>
	private List<ConsumableQueueItem> UpgradedConsumables = new List<ConsumableQueueItem>();
	/// <summary>
	/// Brew queue in completion order. StartBrewingConsumable chains each new item's CompletedTime
	/// onto the last item's, so the last entry's time is when the whole queue ends.
	/// </summary>
	private List<ConsumableQueueItem> BrewQueue = new List<ConsumableQueueItem>();

	// used for unit brew progress that are not yet finished
	private float totalBrewInSeconds;

	private UnitTypes m_eSelectedType;
	private UnitTypes m_eSelectedShipType;

	/// <summary>
	/// The Loaded flags below are reset before a request and set when its response arrives. Several
	/// loaders set theirs before validating the payload, so true means "a response came back", not
	/// "data exists". _unitStatsLoaded is the exception: it becomes true only after a well-formed
	/// unit payload.
	/// </summary>
	[System.NonSerialized]
	private bool _upgradeStatsLoaded;
	[System.NonSerialized]
	private bool _playerUpgradesLoaded;
	[System.NonSerialized]
	private bool _defenderUpgradesLoaded;
	[System.NonSerialized]
	private bool _unitStatsLoaded;
	[System.NonSerialized]
	private bool _unitsLoaded;
	[System.NonSerialized]
	private bool _consumableStatsLoaded;
	[System.NonSerialized]
	private bool _ongoingConsumableUpgradesLoaded;
	[System.NonSerialized]
	private bool _ongoingUnitUpgradesLoaded;
	[System.NonSerialized]
	private bool _ongoingBrewingConsumablesLoaded;

	/// <summary>
	/// Answer from the skull dialog that StartUpgradeCoroutine is waiting on: -1 means still
	/// waiting, 0 means declined and 1 means accepted. It is set by OnInstantFinishUpgradeClicked.
	/// </summary>
	private int instantFinishFeedback = -1;

	/// <summary>
	/// Added on top of the barrack counts in GetCurrentPopulation, so units still waiting for the
	/// backend already take population.
	/// </summary>
	private int requestedUnitCount; // Units created, waiting for synchronization with backend.

	/// <summary>
	/// Resources lookups keyed by full path with ordinal comparison. Failed loads are cached as
	/// null too, so a missing prefab path is only searched once until ClearCachedPrefabs runs.
	/// </summary>
	private Dictionary<string, Object> cachedPrefabs = new Dictionary<string, Object>(StringComparer.Ordinal);

	// Units in barrack
	public Dictionary<UnitTypes, ObscuredInt> dictUnits = new Dictionary<UnitTypes, ObscuredInt>(UnitTypesComparer.Instance);

	// Hashes for checking level data validity
	public static ObscuredString unitStatsDataHash;
	/// <summary>
	/// MD5 of the raw "upgrades" dataset string, recomputed each time the data is received.
	/// </summary>
	public static ObscuredString unitUpgradeDataHash;
	/// <summary>
	/// Both consumable dataset entries pass through OnConsumableStatsReceived, so this holds the
	/// hash of whichever of the two arrived last.
	/// </summary>
	public static ObscuredString consumableStatsDataHash;

	/// <summary>
	/// Dirty flag for CachedPopulation; it starts true so the first GetCurrentPopulation call
	/// computes the value.
	/// </summary>
	private bool InvalidPopulation = true;
	/// <summary>
	/// Dirty flag for CachedPopulationTraining; InvalidatePopulation sets it together with
	/// InvalidPopulation.
	/// </summary>
	private bool InvalidPopulationTraining = true;
	private int CachedPopulation;
	private int CachedPopulationTraining;

	// Gang killed enemies consumables:
	private static PowerupType[] _gangConsumableTypes = { PowerupType.GangBottleOfGrog, PowerupType.GangBombardment, PowerupType.GangClusterBomb }; // Order is important (defines confirmation order)

	/// <summary>
	/// Loop condition of GangConsumablePoll; OnDestroy clears it so the loop ends at its next
	/// check.
	/// </summary>
	private bool pollingGangConsumables;
	/// <summary>
	/// Keeps at most one gang consumable poll in flight; OnGangConsumablePollReceived clears it
	/// before any of its early returns.
	/// </summary>
	private bool requestingGangConsumableData;
	/// <summary>
	/// A cached 30-second WaitForSeconds shared by every wait in the poll loop.
	/// </summary>
	private WaitForSeconds gangConsumablePollWait = Yielders.Get(30f);
	/// <summary>
	/// Cooldown between consumable requests, in minutes. It starts at 30 and is replaced by the
	/// CONSUMABLE_REQUEST_TIME game parameter once that response arrives.
	/// </summary>
	[NonSerialized]
	private int _consumableRequestTime = 30;
	/// <summary>
	/// Arguments are the consumable type, the sending player's name and the message id from the
	/// poll response.
	/// </summary>
	internal static Action<PowerupType, string, string> OnGangConsumableReceived;

	/// Units current requested from the unit building that use the required population
	public int RequestedUnitCount
	{
		get
		{
			return requestedUnitCount;
		}
		// Every assignment, including one to the same value, drives the loading screen. A positive
		// count begins the "UnitRequestLoaded" entry, and zero or less finishes it. Nothing
		// happens to the screen if no LoadingScreen instance exists.
		set 
		{
			requestedUnitCount = value;
			
			if (LoadingScreen.instance)
			{
				if (requestedUnitCount > 0) 
				{
					LoadingScreen.instance.Begin("UnitRequestLoaded", 1.0f);
				}
				else
				{
					LoadingScreen.instance.Finish("UnitRequestLoaded");
				}
			}
		}
	}

	/// <summary>
	/// Returns false for a duplicate after queuing destruction of its GameObject, so Awake returns
	/// before any initialisation and the duplicate never subscribes to events.
	/// </summary>
	private bool CreateSingleton()
	{
		if (s_Instance != null)
		{
			GameObject.Destroy(this.gameObject);
			return false;
		}
		
		ToolKit.DontDestroyOnLoad(this.gameObject);
		s_Instance = this;
		return true;
	}

	public float TotalBrewInSeconds
	{
		get
		{
			return totalBrewInSeconds;
		}
	}

	public UnitTypes SelectedUnit
	{
		get
		{
			return m_eSelectedType;
		}
		set
		{
			m_eSelectedType = value;
		}
	}

	public UnitTypes SelectedShip
	{
		get
		{
			return m_eSelectedShipType;
		}
		set
		{
			m_eSelectedShipType = value;
		}
	}

	/// <summary>
	/// Logs an error when read before the player's upgrades have arrived, but still returns the
	/// dictionary, which may then be empty.
	/// </summary>
	public Dictionary<UnitTypes, Dictionary<UpgradeType, int>> PlayerUpgrades
	{
		get
		{
			if (this._playerUpgradesLoaded == false)
			{
				Debug.LogError("Player upgrades not loaded");
			}
			return playerUpgrades;
		}
	}

	/// <summary>
	/// Can return null before the first stronghold level has triggered LoadDefenderUpgrades.
	/// </summary>
	public Dictionary<UnitTypes, Dictionary<UpgradeType, int>> DefenderUpgrades
	{
		get
		{
			if (this._defenderUpgradesLoaded == false)
			{
				Debug.LogError("Defender upgrades not loaded");
			}
			return defenderUpgrades;
		}
	}

	/// <summary>
	/// Logs if read before the upgrade stats have arrived and returns whatever the dictionary holds
	/// at that moment.
	/// </summary>
	public Dictionary<UnitTypes, Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>> UpgradeStats
	{
		get
		{
			if (this._upgradeStatsLoaded == false)
			{
				Debug.LogError("Upgrade stats not loaded when accessing stats");
			}
			return upgradeStats;
		}
	}

	void Awake()
	{
		if (!CreateSingleton()) return;

		// Done here rather than at the field so a duplicate instance, which returns above, never
		// allocates it.
		this.unitStats = new Dictionary<UnitTypes, UnitStat>(UnitTypesComparer.Instance);

		// Preload the most common units
		ResourceManager.Preload("Units/Defensive/Defensive_Basic_Melee", null);
		ResourceManager.Preload("Units/Defensive/Defensive_Basic_Ranged", null);
		ResourceManager.Preload("Units/Defensive/Defensive_Clubber", null);
		ResourceManager.Preload("Units/Defensive/Defensive_Crazy_Cannoneer", null);

	}

	/// <summary>
	/// Each handler is subscribed and also called directly if its event already fired, so the
	/// manager loads correctly whether it starts before or after login. The gang poll coroutine
	/// starts unconditionally and waits for its own conditions.
	/// </summary>
	void Start()
	{
		GameManager.onPlayerLoaded += OnPlayerLoaded;
		if (GameManager.PlayerLoaded)
		{
			OnPlayerLoaded();
		}
		if (NetworkManager.authenticated)
		{
			OnNetworkAuthenticated();
		}
		NetworkManager.onAuthenticated += OnNetworkAuthenticated;
		StartCoroutine(GangConsumablePoll());
	}

	/// <summary>
	/// Each of the three loaders either reads the already-loaded dataset or subscribes for it and
	/// requests "/dataset" itself.
	/// </summary>
	private void OnNetworkAuthenticated()
	{
		Debug.Log("UnitManager::OnNetworkAuthenticated()");
		LoadUnitStats();
		LoadUpgradeStats();
		LoadConsumableStats();
	}

	/// <summary>
	/// Only the live singleton unsubscribes; a destroyed duplicate never subscribed in the first
	/// place.
	/// </summary>
	void OnDestroy()
	{
		if (s_Instance == this)
		{
			GameManager.onPlayerLoaded -= OnPlayerLoaded;
			NetworkManager.onAuthenticated -= OnNetworkAuthenticated;
			GameManager.OnLevelLoaded -= LevelLoaded;

			// Safeguard against scene exiting unexpectedly on load.
			LoadConfigDataRequest.OnDataLoaded -= OnUnitStatsLoaded;
			// The dataset callbacks remove themselves when they fire, so these lines matter only
			// when the object dies while a dataset request is still pending.
			LoadConfigDataRequest.OnDataLoaded -= OnUpgradeStatsLoaded;
			LoadConfigDataRequest.OnDataLoaded -= OnConsumableStatsLoaded;
		}

		// Clearing the flag is what ends GangConsumablePoll, at its next loop check.
		this.pollingGangConsumables = false;
		StopCoroutine(GangConsumablePoll());
	}

	/// <summary>
	/// The inner loop waits in 30-second steps while a poll is in flight, while the current level
	/// is not the player's own stronghold, or while GameManager exists without a player id. It then
	/// polls once and waits another step before checking again.
	/// </summary>
	private IEnumerator GangConsumablePoll()
	{
		pollingGangConsumables = true;
		while (pollingGangConsumables)
		{
			while (requestingGangConsumableData || GUIManager.Instance.GetCurrentLevelType() != LevelType.PLAYER_STRONGHOLD || (DeltaDNA.Singleton<GameManager>.Instance && string.IsNullOrEmpty(DeltaDNA.Singleton<GameManager>.Instance.PlayerId)))
			{
				yield return gangConsumablePollWait;
			}
			// Unity's overloaded null check: after a long wait the manager may have been
			// destroyed, and polling must stop then.
			if (this == null) yield break;
			ImmediateGangConsumablePoll();
			yield return gangConsumablePollWait;
		}
	}

	/// <summary>
	/// Does nothing while a previous poll is still waiting for its response; the flag is cleared in
	/// OnGangConsumablePollReceived.
	/// </summary>
	internal void ImmediateGangConsumablePoll()
	{
		if (this.requestingGangConsumableData == false)
		{
			this.requestingGangConsumableData = true;
			NetworkManager.Instance.SecureRequest(new UrlRequest("/gang_consumable/poll/" + DeltaDNA.Singleton<GameManager>.Instance.PlayerId, null, OnGangConsumablePollReceived));
		}
	}

	/// <summary>
	/// Handles the poll response by raising OnGangConsumableReceived for at most one consumable,
	/// and only when the player holds fewer than three gang consumables in total.
	/// </summary>
	private void OnGangConsumablePollReceived(string data)
	{
		if (this == null) return;
		
		this.requestingGangConsumableData = false;
		if (String.IsNullOrEmpty(data)) return;
		// Sums the held amount of each gang consumable type; a total of three or more means there
		// is no room, and the response is dropped.
		int emptySlots = 0;

		List<PowerupType> gangConsumables = Instance.GetGangConsumableTypes();
		foreach (var type in gangConsumables)
		{
			int amount = Instance.GetConsumableAmount(type);
			emptySlots += amount;
		}

		if (emptySlots >= 3) return;

		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		if (json == null)
		{
			Debug.LogWarning(name + " LoadPowerUpStatsFromJSON() got nothing");
			return;
		}
		PowerupType ct = PowerupType.NONE;
		string messageId = String.Empty;
		string pName = String.Empty;

		// The three variables are overwritten on each pass, so after the loop they describe the
		// final entry. The event fires only when that final entry has both a known type and a
		// non-empty player name, and the message id is empty if that entry has none.
		for (int i = 0, n = json.Count; i < n; i++)
		{
			JALROTIA_JSONObject j = json.list[i];

			ct = j.GetEnum("consumable_type", PowerupType.NONE);
			if (ct == PowerupType.NONE) continue;

			pName = j.GetString("player_name", String.Empty);
			if (String.IsNullOrEmpty(pName)) continue;

			messageId = j.GetString("message_id", String.Empty);
		}

		if (ct != PowerupType.NONE && pName != String.Empty)
		{
			if (OnGangConsumableReceived != null)
				OnGangConsumableReceived.Invoke(ct, pName, messageId);
		}
	}

	/// <summary>
	/// Runs after login. It subscribes LevelLoaded, starts the player upgrade load, then requests
	/// the three ongoing queues, resetting each queue's flag first. The reset makes
	/// IsDataLoadedFromBackend block Update until that queue's response arrives.
	/// </summary>
	private void OnPlayerLoaded()
	{
		Debug.Log("UnitManager::OnPlayerLoaded()");
		GameManager.OnLevelLoaded += LevelLoaded;
		LoadPlayerUpgrades();

		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		// Only an exact empty-string id stops the queue requests; LoadPlayerUpgrades above has
		// already made the same check for its own request.
		if (playerId == String.Empty)
		{
			Debug.LogError(name + ".OnPlayerLoaded() No player id!");
			return;
		}

		this._ongoingConsumableUpgradesLoaded = false;
		NetworkManager.Instance.SecureRequest(new LoadSavedDataRequest("/consumable_upgrades/" + playerId, OnOngoingConsumableUpgradesReceived));
		this._ongoingUnitUpgradesLoaded = false;
		NetworkManager.Instance.SecureRequest(new LoadSavedDataRequest("/ongoing_upgrades/" + playerId, OnOngoingUpgradesReceived));
		this._ongoingBrewingConsumablesLoaded = false;
		NetworkManager.Instance.SecureRequest(new LoadSavedDataRequest("/brewing_consumables/" + playerId, OnBrewingPowerupsReceived));

		// Config value: Consumable request time:
		NetworkManager.Instance.Request(new GameParameterRequest("CONSUMABLE_REQUEST_TIME", delegate(string data)
		{
			// The callback may arrive after the manager was destroyed.
			if (this == null) return;
			JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
			if (json != null && json["value"] != null)
			{
				// The number is truncated to whole minutes; a missing "value" field keeps the
				// previous cooldown.
				this._consumableRequestTime = (int) json["value"].n;
			}
		}, true));
	}

	#region Upgrading

	/// <summary>
	/// Hashes the raw string before parsing, so the hash reflects exactly what the dataset
	/// returned.
	/// </summary>
	private void OnUpgradeStatsReceived(string data)
	{
		unitUpgradeDataHash = ToolKit.Md5Sum(data);
		LoadUpgradeStatsFromJSON(new JALROTIA_JSONObject(data));
	}

	/// <summary>
	/// Rebuilds upgradeStats from scratch. The loaded flag is set and the dictionary cleared before
	/// validation, so a missing "upgradestats" field leaves the stats empty but marked loaded. In
	/// that case StartUpgradeCoroutine and LevelUpUpgrade find a max level of 0 and stop.
	/// </summary>
	private void LoadUpgradeStatsFromJSON(JALROTIA_JSONObject j)
	{
		this._upgradeStatsLoaded = true;
		this.upgradeStats.Clear();
		if (j == null || j.HasField("upgradestats") == false)
		{
			Debug.LogWarning(name + "LoadUpgradeStatsFromJSON() got nothing");
			return;
		}

		// names and types are parallel arrays: names[f] is the JSON key for upgrade type types[f],
		// so both must keep the same length and order.
		string[] names = new[] { "level", "hitpoints", "damage", "movementspeed", "specialactive", "specialpassive" };
		UpgradeType[] types = new[] { UpgradeType.Level, UpgradeType.Hitpoints, UpgradeType.Damage, UpgradeType.MovementSpeed, UpgradeType.SpecialActive, UpgradeType.SpecialPassive };

		var unitsJson = j.GetField("upgradestats");
		// The JSON object's implicit bool treats a missing field as false, so a missing array
		// gives zero iterations.
		for (int n = (!unitsJson) ? 0 : unitsJson.Count, i = 0; i < n; i++)
		{
			var unitJson = unitsJson.list[i];
			if (unitJson == null) continue;

			UnitTypes unit = unitJson.GetEnum("unit", UnitTypes.NONE);
			// Units whose name does not parse to a known UnitTypes value come back as NONE and are
			// skipped.
			if (unit == UnitTypes.NONE) continue;

			for (int f = 0; f < names.Length; f++)
			{
				var upgradeJSON = unitJson.GetField(names[f]);
				if (upgradeJSON == null) continue;

				for (int d = (upgradeJSON == null) ? 0 : upgradeJSON.Count, l = 0; l < d; l++)
				{
					var levelJSON = upgradeJSON.list[l];
					if (levelJSON == null) continue;

					UpgradeType upgrade = types[f];
					// The nested dictionaries are created lazily, only when a non-null level entry
					// exists, so a unit with no levels gets no entry at all.
					if (!upgradeStats.ContainsKey(unit)) upgradeStats.Add(unit, new Dictionary<UpgradeType, Dictionary<int, UpgradeStat>>(UpgradeTypeComparer.Instance));
					if (!upgradeStats[unit].ContainsKey(upgrade)) upgradeStats[unit].Add(upgrade, new Dictionary<int, UpgradeStat>());

					UpgradeStat stat = new UpgradeStat();
					stat.type = upgrade;
					// The level becomes the dictionary key; a missing "level" stores the stat
					// under -1, and a repeated level overwrites the earlier one.
					stat.level = levelJSON.GetInt("level", -1);

					stat.price.Clear();
					var priceField = levelJSON.GetField("price");
					// Newer format: "price" is an object mapping currency names to amounts.
					// keys[m] and list[m] are read as a pair. Names that do not parse as
					// InGameCurrency and values that are not numbers are skipped.
					if (priceField && priceField.IsObject)
					{
						for (int m = 0, imax = priceField.keys.Count; m < imax; m++)
						{
							var currencyName = priceField.keys[m];
							if (string.IsNullOrEmpty(currencyName)) continue;
							
							InGameCurrency currency = InGameCurrency.NONE;
							if (ToolKit.TryParseEnum(ref currency, currencyName))
							{
								var priceJSON = priceField.list[m];
								if (priceJSON.IsNumber == false) continue;
								
								stat.price.Set(currency, (int) priceJSON.n);
							}
						}
					}
					else
					{
						// Legacy
						int rum = levelJSON.GetInt("pricerum", 0);
						int gold = levelJSON.GetInt("pricegold", 0);
						int skulls = levelJSON.GetInt("priceskull", 0);
						// Older format with three flat fields: only positive amounts are stored,
						// so a free currency simply has no price entry.
						if (rum > 0) stat.price.Set(InGameCurrency.RUM, rum);
						if (gold> 0) stat.price.Set(InGameCurrency.GOLD, gold);
						if (skulls > 0) stat.price.Set(InGameCurrency.SKULLS, skulls);
					}
					
					stat.amount = levelJSON.GetInt("amount", 0);
					// Added to the player's XP by LevelUpUpgrade when this level is reached;
					// negative values are clamped to 0 there.
					stat.xpIncrease = levelJSON.GetInt("xpvalue", 0);
					// Read as minutes: StartUpgradeCoroutine adds it with AddMinutes, so a missing
					// field means a 30-minute upgrade.
					stat.upgradingTime = levelJSON.GetInt("upgradingtime", 30);

					upgradeStats[unit][upgrade][stat.level] = stat;
				}
			}
		}
	}

	/// <summary>
	/// Convenience form for weapons. For SCALLYWAG at level 2 it first tries
	/// "Weapons/Scallywag_Weapon_02".
	/// </summary>
	public void AttachWeaponPrefabForUnitType(UnitTypes type, GameObject mainUnit, int level = 1)
	{
		AttachPrefabForUnitType(type, mainUnit, "Weapons/", "_Weapon", level);
	}

	/// <summary>
	/// Passes the fixed folder "Weapons/" and uses prefabPrefix as the text inserted after the unit
	/// name.
	/// </summary>
	public void AttachPrefabForUnitType(UnitTypes type, GameObject mainUnit, string prefabPrefix, int level = 1)
	{
		AttachPrefabForUnitType(type, mainUnit, "Weapons/", prefabPrefix, level);
	}

	/// <summary>
	/// Builds folder + unit name + prefix + a two-digit level and tries Resources for it, falling
	/// back through lower levels to the name without a level suffix. The loop returns without
	/// attaching anything once level drops below -1. The first prefab found is instantiated, and
	/// each of its skinned meshes is bound to mainUnit through an Attachment component.
	/// </summary>
	public void AttachPrefabForUnitType(UnitTypes type, GameObject mainUnit, string folder, string prefix = null, int level = 1)
	{
		// Levels below 1 are raised to 1, so the search always starts at "_01" or higher.
		level = Mathf.Max(level, 1);
		if (mainUnit == null) return;

		GameObject prefab = null;
		
		StringBuilder prefabName = new StringBuilder(folder);

		Object resource;

		switch (type)
		{
			case UnitTypes.LEADER_BREWMASTER_BOB:
				prefabName.Append("Brewmaster_Bob");
				break;
			case UnitTypes.LEADER_MADAME_JUJU:
				prefabName.Append("Witch_Doctor");
				break;
			case UnitTypes.LEADER_MAXWELL:
				prefabName.Append("Maxwell");
				break;
			case UnitTypes.FIRST_MAID:
				prefabName.Append("First_Maid");
				break;
			case UnitTypes.DEFENSIVE_SCALLYWAG:
				prefabName.Append("Scallywag");
				break;
			case UnitTypes.DEFENSIVE_SCOUNDRELL:
				prefabName.Append("Scoundrel");
				break;
			case UnitTypes.DEFENSIVE_CLUBBER:
				prefabName.Append("Clubber");
				break;
			case UnitTypes.DEFENSIVE_CRAZY_CANNONEER:
				prefabName.Append("Crazy_Cannoneer");
				break;
			case UnitTypes.SCALLYWAG:
				prefabName.Append("Scallywag");
				break;
			case UnitTypes.SCOUNDRELL:
				prefabName.Append("Scoundrel");
				break;
			case UnitTypes.CLUBBER:
				prefabName.Append("Clubber");
				break;
			case UnitTypes.CRAZY_CANNONEER:
				prefabName.Append("Crazy_Cannoneer");
				break;
			case UnitTypes.LEADER_WALKER_LE_PLANC:
				prefabName.Append("Walker_De_Planc");
				break;
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
				prefabName.Append("Axe");
				break;
			// Types without a case here have no weapon prefab, and the call does nothing.
			default:
				return;
		}
		if ( prefix != null ){
			prefabName.Append(prefix);
		}
		// Placeholder that the loop overwrites: the last two characters are replaced by the level,
		// or the last three are removed once level reaches 0.
		prefabName.Append("_00");

		while (prefab == null)
		{
			if (level > 0)
			{
				// Example with level 2: "..._00" becomes "..._02", then "..._01" on the next pass,
				// then the bare name once level hits 0.
				prefabName.Length = prefabName.Length - 2;
				prefabName.Append(level.ToString("D2"));
			}
			else
			{
				prefabName.Length = prefabName.Length - 3;
			}
			level--;

			// Misses are cached as null as well, so later calls for the same name skip
			// Resources.Load.
			if (cachedPrefabs.TryGetValue(prefabName.ToString(), out resource) == false)
			{
				resource = Resources.Load(prefabName.ToString());
				cachedPrefabs.Add(prefabName.ToString(), resource);
			}

			if (resource != null)
			{
				prefab = Instantiate(resource) as GameObject;
			}

			if (level < -1) return;
		}

		if (prefab != null)
		{
			// Every SkinnedMeshRenderer in the instance gets its own Attachment whose parent is
			// the prefab root and whose target is the unit.
			SkinnedMeshRenderer[] renderers = prefab.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer r in renderers)
			{
				var attachment = r.gameObject.AddComponent<Attachment>();
				attachment.parent = prefab.transform;
				attachment.target = mainUnit;
				attachment.Attach();
			}
		}
	}

	/// <summary>
	/// Logs an error on every call, then forwards its arguments unchanged to GetPrefabForUnitType.
	/// </summary>
	public Object GetDecorativePrefabForUnitType(UnitTypes type, bool alien, int level = 0, string special = null)
	{
		Debug.LogError("This is an obsolete function and should not be used. It's just here for compiling reasons");
		return GetPrefabForUnitType(type, alien, level, special);
	}

	/// <summary>
	/// Builds a Resources path from side (Aliens or Humans), group (Leaders or Characters) and a
	/// per-type name, then loads it through ResourceManager and the prefab cache. Returns null for
	/// NONE, unmapped types, or when no prefab is found.
	/// </summary>
	public Object GetPrefabForUnitType(UnitTypes type, bool alien, int level = 0, string special = null)
	{
		if (type == UnitTypes.NONE) return null;

		Object prefab = null;

		var sb = new StringBuilder();
		if (alien) sb.Append("Aliens/");
		else sb.Append("Humans/");

		// Leaders are decided by LeaderManager.IsLeader rather than by the switch below, so a
		// leader type still needs a case there to get a name.
		if (LeaderManager.IsLeader(type))
		{
			sb.Append("Leaders/");
		}
		else
		{
			sb.Append("Characters/");
		}

		switch (type)
		{
			// {X} is a placeholder that becomes "_alien" or nothing further down, so one table
			// serves both sides.
			case UnitTypes.LEADER_BREWMASTER_BOB:	sb.Append((alien)? "Queen{X}/Queen" : "Jake{X}/Jake"); break;
			case UnitTypes.LEADER_MADAME_JUJU:		sb.Append((alien)? "Ace{X}/Ace" : "Rain{X}/Rain"); break;
			case UnitTypes.LEADER_MAXWELL:			sb.Append((alien)? "SoldierFighter{X}/SoldierFighter" : "Dylan{X}/Dylan"); break;
			case UnitTypes.LEADER_WALKER_LE_PLANC:	sb.Append((alien)? "Colonel{X}/Colonel" : "Whitmore{X}/Whitmore"); break;
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: sb.Append((alien)? "General{X}/General" : "Dikembe{X}/Dikembe"); break;
			case UnitTypes.SCALLYWAG:				sb.Append((alien)? "Soldier{X}/Soldier" : "Infantry{X}/Infantry"); break;
			case UnitTypes.SCOUNDRELL:				sb.Append((alien)? "Transporter{X}/Transporter" : "Humvee{X}/Humvee"); break;
			case UnitTypes.CLUBBER:					sb.Append((alien)? "Recon{X}/Recon" : "MoonTug{X}/MoonTug"); break;
			// Entries without a ternary use the same base name for both sides; only the inserted
			// "_alien" differs.
			case UnitTypes.CRAZY_CANNONEER:			sb.Append("Tank{X}/Tank"); break;
			case UnitTypes.CANNON_UNIT:				sb.Append((alien)? "Laser{X}/Laser" : "Laser{X}/Laser"); break; 
			case UnitTypes.CATAPULT_UNIT:			sb.Append("Catapult{X}/Catapult"); break;
			case UnitTypes.ZEPPELIN:				sb.Append("Fighter{X}/Fighter"); break;
			case UnitTypes.SAPPER:					sb.Append((alien)? "Sapper{X}/Sapper" : "AttackDrone{X}/AttackDrone"); break;
			case UnitTypes.FIRST_MAID:				sb.Append((alien)? "Heal{X}/Heal" : "MarineOne{X}/MarineOne"); break;
			case UnitTypes.CALICO_KONG:				sb.Append((alien)? "Gunship{X}/Gunship" : "SuperC17{X}/SuperC17"); break;
			// Enemy and defensive paths contain no {X}, but an alien request still gets "_alien"
			// appended after "_00" in the loop.
			case UnitTypes.EVIL_SCALLYWAG:			sb.Append("Enemies/Enemy_Scallywag"); break;
			case UnitTypes.EVIL_SCOUNDREL:			sb.Append("Enemies/Enemy_Scoundrel"); break;
			case UnitTypes.EVIL_CLUBBER:			sb.Append("Enemies/Enemy_Clubber"); break;
			case UnitTypes.EVIL_CANNON:				sb.Append("Enemies/Enemy_Canoneer"); break;
			case UnitTypes.DEFENSIVE_SCALLYWAG:		sb.Append("Defensive/Defensive_Basic_Melee"); break;
			case UnitTypes.DEFENSIVE_SCOUNDRELL:	sb.Append("Defensive/Defensive_Basic_Ranged"); break;
			case UnitTypes.DEFENSIVE_CLUBBER:		sb.Append("Defensive/Defensive_Clubber"); break;
			case UnitTypes.DEFENSIVE_CRAZY_CANNONEER:sb.Append("Defensive/Defensive_Crazy_Cannoneer"); break;
			default:								return null;
		}

		if (alien) sb.Replace("{X}", "_alien");
		else sb.Replace("{X}", string.Empty);

		// Appending a null special string adds nothing.
		sb.Append(special);

		// Base length after adding the base prefab name.
		int nameBaseLength = sb.Length;
		// Example: SCALLYWAG with alien true and no special gives
		// "Aliens/Characters/Soldier_alien/Soldier_00_alien"; with alien false it gives
		// "Humans/Characters/Infantry/Infantry_00".
		while (prefab == null)
		{
			// Reset to the base prefix (Defensive_Basic_Cannon)
			sb.Length = nameBaseLength;
			// Add extension which represent certain level ex. _00 / _01
			sb.Append("_00");
			if (alien) sb.Append("_alien");

			// The suffix written above is always "_00"; level only limits the number of passes.
			// With the default level 0 there is one lookup, and a miss makes the next pass return
			// null.
			level--;
			if (level < -1) return null;

			// Try to load the unit's model from Resources.
			string modelName = sb.ToString();
			// Null results are cached too, so a repeated request for a missing model costs only a
			// dictionary lookup.
			if (cachedPrefabs.TryGetValue(modelName, out prefab) == false)
			{
				prefab = ResourceManager.Load(modelName);
				cachedPrefabs.Add(modelName, prefab);
			}
		}

		return prefab;
	}

	/// <summary>
	/// Destroys every cached non-null object, then empties the cache, so the next lookup loads from
	/// Resources again.
	/// </summary>
	public void ClearCachedPrefabs()
	{
		foreach(var item in cachedPrefabs.Values)
		{
			if (item == null) continue;
			Object.Destroy(item);
		}
		cachedPrefabs.Clear();
	}

	/// <summary>
	/// Clears the loaded flag before the request so getters and IsDataLoadedFromBackend treat
	/// upgrades as pending until the response arrives.
	/// </summary>
	private void LoadPlayerUpgrades()
	{
		this._playerUpgradesLoaded = false;
		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		if (playerId == string.Empty)
		{
			Debug.LogError(name + ".LoadPlayerUpgrades() No player id!");
			return;
		}

		NetworkManager.Instance.Request(new LoadSavedDataRequest("/upgrades/" + playerId, OnPlayerUpgradesReceived));
	}

	/// <summary>
	/// The parse coroutine never yields except to exit, so StartCoroutine runs all of it
	/// immediately, inside this callback.
	/// </summary>
	private void OnPlayerUpgradesReceived(string data)
	{
		StartCoroutine(LoadPlayerUpgradesFromJSON(new JALROTIA_JSONObject(data)));
	}

	/// <summary>
	/// The flag is set and the dictionary cleared before validation, so a null response leaves the
	/// player with no upgrades but marked as loaded.
	/// </summary>
	private IEnumerator LoadPlayerUpgradesFromJSON(JALROTIA_JSONObject j)
	{
		this._playerUpgradesLoaded = true;
		this.playerUpgrades.Clear();

		if (j == null || j.type == JALROTIA_JSONObject.Type.NULL)
		{
			Debug.LogWarning(name + "LoadPlayerUpgradesFromJSON() got nothing");
			yield break;
		}

		var upgrades = j.GetField("upgrades");

		for (int i = 0, imax = upgrades.Count; i < imax; i++)
		{
			var obj = upgrades.list[i];
			UnitTypes unit = obj.GetEnum("unit", UnitTypes.NONE);
			if (unit == UnitTypes.NONE) continue;

			UpgradeType type = obj.GetEnum("type", UpgradeType.NONE);
			if (type == UpgradeType.NONE) continue;

			// A missing level is stored as -1; later entries for the same unit and type overwrite
			// earlier ones.
			int level = obj.GetInt("level", -1);
			Dictionary<UpgradeType, int> upgrade;
			if (playerUpgrades.TryGetValue(unit, out upgrade) == false)
			{
				upgrade = new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance);
				upgrade.Add(type, level);
				playerUpgrades.Add(unit, upgrade);
			}
			else
			{
				upgrade[type] = level;
			}
		}

		// We need in all sitations
		// Needed or not, added scallywags with lvl 1
		Dictionary<UpgradeType, int> scallywag;
		// Guarantees the starting unit exists. The check is on the unit key only, so if SCALLYWAG
		// has any entry nothing is added. Otherwise Level 1 is set locally and also posted to the
		// backend through AddUpgrade.
		if (playerUpgrades.TryGetValue(UnitTypes.SCALLYWAG, out scallywag) == false)
		{
			scallywag = new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance);
			scallywag.Add(UpgradeType.Level, 1);
			playerUpgrades.Add(UnitTypes.SCALLYWAG, scallywag);
			Debug.Log("Unlocked scallywags for the player");
			AddUpgrade(UnitTypes.SCALLYWAG, UpgradeType.Level, 1);
		}
	}
	
	/// <summary>
	/// Either reads the dataset at once if it is already loaded, or subscribes and requests it. The
	/// stat flag stays false until LoadUnitStatsFromJSON succeeds.
	/// </summary>
	private void LoadUnitStats()
	{
		this._unitStatsLoaded = false;
		if (LoadConfigDataRequest.dataLoaded)
		{
			OnUnitStatsLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnUnitStatsLoaded;
			NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
		}
	}

	/// <summary>
	/// Unsubscribes first so this handler runs only once per load, even if OnDataLoaded fires
	/// again.
	/// </summary>
	private void OnUnitStatsLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnUnitStatsLoaded;
		LoadConfigDataRequest.GetDatasetValue("unitstats", OnUnitStatsReceived);
	}
	
	private void OnUnitStatsReceived(string data)
	{
		unitStatsDataHash = ToolKit.Md5Sum(data);
		LoadUnitStatsFromJSON(new JALROTIA_JSONObject(data));
	}

	/// <summary>
	/// Merges parsed units into unitStats without clearing it. _unitStatsLoaded becomes true only
	/// when the payload has a "version" and a "units" list; otherwise it stays false, and
	/// IsDataLoadedFromBackend keeps Update idle.
	/// </summary>
	void LoadUnitStatsFromJSON(JALROTIA_JSONObject j)
	{
		if (j == null)
		{
			Debug.LogError("LoadUnitStatsFromJSON() got nothing");
			return;
		}
		int version = 0;
		if (!j.GetField(ref version, "version"))
		{
			return;
		}
		
		JALROTIA_JSONObject units = j.GetField("units");
		if (units == null || units.list == null) return;
		for (int i = 0; i < units.list.Count; i++)
		{
			JALROTIA_JSONObject item = units[i];
			if (item == null) continue;
			// The payload version is handed to UnitStat.CreateFromJson. Entries are keyed by the
			// type the stat reports, later duplicates overwrite earlier ones, and null results are
			// skipped.
			UnitStat st = UnitStat.CreateFromJson(item, version);
			if (st != null)
				unitStats[st.type] = st;
		}

		this._unitStatsLoaded = true;
	}

#endregion Upgrading

	// Load upgrade stat info from backend
	private void LoadUpgradeStats()
	{
		// Same pattern as LoadUnitStats, reading the "upgrades" entry of the shared dataset.
		this._upgradeStatsLoaded = false;
		if (LoadConfigDataRequest.dataLoaded)
		{
			OnUpgradeStatsLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnUpgradeStatsLoaded;
			NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
		}
	}
	
	private void OnUpgradeStatsLoaded()
	{
		// One-shot handler; unsubscribing first keeps repeated OnDataLoaded events from reparsing.
		LoadConfigDataRequest.OnDataLoaded -= OnUpgradeStatsLoaded;
		LoadConfigDataRequest.GetDatasetValue("upgrades", OnUpgradeStatsReceived);
	}

	/// <summary>
	/// Looks up unit, then upgrade type, then level. Returns null with a warning when any of the
	/// three keys is missing, so callers must handle null.
	/// </summary>
	public UpgradeStat GetUpgradeStat(UnitTypes unit, UpgradeType upgrade, int level)
	{
		if (this._upgradeStatsLoaded == false)
		{
			Debug.LogError("Upgrade stats not loaded when starting upgrade");
		}

		if (upgradeStats == null)
		{
			Debug.LogWarning("upgrade stats not yet received");
			return null;
		}

		Dictionary<UpgradeType, Dictionary<int, UpgradeStat>> stat;
		Dictionary<int, UpgradeStat> stat2;
		UpgradeStat ustat;

		if (upgradeStats.TryGetValue(unit, out stat) && stat.TryGetValue(upgrade, out stat2) && stat2.TryGetValue(level, out ustat))
		{
			return ustat;
		}
		else
		{
			// Missing upgrade stat
			Debug.LogWarning("Couldnt find upgrade for Unit: " + unit.ToString() + " Upgrade: " + upgrade.ToString() + " Level: " + level);
		}

		return null;
	}

	/// <summary>
	/// Returns 0 when the unit or upgrade type has no entry. For UpgradeType.Level this 0 is what
	/// IsLocked reads as locked.
	/// </summary>
	private int GetUpgradeLevel(UnitTypes unit, UpgradeType upgrade)
	{
		if (this._playerUpgradesLoaded == false)
		{
			Debug.LogError("GetUpgradeLevel: Player upgrades not loaded");
		}

		Dictionary<UpgradeType, int> upgradeType;
		if (playerUpgrades.TryGetValue(unit, out upgradeType))
		{
			int level;
			if (upgradeType.TryGetValue(upgrade, out level))
			{
				return level;
			}
		}

		return 0;
	}

	/// <summary>
	/// Sends the absolute level, not an increment, with enum names upper-cased. No callback is
	/// attached, so the local dictionaries are not updated from the response.
	/// </summary>
	public void AddUpgrade(UnitTypes unit, UpgradeType upgrade, int level)
	{
		var json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("type", upgrade.ToString().ToUpper());
		json.AddField("unit", unit.ToString().ToUpper());
		json.AddField("level", level);

		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		NetworkManager.Instance.Request(new UpgradeAddRequest(playerId, new System.Collections.Hashtable {
			{"id", playerId},
			{"data", json.Print()}
		}));
	}

	/// <summary>
	/// Gate for Update and the save methods. Defender upgrades are required only while in an enemy
	/// or friend stronghold. _unitsLoaded is set only through the public LoadUnits, so something
	/// outside this class must call it before any queue advances. The ongoing consumable upgrade
	/// flag is not part of this check; its own updater and saver test it.
	/// </summary>
	public bool IsDataLoadedFromBackend()
	{
		if (!DeltaDNA.Singleton<GameManager>.Instance)
			return false;

		if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null)
		{
			if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD ||
				DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
			{
				if (!this._defenderUpgradesLoaded)
					return false;
			}
		}
		if (!_ongoingBrewingConsumablesLoaded)
			return false;
		if (!_ongoingUnitUpgradesLoaded)
			return false;
		if (!_ongoingBrewingConsumablesLoaded)
			return false;

		return this._playerUpgradesLoaded &&
				this._consumableStatsLoaded &&
				this._unitStatsLoaded &&
				this._upgradeStatsLoaded &&
				this._unitsLoaded;
	}

	/// <summary>
	/// Runs every frame but does nothing until all backend data is in; each updater then also
	/// checks its own flags.
	/// </summary>
	void Update()
	{
		if (!IsDataLoadedFromBackend()) return;
		UpdateUpgrades();
		UpdateConsumableUpgrades();
		UpdateBrewingConsumables();
	}

	#region All Upgrades

	/// <summary>
	/// Walks the list backwards so removing a finished entry does not shift entries still to be
	/// visited. Finished upgrades are levelled up and removed, the remaining list is saved once,
	/// and finish particles play on the first blacksmith found.
	/// </summary>
	private void UpdateUpgrades()
	{
		if (this._ongoingUnitUpgradesLoaded == false) return;
		if (this._upgradeStatsLoaded == false) return;

		bool removedFromQueue = false;
		for (int i = UpgradedUpgrades.Count - 1; i >= 0; i--)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;

			// Completion is compared with server time from NetworkManager rather than the device
			// clock.
			if (NetworkManager.Instance.IsTimePassed(NetworkManager.Now, item.UpgradingComplete))
			{
				LevelUpUpgrade(item.unitType, item.upgradeType);
				UpgradedUpgrades.Remove(item);
				removedFromQueue = true;
			}
		}

		if (removedFromQueue)
		{
			SaveOngoingUpgrades();

			//play the finished particles
			for (int i = 0; i < Building.AllInstances.Count; i++)
			{
				BuildingBlacksmith bb = Building.AllInstances[i] as BuildingBlacksmith;
				if (bb)
				{
					bb.PlayInstaFinishParticles();
					break;
				}
			}
		}
	}
	#endregion All Upgrades

	#region Consumable Upgrades

	/// <summary>
	/// Same backward walk as UpdateUpgrades. Each finished item only bumps the ConsumablesUpgraded
	/// counter through LevelUpConsumable and raises the finished event, then the remaining list is
	/// saved once.
	/// </summary>
	private void UpdateConsumableUpgrades()
	{
		if (this._ongoingConsumableUpgradesLoaded == false) return;

		bool removedFromQueue = false;
		for (int i = UpgradedConsumables.Count - 1; i >= 0; i--)
		{
			ConsumableQueueItem item = UpgradedConsumables[i];
			if (NetworkManager.Instance.IsTimePassed(NetworkManager.Now, item.CompletedTime))
			{
				LevelUpConsumable(item.Type);
				UpgradedConsumables.Remove(item);
				
				if (onConsumableUpgradeFinished != null)
					onConsumableUpgradeFinished(item);

				removedFromQueue = true;
			}
		}

		if (removedFromQueue)
		{
			SaveOngoingConsumableUpgrades();
		}
	}

	/// <summary>
	/// Each finished brew is reported to the backend as a purchase of one consumable and removed.
	/// RemoveFromBrewQueue resets the total brew time when the queue empties, and the remaining
	/// queue is saved once.
	/// </summary>
	private void UpdateBrewingConsumables()
	{
		if (this._ongoingBrewingConsumablesLoaded == false) return;

		bool removedFromQueue = false;
		for (int i = BrewQueue.Count - 1; i >= 0; i--)
		{
			ConsumableQueueItem item = BrewQueue[i];
			if (NetworkManager.Instance.IsTimePassed(NetworkManager.Now, item.CompletedTime))
			{
				ConsumablePurchased(item.Type, 1);
				RemoveFromBrewQueue(item);

				if (onConsumableBrewFinished != null)
					onConsumableBrewFinished(item);

				removedFromQueue = true;
			}
		}

		if (removedFromQueue)
		{
			SaveBrewingConsumables();
		}
	}

	#endregion Consumable Upgrades

	#region Data Save

	/// <summary>
	/// Sends the whole ongoing list, replacing the saved set. Nothing is sent until both the
	/// ongoing list has come from the backend and IsDataLoadedFromBackend passes, so an empty local
	/// list can never overwrite saved upgrades before they were read.
	/// </summary>
	private void SaveOngoingUpgrades()
	{
		if (this._ongoingUnitUpgradesLoaded == false) return;

		if (!IsDataLoadedFromBackend()) return;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("version", UPGRADE_DATA_VERSION);
		JALROTIA_JSONObject upgrades = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
		json.AddField("upgrades", upgrades);

		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade u = UpgradedUpgrades[i];
			if (u == null) continue;
			JALROTIA_JSONObject json2 = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			json2.AddField("unit_type", u.unitType.ToString());
			json2.AddField("upgrade_type", u.upgradeType.ToString());
			json2.AddField("level", u.level);
			json2.AddField("max_level", u.maxLevel);
			json2.AddField("upgrade_time", u.upgradeTime);
			// Save DateTime in a known format that Parse can reliably output.
			json2.AddField("completed_time", u.UpgradingComplete.ToString(new CultureInfo("fi-FI")));
			upgrades.Add(json2);
		}

		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		NetworkManager.Instance.SecureRequest(new UpgradeOngoingRequest(playerId, new System.Collections.Hashtable {
			{"id", DeltaDNA.Singleton<GameManager>.Instance.PlayerId},
			{"data", json.Print()}
		}));
	}


	/// <summary>
	/// Marks the list as loaded first. A response without "upgrades" keeps the current list instead
	/// of clearing it.
	/// </summary>
	private void OnOngoingUpgradesReceived(string obj)
	{
		this._ongoingUnitUpgradesLoaded = true;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(obj);
		if (json == null || json.HasField("upgrades") == false)
		{
			return;
		}

		UpgradedUpgrades.Clear();

		foreach (JALROTIA_JSONObject upgrade in json["upgrades"].list)
		{
			UnitUpgrade u = new UnitUpgrade();
			// A missing unit_type becomes NONE and the entry is dropped below; a missing
			// upgrade_type defaults to Damage.
			u.unitType = upgrade.HasField("unit_type") ? (UnitTypes)Enum.Parse(typeof(UnitTypes), upgrade["unit_type"].str) : UnitTypes.NONE;
			u.upgradeType = upgrade.HasField("upgrade_type") ? (UpgradeType)Enum.Parse(typeof(UpgradeType), upgrade["upgrade_type"].str) : UpgradeType.Damage;
			u.level = upgrade.HasField("level") ? (int) upgrade["level"].n : -1;
			u.maxLevel = upgrade.HasField("max_level") ? (int) upgrade["max_level"].n : -1;
			u.upgradeTime = upgrade.HasField("upgrade_time") ? upgrade["upgrade_time"].n : 0;
			DateTime timestamp = DateTime.MinValue;
			// An unreadable completion time is replaced by the current server time, so the next
			// Update finishes that upgrade at once.
			if (upgrade.HasField("completed_time") && DateTime.TryParse(upgrade["completed_time"].str, new CultureInfo("fi-FI"), DateTimeStyles.None, out timestamp))
			{
				u.UpgradingComplete = timestamp;
			}
			else
			{
				Debug.LogError("FAILED TO LOAD UPGRADE END TIME, SHIT WILL HIT THE FAN! Saved value was: " + (!upgrade.HasField("completed_time") ? "null" : upgrade["completed_time"].str));
				u.UpgradingComplete = NetworkManager.Now; // Instant upgrade.
			}
			if (u.unitType != UnitTypes.NONE)
			{
				UpgradedUpgrades.Add(u);
			}
		}
	}

	/// <summary>
	/// Skips a duplicate request for an upgrade already running; the coroutine does the waiting,
	/// the payment and the queuing.
	/// </summary>
	public void StartUpgrading(UnitTypes unit, UpgradeType upgradeType, UpgradeUnitPanel upgradePanel, System.Action callback = null)
	{
		// If this upgrade is currently ongoing there is nothing to do.
		if (IsUpgrading(unit, upgradeType)) return;
		StartCoroutine(StartUpgradeCoroutine(unit, upgradeType, upgradePanel, callback));
	}

	/// <summary>
	/// Waits frame by frame until upgrade stats and player upgrades are loaded, then checks for a
	/// duplicate again, because two calls made before loading can both pass the first check.
	/// </summary>
	private IEnumerator StartUpgradeCoroutine(UnitTypes unit, UpgradeType upgradeType, UpgradeUnitPanel upgradePanel, System.Action callback = null)
	{
		// Wait until the upgrade stats and the player upgrades have been loaded.
		while (this._upgradeStatsLoaded == false || this._playerUpgradesLoaded == false)
		{
			yield return null;
		}

		// Another extra... should not happen...
		if (IsUpgrading(unit, upgradeType))
		{
			// After the wait, another call may already have queued this same upgrade.
			yield break;
		}

		// If another upgrade is ongoing then we support skipping it for a skull cost.
		if (IsUpgrading())
		{
			// Another upgrade is running. The player is offered to finish it for skulls, and the
			// coroutine polls instantFinishFeedback every 0.2 seconds until the dialog answers. A
			// 0 answer cancels the new upgrade.
			var instantFinishPanel = GUIManager.Instance.ShowFinishUnitUpgrade();
			UseSkullsDialog dia = instantFinishPanel.GetComponent<UseSkullsDialog>();
			if (dia)
			{
				dia.OnClicked += OnInstantFinishUpgradeClicked;
			}
			// Wait for the response of the outsource dialog.
			this.instantFinishFeedback = -1;

			// Await user input.
			while (instantFinishFeedback == -1)
			{
				// instantFinishFeedback is reset to -1 just before this loop, so an answer left
				// over from an earlier dialog is not read.
				yield return Yielders.Get(0.2f);
			}

			// Player choose not to instant finish the other upgrade.
			if (instantFinishFeedback == 0) yield break;

			// InstantFinishUpgrade charges the skulls for the running upgrade. If it fails while
			// something is still upgrading, the new upgrade is abandoned.
			var currentUpgrade = GetUpgradeUpgrading();
			bool result = InstantFinishUpgrade(currentUpgrade.unitType, currentUpgrade.upgradeType);

			// Something wrong there, a upgrade should be in ongoing.
			if (result == false && IsUpgrading()) yield break;
		}

		// The number of level entries is used as the maximum level; with no stats for this unit
		// and type the coroutine simply ends.
		int maxLevel = 0;
		Dictionary<int, UpgradeStat> UpgradeValues = null;
		if (upgradeStats.ContainsKey(unit) && upgradeStats[unit].ContainsKey(upgradeType))
		{
			UpgradeValues = upgradeStats[unit][upgradeType];
			maxLevel = UpgradeValues.Count;
		}
		if (maxLevel <= 0 || UpgradeValues == null) yield break;

		int currentLevel = 0;
		if (playerUpgrades.ContainsKey(unit) && playerUpgrades[unit].ContainsKey(upgradeType))
		{
			currentLevel = playerUpgrades[unit][upgradeType];
		}
		// The next level is looked up by the key currentLevel + 1 and is refused once that reaches
		// the entry count. With 5 entries, a unit at level 3 can start level 4, but a unit at
		// level 4 stops here.
		if (currentLevel + 1 >= maxLevel) yield break;

		var priceData = new PriceData(UpgradeValues[currentLevel + 1].price);
		// The buff is a price multiplier, and 1 means no discount.
		double discount = BuffManager.Instance.GetBuffAmountByType(true, buffYieldType.UPGRADE_DISCOUNT);
		if (discount != 1)
		{
			// Only discounting rum and gold, skulls are yet not discounted.
			int originalPrice = 0;
			// Only rum and gold are scaled, truncated to whole units. Example: a 999 rum price
			// with a 0.9 multiplier becomes 899.
			priceData.TryGetPrice(InGameCurrency.RUM, out originalPrice);
			if (originalPrice != 0)
			{
				priceData.Set(InGameCurrency.RUM, (int)(originalPrice * discount));
			}

			originalPrice = 0;
			priceData.TryGetPrice(InGameCurrency.GOLD, out originalPrice);
			if (originalPrice != 0)
			{
				priceData.Set(InGameCurrency.GOLD, (int)(originalPrice * discount));
			}
		}

		// When short of currency, the not-enough dialog stays open while the coroutine waits. The
		// price is checked again afterwards because the player may have bought currency meanwhile.
		if (priceData.HasEnough() == false)
		{
			UIPanel panel = GUIManager.Instance.ShowNotEnoughDialog(priceData);

			while (GUIManager.Instance.NotEnoughDialogOpen)
			{
				yield return null;
			}

			if (panel) Destroy(panel.gameObject);
		}

		// Still short after the dialog: show an error and abandon the upgrade.
		if (priceData.HasEnough() == false)
		{
			string msg = Language.Get("ERROR_OUT_OF_PLASMA", "Errors");
			GUIManager.Instance.ShowImportantMessage(msg);
			yield break;
		}

		// User has all the skulls needed:
		priceData.Use();

		// Stat time is in minutes. Example: 30 gives upgradeTime 1800 seconds and a completion
		// time 30 server-minutes from now.
		int upgradeTime = UpgradeValues[currentLevel + 1].upgradingTime;

		UnitUpgrade toUpgrade = new UnitUpgrade();
		toUpgrade.unitType = unit;
		toUpgrade.level = currentLevel + 1;
		toUpgrade.maxLevel = maxLevel;
		toUpgrade.upgradeType = upgradeType;
		toUpgrade.upgradeTime = upgradeTime * 60f;
		toUpgrade.UpgradingComplete = NetworkManager.Now.AddMinutes(upgradeTime);

		// Added locally first, then the whole list is sent.
		UpgradedUpgrades.Add(toUpgrade);
		SaveOngoingUpgrades();
	}

	/// <summary>
	/// Records the dialog answer that StartUpgradeCoroutine is polling for: 1 when apply was
	/// clicked, 0 otherwise.
	/// </summary>
	internal void OnInstantFinishUpgradeClicked(UseSkullsDialog dialog)
	{
		if (dialog.WasApplyClicked) this.instantFinishFeedback = 1;
		else this.instantFinishFeedback = 0;
	}

	/// <summary>
	/// Finishes whichever ongoing upgrade comes first, or returns false when there is none.
	/// </summary>
	public bool InstantFinishUpgrade()
	{
		var upgr = GetUpgradeUpgrading();
		return upgr != null && InstantFinishUpgrade(upgr.unitType, upgr.upgradeType);
	}

	/// <summary>
	/// Prices the remaining minutes in skulls with TimeToSkulls. The absolute value makes the
	/// result independent of CompareTimeStamp's argument order. If affordable, it logs the spend,
	/// levels up, removes and saves, logs the new level, and deducts skulls last. Otherwise it
	/// shows the shortfall and returns false.
	/// </summary>
	public bool InstantFinishUpgrade(UnitTypes unit, UpgradeType upgradeType)
	{
		if (!IsUpgrading(unit, upgradeType)) return false;
		var upg = UpgradedUpgrades.Find(item => item.unitType == unit && item.upgradeType == upgradeType);
		if (upg != null)
		{
			DateTime time = NetworkManager.Now;
			float minutesLeft = Mathf.Abs((float) NetworkManager.Instance.CompareTimeStamp(time, upg.UpgradingComplete).TotalMinutes);
			int skulls = NetworkManager.Instance.TimeToSkulls(minutesLeft, false);
			if (DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skulls)
			{
				PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.UpgradeTroops, skulls, true, unit.ToString());
				
				LevelUpUpgrade(unit, upgradeType);
				UpgradedUpgrades.Remove(upg);
				SaveOngoingUpgrades();

				// Called after LevelUpUpgrade so the event reports the level just reached.
				PirateEventCreator.InstantUnitUpgrade(unit, upgradeType, GetUpgradeLevel(unit, upgradeType), skulls);

				DeltaDNA.Singleton<GameManager>.Instance.Skulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls - skulls;
				return true;
			}
			else
			{
				GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - DeltaDNA.Singleton<GameManager>.Instance.Skulls);
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first non-null ongoing upgrade, or null when none is running.
	/// </summary>
	public UnitUpgrade GetUpgradeUpgrading()
	{
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			if (UpgradedUpgrades[i] == null) continue;
			return UpgradedUpgrades[i];
		}
		return null;
	}

	/// <summary>
	/// Remaining time of the first ongoing upgrade, or zero when there is none.
	/// </summary>
	internal TimeSpan GetUpgradeTimeLeft()
	{
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;
			return NetworkManager.Instance.CompareTimeStamp(item.UpgradingComplete, NetworkManager.Now);
		}
		return new TimeSpan(0,0,0);
	}

	/// <summary>
	/// Remaining time for one specific upgrade; default(TimeSpan), which is zero, when it is not
	/// running.
	/// </summary>
	public TimeSpan GetUpgradeTimeLeft(UnitTypes unit, UpgradeType upgradeType)
	{
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;
			if (item.unitType != unit) continue;
			if (item.upgradeType != upgradeType) continue;
			return NetworkManager.Instance.CompareTimeStamp(item.UpgradingComplete, NetworkManager.Now);
		}
		return new TimeSpan();
	}

	/// <summary>
	/// Total length in seconds of the first ongoing upgrade, as stored by StartUpgradeCoroutine
	/// (minutes × 60) or restored from "upgrade_time".
	/// </summary>
	internal float GetUpgradeDuration()
	{
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;
			return item.upgradeTime;
		}
		return 0;
	}

	public float GetUpgradeDuration(UnitTypes unit, UpgradeType upgradeType)
	{
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;
			if (item.unitType != unit) continue;
			if (item.upgradeType != upgradeType) continue;
			return item.upgradeTime;
		}
		return 0;
	}

	/// <summary>
	/// Unlike the parameterless IsUpgrading, this answers from the list even before all backend
	/// data has loaded.
	/// </summary>
	public bool IsUpgrading(UnitTypes unit, UpgradeType upgradeType)
	{
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;
			if (item.unitType == unit &&
			    item.upgradeType == upgradeType)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Raises the stored level by one, up to the number of stat entries. It then grants XP from
	/// that level's stat, counts a mission stat, raises onUpgradeValueChanged and posts the new
	/// absolute level. A unit or upgrade type with no entry yet goes to level 1. Example: with 5
	/// entries, level 5 stays 5 and nothing is sent.
	/// </summary>
	public void LevelUpUpgrade(UnitTypes unit, UpgradeType upgradeType)
	{
		// Both load checks only log; the method carries on with whatever data is present.
		if (this._upgradeStatsLoaded == false)
		{
			Debug.LogError("LevelUpUpgrade: Upgrade stats not loaded when starting upgrade");
		}
		if (this._playerUpgradesLoaded == false)
		{
			Debug.LogError("LevelUpUpgrade: Player upgrades not loaded");
		}

		bool changedUpgrade = false;

		if (unit == UnitTypes.NONE)
		{
			return;
		}

		int maxLevel = 0;
		Dictionary<int, UpgradeStat> UpgradeValues;
		if (upgradeStats.ContainsKey(unit) && upgradeStats[unit].ContainsKey(upgradeType))
		{
			UpgradeValues = upgradeStats[unit][upgradeType];
			maxLevel = UpgradeValues.Count;
		}
		if (maxLevel <= 0) return;

		int currentLevel = 0;

		if (PlayerUpgrades.ContainsKey(unit))
		{
			if (PlayerUpgrades[unit].ContainsKey(upgradeType))
			{
				currentLevel = PlayerUpgrades[unit][upgradeType];
				if (currentLevel + 1 <= maxLevel)
				{
					currentLevel++;
					PlayerUpgrades[unit][upgradeType] = currentLevel;
					changedUpgrade = true;
				}
			}
			else
			{
				if ((currentLevel + 1) <= maxLevel)
				{
					currentLevel++;

					playerUpgrades[unit][upgradeType] = currentLevel;
					changedUpgrade = true;
				}
			}
		}
		else
		{
			// First upgrade of any kind for this unit: a fresh dictionary is created holding only
			// this upgrade at level 1.
			playerUpgrades[unit] = new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance);
			playerUpgrades[unit][upgradeType] = 1;

			currentLevel = 1;
			changedUpgrade = true;
		}

		if (changedUpgrade)
		{

			// Unit is upgraded...

			UpgradeStat upgradeStat = GetUpgradeStat(unit, upgradeType, currentLevel);
			if (upgradeStat != null)
				DeltaDNA.Singleton<GameManager>.Instance.XP += Mathf.Max (0, upgradeStat.xpIncrease);

			if (MissionManager.Instance)
				MissionManager.Instance.IncStat(MissionManager.StatsTypes.UNITS_UPGRADED, 1);

			if (onUpgradeValueChanged != null)
			{
				UnitUpgrade upg = new UnitUpgrade();
				if (upg != null)
				{
					upg.unitType = unit;
					upg.upgradeType = upgradeType;
					upg.level = currentLevel;
					upg.maxLevel = maxLevel;
					onUpgradeValueChanged(upg);
				}
			}

			AddUpgrade(unit, upgradeType, currentLevel);
		}
	}
	#endregion Data Save

	#region Attributes

	/// <summary>
	/// Returns -1 for NONE or when no level stats exist, and a fixed 3.0 while any main tutorial is
	/// unfinished. Otherwise the stat's training time is scaled by the building speed factor, so 60
	/// with a factor of 0.5 gives 30. A level of -1 means the unit's current level.
	/// </summary>
	public float GetTrainingTime(UnitTypes type, int level = -1)
	{
		if (type == UnitTypes.NONE) return -1.0f;
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			return 3.0f;
		var us = GetUnitLevelStats(type, level);
		if (us == null)
		{
			Debug.LogWarning("GetTrainingTime unit stats is null for " + type.ToString());
			return -1;
		}
		float factor = BuildingManager.Instance.GetUnitTrainingSpeedFactor();
		return us.trainingTime * factor;
	}
	#endregion Attributes

	#region Consumables

	/// <summary>
	/// Same dataset pattern as LoadUnitStats, for consumable stats.
	/// </summary>
	private void LoadConsumableStats()
	{
		this._consumableStatsLoaded = false;
		if (LoadConfigDataRequest.dataLoaded)
		{
			OnConsumableStatsLoaded();
		}
		else
		{
			LoadConfigDataRequest.OnDataLoaded += OnConsumableStatsLoaded;
			NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset", false, 1000));
		}
	}

	/// <summary>
	/// Both entries go to the same parser and merge into consumableStats; the gang entry must
	/// therefore also use the "powerups" key.
	/// </summary>
	private void OnConsumableStatsLoaded()
	{
		LoadConfigDataRequest.OnDataLoaded -= OnConsumableStatsLoaded;
		LoadConfigDataRequest.GetDatasetValue("powerups", OnConsumableStatsReceived);
		LoadConfigDataRequest.GetDatasetValue("gang_powerups", OnConsumableStatsReceived);
		
	}

	private void OnConsumableStatsReceived(string data)
	{
		consumableStatsDataHash = ToolKit.Md5Sum(data);
		LoadConsumableStatsFromJSON(new JALROTIA_JSONObject(data));
	}

	/// <summary>
	/// Merges entries into consumableStats without clearing it, so both datasets accumulate. The
	/// flag is set before validation. Entries with a missing or unknown type are skipped with a
	/// warning.
	/// </summary>
	private void LoadConsumableStatsFromJSON(JALROTIA_JSONObject j)
	{
		this._consumableStatsLoaded = true;

		if (j == null || j["powerups"] == null)
		{
			Debug.LogWarning(name + "LoadPowerUpStatsFromJSON() got nothing");
			return;
		}

		foreach (JALROTIA_JSONObject item in j["powerups"].list)
		{
			if (item["type"] == null) continue;

			PowerupType t = PowerupType.GrenadeBomb;

			var tField = item["type"];
			if (tField == null || tField.IsString == false) continue;
			if (ToolKit.TryParseEnum(ref t, tField.str) == false)
			{
				Debug.LogWarning("Consumable not defined " + tField.str);
				continue;
			}

			// The level key comes straight from "level" and is used with the type to place the
			// stat.
			int lvl = (int) item["level"].n;
			PowerUpStat stat = new PowerUpStat();
			stat.effect = item.HasField("effect") ? (int) item["effect"].n : 0;
			stat.levelReq = item.HasField("levelrequirement") ? (int) item["levelrequirement"].n : 0;
			stat.upgradeCost = item.HasField("upgradecost") ? (int) item["upgradecost"].n : 0;
			var catField = item.GetField("category");
			if (catField != null && catField.IsString)
			{
				ToolKit.TryParseEnum(ref stat.category, catField.str);
			}
			stat.price = item.HasField("price") ? (int) item["price"].n : 0;
			stat.brewtimeInSec = item.HasField("brew_time_in_sec") ? (int) item["brew_time_in_sec"].n : 0;
			stat.upgradeToInMin = item.HasField("upgrade_to_time_in_min") ? (int) item["upgrade_to_time_in_min"].n : 0;
			stat.areaOfEffect = item.HasField("area_of_effect") ? (float) item["area_of_effect"].f : 0.0f;
			stat.priority = item.HasField("priority") ? (int)item["priority"].n : 0;
			// Field mapping to keep in mind: JSON "cooldown" fills duration, and JSON "duration"
			// fills stunTime.
			stat.duration = item.HasField("cooldown") ? (float) item["cooldown"].n : 0f;
			stat.stunTime = item.HasField("duration") ? (float) item["duration"].n : 0f;
			stat.specialEffect = item.HasField("special_effect") ? (float) item["special_effect"].n : 0f;
			stat.text_type = item.HasField("text_type") ? item["text_type"].str : string.Empty;

			if (!consumableStats.ContainsKey(t)) consumableStats.Add(t, new Dictionary<int, PowerUpStat>());
			consumableStats[t][lvl] = stat;
		}
	}

	/// <summary>
	/// Posts the type upper-cased with the given level and a zero count.
	/// </summary>
	public void UnlockConsumable(PowerupType type, int level)
	{
		var json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("type", type.ToString().ToUpper());
		json.AddField("level", level);
		json.AddField("count", 0);

		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		NetworkManager.Instance.SecureRequest(new ConsumableUnlockRequest(playerId, new System.Collections.Hashtable {
			{"id", DeltaDNA.Singleton<GameManager>.Instance.PlayerId},
			{"data", json.Print()}
		}));
	}

	/// <summary>
	/// A count of 0 or less only logs. Otherwise it adds to GameManager's ConsumablesBrewed counter
	/// and posts the type and count to the backend.
	/// </summary>
	private void ConsumablePurchased(PowerupType type, int count)
	{
		if (count <= 0)
		{
			Debug.LogWarning("Consumables already at maximum");
			return;
		}

		DeltaDNA.Singleton<GameManager>.Instance.ConsumablesBrewed += count;

		var json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("type", type.ToString().ToUpper());
		json.AddField("count", count);

		// Store in backend
		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		NetworkManager.Instance.SecureRequest(new ConsumablePurchaseRequest(playerId, new System.Collections.Hashtable {
			{"id", DeltaDNA.Singleton<GameManager>.Instance.PlayerId},
			{"data", json.Print()}
		}));
	}

	/// <summary>
	/// Only inside a level: it cancels the pending touch command and logs a usage event, naming the
	/// opponent "PvP" in an enemy stronghold or the level's player otherwise. It returns true in
	/// every case.
	/// </summary>
	public bool ConsumableUsed(PowerupType type)
	{
		if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null)
		{
			// Stop giving command to units
			SquadManager.Instance.cancelTouch = true;

			PirateEventCreator.UseConsumable(type, DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD, DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType != LevelType.ENEMY_STRONGHOLD ? DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerName: "PvP");
		}
		return true;
	}

	/// <summary>
	/// Effect at the player's current card level, or 0 when there is no stat.
	/// </summary>
	internal int GetConsumableEffect(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStats(powerupType);
		if (stat == null) return 0;

		return stat.effect;
	}

	internal float GetConsumableSpecialEffect(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStats(powerupType);
		return stat == null ? 0 : stat.specialEffect;
	}

	/// <summary>
	/// Returns stunTime, which is filled from the JSON "duration" field, at the current card level.
	/// </summary>
	internal float GetConsumableDuration(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStats(powerupType);
		return stat == null ? 0f : stat.stunTime;
	}
    
	internal int GetConsumableEffectForNextLevel(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStatsForNextLevel(powerupType);
		return stat == null ? 0 : stat.effect;
	}
    
	/// <summary>
	/// Returns duration, filled from the JSON "cooldown" field, for the level-1 stat used as the
	/// next level.
	/// </summary>
	internal float GetConsumableDurationForNextLevel(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStatsForNextLevel(powerupType);
		return stat == null ? 0f : stat.duration;
	}

	internal float GetConsumableAOE(PowerupType type)
	{
		PowerUpStat stat = GetConsumableStats(type);
		return stat == null ? 0.0f : stat.areaOfEffect;
	}

	internal int GetConsumablePrice(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStats(powerupType);
		return stat == null ? 0 : stat.price;
	}

	/// <summary>
	/// Returns 0 for every type; HasMaxAmountOfConsumable, GetGangConsumableAmount and the gang
	/// poll all add this into their totals.
	/// </summary>
	internal int GetConsumableAmount(PowerupType powerupType)
	{
		return 0;
	}

	/// <summary>
	/// The same limit of 3 for every type.
	/// </summary>
	internal int GetConsumableMaxAmount(PowerupType type)
	{
		return 3;
	}

	/// <summary>
	/// Uses the level from CardManager, with 0 read as 1, and returns null when that level has no
	/// stat.
	/// </summary>
	public PowerUpStat GetConsumableStats(PowerupType type)
	{
		if (this._consumableStatsLoaded == false)
		{
			Debug.LogError("GetConsumableStats: Powerup stats not loaded");
		}
		int unlockedLevel = CardManager.GetCardLevel(type);

		if (unlockedLevel == 0)
		{
			unlockedLevel = 1; // This should not happen, but it will when no brews has been set
		}

		if (consumableStats.ContainsKey(type) && consumableStats[type].ContainsKey(unlockedLevel))
		{
			return consumableStats[type][unlockedLevel];
		}

		return null;
	}

	/// <summary>
	/// Explicit-level lookup that logs an error before returning null when the type or level is
	/// missing.
	/// </summary>
	public PowerUpStat GetConsumableStats(PowerupType type, int level)
	{
		if (this._consumableStatsLoaded == false)
		{
			Debug.LogError("GetConsumableStats: Powerup stats not loaded");
		}

		if (consumableStats.ContainsKey(type))
		{
			var levels = consumableStats[type];
			if (levels.ContainsKey(level))
			{
				return consumableStats[type][level];
			}
		}

		Debug.LogError("GetConsumableStats: Do not have Powerup " + type.ToString());
		return null;
	}

	internal int GetConsumableUpgradePrice(PowerupType powerupType)
	{
		PowerUpStat stat = GetConsumableStatsForNextLevel(powerupType);
		return stat == null ? 0 : stat.upgradeCost;
	}

	/// <summary>
	/// Always reads level 1, so it returns the same stat as GetConsumableStats whenever the card
	/// level is 0 or 1.
	/// </summary>
	public PowerUpStat GetConsumableStatsForNextLevel(PowerupType type)
	{
		if (this._consumableStatsLoaded == false)
		{
			Debug.LogError("GetConsumableStatsForNextLevel: Unlocked powerups not loaded");
		}

		// Level is one for all consumables, so this is a bit weird, but that's the very long story of multiple consumable levels.
		int unlockedLevel = 1;

		if (consumableStats != null && consumableStats.ContainsKey(type) && consumableStats[type].ContainsKey(unlockedLevel))
		{
			return consumableStats[type][unlockedLevel];
		}

		return null;
	}

	/// <summary>
	/// Returns 0 for every type. ConsumableAtMaxLevel and CanUpgradeConsumable therefore treat a
	/// type as maxed only when it has no stat entries at all.
	/// </summary>
	public int GetConsumableLevel(PowerupType type)
	{
		int level = 0;
		return level;
	}

	/// <summary>
	/// The number of level entries loaded for the type, or 0 when it has none.
	/// </summary>
	public int GetConsumableMaxLevel(PowerupType type)
	{
		int maxLevel = 0;

		if (consumableStats != null && consumableStats.ContainsKey(type))
		{
			return consumableStats[type].Count;
		}
		
		return maxLevel;
	}

	/// <summary>
	/// Converts the next level's upgrade minutes into a TimeSpan through the server time
	/// comparison. TimeSpan.MinValue signals that there is no stat.
	/// </summary>
	public TimeSpan GetUpgradeTimeToNextLevel(PowerupType type)
	{
		TimeSpan t = TimeSpan.MinValue;

		PowerUpStat upgradedStats = GetConsumableStatsForNextLevel(type);
		if (upgradedStats != null)
		{
			// Time to next lvl:
			DateTime diff = NetworkManager.Now.AddMinutes(upgradedStats.upgradeToInMin);
			t = NetworkManager.Instance.CompareTimeStamp(diff, NetworkManager.Now);
		}
		return t;
	}

	public int GetUpgradeTimeInMinsToNextLevel(PowerupType type)
	{
		int mins = 0;

		PowerUpStat upgradedStats = GetConsumableStatsForNextLevel(type);
		if (upgradedStats != null)
			mins = upgradedStats.upgradeToInMin;
		return mins;
	}

	/// <summary>
	/// The brew duration at the current card level as a TimeSpan; zero when there is no stat.
	/// </summary>
	public TimeSpan GetBrewTime(PowerupType type)
	{
		TimeSpan t = TimeSpan.Zero;

		PowerUpStat stats = GetConsumableStats(type);
		if (stats != null)
		{
			// Time to next lvl:
			DateTime diff = NetworkManager.Now.AddSeconds(stats.brewtimeInSec);
			t = NetworkManager.Instance.CompareTimeStamp(diff, NetworkManager.Now);
		}
		return t;
	}

	/// <summary>
	/// Because the queue is in completion order, index 0 is the brew that finishes first.
	/// </summary>
	public bool IsConsumableFirstInQueue(PowerupType type)
	{
		if (IsAnyConsumableBeingBrewed())
			return BrewQueue[0].Type == type;
		return false;
	}

	public float GetBrewTimeInSeconds(PowerupType type)
	{
		PowerUpStat stats = GetConsumableStats(type);
		if (stats != null)
		{
			return stats.brewtimeInSec;
		}
		return 0;
	}

	/// <summary>
	/// Seconds until the head of the brew queue completes, or 0 for an empty queue.
	/// </summary>
	public float GetSecondsWhenFirstBrewFinished()
	{
		if (IsAnyConsumableBeingBrewed())
		{
			TimeSpan t = TimeSpan.MinValue;

			t = NetworkManager.Instance.CompareTimeStamp(BrewQueue[0].CompletedTime, NetworkManager.Now);
			return (float) t.TotalSeconds;
		}
		return 0f;
	}

	/// <summary>
	/// Checks in order: ongoing data loaded, no brew or upgrade running, not at max level, a
	/// next-level stat exists, and the MAD_ALCHEMIST building is high enough. Each refusal logs its
	/// reason. Together with CanBrewConsumable this keeps brewing and upgrading from running at the
	/// same time.
	/// </summary>
	public bool CanUpgradeConsumable(PowerupType type)
	{
		if (this._ongoingConsumableUpgradesLoaded == false)
		{
			Debug.LogWarning("Ongoing consumable upgrades not loaded");
			return false;
		}

		// A unit is already being upgraded we cant upgrade at all
		if (IsAnyConsumableBeingBrewed() || IsAnyConsumableBeingUpgraded())
		{
			Debug.LogWarning("Consumable brewing or upgrading");
			return false;
		}

		if (GetConsumableLevel(type) >= GetConsumableMaxLevel(type))
		{
			Debug.LogWarning("Mat max level");
			return false;
		}
		
		PowerUpStat stats = GetConsumableStatsForNextLevel(type);
		if (stats == null)
		{
			Debug.LogWarning("No stats");
			return false;
		}
		
		if (stats.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			Debug.Log("Can't upgrade: " + type.ToString() + ", requires mad alchemist lvl: " + stats.levelReq.ToString());
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only the stat and building-level part of CanUpgradeConsumable, ignoring queue state.
	/// </summary>
	public bool RequirementsMetForUpgrading(PowerupType type)
	{
		PowerUpStat stats = GetConsumableStatsForNextLevel(type);
		if (stats == null)
		{
			return false;
		}
		
		if (stats.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			return false;
		}
		
		return true;
	}

	public bool ConsumableAtMaxLevel(PowerupType type)
	{
		if (GetConsumableLevel(type) >= GetConsumableMaxLevel(type))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Runs CanUpgradeConsumable, then queues the upgrade to finish the stat's upgradeToInMin
	/// minutes from now. It raises the started event and saves the whole list. No currency is taken
	/// here.
	/// </summary>
	public bool StartUpgradingConsumable(PowerupType type)
	{
		if (UpgradedConsumables == null) return false;

		if (!CanUpgradeConsumable(type)) return false;
		PowerUpStat stats = GetConsumableStatsForNextLevel(type);
		if (stats == null) return false;

		ConsumableQueueItem item = new ConsumableQueueItem();
		item.Type = type;
		item.CompletedTime = NetworkManager.Now.AddMinutes(stats.upgradeToInMin);

		UpgradedConsumables.Add(item);

		if (onConsumableUpgradeStarted != null)
			onConsumableUpgradeStarted(item);

		SaveOngoingConsumableUpgrades();

		return true;
	}

	public bool IsUpgradingConsumable(PowerupType type)
	{
		if (UpgradedConsumables != null)
		{
			for (int i = 0; i < UpgradedConsumables.Count; i++)
			{
				if (UpgradedConsumables[i] != null && UpgradedConsumables[i].Type == type)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Scans the brew queue for any non-null entry of this type.
	/// </summary>
	public bool isBrewingConsumable(PowerupType type)
	{
		if (BrewQueue != null)
		{
			for (int i = 0; i < BrewQueue.Count; i++)
			{
				if (BrewQueue[i] != null && BrewQueue[i].Type == type)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Finishing a consumable upgrade only adds one to GameManager's ConsumablesUpgraded counter;
	/// no per-type level is stored here.
	/// </summary>
	private void LevelUpConsumable(PowerupType type)
	{
		// Currently every consumable uses the unit upgrade level
		DeltaDNA.Singleton<GameManager>.Instance.ConsumablesUpgraded += 1;
	}

	/// <summary>
	/// Remaining time of the first ongoing upgrade of this type; zero when that type is not
	/// upgrading.
	/// </summary>
	public TimeSpan GetConsumableUpgradeTimeLeft(PowerupType type)
	{
		TimeSpan t;
		t = new TimeSpan();

		if (!IsUpgradingConsumable(type))
		{
			return t;
		}

		ConsumableQueueItem temp = null;
		for (int i = 0; i < UpgradedConsumables.Count; i++)
		{
			if (UpgradedConsumables[i] != null && UpgradedConsumables[i].Type == type)
			{
				temp = UpgradedConsumables[i];
				break;
			}
		}
		if (temp != null)
		{
			t = NetworkManager.Instance.CompareTimeStamp(temp.CompletedTime, NetworkManager.Now);
		}

		return t;
	}

	/// <summary>
	/// Every time is at least DateTime.MinValue, so the loop stops at the first non-null entry, and
	/// the result is that entry's remaining time. TimeSpan.MinValue means nothing is upgrading.
	/// </summary>
	public TimeSpan GetConsumableUpgradeTimeLeft()
	{
		TimeSpan t = TimeSpan.MinValue;

		if (!IsAnyConsumableBeingUpgraded())
		{
			return t;
		}

		DateTime max = DateTime.MinValue;
		for (int i = 0; i < UpgradedConsumables.Count; i++)
		{
			if (UpgradedConsumables[i] != null && UpgradedConsumables[i].CompletedTime >= max)
			{
				max = UpgradedConsumables[i].CompletedTime;
				break;
			}
		}

		if (max > DateTime.MinValue)
		{
			t = NetworkManager.Instance.CompareTimeStamp(max, NetworkManager.Now);
		}

		return t;
	}

	/// <summary>
	/// Skipped while the application restarts. Remaining minutes of all entries are summed and
	/// priced as one skull amount, so 10 and 25 minutes are priced as 35. When affordable, every
	/// entry finishes, skulls are deducted and the list is saved; otherwise the shortfall dialog
	/// appears.
	/// </summary>
	public void InstantFinishConsumableUpgrades()
	{
		if (!IsAnyConsumableBeingUpgraded())
		{
			return;
		}

		if (GameManager.ApplicationIsRestarting)
		{
			Debug.LogWarning("Skip insta-finish consumable upgrade, application is going down!");
			return;
		}
		
		float timeLeftTotalInMinutes = 0;
		for (int i = 0; i < UpgradedConsumables.Count; i++)
		{
			if (UpgradedConsumables[i] != null)
			{
				DateTime time = NetworkManager.Now;
				timeLeftTotalInMinutes += Mathf.Abs((float) NetworkManager.Instance.CompareTimeStamp(time, UpgradedConsumables[i].CompletedTime).TotalMinutes);
			}
		}

		int skulls = NetworkManager.Instance.TimeToSkulls(timeLeftTotalInMinutes, false);
		if (DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skulls)
		{
			// Event for skull sinks
			PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.ConsumableUpgrade, skulls, true, UpgradedConsumables[0] == null ? string.Empty : UpgradedConsumables[0].Type.ToString());

			bool removedFromQueue = false;
			for (int i = UpgradedConsumables.Count - 1; i >= 0; i--)
			{
				if (UpgradedConsumables[i] != null)
				{
					ConsumableQueueItem item = UpgradedConsumables[i];
					LevelUpConsumable(item.Type);
					UpgradedConsumables.Remove(item);

					if (onConsumableUpgradeFinished != null)
						onConsumableUpgradeFinished(item);

					removedFromQueue = true;
				}
			}
			DeltaDNA.Singleton<GameManager>.Instance.Skulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls - skulls;

			if (removedFromQueue)
			{
				SaveOngoingConsumableUpgrades();
			}
		}
		else
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - DeltaDNA.Singleton<GameManager>.Instance.Skulls);
		}
	}

	/// <summary>
	/// Removes every ongoing consumable upgrade, raising the finished event for each, and saves the
	/// emptied list once.
	/// </summary>
	public void CancelConsumableUpgrades()
	{
		if (UpgradedConsumables != null && UpgradedConsumables.Count > 0)
		{
			bool changedUpgrades = false;

			for (int i = UpgradedConsumables.Count - 1; i >= 0; i--)
			{
				if (UpgradedConsumables[i] != null)
				{
					ConsumableQueueItem item = UpgradedConsumables[i];
					UpgradedConsumables.Remove(item);

					PowerUpStat upgradedStats = Instance.GetConsumableStatsForNextLevel(item.Type);
					if (upgradedStats != null)
					{
						// Half of the upgrade cost comes back as rum, rounded down, so a cost of
						// 75 refunds 37.
						int rumCost = Mathf.FloorToInt((upgradedStats.upgradeCost * 0.5f));
						DeltaDNA.Singleton<GameManager>.Instance.AddRum(rumCost, false);
					}

					if (onConsumableUpgradeFinished != null)
						onConsumableUpgradeFinished(item);

					changedUpgrades = true;
				}
			}

			if (changedUpgrades)
			{
				SaveOngoingConsumableUpgrades();
			}
		}
		return;
	}

	/// <summary>
	/// Looks up the price of the level being bought (current + 1) and refunds half of it through
	/// PriceData.Refund. Only then is the upgrade removed; if that stat is missing, nothing is
	/// refunded or cancelled.
	/// </summary>
	internal void CancelUnitUpgrade()
	{
		UnitUpgrade upgrade = Instance.GetUpgradeUpgrading();
		if (upgrade != null)
		{
			UnitTypes unitType = upgrade.unitType;
			UpgradeType upgradeType = upgrade.upgradeType;

			int currentLevel = 0;
			if (Instance.PlayerUpgrades.ContainsKey(unitType) && Instance.PlayerUpgrades[unitType].ContainsKey(upgradeType))
			{
				currentLevel = Instance.PlayerUpgrades[unitType][upgradeType];
			}

			var upgradeStat = Instance.GetUpgradeStat(unitType, upgradeType, currentLevel + 1);

			if (upgradeStat != null)
			{
				upgradeStat.price.Refund(0.5f);
				Instance.CancelUpgrade(unitType, upgradeType, null);
			}
		}
	}

	/// <summary>
	/// Removes the first matching ongoing upgrade and saves the list; no refund happens here.
	/// </summary>
	internal void CancelUpgrade(UnitTypes unit, UpgradeType upgradeType, UpgradeUnitPanel upgradePanel)
	{
		UnitUpgrade item = UpgradedUpgrades.Find(item2 => item2.unitType == unit && item2.upgradeType == upgradeType);
		if (item == null) return;
		UpgradedUpgrades.Remove(item);
		SaveOngoingUpgrades();
	}

	/// <summary>
	/// Same save pattern as SaveOngoingUpgrades: the whole list with fi-FI formatted completion
	/// times, sent only after the ongoing list and all backend data are loaded.
	/// </summary>
	private void SaveOngoingConsumableUpgrades()
	{
		if (this._ongoingConsumableUpgradesLoaded == false) return;

		if (!IsDataLoadedFromBackend()) 
			return;
		if (UpgradedConsumables == null) 
			return;

		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("version", CONSUMABLE_UPGRADE_DATA_VERSION);
		JALROTIA_JSONObject upgrades = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
		json.AddField("upgrades", upgrades);

		for (int i = 0; i < UpgradedConsumables.Count; i++)
		{
			if (UpgradedConsumables[i] != null)
			{
				JALROTIA_JSONObject json2 = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
				json2.AddField("type", UpgradedConsumables[i].Type.ToString());
				json2.AddField("completed_time", UpgradedConsumables[i].CompletedTime.ToString(new CultureInfo("fi-FI")));
				upgrades.Add(json2);
			}
		}

		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		NetworkManager.Instance.SecureRequest(new ConsumableUpgradesRequest(playerId, new System.Collections.Hashtable {
			{"data", json.Print()}
		}));
	}

	/// <summary>
	/// Marks the list loaded and clears it before checking the payload, so an empty response leaves
	/// no ongoing consumable upgrades. Entries with an unknown type are dropped, an unreadable time
	/// finishes the entry at once, and the started event fires for each restored entry.
	/// </summary>
	private void OnOngoingConsumableUpgradesReceived(string data)
	{
		_ongoingConsumableUpgradesLoaded = true;
		this._ongoingConsumableUpgradesLoaded = true;
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);

		Debug.Log("Received ongoing consumables :" + data);

		UpgradedConsumables.Clear();

		if (json == null || json.HasField("upgrades") == false)
		{
			Debug.LogWarning("No ongoing consumables ");
			return;
		}

		foreach (JALROTIA_JSONObject upgrade in json["upgrades"].list)
		{
			ConsumableQueueItem item = new ConsumableQueueItem();
			JALROTIA_JSONObject typeObj = upgrade.GetField("type");
			if (typeObj != null && typeObj.IsString)
			{
				if (ToolKit.TryParseEnum<PowerupType>(ref item.Type, typeObj.str) == false)
				{
					continue;
				}
			}
			else
			{
				continue;
			}

			DateTime timestamp = DateTime.MinValue;
			if (upgrade.HasField("completed_time") && DateTime.TryParse(upgrade["completed_time"].str, new CultureInfo("fi-FI"), DateTimeStyles.None, out timestamp))
			{
				item.CompletedTime = timestamp;
			}
			else
			{
				Debug.LogWarning("Failed to load consumables upgrade completion time! Saved value was: " + (!upgrade.HasField("completed_time") ? "null" : upgrade["completed_time"].str));
				item.CompletedTime = NetworkManager.Now; // Instant upgrade
			}

			UpgradedConsumables.Add(item);

			if (onConsumableUpgradeStarted != null)
				onConsumableUpgradeStarted(item);
		}

		return;
	}

	/// <summary>
	/// Type of the first ongoing upgrade, or NONE when the list is empty.
	/// </summary>
	internal PowerupType GetUpgradedConsumable()
	{
		if (this._ongoingConsumableUpgradesLoaded == false)
		{
			Debug.LogError("Ongoing consumable upgrades not loaded");
		}

		if (UpgradedConsumables != null && UpgradedConsumables.Count > 0)
		{
			return UpgradedConsumables[0].Type;
		}
		return PowerupType.NONE;
	}
    
	/// <summary>
	/// Checks in order: brew queue loaded, all backend data loaded, no consumable upgrade running,
	/// storage not full, a stat exists, and the MAD_ALCHEMIST level is high enough. Each refusal
	/// logs its reason.
	/// </summary>
	public bool CanBrewConsumable(PowerupType type)
	{
		// Ongoing consumables not yet loaded, wait for them.
		if (this._ongoingBrewingConsumablesLoaded == false)
		{
			Debug.LogWarning("Ongoing brewing consumables not loaded");
			return false;
		}
		if (IsDataLoadedFromBackend() == false)
		{
			Debug.LogWarning("Data not loaded from backend");
			return false;
		}

		// Player already upgrading a consumable, do not allow parallel operations yet.
		if (IsAnyConsumableBeingUpgraded())
		{
			Debug.LogWarning("Consumable upgrading");
			return false;
		}

		// Do not allow to brew more then is possible to store, this is to ensure not to brew more then is possible to store in memory.
		if (HasMaxAmountOfConsumable(type))
		{
			Debug.LogWarning("Max amount reached");
			return false;
		}
		
		PowerUpStat stats = GetConsumableStats(type);
		if (stats == null)
		{
			Debug.LogWarning("No stats");
			return false;
		}

		if (stats.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			Debug.LogWarning("Mad alchemist level not high enough");
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only the stat and building-level part of CanBrewConsumable, ignoring queues and storage.
	/// </summary>
	public bool RequirementsMetForBrewing(PowerupType type)
	{	
		PowerUpStat stats = GetConsumableStats(type);
		if (stats == null)
		{
			return false;
		}
		
		if (stats.levelReq > BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST))
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Full when queued + held + one more would exceed the limit. With a limit of 3 and nothing
	/// held, 2 queued gives 3, which is allowed, and 3 queued gives 4, which is refused.
	/// </summary>
	public bool HasMaxAmountOfConsumable(PowerupType type)
	{
		// We are brewing more of this item than is possible with starting amount and number of items storable.
		if (BrewingCount(type) + GetConsumableAmount(type) + 1 > GetConsumableMaxAmount(type))
		{
			return true;
		}

		return false;
	}

	public bool IsAnyConsumableBeingBrewed()
	{
		return BrewQueue.Count > 0;
	}

	public bool IsAnyConsumableBeingUpgraded()
	{
		return UpgradedConsumables.Count > 0;
	}

	/// <summary>
	/// Counts the queued brews of one type.
	/// </summary>
	public int BrewingCount(PowerupType type)
	{
		int count = 0;
		for (int i = 0; i < BrewQueue.Count; i++)
		{
			if (BrewQueue[i] != null)
			{
				if (BrewQueue[i].Type == type)
				{
					count++;
				}
			}
		}
		return count;
	}

	public int BrewingCount()
	{
		return BrewQueue.Count;
	}

	/// <summary>
	/// Runs CanBrewConsumable, then chains the brew behind the queue. An empty queue finishes
	/// brewtimeInSec from now; otherwise it finishes that many seconds after the current last item.
	/// Example: last item due in 5 minutes and a 120-second brew gives 7 minutes. It then raises
	/// the started event and saves.
	/// </summary>
	public bool StartBrewingConsumable(PowerupType type)
	{
		if (!CanBrewConsumable(type)) return false;

		PowerUpStat stats = GetConsumableStats(type);
		if (stats == null) return false;

		ConsumableQueueItem item = new ConsumableQueueItem();
		item.Type = type;
		if (BrewQueue.Count <= 0)
		{
			item.CompletedTime = NetworkManager.Now.AddSeconds(stats.brewtimeInSec);
		}
		else if (BrewQueue[BrewQueue.Count - 1] != null)
		{
			item.CompletedTime = BrewQueue[BrewQueue.Count - 1].CompletedTime.AddSeconds(stats.brewtimeInSec);
		}

		AddToBrewQueue(item);

		if (onConsumableBrewStarted != null)
			onConsumableBrewStarted(item);

		SaveBrewingConsumables();
		return true;
	}

	/// <summary>
	/// Adds the type's brew time at the current card level to the running total used for queue
	/// progress.
	/// </summary>
	private void AddToBrewQueue(ConsumableQueueItem item)
	{
		BrewQueue.Add(item);
		totalBrewInSeconds += GetBrewTimeInSeconds(item.Type);
	}

	/// <summary>
	/// The running total goes back to 0 only when the queue becomes empty.
	/// </summary>
	private void RemoveFromBrewQueue(ConsumableQueueItem item)
	{
		BrewQueue.Remove(item);
		if (BrewQueue.Count <= 0)
		{
			AllRemovedFromBrewQueue();
		}
	}

	private void AllRemovedFromBrewQueue()
	{
		totalBrewInSeconds = 0;
	}

	/// <summary>
	/// The last item's completion is the end of the whole chained queue. TimeSpan.MinValue means
	/// the queue is empty.
	/// </summary>
	public TimeSpan GetBrewQueueTimeLeft()
	{
		TimeSpan t = TimeSpan.MinValue;

		if (!IsAnyConsumableBeingBrewed())
		{
			return t;
		}

		ConsumableQueueItem c = null;
		if (BrewQueue[BrewQueue.Count - 1] != null)
		{
			c = BrewQueue[BrewQueue.Count - 1];
		}

		if (c != null)
		{
			t = NetworkManager.Instance.CompareTimeStamp(c.CompletedTime, NetworkManager.Now);
		}

		return t;
	}

	/// <summary>
	/// Skipped while the application restarts. The remaining time of the whole queue is priced in
	/// skulls. When affordable, each brew is delivered as a purchase of one and removed, skulls are
	/// deducted and the queue saved; otherwise the shortfall dialog appears.
	/// </summary>
	public void InstantFinishConsumableBrews()
	{
		if (!IsAnyConsumableBeingBrewed())
		{
			return;
		}

		if (GameManager.ApplicationIsRestarting)
		{
			Debug.LogWarning("Skip insta-finish brew, application is going down!");
			return;
		}

		float timeLeftTotalInMinutes = (float) GetBrewQueueTimeLeft().TotalMinutes;
		int skulls = NetworkManager.Instance.TimeToSkulls(timeLeftTotalInMinutes, false);
		if (DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skulls)
		{
			// Event for skull sinks
			PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.ConsumableQueueFinish, skulls, true, string.Empty);

			bool removedFromQueue = false;
			for (int i = BrewQueue.Count - 1; i >= 0; i--)
			{
				if (BrewQueue[i] != null)
				{
					ConsumableQueueItem item = BrewQueue[i];

					ConsumablePurchased(item.Type, 1);
					RemoveFromBrewQueue(item);

					if (onConsumableBrewFinished != null)
						onConsumableBrewFinished(item);
					removedFromQueue = true;
				}
			}
			DeltaDNA.Singleton<GameManager>.Instance.Skulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls - skulls;

			if (removedFromQueue)
			{
				SaveBrewingConsumables();
			}
		}
		else
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - DeltaDNA.Singleton<GameManager>.Instance.Skulls);
		}
	}

	/// <summary>
	/// Sends the whole brew queue under the "consumables" key, only once the queue and all backend
	/// data have loaded.
	/// </summary>
	private void SaveBrewingConsumables()
	{
		if (this._ongoingBrewingConsumablesLoaded == false) return;
		if (!IsDataLoadedFromBackend()) return;

		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("version", BREWING_CONSUMABLE_DATA_VERSION);
		JALROTIA_JSONObject upgrades = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
		json.AddField("consumables", upgrades);

		for (int i = 0; i < BrewQueue.Count; i++)
		{
			if (BrewQueue[i] != null)
			{
				JALROTIA_JSONObject json2 = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
				json2.AddField("type", BrewQueue[i].Type.ToString());
				json2.AddField("completed_time", BrewQueue[i].CompletedTime.ToString(new CultureInfo("fi-FI")));
				upgrades.Add(json2);
			}
		}
		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		NetworkManager.Instance.SecureRequest(new ConsumableBrewingRequest(playerId, new System.Collections.Hashtable {
			{"data", json.Print()}
		}));
	}

	private void OnBrewingPowerupsReceived(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);
		StartCoroutine(LoadBrewingPowerupsFromJSON(json));
	}

	/// <summary>
	/// Waits for consumable stats because AddToBrewQueue reads brew times from them. The flag is
	/// set after the wait, and a response without "consumables" keeps the current queue.
	/// </summary>
	private IEnumerator LoadBrewingPowerupsFromJSON(JALROTIA_JSONObject j)
	{
		while (this._consumableStatsLoaded == false) yield return null;

		this._ongoingBrewingConsumablesLoaded = true;

		if (j == null || j.HasField("consumables") == false)
		{
			yield break;
		}

		BrewQueue.Clear();
		foreach (JALROTIA_JSONObject upgrade in j["consumables"].list)
		{
			ConsumableQueueItem item = new ConsumableQueueItem();
			JALROTIA_JSONObject typeObj = upgrade.GetField("type");
			if (typeObj != null && typeObj.IsString)
			{
				if (ToolKit.TryParseEnum<PowerupType>(ref item.Type, typeObj.str) == false)
				{
					continue;
				}
			}
			else
			{
				continue;
			}
			
			DateTime timestamp = DateTime.MinValue;
			if (upgrade.HasField("completed_time") && DateTime.TryParse(upgrade["completed_time"].str, new CultureInfo("fi-FI"), DateTimeStyles.None, out timestamp))
			{
				item.CompletedTime = timestamp;
			}
			else
			{
				Debug.LogWarning("Failed to load consumables brew completion time! Saved value was: " + (!upgrade.HasField("completed_time") ? "null" : upgrade["completed_time"].str));
				item.CompletedTime = NetworkManager.Now; // Instant upgrade
			}
			
			// Restored items go through AddToBrewQueue so the running total is rebuilt along with
			// the queue.
			AddToBrewQueue(item);

			if (onConsumableBrewStarted != null)
				onConsumableBrewStarted(item);
		}
	}

	/// <summary>
	/// Writes each queued brew with its index and completion time to the error log.
	/// </summary>
	private void DebugLogBrewQueue()
	{
		for (int i = 0; i < BrewQueue.Count; i++)
		{
			if (BrewQueue[i] != null)
			{
				Debug.LogError("Brew Queue: " + i + " - " + BrewQueue[i].Type + " Complete @ " + BrewQueue[i].CompletedTime.ToString());
			}
		}
	}

	#endregion Consumables

	#region Units

	//#####################################
	// Updating units - to be called when gameplay is running
	//#####################################
	public void AddUnit(UnitTypes unitType, int count = 1)
	{
		// NONE is ignored; other counts are added to any existing count.
		if (unitType == UnitTypes.NONE) return;

		// Invalidated before the change so the next population read recomputes.
		Instance.InvalidatePopulation();

		if (!dictUnits.ContainsKey(unitType))
		{
			dictUnits[unitType] = (ObscuredInt) count;
		}
		else
		{
			// Converted out of ObscuredInt to add, then stored back as ObscuredInt.
			dictUnits[unitType] = (ObscuredInt) ((int)dictUnits[unitType] + count);
		}
		Debug.Log("Added unit " + unitType.ToString());
	}

	private void DeleteUnit(UnitTypes unitType, int count = 1)
	{
		if (!dictUnits.ContainsKey(unitType))
		{
			// Trying to delete units you don't have?
			dictUnits[unitType] = (ObscuredInt) 0;
		}
		else
		{
			int val = (int) dictUnits[unitType];
			// Never goes below 0, so removing more than owned leaves 0. A type not yet present is
			// created with 0.
			dictUnits[unitType] = (ObscuredInt) Math.Max(0, val - count);
		}
		Instance.InvalidatePopulation();
	}

	#endregion Units

	#region Creation

	//#####################################
	// Begin Creation of Units from this Unit Manager.
	// 
	// all units can be loaded from the backend to this unit manager
	// that are not yet ready to be used.
	//
	//	LoadUnits()
	//#####################################
	public void LoadUnits()
	{
		// Clears the flag so Update stays idle until the unit list arrives;
		// IsDataLoadedFromBackend needs this load.
		this._unitsLoaded = false;
		string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
		if (playerId == string.Empty)
		{
			Debug.LogError(name + ".LoadUnits() No player id!");
			return;
		}

		NetworkManager.Instance.Request(new LoadSavedDataRequest("/units/" + playerId, OnUnitsReceived));
	}
	
	private void OnUnitsReceived(string data)
	{
		LoadUnitsFromJSON(new JALROTIA_JSONObject(data));
	}

	/// <summary>
	/// Sets the flag before validation, so a null response still counts as loaded. Unit types are
	/// read as integers, unlike the name-based upgrade data. Counts are added to whatever dictUnits
	/// already holds; ResetData is what empties it.
	/// </summary>
	private void LoadUnitsFromJSON(JALROTIA_JSONObject j)
	{
		this._unitsLoaded = true;

		if (j == null || j.type == JALROTIA_JSONObject.Type.NULL)
		{
			Debug.LogWarning("LoadUnitsFromJSON() got nothing");
			return;
		}

		int version = j.GetInt("version", 0);

		JALROTIA_JSONObject temp = j.GetField("units");
		if (temp != null)
		{
			for (int i = 0, imax = temp.Count; i < imax; i++)
			{
				JALROTIA_JSONObject js = temp[i];
				UnitTypes unit = (UnitTypes) js.GetInt("type", 0);
				int unitCount = js.GetInt("count", 0);
				int unitLevel = js.GetInt("level", -1);

				AddUnit(unit, unitCount);
			}
		}
	}

	/// <summary>
	/// Unit is recruited
	/// </summary>
	/// <param name="unit">Unit type to be created</param>
	/// <param name="count">How many units to add</param>
	public void UnitCreated(UnitTypes unit, int count)
	{
		if (count <= 0)
		{
			return;
		}

		if (unit == UnitTypes.NONE)
		{
			return;
		}

		
		// Leaders are never stored as barrack units.
		if (LeaderManager.IsLeader(unit) == true)
		{
			return;
		}

		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("type", (int)unit);
		json.AddField("count", count);

		// Goes through the property setter, which opens the loading screen entry and counts the
		// pending units toward population until the backend answers.
		RequestedUnitCount += count;
		Instance.InvalidatePopulation();
		// Store in backend, do not do anything with the return until backend collection has been done.
		NetworkManager.Instance.Request(new UnitAddRequest(new System.Collections.Hashtable {
			{"id", DeltaDNA.Singleton<GameManager>.Instance.PlayerId},
			{"data", json.Print()}
		}, OnUnitCreated));
	}

	/// <summary>
	/// On success, the confirmed units move from pending to the barrack: AddUnit adds them and
	/// RequestedUnitCount drops by the same count, with count defaulting to 1. On an error response
	/// only a warning is logged, and the pending count stays raised until ClearRequestedUnitCount
	/// resets it.
	/// </summary>
	public void OnUnitCreated(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data);

		if (json["error"] != null)
		{
			string message = json.GetString("message", string.Empty);
			Debug.LogWarning("Failed to add a unit " + message);
		}
		else
		{
			int count = json.GetInt("count", 1);
			UnitTypes unit = json.GetEnum("type", UnitTypes.NONE);

			if (unit != UnitTypes.NONE)
			{
				AddUnit(unit, count);

				RequestedUnitCount -= count;
				Instance.InvalidatePopulation();
			}
		}
	}

	/// <summary>
	/// Resets through the setter, which also finishes the "UnitRequestLoaded" loading screen entry.
	/// </summary>
	public void ClearRequestedUnitCount()
	{
		RequestedUnitCount = 0;
	}
	#endregion creation

	#region Removal

	/// <summary>
	/// Removes every pair locally, clamped at zero. When sendToBackend is set, all removals go to
	/// the backend as one batched request.
	/// </summary>
	public void RemoveUnits(Dictionary<UnitTypes, int> units, bool sendToBackend = true)
	{
		JALROTIA_JSONObject b = sendToBackend ? new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY) : null;
		foreach (KeyValuePair<UnitTypes, int> pair in units)
		{
			if (sendToBackend)
			{
				JALROTIA_JSONObject unitToRemove = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
				unitToRemove.AddField("type", (int)pair.Key);
				unitToRemove.AddField("amount", pair.Value);
				
				b.Add (unitToRemove);
			}

			DeleteUnit(pair.Key, pair.Value);

		}
		if (sendToBackend)
		{
			JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			json.AddField("units", b);
			string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
			NetworkManager.Instance.Request(new MultipleUnitsRemoveRequest(playerId, new System.Collections.Hashtable {
				{"id", DeltaDNA.Singleton<GameManager>.Instance.PlayerId},
				{"data", json.Print()}
			}));
		}
	}

	/// <summary>
	/// Single-type form of the batched removal: removes locally, then sends a one-element units
	/// array when sendToBackend is set.
	/// </summary>
	public void RemoveUnits(UnitTypes type, int amount, bool sendToBackend = true)
	{

		DeleteUnit(type, amount);
		if (sendToBackend)
		{
			JALROTIA_JSONObject a = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
			JALROTIA_JSONObject b = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			b.AddField("type", (int)type);
			b.AddField("amount", amount);
			a.Add(b);

			JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			json.AddField("units", a);
			string playerId = DeltaDNA.Singleton<GameManager>.Instance.PlayerId;
			NetworkManager.Instance.Request(new MultipleUnitsRemoveRequest(playerId, new System.Collections.Hashtable {
				{"id", DeltaDNA.Singleton<GameManager>.Instance.PlayerId},
				{"data", json.Print()}
			}));
		}
	}

	#endregion Removal

	#region Insta-Hiring

	// Insta hire all units from building queue
	public void InstantHireAllUnitsFrom(Building building)
	{
		// Skipped while the application restarts so no skulls are spent during shutdown.
		if (GameManager.ApplicationIsRestarting)
		{
			Debug.LogWarning("Skip insta-hire, application is going down!");
			return;
		}

		// Works on a copied list of the queue, so finishing the queue later does not change what
		// this method iterates.
		List<TrainingQueue.QueueItem> queue = building.Data.GetUnitQueue().ToList();
		float timeLeftTotalInMinutes = (float) building.Data.GetTotalQueueTimeLeft(false).TotalMinutes;

		if (queue != null && queue.Count > 0)
		{
			int totalRumCost = 0;
			int totalGoldCost = 0;
			int instantAmount = 0;
			foreach (TrainingQueue.QueueItem item in queue)
			{
				instantAmount += item.amount;
				var priceData = CardManager.GetHealingPrice(item.type);
				if (priceData != null)
				{
					int temp2 = 0;
					if (priceData.TryGetPrice(InGameCurrency.RUM, out temp2)) totalRumCost += temp2;
					if (priceData.TryGetPrice(InGameCurrency.GOLD, out temp2)) totalGoldCost += temp2;
				}
			}

			// Only a queue with time left is priced. Skulls are deducted before the queue is
			// finished, then finish particles play on every building of the same type. The
			// training animations play whatever the outcome.
			if (timeLeftTotalInMinutes > 0)
			{
				int skulls = NetworkManager.Instance.TimeToSkulls(timeLeftTotalInMinutes, false);
				if (DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skulls)
				{
					//Event for skull sinks
					PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.TroopsQueueFinish, skulls, true, string.Empty);
					DeltaDNA.Singleton<GameManager>.Instance.Skulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls - skulls;

					Dictionary<eCardName, int> unitsCreated;
					if (building.Data.FinishQueue(out unitsCreated))
					{
						building.UpdateData();
					}
					
					List<Building> allBuildingsOfThisType = BuildingManager.Instance.GetAllBuildingTypes(building.buildingType);
					for (int i = 0; i < allBuildingsOfThisType.Count; i++)
					{
						allBuildingsOfThisType[i].PlayInstaFinishParticles();
					}
				}
				else
				{
					GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - DeltaDNA.Singleton<GameManager>.Instance.Skulls);
				}
			}
		}
		building.PlayAnimation("Training_Complete");
		building.PlayAnimation("Idle");
	}

	// Insta heal all units from building queue
	public void InstantHealBattleUnit(Building building)
	{
		if (GameManager.ApplicationIsRestarting)
		{
			Debug.LogWarning("Skip insta-hire, application is going down!");
			return;
		}

		List<TrainingQueue.QueueItem> queue = building.Data.GetUnitQueue().ToList();
		// Only the battle-deck part of the queue is timed, and FinishBattleDeckQueue finishes only
		// that part.
		float timeLeftTotalInMinutes = (float) building.Data.GetTotalBattleDeckQueueTimeLeft(false).TotalMinutes;

		if (queue != null && queue.Count > 0)
		{
			int totalRumCost = 0;
			int totalGoldCost = 0;
			int instantAmount = 0;
			foreach (TrainingQueue.QueueItem item in queue)
			{
				// Queue items whose card is not in the current battle deck are left out.
				if (!SquadSelectionScreen.instance.CardInBattleDeck(item.type)) continue;
				instantAmount += item.amount;
				var priceData = CardManager.GetHealingPrice(item.type);
				if (priceData != null)
				{
					int temp2 = 0;
					if (priceData.TryGetPrice(InGameCurrency.RUM, out temp2)) totalRumCost += temp2;
					if (priceData.TryGetPrice(InGameCurrency.GOLD, out temp2)) totalGoldCost += temp2;
				}
			}

			if (timeLeftTotalInMinutes > 0)
			{
				int skulls = NetworkManager.Instance.TimeToSkulls(timeLeftTotalInMinutes, false);
				if (DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skulls)
				{
					PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.TroopsQueueFinish, skulls, true, string.Empty);
					DeltaDNA.Singleton<GameManager>.Instance.Skulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls - skulls;

					Dictionary<eCardName, int> unitsCreated;
					if (building.Data.FinishBattleDeckQueue(out unitsCreated))
					{
						building.UpdateData();
					}

					List<Building> allBuildingsOfThisType = BuildingManager.Instance.GetAllBuildingTypes(building.buildingType);
					for (int i = 0; i < allBuildingsOfThisType.Count; i++)
					{
						allBuildingsOfThisType[i].PlayInstaFinishParticles();
					}
				}
				else
				{
					GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - DeltaDNA.Singleton<GameManager>.Instance.Skulls);
				}
			}
		}
		building.PlayAnimation("Training_Complete");
		building.PlayAnimation("Idle");
	}

	// Insta hire all units of the first unit 
	public void InstantHireUnitsFrom(Building building)
	{
		if (GameManager.ApplicationIsRestarting)
		{
			Debug.LogWarning("Skip insta-hire, application is going down!");
			return;
		}

		List<TrainingQueue.QueueItem> queue = building.Data.GetUnitQueue().ToList();
		// Only the first queue entry's remaining time is priced; FinishFirstInQueue reports which
		// card it finished.
		float timeLeftCurrentQueueInMinutes = (float) building.Data.GetCurrentQueueTimeLeft().TotalMinutes;

		if (queue != null && queue.Count > 0)
		{
			int totalRumCost = 0;
			int totalGoldCost = 0;
			int instantAmount = 0;

			if (timeLeftCurrentQueueInMinutes > 0)
			{
				int skulls = NetworkManager.Instance.TimeToSkulls(timeLeftCurrentQueueInMinutes, false);
				if (DeltaDNA.Singleton<GameManager>.Instance.Skulls >= skulls)
				{
					PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.TroopsQueueFinish, skulls, true, string.Empty);
					DeltaDNA.Singleton<GameManager>.Instance.Skulls = DeltaDNA.Singleton<GameManager>.Instance.Skulls - skulls;

					eCardName lastHired;
					if (building.Data.FinishFirstInQueue(out lastHired))
					{
						building.UpdateData();
						foreach (TrainingQueue.QueueItem item in queue)
						{
							if (item.type != lastHired) continue;
							instantAmount += item.amount;
							var priceData = CardManager.GetHealingPrice(item.type);
							if (priceData != null)
							{
								int temp2 = 0;
								if (priceData.TryGetPrice(InGameCurrency.RUM, out temp2)) totalRumCost += temp2;
								if (priceData.TryGetPrice(InGameCurrency.GOLD, out temp2)) totalGoldCost += temp2;
							}
						}
					}

					List<Building> allBuildingsOfThisType = BuildingManager.Instance.GetAllBuildingTypes(building.buildingType);
					for (int i = 0; i < allBuildingsOfThisType.Count; i++)
					{
						allBuildingsOfThisType[i].PlayInstaFinishParticles();
					}
				}
				else
				{
					GUIManager.Instance.ShowNotEnoughSkullsDialog(skulls - DeltaDNA.Singleton<GameManager>.Instance.Skulls);
				}
			}
		}
		building.PlayAnimation("Training_Complete");
		building.PlayAnimation("Idle");

		// The building's data is stored back in BuildingManager on every call, including refused
		// and skipped ones.
		BuildingManager.Instance.SetBuildingData(building.Data);
	}

	#endregion

	#region Defenders

	/// <summary>
	/// Subscribed in OnPlayerLoaded. Defender upgrades are fetched only for enemy and friend
	/// strongholds, the two level types IsDataLoadedFromBackend waits on.
	/// </summary>
	public void LevelLoaded(LevelData levelData)
	{
		if (levelData.LevelType == LevelType.ENEMY_STRONGHOLD)
		{
			LoadDefenderUpgrades();
		}
		else if (levelData.LevelType == LevelType.FRIEND_STRONGHOLD)
		{
			LoadDefenderUpgrades();
		}
	}

	/// <summary>
	/// Clears the flag and the old data, then requests the upgrades of the player who owns the
	/// current level rather than the local player.
	/// </summary>
	private void LoadDefenderUpgrades()
	{
		this._defenderUpgradesLoaded = false;
		Debug.Log(name + ": Requesting defender upgrades.");
		if (defenderUpgrades == null)
		{
			defenderUpgrades = new Dictionary<UnitTypes, Dictionary<UpgradeType, int>>(UnitTypesComparer.Instance);
		}
		defenderUpgrades.Clear();
		NetworkManager.Instance.Request(new UrlRequest("/upgrades/" + DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.PlayerId, null, OnDefenderUpgradesReceived, false, 5000));
	}

	private void OnDefenderUpgradesReceived(string data)
	{
		LoadDefenderUpgradesFromJSON(new JALROTIA_JSONObject(data));
	}

	/// <summary>
	/// Sets the flag before validation. Entries need unit, type and level fields whose names parse
	/// to the enums, and a later entry for the same unit and type overwrites an earlier one.
	/// </summary>
	private void LoadDefenderUpgradesFromJSON(JALROTIA_JSONObject j)
	{
		this._defenderUpgradesLoaded = true;

		if (j == null)
		{
			Debug.LogWarning(name + "LoadDefenderUpgradesFromJSON() got nothing");
			return;
		}

		foreach (JALROTIA_JSONObject upgrade in j["upgrades"].list)
		{
			if (upgrade["unit"] != null && upgrade["type"] != null && upgrade["level"] != null)
			{
				UnitTypes unit = UnitTypes.NONE;
				UpgradeType type = UpgradeType.Damage;
				if (ToolKit.TryParseEnum(ref unit, upgrade["unit"].str) == false)
				{
					continue;
				}
				if (ToolKit.TryParseEnum(ref type, upgrade["type"].str) == false)
				{
					continue;
				}
				int level = (int) upgrade["level"].n;

				if (!defenderUpgrades.ContainsKey(unit))
				{
					defenderUpgrades.Add(unit, new Dictionary<UpgradeType, int>(UpgradeTypeComparer.Instance));
				}
				defenderUpgrades[unit][type] = level;
			}
		}

		Debug.Log(name + ": Received defender upgrades.");
	}

	#endregion Defenders

	#region Cheating

	/// <summary>
	/// Clears only the barrack unit counts; upgrades, queues and stats are untouched.
	/// </summary>
	public void ResetData()
	{
		dictUnits.Clear();
	}

	/// <summary>
	/// Price at the given level, or at the unit's current level when level is -1; null when there
	/// is no stat.
	/// </summary>
	public PriceData GetUnitPrice(UnitTypes unit, int level = -1)
	{
		if (this._unitStatsLoaded == false)
		{
			Debug.LogError("Unit stats not loaded");
		}
		UnitLevelStat stat = GetUnitLevelStats(unit, level);
		if (stat != null)
		{
			return stat.price;
		}
		return null;
	}

	/// <summary>
	/// A level of -1 is replaced by the player's current level for the type, which is 0 for a
	/// locked unit. It returns null when the type has no stats.
	/// </summary>
	public UnitLevelStat GetUnitLevelStats(UnitTypes type, int level = -1)
	{
		if (this._unitStatsLoaded == false)
		{
			Debug.LogError("Unit stats not loaded");
		}

		UnitStat stats;
		if (unitStats.TryGetValue(type, out stats))
		{
			if (level == -1)
			{
				level = GetUnitLevel(type);
			}
			return stats.GetLevelStats(level);
		}

		return null;
	}

	public UnitStat GetUnitStats(UnitTypes type)
	{
		if (this._unitStatsLoaded == false)
		{
			Debug.LogError("Unit stats not loaded");
		}

		UnitStat st;
		if (unitStats.TryGetValue(type, out st))
		{
			return st;
		}
		return null;
	}

	/// <summary>
	/// Falls back to 100 when no level stat is found.
	/// </summary>
	public float GetUnitCrewValue(UnitTypes unit, int level = -1)
	{
		if (this._unitStatsLoaded == false)
		{
			Debug.LogError("Unit stats not loaded");
		}
		UnitLevelStat stat = GetUnitLevelStats(unit, level);
		return stat == null ? 100f : stat.crewValue;
	}

	/// <summary>
	/// With clamp set, it tops the count up to amount: wanting 5 with 3 owned creates 2, and owning
	/// 6 creates none. Units go through UnitCreated, so they are posted to the backend like normal
	/// recruits.
	/// </summary>
	public void CheatUnit(UnitTypes unit, int amount = 1, bool clamp = false)
	{
		int amount2 = 0;
		if (clamp)
		{
			int current = GetUnitCountByType(unit);
			amount2 = Mathf.Max(0, amount - current);
		}
		else
		{
			amount2 = amount;
		}
		if (amount2 > 0)
		{
			UnitCreated(unit, amount2);
		}
	}
	#endregion Cheating

	#region Population
	/// <summary>
	/// Returns -1 without a BuildingManager. Otherwise the cached value is reused until
	/// InvalidatePopulation runs. Each type's count is multiplied by its population requirement, or
	/// 1 without stats, and pending requested units are added on top. Example: 4 units at 1 and 2
	/// at 3 with 2 pending gives 12.
	/// </summary>
	public int GetCurrentPopulation()
	{			
		if (BuildingManager.Instance == null)
		{
			return -1;
		}

		if (InvalidPopulation)
		{
			CachedPopulation = 0;
			foreach(var kv in dictUnits)
			{
				// Ignore Undefined Unit Types
				if (kv.Key == UnitTypes.NONE)
					continue;
				
				UnitLevelStat stats = GetUnitLevelStats(kv.Key);
				
				// just assume cost of 1 if we cant find stats
				int pop = 1;
				
				if (stats != null)
				{
					pop = stats.populationRequirement;
				}

				if (((int)kv.Value) < 0)
				{
					dictUnits[kv.Key] = (ObscuredInt) 0;
				}
				
				CachedPopulation += (((int) kv.Value) * pop);
			}
			CachedPopulation += RequestedUnitCount;

			InvalidPopulation = false;

			// Records the frame on which a cached value was rebuilt.
			GameManager.CacheUpdateFrame = Time.frameCount;
		}

		return CachedPopulation;
	}

	/// <summary>
	/// Training population comes from BuildingManager and is cached under its own dirty flag.
	/// </summary>
	public int GetCurrentPopulationTraining()
	{
		if (BuildingManager.Instance == null)
		{
			return -1;
		}

		if (InvalidPopulationTraining)
		{
 			CachedPopulationTraining = BuildingManager.Instance.GetBuildingQueuePopulation();			
			InvalidPopulationTraining = false;

			GameManager.CacheUpdateFrame = Time.frameCount;
		}

		return CachedPopulationTraining;
	}

	/// <summary>
	/// Marks both the barrack and the training population for recomputation on the next read.
	/// </summary>
	public void InvalidatePopulation()
	{
		InvalidPopulation = true;
		InvalidPopulationTraining = true;
	}

	public int GetNumberOfUnitsReadyAndInQueue ( UnitTypes type )
	{
		return 0;
	}

	public int GetUnitCount()
	{
		return GetUnitCountByType(UnitTypes.NONE);
	}

	/// <summary>
	/// NONE means the total over all types; a type with no entry counts as 0.
	/// </summary>
	public int GetUnitCountByType(UnitTypes unitType = UnitTypes.NONE)
	{
		ObscuredInt unitCount;
		if (unitType != UnitTypes.NONE)
		{
			if (!dictUnits.TryGetValue(unitType, out unitCount))
			{
				unitCount = (ObscuredInt) 0;
			}
			return unitCount;
		}
		else
		{
			int count = 0;
			foreach (int difUnitCount in dictUnits.Values)
			{
				count += difUnitCount;
			}
			return count;
		}
	}
	#endregion Population

	#region Category Functions
	/// <summary>
	/// A type is listed once if any of its levels has the category; the order follows dictionary
	/// enumeration.
	/// </summary>
	public List<PowerupType> GetPowerupsInCategory(PowerupCategory category)
	{
		if (this._consumableStatsLoaded == false)
		{
			Debug.LogError("GetPowerupsInCategory: Unlocked powerups not loaded");
		}
		
		List<PowerupType> typesInCategory = new List<PowerupType>();
		foreach (KeyValuePair<PowerupType, Dictionary<int, PowerUpStat>> pair in consumableStats)
		{
			PowerupType type = pair.Key;
			foreach (KeyValuePair<int, PowerUpStat> statPair in pair.Value)
			{
				if (statPair.Value.category == category)
				{
					typesInCategory.Add(type);
					break;
				}
			}
		}
		return typesInCategory;
	}

	/// <summary>
	/// Returns the first category, in enum order, whose list contains the type, or NONE. It
	/// rebuilds the category list for every category it tries.
	/// </summary>
	public PowerupCategory GetCategoryForPowerup(PowerupType type)
	{
		foreach (PowerupCategory cat in Enum.GetValues(typeof(PowerupCategory)))
		{
			if ( GetPowerupsInCategory(cat).Contains(type) )
				return cat;
		}
		return PowerupCategory.NONE;
	}

	/// <summary>
	/// Priority at the current card level, or 0 without a stat.
	/// </summary>
	private int GetConsumablePriority(PowerupType type)
	{
		PowerUpStat stats = GetConsumableStats(type);
		if (stats != null)
		{
			return stats.priority;
		}
		return 0;
	}

	/// <summary>
	/// Insertion sort by ascending priority. The new type goes before existing types of equal
	/// priority: with [A(1), B(3)], inserting C(3) gives [A, C, B].
	/// </summary>
	public List<PowerupType> GetConsumablesInCategoryInPriorityOrder(PowerupCategory category)
	{
		if (_consumableStatsLoaded == false)
		{
			Debug.LogError("GetConsumablesInCategoryInPriorityOrder: Unlocked powerups not loaded");
		}
		
		List<PowerupType> typesInCategory = new List<PowerupType>();
		foreach (KeyValuePair<PowerupType, Dictionary<int, PowerUpStat>> pair in consumableStats)
		{
			PowerupType type = pair.Key;
			foreach (KeyValuePair<int, PowerUpStat> statPair in pair.Value)
			{
				if (statPair.Value.category == category)
				{
					// Insert
					int index = 0;
					for (int i = 0; i < typesInCategory.Count; i++)
					{
						if ( GetConsumablePriority(typesInCategory[i]) < statPair.Value.priority)
							index++;
						else 
							break;
					}

					typesInCategory.Insert(index, type);

					break;
				}
			}
		}
		return typesInCategory;
	}
	#endregion Category Functions

	#region Gang Consumables

	/// <summary>
	/// A fresh list copy, so callers cannot reorder the static array; its order sets the
	/// confirmation order.
	/// </summary>
	public List<PowerupType> GetGangConsumableTypes()
	{
		return _gangConsumableTypes.ToList();
	}

	/// <summary>
	/// Sums the held amounts of the three gang consumable types.
	/// </summary>
	public int GetGangConsumableAmount()
	{
		int amount = 0;
		foreach (var type in GetGangConsumableTypes())
		{
			amount += GetConsumableAmount(type);
		}
		return amount;
	}

	#endregion Gang Consumables

	#region Power Up Functions

	/// <summary>
	/// Scans the whole scene for SquadMemberAI each call and stuns only enemies, all of them unless
	/// useMaxRange is set. Range is measured on the ground plane with height ignored. Returns the
	/// stunned units, or null if the object search cast fails.
	/// </summary>
	public List<SquadMemberAI> Stun(float fTime, Vector3 vSource = default(Vector3), float maxRange = 100.0f, bool useMaxRange = false)
	{
		SquadMemberAI[] enemies = FindObjectsOfType(typeof(SquadMemberAI)) as SquadMemberAI[];

		List<SquadMemberAI> affectedUnits = new List<SquadMemberAI>();

		if (enemies == null)
		{
			return null;
		}

		foreach (SquadMemberAI ai in enemies)
		{
			if (ai == null || ai.transform == null || !ai.IsEnemy())
			{
				continue;
			}
			
			if (!useMaxRange)
			{
				// Stun all units regardless of distance
				ai.SetStunned(fTime);
				affectedUnits.Add(ai);
			}
			else
			{
				// vSource is a copy, so flattening its height here does not affect the caller.
				vSource.y = 0;
				Vector3 teapot = ai.transform.position;
				teapot.y = 0;
				
				if (Vector3.Distance(vSource, teapot) <= maxRange)
				{
					ai.SetStunned(fTime);
					affectedUnits.Add(ai);
				}
			}
		}
		return affectedUnits;
	}

	/// <summary>
	/// Ignored while an enrage is already active. maxRangeSqr is a squared distance, so a radius of
	/// 10 is passed as 100.
	/// </summary>
	public void Enrage(float fTime, float fDamageIncPerc, float fDamageIntakeIncPercentage, Vector3 vSource = default(Vector3), float maxRangeSqr = 100.0f)
	{
		if (!Enraged)
		{
			EnrageEffect = fDamageIncPerc;
			EnrageDamageIntakeEffect = fDamageIntakeIncPercentage;
			EnrageDuration = fTime;
			EnragePosition = vSource;
			EnrageRangeSqr = maxRangeSqr;
			StartCoroutine(CheckEnrage());
		}
	}

	private const float EnrageCheckIntervalTime = 0.1f;

	private float EnrageEffect = 0.0f;
	private float EnrageDamageIntakeEffect = 0.0f;
	private float EnrageDuration = 0.0f;
	private Vector3 EnragePosition = Vector3.zero;
	private WaitForSeconds EnrageCheckInterval = Yielders.Get(EnrageCheckIntervalTime);
	private float EnrageRangeSqr = 0.0f;
	private bool Enraged = false;

	/// <summary>
	/// Applies enrage once, at the start, to living player units inside the range, attaching a
	/// particle that is destroyed after the duration. It then counts the duration down in 0.1 steps
	/// until it runs out or the raid ends, clears enrage from those units and resets all enrage
	/// fields. Units spawned later are not affected.
	/// </summary>
	private IEnumerator CheckEnrage()
	{
		// Without a raid nothing happens, and Enraged stays false.
		if (RaidManager.Instance == null)
			yield break;

		Enraged = true;
		Object particleResource = Resources.Load("Particles/Units/EnrageParticleUnit");
		List<BaseSoldierAI> enragedUnits = new List<BaseSoldierAI>();
		if (EnrageDuration > 0 && !RaidManager.Instance.IsRaidFinished(false))
		{
			var playerUnits = BaseSoldierAI.PlayerInstances;
			for (int i = 0; i < playerUnits.Count; i++)
			{
				if (playerUnits[i] == null || playerUnits[i].isAlive == false) continue;
				Vector3 pos = playerUnits[i].transform.position;

				if (ToolKit.SqrDistance2D(EnragePosition, pos) <= EnrageRangeSqr)
				{
					playerUnits[i].SetEnrage(EnrageEffect, EnrageDamageIntakeEffect);
					enragedUnits.Add(playerUnits[i]);
					if (particleResource)
					{
						GameObject particle = Instantiate(particleResource, pos, Quaternion.identity) as GameObject;
						if (particle)
						{
							particle.transform.parent = playerUnits[i].transform;
							Destroy(particle, EnrageDuration);
						}
					}
				}
			}
		}

		// A 5-second enrage runs about 50 passes of this loop.
		while (RaidManager.Instance != null && EnrageDuration > 0 && !RaidManager.Instance.IsRaidFinished(false))
		{
			EnrageDuration -= EnrageCheckIntervalTime;
			yield return EnrageCheckInterval;
		}

		for (int i = 0; i < enragedUnits.Count; i++)
		{
			if (enragedUnits[i] == null) continue;
			enragedUnits[i].SetEnrage(0.0f, 0.0f);
		}

		EnrageEffect = 0.0f;
		EnrageDamageIntakeEffect = 0.0f;
		EnragePosition = Vector3.zero;
		EnrageDuration = 0.0f;
		Enraged = false;
	}
	#endregion Power Up Functions

	#region UI and Stats functions

	/// <summary>
	/// Fixed rank order for regular units from 0 to 8, 9 for any leader, and -1 for everything
	/// else.
	/// </summary>
	public int getRankValueForUnit(UnitTypes unittype)
	{
		switch (unittype)
		{
			case UnitTypes.SCALLYWAG:
				return 0;
			case UnitTypes.SCOUNDRELL:
				return 1;
			case UnitTypes.CLUBBER:
				return 2;
			case UnitTypes.CRAZY_CANNONEER:
				return 3;
			case UnitTypes.CANNON_UNIT:
				return 4;
			case UnitTypes.ZEPPELIN:
				return 5;
			case UnitTypes.SAPPER:
				return 6;
			case UnitTypes.FIRST_MAID:
				return 7;
			case UnitTypes.CALICO_KONG:
				return 8;
			default:
				if (LeaderManager.IsLeader(unittype)) return 9;
				break;
		}
		return -1;
	}

	#endregion functions

	#region Upgrade Extensions

	/// <summary>
	/// Reports false until all backend data has loaded, even if the list already has entries.
	/// </summary>
	internal bool IsUpgrading()
	{
		if (!IsDataLoadedFromBackend()) return false;
		return UpgradedUpgrades.Count > 0;
	}

	/// <summary>
	/// Yields the type once per level entry whose level requirement equals level, so a type can
	/// appear more than once.
	/// </summary>
	internal List<PowerupType> GetUnlockedPowerups(int level)
	{
		if (this._consumableStatsLoaded == false)
		{
			Debug.LogError("GetUnlockedPowerups: Unlocked powerups not loaded");
		}

		return (from i in consumableStats from j in i.Value where j.Value.levelReq == level select i.Key).ToList();
	}

	/// <summary>
	/// Like GetUnlockedPowerups but with requirements at or below level; types repeat once per
	/// matching level entry.
	/// </summary>
	internal List<PowerupType> GetPreviouslyUnlockedPowerups(int level)
	{
		if (this._consumableStatsLoaded == false)
		{
			Debug.LogError("GetPreviouslyUnlockedPowerups: Unlocked powerups not loaded");
		}

		return (from i in consumableStats from j in i.Value where j.Value.levelReq <= level select i.Key).ToList();
	}

	/// <summary>
	/// Adds up every stored level across all units and upgrade types, including the Level entries.
	/// </summary>
	internal int GetNumberOfUpgrades()
	{
		if (PlayerUpgrades == null) return 0;

		int result = 0;
		foreach (var unit in PlayerUpgrades)
		{
			foreach (var upgrade in unit.Value)
			{
				result += upgrade.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Sums maxLevel over the ongoing upgrades only, not over all units.
	/// </summary>
	internal int GetMaxNumberOfUpgrades()
	{
		int result = 0;
		for (int i = 0; i < UpgradedUpgrades.Count; i++)
		{
			UnitUpgrade item = UpgradedUpgrades[i];
			if (item == null) continue;
			result += item.maxLevel;
		}
		return result;
	}

	/// <summary>
	/// Lists the current leader first when it is a leader type, then each unit type owned at least
	/// once, in the fixed order below.
	/// </summary>
	internal List<UnitTypes> GetPlayerUnitTypes()
	{
		List<UnitTypes> result = new List<UnitTypes>();
		
		if (LeaderManager.IsLeader(LeaderManager.Instance.Leader))
			result.Add(LeaderManager.Instance.Leader);

		if (dictUnits.ContainsKey(UnitTypes.SCALLYWAG) && (int) dictUnits[UnitTypes.SCALLYWAG] >= 1) 
			result.Add(UnitTypes.SCALLYWAG);

		if (dictUnits.ContainsKey(UnitTypes.SCOUNDRELL) && (int) dictUnits[UnitTypes.SCOUNDRELL] >= 1)
			result.Add(UnitTypes.SCOUNDRELL);

		if (dictUnits.ContainsKey(UnitTypes.CLUBBER) && (int) dictUnits[UnitTypes.CLUBBER] >= 1)
			result.Add(UnitTypes.CLUBBER);

		if (dictUnits.ContainsKey(UnitTypes.CRAZY_CANNONEER) && (int) dictUnits[UnitTypes.CRAZY_CANNONEER] >= 1)
			result.Add(UnitTypes.CRAZY_CANNONEER);

		if (dictUnits.ContainsKey(UnitTypes.ZEPPELIN) && (int) dictUnits[UnitTypes.ZEPPELIN] >= 1)
			result.Add(UnitTypes.ZEPPELIN);

		if (dictUnits.ContainsKey(UnitTypes.CANNON_UNIT) && (int) dictUnits[UnitTypes.CANNON_UNIT] >= 1)
			result.Add(UnitTypes.CANNON_UNIT);

		if (dictUnits.ContainsKey(UnitTypes.SAPPER) && (int) dictUnits[UnitTypes.SAPPER] >= 1)
			result.Add(UnitTypes.SAPPER);

		if (dictUnits.ContainsKey(UnitTypes.FIRST_MAID) && (int) dictUnits[UnitTypes.FIRST_MAID] >= 1)
			result.Add(UnitTypes.FIRST_MAID);

		if (dictUnits.ContainsKey(UnitTypes.CALICO_KONG) && (int) dictUnits[UnitTypes.CALICO_KONG] >= 1)
			result.Add(UnitTypes.CALICO_KONG);

		return result;
	}

	/// <summary>
	/// Returns 1 when the unit has no stats or no stat for the level; a level of -1 means the
	/// current level.
	/// </summary>
	public float GetDamageAgainstBuildingMultiplier(UnitTypes unitType, eBuildingType buildingType, int level = -1)
	{
		if (!unitStats.ContainsKey(unitType)) return 1;
		
		var unitLevelStats = GetUnitLevelStats(unitType, level);
		return unitLevelStats == null ? 1 : unitLevelStats.GetDamageAgainstBuildingMultiplier(buildingType);
	}
	
	public float GetDamageAgainstBuildingShieldMultiplier(UnitTypes unitType, eBuildingType buildingType, int level = -1)
	{
		if (!unitStats.ContainsKey(unitType)) return 1;
		
		var unitLevelStats = GetUnitLevelStats(unitType, level);
		return unitLevelStats == null ? 1 : unitLevelStats.shieldDamageMul;
	}

	/// <summary>
	/// Unknown types fall back to the scallywag battle sprite.
	/// </summary>
	internal string GetBattleUnitSprite(UnitTypes type)
	{
		switch (type)
		{
			case UnitTypes.SCALLYWAG: return "Battle_unit_scallywag";
			case UnitTypes.SCOUNDRELL: return "Battle_unit_scoundrel";
			case UnitTypes.CLUBBER: return "Battle_unit_clubber";
			case UnitTypes.CRAZY_CANNONEER: return "Battle_unit_cannoneer";
			case UnitTypes.ZEPPELIN: return "Battle_unit_zeppelin";
			case UnitTypes.CANNON_UNIT: return "Battle_unit_cannon";
			case UnitTypes.SAPPER: return "Battle_unit_sapper";
			case UnitTypes.FIRST_MAID: return "Battle_unit_maid";
			case UnitTypes.CALICO_KONG: return "Battle_unit_kong";
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: return "Battle_leader_jackbarrel";
			case UnitTypes.LEADER_WALKER_LE_PLANC: return "Battle_leader_walkerdeplanc";
			case UnitTypes.LEADER_BREWMASTER_BOB: return "Battle_leader_brewmasterbob";
			case UnitTypes.LEADER_MADAME_JUJU: return "Battle_leader_madame_juju";
			case UnitTypes.LEADER_MAXWELL: return "Battle_leader_maxwell";
			default: return "Battle_unit_scallywag";
		}
	}

	internal string GetRoundUnitSprite(UnitTypes type)
	{
		switch (type)
		{
			case UnitTypes.CLUBBER: return "UnitRender_Clubber_400px";
			case UnitTypes.CRAZY_CANNONEER: return "UnitRender_Cannoneer_400px";
			case UnitTypes.SCALLYWAG: return "UnitRender_Scallywag_400px";
			case UnitTypes.SCOUNDRELL: return "UnitRender_Scoundrel_400px";
			case UnitTypes.CANNON_UNIT: return "UnitRender_Cannon_400px";
			case UnitTypes.ZEPPELIN: return "UnitRender_Zeppelin_400px";
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: return "round_jackbarrel";
			case UnitTypes.LEADER_WALKER_LE_PLANC: return "round_walkerdeplanc";
			case UnitTypes.LEADER_BREWMASTER_BOB: return "round_brewmasterbob";
			case UnitTypes.LEADER_MADAME_JUJU: return "round_madame_juju";
			case UnitTypes.LEADER_MAXWELL: return "round_maxwell";
			case UnitTypes.SAPPER: return "UnitRender_Sapper_400px";
			case UnitTypes.FIRST_MAID: return "UnitRender_FirstMaid_400px";
			case UnitTypes.CALICO_KONG: return "UnitRender_Kong_400px";
			default: return string.Empty;
		}
	}

	internal string GetTavernUnitSprite(UnitTypes type)
	{
		switch (type)
		{
			case UnitTypes.CANNON_UNIT: return "tavern_unit_cannon";
			case UnitTypes.CLUBBER: return "tavern_unit_clubber";
			case UnitTypes.CRAZY_CANNONEER: return "tavern_unit_cannoneer";
			case UnitTypes.SCALLYWAG: return "tavern_unit_scallywag";
			case UnitTypes.SCOUNDRELL: return "tavern_unit_scoundrel";
			case UnitTypes.ZEPPELIN: return "tavern_unit_zeppelin";
			case UnitTypes.SAPPER: return "tavern_unit_sapper";
			case UnitTypes.FIRST_MAID: return "tavern_unit_first_maid";
			case UnitTypes.CALICO_KONG: return "tavern_unit_kong";
			default: return string.Empty;
		}
	}

	/// <summary>
	/// Example: CLUBBER gives "UnitRender_Clubber_400px"; a type without a sprite name gives
	/// "UnitRender__400px".
	/// </summary>
	internal string GetBarracksUnitSprite(UnitTypes type)
	{
		var sb = new StringBuilder("UnitRender_");
		sb.Append(GetUnitSpriteName(type));
		sb.Append("_400px");
		return sb.ToString();
	}

	internal string GetBarracksUnitHighlightSprite(UnitTypes type)
	{
		return (GetBarracksUnitSprite(type) + "_highlight");
	}

	/// <summary>
	/// Leaders use their battle sprite; other units get "Icon_" plus the sprite name.
	/// </summary>
	internal string GetBarracksUnitIcon(UnitTypes type)
	{
		if (LeaderManager.Instance.UnitIsLeader(type)) return GetBattleUnitSprite(type);
		var sb = new StringBuilder("Icon_");
		sb.Append(GetUnitSpriteName(type));
		return sb.ToString();
	}

	internal string GetUnitSpriteName(UnitTypes type)
	{
		switch (type)
		{
			case UnitTypes.CANNON_UNIT: return "Cannon";
			case UnitTypes.CLUBBER: return "Clubber";
			case UnitTypes.CRAZY_CANNONEER: return "Cannoneer";
			case UnitTypes.SCALLYWAG: return "Scallywag";
			case UnitTypes.SCOUNDRELL: return "Scoundrel";
			case UnitTypes.ZEPPELIN: return "Zeppelin";
			case UnitTypes.SAPPER: return "Sapper";
			case UnitTypes.FIRST_MAID: return "FirstMaid";
			case UnitTypes.CALICO_KONG: return "Kong";
			default: return string.Empty;
		}
	}

	internal string GetRadialUnitSprite(UnitTypes type)
	{
		switch (type)
		{
			case UnitTypes.CLUBBER: return "radial_clubber_btn";
			case UnitTypes.CRAZY_CANNONEER: return "radial_cannoneer_btn";
			case UnitTypes.SCALLYWAG: return "radial_scallywag_btn";
			case UnitTypes.SCOUNDRELL: return "radial_scoundrel_btn";
			case UnitTypes.CANNON_UNIT: return "radial_cannon_btn";
			case UnitTypes.ZEPPELIN: return "radial_zeppelin_btn";
			case UnitTypes.SAPPER: return "radial_sapper_btn";
			case UnitTypes.FIRST_MAID: return "radial_maid_btn";
			case UnitTypes.CALICO_KONG: return "radial_kong_btn";
			case UnitTypes.LEADER_CAPTAIN_JACK_BARREL: return "jack_barrel_radial";
			case UnitTypes.LEADER_WALKER_LE_PLANC: return "walker_de_planc_radial";
			case UnitTypes.LEADER_BREWMASTER_BOB: return "brewmasterbob_radial";
			case UnitTypes.LEADER_MADAME_JUJU: return "madame_juju_radial";
			case UnitTypes.LEADER_MAXWELL: return "maxwell_radial";
			default: return string.Empty;
		}
	}

	#region Consumable Extensions

	/// <summary>
	/// Calls the callback synchronously exactly once. It refuses when there is no MAD_ALCHEMIST,
	/// when three gang consumables are already held, or when fewer than _consumableRequestTime
	/// minutes have passed since the last donation request. Each refusal shows its message only if
	/// showMessage is set.
	/// </summary>
	public void CanRequestConsumable(bool showMessage, System.Action<bool> callback)
	{
		// Player shouldn't be able to place orders without a mad alchemist
		if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.MAD_ALCHEMIST) < 1)
		{
			if (showMessage)
			{
				string msg = Language.Get("REQUEST_ERROR_3", "Text");
				GUIManager.Instance.ShowImportantMessage(msg);
			}

			callback(false);
			return;
		}

		// Is there even space for this brew ?
		if (GetGangConsumableAmount() >= 3)
		{
			if (showMessage)
			{
				string msg = Language.Get("REQUEST_ERROR_1", "Text");
				GUIManager.Instance.ShowImportantMessage(msg);
			}
			callback(false);
			return;
		}

		// Wait until cool down expired:
		TimeSpan timePassed = NetworkManager.Now - DeltaDNA.Singleton<GameManager>.Instance.DonationRequestTime;
		// Example: with a 30-minute cooldown and 12 minutes passed the request is refused, and
		// GetTimeUntilNextRequest reports 18 minutes.
		if (timePassed < new TimeSpan(0, _consumableRequestTime, 0))
		{
			if (showMessage)
			{
				string msg = Language.Get("REQUEST_ERROR_2", "Text");
				GUIManager.Instance.ShowImportantMessage(msg);
			}
			callback(false);
			return;
		}
		callback(true);
	}

	/// <summary>
	/// Becomes negative once the cooldown has passed.
	/// </summary>
	public TimeSpan GetTimeUntilNextRequest()
	{
		TimeSpan timePassed = NetworkManager.Now - DeltaDNA.Singleton<GameManager>.Instance.DonationRequestTime;
		return new TimeSpan(0, _consumableRequestTime, 0) - timePassed;
	}

	/// <summary>
	/// GangBombardment shares the default branch, so it and every non-gang type cost rum.
	/// </summary>
	public static InGameCurrency GetConsumableCurrency(PowerupType type)
	{
		switch (type)
		{
			case PowerupType.GangBottleOfGrog:		return InGameCurrency.GOLD;
			case PowerupType.GangClusterBomb:		return InGameCurrency.SKULLS;
			case PowerupType.GangBombardment:
			default:								return InGameCurrency.RUM;
		}
	}

	/// <summary>
	/// GrenadeBomb and any other unlisted type use the default bomb sprite.
	/// </summary>
	public string GetConsumableSprite(PowerupType type)
	{
		switch (type)
		{
			// Gang - Bought from black market with rum
			case PowerupType.BottleOfGrog:			return "consumable_grog";
			case PowerupType.FoofPowder:			return "consumable_foof_powder";
			case PowerupType.ShipSupport:			return "consumable_ship_support_flare";
			case PowerupType.EnragePotion:			return "consumable_enrage_potion";
			case PowerupType.ControlBomb:			return "consumable_control_doll";

			// Gang - Bought from black market with gold
			case PowerupType.GangBottleOfGrog:		return "Gang_Consumables_Brew_No_BG";
			case PowerupType.GangBombardment:		return "Gang_Consumables_Wrath_Bottle_No_BG";
			case PowerupType.GangClusterBomb:		return "Gang_Consumables_JollyRoger_No_BG";

			default:								return "consumable_bomb";
		}
	}

	#endregion

	#endregion Upgrade Extensions

	/// <summary>
	/// The unit's level is its Level upgrade; 0 means locked.
	/// </summary>
	public int GetUnitLevel(UnitTypes type)
	{
		int level = GetUpgradeLevel(type, UpgradeType.Level);
		return level;
	}

	/// <summary>
	/// Level of the highest stat entry, or -1 when the type has no stats.
	/// </summary>
	public int GetMaxUnitLevel(UnitTypes type)
	{
		UnitStat s;
		if (unitStats.TryGetValue(type, out s))
		{
			UnitLevelStat st = s.GetMaxLevelStats();
			return st.level;
		}
		return -1;
	}

	public bool IsLocked(UnitTypes type)
	{
		return GetUnitLevel(type) == 0;
	}

	/// <summary>
	/// True only when a stat exists for the next level and its requirements are met.
	/// </summary>
	public bool CanUpgrade(UnitTypes type)
	{
		int level = GetUnitLevel(type);
		UnitLevelStat stats = GetUnitLevelStats(type, level + 1);
		return stats != null && stats.MeetsRequirements();
	}
}
