using System.Collections;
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
		StartCoroutine(Place());
	}

	private IEnumerator Place()
	{
		CanPress = false;
		// A new building is paid as it is placed: short of its price, the player is first offered to
		// make the gold or rum up with skulls.
		Building first = BuildingManager.Instance.MovedBuildings[0];
		if (first != null && !first.Placed)
		{
			int level = BuildingManager.IsCarpenter(first.buildingType) ? BuildingManager.Instance.GetCarpenterAmount() + 1 : 1;
			yield return StartCoroutine(BuildingManager.Instance.CheckEnoughResources(first.buildingType, level));
		}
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
