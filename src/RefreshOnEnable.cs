using UnityEngine;

/// <summary>
/// Part of a gang panel (info, creation) that has its panel fill it again each time it is shown.
/// </summary>
public class RefreshOnEnable : MonoBehaviour
{
	public BaseTribePanel ParentPanel;

	void OnEnable()
	{
		if (ParentPanel != null)
		{
			ParentPanel.RefreshPanel(gameObject);
		}
	}
}
