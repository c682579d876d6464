/*
 * Holds the live state of one placed building: identity, position and rotation, level, hit points,
 * stored gold, rum and items, gift message text, combat stats, an optional raid mission and an
 * optional training queue. Most training members check that the TrainingQueue exists before
 * forwarding to it and otherwise return neutral values such as 0, false, null or
 * TimeSpan.MaxValue. Queueing therefore has no effect until CreateTrainingQueue has run. Raid
 * mission starts, cancels and instant finishes push the updated object back through
 * BuildingManager.SetBuildingData. ToJson writes the saved subset, adding wall, item, gift, queue
 * and raid fields only for the building types that use them.
 */
using System.Collections.Generic;
using DeltaDNA;
using UnityEngine;
using System;
using System.Globalization;

public class BuildingData
{
	/// <summary>
	/// The active raid camp mission: the mission definition, its id (used to detect a repeated
	/// start) and the time it ends.
	/// </summary>
	public class RaidMission
	{
		public MissionManager.RaidCampMission data;

		public string id;

		/// <summary>
		/// Defaults to the creation time; StartRaidMission overwrites it.
		/// </summary>
		public DateTime missionEndTime = NetworkManager.Now;
	}

	public static int BUILDING_DATA_VERSION = 6;

	private string id = string.Empty;

	/// <summary>
	/// Stays -1 until Id is assigned; the Id setter keeps it equal to the hash of the id string.
	/// </summary>
	private int idHash = -1;

	private eBuildingType buildingType;

	private int level;

	public Vector3 Position;

	public Quaternion Rotation;

	public bool forceToGrid = true;

	private float rotationOffset;

	private int hitPoints;

	private int shieldHitPoints;

	private int goldStorage;

	private int goldAmount;

	private int rumStorage;

	private int rumAmount;

	private float itemAmount;

	private int itemStorageSpace = 100;

	public DateTime ConstructionStarted;

	public DateTime ItemCollectedTime = NetworkManager.Now;

	public DateTime ItemGenNextTime = NetworkManager.Now.AddSeconds(1.0);

	private bool upgrading;

	public int giftGoldAmount;

	public int giftRumAmount;

	public int giftSkullsAmount;

	public string messageText = string.Empty;

	public string messageAuthor = string.Empty;

	public string messageAuthorName = string.Empty;

	private int damage;

	private float range;

	private float damageFalloff = 1f;

	private float rangeFalloff = 1f;

	private float fireRate;

	private RaidMission activeRaidMission;

	public string wallConnectionID = string.Empty;

	/// <summary>
	/// Null for buildings that don't train; every queue member below checks for null first.
	/// </summary>
	private TrainingQueue _trainingQueue = null;

	/// <summary>
	/// BuildingType and Type read and write the same field.
	/// </summary>
	public eBuildingType BuildingType
	{
		get
		{
			return this.buildingType;
		}
		set
		{
			this.buildingType = value;
		}
	}

	/// <summary>
	/// With a target, the raw damage is scaled by the multiplier BuildingManager reports for this
	/// building type against that unit, then truncated: damage 10 with multiplier 1.5 gives 15, and
	/// with 0.33 gives 3. NONE returns the raw value.
	/// </summary>
	public int GetDamage(UnitTypes target)
	{
		if (target == UnitTypes.NONE)
		{
			return this.damage;
		}
		return (int)((float)this.damage * BuildingManager.Instance.GetDamageMultiplierAgainst(this.buildingType, target));
	}

	public void SetDamage(int damage)
	{
		this.damage = damage;
	}

	public float Range
	{
		get
		{
			return this.range;
		}
		set
		{
			this.range = value;
		}
	}

	public float DamageFalloff
	{
		get
		{
			return this.damageFalloff;
		}
		set
		{
			this.damageFalloff = value;
		}
	}

	public float RangeFalloff
	{
		get
		{
			return this.rangeFalloff;
		}
		set
		{
			this.rangeFalloff = value;
		}
	}

	public float FireRate
	{
		get
		{
			return this.fireRate;
		}
		set
		{
			this.fireRate = value;
		}
	}

	public RaidMission ActiveRaidMission
	{
		get
		{
			return this.activeRaidMission;
		}
		set
		{
			this.activeRaidMission = value;
		}
	}

	/// <summary>
	/// Starting the mission that is already active clears it instead, and no rum is charged.
	/// Otherwise the rum price is removed, any other active mission is replaced, the end time is
	/// set Duration hours ahead and the change is pushed to BuildingManager when one exists.
	/// </summary>
	public void StartRaidMission(MissionManager.RaidCampMission mission)
	{
		if (this.activeRaidMission != null && this.activeRaidMission.id == mission.Id)
		{
			this.activeRaidMission = null;
			return;
		}
		GameManager.Instance.RemoveRum(mission.Price);
		this.activeRaidMission = new RaidMission();
		this.activeRaidMission.data = mission;
		this.activeRaidMission.id = mission.Id;
		this.activeRaidMission.missionEndTime = NetworkManager.Now.AddHours(mission.Duration);
		if (BuildingManager.Instance)
		{
			BuildingManager.Instance.SetBuildingData(this);
		}
	}

	/// <summary>
	/// Clears the mission without refunding any rum and pushes the change to BuildingManager.
	/// </summary>
	public void CancelRaidMission()
	{
		this.activeRaidMission = null;
		if (BuildingManager.Instance)
		{
			BuildingManager.Instance.SetBuildingData(this);
		}
	}

	public void InstantFinishRaidMission()
	{
		if (this.activeRaidMission == null)
		{
			return;
		}
		// The remaining minutes are converted into a skull cost. When the player has enough, the
		// spend is recorded, the skulls are deducted and the end time is moved to now. Otherwise
		// the dialog shows the shortfall, e.g. a cost of 30 with 20 skulls reports 10.
		TimeSpan raidTimeLeft = GetRaidTimeLeft();
		int num = NetworkManager.Instance.TimeToSkulls(raidTimeLeft.TotalMinutes, false);
		if (GameManager.Instance.Skulls >= num)
		{
			PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.RaidCampRaid, num, true, this.activeRaidMission.data.Name);
			GameManager.Instance.Skulls -= num;
			this.activeRaidMission.missionEndTime = NetworkManager.Now;
			if (BuildingManager.Instance)
			{
				BuildingManager.Instance.SetBuildingData(this);
			}
		}
		else
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(num - GameManager.Instance.Skulls);
		}
	}

	/// <summary>
	/// With no mission the result is a zero TimeSpan. Otherwise the gap from CompareTimeStamp is
	/// applied to one captured now and compared again, so both steps use the same reference time.
	/// </summary>
	public TimeSpan GetRaidTimeLeft()
	{
		TimeSpan result = default(TimeSpan);
		if (this.activeRaidMission == null)
		{
			return result;
		}
		DateTime now = NetworkManager.Now;
		DateTime missionEndTime = now;
		TimeSpan timeSpan = NetworkManager.Instance.CompareTimeStamp(this.activeRaidMission.missionEndTime, NetworkManager.Now);
		missionEndTime = missionEndTime.AddSeconds(timeSpan.TotalSeconds);
		return NetworkManager.Instance.CompareTimeStamp(missionEndTime, now);
	}

	/// <summary>
	/// Duration is in hours; the span is measured with the same CompareTimeStamp used for time
	/// left, so the two values can be compared.
	/// </summary>
	public TimeSpan GetRaidTimeTotal(int duration)
	{
		DateTime now = NetworkManager.Now;
		DateTime dateTime = now;
		dateTime = dateTime.AddHours(duration);
		TimeSpan result = NetworkManager.Instance.CompareTimeStamp(dateTime, now);
		return result;
	}

	/// <summary>
	/// Replaces any existing queue with an empty one.
	/// </summary>
	public void CreateTrainingQueue()
	{
		this._trainingQueue = new TrainingQueue();
	}

	public bool HasTrainingQueue()
	{
		return this._trainingQueue != null;
	}

	public int GetUnitQueueCount()
	{
		if (this._trainingQueue == null)
		{
			return 0;
		}
		return this._trainingQueue.GetUnitQueueCount();
	}

	public bool IsTraining()
	{
		return this._trainingQueue != null && this._trainingQueue.IsTraining();
	}

	public bool IsTraining(eCardName card)
	{
		return this._trainingQueue != null && this._trainingQueue.IsTraining(card);
	}

	public LinkedList<TrainingQueue.QueueItem> GetUnitQueue()
	{
		if (this._trainingQueue == null)
		{
			return null;
		}
		return this._trainingQueue.GetUnitQueue();
	}

	public void SetUnitQueue(LinkedList<TrainingQueue.QueueItem> queue)
	{
		if (this._trainingQueue != null)
		{
			this._trainingQueue.SetUnitQueue(queue);
		}
	}

	/// <summary>
	/// Fails without a queue, while the tutorial blocks hiring, or for NONE. A unit's population
	/// cost defaults to 1 when it has no level stats. Current plus in-training population must stay
	/// within the cap: 17 + 3 against a cap of 20 passes, while 18 + 3 fails and shows the cap HUD
	/// animation and error when GameErrors exists.
	/// </summary>
	public bool CanHire(UnitTypes unitType)
	{
		if (this._trainingQueue == null)
		{
			return false;
		}
		if (!TutorialsManager.Instance.CanHireUnits(UnitTypes.NONE))
		{
			return false;
		}
		if (unitType == UnitTypes.NONE)
		{
			return false;
		}
		UnitLevelStat unitLevelStats = UnitManager.Instance.GetUnitLevelStats(unitType);
		int num = 1;
		if (unitLevelStats != null)
		{
			num = unitLevelStats.populationRequirement;
		}
		int num2 = UnitManager.Instance.GetCurrentPopulation() + UnitManager.Instance.GetCurrentPopulationTraining();
		// A combined total of -1 refuses hiring.
		if (num2 == -1)
		{
			return false;
		}
		int populationCap = BuildingManager.Instance.GetPopulationCap();
		if (num2 + num > populationCap)
		{
			if (GameErrors.Instance)
			{
				GUIManager.Instance.PlayHudAnimation("Stronghold_Population_Cap_Full");
				GameErrors.Instance.SetError(eGameError.ERROR_POPULATION_CAP_UNITS);
			}
			return false;
		}
		return true;
	}

	public bool QueueUnit(eCardName cardName)
	{
		if (this._trainingQueue == null)
		{
			Debug.LogError("Training queue doesn't exist when queueing units");
			return false;
		}
		if (cardName == eCardName.NONE)
		{
			Debug.LogError("Invalid unit type when queueing");
			return false;
		}
		this._trainingQueue.QueueUnit(cardName, this.buildingType);
		PirateEventCreator.RecordTrainingStart(this.buildingType, cardName);
		return true;
	}

	/// <summary>
	/// The finish event and achievement counter run whatever DeQueueUnit returns, using the card it
	/// reports.
	/// </summary>
	public bool DeQueueUnit(out eCardName SpawnedUnitType)
	{
		if (this._trainingQueue == null)
		{
			Debug.LogError("Training queue doesn't exist when dequeueing units");
			SpawnedUnitType = eCardName.NONE;
			return false;
		}
		bool result = this._trainingQueue.DeQueueUnit(out SpawnedUnitType);
		this.SendRepairSquadFinishedEvent(this.buildingType, SpawnedUnitType);
		return result;
	}

	public bool FinishFirstInQueue(out eCardName SpawnedUnitType)
	{
		if (this._trainingQueue == null)
		{
			Debug.LogError("Training queue doesn't exist when FinishFirstInQueue units");
			SpawnedUnitType = eCardName.NONE;
			return false;
		}
		bool result = this._trainingQueue.FinishFirstQueue(out SpawnedUnitType);
		this.SendRepairSquadFinishedEvent(this.buildingType, SpawnedUnitType);
		return result;
	}

	public bool FinishQueue(out Dictionary<eCardName, int> allCompletedTypes)
	{
		if (this._trainingQueue == null)
		{
			allCompletedTypes = null;
			return false;
		}
		bool result = this._trainingQueue.FinishQueue(out allCompletedTypes);
		// One event is sent per distinct card key, not per unit counted in its value.
		foreach (KeyValuePair<eCardName, int> allCompletedType in allCompletedTypes)
		{
			this.SendRepairSquadFinishedEvent(this.buildingType, allCompletedType.Key);
		}
		return result;
	}

	public bool FinishBattleDeckQueue(out Dictionary<eCardName, int> allCompletedTypes)
	{
		if (this._trainingQueue == null)
		{
			allCompletedTypes = null;
			return false;
		}
		bool result = this._trainingQueue.FinishBattleDeckQueue(out allCompletedTypes);
		foreach (KeyValuePair<eCardName, int> allCompletedType in allCompletedTypes)
		{
			this.SendRepairSquadFinishedEvent(this.buildingType, allCompletedType.Key);
		}
		return result;
	}

	/// <summary>
	/// Raises the RepairSquads achievement count by one and records the training finish through
	/// PirateEventCreator.
	/// </summary>
	private void SendRepairSquadFinishedEvent(eBuildingType buildingType, eCardName cardName)
	{
		Singleton<AchievementManager>.Instance.RepairSquads++;
		PirateEventCreator.RecordTrainingFinish(buildingType, cardName);
	}

	/// <summary>
	/// MaxValue stands for a building without a queue, here and in the other time-left members.
	/// </summary>
	public TimeSpan GetTotalQueueTimeLeft(bool fulltimeOnly = false)
	{
		if (this._trainingQueue == null)
		{
			return TimeSpan.MaxValue;
		}
		return this._trainingQueue.GetTotalQueueTimeLeft(fulltimeOnly);
	}

	public TimeSpan GetTotalBattleDeckQueueTimeLeft(bool fulltimeOnly = false)
	{
		if (this._trainingQueue == null)
		{
			return TimeSpan.MaxValue;
		}
		return this._trainingQueue.GetTotalBattleDeckQueueTimeLeft(fulltimeOnly);
	}

	public TimeSpan GetCurrentQueueTimeLeft()
	{
		if (this._trainingQueue == null)
		{
			return TimeSpan.MaxValue;
		}
		return this._trainingQueue.GetCurrentQueueTimeLeft();
	}

	public float GetCurrentUnitTrainingTime()
	{
		if (this._trainingQueue == null)
		{
			return 0f;
		}
		eCardName firstInQueue = this._trainingQueue.GetFirstInQueue();
		if (firstInQueue == eCardName.NONE)
		{
			return 0f;
		}
		return CardManager.GetHealingTime(firstInQueue);
	}

	public eCardName GetCurrentUnit()
	{
		if (this._trainingQueue == null)
		{
			return eCardName.NONE;
		}
		return this._trainingQueue.GetFirstInQueue();
	}

	public bool RemoveFromQueue(eCardName type)
	{
		if (this._trainingQueue == null)
		{
			return false;
		}
		bool result = this._trainingQueue.RemoveFromQueue(type);
		return result;
	}

	public int GetNumUnitsInQueue(eCardName card)
	{
		if (this._trainingQueue == null)
		{
			return 0;
		}
		return this._trainingQueue.GetNumUnitsInQueue(card);
	}

	/// <summary>
	/// Without a queue this reads as now, and writes are dropped.
	/// </summary>
	public DateTime UnitQueueNextTime
	{
		get
		{
			return (this._trainingQueue == null) ? NetworkManager.Now : this._trainingQueue.GetUnitQueueNextTime();
		}
		set
		{
			if (this._trainingQueue != null)
			{
				this._trainingQueue.SetUnitQueueNextTime(value);
			}
		}
	}

	public TimeSpan GetTotalQueueTime()
	{
		if (this._trainingQueue == null)
		{
			return TimeSpan.MaxValue;
		}
		// While units are upgrading, a blacksmith reports the upgrade duration in seconds instead
		// of its queue time.
		if (BuildingManager.IsBlacksmith(this.buildingType) && UnitManager.Instance.IsUpgrading())
		{
			return TimeSpan.FromSeconds(UnitManager.Instance.GetUpgradeDuration());
		}
		return this._trainingQueue.GetTotalQueueTime();
	}

	public void AddToQueueWhenLoading(eCardName card)
	{
		if (this._trainingQueue != null)
		{
			this._trainingQueue.AddToQueueWhenLoading(card);
		}
	}

	public bool Upgrading
	{
		get
		{
			return this.upgrading;
		}
		set
		{
			this.upgrading = value;
		}
	}

	public string Id
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
			// The hash is refreshed on every assignment, so IdHash always matches Id.
			this.idHash = Animator.StringToHash(this.id);
		}
	}

	public int IdHash
	{
		get
		{
			return this.idHash;
		}
	}

	public eBuildingType Type
	{
		get
		{
			return this.buildingType;
		}
		set
		{
			this.buildingType = value;
		}
	}

	public int Level
	{
		get
		{
			return this.level;
		}
		set
		{
			this.level = value;
		}
	}

	public int HitPoints
	{
		get
		{
			return this.hitPoints;
		}
		set
		{
			this.hitPoints = value;
		}
	}

	public int ShieldHitPoints
	{
		get
		{
			return this.shieldHitPoints;
		}
		set
		{
			this.shieldHitPoints = value;
		}
	}

	public int ItemStorageSpace
	{
		get
		{
			return this.itemStorageSpace;
		}
		set
		{
			this.itemStorageSpace = value;
		}
	}

	public float ItemAmount
	{
		get
		{
			return this.itemAmount;
		}
		set
		{
			this.itemAmount = value;
		}
	}

	public void SetItemAmount(float fAmount)
	{
		this.itemAmount = fAmount;
	}

	/// <summary>
	/// Write-only raw capacity; read it through GetGoldStorageSpace.
	/// </summary>
	public int GoldStorageSpace
	{
		set
		{
			this.goldStorage = value;
		}
	}

	/// <summary>
	/// With buff, the raw capacity is scaled by the gold storage bonus and truncated, e.g. 1000 at
	/// 1.25 gives 1250. Zero capacity returns 0 without consulting BuildingManager.
	/// </summary>
	public int GetGoldStorageSpace(bool buff)
	{
		if (buff)
		{
			if (this.goldStorage == 0)
			{
				return 0;
			}
			return (int)((float)this.goldStorage * BuildingManager.Instance.GetGoldStorageBonus());
		}
		return this.goldStorage;
	}

	public int GoldAmount
	{
		get
		{
			return this.goldAmount;
		}
	}

	public void SetGoldAmount(int amount)
	{
		this.goldAmount = amount;
	}

	/// <summary>
	/// Fills up to the buffed capacity and returns what did not fit: with 900 stored and a capacity
	/// of 1000, adding 250 leaves 1000 and returns 150.
	/// </summary>
	public int AddGold(int amount)
	{
		int goldStorageSpace = GetGoldStorageSpace(true);
		if (this.goldAmount + amount > goldStorageSpace)
		{
			int result = this.goldAmount + amount - goldStorageSpace;
			this.goldAmount = goldStorageSpace;
			Debug.Log("Adding gold (" + amount + ") to " + BuildingType.ToString() + " OVERFLOW: " + result + " Gold is moved");
			return result;
		}
		this.goldAmount += amount;
		Debug.Log("Added gold (" + amount + ") to " + BuildingType.ToString());
		return 0;
	}

	/// <summary>
	/// Adds amount, so callers pass a negative value to withdraw. If the total would drop below
	/// zero, it is set to 0 and the shortfall is returned, e.g. 100 stored and -150 gives 0 and
	/// returns 50.
	/// </summary>
	public int RemoveGold(int amount)
	{
		if (this.goldAmount + amount < 0)
		{
			int result = Mathf.Abs(this.goldAmount + amount);
			this.goldAmount = 0;
			Debug.Log("Removing gold (" + amount + ") from " + BuildingType.ToString() + " NOT ENOUGH GOLD: " + result + " Gold is still needed");
			return result;
		}
		this.goldAmount += amount;
		Debug.Log("Removed gold (" + amount + ") from " + BuildingType.ToString());
		return 0;
	}

	/// <summary>
	/// Unlike gold, the getter always applies the rum storage bonus; the setter stores the raw
	/// capacity.
	/// </summary>
	public int RumStorageSpace
	{
		get
		{
			if (this.rumStorage == 0)
			{
				return 0;
			}
			return (int)((float)this.rumStorage * BuildingManager.Instance.GetRumStorageBonus());
		}
		set
		{
			this.rumStorage = value;
		}
	}

	public int RumAmount
	{
		get
		{
			return this.rumAmount;
		}
	}

	public void SetRumAmount(int amount)
	{
		this.rumAmount = amount;
	}

	/// <summary>
	/// Same overflow rule as AddGold, measured against the buffed rum capacity.
	/// </summary>
	public int AddRum(int amount)
	{
		int rumStorageSpace = RumStorageSpace;
		if (this.rumAmount + amount > rumStorageSpace)
		{
			int result = this.rumAmount + amount - rumStorageSpace;
			this.rumAmount = rumStorageSpace;
			Debug.Log("Adding Rum (" + amount + ") to " + BuildingType.ToString() + " OVERFLOW: " + result + " Rum is moved");
			return result;
		}
		this.rumAmount += amount;
		Debug.Log("Added Rum (" + amount + ") to " + BuildingType.ToString());
		return 0;
	}

	/// <summary>
	/// Same sign convention and shortfall result as RemoveGold.
	/// </summary>
	public int RemoveRum(int amount)
	{
		if (this.rumAmount + amount < 0)
		{
			int result = Mathf.Abs(this.rumAmount + amount);
			this.rumAmount = 0;
			Debug.Log("Removing rum (" + amount + ") from " + BuildingType.ToString() + " NOT ENOUGH RUM: " + result + " Rum is still needed");
			return result;
		}
		this.rumAmount += amount;
		Debug.Log("Removed rum (" + amount + ") from " + BuildingType.ToString());
		return 0;
	}

	/// <summary>
	/// Position and rotation go into nested objects, and every date is formatted with the fi-FI
	/// culture, so the text does not depend on the device's culture. Shield points, combat stats
	/// and gift amounts are not written.
	/// </summary>
	public JALROTIA_JSONObject ToJson()
	{
		JALROTIA_JSONObject jalroTia_JSONObject = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		JALROTIA_JSONObject jalroTia_JSONObject2 = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		JALROTIA_JSONObject jalroTia_JSONObject3 = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		eBuildingType type = Type;
		jalroTia_JSONObject.AddField("_id", Id);
		jalroTia_JSONObject.AddField("type", (int)type);
		jalroTia_JSONObject.AddField("building", type.ToString());
		// The wall connection id is stored only for walls and wall corners.
		if (BuildingManager.IsWall(type) || BuildingManager.IsWallCorner(type))
		{
			jalroTia_JSONObject.AddField("wall_connection_id", wallConnectionID);
		}
		jalroTia_JSONObject.AddField("level", Level);
		jalroTia_JSONObject2.AddField("x", Position.x);
		jalroTia_JSONObject2.AddField("y", Position.y);
		jalroTia_JSONObject2.AddField("z", Position.z);
		jalroTia_JSONObject3.AddField("x", Rotation.x);
		jalroTia_JSONObject3.AddField("y", Rotation.y);
		jalroTia_JSONObject3.AddField("z", Rotation.z);
		jalroTia_JSONObject3.AddField("w", Rotation.w);
		jalroTia_JSONObject.AddField("position", jalroTia_JSONObject2);
		jalroTia_JSONObject.AddField("rotation", jalroTia_JSONObject3);
		jalroTia_JSONObject.AddField("forceToGrid", forceToGrid);
		jalroTia_JSONObject.AddField("hitpoints", HitPoints);
		jalroTia_JSONObject.AddField("goldamount", GoldAmount);
		jalroTia_JSONObject.AddField("rumamount", RumAmount);
		jalroTia_JSONObject.AddField("upgrading", Upgrading);
		jalroTia_JSONObject.AddField("construction_started", ConstructionStarted.ToString(new CultureInfo("fi-FI")));
		jalroTia_JSONObject.AddField("item_storage_space", ItemStorageSpace);
		// Item production fields are written only for distilleries and raid camps.
		if (BuildingManager.IsDistillery(Type) || BuildingManager.IsRaidCamp(Type))
		{
			jalroTia_JSONObject.AddField("item_amount", ItemAmount);
			jalroTia_JSONObject.AddField("item_collected_time", ItemCollectedTime.ToString(new CultureInfo("fi-FI")));
			jalroTia_JSONObject.AddField("item_gen_next_time", ItemGenNextTime.ToString(new CultureInfo("fi-FI")));
		}
		switch (type)
		{
		case eBuildingType.GIFT_BARREL:
		case eBuildingType.GIFT_SIGN:
		case eBuildingType.SPECIAL_GIFT:
			jalroTia_JSONObject.AddField("messageauthor", messageAuthor);
			jalroTia_JSONObject.AddField("messageauthorname", messageAuthorName);
			// Only the message text is escaped; the author fields are written as they are.
			jalroTia_JSONObject.AddField("messagetext", NetworkManager.EscapeString(messageText));
			break;
		}
		// Queue fields are written only when a queue exists and returns JSON.
		JALROTIA_JSONObject jalroTia_JSONObject4 = (_trainingQueue == null) ? null : _trainingQueue.GetJson();
		if (jalroTia_JSONObject4 != null)
		{
			jalroTia_JSONObject.AddField("unit_queue_list", jalroTia_JSONObject4);
			jalroTia_JSONObject.AddField("unit_queue_next_time", UnitQueueNextTime.ToString(new CultureInfo("fi-FI")));
		}
		// A raid mission is saved only for a raid camp with one active, and only as its end time
		// and id; the mission definition itself is not written.
		if (BuildingManager.IsRaidCamp(type) && ActiveRaidMission != null)
		{
			JALROTIA_JSONObject jalroTia_JSONObject5 = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
			jalroTia_JSONObject5.AddField("end_time", ActiveRaidMission.missionEndTime.ToString(new CultureInfo("fi-FI")));
			jalroTia_JSONObject5.AddField("id", ActiveRaidMission.id);
			jalroTia_JSONObject.AddField("raidmission", jalroTia_JSONObject5);
		}
		return jalroTia_JSONObject;
	}
}
