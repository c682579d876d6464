/*
 * Flies a UI object out to a random point at a given distance from where it starts, then to a
 * target point, and then destroys it, all in one coroutine that Burst starts.
 */
using UnityEngine;
using System.Collections;

public class HomingSkulls : MonoBehaviour
{
	Vector3				target = Vector3.zero;
	
	public void Burst(float _distance, Vector3 _target)
	{
		target = _target;
		
		Vector3			start = transform.transform.localPosition;
		// The random XY direction is normalized and scaled, so with _distance 2 the first goal
		// lies 2 units from the start in the plane.
		Vector3			sideStart = start + (new Vector3(Random.Range(-1f,1f), Random.Range(-1f,1f),0f).normalized * _distance);

		StartCoroutine(DoBurst(sideStart));
	}

	IEnumerator DoBurst(Vector3 goal)
	{
		UITweener tween = TweenPosition.Begin(gameObject, 0.50f, goal);
		tween.method = UITweener.Method.EaseOut;
		// The wait is 0.45 s against a 0.5 s tween, so the return tween starts just before the
		// outward one ends, and the object is destroyed 0.05 s before the return tween would
		// finish.
		yield return new WaitForSeconds(0.45f);
		tween = TweenPosition.Begin(gameObject, 0.5f, target);
		tween.method = UITweener.Method.EaseIn;
		yield return new WaitForSeconds(0.45f);
		GameObject.Destroy(gameObject);
	}
}
