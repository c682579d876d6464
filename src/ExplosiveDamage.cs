using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A blast made on construction: it shows its particle, plays its sound and damages every living
/// unit (and, if asked, every standing building) of the hit side within the radius. Consumables and
/// talents of the player hit the enemy side; traps (hitEnemySide false) hit the attacking units.
/// </summary>
public class ExplosiveDamage
{
	public int UnitsHit { get; private set; }
	public int BuildingsHit { get; private set; }
	public float Force { get; private set; }

	/// <param name="falloff">Negative: full damage everywhere. Otherwise damage drops linearly with
	/// distance, by falloff times the whole damage at the edge.</param>
	/// <param name="damageWalls">Walls are skipped unless true.</param>
	public ExplosiveDamage(GameObject instigator, Vector3 position, float radius, int damage, GameObject particle,
		float particleScale = 1f, string sfx = null, float force = 1000f, bool damageBuildings = true, bool hitEnemySide = true,
		float falloff = -1f, bool showDamageMessage = true, bool damageWalls = false)
	{
		Force = force;

		if (particle != null)
			ObjectPoolManager.CreatePooledParticle(particle, position, Quaternion.identity, particleScale, 6f);

		if (!string.IsNullOrEmpty(sfx) && AudioManager.sharedInstance != null)
			AudioManager.sharedInstance.playSfx(sfx, SoundInterruptType.DontInterrupt);

		if (radius <= 0f || damage <= 0)
			return;

		List<BaseSoldierAI> units = new List<BaseSoldierAI>(hitEnemySide ? BaseSoldierAI.EnemyInstances : BaseSoldierAI.PlayerInstances);
		foreach (BaseSoldierAI unit in units)
		{
			if (unit == null || !unit.isAlive)
				continue;

			float dist = Mathf.Sqrt(ToolKit.SqrDistance2D(position, unit.cachedTransform.position));
			if (dist > radius)
				continue;

			unit.Takehit(DamageAt(damage, dist, radius, falloff), eWeaponTypes.CANNON, instigator, showDamageMessage, false);
			UnitsHit++;
		}

		if (!damageBuildings)
			return;

		List<Building> buildings = new List<Building>(Building.AllInstances);
		foreach (Building building in buildings)
		{
			if (building == null || building.Destroyed || building.enemyBuilding != hitEnemySide)
				continue;

			if (!damageWalls && (BuildingManager.IsWall(building.buildingType) || BuildingManager.IsWallCorner(building.buildingType)))
				continue;

			float dist = Mathf.Sqrt(ToolKit.SqrDistance2D(position, building.cachedTransform.position));
			if (dist > radius)
				continue;

			building.Takehit(DamageAt(damage, dist, radius, falloff), instigator, eWeaponTypes.CANNON, false);
			BuildingsHit++;
		}
	}

	/// <summary>
	/// Damage at a distance from the centre, e.g. 100 with falloff 1 is 50 half way to the edge.
	/// </summary>
	public static int DamageAt(int damage, float distance, float radius, float falloff)
	{
		if (falloff < 0f || radius <= 0f)
			return damage;

		float scale = 1f - falloff * Mathf.Clamp01(distance / radius);
		return Mathf.Max(0, Mathf.RoundToInt(damage * scale));
	}
}
