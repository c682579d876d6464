/*
 * Replays a change in a soldier's hit points. Execute sets m_iHitpoints to the stored amount and
 * refreshes the health bar, so the amount is an absolute value, not an increment. MergeTo lets
 * close heals of one soldier collapse into a single event.
 */
using UnityEngine;

public class HealUnitEvent : ReplayEvent
{
	private int m_ObjectKey;
	private int m_Amount;

	public HealUnitEvent(UnityEngine.GameObject gameObject, int amount)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_Amount = amount;
	}

	public HealUnitEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);

		if (gameObject == null || gameObject.GetComponent<BaseSoldierAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		BaseSoldierAI baseAI = gameObject.GetComponent<BaseSoldierAI>();
		baseAI.m_iHitpoints = m_Amount;
		baseAI.UpdateHealthBar();
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("K", m_ObjectKey);
		obj.AddField("D", m_Amount);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		// A missing amount loads as 0, and Execute would write that as the hit points.
		m_Amount = obj.HasField("D") ? (int)obj["D"].n : 0;

		return true;
	}
	
	/// <summary>
	/// Merging needs another HealUnitEvent for the same key within 1.5 seconds either way. For
	/// example, times 10.0 and 11.2 merge, while 10.0 and 11.6 do not.
	/// </summary>
	public override bool MergeTo(ReplayEvent _other)
	{
		if (_other == null || _other.GetType() != typeof(HealUnitEvent))
			return false;

		if (Mathf.Abs(_other.m_Time - m_Time) > 1.5f)
			return false;

		HealUnitEvent other = (HealUnitEvent)_other;

		if (other.m_ObjectKey != m_ObjectKey )
			return false;

		// The later hit point value replaces the other event's. A true result tells the caller that
		// this event was absorbed.
		other.m_Amount = m_Amount;

		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " Amount " + m_Amount;
	}
}
