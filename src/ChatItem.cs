using UnityEngine;

/// <summary>
/// One chat message as parsed from the server, plus the row object showing it and the sender's
/// rank once the gang roles are known.
/// </summary>
public class ChatItem
{
	public string id = string.Empty;
	public string date = string.Empty;
	public string sender = string.Empty;
	public string senderId = string.Empty;
	public string message = string.Empty;
	public string tribe = string.Empty;
	public string messageType = string.Empty;
	public bool systemMessage;
	public bool donationRequest;
	public string donationId = string.Empty;
	public string rank = string.Empty;
	public string rankString = string.Empty;
	public GameObject gameObject;
}
