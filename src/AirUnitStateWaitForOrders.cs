using UnityEngine;

/**
 * Custom FSM state of an air unit hovering in place until its squad gets new orders
 */
[System.Serializable]
public class AirUnitStateWaitForOrders : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.WaitForOrders; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        if (!entity)
            return;

        if (!entity.IsCheering())
            entity.PlayIdle();

        entity.StopCurrentPath(true);
    }

    public override void Execute (float deltaTime)
    {
    }

    public override void Exit ()
    {
    }
    #endregion
}
