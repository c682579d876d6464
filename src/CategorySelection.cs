using UnityEngine;

/// <summary>
/// Category button of the build window (production, defense, ...), with a badge counting the
/// buildings that can still be built. A tap on an unlocked category shows it; a locked one tells
/// the level it needs.
/// </summary>
public class CategorySelection : MonoBehaviour
{
	public BuildBuildingWindow ParentPanel;
	public eBuildingShopCategory category = eBuildingShopCategory.NONE;
	public bool Unlocked = true;
	public int LevelReq;

	public GameObject indicator;
	public UILabel indicatorLabel;
	public GameObject selectedHighlight;

	private bool _selected;

	public bool Selected
	{
		get { return _selected; }
		set
		{
			_selected = value;
			if (selectedHighlight)
			{
				NGUITools.SetActive(selectedHighlight, value);
			}
		}
	}

	public void SetIndicatorAmount(int amount)
	{
		if (indicator)
		{
			NGUITools.SetActive(indicator, amount > 0);
		}
		if (indicatorLabel)
		{
			indicatorLabel.text = amount.ToString();
		}
	}

	void OnClick()
	{
		if (!Unlocked)
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("UI_RAIDCAMP_LVL_REQUIRED", "Text").Replace("{X}", LevelReq.ToString()), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}
		if (ParentPanel != null && !_selected)
		{
			ParentPanel.SelectCategory(category);
		}
	}
}
