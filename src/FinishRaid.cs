using UnityEngine;

/// <summary>
/// Retreat button of the battle HUD. With squads on the field it orders them back to the ships;
/// with none deployed the raid ends at once. Refused while a tutorial keeps the raid going.
/// </summary>
public class FinishRaid : MonoBehaviour
{
	public void OnClick()
	{
		if (RaidManager.Instance == null || SquadManager.Instance == null)
			return;

		if (TutorialsManager.Instance != null && !TutorialsManager.Instance.AllowRaidToEnd())
			return;

		if (SquadManager.Instance.RetreatOrderGiven)
			return;

		RaidManager.Instance.Retreated = true;
		if (SquadManager.Instance.GetSquadCount() > 0)
			SquadManager.Instance.Retreat();
		else
			RaidManager.Instance.InstantFinish();
	}
}
