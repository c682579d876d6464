/*
 * Builds a leader card's items from JSON and derives combat figures by looking up each item's type
 * and level in UnitManager's unit level stats. Damage and hitpoints add up across items, while
 * range, attack speed and movement speed keep the highest value among them. Null items and items
 * without stats are skipped throughout.
 */
using UnityEngine;

public class LeaderCardLevelData : CardLevelData
{
    public LeaderCardLevelData()
    {
    }
    public LeaderCardLevelData(JALROTIA_JSONObject j) : base(j)
    {
    }

    /// <summary>
    /// Creates one LeaderCardItem per entry of the "items" array, in array order, and appends each
    /// to _items without clearing what it already holds.
    /// </summary>
    public override void LoadItems(JALROTIA_JSONObject j)
    {
        for (int i = 0; i < j["items"].list.Count; ++i)
        {
            LeaderCardItem item = new LeaderCardItem(j["items"][i]);
            _items.Add(item);
        }
    }

    /// <summary>
    /// Returns the level of the first item whose type equals unit, so when two items share a type
    /// the later one is never read; 0 means no item matched.
    /// </summary>
    public int GetUnitLevel(UnitTypes unit)
    {
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            if (unit == item.Type)
            {
                return item.Level;
            }
        }
        return 0;
    }

    /// <summary>
    /// The first non-null item decides the leader type; NONE comes back when the list is empty or
    /// holds only nulls.
    /// </summary>
    public UnitTypes GetLeaderType()
    {
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            return item.Type;
        }
        return UnitTypes.NONE;
    }

    /// <summary>
    /// Adds up damage over all items: levels giving 10 and 15 damage yield 25.
    /// </summary>
    public int GetDamage()
    {
        int damage = 0;
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (stat == null)
            {
                continue;
            }
            damage += stat.damage;
        }
        return damage;
    }

    /// <summary>
    /// Totals maxHitpoints the same way GetDamage totals damage.
    /// </summary>
    public int GetHitpoints()
    {
        int hp = 0;
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (stat == null)
            {
                continue;
            }
            hp += stat.maxHitpoints;
        }
        return hp;
    }

    /// <summary>
    /// Keeps the largest attackRange, starting from 0, so ranges of 3 and 5 give 5 and an empty
    /// list gives 0.
    /// </summary>
    public float GetRange()
    {
        float range = 0f;
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (stat == null)
            {
                continue;
            }
            if (range < stat.attackRange)
            {
                range = stat.attackRange;
            }
        }
        return range;
    }

    /// <summary>
    /// Same maximum rule as GetRange, applied to attackSpeed.
    /// </summary>
    public float GetAttackSpeed()
    {
        float attackSpeed = 0f;
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (stat == null)
            {
                continue;
            }
            if (attackSpeed < stat.attackSpeed)
            {
                attackSpeed = stat.attackSpeed;
            }
        }
        return attackSpeed;
    }

    /// <summary>
    /// Same maximum rule as GetRange, applied to walkSpeed.
    /// </summary>
    public float GetMovementSpeed()
    {
        float moveSpeed = 0f;
        foreach (LeaderCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
            if (stat == null)
            {
                continue;
            }
            if (moveSpeed < stat.walkSpeed)
            {
                moveSpeed = stat.walkSpeed;
            }
        }
        return moveSpeed;
    }
}
