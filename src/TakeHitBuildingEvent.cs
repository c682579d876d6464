using UnityEngine;

/// <summary>
/// Recorded hit on a building; playback deals the same damage as a replay hit. A destroying hit
/// is recorded as 99999, so playback always destroys the building.
/// </summary>
public class TakeHitBuildingEvent : TakeHitEvent
{
	public TakeHitBuildingEvent(GameObject gameObject, int damage, eWeaponTypes weapon)
		: base(gameObject, damage, weapon)
	{
	}

	public TakeHitBuildingEvent(JALROTIA_JSONObject obj)
		: base(obj)
	{
	}

	public override void Execute()
	{
		GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);
		Building building = gameObject != null ? gameObject.GetComponent<Building>() : null;
		if (building == null)
		{
			Debug.LogWarning(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		building.Takehit(m_Damage, null, m_Weapon, true);
	}
}
