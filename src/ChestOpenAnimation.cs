/*
 * Plays a chest's appear and disappear animations with NGUI tweens. PopIn scales the chest up from
 * small and turns it from 75 degrees to facing forward, while both glow sprites flash up and back
 * down. PopOut squashes the chest into a thin wide strip, and PopOutFinished reports when that
 * scale tween has stopped.
 */
using UnityEngine;

public class ChestOpenAnimation : MonoBehaviour
{
	[Header("Glows")]
	public GameObject glowObject_1;

	public GameObject glowObject_2;

	public float glowFrom;

	[Header("PopIn")]
	public Vector3 popInScaleFrom = new Vector3(0.2f, 0.2f, 0.2f);

	public Vector3 popInScaleTo = Vector3.one;

	public Vector3 popInRotationFrom = new Vector3(0f, 75f, 0f);

	public Vector3 popInRotationTo = Vector3.zero;

	public float popInDuration = 0.5f;

	[Header("PopOut")]
	public Vector3 popOutScaleFrom = Vector3.one;

	public Vector3 popOutScaleTo = new Vector3(5f, 0.01f, 1f);

	public float popOutDuration = 0.15f;

	public float glowTo = 1f;

	public float glowDuration = 0.25f;

	/// <summary>
	/// Reports true once the TweenScale component is no longer enabled, meaning the last scale
	/// tween has ended. It relies on a TweenScale already existing, which PopIn and PopOut create
	/// through Begin.
	/// </summary>
	public bool PopOutFinished()
	{
		return !GetComponent<TweenScale>().enabled;
	}

	public void PopIn()
	{
		base.transform.localScale = popInScaleFrom;
		TweenScale.Begin(base.gameObject, popInDuration, popInScaleTo);
		base.transform.localEulerAngles = popInRotationFrom;
		TweenRotation.Begin(base.gameObject, popInDuration, Quaternion.Euler(popInRotationTo));
		glowObject_1.GetComponent<UISprite>().alpha = glowFrom;
		// Each glow tweens up to glowTo, and when that finishes it tweens back down to glowFrom,
		// so a full flash takes two glowDuration periods.
		TweenAlpha.Begin(glowObject_1, glowDuration, glowTo).AddOnFinished(delegate
		{
			TweenAlpha.Begin(glowObject_1, glowDuration, glowFrom);
		});
		glowObject_2.GetComponent<UISprite>().alpha = glowFrom;
		TweenAlpha.Begin(glowObject_2, glowDuration, glowTo).AddOnFinished(delegate
		{
			TweenAlpha.Begin(glowObject_2, glowDuration, glowFrom);
		});
	}

	public void PopOut()
	{
		TweenScale.Begin(base.gameObject, popOutDuration, new Vector3(5f, 0.01f, 1f));
	}
}
