using UnityEngine;
using System.Collections;

/// <summary>
/// Gang consumable: after a warning delay, shells rain on random points of the area; each one is
/// an explosion hitting the enemy side's units and buildings.
/// </summary>
public class GangBombardment : PlaceableItem
{
	public float warningDelay = 2f;
	public float shellInterval = 0.3f;
	public int shells = 5;

	Vector3 center;
	int damage;

	public override void ActualAction(Vector3 position)
	{
		if (UnitManager.Instance == null)
			return;

		if (ReplayManager.Instance != null && !ReplayManager.Instance.IsReplaying() && MissionManager.Instance != null)
			MissionManager.Instance.UseConsumable(PowerupType.GangBombardment, 1);

		center = position;
		damage = UnitManager.Instance.GetConsumableEffect(PowerupType.GangBombardment);
		int special = (int)UnitManager.Instance.GetConsumableSpecialEffect(PowerupType.GangBombardment);
		if (special > 0)
			shells = special;

		Object warning = Resources.Load("Particles/GangItems/GangBombardmentWarningParticle");
		if (warning)
		{
			GameObject particle = Instantiate(warning, position, Quaternion.identity) as GameObject;
			if (particle)
				Destroy(particle, warningDelay);
		}

		if (!string.IsNullOrEmpty(_placementSound) && AudioManager.sharedInstance != null)
			AudioManager.sharedInstance.PlaySound(_placementSound, true);

		StartCoroutine(Bombard());
	}

	IEnumerator Bombard()
	{
		yield return new WaitForSeconds(warningDelay);

		GameObject explosion = Resources.Load("Particles/GangItems/GangClusterExplosion02Particle") as GameObject;
		// Each shell lands somewhere in the area and has a third of its radius.
		float shellRadius = Mathf.Max(1f, m_Range / 3f);
		for (int i = 0; i < shells; i++)
		{
			Vector2 offset = Random.insideUnitCircle * (m_Range - shellRadius);
			Vector3 hit = center + new Vector3(offset.x, 0f, offset.y);
			new ExplosiveDamage(null, hit, shellRadius, damage, explosion, 1f, "SFX/explosion_0", 1000f, true, true);
			yield return new WaitForSeconds(shellInterval);
		}
		Destroy(gameObject);
	}
}
