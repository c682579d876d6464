using UnityEngine;

/**
 * Custom FSM state of a walking healer healing its target while it stays wounded, alive and in range
 */
[System.Serializable]
public class HealingGroundUnitStateAttack : StateAttack
{
    public override void Execute (float deltaTime)
    {
        if (!entity)
            return;

        // IsTargetValid of a healer fails once the ally is dead or fully healed.
        if (!entity.IsTargetValid() || !entity.IsInAttackRange())
            entity.ChangeState(SquadMemberAI.States.FindPath);
    }
}
