/*
 * Replays a leader's special talent aimed at a position. The caster's record index, the target
 * position and the whole LeaderTalentValues are saved. Execute creates a new GameObject, adds the
 * component for the stored talent and calls its ActualAction with the caster, the position and the
 * values. Because every value is saved, not just the talent, the replay runs with the numbers in
 * effect at recording time.
 */
using UnityEngine;

public class LeaderSpecialAttackEvent : ReplayEvent
{
	private int m_ObjectKey;
	private Vector3 m_TargetPos;
	/// <summary>
	/// Created up front so that Load has an object to fill when the event is built from JSON; the
	/// recording constructor replaces it with the caller's values.
	/// </summary>
	private LeaderTalentValues m_values = new LeaderTalentValues();

	public LeaderSpecialAttackEvent(UnityEngine.GameObject gameObject, Vector3 targetPos, LeaderTalentValues values)
	{
		Debug.LogWarning("initializing LeaderSpecialAttackEvent");
		m_ObjectKey = m_Record.GetIndexByObject(gameObject);
		m_TargetPos = targetPos;
		m_values = values;
	}

	public LeaderSpecialAttackEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		Debug.LogWarning("Executing LeaderSpecialAttackEvent");
		GameObject gameObject = m_Record.GetObjectByIndex(m_ObjectKey);
		// The caster must have SquadMemberAI, though only its GameObject is passed on to the
		// talent.
		if (gameObject == null || gameObject.GetComponent<SquadMemberAI>() == null)
		{
			Debug.LogError(GetType() + ": No object with index " + m_ObjectKey + "!");
			return;
		}

		// NONE means there is nothing to spawn. It logs an error and stops before the
		// switch.
		if (m_values.talent == TalentTypes.NONE)
		{
			Debug.LogError("No talent to instantiate");
			return;
		}

		// A talent other than NONE that has no case here passes through the switch silently: no
		// object is created and nothing is logged.
		switch (m_values.talent)
		{
		case TalentTypes.BUCKSHOT:
		{
			GameObject go = new GameObject("BUCKSHOT");
			Buckshot buckshot = go.AddComponent<Buckshot>();
			buckshot.ActualAction(gameObject,m_TargetPos,m_values);
		}
		break;
		case TalentTypes.STUN:
		{
			GameObject go = new GameObject("STUN");
			Stun battlecry = go.AddComponent<Stun>();
			battlecry.ActualAction(gameObject, m_TargetPos,m_values);
		}
		break;
		case TalentTypes.SMASH:
		{
			GameObject go = new GameObject("SMASH");
			Smash smash = go.AddComponent<Smash>();
			smash.ActualAction(gameObject, m_TargetPos,m_values);
		}
		break;
		case TalentTypes.TRUE_SHOT:
		{
			GameObject go = new GameObject("TRUESHOT");
			Trueshot trueShot = go.AddComponent<Trueshot>();
			trueShot.ActualAction(gameObject, m_TargetPos, m_values);
		}
		break;
		case TalentTypes.GROGSHOT:
		{
			GameObject go = new GameObject("GROGSHOT");
			Grogshot grogshot = go.AddComponent<Grogshot>();
			grogshot.ActualAction(gameObject, m_TargetPos, m_values);
		}
		break;
		case TalentTypes.SHIELD_OTHERS:
		{
			GameObject go = new GameObject("SHIELD_OTHERS");
			ShieldOthers shieldOthers = go.AddComponent<ShieldOthers>();
			shieldOthers.ActualAction(gameObject, m_TargetPos, m_values);
		}
		break;
		case TalentTypes.AND_GROG_FOR_ALL:
		{
			GameObject go = new GameObject("GROG_FOR_ALL");
			GrogForAll grogForAll = go.AddComponent<GrogForAll>();
			grogForAll.ActualAction(gameObject, m_TargetPos, m_values);
		}
		break;
		case TalentTypes.TACTICIAN:
		{
			GameObject go = new GameObject("TACTICIAN");
			Tactician tactisian = go.AddComponent<Tactician>();
			tactisian.ActualAction(gameObject,m_TargetPos,m_values);
		}
		break;
		case TalentTypes.ZOMBIE_POWDER:
		{
			GameObject go = new GameObject("ZOMBIE_POWDER");
			ZombiePowder zombiePowder = go.AddComponent<ZombiePowder>();
			zombiePowder.ActualAction(gameObject, m_TargetPos, m_values);
		}
		break;
		case TalentTypes.CURSED_SOIL:
		{
			GameObject go = new GameObject("CURSED_SOIL");
			CursedGround cursedGround = go.AddComponent<CursedGround>();
			cursedGround.ActualAction(gameObject, m_TargetPos, m_values);
		}
		break;
		}
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		// The caster key, the target position and the talent's values are written here.
		obj.AddField("K", m_ObjectKey);

		JALROTIA_JSONObject posObj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		posObj.AddField("x", m_TargetPos.x);
		posObj.AddField("y", m_TargetPos.y);
		posObj.AddField("z", m_TargetPos.z);
		obj.AddField("P", posObj);

		JALROTIA_JSONObject valuesObj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		// The talent is saved by its enum name and read back by name with GetFieldEnum; the other
		// values are written under their own field names.
		valuesObj.AddField("talent", m_values.talent.ToString());
		valuesObj.AddField("baseDamage", m_values.baseDamage);
		valuesObj.AddField("heal", m_values.heal);
		valuesObj.AddField("receivedDamage", m_values.receivedDamage);
		valuesObj.AddField("area", m_values.area);
		valuesObj.AddField("cooldown", m_values.cooldown);
		valuesObj.AddField("damage", m_values.damage);
		valuesObj.AddField("duration", m_values.duration);
		valuesObj.AddField("range", m_values.range);
		valuesObj.AddField("speedUp", m_values.speedUp);
		valuesObj.AddField("hitpoints", m_values.hitpoints);
		valuesObj.AddField("amount", m_values.amount);
		valuesObj.AddField("finalDamage", m_values.finalDamage);
		obj.AddField("V", valuesObj);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		// A missing caster key loads as -1.
		m_ObjectKey = obj.HasField("K") ? (int)obj["K"].n : -1;

		// Without "P" the target position keeps its current value, which is the zero vector for an
		// event built from JSON.
		if (obj.HasField("P"))
		{
			m_TargetPos.x = (float)obj["P"]["x"].n;
			m_TargetPos.y = (float)obj["P"]["y"].n;
			m_TargetPos.z = (float)obj["P"]["z"].n;
		}

		// Without "V" the values stay at their defaults, and Execute logs that there is no talent.
		if (obj.HasField("V"))
		{
			JALROTIA_JSONObject valuesObj = obj["V"];
			// Each GetField fills one member only when that field is present, so members missing
			// from "V" keep the defaults of the new LeaderTalentValues.
			valuesObj.GetFieldEnum(ref m_values.talent, "talent");
			valuesObj.GetField(ref m_values.baseDamage, "baseDamage");
			valuesObj.GetField(ref m_values.heal, "heal");
			valuesObj.GetField(ref m_values.receivedDamage, "receivedDamage");
			valuesObj.GetField(ref m_values.area, "area");
			valuesObj.GetField(ref m_values.cooldown, "cooldown");
			valuesObj.GetField(ref m_values.damage, "damage");
			valuesObj.GetField(ref m_values.duration, "duration");
			valuesObj.GetField(ref m_values.range, "range");
			valuesObj.GetField(ref m_values.speedUp, "speedUp");
			valuesObj.GetField(ref m_values.hitpoints, "hitpoints");
			valuesObj.GetField(ref m_values.amount, "amount");
			valuesObj.GetField(ref m_values.finalDamage, "finalDamage");
		}

		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Idx " + m_ObjectKey + " Special Attack To " + m_TargetPos;
	}
}
