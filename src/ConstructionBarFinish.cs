using UnityEngine;

/// <summary>
/// Finish button on a building's progress bar: pays the skulls for the time left of the upgrade,
/// or opens the buy dialog for the skulls missing.
/// </summary>
public class ConstructionBarFinish : SkullFinishButton
{
	void OnClick()
	{
		FinishWithSkulls();
	}
}
