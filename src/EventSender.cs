using UnityEngine;

/// <summary>
/// Event sender.
/// </summary>
public class EventSender : MonoBehaviour, IEventSender {

    #region variables

	/// <summary>
	/// Holds the most recently awakened sender, since each Awake overwrites it.
	/// </summary>
	public static EventSender instance = null;

	#endregion

	#region Callback Handling

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	public virtual void Awake() {
		instance = this;
        // Handlers are added in Awake and removed in OnDestroy. Calling Subscribe again without
        // Unsubscribe adds every handler twice, so each event is handled twice.
        Subscribe();
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	public virtual void OnDestroy() {
        Unsubscribe();
	}

    public void Subscribe() {
        EventManager.onSendEvent += Send;
        EventManager.onSendToAPIEvent += SendToAPI;
        EventManager.onSendToIAPEvent += SendToIAP;
        EventManager.onSendIAPEvent += SendIAP;
        EventManager.onSetUser += SetUser;
        EventManager.onFacebookLogin += FBLogin;
    }

    public void Unsubscribe() {
        EventManager.onSendEvent -= Send;
        EventManager.onSendToAPIEvent -= SendToAPI;
        EventManager.onSendToIAPEvent -= SendToIAP;
        EventManager.onSendIAPEvent -= SendIAP;
        EventManager.onSetUser -= SetUser;
        EventManager.onFacebookLogin -= FBLogin;
    }

    /// <summary>
    /// GetType() gives the runtime subclass, so the event's list is checked against, for example,
    /// EventSenderDebugger rather than EventSender.
    /// </summary>
    public void SendToAPI(EMEvent e) {
        if (e.IsWhiteListedFor(GetType())) {
            Send(e);
        }
    }

    public void SendToIAP(EMEvent e) {
        if (e.IsWhiteListedFor(GetType())) {
            SendIAP(e);
        }
    }

    #endregion

    #region Implementation of IEventSender

    /// <summary>
    /// The base implementations do nothing. Subclasses override the ones they handle.
    /// </summary>
    public virtual void Send(EMEvent e) {
	}

    public virtual void SendIAP(EMEvent e) {
    }

    /// <summary>
    /// Sets the user.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="ageStr">Age string.</param>
    /// <param name="isFemaleStr">Is female string.</param>
    public virtual void SetUser(string id, string ageStr, string isFemaleStr) {
    }

    /// <summary>
    /// FBs the login.
    /// </summary>
    /// <param name="fid">Fid.</param>
    public virtual void FBLogin(string fid) {
    }

    #endregion
}
