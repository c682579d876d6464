/*
 * Replays a soldier starting to cheer. Only the soldier's record index is kept, saved under "K",
 * and Execute looks it up and calls StartCheering on its BaseSoldierAI.
 */
using UnityEngine;

public class CheerUnitEvent : ReplayEvent
{
	private int m_ObjectKey;

	public CheerUnitEvent(UnityEngine.GameObject gameObject)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
	}

	public CheerUnitEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		UnityEngine.GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);

		// A missing object, or one without BaseSoldierAI, is logged as an error and the event does
		// nothing.
		if (gameObject == null || gameObject.GetComponent<BaseSoldierAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		BaseSoldierAI baseAI = gameObject.GetComponent<BaseSoldierAI>();
		baseAI.StartCheering();
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("K", m_ObjectKey);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;

		return true;
	}
	public override string DebugPrint()
	{
		return GetType() + " Cheer!";
	}
}
