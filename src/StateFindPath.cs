using UnityEngine;

/**
 * Custom FSM state choosing how to reach the target: attack when in range, else walk to the closest point of it
 */
[System.Serializable]
public class StateFindPath : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.FindPath; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        Plan();
    }

    public override void Execute (float deltaTime)
    {
        Plan();
    }

    public override void Exit ()
    {
    }
    #endregion

    /// <summary>
    /// Leaves the state as soon as it knows where to go; a refused path is tried again next update.
    /// </summary>
    protected virtual void Plan()
    {
        if (!entity || entity.GetCurrentState() != StateID)
            return;

        if (!entity.IsTargetValid())
        {
            entity.ChangeState(SquadMemberAI.States.Idle);
            return;
        }

        if (entity.IsInAttackRange())
        {
            entity.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        Squad squad = entity.GetSquad();
        Squad.TargetObjective target = squad != null ? squad.GetTarget() : null;
        if (target == null)
        {
            entity.ChangeState(SquadMemberAI.States.Idle);
            return;
        }

        Vector3 destination = target.GetClosestTargetPositionOnBounds(entity.cachedTransform.position);
        if (entity.SetDestination(destination))
            entity.ChangeState(SquadMemberAI.States.Move);
    }
}
