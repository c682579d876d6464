/*
 * Spawns a particle effect when the animation action runs. An assigned prefab wins over the
 * Resources path, and the pooled copy starts at the parent's pose, or at its own when there is no
 * parent.
 */
using UnityEngine;

/// <summary>
/// Animation action that spawns a pooled particle at its parent.
/// </summary>
public class ActionSpawnParticle : AnimAction
{
	public string ParticleFilePathName;
	public GameObject Particle;
	public float Duration = 6f;

	public ActionSpawnParticle() : base(null, true)
	{
	}

	public override void Do()
	{
		GameObject res = Particle;
		if (res == null && !string.IsNullOrEmpty(ParticleFilePathName))
			res = Resources.Load(ParticleFilePathName) as GameObject;
		if (res == null)
			return;

		Transform at = Parent != null ? Parent.transform : transform;
		GameObject go = ObjectPoolManager.CreatePooledParticle(res, at.position, at.rotation, 1f, Duration);
		// The copy is parented only after spawning. It keeps the world pose it started with and
		// only follows the parent when BoundToParent is set.
		if (go != null && BoundToParent && Parent != null)
			go.transform.parent = Parent.transform;
	}
}
