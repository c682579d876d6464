/*
 * Holds one server-defined spawn rule: the chest or card it grants and a single requirement. The
 * constructor picks the requirement kind from the first key found under requirements, checking
 * building, pvp_level, pve_level and player_level in that order. Each Fills method matches only
 * rules of its own kind.
 */
using UnityEngine;

public class ChestSpawn
{
    private RequirementType _type;
    private BuildingRequirement _buildingRequirement;
    private PveRequirement _pveRequirement;
    private PvpRequirement _pvpRequirement;
    private PlayerLevelRequirement _playerLevelRequirement;
    private string _chestId;
    private string _cardId;
    private int _amount;

    public ChestSpawn(JALROTIA_JSONObject j)
    {
        JALROTIA_JSONObject field = j.GetField("requirements");
        // Missing fields default to empty ids and an amount of 1.
        j.GetField(ref this._chestId, "chest", string.Empty);
        j.GetField(ref this._cardId, "card", string.Empty);
        j.GetField(ref this._amount, "amount", 1);
        // When none of the four keys is present, _type keeps its default, BUILDING_UPGRADE, with a
        // zeroed building requirement.
        if (field.HasField("building"))
        {
            this._type = RequirementType.BUILDING_UPGRADE;
            this._buildingRequirement = new BuildingRequirement();
            // The requirement is a struct field, so ref writes straight into it; the level
            // defaults to 1.
            field.GetField(ref this._buildingRequirement.Level, "level", 1);
            field.GetFieldEnum<eBuildingType>(ref this._buildingRequirement.BuildingType, "building", eBuildingType.NONE);
        }
        else if (field.HasField("pvp_level"))
        {
            this._type = RequirementType.PVP_LEVEL;
            this._pvpRequirement = new PvpRequirement();
            field.GetField(ref this._pvpRequirement.MansionLevel, "pvp_level", 0);
        }
        else if (field.HasField("pve_level"))
        {
            this._type = RequirementType.PVE_LEVEL;
            this._pveRequirement = new PveRequirement();
            field.GetField(ref this._pveRequirement.LevelId, "pve_level", string.Empty);
        }
        else if (field.HasField("player_level"))
        {
            this._type = RequirementType.PLAYER_LEVEL;
            this._playerLevelRequirement = new PlayerLevelRequirement();
            field.GetField(ref this._playerLevelRequirement.PlayerLevel, "player_level", 0);
        }
    }

    public bool FillsBuildingRequirements(eBuildingType buildingType, int level)
    {
        // Both type and level must match exactly; upgrading to any other level does not count.
        return ((this._type == RequirementType.BUILDING_UPGRADE) && ((buildingType == this._buildingRequirement.BuildingType) && (level == this._buildingRequirement.Level)));
    }

    public bool FillsPlayerLevelRequirements(int playerLevel)
    {
        return ((this._type == RequirementType.PLAYER_LEVEL) && (this._playerLevelRequirement.PlayerLevel == playerLevel));
    }

    public bool FillsPveRequirements(string pveLevel)
    {
        // A null or empty level id never matches, not even a rule whose own id is empty.
        return !((this._type != RequirementType.PVE_LEVEL) || string.IsNullOrEmpty(pveLevel)) && (this._pveRequirement.LevelId == pveLevel);
    }

    public bool FillsPvpRequirements(int mansionLevel)
    {
        return ((this._type == RequirementType.PVP_LEVEL) && (this._pvpRequirement.MansionLevel == mansionLevel));
    }

    /// <summary>
    /// On rules of other kinds this returns null from the default struct.
    /// </summary>
    public string GetPveLevelID()
    {
        return this._pveRequirement.LevelId;
    }

    public string ChestId
    {
        get
        {
            return this._chestId;
        }
    }

    public string CardId
    {
        get
        {
            return this._cardId;
        }
    }

    public int Amount
    {
        get
        {
            return this._amount;
        }
    }

    public enum RequirementType
    {
        BUILDING_UPGRADE,
        PVE_LEVEL,
        PVP_LEVEL,
        PLAYER_LEVEL
    }

    /// <summary>
    /// Only the struct that matches _type is filled; the others stay at their defaults.
    /// </summary>
    private struct BuildingRequirement
    {
        public eBuildingType BuildingType;
        public int Level;
    }

    private struct PlayerLevelRequirement
    {
        public int PlayerLevel;
    }

    private struct PveRequirement
    {
        public string LevelId;
    }

    private struct PvpRequirement
    {
        public int MansionLevel;
    }
}
