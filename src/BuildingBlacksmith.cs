using UnityEngine;

/// <summary>
/// The research building. Finishing an upgrade instantly plays its particle over the building.
/// </summary>
public class BuildingBlacksmith : Building
{
	public GameObject instaFinishParticle;
	public string instaFinishParticleName = "Particles/Misc/BuildingUpgradedParticle";

	public override void PlayInstaFinishParticles()
	{
		GameObject res = instaFinishParticle;
		if (res == null && !string.IsNullOrEmpty(instaFinishParticleName))
			res = Resources.Load(instaFinishParticleName) as GameObject;
		if (res == null)
			return;

		ObjectPoolManager.CreatePooledParticle(res, cachedTransform.position, Quaternion.identity, 1f, 6f);
	}
}
