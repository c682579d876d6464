/// <summary>
/// Four reward event kinds, RAT zero through SEAGULL three.
/// </summary>
public enum RewardEventTypes
{
	RAT,
	CHEST,
	AD,
	SEAGULL
}
