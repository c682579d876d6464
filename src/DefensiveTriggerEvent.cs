/*
 * Replays a defensive building being triggered by a squad member. The building's and the victim's
 * record indices are stored under "K" and "E". Execute resolves both and calls Trigger on the
 * building with the victim's SquadMemberAI.
 */
using UnityEngine;

public class DefensiveTriggerEvent : ReplayEvent
{
	public int	m_ObjectKey;
	int m_VictimObjectKey;

	public DefensiveTriggerEvent(UnityEngine.GameObject gameObject, UnityEngine.GameObject victimObject)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_VictimObjectKey = m_Record.GetIndexByObject(victimObject);

		if (m_VictimObjectKey < 0)
		{
			Debug.LogWarning(GetType() + ": No target object!");
		}
	}

	public DefensiveTriggerEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);
		GameObject victimObject = m_Record.GetObjectByIndex(m_VictimObjectKey);

		// The building must have DefensiveBuilding and the victim must have SquadMemberAI. A
		// missing building is logged as an error and a missing victim only as a warning, and
		// either one stops the event.
		if (gameObject == null || gameObject.GetComponent<DefensiveBuilding>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		if (victimObject == null || victimObject.GetComponent<SquadMemberAI>() == null)
		{
			Debug.LogWarning(GetType() + ": No target object with index " + m_VictimObjectKey + "!");
			return;
		}

		SquadMemberAI memberAI = victimObject.GetComponent<SquadMemberAI>();
		DefensiveBuilding building = gameObject.GetComponent<DefensiveBuilding>();

		building.Trigger(memberAI);
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("K", m_ObjectKey);
		obj.AddField("E", m_VictimObjectKey);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		// Missing keys load as -1.
		m_VictimObjectKey = obj.HasField("E") ? (int)obj["E"].n : -1;

		return true;
	}
	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " Triggered by " + m_VictimObjectKey;
	}
}
