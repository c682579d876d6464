using System;
using UnityEngine;

/// <summary>
/// Dialog with a title, a message and OK/Cancel buttons; the pressed button's callback runs with
/// the dialog, then the dialog closes and clears GUIManager's open-dialog flag. T is the dialog class
/// the callbacks receive.
/// </summary>
public abstract class TwoButtonDialog<T> : MonoBehaviour where T : TwoButtonDialog<T>
{
	public UILabel titleTextLabel;
	public UILabel contentTextLabel;
	public UILabel okButtonLabel;
	public UILabel cancelButtonLabel;

	public event Action<T> OnOkClicked;
	public event Action<T> OnCancelClicked;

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
			OnOkClicked((T)this);
		}
		Close();
	}

	public void CancelClicked()
	{
		if (OnCancelClicked != null)
		{
			OnCancelClicked((T)this);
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
