using UnityEngine;

/// <summary>
/// HUD button shown while a new building is being placed: gives the placement up and removes the
/// building.
/// </summary>
public class DestroyBuilding : MonoBehaviour
{
	public void OnClick()
	{
		if (BuildingManager.Instance == null || !BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
		Building building = BuildingManager.Instance.MovedBuildings[0];
		if (building != null && TutorialsManager.Instance.CanDestroyBuilding(building))
		{
			BuildingManager.Instance.DestroyBuilding(building);
		}
		BuildingManager.Instance.ShowPlacementGrid(false);
	}
}
