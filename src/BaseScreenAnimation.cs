using UnityEngine;

/// <summary>
/// Opening and closing animation of a full screen window, made of the UITweeners under it.
/// PlayReverse closes and destroys the window; OpenDirectly shows it at its end state at once.
/// </summary>
public class BaseScreenAnimation : TweenedWindow
{
	public void PlayForward()
	{
		_closing = false;
		PlayTweensForward();
	}

	public void OpenDirectly()
	{
		UITweener[] tweens = GetComponentsInChildren<UITweener>(true);
		for (int i = 0; i < tweens.Length; i++)
		{
			tweens[i].Sample(1f, true);
			tweens[i].enabled = false;
		}
	}

	protected override void CloseAfter(float seconds)
	{
		Destroy(gameObject, seconds);
	}
}
