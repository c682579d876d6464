/*
 * Repeatedly squashes its object's width toward targetSize times the starting width, adjusting
 * height so width times height stays constant. It drifts by WindDirection and fades in and then
 * out, then waits a random delay and repeats. OnEnable starts the cycle hidden; OnDisable stops it
 * and restores scale and position.
 */
using UnityEngine;
using System.Collections;

public class Squash : MonoBehaviour
{
	public float time = 3.0f;
	public float timeMax = 3.0f;
	private float l;
	private float w;
	private float s;
	public float targetSize = 0.7f;
	private GameObject target;
	public Vector2 WindDirection = Vector2.zero;
	private Vector3 startSize = Vector3.one;
	private Vector3 startPos = Vector3.one;
	public float MaxTransparency = 1.0f;
	

	private void OnEnable ()
	{
		UISprite s = this.gameObject.GetComponent<UISprite>();
		if(s != null)
		{
			s.alpha = 0.0f;
		}else
		{
			this.gameObject.GetComponent<Renderer>().material.SetFloat("_Transparency", 0.0f);
		}
		// StartSquash only schedules a delayed start, so startSize and startPos below are recorded
		// before Action first reads them.
		StartSquash(this.gameObject, targetSize);
		this.startSize = this.gameObject.transform.localScale;
		this.startPos = this.gameObject.transform.localPosition;
	}

	void OnDisable()
	{
		StopAllCoroutines();
		target.transform.localScale = startSize;
		target.transform.localPosition = startPos;
	}
	
	private void StartSquash(GameObject obj, float targetSquash)
	{
		target = obj;
		targetSize = targetSquash;
		StartCoroutine(startOffset());
	}

	private IEnumerator startOffset()
	{
		// The delay is drawn between time/2 and timeMax+2 seconds; with both at 3, that is 1.5 to
		// 5 seconds.
		yield return new WaitForSeconds(Random.Range(time/2.0f, timeMax+2.0f));
		StartCoroutine(Action());
	}
	
	private IEnumerator Action () 
	{
		UISprite sprite = this.gameObject.GetComponent<UISprite>();
		Material mat = sprite == null ? this.gameObject.GetComponent<Renderer>().material : null;
		Vector3 scale = target.transform.localScale;
		Vector3 startScale = scale;
		l = scale.x;
		w = scale.y;
		// Area is kept constant: for a 1 by 1 scale and targetSize 0.7, x reaches 0.7 and y about
		// 1.43.
		s = l*w;
		float tempTargetSize = targetSize*startScale.x;
		Vector3 offsetPosition = startPos;
		float internalTime = Random.Range (time, timeMax);
		// Pass 0 squashes from the start width to the target while fading in. Pass 1 swaps the
		// endpoints, returning to the start width while fading out.
		for(int i = 0; i < 2; i ++)
		{
			bool bExpanding = true;
			float timer = 1.0f;
			while (bExpanding)
			{
				// Each step waits 0.05 s and lowers timer by 0.05/internalTime, so a pass lasts
				// about internalTime seconds, for example 60 steps for 3 s. Mathf.Lerp clamps, so
				// a timer slightly below 0 still lands on the endpoint.
				timer -= 0.05f/internalTime;
				scale.x = Mathf.Lerp(tempTargetSize, startScale.x, timer);
				scale.y = s/scale.x;
				target.transform.localScale = scale;
				// The offset accumulates across both passes and is reset to startPos at the end.
				offsetPosition.x += WindDirection.x*0.05f;
				offsetPosition.y += WindDirection.y*0.05f;
				this.transform.localPosition = offsetPosition;
				if(sprite == null)
				{
					float transp = 0.0f;
					if(i == 1)
					{
						transp = timer;
					}else
					{
						transp = 1.0f - timer;
					}
					mat.SetFloat("_Transparency", transp*MaxTransparency);
				}else
				{
					if(i == 1)
					{
						sprite.alpha = timer;
					}else
					{
						sprite.alpha = 1.0f - timer;
					}
					sprite.alpha *= MaxTransparency;
				}

				if(timer <= 0.0f)
				{
					bExpanding = false;
				}
				yield return new WaitForSeconds(0.05f);
			}
			tempTargetSize = startScale.x;
			startScale.x = scale.x;
		}
		this.transform.localPosition = this.startPos;
		StartCoroutine(startOffset());
	}
}
