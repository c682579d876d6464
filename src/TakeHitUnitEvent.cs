using UnityEngine;

/// <summary>
/// Recorded hit on a unit; playback deals the same damage as a replay hit. A killing hit is
/// recorded as 99999.
/// </summary>
public class TakeHitUnitEvent : TakeHitEvent
{
	public TakeHitUnitEvent(GameObject gameObject, int damage, eWeaponTypes weapon)
		: base(gameObject, damage, weapon)
	{
	}

	public TakeHitUnitEvent(JALROTIA_JSONObject obj)
		: base(obj)
	{
	}

	public override void Execute()
	{
		GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);
		BaseSoldierAI unit = gameObject != null ? gameObject.GetComponent<BaseSoldierAI>() : null;
		if (unit == null)
		{
			Debug.LogWarning(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		unit.Takehit(m_Damage, m_Weapon, null, true, true);
	}
}
