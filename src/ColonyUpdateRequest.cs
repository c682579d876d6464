/*
 * Sends the caller's form, with the colony id added as "colonyId", to "/colonies/" plus that id,
 * and relays the reply to the base handler and then the optional callback.
 */
using System.Collections;

internal class ColonyUpdateRequest : BaseRequest
{
	internal ColonyUpdateRequest(string colonyId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		this.url = "/colonies/" + colonyId;
		this.form = form;
		// Throws if form is null or already has "colonyId"; the caller's table is modified.
		this.form.Add("colonyId", colonyId);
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
