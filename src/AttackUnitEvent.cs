/*
 * Records one squad member being ordered to attack another object and replays that order. Both
 * objects are kept as integer indices from the active ReplayRecord, saved under "K" and "E", and
 * turned back into objects only when Execute runs.
 */
using UnityEngine;

public class AttackUnitEvent : ReplayEvent
{
	private int m_ObjectKey;
	private int m_TargetObjectKey;

	public AttackUnitEvent(UnityEngine.GameObject gameObject, UnityEngine.GameObject targetObject)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_TargetObjectKey = m_Record.GetIndexByObject(targetObject);

		// A negative target key only triggers a warning here; the event keeps the key, and Execute
		// returns early if no object comes back for it.
		if (m_TargetObjectKey < 0)
		{
			Debug.LogWarning(GetType() + ": No target object!");
		}
	}

	public AttackUnitEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		UnityEngine.GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);
		UnityEngine.GameObject targetObject = m_Record.GetObjectByIndex(m_TargetObjectKey);

		if (gameObject == null || gameObject.GetComponent<SquadMemberAI>() == null)
		{
			Debug.LogWarning(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		if (targetObject == null)
		{
			Debug.LogWarning(GetType() + ": No target object with index " + m_TargetObjectKey + "!");
			return;
		}

		SquadMemberAI memberAI = gameObject.GetComponent<SquadMemberAI>();

		// The attack is started first, then the replay state change is applied, and the target is
		// set last.
		memberAI.InitAttack();

		memberAI.ReplayStateChange();
		memberAI.SetReplayTarget(targetObject);
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("K", m_ObjectKey);
		obj.AddField("E", m_TargetObjectKey);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		// A missing key loads as -1, the same negative value the constructor warns about.
		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		m_TargetObjectKey = obj.HasField("E") ? (int)obj["E"].n : -1;

		return true;
	}
	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " Attack Target " + m_TargetObjectKey;
	}
}
