using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Healing consumable: every player unit inside the area is healed in half-second ticks for the
/// effect duration (the recorded duration in a replay).
/// </summary>
public class BottleOfGrog : AreaPlaceableItem
{
	int healing;
	float duration;
	Vector3 source;

	public override void ActualAction(Vector3 position)
	{
		if (UnitManager.Instance == null || ReplayManager.Instance == null)
			return;

		bool replaying = ReplayManager.Instance.IsReplaying();
		if (!replaying && MissionManager.Instance != null)
			MissionManager.Instance.UseConsumable(PowerupType.BottleOfGrog, 1);

		healing = UnitManager.Instance.GetConsumableEffect(PowerupType.BottleOfGrog);
		duration = replaying ? durationForReplay : UnitManager.Instance.GetConsumableDuration(PowerupType.BottleOfGrog);
		source = position;

		ShowArea("Particles/GrogParticleArea", position, duration);

		StartCoroutine(HealTimer());
	}

	IEnumerator HealTimer()
	{
		float end = Time.time + duration;
		const float step = 0.5f;
		// Healing is per second, so a tick heals half of it.
		int healAmount = (int)(healing * step);
		float aoe = m_Range * m_Range;

		while (Time.time < end)
		{
			List<BaseSoldierAI> units = BaseSoldierAI.PlayerInstances;
			for (int i = 0; i < units.Count; i++)
			{
				if (units[i] != null && units[i].isAlive && ToolKit.SqrDistance2D(source, units[i].transform.position) <= aoe)
					units[i].AddHitpoints(healAmount);
			}
			yield return new WaitForSeconds(step);
		}
		Destroy(gameObject);
	}
}
