/*
 * Plain data record for one unit type's upgrade: its kind, timing and levels.
 */
using System;
using UnityEngine;

public class UnitUpgrade
{
    public UnitTypes unitType;
    public UpgradeType upgradeType = UpgradeType.Hitpoints;
    public float upgradeTime;
    public DateTime UpgradingComplete;
    public int level = -1;
    public int maxLevel = -1;
}
