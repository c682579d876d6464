/// <summary>
/// Localization keys of the unit texts (sheet "Units"): the unit's own name as key, with _DESC for
/// its description, _INFO for its flavour text and _AB for its short name.
/// </summary>
public static class UnitLocalization
{
	internal static string GetUnitName(UnitTypes unitType)
	{
		return unitType.ToString();
	}

	internal static string GetUnitDescription(UnitTypes unitType)
	{
		return unitType + "_DESC";
	}

	internal static string GetUnitInfo(UnitTypes unitType)
	{
		return unitType + "_INFO";
	}

	/// <summary>
	/// Already translated, unlike the other three.
	/// </summary>
	internal static string GetUnitAbbreviationName(UnitTypes unitType)
	{
		return Language.Get(unitType + "_AB", "Units");
	}
}
