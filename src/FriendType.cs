/// <summary>
/// Where a friendship comes from; UNKNOWN, 0, is what an unknown player gives.
/// </summary>
public enum FriendType
{
	UNKNOWN,
	FACEBOOK,
	GAME_CENTER,
	IN_GAME
}
