using UnityEngine;

/**
 * Custom FSM state of a defending unit walking to the intruder; without a valid target it goes back to waiting (the Idle ID)
 */
[System.Serializable]
public class DefensiveStateMove : StateMove
{
}
