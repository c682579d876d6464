using UnityEngine;

/// <summary>
/// Info button of the radial menu: opens the selected building's panel on the given tab (-1 for
/// its default), unless the button is disabled (e.g. while the building is being built).
/// </summary>
public class OpenBuildingInfo : MonoBehaviour
{
	public int tab = -1;

	private bool _enabled = true;

	public void EnableInfoButton(bool enable)
	{
		_enabled = enable;
	}

	void OnClick()
	{
		if (!_enabled || RadialMenu.current == null)
		{
			return;
		}
		Building building = RadialMenu.current.SelectedBuilding;
		if (building != null)
		{
			building.OpenBuildingPanel(tab);
		}
	}
}
