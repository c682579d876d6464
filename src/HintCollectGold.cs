/// <summary>
/// Points at a gold pickup in the player's stronghold once the main tutorials are done; tapping the gold pickup completes it.
/// </summary>
public class HintCollectGold : StrongholdHint
{
	public override TutorialsManager.Hint GetHintType()
	{
		return TutorialsManager.Hint.CollectGold;
	}
}
