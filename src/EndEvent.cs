/*
 * Marks the end of a replay. It carries only the base time and type code, and it does nothing when
 * executed.
 */
using UnityEngine;

public class EndEvent : ReplayEvent
{
	public EndEvent() {}

	public EndEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{}

	public override string DebugPrint()
	{
		return GetType() + " THE END";
	}
}
