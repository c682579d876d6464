using UnityEngine;

/**
 * Custom FSM state walking back to the extraction point; arriving there idles the unit, which marks it ready for extraction
 */
[System.Serializable]
public class StateRetreat : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Retreat; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        if (!entity)
            return;

        entity.StopAttack();
        entity.SetDestination(entity.extractionPos);
        entity.PlayWalk();
    }

    public override void Execute (float deltaTime)
    {
        if (!entity)
            return;

        if (entity.NearTarget(entity.extractionPos, 1f))
            entity.ChangeState(SquadMemberAI.States.Idle);
    }

    public override void Exit ()
    {
    }
    #endregion
}
