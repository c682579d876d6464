using UnityEngine;

/// <summary>
/// A bar drawn with GUIManager's training bar panel; a panel without its ConstructionBar is thrown
/// away and leaves the bar empty.
/// </summary>
public abstract class TrainingPanelBar : BaseBar
{
	protected TrainingPanelBar(Building building) : base(building)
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
