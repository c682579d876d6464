/*
 * Holds the shared record for one card. CreateFromJson reads the card's type and builds a Unit,
 * Leader or Powerup subclass, then fills in name, rarity, priority and a squad number. The
 * subclass's LoadLevels later appends per-level entries to _levels. GetLevelData and HasLevel scan
 * those entries for a level, and the two static Sort methods are comparison delegates for ordering
 * card lists. CreateCard turns a record into a card object of the matching kind.
 */
using System;
using System.Collections.Generic;

public abstract class CardData
{
	private eCardRarity _rarity;
	private eCardType _type;
	private eCardName _name;
	private int _priority;
	private int _squadNumber;

	/// <summary>
	/// Only the subclass LoadLevels methods fill this list. Entries may be null, and the lookups
	/// below skip them.
	/// </summary>
	protected List<CardLevelData> _levels;

	public CardData()
	{
		_levels = new List<CardLevelData>();
	}

	public eCardRarity Rarity
	{
		get { return _rarity; }
		set { _rarity = value; }
	}

	internal eCardType Type
	{
		get { return _type; }
		set { _type = value; }
	}

	internal eCardName Name
	{
		get { return _name; }
		set { _name = value; }
	}

	internal int Priority
	{
		get { return _priority; }
		set { _priority = value; }
	}

	internal int SquadNumber
	{
		get { return _squadNumber; }
		set { _squadNumber = value; }
	}

	/// <summary>
	/// Reads only the header fields, so LoadLevels must be called afterwards to fill in the levels.
	/// A missing or unknown type still builds a UnitCardData, but Type keeps the value that was
	/// read and SquadNumber stays 0.
	/// </summary>
	public static CardData CreateFromJson(JALROTIA_JSONObject j)
	{
		eCardType type = j.GetEnum<eCardType>("type", eCardType.NONE);

		CardData cardData;

		switch (type)
		{
			case eCardType.UNIT:
				cardData = new UnitCardData();
				break;

			case eCardType.LEADER:
				cardData = new LeaderCardData();
				break;

			case eCardType.POWERUP:
				cardData = new PowerupCardData();
				break;

			default:
				cardData = new UnitCardData();
				break;
		}

		cardData.Type = type;
		cardData.Name = j.GetEnum<eCardName>("_id", eCardName.NONE);
		cardData.Rarity = j.GetEnum<eCardRarity>("rarity", eCardRarity.NONE);
		cardData.Priority = j.GetInt("priority", 0);

		switch (type)
		{
			case eCardType.UNIT:
				// The squad number is the name's text after a fixed-length prefix of 5, 6 or 7
				// characters, depending on the type, parsed as an int. For example, a
				// six-character prefix followed by 12 gives 12. A non-numeric remainder makes
				// int.Parse throw, and a name shorter than the prefix makes Remove throw.
				cardData.SquadNumber = int.Parse(cardData.Name.ToString().Remove(0, 5));
				break;

			case eCardType.LEADER:
				cardData.SquadNumber = int.Parse(cardData.Name.ToString().Remove(0, 6));
				break;

			case eCardType.POWERUP:
				cardData.SquadNumber = int.Parse(cardData.Name.ToString().Remove(0, 7));
				break;
		}

		return cardData;
	}

	public abstract void LoadLevels(JALROTIA_JSONObject j);

	public abstract int GetDamage(int level);

	public abstract int GetUnitLevel(UnitTypes unitType, int level);
	public abstract int GetUnitAmount(UnitTypes unitType, int level);

	/// <summary>
	/// Returns the first entry whose Level matches, or null when none does. The subclass getters
	/// turn that null into their own default value.
	/// </summary>
	protected CardLevelData GetLevelData(int level)
	{
		for (int i = 0; i < _levels.Count; i++)
		{
			CardLevelData levelData = _levels[i];
			if (levelData == null) continue;

			if (levelData.Level == level)
			{
				return levelData;
			}
		}

		return null;
	}

	/// <summary>
	/// Uses the same scan as GetLevelData, so it says whether a getter will find real data or fall
	/// back to its default.
	/// </summary>
	public bool HasLevel(int level)
	{
		for (int i = 0; i < _levels.Count; i++)
		{
			CardLevelData levelData = _levels[i];
			if (levelData == null) continue;

			if (levelData.Level == level)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The lookup key is faction + "_" + Name in the "Units" table, and the result is upper-cased.
	/// For example, faction "F" and name X give the key "F_X".
	/// </summary>
	public virtual string GetLocalizedName(string faction)
	{
		return Language.Get(faction + "_" + Name, "Units").ToUpper();
	}

	public virtual string GetLocalizedStrength(string faction)
	{
		return Language.Get(faction + "_" + Name.ToString() + "_STRENGTHS", "Units");
	}

	public virtual string GetLocalizedWeakness(string faction)
	{
		return Language.Get(faction + "_" + Name.ToString() + "_WEAKNESSES", "Units");
	}

	public virtual CardBase CreateCard()
	{
		CardBase customCardCreation = new CardBase(this);
		return customCardCreation;
	}

	/// <summary>
	/// Orders by priority ascending, then by rarity, then by type in enum order, and last by name
	/// strings through NaturalComparer.
	/// </summary>
	public static int Sort(CardData a, CardData b)
	{
		if (a._priority != b._priority) return a._priority.CompareTo(b._priority);
		if (a._rarity != b._rarity) return a._rarity.CompareTo(b._rarity);
		if (a._type != b._type) return a._type.CompareTo(b._type);
		return NaturalComparer.instance.Compare(a._name.ToString(), b._name.ToString());
	}

	public static int SortBySquadNumber(CardData a, CardData b)
	{
		// When the types differ, units come before leaders and leaders before every other type.
		// Cards of the same type fall through to squad number and then to name.
		if (a._type != b._type)
		{
			if (a._type == eCardType.UNIT) return -1;
			if (a._type == eCardType.LEADER)
			{
				if (b._type == eCardType.UNIT) return 1;
				else return -1;
			}
			return 1;
		}
		if (a.SquadNumber != b.SquadNumber) return a.SquadNumber.CompareTo(b.SquadNumber);
		return NaturalComparer.instance.Compare(a._name.ToString(), b._name.ToString());
	}
}
