using UnityEngine;

/// <summary>
/// Finish-now button of the radial menu: pays the skulls for the time the building's upgrade has
/// left, or offers the missing skulls; a finished upgrade closes the menu.
/// </summary>
public class FinishConstruction : SkullFinishButton
{
	void OnClick()
	{
		if (FinishWithSkulls())
		{
			GUIManager.Instance.CloseRadialMenu();
		}
	}
}
