/*
 * Records the prefab path, item level and position of a spawned pickup. Playback loads that path
 * from Resources, instantiates it without rotation, sets its item level and binds it to the
 * recorded index of m_Record.
 */
using UnityEngine;

/// <summary>
/// Recorded appearance of a pickup from a destroyed building: its kind, item level and place.
/// Playback creates the same pickup and gives it the recorded object index.
/// </summary>
public class SpawnPickupEvent : ReplayEvent
{
	public const string TreasureResource = "Collectables/Pickup";
	public const string EasterResource = "Collectables/EasterPickup";

	private int m_ObjectKey;
	private int m_ItemLevel;
	private string m_Resource = TreasureResource;
	private Vector3 m_Position;

	public SpawnPickupEvent(GameObject pickup, int itemLevel)
	{
		m_ObjectKey = m_Record.AddObject(pickup);
		m_ItemLevel = itemLevel;
		if (pickup != null)
		{
			m_Position = pickup.transform.position;
			// An EventPickup component selects the Easter prefab and anything else selects the
			// treasure one; a null pickup keeps the treasure path and a zero position.
			m_Resource = pickup.GetComponent<EventPickup>() != null ? EasterResource : TreasureResource;
		}
	}

	public SpawnPickupEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		Object res = Resources.Load(m_Resource);
		GameObject pickup = res != null ? Object.Instantiate(res, m_Position, Quaternion.identity) as GameObject : null;
		if (pickup == null)
		{
			Debug.LogWarning(GetType() + ": Cannot create " + m_Resource);
			return;
		}

		Pickup script = pickup.GetComponent<Pickup>();
		if (script != null)
			script.m_ItemLevel = m_ItemLevel;

		m_Record.SetObjectByIndex(m_ObjectKey, pickup);
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();
		obj.AddField("K", m_ObjectKey);
		obj.AddField("L", m_ItemLevel);
		obj.AddField("R", m_Resource);
		ReplayPlacement.SavePosition(obj, m_Position);
		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		m_ItemLevel = obj.HasField("L") ? (int)obj["L"].n : 1;
		// Load succeeds whenever the base accepts the object: a missing path falls back to the
		// treasure prefab, a missing level to 1 and a missing index to -1.
		m_Resource = obj.HasField("R") ? obj["R"].str : TreasureResource;
		m_Position = ReplayPlacement.LoadPosition(obj);
		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " " + m_Resource + " Level " + m_ItemLevel + " at " + m_Position;
	}
}
