using System;
using UnityEngine;

/// <summary>
/// Promote button of a gang member: sends the promotion through the parent panel.
/// </summary>
public class PromoteMember : MonoBehaviour
{
	public BaseTribePanel ParentPanel;
	public string PlayerId;
	public string TribeId;
	// The rank the member gets.
	public BaseTribePanel.TribeRole nextRank;

	// Called once the server has answered, so the panel shows the new ranks.
	internal Action RefreshCallback;

	void OnClick()
	{
		if (ParentPanel == null || string.IsNullOrEmpty(PlayerId) || string.IsNullOrEmpty(TribeId))
		{
			return;
		}
		Debug.Log(name + ": promoting " + PlayerId + " to " + nextRank);
		ParentPanel.PromoteMember(PlayerId, TribeId, OnResponse);
	}

	void OnResponse(string data)
	{
		JALROTIA_JSONObject json = new JALROTIA_JSONObject(data, -2, false, false);
		if (json && json.HasField("error"))
		{
			Debug.LogWarning(name + ": promotion of " + PlayerId + " failed: " + json["error"].str);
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
