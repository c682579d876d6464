using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// HUD button shown while buildings are being placed or moved: places them where they stand.
/// CanPress is turned off after a tap until the placement is settled (e.g. a not-enough dialog).
/// </summary>
public class PlaceBuilding : MonoBehaviour
{
	public bool CanPress = true;

	void OnClick()
	{
		if (!CanPress || BuildingManager.Instance == null || !BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		CanPress = false;
		// Placing removes a building from the moved list, so a copy is walked.
		List<Building> moved = new List<Building>(BuildingManager.Instance.MovedBuildings);
		for (int i = 0; i < moved.Count; i++)
		{
			if (moved[i] != null)
			{
				moved[i].PlaceBuilding(true, true);
			}
		}
		CanPress = true;
	}
}
