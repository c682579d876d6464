using UnityEngine;
using System;
using System.Globalization;

/// <summary>
/// A daily mission: what to do (type and its target unit, building, consumable...), how much
/// (its rarity's requirement) and what it gives, with the player's progress and state. Two quests
/// are equal when they ask the same thing, whatever their ids and progress.
/// </summary>
public class BaseQuest
{
	/// <summary>
	/// Size and reward of a quest: the progress it needs, skulls and xp it gives, its weight when a
	/// timed quest is rolled and its order among general quests.
	/// </summary>
	public class QuestRarity
	{
		public eCardRarity _rarity = eCardRarity.COMMON;
		public float _requirement = 1f;
		public int _reward;
		public int _xpReward;
		public int _weight = 1;
		public int _priority;

		public QuestRarity()
		{
		}

		public QuestRarity(QuestRarity source)
		{
			_rarity = source._rarity;
			_requirement = source._requirement;
			_reward = source._reward;
			_xpReward = source._xpReward;
			_weight = source._weight;
			_priority = source._priority;
		}
	}

	private const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";

	protected string _id = string.Empty;
	protected MissionManager.QuestTypes _questType = MissionManager.QuestTypes.NONE;
	protected MissionManager.QuestCategory _category = MissionManager.QuestCategory.NONE;
	protected QuestRarity _rarity = new QuestRarity();
	protected int _progress;
	protected bool _visible;
	protected bool _collected;
	protected bool _skipped;
	protected bool _modified;
	protected DateTime _creationDate = DateTime.MinValue;
	protected UnitTypes _unit = UnitTypes.NONE;
	protected eBuildingType _building = eBuildingType.NONE;
	protected PowerupType _consumable = PowerupType.NONE;
	protected string _chest = string.Empty;
	protected eCardType _cardType = eCardType.NONE;
	protected string _campaignMissionName = string.Empty;
	protected string _characterImage = string.Empty;
	protected eBuildingType _buildingRequiredTypeForUnlock = eBuildingType.NONE;
	protected int _buildingRequiredLevelForUnlock;

	public BaseQuest()
	{
	}

	/// <summary>
	/// A copy with its own rarity, so changes to one never reach the other.
	/// </summary>
	public BaseQuest(BaseQuest source)
	{
		_id = source._id;
		_questType = source._questType;
		_category = source._category;
		_rarity = new QuestRarity(source._rarity);
		_progress = source._progress;
		_visible = source._visible;
		_collected = source._collected;
		_skipped = source._skipped;
		_modified = source._modified;
		_creationDate = source._creationDate;
		_unit = source._unit;
		_building = source._building;
		_consumable = source._consumable;
		_chest = source._chest;
		_cardType = source._cardType;
		_campaignMissionName = source._campaignMissionName;
		_characterImage = source._characterImage;
		_buildingRequiredTypeForUnlock = source._buildingRequiredTypeForUnlock;
		_buildingRequiredLevelForUnlock = source._buildingRequiredLevelForUnlock;
	}

	public string ID { get { return _id; } set { _id = value; } }
	public MissionManager.QuestTypes QuestType { get { return _questType; } }
	public MissionManager.QuestCategory Category { get { return _category; } }
	public QuestRarity Rarity { get { return _rarity; } }
	public int Progress { get { return _progress; } }
	public bool Visible { get { return _visible; } set { _visible = value; } }
	public bool Collected { get { return _collected; } set { _collected = value; } }
	public bool Skipped { get { return _skipped; } set { _skipped = value; } }
	public bool Modified { get { return _modified; } set { _modified = value; } }
	public DateTime CreationDate { get { return _creationDate; } set { _creationDate = value; } }
	public UnitTypes Unit { get { return _unit; } }
	public eBuildingType Building { get { return _building; } }
	public PowerupType Consumable { get { return _consumable; } }
	public string Chest { get { return _chest; } }
	public eCardType CardType { get { return _cardType; } }
	public string CampaignMissionName { get { return _campaignMissionName; } }
	public string CharacterImage { get { return _characterImage; } }
	public eBuildingType BuildingRequiredTypeForUnlock { get { return _buildingRequiredTypeForUnlock; } }
	public int BuildingRequiredLevelForUnlock { get { return _buildingRequiredLevelForUnlock; } }

	/// <summary>
	/// Reads a quest of the "missions" list; the type picks the class. Null without a known type.
	/// </summary>
	public static BaseQuest CreateFromJson(JALROTIA_JSONObject json)
	{
		if (!json)
		{
			return null;
		}
		MissionManager.QuestTypes questType = json.GetEnum("type", MissionManager.QuestTypes.NONE);
		if (questType == MissionManager.QuestTypes.NONE)
		{
			return null;
		}
		BaseQuest parsed = new BaseQuest();
		parsed._questType = questType;
		parsed._id = json.GetString("_id", string.Empty);
		parsed._category = json.GetEnum("category", MissionManager.QuestCategory.NONE);
		JALROTIA_JSONObject rarity = json.GetField("rarity");
		if (rarity && rarity.IsObject)
		{
			parsed._rarity._rarity = rarity.GetEnum("rarity", parsed._rarity._rarity);
			parsed._rarity._requirement = rarity.GetFloat("requirement", parsed._rarity._requirement);
			parsed._rarity._reward = rarity.GetInt("reward", parsed._rarity._reward);
			parsed._rarity._xpReward = rarity.GetInt("xp_reward", parsed._rarity._xpReward);
			parsed._rarity._weight = rarity.GetInt("weight", parsed._rarity._weight);
			parsed._rarity._priority = rarity.GetInt("priority", parsed._rarity._priority);
		}
		parsed._progress = json.GetInt("progress", 0);
		parsed._visible = json.GetBool("visible", false);
		parsed._collected = json.GetBool("collected", false);
		parsed._skipped = json.GetBool("skipped", false);
		string date = json.GetString("creation_date", null);
		DateTime created;
		if (!string.IsNullOrEmpty(date) && DateTime.TryParseExact(date, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out created))
		{
			parsed._creationDate = created;
		}
		parsed._unit = json.GetEnum("unit", UnitTypes.NONE);
		parsed._building = json.GetEnum("building", eBuildingType.NONE);
		parsed._consumable = json.GetEnum("consumable", PowerupType.NONE);
		parsed._chest = json.GetString("chest", string.Empty);
		parsed._cardType = json.GetEnum("card_type", eCardType.NONE);
		parsed._campaignMissionName = json.GetString("campaign_mission", string.Empty);
		parsed._characterImage = json.GetString("character_image", string.Empty);
		parsed._buildingRequiredTypeForUnlock = json.GetEnum("unlock_building", eBuildingType.NONE);
		parsed._buildingRequiredLevelForUnlock = json.GetInt("unlock_building_level", 0);

		switch (questType)
		{
			case MissionManager.QuestTypes.USE_CONSUMABLES:
				return new UseConsumableDailyMission(parsed);
			case MissionManager.QuestTypes.UPGRADE_UNITS:
				return new UpgradeUnitsDailyMission(parsed);
			default:
				return parsed;
		}
	}

	/// <summary>
	/// The quest in the shape CreateFromJson reads.
	/// </summary>
	public JALROTIA_JSONObject ToJson()
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		if (!string.IsNullOrEmpty(_id))
		{
			json.AddField("_id", _id);
		}
		json.AddField("type", _questType.ToString());
		json.AddField("category", _category.ToString());
		JALROTIA_JSONObject rarity = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		rarity.AddField("rarity", _rarity._rarity.ToString());
		rarity.AddField("requirement", _rarity._requirement);
		rarity.AddField("reward", _rarity._reward);
		rarity.AddField("xp_reward", _rarity._xpReward);
		rarity.AddField("weight", _rarity._weight);
		rarity.AddField("priority", _rarity._priority);
		json.AddField("rarity", rarity);
		json.AddField("progress", _progress);
		json.AddField("visible", _visible);
		json.AddField("collected", _collected);
		json.AddField("skipped", _skipped);
		if (_creationDate != DateTime.MinValue)
		{
			json.AddField("creation_date", _creationDate.ToUniversalTime().ToString(DateFormat, CultureInfo.InvariantCulture));
		}
		json.AddField("unit", _unit.ToString());
		json.AddField("building", _building.ToString());
		json.AddField("consumable", _consumable.ToString());
		json.AddField("chest", _chest);
		json.AddField("card_type", _cardType.ToString());
		json.AddField("campaign_mission", _campaignMissionName);
		json.AddField("character_image", _characterImage);
		json.AddField("unlock_building", _buildingRequiredTypeForUnlock.ToString());
		json.AddField("unlock_building_level", _buildingRequiredLevelForUnlock);
		return json;
	}

	public virtual BaseQuest CreateClone()
	{
		return new BaseQuest(this);
	}

	public virtual bool Completed()
	{
		return _progress >= _rarity._requirement;
	}

	/// <summary>
	/// Whether the quest can be handed out: the building it asks for must be built, as must the
	/// building that unlocks it.
	/// </summary>
	public virtual bool Available()
	{
		if (BuildingManager.Instance == null)
		{
			return true;
		}
		if (_buildingRequiredTypeForUnlock != eBuildingType.NONE
			&& BuildingManager.Instance.GetBuildingLevel(_buildingRequiredTypeForUnlock) < _buildingRequiredLevelForUnlock)
		{
			return false;
		}
		if (_questType == MissionManager.QuestTypes.UPGRADE_BUILDING && _building != eBuildingType.NONE
			&& BuildingManager.Instance.GetAmountOfBuilding(_building, true) == 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Quests on the state of the stronghold read it again: the level of the building to upgrade,
	/// or how many of a building there are.
	/// </summary>
	public virtual void CheckProgress()
	{
		if (BuildingManager.Instance == null || _building == eBuildingType.NONE)
		{
			return;
		}
		int value = _progress;
		if (_questType == MissionManager.QuestTypes.UPGRADE_BUILDING)
		{
			value = BuildingManager.Instance.GetBuildingLevel(_building);
		}
		else if (_questType == MissionManager.QuestTypes.BUILD_MULTIPLE_BUILDINGS)
		{
			value = BuildingManager.Instance.GetAmountOfBuilding(_building, true);
		}
		if (value != _progress)
		{
			_progress = value;
			_modified = true;
		}
	}

	/// <summary>
	/// Adds progress when the quest is of that type; a hidden timed quest gains nothing.
	/// </summary>
	protected void AddProgress(MissionManager.QuestTypes type, int added)
	{
		if (_questType != type || added <= 0)
		{
			return;
		}
		if (_category == MissionManager.QuestCategory.TIMED && !_visible)
		{
			return;
		}
		_modified = true;
		_progress += added;
	}

	public virtual void AddGoldCollected(int added)
	{
		AddProgress(MissionManager.QuestTypes.COLLECT_GOLD, added);
	}

	public virtual void AddRumCollected(int added)
	{
		AddProgress(MissionManager.QuestTypes.COLLECT_RUM, added);
	}

	public virtual void AddGoldLooted(int added)
	{
		AddProgress(MissionManager.QuestTypes.LOOT_GOLD, added);
	}

	public virtual void AddRumLooted(int added)
	{
		AddProgress(MissionManager.QuestTypes.LOOT_RUM, added);
	}

	public virtual void PlayerRaided(int added)
	{
		AddProgress(MissionManager.QuestTypes.RAID_PLAYERS, added);
	}

	/// <summary>
	/// Stars won against camps count for camp raids.
	/// </summary>
	public virtual void PveStarsGained(int added)
	{
		AddProgress(MissionManager.QuestTypes.RAID_PVE, added);
	}

	public virtual void PlayerGifted(int added)
	{
		AddProgress(MissionManager.QuestTypes.GIVE_GIFTS, added);
	}

	public virtual void AddUnitUpgraded(int added)
	{
	}

	public virtual void AddConsumableUsed(PowerupType consumable, int added)
	{
	}

	/// <summary>
	/// Counts units of the quest's unit type, or any unit when it names none.
	/// </summary>
	public virtual void AddUnitTrained(UnitTypes unit, int added)
	{
		if (_unit == UnitTypes.NONE || _unit == unit)
		{
			AddProgress(MissionManager.QuestTypes.TRAIN_UNITS, added);
		}
	}

	public virtual void AddBuildingDestroyed(eBuildingType building, int added)
	{
		if (_building == eBuildingType.NONE || _building == building)
		{
			AddProgress(MissionManager.QuestTypes.DESTROY_BUILDINGS, added);
		}
	}

	/// <summary>
	/// Counts buildings destroyed while the quest's leader (any, when it names none) is out.
	/// </summary>
	public virtual void AddBuildingDestroyedWithLeader(eBuildingType building, UnitTypes leader, int added)
	{
		if ((_unit == UnitTypes.NONE || _unit == leader) && (_building == eBuildingType.NONE || _building == building))
		{
			AddProgress(MissionManager.QuestTypes.DESTROY_BUILDINGS_WITH_LEADER, added);
		}
	}

	/// <summary>
	/// Counts chests of the quest's chest, or any chest when it names none.
	/// </summary>
	public virtual void ChestPurchased(string chestId)
	{
		if (string.IsNullOrEmpty(_chest) || string.Equals(_chest, chestId, StringComparison.OrdinalIgnoreCase))
		{
			AddProgress(MissionManager.QuestTypes.BUY_CHEST, 1);
		}
	}

	/// <summary>
	/// Same task: type, category, rarity and what it names.
	/// </summary>
	public bool IsSameTask(BaseQuest other)
	{
		return other != null
			&& _questType == other._questType
			&& _category == other._category
			&& _rarity._rarity == other._rarity._rarity
			&& _unit == other._unit
			&& _building == other._building
			&& _consumable == other._consumable
			&& _chest == other._chest
			&& _cardType == other._cardType
			&& _campaignMissionName == other._campaignMissionName;
	}

	public static bool operator ==(BaseQuest a, BaseQuest b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.IsSameTask(b);
	}

	public static bool operator !=(BaseQuest a, BaseQuest b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as BaseQuest);
	}

	public override int GetHashCode()
	{
		return ((int)_questType * 31 + (int)_category) * 31 + (int)_rarity._rarity;
	}

	public override string ToString()
	{
		return _questType + " (" + _category + ", " + _rarity._rarity + ") id " + _id + " progress " + _progress + "/" + _rarity._requirement
			+ (_visible ? " visible" : string.Empty) + (_collected ? " collected" : string.Empty) + (_skipped ? " skipped" : string.Empty);
	}
}
