using System.Collections;

/// <summary>
/// Stores a new building. The form carries the owner's id in "id" and the building JSON in
/// "data"; the callback gets the reply together with the building it was sent for.
/// </summary>
internal class BuildingAddRequest : BaseRequest
{
	private BuildingData building;

	private System.Action<string, BuildingData> callback;

	internal BuildingAddRequest(BuildingData building, Hashtable form, System.Action<string, BuildingData> onReady = null, bool blocker = false)
	{
		this.building = building;
		this.url = "/buildings";
		this.form = form;
		this.blocker = blocker;
		this.AddChecksum("data");
		if (onReady != null)
		{
			this.callback = (System.Action<string, BuildingData>)System.Delegate.Combine(this.callback, onReady);
		}
		this.DebugPrint();
	}

	internal override int Execute()
	{
		// Same priority as the removal, so an add and a later removal keep their order.
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, 1000);
	}

	protected override void OnResponse(string data)
	{
		base.OnResponse(data);
		if (this.callback != null)
		{
			this.callback(data, this.building);
		}
	}
}
