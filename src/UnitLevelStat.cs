/*
 * CreateFromJson turns one level entry into an object, and every key the entry leaves out keeps
 * its field initialiser as the default. The query methods read the parsed requirements and
 * per-building multipliers. GetBuildingRequirementLevel gives the strictest level needed of one
 * building, and MeetsRequirements tests the requirements against BuildingManager, optionally
 * treating one building as if it were at another level.
 */
using System.Collections.Generic;

/// <summary>
/// Stats of one unit type at one level, as a "levels" entry of the "unitstats" dataset gives them.
/// </summary>
public class UnitLevelStat
{
	/// <summary>
	/// A building level the unit level needs ("requirements" entry: "type", "building", "level").
	/// </summary>
	public class Requirement
	{
		public UnitRequirementType type;
		public eBuildingType building;
		public int level;
	}

	public int level;
	public PriceData price = new PriceData();
	public float trainingTime;
	public float crewValue = 100f;
	public int populationRequirement = 1;
	public int maxHitpoints;
	public int damage;
	public float walkSpeed = 1f;
	public float attackSpeed = 1f;
	public float attackRange = 2f;
	public float militaryMul = 1f;
	public float economyMul = 1f;
	public float defensiveMul = 1f;
	public float wallMul = 1f;
	public float constructionMul = 1f;
	public float importantMul = 1f;
	public float leaderMul = 1f;
	public float shieldDamageMul = 1f;
	public float duration = 1f;
	public float area = 1f;
	public List<Requirement> requirements = new List<Requirement>();
	/// <summary>
	/// Extra damage factor against single building types; 1 for any type not listed.
	/// </summary>
	public Dictionary<eBuildingType, float> buildingDamageMul = new Dictionary<eBuildingType, float>();

	internal static UnitLevelStat CreateFromJson(JALROTIA_JSONObject j)
	{
		// A null entry, or one without a non-negative level, yields null instead of a stat.
		if (!j)
		{
			return null;
		}
		UnitLevelStat stat = new UnitLevelStat();
		stat.level = j.GetInt("level", -1);
		if (stat.level < 0)
		{
			return null;
		}
		JALROTIA_JSONObject priceField = j.GetField("price");
		if (priceField && priceField.IsObject)
		{
			// Each price key must parse as an InGameCurrency name and hold a number, and other
			// keys are skipped: an entry with gold 500 and an unknown key keeps just the gold.
			for (int m = 0; m < priceField.keys.Count; m++)
			{
				InGameCurrency currency = InGameCurrency.NONE;
				if (ToolKit.TryParseEnum(ref currency, priceField.keys[m]) && priceField.list[m].IsNumber)
				{
					stat.price.Set(currency, (int)priceField.list[m].n);
				}
			}
		}
		// The current value is passed as the fallback, so an absent key keeps its initialiser:
		// walkspeed stays 1.
		stat.trainingTime = j.GetFloat("trainingtime", stat.trainingTime);
		stat.crewValue = j.GetFloat("crewvalue", stat.crewValue);
		stat.populationRequirement = j.GetInt("population", stat.populationRequirement);
		stat.maxHitpoints = j.GetInt("hitpoints", stat.maxHitpoints);
		stat.damage = j.GetInt("damage", stat.damage);
		stat.walkSpeed = j.GetFloat("walkspeed", stat.walkSpeed);
		stat.attackSpeed = j.GetFloat("attackspeed", stat.attackSpeed);
		stat.attackRange = j.GetFloat("attackrange", stat.attackRange);
		stat.militaryMul = j.GetFloat("military_mul", stat.militaryMul);
		stat.economyMul = j.GetFloat("economy_mul", stat.economyMul);
		stat.defensiveMul = j.GetFloat("defensive_mul", stat.defensiveMul);
		stat.wallMul = j.GetFloat("wall_mul", stat.wallMul);
		stat.constructionMul = j.GetFloat("construction_mul", stat.constructionMul);
		stat.importantMul = j.GetFloat("important_mul", stat.importantMul);
		stat.leaderMul = j.GetFloat("leader_mul", stat.leaderMul);
		stat.shieldDamageMul = j.GetFloat("shield_damage_mul", stat.shieldDamageMul);
		stat.duration = j.GetFloat("duration", stat.duration);
		stat.area = j.GetFloat("area", stat.area);
		JALROTIA_JSONObject buildingMul = j.GetField("building_damage_mul");
		if (buildingMul && buildingMul.IsObject)
		{
			for (int m = 0; m < buildingMul.keys.Count; m++)
			{
				eBuildingType building = eBuildingType.NONE;
				if (ToolKit.TryParseEnum(ref building, buildingMul.keys[m]) && buildingMul.list[m].IsNumber)
				{
					// Assigning through the indexer instead of Add lets a repeated building type
					// overwrite the earlier value without throwing.
					stat.buildingDamageMul[building] = buildingMul.list[m].f;
				}
			}
		}
		JALROTIA_JSONObject reqs = j.GetField("requirements");
		if (reqs && reqs.list != null)
		{
			for (int r = 0; r < reqs.list.Count; r++)
			{
				JALROTIA_JSONObject reqJson = reqs.list[r];
				if (!reqJson)
				{
					continue;
				}
				Requirement req = new Requirement();
				req.type = reqJson.GetEnum("type", UnitRequirementType.NONE);
				req.building = reqJson.GetEnum("building", eBuildingType.NONE);
				req.level = reqJson.GetInt("level", 0);
				// Requirements whose type is missing or not understood come out as NONE and are
				// dropped.
				if (req.type != UnitRequirementType.NONE)
				{
					stat.requirements.Add(req);
				}
			}
		}
		return stat;
	}

	public float GetDamageAgainstBuildingMultiplier(eBuildingType buildingType)
	{
		float mul;
		return buildingDamageMul.TryGetValue(buildingType, out mul) ? mul : 1f;
	}

	/// <summary>
	/// The level of the building this unit level needs; 0 when it needs none.
	/// </summary>
	public int GetBuildingRequirementLevel(eBuildingType buildingType)
	{
		int needed = 0;
		for (int i = 0; i < requirements.Count; i++)
		{
			// The highest level wins: two entries for the same building at levels 3 and 5 give 5.
			if (requirements[i].type == UnitRequirementType.BUILDING_LEVEL && requirements[i].building == buildingType && requirements[i].level > needed)
			{
				needed = requirements[i].level;
			}
		}
		return needed;
	}

	/// <summary>
	/// True when the player's buildings meet every requirement.
	/// </summary>
	public bool MeetsRequirements()
	{
		// NONE with level 0 overrides no building, because the override applies only to a type
		// other than NONE.
		return MeetsRequirements(eBuildingType.NONE, 0);
	}

	/// <summary>
	/// As MeetsRequirements(), but buildingType counts as being at buildingLevel.
	/// </summary>
	public bool MeetsRequirements(eBuildingType buildingType, int buildingLevel)
	{
		for (int i = 0; i < requirements.Count; i++)
		{
			Requirement req = requirements[i];
			// An IMPOSSILE requirement fails the check at once, whatever the buildings are.
			if (req.type == UnitRequirementType.IMPOSSILE)
			{
				return false;
			}
			if (req.type != UnitRequirementType.BUILDING_LEVEL)
			{
				continue;
			}
			// Example: checking the given building at level 4 against a requirement of level 5
			// fails, even if its real level would pass. Without BuildingManager every building
			// counts as level 0, so only requirements of level 0 pass.
			int have = buildingType != eBuildingType.NONE && req.building == buildingType ? buildingLevel
				: (BuildingManager.Instance != null ? BuildingManager.Instance.GetBuildingLevel(req.building) : 0);
			if (have < req.level)
			{
				return false;
			}
		}
		return true;
	}
}
