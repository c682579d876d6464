/*
 * Queues the caller's form for "/buildings/" plus the building id through NetworkManager and
 * returns the queue's int; the reply goes to the base handler first, then to the optional
 * callback.
 */
using System.Collections;

internal class BuildingUpdateRequest : BaseRequest
{
	internal BuildingUpdateRequest(string buildingId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/buildings/" + buildingId;
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 50000);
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
