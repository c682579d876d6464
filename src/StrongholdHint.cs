/// <summary>
/// A hint that points at its element in the player's stronghold once the main tutorials are done;
/// tapping that element completes it. Subclasses name the hint.
/// </summary>
public abstract class StrongholdHint : HintBase
{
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
