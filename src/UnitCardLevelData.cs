using System.Collections.Generic;

/// <summary>
/// Card level whose items are unit entries of a squad. Damage and hitpoints add up over every
/// unit of the squad; range and speeds take the largest value. Healing the squad costs
/// "heal_cost" and takes "heal_time" of the level.
/// </summary>
public class UnitCardLevelData : CardLevelData
{
	private float _healTime;
	private int _healCost;

	public UnitCardLevelData()
	{
	}

	public UnitCardLevelData(JALROTIA_JSONObject j) : base(j)
	{
		_healTime = j.GetFloat("heal_time", 0f);
		_healCost = j.GetInt("heal_cost", 0);
	}

	public override void LoadItems(JALROTIA_JSONObject j)
	{
		JALROTIA_JSONObject items = j.GetField("items");
		if (!items || items.list == null)
		{
			return;
		}
		for (int i = 0; i < items.list.Count; ++i)
		{
			_items.Add(new UnitCardItem(items.list[i]));
		}
	}

	public float GetHealTime()
	{
		return _healTime;
	}

	public int GetHealCost()
	{
		return _healCost;
	}

	/// <summary>
	/// The first item of that type; 0 when none.
	/// </summary>
	public int GetUnitLevel(UnitTypes unit)
	{
		foreach (UnitCardItem item in _items)
		{
			if (item != null && item.Type == unit)
			{
				return item.Level;
			}
		}
		return 0;
	}

	/// <summary>
	/// All units of that type over every item.
	/// </summary>
	public int GetUnitAmount(UnitTypes unit)
	{
		int amount = 0;
		foreach (UnitCardItem item in _items)
		{
			if (item != null && item.Type == unit)
			{
				amount += item.Amount;
			}
		}
		return amount;
	}

	/// <summary>
	/// Each unit type once, in item order.
	/// </summary>
	public UnitTypes[] GetUnits()
	{
		List<UnitTypes> units = new List<UnitTypes>();
		foreach (UnitCardItem item in _items)
		{
			if (item != null && !units.Contains(item.Type))
			{
				units.Add(item.Type);
			}
		}
		return units.ToArray();
	}

	public int GetDamage()
	{
		int damage = 0;
		foreach (UnitCardItem item in _items)
		{
			UnitLevelStat stat = GetStat(item);
			if (stat != null)
			{
				damage += stat.damage * item.Amount;
			}
		}
		return damage;
	}

	public int GetHitpoints()
	{
		int hp = 0;
		foreach (UnitCardItem item in _items)
		{
			UnitLevelStat stat = GetStat(item);
			if (stat != null)
			{
				hp += stat.maxHitpoints * item.Amount;
			}
		}
		return hp;
	}

	public float GetRange()
	{
		return GetHighest(stat => stat.attackRange);
	}

	public float GetAttackSpeed()
	{
		return GetHighest(stat => stat.attackSpeed);
	}

	public float GetMovementSpeed()
	{
		return GetHighest(stat => stat.walkSpeed);
	}

	// The highest value of the card's units, 0 when none has stats.
	private float GetHighest(System.Func<UnitLevelStat, float> value)
	{
		float highest = 0f;
		foreach (UnitCardItem item in _items)
		{
			UnitLevelStat stat = GetStat(item);
			if (stat != null && highest < value(stat))
			{
				highest = value(stat);
			}
		}
		return highest;
	}

	private static UnitLevelStat GetStat(UnitCardItem item)
	{
		if (item == null || UnitManager.Instance == null)
		{
			return null;
		}
		return UnitManager.Instance.GetUnitLevelStats(item.Type, item.Level);
	}
}
