using UnityEngine;

/// <summary>
/// Points at an element to drag in the player's stronghold once the main tutorials are done; touching it completes it.
/// </summary>
public class HintDragMe : HintBase
{
	public override TutorialsManager.Hint GetHintType()
	{
		return TutorialsManager.Hint.DragMe;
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
