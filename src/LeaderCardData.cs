/// <summary>
/// Leader card record whose level entries are LeaderCardLevelData. Each stat getter finds the entry
/// for a level and forwards the call to it, returning 0, 0f or UnitTypes.NONE when that level is
/// absent.
/// </summary>
public class LeaderCardData : CardData
{
	public LeaderCardData()
	{
	}

	public override void LoadLevels(JALROTIA_JSONObject j)
	{
		JALROTIA_JSONObject levelsObject = j.GetField("levels");
		// Appends one entry per element of the levels array, after LoadItems reads that element.
		// Loading twice leaves duplicate levels, and lookups then use the first match.
		for (int i = 0, n = levelsObject.Count; i < n; ++i)
		{
			JALROTIA_JSONObject levelObject = levelsObject[i];

			LeaderCardLevelData level = new LeaderCardLevelData(levelObject);
			level.LoadItems(levelObject);
			_levels.Add(level);
		}
	}

	public int GetHitPoints(int level)
	{
		// The cast holds because only LoadLevels in this class adds entries, and all of them are
		// LeaderCardLevelData.
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetHitpoints();
	}

	public override int GetDamage(int level)
	{
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetDamage();
	}

	public float GetRange(int level)
	{
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetRange();
	}

	public float GetAttackSpeed(int level)
	{
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetAttackSpeed();
	}

	public float GetMovementSpeed(int level)
	{
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		if (levelData == null) return 0f;

		return levelData.GetMovementSpeed();
	}

	public override int GetUnitLevel(UnitTypes unitType, int level)
	{
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		// A missing level gives unit level 1 here, not the 0 used by the other defaults.
		if (levelData == null) return 1;

		return levelData.GetUnitLevel(unitType);
	}

	public override int GetUnitAmount(UnitTypes unitType, int level)
	{
		// Always 1 for any unit type or level; the level data is never read.
		return 1;
	}

	public UnitTypes GetLeaderType(int level)
	{
		LeaderCardLevelData levelData = (LeaderCardLevelData)GetLevelData(level);
		if (levelData == null) return UnitTypes.NONE;

		return levelData.GetLeaderType();
	}

	public override CardBase CreateCard()
	{
		// Builds a LeaderCard, so callers of the base CreateCard get the leader-specific card.
		LeaderCard customCardCreation = new LeaderCard(this);
		return customCardCreation;
	}
}
