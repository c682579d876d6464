using System;
using UnityEngine;

/// <summary>
/// Button acting on a gang member through the parent panel; once the server has answered,
/// a failure is logged and RefreshCallback runs.
/// </summary>
public abstract class MemberActionButton : MonoBehaviour
{
	public BaseTribePanel ParentPanel;
	public string PlayerId;
	public string TribeId;

	// Called once the server has answered, so the panel shows the new ranks.
	internal Action RefreshCallback;

	/// <summary>
	/// The action's name in log lines, e.g. "promotion".
	/// </summary>
	protected abstract string ActionName { get; }

	/// <summary>
	/// Sends the action through ParentPanel with OnResponse as the reply handler.
	/// </summary>
	protected abstract void Send();

	protected void OnClick()
	{
		if (ParentPanel == null || string.IsNullOrEmpty(PlayerId) || string.IsNullOrEmpty(TribeId))
		{
			return;
		}
		Send();
	}

	protected void OnResponse(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2, false, false);
		if (json && json.HasField("error"))
		{
			Debug.LogWarning(name + ": " + ActionName + " of " + PlayerId + " failed: " + json["error"].str);
		}
		// The reply can come after the button was destroyed.
		if (this == null)
		{
			return;
		}
		if (RefreshCallback != null)
		{
			RefreshCallback();
		}
	}
}
