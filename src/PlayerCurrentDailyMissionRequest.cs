/// <summary>
/// Loads the player's current missions, the "missions" list that MissionManager matches against
/// the mission catalogue.
/// </summary>
internal class PlayerCurrentDailyMissionRequest : QueuedRequest
{
	internal PlayerCurrentDailyMissionRequest(string playerId, System.Action<string> onReady = null, bool blocker = false)
		: base("/userCurrentDailyMission/" + playerId, null, onReady, blocker)
	{
	}
}
