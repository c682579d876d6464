using System.Collections;

/// <summary>
/// Saves one grid area of the player's island as unlocked, or locked again ({version, grid} in
/// "data").
/// </summary>
internal class BlockerSaveRequest : BaseRequest
{
	internal BlockerSaveRequest(bool unlock, string playerId, Hashtable form, System.Action<string> onReady = null, bool blocker = false)
	{
		// Unlocking adds the grid to the list /grids/ loads; locking takes it out.
		this.url = (unlock ? "/grids/" : "/removegrid/") + playerId;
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
