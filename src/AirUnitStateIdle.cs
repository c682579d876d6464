/*
 * Idle state of an air unit's state machine. Entering it resets the timer and tells the unit to
 * idle. After that, each tick adds frame time, and once CheckInterval seconds have built up, the
 * state moves to FindPath if the unit has a valid target or is a HealingAirUnitAI.
 */
using UnityEngine;

/**
 * Custom FSM state of a hovering air unit; it looks for a target twice a second
 */
[System.Serializable]
public class AirUnitStateIdle : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.Idle; }
    }

    public const float CheckInterval = 0.5f;
    private float sinceCheck;

    #region FSM functionality

    public override void Enter ()
    {
        sinceCheck = 0f;
        if (entity)
            entity.Idle();
    }

    public override void Execute (float deltaTime)
    {
        // A missing or retreating unit builds up no time and never leaves the state from here.
        if (!entity || entity.IsRetreating())
            return;

        sinceCheck += deltaTime;
        if (sinceCheck < CheckInterval)
            return;
        // The timer is zeroed rather than reduced by the interval, so a single long frame gives
        // only one check.
        sinceCheck = 0f;

        if (entity.IsTargetValid() || entity is HealingAirUnitAI)
            entity.ChangeState(SquadMemberAI.States.FindPath);
    }

    public override void Exit ()
    {
    }
    #endregion
}
