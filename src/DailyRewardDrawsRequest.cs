/*
 * Posts a JSON object holding the player id, under the form key "data", to "/login/" plus that id,
 * and relays the reply to the base handler and then the callback.
 */
using System.Collections;

internal class DailyRewardDrawsRequest : BaseRequest
{
	internal DailyRewardDrawsRequest(string playerId, System.Action<string> onReady = null)
	{
		this.url = "/login/" + playerId;
		JALROTIA_JSONObject jalroTia_JSONObject = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
		jalroTia_JSONObject.AddField("playerid", playerId);
		// AddChecksum below runs only after this table exists, and it names this table's "data"
		// key.
		this.form = new Hashtable
		{
			{
				"data",
				jalroTia_JSONObject.Print(false)
			}
		};
		this.blocker = false;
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
