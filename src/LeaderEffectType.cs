/// <summary>
/// Three leader effect kinds, AURA through HIT_PARTICLES, numbered zero to two.
/// </summary>
public enum LeaderEffectType
{
	AURA,
	TAUNT,
	HIT_PARTICLES
}
