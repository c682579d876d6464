using System;
using UnityEngine;

/// <summary>
/// A skulls dialog's two buttons: OnClicked runs once with WasApplyClicked or WasCloseClicked set,
/// then the dialog closes.
/// </summary>
public abstract class SkullsDialog<T> : MonoBehaviour where T : SkullsDialog<T>
{
	public event Action<T> OnClicked;

	public bool WasApplyClicked { get; private set; }
	public bool WasCloseClicked { get; private set; }

	private bool _closed;

	public void ApplyClicked()
	{
		WasApplyClicked = true;
		Finish();
	}

	public void CloseClicked()
	{
		WasCloseClicked = true;
		Finish();
	}

	private void Finish()
	{
		if (_closed)
		{
			return;
		}
		_closed = true;
		if (OnClicked != null)
		{
			OnClicked((T) this);
		}
		if (this != null)
		{
			Destroy(gameObject);
		}
	}
}
