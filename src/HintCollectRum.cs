using UnityEngine;

/// <summary>
/// Points at a rum pickup in the player's stronghold once the main tutorials are done; tapping the rum pickup completes it.
/// </summary>
public class HintCollectRum : HintBase
{
	public override TutorialsManager.Hint GetHintType()
	{
		return TutorialsManager.Hint.CollectRum;
	}

	public override bool IsReadyToStart()
	{
		if (TutorialsManager.Instance == null)
			return false;

		if (!TutorialsManager.Instance.InPlayerStronghold() || TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			return false;

		return IsHintElementShown(GetHintType());
	}

	public override void Start()
	{
		base.Start();
		TutorialsManager.Instance.HighlightHint(GetHintType());
	}

	public override void OnHintClicked(TutorialsManager.Hint hint)
	{
		if (hint == GetHintType())
			isComplete = true;
	}

	public override void OnComplete()
	{
		if (TutorialsManager.Instance != null)
			TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
	}
}
