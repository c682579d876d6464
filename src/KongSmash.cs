using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Area hit made on construction: every living unit and standing building of the instigator's
/// enemies within the radius of the position takes the damage.
/// </summary>
public class KongSmash
{
	public int UnitsHit { get; private set; }
	public int BuildingsHit { get; private set; }

	/// <param name="shakeStrength">Camera shake strength; there is no shake without a camera.</param>
	public KongSmash(GameObject instigator, Vector3 position, float radius, int damage, string sfx, float shakeStrength, bool hitUnits, bool hitBuildings)
	{
		BaseSoldierAI attacker = instigator != null ? instigator.GetComponent<BaseSoldierAI>() : null;
		bool attackerIsEnemy = attacker != null && attacker.IsEnemy();
		float radiusSqr = radius * radius;

		if (hitUnits)
		{
			// Copy, as a killing hit removes the unit from its instance list.
			List<BaseSoldierAI> units = new List<BaseSoldierAI>(attackerIsEnemy ? BaseSoldierAI.PlayerInstances : BaseSoldierAI.EnemyInstances);
			foreach (BaseSoldierAI unit in units)
			{
				if (unit == null || !unit.isAlive)
					continue;
				if (ToolKit.SqrDistance2D(position, unit.cachedTransform.position) > radiusSqr)
					continue;
				unit.Takehit(damage, eWeaponTypes.CANNON, instigator, true, false);
				UnitsHit++;
			}
		}

		if (hitBuildings)
		{
			List<Building> buildings = new List<Building>(Building.AllInstances);
			foreach (Building building in buildings)
			{
				if (building == null || building.Destroyed)
					continue;
				// Player units hit enemy buildings, enemy units hit the player's.
				if (building.enemyBuilding == attackerIsEnemy)
					continue;
				if (ToolKit.SqrDistance2D(position, building.cachedTransform.position) > radiusSqr)
					continue;
				building.Takehit(damage, instigator, eWeaponTypes.CANNON, false);
				BuildingsHit++;
			}
		}

		if (!string.IsNullOrEmpty(sfx) && AudioManager.sharedInstance != null)
			AudioManager.sharedInstance.playSfx(sfx, SoundInterruptType.DontInterrupt);
	}
}
