using UnityEngine;

/// <summary>
/// Confirmation for unlocking (or regrowing) a blocked area: its title, the button picture and the
/// price in skulls or gold. Yes lets the blocker pay and change; No and Close give up.
/// </summary>
public class YesNoDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UISprite buttonSprite;
	public UILabel priceLabel;
	public UISprite currencyIcon;

	public GridBlocker Blocker;

	public void SetTitleText(string text)
	{
		if (titleTextLabel)
		{
			titleTextLabel.text = text;
		}
	}

	public void SetButtonSprite(string spriteName)
	{
		if (buttonSprite)
		{
			buttonSprite.spriteName = spriteName;
		}
	}

	public void SetPrice(int price)
	{
		if (priceLabel)
		{
			priceLabel.text = NumberFormat.ToThousandFormat(price);
		}
	}

	public void SetCurrency(bool skulls)
	{
		if (currencyIcon)
		{
			currencyIcon.spriteName = skulls ? "Skulls_128px" : "Gold_128px";
		}
	}

	public void YesClicked()
	{
		if (Blocker != null)
		{
			Blocker.YesClicked();
		}
	}

	public void NoClicked()
	{
		Close();
		if (GUIManager.Instance)
		{
			GUIManager.Instance.HideCurrentInGamePanel();
		}
	}

	/// <summary>
	/// The area stops being highlighted.
	/// </summary>
	public void Close()
	{
		if (Blocker != null)
		{
			Blocker.Highlight(false);
			Blocker = null;
		}
	}
}
