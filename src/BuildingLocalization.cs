/*
 * Maps building types to localization keys and to short on-screen labels. The static constructor
 * fills three tables once: a full key for every human and alien type, abbreviations for human
 * types, and abbreviations for alien types. The three key lookups can first remap the type through
 * BuildingManager. On a miss they log a warning and return a readable fallback. The description
 * lookup adds "_DESCRIPTION" to the same key. The abbreviation lookup picks its table by the
 * current player faction and returns the literal "MISSING" when the type has no entry.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Since buildings got the same names as units, they need to have different names.
/// Dictionaries below store building names
/// </summary>
public class BuildingLocalization : MonoBehaviour {

	//Dict of strings for buildingName lookup
    protected static Dictionary<eBuildingType, string> buildingNames;
    /// <summary>
    /// Holds human types only. Several types share one label: the five hangar-like types all map to
    /// "HG", and both wall types map to "WA".
    /// </summary>
    protected static Dictionary<eBuildingType, string> buildingAbbreviationNames;
	/// <summary>
	/// Holds alien types only and is used only while the player's faction is ALIENS. In that case a
	/// human type such as MANSION is not found and the lookup returns "MISSING".
	/// </summary>
	protected static Dictionary<eBuildingType, string> buildingAbbreviationNames_alien;
	// Result of the last name lookup
	protected static string buildingNameSearch;

	//Fill in the buildingNames dictionary with buildings and the right name,
    //Note that the keys are for buildingtype, not buildingnames.
    static BuildingLocalization()
    {
		//Column 1
		buildingNames = new Dictionary<eBuildingType, string>{
            {eBuildingType.DISTILLERY,      "BUILDING_HUMAN_PLASMA_HARVESTER"},
            {eBuildingType.RUM_STORAGE,     "BUILDING_HUMAN_PLASMA_STORAGE"},
			{eBuildingType.RAID_CAMP,		"BUILDING_HUMAN_TITANIUM_FACTORY"},
			{eBuildingType.GOLD_STORAGE,	"BUILDING_HUMAN_TITANIUM_STORAGE"},
			{eBuildingType.BLACKSMITH,		"BUILDING_HUMAN_RESEARCH_CENTER"},
			{eBuildingType.BASIC_BARRACKS,	"BUILDING_HUMAN_HANGAR"},
			{eBuildingType.TAVERN,			"BUILDING_HUMAN_HANGAR"},
			{eBuildingType.SHOOTING_RANGE,	"BUILDING_HUMAN_HANGAR"},
			{eBuildingType.OUTPOST,			"BUILDING_HUMAN_HANGAR"},
			{eBuildingType.BUFF_SHOP,		"BUILDING_HUMAN_HANGAR"},

			//Column 2
			{eBuildingType.CARPENTER,		"BUILDING_HUMAN_CONSTRUCTION_DRONE"},
			{eBuildingType.LEADERS_LOUNGE,	"BUILDING_HUMAN_LEADER_HQ"},
			{eBuildingType.WALL,			"BUILDING_HUMAN_WALL"},
			{eBuildingType.WALL_CORNER,		"BUILDING_HUMAN_WALL"},
			{eBuildingType.RIFLE_TOWER,		"BUILDING_HUMAN_SNIPER_TOWER"},
            {eBuildingType.MINE,            "BUILDING_HUMAN_MINE"},

			//Column 3
			{eBuildingType.BOMB_O_CLOCK,	"BUILDING_HUMAN_REINFORCED_MINE"},
			{eBuildingType.VOODOO_TOWER,	"BUILDING_HUMAN_ARTILLERY"},
			{eBuildingType.PIRATE_TRAP,		"BUILDING_HUMAN_FREEZE_MINE"},
			{eBuildingType.ANTI_AIR_TOWER,	"BUILDING_HUMAN_SURFACE_TO_AIR_MISSILES"},
			{eBuildingType.BUFF_TOTEM,		"BUILDING_HUMAN_BLOSSOM_TOWER"},

			//Column 4
			{eBuildingType.MAD_ALCHEMIST,	"BUILDING_HUMAN_TACTICS_HQ"},
			{eBuildingType.MANSION,			"BUILDING_HUMAN_ALLIANCE_HQ"},
			{eBuildingType.CANNON_TOWER,	"BUILDING_HUMAN_CANNON_TOWER"},
			{eBuildingType.SHIELD_GENERATOR,"BUILDING_HUMAN_SHIELD_GENERATOR"},
            {eBuildingType.DISTILLERY_ALIEN,"BUILDING_ALIEN_PLASMA_HARVESTER"},
            {eBuildingType.RUM_STORAGE_ALIEN,"BUILDING_ALIEN_PLASMA_STORAGE"},
			{eBuildingType.RAID_CAMP_ALIEN,	"BUILDING_ALIEN_TITANIUM_FACTORY"},
			{eBuildingType.GOLD_STORAGE_ALIEN,"BUILDING_ALIEN_TITANIUM_STORAGE"},
			{eBuildingType.BLACKSMITH_ALIEN,"BUILDING_ALIEN_RESEARCH_CENTER"},
			{eBuildingType.BASIC_BARRACKS_ALIEN,"BUILDING_ALIEN_HANGAR"},
			{eBuildingType.TAVERN_ALIEN,	"BUILDING_ALIEN_HANGAR"},
			{eBuildingType.SHOOTING_RANGE_ALIEN,"BUILDING_ALIEN_HANGAR"},
			{eBuildingType.OUTPOST_ALIEN,	"BUILDING_ALIEN_HANGAR"},
			{eBuildingType.BUFF_SHOP_ALIEN,	"BUILDING_ALIEN_HANGAR"},

			//Column 2
			{eBuildingType.CARPENTER_ALIEN,	"BUILDING_ALIEN_CONSTRUCTION_DRONE"},
			{eBuildingType.LEADERS_LOUNGE_ALIEN,"BUILDING_ALIEN_LEADER_HQ"},
			{eBuildingType.WALL_ALIEN,		"BUILDING_ALIEN_WALL"},
			{eBuildingType.WALL_CORNER_ALIEN,"BUILDING_ALIEN_WALL"},
			{eBuildingType.RIFLE_TOWER_ALIEN,"BUILDING_ALIEN_SNIPER_TOWER"},
            {eBuildingType.MINE_ALIEN,      "BUILDING_ALIEN_MINE"},

			//Column 3
			{eBuildingType.BOMB_O_CLOCK_ALIEN,"BUILDING_ALIEN_REINFORCED_MINE"},
			{eBuildingType.VOODOO_TOWER_ALIEN,"BUILDING_ALIEN_ARTILLERY"},
			{eBuildingType.PIRATE_TRAP_ALIEN,"BUILDING_ALIEN_FREEZE_MINE"},
			{eBuildingType.ANTI_AIR_TOWER_ALIEN,"BUILDING_ALIEN_SURFACE_TO_AIR_MISSILES"},
			{eBuildingType.BUFF_TOTEM_ALIEN,"BUILDING_ALIEN_BLOSSOM_TOWER"},

			//Column 4
			{eBuildingType.MAD_ALCHEMIST_ALIEN,	"BUILDING_ALIEN_TACTICS_HQ"},
			{eBuildingType.MANSION_ALIEN,	"BUILDING_ALIEN_ALLIANCE_HQ"},
			{eBuildingType.CANNON_TOWER_ALIEN,"BUILDING_ALIEN_CANNON_TOWER"},
			{eBuildingType.SHIELD_GENERATOR_ALIEN,"BUILDING_ALIEN_SHIELD_GENERATOR"},
			
			{eBuildingType.LIGHTHOUSE,  "BUILDING_HUMAN_LIGHTHOUSE"},
			{eBuildingType.LIGHTHOUSE_ALIEN,  "BUILDING_ALIEN_LIGHTHOUSE"},
			{eBuildingType.ROCKET_LAUNCHER, "BUILDING_HUMAN_ROCKET_LAUNCHER"},
            {eBuildingType.ROCKET_LAUNCHER_ALIEN, "BUILDING_ALIEN_ROCKET_LAUNCHER"},
        };
		
		//Column 1
		buildingAbbreviationNames = new Dictionary<eBuildingType, string>{
			{eBuildingType.DISTILLERY,		"PH"},		//PH
			{eBuildingType.RUM_STORAGE,		"PS"},		//PS
			{eBuildingType.RAID_CAMP,		"TF"},		//TF
			{eBuildingType.GOLD_STORAGE,	"TS"},		//TS
			{eBuildingType.BLACKSMITH,		"RC"},		//RC
			{eBuildingType.BASIC_BARRACKS,	"HG"},		//HG
			{eBuildingType.TAVERN,			"HG"},		//HG
			{eBuildingType.SHOOTING_RANGE,	"HG"},		//HG
			{eBuildingType.OUTPOST,			"HG"},		//HG
			{eBuildingType.BUFF_SHOP,		"HG"},		//HG

			//Column 2
			{eBuildingType.CARPENTER,		"CR"},		//CR
			{eBuildingType.LEADERS_LOUNGE,	"LH"},		//LH
			{eBuildingType.WALL,			"WA"},		//WA
			{eBuildingType.WALL_CORNER,		"WA"},		//WA
			{eBuildingType.RIFLE_TOWER,		"ST"},		//ST
			{eBuildingType.MINE,			"MN"},		//MN

			//Column 3
			{eBuildingType.BOMB_O_CLOCK,	"BM"},		//BM
			{eBuildingType.VOODOO_TOWER,	"AR"},		//AR
			{eBuildingType.PIRATE_TRAP,		"FM"},		//FM
			{eBuildingType.ANTI_AIR_TOWER,	"SAM"},		//SAM
			{eBuildingType.BUFF_TOTEM,		"AM"},		//AM

			//Column 4
			{eBuildingType.MAD_ALCHEMIST,	"THQ"},		//THQ
			{eBuildingType.MANSION,			"AHP"},		//AHP
			{eBuildingType.CANNON_TOWER,	"CN"},		//CN
			{eBuildingType.SHIELD_GENERATOR,"SG"},		//SG
			{eBuildingType.LIGHTHOUSE,	    "LH"},		//LH

			{eBuildingType.ROCKET_LAUNCHER,"RL"},		//RL
		};

		//Column 1
		buildingAbbreviationNames_alien = new Dictionary<eBuildingType, string>{
            {eBuildingType.DISTILLERY_ALIEN,"PF"},		//PF
            {eBuildingType.RUM_STORAGE_ALIEN,"PD"},		//PD
			{eBuildingType.RAID_CAMP_ALIEN,	"TF"},		//TF
			{eBuildingType.GOLD_STORAGE_ALIEN,"TD"},	//TD
			{eBuildingType.BLACKSMITH_ALIEN,"RC"},		//RC
			{eBuildingType.BASIC_BARRACKS_ALIEN,"AD"},	//AD
			{eBuildingType.TAVERN_ALIEN,	"AD"},		//AD
			{eBuildingType.SHOOTING_RANGE_ALIEN,"AD"},	//AD
			{eBuildingType.OUTPOST_ALIEN,	"AD"},		//AD
			{eBuildingType.BUFF_SHOP_ALIEN,	"AD"},		//AD

			//Column 2
			{eBuildingType.CARPENTER_ALIEN,	"FS"},		//FS
			{eBuildingType.LEADERS_LOUNGE_ALIEN,"LC"},	//LC
			{eBuildingType.WALL_ALIEN,		"BC"},		//BC
			{eBuildingType.WALL_CORNER_ALIEN,"BC"},		//BC
			{eBuildingType.RIFLE_TOWER_ALIEN,"LR"},		//LR
            {eBuildingType.MINE_ALIEN,      "EC"},		//EC

			//Column 3
			{eBuildingType.BOMB_O_CLOCK_ALIEN,"EF"},	//EF
			{eBuildingType.VOODOO_TOWER_ALIEN,"GD"},	//GD
			{eBuildingType.PIRATE_TRAP_ALIEN,"PM"},		//PM
			{eBuildingType.ANTI_AIR_TOWER_ALIEN,"AD"},	//AD
			{eBuildingType.BUFF_TOTEM_ALIEN,"AD"},		//AD

			//Column 4
			{eBuildingType.MAD_ALCHEMIST_ALIEN,"TC"},		//TC
			{eBuildingType.MANSION_ALIEN,	"CC"},		//CC
			{eBuildingType.CANNON_TOWER_ALIEN,"FC"},	//FC
			{eBuildingType.SHIELD_GENERATOR_ALIEN,"SE"},//SE
			{eBuildingType.LIGHTHOUSE_ALIEN,"AC"},		//AC

			{eBuildingType.ROCKET_LAUNCHER_ALIEN, "MBS"}, //MBS
		};

		// Starts empty. The lookups below overwrite it on every call, so it only ever holds the
		// latest result.
		buildingNameSearch = string.Empty;
    }


    //This is called from scorescreen and presenter.
    //presenter doesn need humanization.
    internal static string GetBuildingName(eBuildingType buildingType, bool correctType = true)
    {
        // With correctType true, the type is remapped by BuildingManager.GetCorrectBuildingType
        // before the lookup. With false it is used as given, so
        // GetBuildingName(eBuildingType.TAVERN, false) returns "BUILDING_HUMAN_HANGAR".
        eBuildingType rightType = correctType == true ? BuildingManager.GetCorrectBuildingType(buildingType) : buildingType;
        // TryGetValue writes into the shared static field. On a miss it sets that field to null,
        // and the fallback string is returned instead.
        if (!buildingNames.TryGetValue(rightType, out buildingNameSearch))
        {
            Debug.LogWarning("Building type " + rightType + " is missing NAME translation");
            // The fallback names the type that was passed in, while the warning names the remapped
            // type, so the two can differ.
            return buildingType.ToString() + " missing NAME";
        }
        // The result is a localization key, not display text.
        return buildingNameSearch;
    }

    internal static string GetEnemyBuildingName(eBuildingType buildingType)
    {
        // Same lookup as GetBuildingName, but the type is always remapped through
        // BuildingManager.GetEnemyBuildingType, and there is no flag to skip that.
        eBuildingType rightType = BuildingManager.GetEnemyBuildingType(buildingType);
        if (!buildingNames.TryGetValue(rightType, out buildingNameSearch))
        {
            Debug.LogWarning("Building type " + rightType + " is missing NAME translation");
            // The fallback names the original type, not the remapped one.
            return buildingType.ToString() + " missing NAME";
        }
        return buildingNameSearch;
    }

    internal static string GetBuildingDescription(eBuildingType buildingType)
    {
        // No remapping happens here, so the key is the raw type passed in.
        if (!buildingNames.TryGetValue(buildingType, out buildingNameSearch))
        {
            Debug.LogWarning("Building type " + buildingType + " is missing DESCRIPTION translation");
            return buildingType.ToString() + " missing DESC";
        }
        // Each type gets the name key plus a suffix. WALL_CORNER gives
        // "BUILDING_HUMAN_WALL_DESCRIPTION", the same as WALL, because both share one name key.
        return buildingNameSearch + "_DESCRIPTION";
    }

	internal static string GetBuildingAbbreviationName(eBuildingType buildingType)
	{
		// Defaults to the human table, and it stays on it when no GameManager instance exists.
		Dictionary<eBuildingType, string> abbreviationNames = BuildingLocalization.buildingAbbreviationNames;

        // Only the ALIENS faction switches tables. Every other faction value keeps the human
        // labels.
        if (DeltaDNA.Singleton<GameManager>.Instance != null && DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS)
        {
			abbreviationNames = BuildingLocalization.buildingAbbreviationNames_alien;
        }

		// A type absent from the chosen table, including a type from the other faction, falls
		// through to the plain "MISSING" text, which does not name the type.
		if (!abbreviationNames.ContainsKey(buildingType))
		{
			Debug.LogWarning("Building type " + buildingType + " is missing NAME translation");
			return "MISSING";
		}

		// For example, MANSION gives "AHP" for a human player. MANSION_ALIEN gives "CC" only while
		// the faction is ALIENS.
		return abbreviationNames[buildingType];
	}
}
