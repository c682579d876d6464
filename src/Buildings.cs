using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;
using System;

public class Buildings
{
	List<BuildingBaseData> buildings = new List<BuildingBaseData>();
	List<BuildingRequirement> tmpRequirementList = new List<BuildingRequirement>();

	public Buildings ()
	{
		// Empty constructor
	}

	public void Load(JALROTIA_JSONObject j)
	{
		// A null or list-less object leaves the current data untouched. Otherwise existing entries
		// are replaced, not merged.
		if(j == null || j.list == null)
			return;

		// Clear existing
		buildings.Clear();

		// Create building data
		for (int i = 0; i < j.list.Count; i++)
		{
			JALROTIA_JSONObject obj = j.list[i];
			// Null items are skipped, so list positions need not match the JSON array.
			if(obj == null)
				continue;

			// Create
			BuildingBaseData data = new BuildingBaseData();
			data.Load(obj);

			// Add
			buildings.Add(data);
		}
	}

	public void Load(string jsonText)
	{
		if(string.IsNullOrEmpty(jsonText))
			return;

		JALROTIA_JSONObject j = new JALROTIA_JSONObject(jsonText, -2, false, false);

		this.Load(j);
	}


	/// <summary>
	/// Finds and returns the buildings defined level (BuildingLevel)
	/// </summary>
	/// <returns>The level data.</returns>
	/// <param name="type">Type.</param>
	/// <param name="level">Level.</param>
	public BuildingLevel GetBuildingLevelData(eBuildingType type, int level)
	{
		// List
		for (int i = 0, m = buildings.Count ; i < m; i++) 
		{
			// Pick
			BuildingBaseData data = buildings[i];

			// Correct type?
			if(data.BuildingType != type)
				continue;
			
			// Return the defined level
			return data.GetLevel(level);
		}

		// Failure
		return null;
	}

	public void GetBuildingsByShopCategory(ref List<BuildingBaseData> result, eBuildingShopCategory category)
	{
		for (int i = 0, m = buildings.Count; i < m; i++) 
		{
			BuildingBaseData data = buildings[i];
			if(data == null)
				continue;

			// Asking for BUILDINGS also returns ATTACK and PRODUCTION buildings, because the shop
			// shows those under the BUILDINGS tab. The same merging appears in
			// GetBuildingShopCategoryFor.
			if(data.BuildingShopCategory == category)
				result.Add(data);
			else
			{
				if(category == eBuildingShopCategory.BUILDINGS)
				{
					
					if(data.BuildingShopCategory == eBuildingShopCategory.ATTACK ||
						data.BuildingShopCategory == eBuildingShopCategory.PRODUCTION)
					{
						result.Add(data);
					}


				}
			}
		}
	}

	public void GetFactionBuildingsByShopCategory(ref List<BuildingBaseData> result, eBuildingShopCategory category, Faction faction)
	{
		for (int i = 0, m = buildings.Count; i < m; i++) 
		{
			BuildingBaseData data = buildings[i];
			if(data == null)
				continue;

			if(data.BuildingShopCategory == category && data.BuildingFaction == faction)
				result.Add(data);
			else
			{
				if(category == eBuildingShopCategory.BUILDINGS)
				{

					if(data.BuildingShopCategory == eBuildingShopCategory.ATTACK ||
						data.BuildingShopCategory == eBuildingShopCategory.PRODUCTION)
					{
						if(data.BuildingFaction == faction)
							result.Add(data);
					}
				}
			}
		}
	}

	public void GetFactionBuildingsByCategory(ref List<BuildingBaseData> result, eBuildingCategory buildingCategory, Faction faction)
	{
		for (int i = 0, m = buildings.Count; i < m; i++) 
		{
			BuildingBaseData data = buildings[i];
			if(data == null)
				continue;

			if(data.BuildingCategory == buildingCategory && data.BuildingFaction == faction)
				result.Add(data);
		}
	}

	public BuildingBaseData GetBuildingByType(eBuildingType type)
	{
		for (int i = 0, m = buildings.Count; i < m; i++) 
		{
			BuildingBaseData data = buildings[i];
			if(data == null)
				continue;

			if(data.BuildingType == type)
				return data;
		}

		return null;
	}


	public List<BuildingBaseData> GetBuildings()
	{
		// Returns the live internal list; changes made by the caller affect every lookup.
		return buildings;
	}

	public int GetBuildingMaxLevel(eBuildingType type)
	{
		BuildingBaseData data = GetBuildingByType(type);

		if(data == null)
			return 0;

		return data.GetMaxLevel();
	}


	public eBuildingCategory GetBuildingCategoryFor(eBuildingType type)
	{
		BuildingBaseData data = GetBuildingByType(type);
		if(data == null)
			return eBuildingCategory.NONE;
		else
			return data.BuildingCategory;
	}

	public eBuildingClass GetBuildingClassFor(eBuildingType type)
	{
		BuildingBaseData data = GetBuildingByType(type);
		if(data == null)
			return eBuildingClass.NONE;
		else
			return data.BuildingClass;
	}

	public eBuildingShopCategory GetBuildingShopCategoryFor(eBuildingType type)
	{
		BuildingBaseData data = GetBuildingByType(type);
		if(data == null)
			return eBuildingShopCategory.NONE;
		else
		{
			// ATTACK and PRODUCTION are reported as BUILDINGS to match the grouping used by
			// GetBuildingsByShopCategory.
			if(data.BuildingShopCategory == eBuildingShopCategory.ATTACK || data.BuildingShopCategory == eBuildingShopCategory.PRODUCTION)
			{
				return eBuildingShopCategory.BUILDINGS;
			}
			else
			{
				return data.BuildingShopCategory;
			}
		}
	}

	public bool IsBuildingCurrentEventBuilding(eBuildingType type)
	{
		BuildingBaseData data = GetBuildingByType(type);

		if(data == null)
			return false;

		// True only for event buildings whose event type matches the event currently running in
		// GameManager.
		if(data.BuildingClass == eBuildingClass.EVENT && data.EventType == DeltaDNA.Singleton<GameManager>.Instance.currentEvent)
		{
			return true;
		}
			
		return false;
	}


	public float GetDamageMultiplierAgainst(eBuildingType buildingType, UnitTypes unitType)
	{
		BuildingBaseData buildingData = GetBuildingByType(buildingType);
		if(buildingData == null)
			return 1;
		
		return buildingData.GetDamageAgainstUnitMultiplier(unitType);
	}

	public PriceData GetPriceForLevel(eBuildingType type, int level)
	{
		// Find buildinglevel
		BuildingLevel levelData = GetBuildingLevelData(type, level);
		PriceData price;
		// Check
		if(levelData != null) 
		{
			price = levelData.price;
		} 
		else
		{
			price = new PriceData();
		}

		// The country discount is applied to every price, including the empty PriceData used for
		// an unknown type or level. Discounts of zero or below leave the price unchanged.
		CountryBuffs buffs = BuffManager.Instance.GetCurrentCountryBuff ();
		if (buffs.upgrade_discount > 0) {
			price = price.ApplyPriceDiscount (buffs.upgrade_discount);
		}

		return price;
	}

	public int GetBuildingHitPointsMax(eBuildingType type, int level)
	{
		BuildingLevel levelData = GetBuildingLevelData(type, level);

		if(levelData == null)
			return 0;

		return levelData.hitpoints;
	}

	public int GetBuildingShieldHitPointsMax(eBuildingType type, int level)
	{
		BuildingLevel levelData = GetBuildingLevelData(type, level);

		if(levelData == null)
			return 0;

		return levelData.shieldHitpoints;
	}

	public float GetResourceProductionSpeed(eBuildingType type, int level)
	{
		BuildingLevel levelData = GetBuildingLevelData(type, level);
		if(levelData == null)
			return 0f;

		return levelData.resourceProductionspeed;
	}

	public int GetQueueSize(eBuildingType type, int level)
	{
		BuildingLevel levelData = GetBuildingLevelData(type, level);
		if(levelData == null)
			return 0;

		return levelData.queuesize;
	}

	//Return all buildings that give hireable units on one of their levels
	public IEnumerable<BuildingBaseData> GetBuildingsWithUnitsForHire()
	{
		//all "building with this level" + "units with this level", where units.unittype != none
		//then filter out all buildings and only show buildings

		return (from building in this.buildings
			from buildinglevel in building.GetLevels()
			where buildinglevel.level <= building.GetLevels().Count
			from units in buildinglevel.GetUnits()
			where units.UnitType != UnitTypes.NONE
			select new { building = building, buildinglevel = buildinglevel, units = units }
			).Select(a => a.building).Distinct();
	}

	//Check if a building has x level required, and return all units that the building gives by that method
	public IEnumerable<UnitTypes> GetHireableUnits(eBuildingType type, int level)
	{
		//all "building with this level" + "units with this level", where units.unittype != none
		//then only show the unit types

		IEnumerable<UnitTypes> hireable = (from building in this.buildings
			where building.BuildingType == type
			from buildinglevel in building.GetLevels()
			where buildinglevel.level <= level
			from units in buildinglevel.GetUnits()
			where units.UnitType != UnitTypes.NONE
			select new { building = building, buildinglevel = buildinglevel, units = units }
			).Select(a => a.units.UnitType);

		return hireable.Distinct();
	}
	
	//Check if a building has x level required, and return all units that the building gives by that method
	public IEnumerable<UnitTypes> GetHireableUnits(eBuildingType type)
	{
		//all "building with this level" + "units with this level", where units.unittype != none
		//then only show the unit types
		
		IEnumerable<UnitTypes> hireable = (from building in this.buildings
			where building.BuildingType == type
			from buildinglevel in building.GetLevels()
			where buildinglevel.level <= building.GetLevels().Count
			from units in buildinglevel.GetUnits()
			where units.UnitType != UnitTypes.NONE
			select new { building = building, buildinglevel = buildinglevel, units = units }
			).Select(a => a.units.UnitType);
		
		return hireable.Distinct();
	}
	
	public List<UnitTypes> GetHireableUnits()
	{
		List<UnitTypes> list = new List<UnitTypes>();
		for(int i = 0; i < buildings.Count; i++)
		{
			BuildingBaseData building = buildings[i];

			List<BuildingLevel> buildinglevels = building.GetLevels();

			for(int j = 0; j < buildinglevels.Count; j++)
			{
				BuildingLevel buildinglevel = buildinglevels[j];
				if(buildinglevel.level > buildinglevels.Count)
				{
					continue;
				}
				
				List<HireableUnit> units = buildinglevel.GetUnits();
				for(int k = 0; k < units.Count; k++)
				{
					HireableUnit unit = units[k];
					// Duplicates are removed while adding; this also includes NONE entries, which
					// the LINQ overloads filter out.
					if(!list.Contains(unit.UnitType))
						list.Add(unit.UnitType);
				}

			}	
		}

		return list;
	}

	public void GetHireableUnits(ref List<UnitTypes> list)
	{
		// The caller's list is cleared first, so anything it held is lost.
		list.Clear();
		for(int i = 0, m = buildings.Count; i < m; i++)
		{
			BuildingBaseData building = buildings[i];
			if(building == null)
				continue;
				
			List<BuildingLevel> buildinglevels = building.GetLevels();
			
			for(int j = 0; j < buildinglevels.Count; j++)
			{
				BuildingLevel buildinglevel = buildinglevels[j];
				if(buildinglevel == null)
					continue;
					
				if(buildinglevel.level > buildinglevels.Count)
				{
					continue;
				}
				
				List<HireableUnit> units = buildinglevel.GetUnits();
				for(int k = 0; k < units.Count; k++)
				{
					HireableUnit unit = units[k];
					if(unit == null)
						continue;
						
					// Unlike the parameterless overload, duplicates are kept here, so a type
					// appears once for each level that grants it.
					list.Add(unit.UnitType);
				}
				
			}	
		}
	}
	
	
	public int GetMinimumLevelFor(eBuildingType buildingType, UnitTypes type) {
		IEnumerable<int> levels = (
			from building in this.buildings
			where building.BuildingType == buildingType
			from buildinglevel in building.GetLevels()
			where buildinglevel.level <= building.GetLevels().Count
			from units in buildinglevel.GetUnits()
			where units.UnitType == type
			select new { building = building, buildinglevel = buildinglevel, units = units }
		).Select(a => a.buildinglevel.level);

		int[] minlevel = levels.ToArray();

		return minlevel.Length > 0 ? minlevel[0] : 0;
	}

	public List<BuildingRequirement> GetBuildingRequirements(eBuildingType type, int level)
	{
		BuildingBaseData data = GetBuildingByType(type);
		return GetBuildingRequirements(data, level);
	}


	public List<BuildingRequirement> GetBuildingRequirements(BuildingBaseData data, int level)
	{
		if(data == null)
			return null;

		// Find level
		int count = data.GetLevelCount ();
		for(int i = 0; i < count; i++)
		{
			BuildingLevel data_level = data.GetLevel (i);
			if(data_level == null)
				continue;

			// Matches on the level number stored in each entry and not on its list index, so gaps
			// or any ordering of levels still resolve. Returns null when no level has that number.
			if(data_level.level == level)
			{
				return data_level.GetRequirements();
			}
		}

		return null;
	}

	public void GetBuildingRequirementsOfType(ref List<BuildingRequirement> result, eBuildingType type, int level, eBuildingRequirementType reqType)
	{
		if(result == null)
			return;

		BuildingLevel levelData = GetBuildingLevelData(type, level);

		if(levelData != null)
		{
			levelData.GetRequirementListByType(ref result, reqType);
		}
	}

	/// <summary>
	/// Returns the max amount of buildings that can be built
	/// </summary>
	/// <returns>The building max amount by mansion level.</returns>
	/// <param name="type">Type.</param>
	public int GetBuildingMaxAmountByMansionLevel(eBuildingType type, int mansionLevel)
	{
		// The first building of a type is always allowed, so the count starts at 1.
		int maxAmount = 1; // 1 by default, this is used for the first of its kind, for example Cannons that have 2 or more... The first one is always 1, the rest are more

		// tmpRequirementList is a shared buffer, cleared before each use; the result is only valid
		// until the next call on this instance.
		tmpRequirementList.Clear();
		// Max-amount rules are read from level 0 only, so they must be defined on the building's
		// first level entry.
		GetBuildingRequirementsOfType(ref tmpRequirementList, type, 0, eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL);

		for(int i = 0; i < tmpRequirementList.Count; i++)
		{
			BuildingRequirement req = tmpRequirementList[i];
			if(req == null)
				continue;

			// Takes the largest RequirementValue2 among requirements whose mansion level is
			// reached. Example: entries (mansion 3 → 2) and (mansion 6 → 4) with mansion level 5
			// give 2; with level 7 they give 4. Below every threshold the answer stays 1.
			if(mansionLevel >= req.RequirementValue && maxAmount < req.RequirementValue2)
			{
				maxAmount = req.RequirementValue2;
			}
		}

		return maxAmount;
	}
	
	//there are some special cases, such as decoys and multiple buildings with the special logic, 
	//so we can't simply enforce defaultLevel is 1, maybe those buildings should be handled extra
	//the special cases are all in requirement entries with multiple reqtypes, for now simply leave it as it is but filter those few special cases
	public void GetNewBuildingsUnlocked( ref List<BuildingBaseData> result, eBuildingType buildingType, int level )
	{
		//Only needed for mansion and barracks
		if(!BuildingManager.IsBarracks(buildingType) && buildingType != eBuildingType.MANSION && buildingType != eBuildingType.MANSION_ALIEN)
			return;
		
		for (int i = 0; i < buildings.Count; i++) {
			BuildingBaseData current = buildings[i];
			if(current == null)
				continue;
			
			// Entries with any NONE classification are not shop buildings and are never reported.
			if(current.BuildingShopCategory == eBuildingShopCategory.NONE)
				continue;
			if(current.BuildingType == eBuildingType.NONE)
				continue;
			if(current.BuildingCategory == eBuildingCategory.NONE)
				continue;
			if(current.BuildingClass == eBuildingClass.NONE)
				continue;

			// Decoy towers share unlock rules with their real towers and are left out of the newly
			// unlocked list.
			if( current.BuildingType == eBuildingType.DECOY_ANTI_AIR_TOWER	||
			    current.BuildingType == eBuildingType.DECOY_ARCHER_TOWER	||
			    current.BuildingType == eBuildingType.DECOY_CANNON_TOWER	||
			    current.BuildingType == eBuildingType.DECOY_VOODOO_TOWER     )
			{
				continue;
			}
			
			List<BuildingLevel> levels = current.GetLevels();
			for (int j = 0; j < levels.Count; j++) {
				BuildingLevel limit = levels[j];
				if(limit == null)
					continue;
				
				// Only the level-0 entry decides when a building first becomes available; later
				// levels are upgrades.
				if(limit.level > 0)
					continue; // Not default level (The first version of the building |first level)
					
				List<BuildingRequirement> callback = limit.GetRequirements();
				for (int k = 0; k < callback.Count; k++) {
					BuildingRequirement requirement = callback[k];
					if(requirement == null)
						continue;
					
					// A building is reported only when its unlock requirement equals this exact
					// level, so each building shows up at the single level that unlocks it. It is
					// added once per matching requirement, so duplicates in the data give
					// duplicate entries.
					if(BuildingManager.IsBarracks(buildingType) && requirement.RequirementType == eBuildingRequirementType.BARRACKS_LEVEL 
							&& requirement.RequirementValue == level)
					{
						result.Add(current);
					}
					else if(BuildingManager.IsMansion(buildingType) && requirement.RequirementType == eBuildingRequirementType.MANSION_LEVEL
							&& requirement.RequirementValue == level)
					{
						result.Add(current);
					}
				}
				
			}
		}
	}
	
	//New list everytime we call it ...
	public List<UnitTypes> GetUnitTypes(eBuildingType building, int level)
	{
		List<UnitTypes> unitTypes = new List<UnitTypes>();
		
		for(int i = 0; i < buildings.Count; i++)
		{
			BuildingBaseData data = buildings[i];
			if(data.BuildingType != building)
				continue;
			
			List<BuildingLevel> buildinglevels = data.GetLevels();
			for(int j = 0; j < buildinglevels.Count; j++)
			{
				BuildingLevel buildinglevel = buildinglevels[j];
				if(buildinglevel.level != level)
					continue;
				
				List<HireableUnit> units = buildinglevel.GetUnits();
				for(int k = 0; k < units.Count; k++)
				{
					HireableUnit unit = units[k];
					if(!unitTypes.Contains(unit.UnitType))
						unitTypes.Add(unit.UnitType);
				}
			}
		}
		
		return unitTypes;
	}
	
	public List<UnitTypes> GetUnlockedUnitTypes(eBuildingType building, int level)
	{
		List<UnitTypes> unitTypes = GetUnitTypes(building, level);
		if(unitTypes.Count <= 0) {
			return unitTypes;
		}
		
		// Unit types at level - 1 are compared with those at this level to find what this level
		// adds.
		List<UnitTypes> prevUnitTypes = GetUnitTypes(building, level - 1);
		// When the previous level lists no units, the current list is returned, so the first level
		// that has units reports all of them as newly unlocked.
		if(prevUnitTypes.Count <= 0) {
			return unitTypes;
		}
		
		List<UnitTypes> unlockedUnitTypes = new List<UnitTypes>();
		for(int i = 0; i < unitTypes.Count; i++)
		{
			UnitTypes unit = unitTypes[i];
			if(!prevUnitTypes.Contains(unit) && !unlockedUnitTypes.Contains(unit))
				unlockedUnitTypes.Add(unit);
		}
		
		return unlockedUnitTypes;
	}

	//level needed for a type to reach more than ...
	internal int AtWhatMansionLevelCanIBuildMoreThan(eBuildingType type, int currentValue)
	{
		int maxAmount = 1; // 1 by default, this is used for the first of its kind, for example Cannons that have 2 or more... The first one is always 1, the rest are more

		tmpRequirementList.Clear();
		GetBuildingRequirementsOfType(ref tmpRequirementList, type, 0, eBuildingRequirementType.MAX_AMOUNT_BY_MANSION_LEVEL);

		for(int i = 0; i < tmpRequirementList.Count; i++)
		{
			BuildingRequirement req = tmpRequirementList[i];
			if(req == null)
				continue;

			// Returns the mansion level of the first requirement, in list order, whose allowed
			// amount exceeds currentValue. If nothing exceeds it, the return is 1, which is the
			// default count and not a mansion level.
			if(req.RequirementValue2 > currentValue)
			{
				return req.RequirementValue;
			}
		}

		return maxAmount;
	}

}

class UnitTypesComparer : IEqualityComparer<UnitTypes>
{
	public UnitTypesComparer() {}
	
	public static readonly UnitTypesComparer Instance = new UnitTypesComparer();
	
	public bool Equals(UnitTypes x, UnitTypes y)
	{
		return (x == y);
	} 
	
	
	public int GetHashCode(UnitTypes obj)
	{
		return (int)obj;
	}
}
