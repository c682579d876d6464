using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The player's units inside the area go berserk for the effect duration: they deal the effect's
/// extra damage share and take the special effect's extra damage share. It wears off afterwards.
/// </summary>
public class EnragePotion : AreaPlaceableItem
{
	List<BaseSoldierAI> enraged = new List<BaseSoldierAI>();

	public override void ActualAction(Vector3 position)
	{
		if (UnitManager.Instance == null || ReplayManager.Instance == null)
			return;

		bool replaying = ReplayManager.Instance.IsReplaying();
		if (!replaying && MissionManager.Instance != null)
			MissionManager.Instance.UseConsumable(PowerupType.EnragePotion, 1);

		float duration = replaying ? durationForReplay : UnitManager.Instance.GetConsumableDuration(PowerupType.EnragePotion);
		// Effects are percentages, e.g. 50 gives half again the damage.
		float damageInc = UnitManager.Instance.GetConsumableEffect(PowerupType.EnragePotion) / 100f;
		float damageTaken = UnitManager.Instance.GetConsumableSpecialEffect(PowerupType.EnragePotion) / 100f;
		float aoe = m_Range * m_Range;

		foreach (BaseSoldierAI unit in BaseSoldierAI.PlayerInstances)
		{
			if (unit == null || !unit.isAlive)
				continue;
			if (ToolKit.SqrDistance2D(position, unit.transform.position) > aoe)
				continue;

			unit.SetEnrage(damageInc, damageTaken);
			enraged.Add(unit);
		}

		ShowArea("Particles/EnrageParticleArea", position, duration);

		StartCoroutine(WearOff(duration));
	}

	IEnumerator WearOff(float duration)
	{
		yield return new WaitForSeconds(duration);
		foreach (BaseSoldierAI unit in enraged)
		{
			if (unit != null)
				unit.SetEnrage(0f, 0f);
		}
		enraged.Clear();
		Destroy(gameObject);
	}
}
