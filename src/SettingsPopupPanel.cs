using UnityEngine;

/// <summary>
/// Sub-panel of the settings window (graphics, language, credits, linking): OpenPanel shows it over
/// the settings, its close button hides it again.
/// </summary>
public class SettingsPopupPanel : MonoBehaviour
{
	public GameObject closeButton;

	protected virtual void Start()
	{
		if (closeButton)
		{
			UIEventListener.Get(closeButton).onClick += OnCloseClicked;
		}
	}

	public virtual void OpenPanel()
	{
		NGUITools.SetActive(gameObject, true);
	}

	public virtual void ClosePanel()
	{
		NGUITools.SetActive(gameObject, false);
	}

	private void OnCloseClicked(GameObject go)
	{
		ClosePanel();
	}
}
