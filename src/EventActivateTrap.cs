using UnityEngine;

/// <summary>
/// Event action that sets off the defensive building it belongs to, with the unit that triggered it.
/// </summary>
public class EventActivateTrap : ObjectEventBase
{
	public override void Do(Object instigator)
	{
		GameObject owner = Parent != null ? Parent : gameObject;
		DefensiveBuilding trap = owner.GetComponentInParent<DefensiveBuilding>();
		if (trap == null)
			return;

		SquadMemberAI unit = null;
		GameObject go = instigator as GameObject;
		if (go != null)
			unit = go.GetComponent<SquadMemberAI>();

		trap.EventTrigger(unit);
	}
}
