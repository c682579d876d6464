/*
 * Stores everything needed to create one unit again. The recording constructor registers the unit
 * with m_Record, and Save and Load map the fields to short JSON keys. Execute asks UnitManager for
 * the prefab of the type and faction, instantiates it at the recorded position and rotation, binds
 * it to the recorded index and then sets up its SquadMemberAI.
 */
using UnityEngine;

/// <summary>
/// Recorded unit entering the battle: its type, side, model faction, upgrade levels, speed, hit
/// points and placement. Playback creates the same unit with those values and starts its AI.
/// </summary>
public class SpawnUnitEvent : ReplayEvent
{
	private int m_ObjectKey;
	private UnitTypes m_Type;
	private bool m_PlayerUnit;
	private bool m_Alien;
	private int m_HpUpgrade;
	private int m_DamageUpgrade;
	private float m_Speed;
	private int m_Hitpoints;
	private Vector3 m_Position;
	private Quaternion m_Rotation = Quaternion.identity;

	public SpawnUnitEvent(GameObject unit, UnitTypes type, bool playerUnit, bool alien, int hpUpgrade, int damageUpgrade, float speed, int hitpoints, Vector3 position, Quaternion rotation)
	{
		m_ObjectKey = m_Record.AddObject(unit);
		m_Type = type;
		m_PlayerUnit = playerUnit;
		m_Alien = alien;
		m_HpUpgrade = hpUpgrade;
		m_DamageUpgrade = damageUpgrade;
		m_Speed = speed;
		m_Hitpoints = hitpoints;
		m_Position = position;
		m_Rotation = rotation;
	}

	public SpawnUnitEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		Object prefab = UnitManager.Instance != null ? UnitManager.Instance.GetPrefabForUnitType(m_Type, m_Alien) : null;
		GameObject unit = prefab != null ? Object.Instantiate(prefab, m_Position, m_Rotation) as GameObject : null;
		if (unit == null)
		{
			Debug.LogWarning(GetType() + ": Cannot create unit " + m_Type);
			return;
		}

		// The index is bound before the AI check, so a unit without SquadMemberAI can still be
		// reached by later events.
		m_Record.SetObjectByIndex(m_ObjectKey, unit);

		SquadMemberAI ai = unit.GetComponent<SquadMemberAI>();
		if (ai == null)
			return;

		// The recorded player flag is inverted, because SetEnemy takes true for the enemy side.
		ai.SetEnemy(!m_PlayerUnit);
		ai.walkSpeed = m_Speed;
		ai.maxHitpoints = m_Hitpoints;
		// Maximum and current hit points both get the recorded value, so the unit starts at full
		// health. StartAI runs last, after speed and health are set.
		ai.m_iHitpoints = m_Hitpoints;
		ai.StartAI();
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();
		obj.AddField("K", m_ObjectKey);
		obj.AddField("U", m_Type.ToString());
		obj.AddField("P", m_PlayerUnit);
		obj.AddField("A", m_Alien);
		obj.AddField("H", m_HpUpgrade);
		obj.AddField("D", m_DamageUpgrade);
		obj.AddField("S", m_Speed);
		obj.AddField("HP", m_Hitpoints);
		ReplayPlacement.SavePosition(obj, m_Position);
		ReplayPlacement.SaveRotation(obj, m_Rotation);
		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;
		m_Type = UnitTypes.NONE;
		if (obj.HasField("U"))
			ToolKit.TryParseEnum(ref m_Type, obj["U"].str);
		obj.GetField(ref m_PlayerUnit, "P");
		obj.GetField(ref m_Alien, "A");
		m_HpUpgrade = obj.HasField("H") ? (int)obj["H"].n : 0;
		m_DamageUpgrade = obj.HasField("D") ? (int)obj["D"].n : 0;
		// Missing fields default to speed 2.5, 400 hit points, no upgrades and index -1. A missing
		// or unknown unit type leaves NONE and makes Load return false.
		m_Speed = obj.HasField("S") ? obj["S"].n : 2.5f;
		m_Hitpoints = obj.HasField("HP") ? (int)obj["HP"].n : 400;
		m_Position = ReplayPlacement.LoadPosition(obj);
		m_Rotation = ReplayPlacement.LoadRotation(obj);
		return m_Type != UnitTypes.NONE;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " " + m_Type + (m_PlayerUnit ? " player" : " enemy") + " HP " + m_Hitpoints
			+ " upgrades " + m_HpUpgrade + "/" + m_DamageUpgrade + " at " + m_Position;
	}
}
