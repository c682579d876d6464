/// <summary>
/// Powerup card record holding PowerupCardLevelData entries. Its getters look up one level and
/// forward to that entry, returning 0 or PowerupType.NONE when the level is missing.
/// </summary>
public class PowerupCardData : CardData
{
	public PowerupCardData()
	{
	}

	public override void LoadLevels(JALROTIA_JSONObject j)
	{
		JALROTIA_JSONObject levelsObject = j.GetField("levels");
		// Each element of the levels array becomes one entry after LoadItems has read its
		// contents. Entries are appended in array order.
		for (int i = 0, n = levelsObject.Count; i < n; ++i)
		{
			JALROTIA_JSONObject levelObject = levelsObject[i];

			PowerupCardLevelData level = new PowerupCardLevelData(levelObject);
			level.LoadItems(levelObject);
			_levels.Add(level);
		}
	}

	public override int GetDamage(int level)
	{
		PowerupCardLevelData levelData = (PowerupCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetDamage();
	}

	public override int GetUnitLevel(UnitTypes unitType, int level)
	{
		// Powerups carry no units, so unit level and unit amount are 0 for every input.
		return 0;
	}

	public override int GetUnitAmount(UnitTypes unitType, int level)
	{
		return 0;
	}

	public PowerupType GetPowerup(int level)
	{
		PowerupCardLevelData levelData = (PowerupCardLevelData)GetLevelData(level);
		if (levelData == null) return PowerupType.NONE;

		return levelData.GetPowerup();
	}

	public int GetPowerupLevel(int level)
	{
		// Returns the level of the powerup itself, which is stored inside the card level's entry;
		// it is a different value from the card level passed in.
		PowerupCardLevelData levelData = (PowerupCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetPowerupLevel();
	}

	public int GetAmount(int level)
	{
		PowerupCardLevelData levelData = (PowerupCardLevelData)GetLevelData(level);
		if (levelData == null) return 0;

		return levelData.GetAmount();
	}

	public override CardBase CreateCard()
	{
		PowerupCard customCardCreation = new PowerupCard(this);
		return customCardCreation;
	}
}
