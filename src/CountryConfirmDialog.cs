using System;
using UnityEngine;

/// <summary>
/// Yes/no dialog for raising a country flag; shows the flag of the country being picked and runs
/// the pressed button's callback, then closes and clears GUIManager's open-dialog flag.
/// </summary>
public class CountryConfirmDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UILabel contentTextLabel;
	public UILabel okButtonLabel;
	public UILabel cancelButtonLabel;
	public UISprite flagSprite;

	public event Action<CountryConfirmDialog> OnOkClicked;
	public event Action<CountryConfirmDialog> OnCancelClicked;

	void Start()
	{
		if (flagSprite && CountryBuffPanel.selectedCountry != COUNTRY.NONE)
		{
			flagSprite.spriteName = CountryBuffPanel.GetFlagSprite(CountryBuffPanel.selectedCountry);
		}
	}

	public void SetMaxLines(int maxLines)
	{
		if (contentTextLabel)
		{
			contentTextLabel.maxLineCount = maxLines;
		}
	}

	public void SetTitleText(string text)
	{
		if (titleTextLabel)
		{
			titleTextLabel.text = text;
		}
	}

	public void SetContentText(string text)
	{
		if (contentTextLabel)
		{
			contentTextLabel.text = text;
		}
	}

	public void SetButtonTexts(string okText, string cancelText)
	{
		if (okButtonLabel)
		{
			okButtonLabel.text = okText;
		}
		if (cancelButtonLabel)
		{
			cancelButtonLabel.text = cancelText;
		}
	}

	public void OkClicked()
	{
		if (OnOkClicked != null)
		{
			OnOkClicked(this);
		}
		Close();
	}

	public void CancelClicked()
	{
		if (OnCancelClicked != null)
		{
			OnCancelClicked(this);
		}
		Close();
	}

	public void CloseClicked()
	{
		CancelClicked();
	}

	private void Close()
	{
		if (GUIManager.Instance)
		{
			GUIManager.Instance._OkDialogOpen = false;
		}
		Destroy(gameObject);
	}
}
