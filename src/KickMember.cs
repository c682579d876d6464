using System;
using UnityEngine;

/// <summary>
/// Kick button of a gang member: removes the player from the gang through the parent panel.
/// </summary>
public class KickMember : MonoBehaviour
{
	public BaseTribePanel ParentPanel;
	public string PlayerId;
	public string TribeId;

	// Called once the server has answered, so the panel shows the new ranks.
	internal Action RefreshCallback;

	void OnClick()
	{
		if (ParentPanel == null || string.IsNullOrEmpty(PlayerId) || string.IsNullOrEmpty(TribeId))
		{
			return;
		}
		ParentPanel.KickMember(PlayerId, TribeId, OnResponse);
	}

	void OnResponse(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2, false, false);
		if (json && json.HasField("error"))
		{
			Debug.LogWarning(name + ": kick of " + PlayerId + " failed: " + json["error"].str);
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
