/// <summary>
/// Unit card record with UnitCardLevelData entries. LoadLevels fills them from the levels array,
/// and the getters read stats, heal values and unit lists for one level. Most getters return 0, 0f
/// or an empty array when the level is absent.
/// </summary>
public class UnitCardData : CardData
{
	public UnitCardData()
	{
	}

	public override void LoadLevels(JALROTIA_JSONObject j)
	{
		// Entries are appended in array order. If a level appears twice, the first one stays in
		// effect for every getter.
		JALROTIA_JSONObject levelsObject = j.GetField("levels");
		for (int i = 0, n = levelsObject.Count; i < n; ++i)
		{
			JALROTIA_JSONObject levelObject = levelsObject[i];

			UnitCardLevelData level = new UnitCardLevelData(levelObject);
			level.LoadItems(levelObject);
			_levels.Add(level);
		}
	}

	public override int GetDamage(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetDamage();
	}

	public float GetRange(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetRange();
	}

	public int GetHitPoints(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetHitpoints();
	}

	public float GetHealTime(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetHealTime();
	}

	public int GetHealCost(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetHealCost();
	}

	public float GetAttackSpeed(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetAttackSpeed();
	}

	public float GetMovementSpeed(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetMovementSpeed();
	}

	public override int GetUnitLevel(UnitTypes unitType, int level)
	{
		// Precondition: the level must exist, which HasLevel reports. Unlike the getters above,
		// this one has no default for a missing level.
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		return levelData.GetUnitLevel(unitType);
	}

	public override int GetUnitAmount(UnitTypes unit, int level)
	{
		// Same precondition as GetUnitLevel. The amount is read per unit type within that level.
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		return levelData.GetUnitAmount(unit);
	}

	public UnitTypes[] GetUnits(int level)
	{
		UnitCardLevelData levelData = (UnitCardLevelData)GetLevelData(level);
		// An absent level gives a new empty array rather than null, so callers can loop over the
		// result without checking it.
		if (levelData == null) return new UnitTypes[0];

		return levelData.GetUnits();
	}

	public override CardBase CreateCard()
	{
		// Builds a UnitCard. CreateFromJson also makes UnitCardData for unknown types, so those
		// records become UnitCards too.
		UnitCard customCardCreation = new UnitCard(this);
		return customCardCreation;
	}
}
