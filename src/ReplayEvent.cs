/*
 * Base for recorded replay actions. Each event takes the active ReplayRecord when it is
 * constructed, keeps its time in m_Time, and is saved as a JSON object holding "T" for the time
 * and "O" for a type code. Subclasses add their own fields in Save and read them in Load after
 * calling the base versions.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class ReplayEvent
{
	public ReplayRecord m_Record;
	public float m_Time;

	protected ReplayEvent()
	{
		m_Record = ReplayManager.Instance.GetActiveRecording();
	}

	public abstract void Execute();

	/// <summary>
	/// Case-sensitive two-letter codes written under "O". A type not listed falls back to its full
	/// type name in both directions.
	/// </summary>
	private static readonly Dictionary<string, Type> EventDict = new Dictionary<string, Type>(StringComparer.Ordinal)
		{
			{"AU", typeof(AttackUnitEvent)},
			{"CP", typeof(CollectPickupEvent)},
			{"CE", typeof(ConsumableEvent)},
			{"EE", typeof(EndEvent)},
			{"LS", typeof(LeaderSpecialAttackEvent)},
			{"MT", typeof(MoveToUnitEvent)},
			{"RT", typeof(RetreatEvent)},
			{"SB", typeof(SpawnBuildingEvent)},
			{"SP", typeof(SpawnPickupEvent)},
			{"SU", typeof(SpawnUnitEvent)},
			{"TB", typeof(TakeHitBuildingEvent)},
			{"TU", typeof(TakeHitUnitEvent)},
			{"UB", typeof(UnBlockEvent)},
			{"HU", typeof(HealUnitEvent)},
			{"CU", typeof(CheerUnitEvent)},
			{"DT", typeof(DefensiveTriggerEvent)},
			{"IC", typeof(InitCardEvent)},
		};

	public static Type GetTypeByShortName(string shortName)
	{
		Type outType;
		if (EventDict.TryGetValue(shortName, out outType))
			return outType;

		return Type.GetType(shortName);
	}

	public static string GetShortNameByType(Type type)
	{
		foreach (KeyValuePair<string, Type> pair in EventDict)
		{
			if (type == pair.Value)
				return pair.Key;
		}

		return type.ToString();
	}

	public virtual JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		
		// The time is rounded to two decimals; for example, 3.14159 is saved as 3.14.
		obj.AddField("T", float.Parse(m_Time.ToString("N2")));
		
		obj.AddField("O", GetShortNameByType(GetType()));
		return obj;
	}

	public virtual bool Load(JALROTIA_JSONObject obj)
	{
		if (obj == null)
		{
			Debug.LogError("Replay load failed. JSON is null.");
			return false;
		}

		// An event without a time fails to load, and subclasses then stop before reading their own
		// fields.
		if (!obj.GetField(ref m_Time, "T"))
		{
			Debug.LogError("Replay load failed. Time invalid or not found");
			return false;
		}

		return true;
	}

	/// <summary>
	/// The default refuses any merge; a true result from an override means this event was folded
	/// into the other one.
	/// </summary>
	public virtual bool MergeTo(ReplayEvent other)
	{
		return false;
	}

	public abstract string DebugPrint();
}
