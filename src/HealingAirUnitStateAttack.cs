using UnityEngine;

/**
 * Custom FSM state of a flying healer healing its target until it is healed, dead or out of range
 */
[System.Serializable]
public class HealingAirUnitStateAttack : StateAttack
{
    public override void Execute (float deltaTime)
    {
        HealingAirUnitAI healer = entity as HealingAirUnitAI;
        if (!healer)
            return;

        Squad.TargetObjective target = healer.GetTarget();
        SquadMemberAI ally = target != null ? target.soldier as SquadMemberAI : null;
        if (ally == null || !ally.isAlive || ally.m_iHitpoints >= ally.maxHitpoints || !healer.IsInAttackRange())
            healer.ChangeState(SquadMemberAI.States.FindPath);
    }
}
