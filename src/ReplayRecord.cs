using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One recorded raid: who attacked whom where, its events in time order, and the objects the
/// events point at by index.
/// </summary>
public class ReplayRecord
{
	public string m_Id = string.Empty;
	public string m_AttackerId = string.Empty;
	public string m_AttackerName = string.Empty;
	public string m_VictimId = string.Empty;
	public string m_VictimName = string.Empty;
	public string m_SceneName = string.Empty;
	public LevelType m_LevelType = LevelType.NONE;
	public bool m_AttackerWon;
	/// <summary>
	/// Seconds from the event timer's start to the last event.
	/// </summary>
	public float m_Duration;

	private List<ReplayEvent> m_Events = new List<ReplayEvent>();
	private List<GameObject> m_Objects = new List<GameObject>();
	private float m_StartTime = -1f;

	internal void StartEventTimer()
	{
		m_StartTime = Time.time;
	}

	internal bool IsEventTimerRunning()
	{
		return m_StartTime >= 0f;
	}

	internal int GetEventCount()
	{
		return m_Events.Count;
	}

	/// <summary>
	/// Events saved under this short name; by default the building spawns ("SB").
	/// </summary>
	internal int GetEventCountByType(string shortName = "SB")
	{
		int count = 0;
		for (int i = 0; i < m_Events.Count; i++)
		{
			if (ReplayEvent.GetShortNameByType(m_Events[i].GetType()) == shortName)
			{
				count++;
			}
		}
		return count;
	}

	internal ReplayEvent GetEvent(int index)
	{
		return index >= 0 && index < m_Events.Count ? m_Events[index] : null;
	}

	/// <summary>
	/// Stamps the event with the time since the timer started (0 before it) and adds it, unless it
	/// merges into an earlier event of the last 2 seconds.
	/// </summary>
	internal void RecordEvent(ReplayEvent replayEvent)
	{
		if (replayEvent == null)
		{
			return;
		}
		replayEvent.m_Record = this;
		replayEvent.m_Time = IsEventTimerRunning() ? Time.time - m_StartTime : 0f;
		for (int i = m_Events.Count - 1; i >= 0 && replayEvent.m_Time - m_Events[i].m_Time <= 2f; i--)
		{
			if (replayEvent.MergeTo(m_Events[i]))
			{
				return;
			}
		}
		m_Events.Add(replayEvent);
		m_Duration = Mathf.Max(m_Duration, replayEvent.m_Time);
	}

	/// <summary>
	/// Gives a spawned object its index; an object already listed keeps its own.
	/// </summary>
	internal int AddObject(GameObject gameObject)
	{
		int index = GetIndexByObject(gameObject);
		if (index < 0 && gameObject != null)
		{
			m_Objects.Add(gameObject);
			index = m_Objects.Count - 1;
		}
		return index;
	}

	/// <summary>
	/// On playback, puts the object a spawn event made at the index it had when recorded.
	/// </summary>
	internal void SetObjectByIndex(int index, GameObject gameObject)
	{
		if (index < 0)
		{
			return;
		}
		while (m_Objects.Count <= index)
		{
			m_Objects.Add(null);
		}
		m_Objects[index] = gameObject;
	}

	/// <summary>
	/// -1 for an object the record does not hold.
	/// </summary>
	internal int GetIndexByObject(GameObject gameObject)
	{
		if (gameObject == null)
		{
			return -1;
		}
		return m_Objects.IndexOf(gameObject);
	}

	internal GameObject GetObjectByIndex(int index)
	{
		return index >= 0 && index < m_Objects.Count ? m_Objects[index] : null;
	}

	/// <summary>
	/// Forgets the objects of an earlier playback, so the spawn events fill them in again.
	/// </summary>
	internal void Reset()
	{
		m_Objects.Clear();
	}

	internal JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		obj.AddField("AttackerId", m_AttackerId);
		obj.AddField("AttackerName", m_AttackerName);
		obj.AddField("VictimId", m_VictimId);
		obj.AddField("VictimName", m_VictimName);
		obj.AddField("SceneName", m_SceneName);
		obj.AddField("LevelType", m_LevelType.ToString());
		obj.AddField("AttackerWon", m_AttackerWon);
		obj.AddField("Duration", m_Duration);
		JALROTIA_JSONObject events = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.ARRAY);
		for (int i = 0; i < m_Events.Count; i++)
		{
			events.Add(m_Events[i].Save());
		}
		obj.AddField("Events", events);
		return obj;
	}

	/// <summary>
	/// Reads what Save wrote (plus "_id" from the server); false when there is no event list or an
	/// event fails to load.
	/// </summary>
	internal bool Load(JALROTIA_JSONObject obj)
	{
		if (obj == null || !obj.HasField("Events") || obj["Events"].list == null)
		{
			return false;
		}
		obj.GetField(ref m_Id, "_id");
		obj.GetField(ref m_AttackerId, "AttackerId");
		obj.GetField(ref m_AttackerName, "AttackerName");
		obj.GetField(ref m_VictimId, "VictimId");
		obj.GetField(ref m_VictimName, "VictimName");
		obj.GetField(ref m_SceneName, "SceneName");
		obj.GetField(ref m_AttackerWon, "AttackerWon");
		obj.GetField(ref m_Duration, "Duration");
		string levelType = string.Empty;
		if (obj.GetField(ref levelType, "LevelType"))
		{
			ToolKit.TryParseEnum(ref m_LevelType, levelType);
		}
		m_Events.Clear();
		m_Objects.Clear();
		foreach (JALROTIA_JSONObject eventJson in obj["Events"].list)
		{
			Type type = eventJson.HasField("O") ? ReplayEvent.GetTypeByShortName(eventJson["O"].str) : null;
			if (type == null || !typeof(ReplayEvent).IsAssignableFrom(type))
			{
				Debug.LogError("Replay load failed. Unknown event " + eventJson.Print());
				return false;
			}
			// An array, so the event's JSON constructor is called (the JSON object also converts to bool).
			ReplayEvent replayEvent = (ReplayEvent)Activator.CreateInstance(type, new object[] { eventJson });
			replayEvent.m_Record = this;
			m_Events.Add(replayEvent);
		}
		return true;
	}
}
