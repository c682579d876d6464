/*
 * Inspector data linking a building type to a list of unit types.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitUpgradeBuilding : MonoBehaviour
{
    public eBuildingType buildingType;

    public List<UnitTypes> unitTypes = new List<UnitTypes>();
}
