/*
 * On click, opens the missions panel for a mansion, or else the building's own panel. It does
 * nothing without a building or GUI manager.
 */
using UnityEngine;

public class MissionIndicator : MonoBehaviour
{
	public Building Building;

	private void OnClick()
	{
		if (this.Building == null || GUIManager.Instance == null)
		{
			return;
		}
		if (BuildingManager.IsMansion(this.Building.buildingType))
		{
			GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.MISSIONS_PANEL, true);
			return;
		}
		this.Building.OpenBuildingPanel(-1);
	}
}
