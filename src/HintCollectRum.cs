/// <summary>
/// Points at a rum pickup in the player's stronghold once the main tutorials are done; tapping the rum pickup completes it.
/// </summary>
public class HintCollectRum : StrongholdHint
{
	public override TutorialsManager.Hint GetHintType()
	{
		return TutorialsManager.Hint.CollectRum;
	}
}
