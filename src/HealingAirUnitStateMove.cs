using UnityEngine;

/**
 * Custom FSM state of a flying healer on its way to its target; without a target it looks for one again.
 * The weakest ally may change on the way, so the choice is renewed every second.
 */
[System.Serializable]
public class HealingAirUnitStateMove : StateMove
{
    protected override bool HasTarget()
    {
        HealingAirUnitAI healer = entity as HealingAirUnitAI;
        return healer && healer.GetTarget() != null;
    }

    protected override SquadMemberAI.States NoTargetState
    {
        get { return SquadMemberAI.States.FindPath; }
    }
}
