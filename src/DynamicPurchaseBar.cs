using UnityEngine;

/// <summary>
/// Resource bar at the top of the shop: the player's gold, rum and skulls, each with a "+" button
/// that opens the shop page selling it (gold and rum: currency, skulls: skulls).
/// </summary>
public class DynamicPurchaseBar : ResourceCountBar
{
	public BuildingMenu menu;
	public GameObject goldAddButton;
	public GameObject rumAddButton;
	public GameObject skullsAddButton;

	void Start()
	{
		if (goldAddButton)
		{
			UIEventListener.Get(goldAddButton).onClick += OnResourceAddClicked;
		}
		if (rumAddButton)
		{
			UIEventListener.Get(rumAddButton).onClick += OnResourceAddClicked;
		}
		if (skullsAddButton)
		{
			UIEventListener.Get(skullsAddButton).onClick += OnSkullsAddClicked;
		}
	}

	public void DisplayAllAddButtons(bool show)
	{
		DisplayResourceAddButtons(show);
		DisplayColdFusionAddButtons(show);
	}

	public void DisplayResourceAddButtons(bool show)
	{
		if (goldAddButton)
		{
			NGUITools.SetActive(goldAddButton, show);
		}
		if (rumAddButton)
		{
			NGUITools.SetActive(rumAddButton, show);
		}
	}

	public void DisplayColdFusionAddButtons(bool show)
	{
		if (skullsAddButton)
		{
			NGUITools.SetActive(skullsAddButton, show);
		}
	}

	private void OnResourceAddClicked(GameObject go)
	{
		if (menu)
		{
			menu.SelectCategory(eBuildingShopCategory.CURRENCY);
		}
	}

	private void OnSkullsAddClicked(GameObject go)
	{
		if (menu)
		{
			menu.SelectCategory(eBuildingShopCategory.SKULLS);
		}
	}
}
