using UnityEngine;

/// <summary>
/// Plays the child's scale tween on its parent instead, so the pulse keeps whatever scale the
/// parent already has.
/// </summary>
public class TutorialHLTweenPump : MonoBehaviour
{
	// tween object being tweened
	public TweenScale tween;

	// parent of transform holds the scale which is not 1,1,1
	Vector3 initialScale = Vector3.one;

	// Use this for initialization
	void Start()
	{
		if( tween != null && transform != null && transform.parent != null
				&& transform.parent.transform != null
				&& transform.parent.gameObject != null )
		{
			// create TweenScale component on the parent transform (which can have a scale != 1,1,1)
			initialScale = transform.parent.transform.localScale;

			TweenScale parentScale = transform.parent.gameObject.AddComponent<TweenScale>();

			// attach the animation curve
			parentScale.animationCurve = tween.animationCurve;

			// animation from the initial scale to the calculated scale that results in tween.to
			parentScale.to.x = tween.to.x * initialScale.x;
			// The target scale is the tween's scale times the parent's starting scale; for
			// example, a scale of 1.2 on a parent at 0.5 gives 0.6.
			parentScale.to.y = tween.to.y * initialScale.y;
			parentScale.to.z = tween.to.z * initialScale.z;

			parentScale.from = initialScale;

			// attach the play-style
			parentScale.style = tween.style;
			parentScale.enabled = true;
		}
	}


	void OnDestroy()
	{
		if( tween != null && transform != null && transform.parent != null
				&& transform.parent.transform != null
				&& transform.parent.gameObject != null )
		{
			// The parent's original scale is restored so the pulse leaves no lasting scale change.
			Destroy( transform.parent.gameObject.GetComponent<TweenScale>() );

			transform.parent.transform.localScale = initialScale;
		}
	}
}
