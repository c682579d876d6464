/// <summary>
/// Static data of one buff as the buff data lists it. A struct: a fresh ActiveBuff carries one
/// whose ID is NONE.
/// </summary>
public struct StaticBuff
{
	internal BuffID ID;
	internal BuffCategory category;
	internal buffYieldType yieldType;
	/// <summary>
	/// Percent: 25 makes a multiplier of 1.25.
	/// </summary>
	internal float yield;
	/// <summary>
	/// Hours the buff runs.
	/// </summary>
	internal int duration;
	internal InGameCurrency currency;
	internal float price;
	/// <summary>
	/// Buff shop level needed to buy it.
	/// </summary>
	internal int levelRequirement;
	internal int priority;
	internal string localization;

	public void Init()
	{
		ID = BuffID.NONE;
		category = BuffCategory.NONE;
		yieldType = buffYieldType.NONE;
		yield = 0f;
		duration = 0;
		currency = InGameCurrency.NONE;
		price = 0f;
		levelRequirement = 0;
		priority = 0;
		localization = string.Empty;
	}
}
