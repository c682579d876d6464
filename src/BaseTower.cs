using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gun of a defensive building. It keeps the closest living hostile unit within the building's
/// range as Target and calls Attack every FireRate seconds while the target stays in range.
/// Enemy buildings shoot the player's units, the player's buildings shoot enemy units.
/// </summary>
public class BaseTower : MonoBehaviour
{
	public ActionFireProjectile _FireAction;
	public ActionSpawnSound _FireSound;
	public bool targetGroundUnits = true;
	public bool targetAirUnits = false;

	public Building BaseBuilding { get; protected set; }
	public GameObject Target { get; protected set; }

	protected float cooldown;

	public virtual void Start()
	{
		if (BaseBuilding == null)
			BaseBuilding = GetComponentInParent<Building>();
		if (_FireAction == null)
			_FireAction = GetComponentInChildren<ActionFireProjectile>();
		if (_FireSound == null)
			_FireSound = GetComponentInChildren<ActionSpawnSound>();
	}

	public void SetBuilding(Building building)
	{
		BaseBuilding = building;
	}

	void Update()
	{
		Tick(Time.deltaTime);
	}

	/// <summary>
	/// One step of the tower: picks a target if needed and fires when the reload time is over.
	/// </summary>
	public void Tick(float deltaTime)
	{
		if (BaseBuilding == null || !BaseBuilding.HasData || BaseBuilding.Destroyed)
		{
			Target = null;
			return;
		}

		if (cooldown > 0f)
			cooldown -= deltaTime;

		if (!IsValidTarget(Target))
			Target = FindTarget();

		if (Target == null || cooldown > 0f)
			return;

		Attack();
		cooldown = BaseBuilding.Data.FireRate > 0f ? BaseBuilding.Data.FireRate : 1f;
	}

	protected virtual void Attack()
	{
	}

	protected bool IsValidTarget(GameObject target)
	{
		if (target == null)
			return false;

		BaseSoldierAI unit = target.GetComponent<BaseSoldierAI>();
		return unit != null && CanShoot(unit);
	}

	private bool CanShoot(BaseSoldierAI unit)
	{
		if (!unit.isAlive || !unit.gameObject.activeInHierarchy)
			return false;

		// Enemy buildings shoot player units and the other way round.
		if (unit.IsEnemy() == BaseBuilding.enemyBuilding)
			return false;

		bool air = unit is AirUnitAI;
		if (air ? !targetAirUnits : !targetGroundUnits)
			return false;

		float range = BaseBuilding.Data.Range;
		return ToolKit.SqrDistance2D(BaseBuilding.cachedTransform.position, unit.cachedTransform.position) <= range * range;
	}

	protected GameObject FindTarget()
	{
		List<BaseSoldierAI> units = BaseBuilding.enemyBuilding ? BaseSoldierAI.PlayerInstances : BaseSoldierAI.EnemyInstances;
		BaseSoldierAI best = null;
		float bestDist = float.MaxValue;
		for (int i = 0; i < units.Count; i++)
		{
			BaseSoldierAI unit = units[i];
			if (unit == null || !CanShoot(unit))
				continue;

			float dist = ToolKit.SqrDistance2D(BaseBuilding.cachedTransform.position, unit.cachedTransform.position);
			if (dist < bestDist)
			{
				bestDist = dist;
				best = unit;
			}
		}
		return best != null ? best.gameObject : null;
	}

	/// <summary>
	/// Plays the fire sound, or one of the building's attack sounds at random.
	/// </summary>
	protected void PlayBuildingAttackSound()
	{
		if (_FireSound != null)
		{
			_FireSound.Do();
			return;
		}

		if (BaseBuilding == null || BaseBuilding.AttackSounds == null || BaseBuilding.AttackSounds.Count == 0)
			return;

		if (AudioManager.sharedInstance != null)
		{
			string sound = BaseBuilding.AttackSounds[Random.Range(0, BaseBuilding.AttackSounds.Count)];
			AudioManager.sharedInstance.playSfx(sound, SoundInterruptType.DontInterrupt);
		}
	}
}
