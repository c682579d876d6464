/// <summary>
/// The player's side; the name is stored as the "faction" field and read back by name.
/// HUMANS is 0 and the default.
/// </summary>
public enum Faction
{
	HUMANS,
	ALIENS
}
