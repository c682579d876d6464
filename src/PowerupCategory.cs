/// <summary>
/// Powerup categories, with NONE last at 3 instead of at zero.
/// </summary>
public enum PowerupCategory
{
	Offensive,
	Defensive,
	Gang,
	NONE
}
