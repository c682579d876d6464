/// <summary>
/// Show-me-how action kinds, NONE zero through COLLECT five.
/// </summary>
public enum ShowMeHowType
{
	NONE,
	SHOW,
	SUGGEST,
	FINISH_NOW,
	BUY_NOW,
	COLLECT
}
