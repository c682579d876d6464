/*
 * Turns one building placement into a replay event and back again. The recording constructor
 * registers the live object with m_Record and keeps its index, and Save and Load write and read
 * the short JSON keys. Execute builds the building again and binds the new object to that same
 * index, so later events that name the index find it.
 */
using UnityEngine;

/// <summary>
/// Recorded building of the attacked base: type, level and placement. Playback builds the same
/// building as an enemy building and gives it the recorded object index.
/// </summary>
public class SpawnBuildingEvent : ReplayEvent
{
	private int m_ObjectKey;
	private eBuildingType m_Type;
	private int m_Level;
	private Vector3 m_Position;
	private Quaternion m_Rotation = Quaternion.identity;

	public SpawnBuildingEvent(GameObject gameObject, eBuildingType type, int level, Vector3 position, Quaternion rotation)
	{
		m_ObjectKey = m_Record.AddObject(gameObject);
		m_Type = type;
		m_Level = level;
		m_Position = position;
		m_Rotation = rotation;
	}

	public SpawnBuildingEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		// The stronghold scene has its own mermaid: a base never shows two.
		if (m_Type == eBuildingType.BRAWL_MERMAID)
			return;

		GameObject go = BuildingLoader.CreateBuilding(m_Type);
		if (go == null)
		{
			Debug.LogWarning(GetType() + ": Cannot create building " + m_Type);
			return;
		}

		go.transform.position = m_Position;
		go.transform.rotation = m_Rotation;

		Building building = go.GetComponentInChildren<Building>();
		if (building != null)
		{
			building.SetEnemy();
			BuildingData data = new BuildingData();
			// Each playback gives the building a fresh Guid id instead of a recorded one.
			data.Id = System.Guid.NewGuid().ToString();
			data.Type = m_Type;
			data.Level = m_Level;
			data.Position = m_Position;
			data.Rotation = m_Rotation;
			building.InitLevel = m_Level;
			building.Data = data;
			building.ReloadLevelData();
		}

		m_Record.SetObjectByIndex(m_ObjectKey, go);
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();
		obj.AddField("K", m_ObjectKey);
		// The type is stored by its enum name and parsed by name when loading.
		obj.AddField("B", m_Type.ToString());
		obj.AddField("L", m_Level);
		ReplayPlacement.SavePosition(obj, m_Position);
		ReplayPlacement.SaveRotation(obj, m_Rotation);
		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		// Missing keys fall back to index -1 and level 1. A missing or unknown type name leaves
		// NONE, and Load then returns false.
		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		string type = obj.HasField("B") ? obj["B"].str : string.Empty;
		m_Type = eBuildingType.NONE;
		if (!string.IsNullOrEmpty(type))
			ToolKit.TryParseEnum(ref m_Type, type);
		m_Level = obj.HasField("L") ? (int)obj["L"].n : 1;
		m_Position = ReplayPlacement.LoadPosition(obj);
		m_Rotation = ReplayPlacement.LoadRotation(obj);
		return m_Type != eBuildingType.NONE;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " " + m_Type + " Level " + m_Level + " at " + m_Position;
	}
}
