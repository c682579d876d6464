using System;
using UnityEngine;

/// <summary>
/// Window animation made of the UITweeners under the window: forward when it opens, reverse when
/// it closes; after the reverse the close event runs and the window is destroyed.
/// </summary>
public class TweenGUIAnimation : MonoBehaviour
{
	private Action<GameObject> _closeEvent;
	private bool _closing;

	public void SetCloseEvent(Action<GameObject> closeEvent)
	{
		_closeEvent = closeEvent;
	}

	void Start()
	{
		UITweener[] tweens = GetComponentsInChildren<UITweener>(true);
		for (int i = 0; i < tweens.Length; i++)
		{
			tweens[i].ResetToBeginning();
			tweens[i].PlayForward();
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
		Invoke("Closed", longest);
	}

	private void Closed()
	{
		if (_closeEvent != null)
		{
			_closeEvent(gameObject);
		}
		Destroy(gameObject);
	}
}
