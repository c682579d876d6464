/// <summary>
/// Points at an element to drag in the player's stronghold once the main tutorials are done; touching it completes it.
/// </summary>
public class HintDragMe : StrongholdHint
{
	public override TutorialsManager.Hint GetHintType()
	{
		return TutorialsManager.Hint.DragMe;
	}
}
