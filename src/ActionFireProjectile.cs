using UnityEngine;
using System.Collections;

/// <summary>
/// Animation action that fires at the target set by its shooter. Do launches the projectile; the
/// damage lands when it arrives, or at once when there is no projectile to fly. Delay is the time
/// between shots the shooter waits.
/// </summary>
public class ActionFireProjectile : AnimAction
{
	public GameObject _projectile;
	public float ProjectileSpeed = 30f;
	public eWeaponTypes Weapon = eWeaponTypes.NONE;

	public GameObject Target { get; private set; }
	public GameObject Source { get; private set; }
	public int Damage { get; private set; }
	public float Delay { get; private set; }
	public float Area { get; private set; }
	public float EffectDuration { get; private set; }

	public bool HasTarget
	{
		get { return Target != null; }
	}

	public ActionFireProjectile() : base(null, true)
	{
		Delay = 1f;
	}

	public void SetValues(GameObject target, GameObject source, int damage, float delay, float area, float duration)
	{
		Target = target;
		Source = source;
		Damage = damage;
		Delay = delay > 0f ? delay : 1f;
		Area = area;
		EffectDuration = duration;
	}

	public void ResetValue()
	{
		Target = null;
		Damage = 0;
	}

	public override void Do()
	{
		if (!HasTarget)
			return;

		GameObject target = Target;
		int damage = Damage;
		float area = Area;
		GameObject source = Source != null ? Source : Parent;
		Vector3 from = source != null ? source.transform.position : transform.position;

		if (_projectile == null || ProjectileSpeed <= 0f || !gameObject.activeInHierarchy)
		{
			Hit(target, source, damage, area);
			return;
		}

		StartCoroutine(Fly(target, source, damage, area, from));
	}

	IEnumerator Fly(GameObject target, GameObject source, int damage, float area, Vector3 from)
	{
		GameObject bullet = ObjectPoolManager.CreatePooled(_projectile, from, Quaternion.identity);
		Vector3 to = target.transform.position;
		// The flight never outlasts the shot interval.
		float flightTime = Mathf.Min(Delay, Vector3.Distance(from, to) / ProjectileSpeed);
		float t = 0f;
		while (t < flightTime)
		{
			t += Time.deltaTime;
			if (target != null)
				to = target.transform.position;
			if (bullet != null)
				bullet.transform.position = Vector3.Lerp(from, to, Mathf.Clamp01(t / flightTime));
			yield return null;
		}

		if (bullet != null)
			ObjectPoolManager.DestroyPooled(bullet);

		if (target != null)
			Hit(target, source, damage, area);
	}

	/// <summary>
	/// A unit target takes the hit, otherwise a building does. Areas wider than one unit also hit
	/// everything around the target.
	/// </summary>
	private void Hit(GameObject target, GameObject source, int damage, float area)
	{
		if (damage <= 0 || target == null)
			return;

		if (area > 1f)
		{
			new KongSmash(source, target.transform.position, area, damage, null, 0f, true, true);
			return;
		}

		BaseSoldierAI soldier = target.GetComponent<BaseSoldierAI>();
		if (soldier != null)
		{
			if (soldier.isAlive)
				soldier.Takehit(damage, Weapon, source, true, false);
			return;
		}

		Building building = target.GetComponent<Building>();
		if (building == null)
			building = target.GetComponentInParent<Building>();
		if (building != null && !building.Destroyed)
			building.Takehit(damage, source, Weapon, false);
	}
}
