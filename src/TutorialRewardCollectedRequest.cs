using System.Collections;

/// <summary>
/// Records a collected tutorial progress reward; the form carries its step number in "step".
/// </summary>
internal class TutorialRewardCollectedRequest : BaseRequest
{
	internal TutorialRewardCollectedRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/tutorialreward/" + playerId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("step");
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 0);
	}

	protected override void OnResponse(string data)
	{
		base.OnResponse(data);
		if (this.OnReady != null)
		{
			this.OnReady(data);
		}
	}
}
