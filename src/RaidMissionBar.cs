using UnityEngine;

/// <summary>
/// Bar over the raid camp while a raid mission runs; Building feeds it the share done and the
/// time left.
/// </summary>
public class RaidMissionBar : BaseBar
{
	public RaidMissionBar(Building building) : base(building)
	{
		if (GUIManager.Instance == null)
		{
			return;
		}
		bar = GUIManager.Instance.AddTrainingBar();
		if (bar == null || bar.gameObject == null)
		{
			return;
		}
		barScript = bar.gameObject.GetComponent<ConstructionBar>();
		if (barScript == null)
		{
			UnityEngine.Object.Destroy(bar.gameObject);
			bar = null;
			return;
		}
		barScript.Reset();
	}
}
