using UnityEngine;

/// <summary>
/// Tells the player how many skulls are missing and offers the skull shop; applying opens it.
/// </summary>
public class BuySkullsDialog : SkullsDialog<BuySkullsDialog>
{
	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel skullsLabel;

	private int _skullsNeeded;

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
}
