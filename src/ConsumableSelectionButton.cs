using UnityEngine;

/// <summary>
/// Category button on the left of the Mad Alchemist (offensive, defensive, gang consumables): a
/// tap shows its category; the selected one is highlighted.
/// </summary>
public class ConsumableSelectionButton : MonoBehaviour
{
	public UISprite DefaultImage;
	public UISprite DefaultIcon;
	public GameObject DefaultTab;
	public GameObject GangConsumableTab;
	public GameObject SelectedHighlight;

	public BuildingMadAlchemist ParentPanel;
	public PowerupCategory category;

	private bool _selected;

	public bool Selected
	{
		get { return _selected; }
		set
		{
			_selected = value;
			if (SelectedHighlight)
			{
				NGUITools.SetActive(SelectedHighlight, value);
			}
		}
	}

	void OnClick()
	{
		if (ParentPanel != null && !_selected)
		{
			ParentPanel.SelectCategory(category);
		}
	}
}
