using System.Collections.Generic;

/// <summary>
/// Upgrade rules of one card rarity, an entry of "/cardsystem/config":
/// {"rarity", "levels": [CardConfigLevel entries]}.
/// </summary>
public class CardConfig
{
	public eCardRarity Rarity;
	private List<CardConfigLevel> _levels = new List<CardConfigLevel>();

	public CardConfig(JALROTIA_JSONObject j)
	{
		Rarity = j.GetEnum("rarity", eCardRarity.NONE);
		JALROTIA_JSONObject levels = j.GetField("levels");
		if (levels && levels.list != null)
		{
			for (int i = 0; i < levels.list.Count; i++)
			{
				if (levels.list[i])
				{
					_levels.Add(new CardConfigLevel(levels.list[i]));
				}
			}
		}
	}

	/// <summary>
	/// Null for a level the rarity has no entry for.
	/// </summary>
	public CardConfigLevel GetLevel(int level)
	{
		for (int i = 0; i < _levels.Count; i++)
		{
			if (_levels[i].Level == level)
			{
				return _levels[i];
			}
		}
		return null;
	}
}
