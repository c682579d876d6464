/*
 * FSM state for a squad member waiting for orders: entering stops its current path and switches it
 * to idle unless it is cheering, and leaving resets its obstacle avoidance.
 */
using UnityEngine;

/**
 * Custom FSM state representing squad member in Wait for orders state
 */
[System.Serializable]
public class StateWaitForOrders : FSMState <SquadMemberAI, SquadMemberAI.States> 
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.WaitForOrders; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        if (!entity)
        {
            return;
        }

        // A cheer already playing keeps running instead of being replaced by idle.
        if (!entity.IsCheering())
            entity.PlayIdle();

        entity.StopCurrentPath(true);
    }
	

    public override void Execute (float deltaTime)
    {
    }
	

    public override void Exit ()
    {
        if (entity)
        {
            entity.ResetObstacleAvoidance();
        }
    }
    #endregion
}
