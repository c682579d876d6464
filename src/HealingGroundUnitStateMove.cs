using UnityEngine;

/**
 * Custom FSM state of a walking healer on its way to its target
 */
[System.Serializable]
public class HealingGroundUnitStateMove : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Move; }
    }

    public const float RetargetInterval = 1f;
    private float sinceRetarget;

    #region FSM functionality

    public override void Enter ()
    {
        sinceRetarget = 0f;
        if (entity)
            entity.PlayWalk();
    }

    public override void Execute (float deltaTime)
    {
        HealingGroundUnitAI healer = entity as HealingGroundUnitAI;
        if (!healer)
            return;

        if (!healer.IsTargetValid())
        {
            healer.ChangeState(SquadMemberAI.States.FindPath);
            return;
        }

        if (healer.IsInAttackRange())
        {
            healer.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        sinceRetarget += deltaTime;
        if (healer.NearTarget() || sinceRetarget >= RetargetInterval)
            healer.ChangeState(SquadMemberAI.States.FindPath);
    }

    public override void Exit ()
    {
    }
    #endregion
}
