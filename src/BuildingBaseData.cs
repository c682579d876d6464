/*
 * Holds one building type's fixed definition as read from JSON: its type, class, category,
 * faction, shop category, event, priority, per-unit damage multipliers and an ordered list of
 * per-level stats. Load fills all of it from one JSON object. It creates a BuildingLevel for each
 * usable entry of building_levels and hands each level's requirement list to LoadRequirements. The
 * damage multiplier table is created only when the first multiplier is added. Queries read the
 * level list afterwards: GetLevel and GetMaxLevel scan it in list order, and GetHireableUnits
 * flattens the units of every level.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BuildingBaseData
{
	/// <summary>
	/// Kept in load order, not sorted by level number; lookups scan it linearly and the first match
	/// wins.
	/// </summary>
	private List<BuildingLevel> buildingLevels = new List<BuildingLevel>();

	public eBuildingType BuildingType;

	public eBuildingClass BuildingClass;

	public eBuildingCategory BuildingCategory;

	public Faction BuildingFaction;

	public eBuildingShopCategory BuildingShopCategory;

	public eEventType EventType;

	/// <summary>
	/// Null until the first multiplier is added, so a building with no unit_multipliers entries
	/// never allocates it; readers treat null as a multiplier of 1.
	/// </summary>
	private Dictionary<UnitTypes, float> _unitDamageMultipliers = null;

	private int priority;

	public int Priority
	{
		get
		{
			return this.priority;
		}
	}

	/// <summary>
	/// Returns 1 when no table exists or the unit type has no entry, so unlisted units take
	/// unchanged damage.
	/// </summary>
	public float GetDamageAgainstUnitMultiplier(UnitTypes unitType)
	{
		if (this._unitDamageMultipliers == null)
		{
			return 1f;
		}
		if (!this._unitDamageMultipliers.ContainsKey(unitType))
		{
			return 1f;
		}
		return (float)this._unitDamageMultipliers[unitType];
	}

	/// <summary>
	/// Keeps the first value for a unit type; a repeat is logged as an error and ignored rather
	/// than overwriting it.
	/// </summary>
	private void AddDamageMultiplier(UnitTypes unitType, float multiplier)
	{
		if (this._unitDamageMultipliers == null)
		{
			this._unitDamageMultipliers = new Dictionary<UnitTypes, float>();
		}
		if (this._unitDamageMultipliers.ContainsKey(unitType))
		{
			Debug.LogError(string.Concat(new object[] { "Duplicate unit damage multiplier: ", unitType }));
			return;
		}
		this._unitDamageMultipliers.Add(unitType, multiplier);
	}

	/// <summary>
	/// Finds the first level in list order that carries an IMPOSSIBLE requirement and treats the
	/// level before it as the cap: levels 1 to 5 plus a level 6 marked IMPOSSIBLE give 5. Returns
	/// -1 when no level is marked, and null entries are passed over.
	/// </summary>
	public int GetMaxLevel()
	{
		for (int i = 0; i < this.buildingLevels.Count; i++)
		{
			BuildingLevel buildingLevel = this.buildingLevels[i];
			if (buildingLevel != null)
			{
				if (buildingLevel.GetRequirementByType(eBuildingRequirementType.IMPOSSIBLE) != null)
				{
					return buildingLevel.level - 1;
				}
			}
		}
		return -1;
	}

	public void AddLevel(BuildingLevel level)
	{
		this.buildingLevels.Add(level);
	}

	public void RemoveLevel(int level)
	{
		// Find returns the first level whose number matches, so only that one is removed.
		this.buildingLevels.Remove(this.buildingLevels.Find((BuildingLevel item) => item.level == level));
	}

	public void RemoveLevel(BuildingLevel level)
	{
		this.buildingLevels.Remove(level);
	}

	/// <summary>
	/// Returns the first level with the given number, or null when none matches or the list is
	/// empty.
	/// </summary>
	public BuildingLevel GetLevel(int level)
	{
		for (int i = 0; i < this.buildingLevels.Count; i++)
		{
			BuildingLevel buildingLevel = this.buildingLevels[i];
			if (buildingLevel != null)
			{
				if (buildingLevel.level == level)
				{
					return buildingLevel;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Hands back the internal list itself, so changes made through it alter this definition's
	/// levels.
	/// </summary>
	public List<BuildingLevel> GetLevels()
	{
		return this.buildingLevels;
	}

	public int GetLevelCount()
	{
		return this.buildingLevels.Count;
	}

	/// <summary>
	/// Flattens every level's units, drops NONE and removes duplicates, so a unit offered at
	/// several levels appears once. The LINQ query is deferred and reads the level list when it is
	/// enumerated, not when this method returns.
	/// </summary>
	public IEnumerable<UnitTypes> GetHireableUnits()
	{
		IEnumerable<UnitTypes> types = this.buildingLevels.SelectMany((BuildingLevel buildinglevel) => buildinglevel.GetUnits(), (BuildingLevel buildinglevel, HireableUnit units) => new
		{
			buildinglevel,
			units
		}).Where(a => a.units.UnitType != UnitTypes.NONE).Select(a => a.units.UnitType)
			.Distinct();
		return types;
	}

	/// <summary>
	/// Stops after a null object or an invalid building_type, leaving the later fields unset; a
	/// missing building_levels stops loading after the header fields and multipliers have been
	/// read.
	/// </summary>
	public void Load(JALROTIA_JSONObject j)
	{
		if (j == null)
		{
			Debug.LogWarning("BuildingGameData.Load() data is null");
			return;
		}
		if (!j.GetFieldEnum<eBuildingType>(out BuildingType, "building_type", eBuildingType.NONE))
		{
			Debug.LogWarning("Building type invalid ");
			return;
		}
		j.GetFieldEnum<Faction>(out BuildingFaction, "faction", Faction.HUMANS);
		BuildingClass = j.GetEnum<eBuildingClass>("building_class", eBuildingClass.NONE);
		BuildingCategory = j.GetEnum<eBuildingCategory>("building_category", eBuildingCategory.NONE);
		BuildingShopCategory = j.GetEnum<eBuildingShopCategory>("building_shop_category", eBuildingShopCategory.NONE);
		EventType = j.GetEnum<eEventType>("event");
		this.priority = j.GetInt("priority");
		JALROTIA_JSONObject unitMultipliers = j.GetField("unit_multipliers");
		// unit_multipliers is a list of objects whose keys are unit type names and whose values
		// are float multipliers; keys that don't parse as UnitTypes are skipped.
		if (unitMultipliers && unitMultipliers.list != null)
		{
			UnitTypes unitType;
			for (int i = 0; i < unitMultipliers.list.Count; i++)
			{
				JALROTIA_JSONObject multiplierJson = unitMultipliers.list[i];
				for (int k = 0; k < multiplierJson.keys.Count; k++)
				{
					string key = multiplierJson.keys[k];
					if (ToolKit.TryParseEnum<UnitTypes>(out unitType, key))
					{
						AddDamageMultiplier(unitType, multiplierJson[key].f);
					}
				}
			}
		}
		JALROTIA_JSONObject levels = j.GetField("building_levels");
		if (!levels || levels.list == null)
		{
			Debug.LogWarning("Building levels invalid");
			return;
		}
		for (int levelIndex = 0; levelIndex < levels.list.Count; levelIndex++)
		{
			JALROTIA_JSONObject levelJson = levels.list[levelIndex];
			// Falsy level entries are skipped without adding a level.
			if (!levelJson)
			{
				continue;
			}
			BuildingLevel buildingLevel = new BuildingLevel();
			// The level is added before its fields are filled; BuildingLevel is a reference type
			// (GetLevel can return null), so the list sees every value set below.
			AddLevel(buildingLevel);
			levelJson.GetField(out buildingLevel.level, "level");
			buildingLevel.price.Clear();
			JALROTIA_JSONObject priceJson = levelJson.GetField("price");
			// The object form maps currency names to amounts, with keys and list sharing index k.
			// Unknown currencies and non-numeric amounts are skipped, and each amount is truncated
			// to an int, e.g. 12.7 becomes 12.
			if (priceJson && priceJson.IsObject)
			{
				for (int k = 0; k < priceJson.keys.Count; k++)
				{
					string currencyName = priceJson.keys[k];
					if (!string.IsNullOrEmpty(currencyName))
					{
						InGameCurrency resourceType = InGameCurrency.NONE;
						if (!ToolKit.TryParseEnum(out resourceType, currencyName))
						{
							continue;
						}
						JALROTIA_JSONObject amountJson = priceJson.list[k];
						if (!amountJson.IsNumber)
						{
							continue;
						}
						buildingLevel.price.Set(resourceType, (int)amountJson.n);
					}
				}
			}
			else if (priceJson)
			{
				// A bare number is taken as a skull price, and any other non-object value sets a
				// gold price of 0.
				if (priceJson.IsNumber)
				{
					buildingLevel.price.Set(InGameCurrency.SKULLS, (int)priceJson.n);
				}
				else
				{
					buildingLevel.price.Set(InGameCurrency.GOLD, 0);
				}
			}
			levelJson.GetField(out buildingLevel.hitpoints, "hitpoints");
			levelJson.GetField(out buildingLevel.shieldHitpoints, "shield_amount");
			levelJson.GetField(out buildingLevel.expgained, "expgained");
			levelJson.GetField(out buildingLevel.populationcap, "populationcap");
			levelJson.GetField(out buildingLevel.buildingtime, "buildingtime");
			levelJson.GetField(out buildingLevel.storage1, "storage1");
			levelJson.GetField(out buildingLevel.storage1, "gold_inside");
			levelJson.GetField(out buildingLevel.storage2, "storage2");
			levelJson.GetField(out buildingLevel.storage2, "rum_inside");
			levelJson.GetField(out buildingLevel.itemStorageAmount, "internal_storage");
			levelJson.GetField(out buildingLevel.queuesize, "queuesize");
			levelJson.GetField(out buildingLevel.resourceProductionspeed, "productionspeed");
			levelJson.GetField(out buildingLevel.unitTrainingSpeedBuff, "unittrainingspeedbuff");
			levelJson.GetField(out buildingLevel.damage, "damage");
			levelJson.GetField(out buildingLevel.range, "range");
			levelJson.GetField(out buildingLevel.triggerRange, "trigger_range");
			levelJson.GetField(out buildingLevel.damageFalloff, "damagefalloff");
			levelJson.GetField(out buildingLevel.rangeFalloff, "rangefalloff");
			levelJson.GetField(out buildingLevel.attackspeed, "attackspeed");
			levelJson.GetField(out buildingLevel.evilPirateGold, "evil_pirate_gold");
			levelJson.GetField(out buildingLevel.evilPirateRum, "evil_pirate_rum");
			levelJson.GetField(out buildingLevel.MaximumDefensePoints, "max_defensive_points");
			levelJson.GetField(out buildingLevel.pickupprobability, "pickupprobability");
			levelJson.GetField(out buildingLevel.pickupgoldmin, "pickupgoldmin");
			levelJson.GetField(out buildingLevel.pickupgoldmax, "pickupgoldmax");
			levelJson.GetField(out buildingLevel.pickupskullsmin, "pickupskullsmin");
			levelJson.GetField(out buildingLevel.pickupskullsmax, "pickupskullsmax");
			// These requirement entries are what GetMaxLevel searches for an IMPOSSIBLE marker.
			LoadRequirements(levelJson, buildingLevel);
			JALROTIA_JSONObject unitsJson = levelJson.GetField("building_units");
			if (unitsJson && unitsJson.list != null)
			{
				for (int l = 0; l < unitsJson.list.Count; l++)
				{
					JALROTIA_JSONObject unitJson = unitsJson.list[l];
					if (unitJson)
					{
						// Entries without a usable unit_type are skipped, so this loader never
						// adds a NONE unit to a level.
						UnitTypes hiredType = unitJson.GetEnum("unit_type", UnitTypes.NONE);
						if (hiredType != UnitTypes.NONE)
						{
							HireableUnit hireableUnit = new HireableUnit();
							buildingLevel.AddUnit(hireableUnit);
							hireableUnit.UnitType = hiredType;
						}
					}
				}
			}
			JALROTIA_JSONObject buffJson = levelJson.GetField("buff");
			// A level without a buff object ends its processing here; everything read above is
			// already stored on the level.
			if (!buffJson)
			{
				continue;
			}
			string buffTypeName = string.Empty;
			// buffType is parsed only when buff_type is present; buff_value is read either way.
			if (buffJson.GetField(out buffTypeName, "buff_type"))
			{
				ToolKit.TryParseEnum<BuffTypes>(out buildingLevel.buffType, buffTypeName);
			}
			buffJson.GetField(out buildingLevel.buffValue, "buff_value");
		}
	}

	/// <summary>
	/// Each entry needs a requirement_type string that parses as eBuildingRequirementType;
	/// otherwise it is logged and skipped, and the level gets no requirement for it.
	/// </summary>
	private void LoadRequirements(JALROTIA_JSONObject level, BuildingLevel buildingLevel)
	{
		JALROTIA_JSONObject requirements = level.GetField("building_requirements");
		if (requirements && requirements.list != null)
		{
			int requirementValue = 0;
			string requirementValueText = string.Empty;
			int requirementValue2 = 0;
			string requirementValue2Text = string.Empty;
			for (int i = 0; i < requirements.list.Count; i++)
			{
				JALROTIA_JSONObject requirementJson = requirements.list[i];
				if (!requirementJson)
				{
					continue;
				}
				BuildingRequirement buildingRequirement = new BuildingRequirement();
				JALROTIA_JSONObject requirementType = requirementJson.GetField("requirement_type");
				if (requirementType && requirementType.IsString)
				{
					eBuildingRequirementType parsedType = eBuildingRequirementType.NONE;
					if (!ToolKit.TryParseEnum(out parsedType, requirementType.str))
					{
						Debug.LogWarning("Invalid requirement type: " + requirementType.str);
						continue;
					}
					buildingRequirement.RequirementType = parsedType;
				}
				else
				{
					Debug.LogWarning("Invalid requirement type");
					continue;
				}
				// Values may arrive as numbers or numeric strings: if the numeric read fails and a
				// string is present, the text is parsed, so "3" gives 3, and text that
				// int.TryParse rejects gives 0.
				if (!requirementJson.GetField(out requirementValue, "requirement_value", 0) && requirementJson.GetField(out requirementValueText, "requirement_value", string.Empty))
				{
					int.TryParse(requirementValueText, out requirementValue);
				}
				if (!requirementJson.GetField(out requirementValue2, "requirement_value2", 0) && requirementJson.GetField(out requirementValue2Text, "requirement_value2", string.Empty))
				{
					int.TryParse(requirementValue2Text, out requirementValue2);
				}
				buildingRequirement.RequirementValue = requirementValue;
				buildingRequirement.RequirementValue2 = requirementValue2;
				buildingLevel.AddRequirement(buildingRequirement);
			}
		}
	}
}
