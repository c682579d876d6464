using System;
using UnityEngine;

/// <summary>
/// Window animation made of the UITweeners under the window: forward when it opens, reverse when
/// it closes; after the reverse the close event runs and the window is destroyed.
/// </summary>
public class TweenGUIAnimation : TweenedWindow
{
	private Action<GameObject> _closeEvent;

	public void SetCloseEvent(Action<GameObject> closeEvent)
	{
		_closeEvent = closeEvent;
	}

	void Start()
	{
		PlayTweensForward();
	}

	protected override void CloseAfter(float seconds)
	{
		Invoke("Closed", seconds);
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
