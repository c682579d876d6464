using UnityEngine;

/// <summary>
/// Control doll: the defence buildings of the attacked base inside the area come under the
/// player's control for the effect duration, so the defenders turn on them.
/// </summary>
public class ControlBomb : PlaceableItem
{
	public int BuildingsControlled { get; private set; }

	public override void ActualAction(Vector3 position)
	{
		if (UnitManager.Instance == null || ReplayManager.Instance == null)
			return;

		bool replaying = ReplayManager.Instance.IsReplaying();
		if (!replaying && MissionManager.Instance != null)
			MissionManager.Instance.UseConsumable(PowerupType.ControlBomb, 1);

		float duration = replaying ? durationForReplay : UnitManager.Instance.GetConsumableDuration(PowerupType.ControlBomb);

		for (int i = 0; i < Building.AllInstances.Count; i++)
		{
			Building building = Building.AllInstances[i];
			if (building == null || building.Destroyed || !building.enemyBuilding || !building.IsDefensiveBuilding())
				continue;

			float dist = building.cachedCollider != null
				? Vector3.Distance(building.cachedCollider.ClosestPointOnBounds(position), position)
				: Vector3.Distance(building.cachedTransform.position, position);
			if (dist > m_Range)
				continue;

			building.SetControlled(duration);
			BuildingsControlled++;
		}

		if (!string.IsNullOrEmpty(_placementSound) && AudioManager.sharedInstance != null)
			AudioManager.sharedInstance.PlaySound(_placementSound, true);

		Destroy(gameObject, duration);
	}
}
