using UnityEngine;

/**
 * Custom FSM state of a defending unit fighting the intruder; without a valid target it goes back to waiting (the Idle ID)
 */
[System.Serializable]
public class DefensiveStateAttack : StateAttack
{
}
