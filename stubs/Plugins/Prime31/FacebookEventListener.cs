// Stand-in for Prime31's FacebookEventListener: a test-build component that logs every Facebook plugin event.
using Prime31;
using UnityEngine;

public class FacebookEventListener : MonoBehaviour
{
	/// <summary>
	/// Only these four events are hooked; Prime31's listener also logs the plugin's other Facebook
	/// events.
	/// </summary>
	void OnEnable()
	{
		FacebookManager.sessionOpenedEvent += sessionOpenedEvent;
		FacebookManager.loginFailedEvent += loginFailedEvent;
		FacebookManager.shareDialogSucceededEvent += shareDialogSucceededEvent;
		FacebookManager.shareDialogFailedEvent += shareDialogFailedEvent;
	}

	void OnDisable()
	{
		FacebookManager.sessionOpenedEvent -= sessionOpenedEvent;
		FacebookManager.loginFailedEvent -= loginFailedEvent;
		FacebookManager.shareDialogSucceededEvent -= shareDialogSucceededEvent;
		FacebookManager.shareDialogFailedEvent -= shareDialogFailedEvent;
	}

	void sessionOpenedEvent() { Debug.Log("Successfully logged in to Facebook"); }
	void loginFailedEvent(P31Error error) { Debug.Log("Facebook login failed: " + error); }
	void shareDialogSucceededEvent(string postId) { Debug.Log("shareDialogSucceededEvent: " + postId); }
	void shareDialogFailedEvent(P31Error error) { Debug.Log("shareDialogFailedEvent: " + error); }
}
