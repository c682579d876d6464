/// <summary>
/// Receiver of analytics events raised through the EventManager.
/// </summary>
public interface IEventSender
{
	void Send(EMEvent e);
	void SendIAP(EMEvent e);
	void SetUser(string id, string ageStr, string isFemaleStr);
	void FBLogin(string fid);
}
