/// <summary>
/// Localized name of a card type in the wording of the player's faction, like UnitTypeToString for
/// units. NONE gives an empty string.
/// </summary>
public class CardTypeToString
{
	/// <summary>
	/// The key is CARD_TYPE_ plus the type, with _ALIEN appended for the aliens, under "DailyMissions".
	/// With no GameManager the human text is used.
	/// </summary>
	public static string ForCurrentFaction(eCardType type)
	{
		if (type == eCardType.NONE)
		{
			return string.Empty;
		}

		string key = "CARD_TYPE_" + type.ToString();
		if (GameManager.Instance != null && GameManager.Instance.IsAlien())
		{
			key += "_ALIEN";
		}
		return Language.Get(key, "DailyMissions");
	}
}
