using UnityEngine;

/**
 * Custom FSM state of an air unit hovering in place until its squad gets new orders; unlike a
 * walking unit it has no obstacle avoidance to reset on leaving
 */
[System.Serializable]
public class AirUnitStateWaitForOrders : StateWaitForOrders
{
    public override void Exit ()
    {
    }
}
