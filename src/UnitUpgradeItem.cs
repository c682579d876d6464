/*
 * Inspector data naming a unit type and an upgrade type, which defaults to Hitpoints.
 */
using UnityEngine;

public class UnitUpgradeItem : MonoBehaviour
{
    public UnitTypes unitType;

    public UpgradeType upgradeType = UpgradeType.Hitpoints;
}
