/// <summary>
/// Show-me-how instigators, NONE zero through OUTPOST ten.
/// </summary>
public enum ShowMeHowInstigator
{
	NONE,
	DAILY_MISSIONS,
	CARPENTER,
	BARRACKS,
	SHOOTING_RANGE,
	MAD_ALCHEMIST,
	BLACKSMITH,
	NEW_CARPENTER,
	LEADER,
	COIN_SMITH,
	OUTPOST
}
