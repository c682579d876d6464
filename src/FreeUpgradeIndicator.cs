using UnityEngine;

/// <summary>
/// Marker above a building that has a free upgrade waiting: an arrow for an upgrade, a plus for a
/// leader to unlock. Tapping it opens the building's menu.
/// </summary>
public class FreeUpgradeIndicator : MonoBehaviour
{
	public GameObject arrow;
	public GameObject plus;

	public Building OwnerBuilding { get; set; }
	public bool ShowingPlus { get; private set; }

	public void ShowArrow()
	{
		ShowingPlus = false;
		if (arrow)
			NGUITools.SetActive(arrow, true);
		if (plus)
			NGUITools.SetActive(plus, false);
	}

	public void ShowPlus()
	{
		ShowingPlus = true;
		if (arrow)
			NGUITools.SetActive(arrow, false);
		if (plus)
			NGUITools.SetActive(plus, true);
	}

	void OnClick()
	{
		if (OwnerBuilding == null)
			return;

		// The same request a tap on the building makes, then the menu.
		OwnerBuilding.RequestBuildingWindow();
		OwnerBuilding.OpenRadialMenu();
	}
}
