using UnityEngine;

/// <summary>
/// Loads the shared config dataset, an object of keys (xplevels, store, buildings, unitstats...).
/// Each manager subscribes to OnDataLoaded, then reads its own key through GetDatasetValue.
/// </summary>
internal class LoadConfigDataRequest : BaseRequest
{
	// Set from the app parameter "use_s3": the dataset then comes from the bucket, not the game server.
	internal static bool useS3 = false;

	internal static bool dataLoaded = false;

	internal static System.Action OnDataLoaded;

	private static JALROTIA_JSONObject dataset;

	private int priority;

	internal LoadConfigDataRequest(string url = "/dataset", bool blocker = false, int priority = 0)
	{
		this.url = url;
		this.form = null;
		this.blocker = blocker;
		this.priority = priority;
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (useS3)
		{
			return NetworkManager.Instance.NetworkQueue(NetworkManager.BUCKET_URL + this.url, null, new System.Action<string>(this.OnResponse), this.blocker, true, this.priority);
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, this.priority);
	}

	protected override void OnResponse(string data)
	{
		base.OnResponse(data);
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2, false, false);
		if (!json || json.type != JALROTIA_JSONObject.Type.OBJECT)
		{
			Debug.LogError("LoadConfigDataRequest: " + this.url + " did not return an object of keys");
			return;
		}
		dataset = json;
		dataLoaded = true;
		if (OnDataLoaded != null)
		{
			OnDataLoaded();
		}
	}

	/// <summary>
	/// Hands the JSON text of one dataset key to the callback. A key the dataset lacks is logged
	/// and the callback is not called.
	/// </summary>
	internal static void GetDatasetValue(string key, System.Action<string> onValue)
	{
		if (dataset == null || !dataset.HasField(key))
		{
			Debug.LogError("LoadConfigDataRequest: dataset has no key '" + key + "'");
			return;
		}
		if (onValue != null)
		{
			onValue(dataset[key].Print(false));
		}
	}
}
