using System;
using UnityEngine;

/// <summary>
/// Question dialog with OK and Cancel; the pressed button's callback runs, then the dialog closes
/// and clears GUIManager's open-dialog flag.
/// </summary>
public class OkCancelDialog : MonoBehaviour
{
	public UILabel titleTextLabel;
	public UILabel contentTextLabel;
	public UILabel okButtonLabel;
	public UILabel cancelButtonLabel;

	public event Action<OkCancelDialog> OnOkClicked;
	public event Action<OkCancelDialog> OnCancelClicked;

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

	/// <summary>
	/// The close cross and the back key count as cancel.
	/// </summary>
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
