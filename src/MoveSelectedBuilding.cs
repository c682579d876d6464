using UnityEngine;

/// <summary>
/// Move button of the radial menu: closes the menu and picks the selected building up, to be
/// dragged to a new spot and placed there.
/// </summary>
public class MoveSelectedBuilding : MonoBehaviour
{
	void OnClick()
	{
		if (RadialMenu.current == null || RadialMenu.current.SelectedBuilding == null)
		{
			return;
		}
		Building building = RadialMenu.current.SelectedBuilding;
		GUIManager.Instance.CloseRadialMenu();
		building.StartMove();
	}
}
