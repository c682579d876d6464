using UnityEngine;

/**
 * Custom FSM state of a defending unit standing guard until a hostile comes within its targeting range
 */
[System.Serializable]
public class DefensiveStateWaitForTarget : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Idle; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        if (entity)
            entity.Idle();
    }

    public override void Execute (float deltaTime)
    {
        if (!entity)
            return;

        if (entity.IsTargetValid())
        {
            entity.ChangeState(SquadMemberAI.States.FindPath);
            return;
        }

        GameObject target = entity.GetPotentialTarget();
        if (target == null)
            return;

        float range = entity.TargetingRange;
        if (ToolKit.SqrDistance2D(entity.cachedTransform.position, target.transform.position) > range * range)
            return;

        // Setting the squad's target moves every member to FindPath.
        Squad squad = entity.GetSquad();
        if (squad != null)
            squad.SetOverrideTarget(target);
    }

    public override void Exit ()
    {
    }
    #endregion
}
