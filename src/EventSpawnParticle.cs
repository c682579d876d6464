using UnityEngine;

/// <summary>
/// Event action that spawns a pooled particle at the parent's position.
/// </summary>
public class EventSpawnParticle : ObjectEventBase
{
	public GameObject Particle;
	public string ParticleFilePathName;
	public float Duration = 6f;

	public override void Do(Object instigator)
	{
		GameObject res = Particle;
		if (res == null && !string.IsNullOrEmpty(ParticleFilePathName))
			res = Resources.Load(ParticleFilePathName) as GameObject;
		if (res == null)
			return;

		Transform at = Parent != null ? Parent.transform : transform;
		ObjectPoolManager.CreatePooledParticle(res, at.position, at.rotation, 1f, Duration);
	}
}
