using System;
using UnityEngine;

/// <summary>
/// Tells the player how many skulls are missing and offers the skull shop. OnClicked runs once
/// with WasApplyClicked set when the player chose to buy, then the dialog closes.
/// </summary>
public class BuySkullsDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel skullsLabel;

	public event Action<BuySkullsDialog> OnClicked;

	public bool WasApplyClicked { get; private set; }

	private int _skullsNeeded;
	private bool _closed;

	public int SkullsNeeded
	{
		get { return _skullsNeeded; }
		set
		{
			_skullsNeeded = Mathf.Max(0, value);
			if (skullsLabel)
			{
				skullsLabel.text = NumberFormat.ToThousandFormat(_skullsNeeded);
			}
			if (textLabel)
			{
				textLabel.text = Language.Get("NOT_ENOUGH_SKULLS_MESSAGE", "Store").Replace("{X}", _skullsNeeded.ToString());
			}
		}
	}

	void Start()
	{
		if (titleTextLabel)
		{
			titleTextLabel.text = Language.Get("NOT_ENOUGH_SKULLS", "Store");
		}
	}

	public void ApplyClicked()
	{
		WasApplyClicked = true;
		Finish();
	}

	public void CloseClicked()
	{
		WasApplyClicked = false;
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
			OnClicked(this);
		}
		if (this != null)
		{
			Destroy(gameObject);
		}
	}
}
