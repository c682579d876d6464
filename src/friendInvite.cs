/// <summary>
/// A friend request from the "requests" list of the friend poll, sent or received.
/// </summary>
public class friendInvite
{
	public string messageID = string.Empty;
	public string message = string.Empty;
	public string fromID = string.Empty;
	public string toID = string.Empty;
	public string fromName = string.Empty;
	public string tribeId = string.Empty;
}
