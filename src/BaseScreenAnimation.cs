using UnityEngine;

/// <summary>
/// Opening and closing animation of a full screen window, made of the UITweeners under it.
/// PlayReverse closes and destroys the window; OpenDirectly shows it at its end state at once.
/// </summary>
public class BaseScreenAnimation : MonoBehaviour
{
	private bool _closing;

	public void PlayForward()
	{
		_closing = false;
		UITweener[] tweens = GetComponentsInChildren<UITweener>(true);
		for (int i = 0; i < tweens.Length; i++)
		{
			tweens[i].ResetToBeginning();
			tweens[i].PlayForward();
		}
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

	public void PlayReverse()
	{
		if (_closing)
		{
			return;
		}
		_closing = true;
		float longest = 0f;
		UITweener[] tweens = GetComponentsInChildren<UITweener>(true);
		for (int i = 0; i < tweens.Length; i++)
		{
			tweens[i].PlayReverse();
			longest = Mathf.Max(longest, tweens[i].duration + tweens[i].delay);
		}
		Destroy(gameObject, longest);
	}
}
