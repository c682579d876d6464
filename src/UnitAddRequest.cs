using System.Collections;

/// <summary>
/// Adds hired units to the player's army ({type, count} in "data"); the reply confirms the
/// type and count added, or holds "error".
/// </summary>
internal class UnitAddRequest : BaseRequest
{
	internal UnitAddRequest(Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/units/" + GameManager.Instance.PlayerId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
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
