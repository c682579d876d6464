using UnityEngine;

/// <summary>
/// Demote button of a gang member: sends the demotion through the parent panel.
/// </summary>
public class DemoteMember : MemberActionButton
{
	// Name of the rank the member gets.
	public string nextRank;

	protected override string ActionName
	{
		get { return "demotion"; }
	}

	protected override void Send()
	{
		Debug.Log(name + ": demoting " + PlayerId + " to " + nextRank);
		ParentPanel.DemoteMember(PlayerId, TribeId, OnResponse);
	}
}
