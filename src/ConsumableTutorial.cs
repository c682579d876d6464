/*
 * Drives the grow-in and fly-to-target animation of a tutorial consumable through coroutines.
 * Callers start each phase and poll appearComplete and moveComplete, which are cleared at each
 * start and set when that phase ends.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Consumable shown by the consumable tutorials: it grows in (appearComplete), then flies to the
/// consumable's button (moveComplete).
/// </summary>
public class ConsumableTutorial : MonoBehaviour
{
	public float appearTime = 0.5f;
	public float moveTime = 1f;

	public bool appearComplete { get; private set; }
	public bool moveComplete { get; private set; }

	public void StartAppear()
	{
		appearComplete = false;
		StartCoroutine(Appear());
	}

	public void StartMovement(Transform target)
	{
		moveComplete = false;
		StartCoroutine(Move(target));
	}

	private IEnumerator Appear()
	{
		// The scale at the start is taken as the final scale, and the object grows from zero up to
		// it.
		Vector3 endScale = transform.localScale;
		float time = 0f;
		while (time < appearTime)
		{
			// With appearTime 0.5 and 0.25 seconds gone, the scale is half the final one.
			transform.localScale = endScale * (time / appearTime);
			yield return null;
			time += Time.deltaTime;
		}
		transform.localScale = endScale;
		appearComplete = true;
	}

	private IEnumerator Move(Transform target)
	{
		Vector3 start = transform.position;
		float time = 0f;
		// The target's current position is re-read each frame, so the flight follows a moving
		// target.
		while (target != null && time < moveTime)
		{
			transform.position = Vector3.Lerp(start, target.position, time / moveTime);
			yield return null;
			time += Time.deltaTime;
		}
		// If the target is destroyed mid-flight, the object stays where it was, but moveComplete
		// is still set.
		if (target != null)
		{
			transform.position = target.position;
		}
		moveComplete = true;
	}
}
