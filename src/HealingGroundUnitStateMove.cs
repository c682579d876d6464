using UnityEngine;

/**
 * Custom FSM state of a walking healer on its way to its target; without a target it looks for one again
 */
[System.Serializable]
public class HealingGroundUnitStateMove : StateMove
{
    protected override SquadMemberAI.States NoTargetState
    {
        get { return SquadMemberAI.States.FindPath; }
    }
}
