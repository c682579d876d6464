/*
 * Replays the use of a powerup at a world position. The powerup type, the position, one float
 * parameter and an alien flag are stored. Execute creates a new GameObject for each event, adds
 * the component that matches the type and hands it the position. Nothing is looked up in the
 * replay record, so this event needs no object indices.
 */
using UnityEngine;

public class ConsumableEvent : ReplayEvent
{
	private PowerupType m_Type;
	private Vector3 m_Position;
	private float m_FloatParam;
	/// <summary>
	/// Only read for GrenadeBomb, where true picks GrenadeBombAlien over GrenadeBomb.
	/// </summary>
	private bool m_Alien;

	public ConsumableEvent(PowerupType type, Vector3 position, bool alien, float floatParam = 0.0f)
	{
		m_Type = type;
		m_Position = position;
		m_FloatParam = floatParam;
		m_Alien = alien;
	}

	public ConsumableEvent(JALROTIA_JSONObject obj)
	{
		Load(obj);
	}

	public override void Execute()
	{
		// Each case builds a fresh GameObject named after the powerup, and the component added to
		// it carries out the effect.
		switch (m_Type)
		{
		case PowerupType.BottleOfGrog:
			{
				GameObject go = new GameObject("BottleOfGrog");
				BottleOfGrog grog = go.AddComponent<BottleOfGrog>();
				grog.ReplayAction(m_Position, m_FloatParam);
			}
			break;

		case PowerupType.FoofPowder:
			{
				GameObject go = new GameObject("FoofPowder");
				VoodooDoll powder = go.AddComponent<VoodooDoll>();
				powder.ReplayAction(m_Position, m_FloatParam);
			}
			break;

		case PowerupType.GrenadeBomb:
			{
				GameObject go = new GameObject("GrenadeBomb");
				if (m_Alien)
				{
					GrenadeBombAlien greande = go.AddComponent<GrenadeBombAlien>();
					greande.ReplayAction(m_Position, m_FloatParam);
				}
				else
				{
					GrenadeBomb grenade = go.AddComponent<GrenadeBomb>();
					grenade.ReplayAction(m_Position, m_FloatParam);
				}
			}
			break;

		case PowerupType.ShipSupport:
			{
				GameObject go = new GameObject("ShipSupport");
				ShipSupport support = go.AddComponent<ShipSupport>();
				support.ReplayAction(m_Position, m_FloatParam);
			}
			break;

		case PowerupType.ControlBomb:
			{
				GameObject go = new GameObject("ControlBomb");
				ControlBomb cbomb = go.AddComponent<ControlBomb>();
				cbomb.ReplayAction(m_Position, m_FloatParam);
			}
			break;

		case PowerupType.EnragePotion:
			{
				GameObject go = new GameObject("EnragePotion");
				EnragePotion erp = go.AddComponent<EnragePotion>();
				erp.ReplayAction(m_Position, m_FloatParam);
			}
			break;


		// The three Gang types get only the position through ActualAction; m_FloatParam is not
		// passed to them.
		case PowerupType.GangBottleOfGrog:
			{
				GameObject go = new GameObject("GangBottleOfGrog");
				GangBottleOfGrog grog = go.AddComponent<GangBottleOfGrog>();
				grog.ActualAction(m_Position);
			}
			break;

		case PowerupType.GangBombardment:
			{
				GameObject go = new GameObject("GangBombardment");
				GangBombardment bomard = go.AddComponent<GangBombardment>();
				bomard.ActualAction(m_Position);
			}
			break;

		case PowerupType.GangClusterBomb:
			{
				GameObject go = new GameObject("GangClusterBomb");
				GangClusterBomb gangclusterbomb = go.AddComponent<GangClusterBomb>();
				gangclusterbomb.ActualAction(m_Position);
			}
			break;



		// A type without a case is logged and nothing is spawned.
		default:
			Debug.LogWarning(GetType() + " Unsupported powerup type " + m_Type);
			break;

		}
	}

	public override JALROTIA_JSONObject Save()
	{
		JALROTIA_JSONObject obj = base.Save();

		// The type is saved by its enum name and parsed back by name, so renaming an enum member
		// breaks older saves and reordering members does not.
		obj.AddField("Y", m_Type.ToString());

		JALROTIA_JSONObject posObj = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		posObj.AddField("x", m_Position.x);
		posObj.AddField("y", m_Position.y);
		posObj.AddField("z", m_Position.z);
		obj.AddField("P", posObj);

		obj.AddField("F", m_FloatParam);
		obj.AddField("A", m_Alien);

		return obj;
	}

	public override bool Load(JALROTIA_JSONObject obj)
	{
		if (!base.Load(obj))
			return false;

		// Without a parsable type the load fails; the position, float and flag are optional.
		if (!obj.HasField("Y"))
			return false;

		if (!ToolKit.TryParseEnum(ref m_Type, obj["Y"].str))
			return false;

		// Without "P" the position keeps its current value, which is the zero vector for an event
		// built from JSON.
		if (obj.HasField("P"))
		{
			m_Position.x = (float)obj["P"]["x"].n;
			m_Position.y = (float)obj["P"]["y"].n;
			m_Position.z = (float)obj["P"]["z"].n;
		}

		m_FloatParam = obj.HasField("F") ? obj["F"].n : 0.0f;
		// A missing "A" reads as false, so the plain GrenadeBomb is used.
		m_Alien = obj.HasField("A") && obj["A"].b;

		return true;
	}

	public override string DebugPrint()
	{
		return GetType() + " Type " + m_Type;
	}
}
