using System.Collections;

/// <summary>
/// Marks a tutorial or hint done; the form carries its name in "tutorial".
/// </summary>
internal class TutorialCompletedRequest : BaseRequest
{
	internal TutorialCompletedRequest(string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/tutorialprogress/" + playerId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("tutorial");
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
