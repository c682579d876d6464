/*
 * Acts as a scene-persistent hub whose static delegates let sender components subscribe to game
 * events; EventSender, for example, attaches its handlers to these fields. The Instance getter
 * finds or creates the manager, and AddIAPEvent relays an event to the onSendToIAPEvent
 * subscribers unless forwarding is switched off.
 */
using UnityEngine;



/// <summary>
/// Event Manager
/// </summary>
public class EventManager : MonoBehaviour
{
    #region properties

    /// <summary>
    /// Plain storage for a session count; nothing in this class changes it, so callers own its
    /// value.
    /// </summary>
    public int SessionCount
    {
        get
        {
            return sessionCounter;
        }
        set
        {
            sessionCounter = value;
        }
    }
    private int sessionCounter = 0;
    #endregion

    /// <summary>
    /// When true, AddIAPEvent drops events instead of relaying them.
    /// </summary>
    public bool dontForwardEvents = false;

    #region Delegates
    public delegate void SendEvent(EMEvent e);
    public delegate void SendIAPEvent(EMEvent e);
    public delegate void SetUser(string userID, string ageStr, string isFemaleStr);
    public delegate void OnEvent();
    public delegate void RegisterAmountEvent(int amount);
    public delegate void RegisterCurrenciesEvent(int rum, int gold, int skulls, int pvpBattles);
    public delegate void FacebookLoginEvent(string fid);
    #endregion

    #region onEvents

    /// <summary>
    /// These fields are static, so subscriptions outlive any single manager and stay null until
    /// something subscribes.
    /// </summary>
    public static SendEvent        onSendEvent;
    public static SendEvent        onSendToAPIEvent;
    public static SendEvent        onSendToIAPEvent;
    public static SendEvent        onSendIAPEvent;
    public static SetUser          onSetUser;

    public static OnEvent          onSaveEvent;

    public static RegisterAmountEvent      onReachedLevel;
    public static RegisterCurrenciesEvent  onRegisterCurrencies;

    public static FacebookLoginEvent       onFacebookLogin;

    #endregion

    private static EventManager _instance;


    #region Singleton
    
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static EventManager Instance {
		get {
			// Resolution order: the cached instance, then the first EventManager found in loaded
			// scenes, then a copy of the Resources prefab named EventManager, and finally a bare
			// GameObject with the component added.
			if (_instance == null) {
                EventManager[] managers = FindObjectsOfType<EventManager>();
				if (managers != null && managers.Length > 0) {
                    _instance = managers[0];
                }
                else if(managers == null || managers.Length == 0) {
					// Instantiate a new EventManager
					GameObject prefabManager = Resources.Load ("EventManager") as GameObject;

					if (prefabManager == null) {
						GameObject goMngr = new GameObject ("EventManager");
						_instance = goMngr.AddComponent<EventManager> ();
					} else {
						GameObject goMngr = Instantiate (prefabManager) as GameObject;
						goMngr.name = "EventManager";
						// If the prefab has no EventManager component this yields null, and the
						// next access searches again.
						_instance = goMngr.GetComponent<EventManager> ();
					}
                }
			}
			return _instance;
		}
	}

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	void Awake() {
        // Keeps the manager alive across scene loads.
        DontDestroyOnLoad(gameObject);
	}
	

    #endregion


    public void AddIAPEvent(EMEvent newEvent) {
        // Invoking a delegate with no subscribers would throw, hence the null check.
        if (!dontForwardEvents && onSendToIAPEvent != null) {
            onSendToIAPEvent(newEvent);
        }
    }

}
