/// <summary>
/// Show-me-how header kinds, with NONE as the default zero value.
/// </summary>
public enum ShowMeHowHeader
{
	NONE,
	STRONGHOLD,
	MISSIONS
}
