using System;
using UnityEngine;

/// <summary>
/// Message dialog with an OK button (and a cancel button for TWO_BUTTON); the pressed button's
/// callback runs, then the dialog closes and clears GUIManager's open-dialog flag.
/// </summary>
public class OkDialog : GUIDialog
{
	public UILabel titleTextLabel;
	public UILabel textLabel;
	public UILabel buttonLabel;

	public event Action<OkDialog> OnOkClicked;
	public event Action<OkDialog> OnCloseClicked;

	private PanelContainer.ContainerID _panelToOpen = PanelContainer.ContainerID.NONE;

	/// <summary>
	/// OK then opens this window (e.g. the shop when no ad is available).
	/// </summary>
	public void SetPanelToOpen(PanelContainer.ContainerID panel)
	{
		_panelToOpen = panel;
	}

	public void SetMaxLines(int maxLines)
	{
		if (textLabel)
		{
			textLabel.maxLineCount = maxLines;
		}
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

	public void SetButtonText(string text)
	{
		if (buttonLabel)
		{
			buttonLabel.text = text;
		}
	}

	public void OkClicked()
	{
		if (OnOkClicked != null)
		{
			OnOkClicked(this);
		}
		Close();
		if (_panelToOpen != PanelContainer.ContainerID.NONE && GUIManager.Instance)
		{
			GUIManager.Instance.ShowInGamePanel(_panelToOpen);
		}
	}

	public void CloseClicked()
	{
		if (OnCloseClicked != null)
		{
			OnCloseClicked(this);
		}
		Close();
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
