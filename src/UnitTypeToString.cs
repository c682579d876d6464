/*
 * Maps a unit type to a localized display name: ForFaction picks a key stem from the type,
 * prefixes it with HUMAN_ or ALIEN_ and looks it up in the Units table through Language.Get, while
 * ForCurrentFaction reads the faction from GameManager.
 */
using DeltaDNA;
using System.Runtime.CompilerServices;

public class UnitTypeToString
{
    public static string ForFaction(UnitTypes type, bool isAlien)
    {
        // Any type without a case below keeps this value, so only the faction prefix is looked up.
        string key = string.Empty;

        switch (type)
        {
            case UnitTypes.SCALLYWAG:
            {
                key = "UNIT1";
                break;
            }
            case UnitTypes.SCOUNDRELL:
            {
                key = "UNIT2";
                break;
            }
            case UnitTypes.CLUBBER:
            {
                key = "UNIT3";
                break;
            }
            case UnitTypes.SAPPER:
            {
                key = "UNIT4";
                break;
            }
            case UnitTypes.ZEPPELIN:
            {
                key = "UNIT5";
                break;
            }
            case UnitTypes.CANNON_UNIT:
            {
                key = "UNIT6";
                break;
            }
            case UnitTypes.FIRST_MAID:
            {
                key = "UNIT7";
                break;
            }
            // Keys follow this mapping rather than case order, so CALICO_KONG gets UNIT9 ahead of
            // the UNIT8 cases.
            case UnitTypes.CALICO_KONG:
            {
                key = "UNIT9";
                break;
            }
            // This and the next three cases share the UNIT8 key, so they show the same name within
            // a faction.
            case UnitTypes.CRAZY_CANNONEER:
            {
                key = "UNIT8";
                break;
            }
            case UnitTypes.COLONIAL_RANGED:
            {
                key = "UNIT8";
                break;
            }
            case UnitTypes.CATAPULT_UNIT:
            {
                key = "UNIT8";
                break;
            }
            case UnitTypes.COLONIAL_MELEE:
            {
                key = "UNIT8";
                break;
            }
            case UnitTypes.LEADER_BREWMASTER_BOB:
            {
                key = "LEADER1";
                break;
            }
            case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
            {
                key = "LEADER2";
                break;
            }
            case UnitTypes.LEADER_WALKER_LE_PLANC:
            {
                key = "LEADER3";
                break;
            }
            case UnitTypes.LEADER_MADAME_JUJU:
            {
                key = "LEADER4";
                break;
            }
            case UnitTypes.LEADER_MAXWELL:
            {
                key = "LEADER5";
                break;
            }
        }

        // Example: CLUBBER with isAlien false looks up HUMAN_UNIT3; with isAlien true,
        // ALIEN_UNIT3.
        if (!isAlien)
        {
            return Language.Get("HUMAN_" + key, "Units");
        }
        return Language.Get("ALIEN_" + key, "Units");
    }

    public static string ForCurrentFaction(UnitTypes type)
    {
        // Without a GameManager the human name is returned.
        if (GameManager.Instance != null)
        {
            return ForFaction(type, GameManager.Instance.IsAlien());
        }
        return ForFaction(type, false);
    }
}
