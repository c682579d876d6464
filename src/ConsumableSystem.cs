/*
 * Equality comparers for the PowerupType and PowerupCategory enums, plus plain data classes for
 * power-up stats, per-power-up level and count, and queued consumables. Each comparer matches enum
 * values directly and hashes by their integer value. One shared instance of each can be passed to
 * collections keyed by these enums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Hash codes equal the enum's integer value, so distinct members never collide.
/// </summary>
internal class PowerupTypeComparer : IEqualityComparer<PowerupType>
{
   public static readonly PowerupTypeComparer Instance = new PowerupTypeComparer();
   public bool Equals(PowerupType x, PowerupType y)
   {
      return x == y;
   }

   public int GetHashCode(PowerupType obj)
   {
      return (int) obj;
   }
}

internal class PowerupCategoryComparer : IEqualityComparer<PowerupCategory>
{
   public static readonly PowerupCategoryComparer Instance = new PowerupCategoryComparer();
   public bool Equals(PowerupCategory x, PowerupCategory y)
   {
      return x == y;
   }

   public int GetHashCode(PowerupCategory obj)
   {
      return (int) obj;
   }
}

public class PowerUpStat
{
    public PowerupType type = PowerupType.LAST_ITEM;
    public PowerupCategory category = PowerupCategory.Defensive;
    public string text_type = string.Empty;
    public float areaOfEffect = 0.0f;
    public float duration = 0.0f;
    public float stunTime = 0.0f;
    public int priority = 0;
    public int levelReq = 0;
    public int upgradeCost = 0;
    public int effect = 0;
    public float specialEffect = 0;
    public int price = 0;
    public int upgradeToInMin = 0;
    public int brewtimeInSec = 0;

    /// <summary>
    /// Both times start at DateTime.MinValue, earlier than any real time, until assigned.
    /// </summary>
    public DateTime UpgradeComplete = DateTime.MinValue;
    public DateTime BrewComplete = DateTime.MinValue;
}

/// <summary>
/// Level and count are stored as ObscuredInt, which keeps them encoded in memory. The int
/// properties convert implicitly on every get and set.
/// </summary>
public class PowerupData
{
    public PowerupData(int level, int count)
    {
        Level = level;
        Count = count;
    }

    public int Count
    {
        get
        {
            return this.count;
        }
        set
        {
            this.count = value;
        }
    }

    public int Level
    {
        get
        {
            return this.level;
        }

        set
        {
            this.level = value;
        }

    }

    private ObscuredInt count = 0;
    private ObscuredInt level = 0;
}

public class ConsumableQueueItem
{
    public PowerupType Type = PowerupType.LAST_ITEM;
    /// <summary>
    /// CompletedTime starts at DateTime.MaxValue, later than any real time, until set.
    /// </summary>
    public DateTime CompletedTime = DateTime.MaxValue;
}

/// <summary>
/// Has no members.
/// </summary>
public class Consumables
{

}
