using UnityEngine;

/// <summary>
/// Promote button of a gang member: sends the promotion through the parent panel.
/// </summary>
public class PromoteMember : MemberActionButton
{
	// The rank the member gets.
	public BaseTribePanel.TribeRole nextRank;

	protected override string ActionName
	{
		get { return "promotion"; }
	}

	protected override void Send()
	{
		Debug.Log(name + ": promoting " + PlayerId + " to " + nextRank);
		ParentPanel.PromoteMember(PlayerId, TribeId, OnResponse);
	}
}
