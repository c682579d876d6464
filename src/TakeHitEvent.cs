using UnityEngine;

/// <summary>
/// Recorded hit on a recorded object; subclasses play it back on their kind of object. A killing
/// hit is recorded as 99999.
/// </summary>
public abstract class TakeHitEvent : ReplayEvent
{
	protected int m_ObjectKey;
	protected int m_Damage;
	protected eWeaponTypes m_Weapon;

	protected TakeHitEvent(GameObject gameObject, int damage, eWeaponTypes weapon)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_Damage = damage;
		m_Weapon = weapon;
	}

	protected TakeHitEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();
		obj.AddField("K", m_ObjectKey);
		obj.AddField("D", m_Damage);
		obj.AddField("W", (int)m_Weapon);
		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		m_Damage = obj.HasField("D") ? (int)obj["D"].n : 0;
		m_Weapon = obj.HasField("W") ? (eWeaponTypes)(int)obj["W"].n : eWeaponTypes.NONE;
		return true;
	}

	/// <summary>
	/// Hits of the same kind on the same object with the same weapon within 0.5 seconds add up into
	/// the earlier one; a killing hit is never merged.
	/// </summary>
	public override bool MergeTo(ReplayEvent _other)
	{
		TakeHitEvent other = _other as TakeHitEvent;
		if (other == null || other.GetType() != GetType() || other.m_ObjectKey != m_ObjectKey || other.m_Weapon != m_Weapon)
			return false;

		if (Mathf.Abs(other.m_Time - m_Time) > 0.5f || m_Damage >= 99999 || other.m_Damage >= 99999)
			return false;

		other.m_Damage += m_Damage;
		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " Damage " + m_Damage + " Weapon " + m_Weapon;
	}
}
