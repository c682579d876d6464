/*
 * Attack state of the SquadMemberAI state machine: entering it stops walking and starts the
 * attack. Each update switches to Idle when the target is gone, or to FindPath when the target is
 * out of range, and leaving the state stops the attack.
 */
using UnityEngine;

/**
 * Custom FSM state attacking the target while it stays valid and in range
 */
[System.Serializable]
public class StateAttack : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Attack; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        if (!entity)
            return;

        entity.StopCurrentPath(true);
        entity.InitAttack();
    }

    public override void Execute (float deltaTime)
    {
        if (!entity)
            return;

        // Validity is checked before range, so a lost target leads to Idle even when it was also
        // out of range.
        if (!entity.IsTargetValid())
            entity.ChangeState(SquadMemberAI.States.Idle);
        else if (!entity.IsInAttackRange())
            entity.ChangeState(SquadMemberAI.States.FindPath);
    }

    public override void Exit ()
    {
        if (entity)
            entity.StopAttack();
    }
    #endregion
}
