using UnityEngine;

/// <summary>
/// A window animated by the UITweeners under it: forward when it opens, reverse when it closes.
/// Once the longest reverse tween is done the subclass closes the window.
/// </summary>
public abstract class TweenedWindow : MonoBehaviour
{
	protected bool _closing;

	protected void PlayTweensForward()
	{
		UITweener[] tweens = GetComponentsInChildren<UITweener>(true);
		for (int i = 0; i < tweens.Length; i++)
		{
			tweens[i].ResetToBeginning();
			tweens[i].PlayForward();
		}
	}

	/// <summary>
	/// Plays all tweens in reverse, once; a second call while closing does nothing.
	/// </summary>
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
		CloseAfter(longest);
	}

	protected abstract void CloseAfter(float seconds);
}
