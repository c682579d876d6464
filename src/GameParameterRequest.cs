/// <summary>
/// Returns one named game parameter. When caching is allowed and LocalGame holds a value, it
/// answers without the network and Execute returns -1; otherwise it queues "/misc/" plus the name.
/// The local answer is rebuilt as a JSON string, so for the name "x" OnResponse gets {"key":"x",
/// "value": ...} with the printed local value in place of the dots.
/// </summary>
internal class GameParameterRequest : BaseRequest
{
	private bool allowCached = true;

	private string parameterName = string.Empty;

	internal GameParameterRequest(string parameter, System.Action<string> onReady = null, bool _allowCached = true)
	{
		this.url = "/misc/" + parameter;
		this.form = null;
		this.blocker = false;
		this.parameterName = parameter;
		this.allowCached = _allowCached;
		this.OnReady = (System.Action<string>)System.Delegate.Combine(this.OnReady, onReady);
		this.DebugPrint();
	}

	internal override int Execute()
	{
		if (this.allowCached && LocalGame.HasGameParameter(this.parameterName))
		{
			this.ExecuteOffline();
			return -1;
		}
		return NetworkManager.Instance.NetworkQueue(this.url, this.form, new System.Action<string>(this.OnResponse), this.blocker, false, -1);
	}

	private void ExecuteOffline()
	{
		this.OnResponse("{\"key\":\"" + this.parameterName + "\", \"value\": " + LocalGame.GetGameParameterValue(this.parameterName).Print(false) + "}");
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
