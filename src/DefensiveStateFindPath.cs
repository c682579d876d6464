using UnityEngine;

/**
 * Custom FSM state of a defending unit finding the way to the intruder it was set on; without a valid target it goes back to waiting (the Idle ID)
 */
[System.Serializable]
public class DefensiveStateFindPath : StateFindPath
{
}
