using System.Collections.Generic;

/// <summary>
/// A single in game building requirement
/// </summary>
public class BuildingRequirement
{
    /// <summary>
    /// The current version of the building requirement
    /// </summary>
    public static int BUILDING_REQUIREMENT_VERSION = 1;

    //the type of requirement
    private eBuildingRequirementType requirementType;
    public eBuildingRequirementType RequirementType
    {
        get { return requirementType; }
        set { requirementType = value; }
    }

    //the requirement value for this requirement type 
    private int requirementValue;
    public int RequirementValue
    {
        get { return requirementValue; }
        set { requirementValue = value; }
    }

    //alternate value for requirements such as building levels, where a level and building type is required
    private int requirementValue2;
    public int RequirementValue2
    {
        get { return requirementValue2; }
        set { requirementValue2 = value; }
    }

    /// <summary>
    /// Fields keep their default values until they are set through the properties, so the type and
    /// both values start at zero.
    /// </summary>
    public BuildingRequirement()
    {
        
    }
}

/// <summary>
/// A building level/hireable unit data object
/// </summary>
public class HireableUnit
{
    //the unit type
    private UnitTypes type;
    public UnitTypes UnitType
    {
        get { return type; }
        set { type = value; }
    }

    /// <summary>
    /// Create a unit object
    /// </summary>
    public HireableUnit()
    { }
}

/// <summary>
/// A building level data class, containing all of the information for one level of a levellable building
/// </summary>
public class BuildingLevel
{
    /// <summary>
    /// Fields are public and assigned directly; the constructor only provides starting values.
    /// </summary>
    public int level;
    public PriceData price;

    public int hitpoints;
    public int shieldHitpoints;
    public int populationcap;
    public float buildingtime;
    public int expgained;
    public int storage1;
    public int storage2;
    public int queuesize;
    public float unitTrainingSpeedBuff;
    public int itemStorageAmount;

    public float resourceProductionspeed;

    public int damage;
    public float range;
    public float attackspeed;
    public float damageFalloff;
    public float rangeFalloff;
    public float triggerRange;

    public float pickupprobability;
    public int pickupgoldmin;
    public int pickupgoldmax;
    public int pickupskullsmin;
    public int pickupskullsmax;

    public int evilPirateGold;
    public int evilPirateRum;

    public BuffTypes buffType;
    public float buffValue;

    public List<BuildingRequirement> requirements;
    public List<HireableUnit> units;

    public int MaximumDefensePoints;

    /// <summary>
    /// Most values start at zero. A new level still has 100 hit points, 60 building time and 100
    /// item storage. Both lists start empty, so the lookups can iterate without a null check unless
    /// the public fields are reassigned.
    /// </summary>
    public BuildingLevel()
    {
        level = 0;
        price = new PriceData();

        hitpoints = 100;
        shieldHitpoints = 0;
        expgained = 0;

        populationcap = 0;
        buildingtime = 60;
        storage1 = 0;
        storage2 = 0;
        queuesize = 0;
        unitTrainingSpeedBuff = 0;

        resourceProductionspeed = 0;
        itemStorageAmount = 100;

        damage = 0;
        range = 0;
        attackspeed = 0;
        damageFalloff = 0;
        rangeFalloff = 0;
        triggerRange = 0f;

        pickupprobability = 0f;
        pickupgoldmin = 0;
        pickupgoldmax = 0;
        pickupskullsmin = 0;
        pickupskullsmax = 0;

        evilPirateGold = 0;
        evilPirateRum = 0;

        // The lookup methods iterate these lists directly, so they must be non-null before any
        // lookup is called.
        requirements = new List<BuildingRequirement>();
        units = new List<HireableUnit>();

        MaximumDefensePoints = 0;
    }

    /// <summary>
    /// Adds a building requirement
    /// </summary>
    /// <param name="requirement">the requirement to add</param>
    public void AddRequirement(BuildingRequirement requirement)
    {
        requirements.Add(requirement);
    }

    /// <summary>
    /// Returns a single requirement
    /// </summary>
    /// <param name="type">the type to return</param>
    /// <returns>the first requirement of the type, or null</returns>
    public BuildingRequirement GetRequirementByType(eBuildingRequirementType type)
    {
        // Entries are scanned in the order they were added, so when several requirements share a
        // type, the earliest one wins. Null entries are skipped rather than compared.
        for(int i = 0; i < requirements.Count; i++)
        {
            BuildingRequirement req = requirements[i];
            if (req == null) continue;

            //just return if we find something
            if(req.RequirementType == type)
            {
                return req;
            }
        }

        //nothing found then...
        return null;
    }

    /// <summary>
    /// Adds all requirements of a type to the result list, in case of there being more than one requirement of the same type
    /// </summary>
    /// <param name="result">the list the requirements are added to</param>
    /// <param name="type">the type to return</param>
    public void GetRequirementListByType(ref List<BuildingRequirement> result, eBuildingRequirementType type)
    {
        // Matches are appended after whatever the caller's list already holds; nothing is cleared
        // first. The list passed in must not be null. Null entries in the requirement list are
        // skipped.
        for (int i = 0; i < requirements.Count; i++)
        {
            BuildingRequirement req = requirements[i];
            if (req == null) continue;

            //add each one we find
            if (req.RequirementType == type)
            {
                // Each match is added by reference, so changing it through the result also changes
                // this level's requirement.
                result.Add(req);
            }
        }
    }

    //accessor
    public List<BuildingRequirement> GetRequirements()
    {
        // This returns the live list rather than a copy, so adding or removing through it changes
        // this level's requirements.
        return requirements;
    }

    /// <summary>
    /// Adds a hireable unit, unless one of the same type is already present
    /// </summary>
    /// <param name="unit">the unit to add</param>
    public void AddUnit(HireableUnit unit)
    {
        //lets check first
        if (units.Find(item => { return item.UnitType == unit.UnitType; } ) == null)
            units.Add(unit);
    }

    /// <summary>
    /// Accessor
    /// </summary>
    public List<HireableUnit> GetUnits()
    {
        // This returns the live list, so anything added through it skips the one-per-type check in
        // AddUnit.
        return units;
    }

    /// <summary>
    /// Returns the data for a unit by it's type
    /// </summary>
    /// <param name="type">the unit type to look for</param>
    /// <returns>the unit data, or null</returns>
    public HireableUnit GetUnitByType(UnitTypes type)
    {
        // AddUnit keeps at most one unit per type, so the first match found here is the only one
        // for units added that way.
        for (int i = 0, c = units.Count; i < c; i++)
        {
            HireableUnit us = units[i];
            if (us.UnitType == type)
            {
                return us;
            }
        }

        return null;
    }
}
