/// <summary>
/// Whether a leader can be had: not yet available, locked, unlocked for buying, or bought. Saved by
/// name ("lockstate").
/// </summary>
public enum BuyStates
{
	COMINGSOON,
	LOCKED,
	UNLOCKED,
	BOUGHT
}
