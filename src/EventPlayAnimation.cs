using UnityEngine;

/// <summary>
/// Event action that plays a clip on the parent's Animation or sets a trigger on its Animator.
/// </summary>
public class EventPlayAnimation : ObjectEventBase
{
	public string AnimationName;

	public override void Do(Object instigator)
	{
		if (string.IsNullOrEmpty(AnimationName))
			return;

		GameObject owner = Parent != null ? Parent : gameObject;
		Animation anim = owner.GetComponentInChildren<Animation>();
		if (anim != null)
		{
			anim.Play(AnimationName);
			return;
		}

		Animator animator = owner.GetComponentInChildren<Animator>();
		if (animator != null)
			animator.SetTrigger(AnimationName);
	}
}
