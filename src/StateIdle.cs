using UnityEngine;

/**
 * Custom FSM state of a squad member waiting without a target; a valid squad target sends it to FindPath
 */
[System.Serializable]
public class StateIdle : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Idle; }
    }
    #region FSM functionality

    public override void Enter ()
    {
        if (!entity)
            return;

        // Idle also stops the nav agent and marks a retreating unit as ready for extraction.
        entity.Idle();
    }

    public override void Execute (float deltaTime)
    {
        if (!entity || entity.IsRetreating())
            return;

        if (entity.IsTargetValid())
            entity.ChangeState(SquadMemberAI.States.FindPath);
    }

    public override void Exit ()
    {
    }
    #endregion
}
