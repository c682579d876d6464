using UnityEngine;

/// <summary>
/// Destroy button of the radial menu (defensive buildings): closes the menu and takes the selected
/// building down, refunding half its price.
/// </summary>
public class DestroySelectedBuilding : MonoBehaviour
{
	void OnClick()
	{
		if (RadialMenu.current == null || RadialMenu.current.SelectedBuilding == null)
		{
			return;
		}
		Building building = RadialMenu.current.SelectedBuilding;
		GUIManager.Instance.CloseRadialMenu();
		BuildingManager.Instance.DestroyBuilding(building, true);
	}
}
