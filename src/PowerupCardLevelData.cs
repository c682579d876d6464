/*
 * Builds a powerup card's items from JSON and reports the powerup type, level and amount from its
 * first non-null item, plus a damage total drawn from UnitManager's consumable stats.
 */
using UnityEngine;

public class PowerupCardLevelData : CardLevelData
{
    public PowerupCardLevelData()
    {
    }
    public PowerupCardLevelData(JALROTIA_JSONObject j) : base(j)
    {
    }

    /// <summary>
    /// Appends one PowerupCardItem per "items" entry, in array order, to _items.
    /// </summary>
    public override void LoadItems(JALROTIA_JSONObject j)
    {
        for (int i = 0; i < j["items"].list.Count; ++i)
        {
            PowerupCardItem item = new PowerupCardItem(j["items"][i]);
            _items.Add(item);
        }
    }

    /// <summary>
    /// Type, level and amount each come from the first non-null item only; later items are ignored,
    /// and an empty list gives NONE or 0.
    /// </summary>
    public PowerupType GetPowerup()
    {
        foreach (PowerupCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            return item.Type;
        }
        return PowerupType.NONE;
    }

    /// <summary>
    /// Returns the powerup level.
    /// </summary>
    /// <returns>The powerup level.</returns>
    public int GetPowerupLevel()
    {
        foreach (PowerupCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            return item.Level;
        }
        return 0;
    }

    public int GetAmount()
    {
        foreach (PowerupCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            return item.Amount;
        }
        return 0;
    }

    /// <summary>
    /// Unlike the other getters, this sums each item's effect across all items and skips those with
    /// no consumable stats.
    /// </summary>
    public int GetDamage()
    {
        int damage = 0;
        foreach (PowerupCardItem item in _items)
        {
            if (item == null)
            {
                continue;
            }
            PowerUpStat stat = UnitManager.Instance.GetConsumableStats(item.Type, item.Level);
            if (stat == null)
            {
                continue;
            }
            damage += stat.effect;
        }
        return damage;
    }
}
