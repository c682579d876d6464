using System.Collections;

/// <summary>
/// Asks the server for a new player; the reply carries the new id in "playerid".
/// </summary>
internal class PlayerCreateRequest : BaseRequest
{
	internal PlayerCreateRequest(System.Action<string> onReady = null, bool blocker = false)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		json.AddField("version", NetworkManager.GetClientVersion());
		this.url = "/players";
		this.form = new Hashtable
		{
			{ "data", json.Print(false) }
		};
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
