using UnityEngine;

/// <summary>
/// Recorded retreat order; playback orders every squad back to the ships.
/// </summary>
public class RetreatEvent : ReplayEvent
{
	public RetreatEvent()
	{
	}

	public RetreatEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		if (SquadManager.Instance != null)
			SquadManager.Instance.Retreat();
	}

	public override string DebugPrint()
	{
		return GetType() + " Retreat";
	}
}
