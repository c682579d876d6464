/*
 * Replays the collection of a pickup. The pickup's record index and the gold and skull amounts are
 * stored, and Execute passes the amounts to the pickup's CollectFX.
 */
using UnityEngine;

public class CollectPickupEvent : ReplayEvent
{
	private int m_ObjectKey;
	private int m_GoldAmount;
	private int m_SkullAmount;

	public CollectPickupEvent(UnityEngine.GameObject gameObject, int gold, int skulls)
	{
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_GoldAmount = gold;
		m_SkullAmount = skulls;
	}

	public CollectPickupEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		UnityEngine.GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);

		if (gameObject == null || gameObject.GetComponent<Pickup>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		Pickup pickup = gameObject.GetComponent<Pickup>();
		pickup.CollectFX(m_GoldAmount, m_SkullAmount);
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		obj.AddField("K", m_ObjectKey);
		obj.AddField("G", m_GoldAmount);
		obj.AddField("S", m_SkullAmount);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		// Missing gold or skull amounts load as 0, while a missing key loads as -1.
		m_GoldAmount = obj.HasField("G") ? (int)obj["G"].n : 0;
		m_SkullAmount = obj.HasField("S") ? (int)obj["S"].n : 0;

		return true;
	}
	public override string DebugPrint()
	{
		return GetType() + " Id " + m_ObjectKey;
	}
}
