using UnityEngine;

/// <summary>
/// Event sender debugger.
/// </summary>
public class EventSenderDebugger : EventSender{

	#region variables

	public string logToFile = "debug_log.txt";

	#endregion

	#region MentalEventSender implementation

    /// <summary>
    /// Send the specified event.
    /// </summary>
    public override void Send(EMEvent e) {
		// Null events are dropped without any log.
		if (e != null) {
			string log = "MentalEvent: (" + e.ToString() + ")";

			AddLine(log);
			Debug.LogWarning(log);
		}
	}

    /// <summary>
    /// IAP events are logged in the same format as normal events.
    /// </summary>
    public override void SendIAP(EMEvent e) {
        if (e != null) {
            string log = "MentalEvent: (" + e.ToString() + ")";

            AddLine(log);
            Debug.LogWarning(log);
        }
    }

    /// <summary>
    /// Sets the user.
    /// </summary>
    /// <param name="id">Identifier.</param>
    /// <param name="ageStr">Age string.</param>
    /// <param name="isFemaleStr">Is female string.</param>
    public override void SetUser(string id, string ageStr, string isFemaleStr) {
		// The strings are logged as given. Null values appear as empty text.
		Debug.LogWarning("MentalSetUser: " + id + ", " + ageStr + ", " + isFemaleStr);
	}
		
	#endregion

	#region private functions
	
	private void AddLine(string newLine) {
	}
	#endregion
}
