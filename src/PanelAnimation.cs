using UnityEngine;

/// <summary>
/// Plays the open tweens of a panel (the UITweeners under it) forward, and backward to close it;
/// ResetUI puts them back at their start.
/// </summary>
public class PanelAnimation : MonoBehaviour
{
	public UITweener[] tweens;

	private UITweener[] GetTweens()
	{
		if (tweens == null || tweens.Length == 0)
		{
			tweens = GetComponentsInChildren<UITweener>(true);
		}
		return tweens;
	}

	public void PlayAnimations()
	{
		UITweener[] list = GetTweens();
		for (int i = 0; i < list.Length; i++)
		{
			if (list[i] != null)
			{
				list[i].ResetToBeginning();
				list[i].PlayForward();
			}
		}
	}

	public void PlayCloseAnimations()
	{
		UITweener[] list = GetTweens();
		for (int i = 0; i < list.Length; i++)
		{
			if (list[i] != null)
			{
				list[i].PlayReverse();
			}
		}
	}

	public void ResetUI()
	{
		UITweener[] list = GetTweens();
		for (int i = 0; i < list.Length; i++)
		{
			if (list[i] != null)
			{
				list[i].ResetToBeginning();
				list[i].enabled = false;
			}
		}
	}
}
