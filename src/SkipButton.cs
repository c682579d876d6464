/*
 * Fades a skip label in over FadeTime, holds it fully opaque, then fades it out to zero at
 * DisplayTime, driving its alpha from a timer that Update advances with scaled time. Restart, also
 * run from Awake, resets that timer.
 */
using UnityEngine;

public class SkipButton : MonoBehaviour
{
	public UILabel skipLabel;

	public float DisplayTime = 3f;
	public float FadeTime = 0.15f;
	private float displayTimer = -1;

	void Awake()
	{
		Restart();
	}

	void Update()
	{
		displayTimer += Time.deltaTime;
		if(skipLabel != null)
		{
			if(displayTimer < FadeTime)
			{
				float value = displayTimer / FadeTime;
				if(value <= 1f)
				{
					skipLabel.alpha = value;
				}
			}
			else if(displayTimer >= FadeTime && displayTimer <= DisplayTime - FadeTime)
			{
				if(skipLabel.alpha != 1f)
				{
					skipLabel.alpha = 1f;
				}
			}
			else if(displayTimer > DisplayTime - FadeTime)
			{
				float value = (DisplayTime - displayTimer) / FadeTime;
				if(value <= 1f)
				{
					skipLabel.alpha = value;
				}
			}
		}
	}

	public void Restart()
	{
		if(gameObject != null)
		{
			if(skipLabel == null)
				skipLabel = gameObject.GetComponentInChildren<UILabel>();

			// A label still fading in restarts from zero alpha; otherwise the timer jumps to
			// FadeTime and the label stays opaque.
			if(displayTimer < FadeTime)
			{
				skipLabel.alpha = 0;
				displayTimer = 0;
			}
			else
			{
				skipLabel.alpha = 1;
				displayTimer = FadeTime;
			}
		}
	}
}
