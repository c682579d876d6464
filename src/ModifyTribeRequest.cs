using System.Collections;

/// <summary>
/// Changes a gang: the "action" in "data" says what (join, leave, promote, demote, modify...).
/// </summary>
internal class ModifyTribeRequest : BaseRequest
{
	internal ModifyTribeRequest(string tribeId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/tribes/" + tribeId;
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
