using System.Collections;

/// <summary>
/// Asks the server for a new player; the reply carries the new id in "playerid".
/// </summary>
internal class PlayerCreateRequest : QueuedRequest
{
	internal PlayerCreateRequest(System.Action<string> onReady = null, bool blocker = false)
		: base("/players", NewPlayerForm(), onReady, blocker, "data")
	{
	}

	/// <summary>
	/// The form of a new player: the client version in "data".
	/// </summary>
	private static Hashtable NewPlayerForm()
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("version", NetworkManager.GetClientVersion());
		return new Hashtable
		{
			{ "data", json.Print(false) }
		};
	}
}
