using UnityEngine;

/// <summary>
/// Offers to pay skulls for missing gold, rum or remaining time. Init works out the skull price.
/// </summary>
public class UseSkullsDialog : SkullsDialog<UseSkullsDialog>
{
	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel instructionLabel;
	public UILabel buttonLabel;
	public UILabel goldLabel;
	public UILabel rumLabel;
	public GameObject goldObject;
	public GameObject rumObject;

	public int GoldNeeded { get; private set; }
	public int RumNeeded { get; private set; }
	public int SkullsNeeded { get; private set; }

	/// <summary>
	/// The price is the skulls for the gold, plus the skulls for the rum, plus the skulls for the
	/// remaining minutes.
	/// </summary>
	public void Init(int goldNeeded, int rumNeeded, double minutesLeft = 0)
	{
		GoldNeeded = Mathf.Max(0, goldNeeded);
		RumNeeded = Mathf.Max(0, rumNeeded);

		int skulls = 0;
		if (NetworkManager.Instance)
		{
			skulls += NetworkManager.Instance.GoldToSkulls(GoldNeeded);
			skulls += NetworkManager.Instance.RumToSkulls(RumNeeded);
			if (minutesLeft > 0)
			{
				skulls += NetworkManager.Instance.TimeToSkulls(minutesLeft, false);
			}
		}
		SkullsNeeded = skulls;

		if (goldLabel)
		{
			goldLabel.text = NumberFormat.ToThousandFormat(GoldNeeded);
		}
		if (rumLabel)
		{
			rumLabel.text = NumberFormat.ToThousandFormat(RumNeeded);
		}
		if (goldObject)
		{
			NGUITools.SetActive(goldObject, GoldNeeded > 0);
		}
		if (rumObject)
		{
			NGUITools.SetActive(rumObject, RumNeeded > 0);
		}
		SetButtonText(SkullsNeeded.ToString());
	}

	public void SetTitleText(string text)
	{
		if (titleTextLabel)
		{
			titleTextLabel.text = text;
		}
	}

	public void SetText(string text)
	{
		if (textLabel)
		{
			textLabel.text = text;
		}
	}

	public void SetInstruction(string text)
	{
		if (instructionLabel)
		{
			instructionLabel.text = text;
		}
	}

	public void SetButtonText(string text)
	{
		if (buttonLabel)
		{
			buttonLabel.text = text;
		}
	}
}
