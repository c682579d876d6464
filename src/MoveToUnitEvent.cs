/*
 * Replays a squad member being sent to a position. The member's record index, the target position
 * and a start-moving flag are saved under "K", "P" and "M". Execute sets the squad's user target
 * and the member's destination, starts the walk animation when it is not already playing, and then
 * applies the replay state change.
 */
using UnityEngine;

public class MoveToUnitEvent : ReplayEvent
{
	private int m_ObjectKey;
	private Vector3 m_TargetPosition;
	private bool m_StartMoving;

	public MoveToUnitEvent(UnityEngine.GameObject gameObject, Vector3 targetPosition, bool startMoving)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_TargetPosition = targetPosition;
		
		// hardcode para el warrior
		m_StartMoving = true;
	}

	public MoveToUnitEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		UnityEngine.GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);

		if (gameObject == null || gameObject.GetComponent<SquadMemberAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		SquadMemberAI memberAi = gameObject.GetComponent<SquadMemberAI>();

		// Special Attack Map targeting
		memberAi.GetSquad().userTarget = new Squad.TargetObjective(m_TargetPosition);

		memberAi.SetDestination(m_TargetPosition, m_StartMoving);	// para warrior start moving will be always true

		// orks moving
		if (!memberAi.IsWalk())
        {
            memberAi.PlayWalk();
        }

		memberAi.ReplayStateChange();
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("K", m_ObjectKey);

		JALROTIA_JSONObject posObj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		posObj.AddField("x", m_TargetPosition.x);
		posObj.AddField("y", m_TargetPosition.y);
		posObj.AddField("z", m_TargetPosition.z);
		obj.AddField("P", posObj);
		obj.AddField("M", m_StartMoving);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		// Missing fields fall back to the defaults given here: -1 for the key and true for the
		// flag.
		obj.GetField(ref m_ObjectKey, "K", -1);

		JALROTIA_JSONObject posObj = obj.GetField("P");
		// Without "P" the position keeps its current value, which is the zero vector for an event
		// built from JSON.
		if (posObj)
		{
			float x = 0.0f, y = 0.0f, z = 0.0f;
			posObj.GetField(ref x, "x");
			posObj.GetField(ref y, "y");
			posObj.GetField(ref z, "z");
			m_TargetPosition = new Vector3(x, y, z);
		}

		obj.GetField(ref m_StartMoving, "M", true);

		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx:" + m_ObjectKey + " To:" + m_TargetPosition + " Start:" + m_StartMoving;
	}
}
