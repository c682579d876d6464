/// <summary>
/// A friend, or any player, as the server lists it. A struct: an unknown friend is the default
/// value, with FriendType.UNKNOWN and offline.
/// </summary>
public struct PlayerInfo
{
	public string id;
	public string name;
	public FriendType friendType;
	public bool isOnline;
	public int notoriety;
	/// <summary>
	/// Id of the player's gang; empty without one.
	/// </summary>
	public string tribe;

	/// <summary>
	/// Reads "name", "notoriety", "tribe", "active" (online) and "friend_type" (a FriendType name;
	/// a listed player without one is an in-game friend).
	/// </summary>
	public PlayerInfo(string playerId, JALROTIA_JSONObject json)
	{
		id = playerId;
		name = string.Empty;
		friendType = FriendType.IN_GAME;
		isOnline = false;
		notoriety = 0;
		tribe = string.Empty;
		if (!json)
		{
			return;
		}
		JALROTIA_JSONObject field = json.GetField("name");
		if (field && field.IsString)
		{
			name = field.str;
		}
		notoriety = json.GetInt("notoriety", 0);
		tribe = json.GetString("tribe", string.Empty) ?? string.Empty;
		field = json.GetField("active");
		if (field && field.IsBool)
		{
			isOnline = field.b;
		}
		field = json.GetField("friend_type");
		if (field && field.IsString)
		{
			ToolKit.TryParseEnum(ref friendType, field.str);
		}
	}
}
