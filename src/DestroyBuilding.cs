using UnityEngine;

/// <summary>
/// HUD button shown while a building is being placed: gives a new building up and removes it; a
/// placed building being moved goes back where it stood.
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
		if (building != null && building.Placed)
		{
			BuildingManager.Instance.CancelMovement();
		}
		else if (building != null && TutorialsManager.Instance.CanDestroyBuilding(building))
		{
			BuildingManager.Instance.DestroyBuilding(building, false);
		}
		BuildingManager.Instance.ShowPlacementGrid(false);
	}
}
