using UnityEngine;

/**
 * Custom FSM state walking to the target; reaching attack range starts the attack
 */
[System.Serializable]
public class StateMove : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Move; }
    }

    /// <summary>
    /// Seconds between path refreshes, so a moving target is followed.
    /// </summary>
    public const float RepathInterval = 1f;
    private float sinceRepath;

    #region FSM functionality

    public override void Enter ()
    {
        sinceRepath = 0f;
        if (entity)
            entity.PlayWalk();
    }

    public override void Execute (float deltaTime)
    {
        if (!entity)
            return;

        if (!HasTarget())
        {
            entity.ChangeState(NoTargetState);
            return;
        }

        if (entity.IsInAttackRange())
        {
            entity.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        sinceRepath += deltaTime;
        if (entity.NearTarget() || sinceRepath >= RepathInterval)
        {
            entity.ChangeState(SquadMemberAI.States.FindPath);
        }
    }

    public override void Exit ()
    {
    }
    #endregion

    /// <summary>
    /// Whether the unit still has a target to move to.
    /// </summary>
    protected virtual bool HasTarget()
    {
        return entity.IsTargetValid();
    }

    /// <summary>
    /// The state the unit goes to once its target is gone.
    /// </summary>
    protected virtual SquadMemberAI.States NoTargetState
    {
        get { return SquadMemberAI.States.Idle; }
    }
}
