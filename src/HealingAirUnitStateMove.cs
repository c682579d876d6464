using UnityEngine;

/**
 * Custom FSM state of a flying healer on its way to its target
 */
[System.Serializable]
public class HealingAirUnitStateMove : FSMState <SquadMemberAI, SquadMemberAI.States>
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
        HealingAirUnitAI healer = entity as HealingAirUnitAI;
        if (!healer)
            return;

        if (healer.GetTarget() == null)
        {
            healer.ChangeState(SquadMemberAI.States.FindPath);
            return;
        }

        if (healer.IsInAttackRange())
        {
            healer.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        // The weakest ally may change on the way, so the choice is renewed every second.
        sinceRetarget += deltaTime;
        if (healer.NearTarget() || sinceRetarget >= RetargetInterval)
            healer.ChangeState(SquadMemberAI.States.FindPath);
    }

    public override void Exit ()
    {
    }
    #endregion
}
