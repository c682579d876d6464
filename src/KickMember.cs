/// <summary>
/// Kick button of a gang member: removes the player from the gang through the parent panel.
/// </summary>
public class KickMember : MemberActionButton
{
	protected override string ActionName
	{
		get { return "kick"; }
	}

	protected override void Send()
	{
		ParentPanel.KickMember(PlayerId, TribeId, OnResponse);
	}
}
