using UnityEngine;

/**
 * Custom FSM state of a flying healer healing its target until it is healed, dead or out of range
 */
[System.Serializable]
public class HealingAirUnitStateAttack : FSMState <SquadMemberAI, SquadMemberAI.States>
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
        HealingAirUnitAI healer = entity as HealingAirUnitAI;
        if (!healer)
            return;

        Squad.TargetObjective target = healer.GetTarget();
        SquadMemberAI ally = target != null ? target.soldier as SquadMemberAI : null;
        if (ally == null || !ally.isAlive || ally.m_iHitpoints >= ally.maxHitpoints || !healer.IsInAttackRange())
            healer.ChangeState(SquadMemberAI.States.FindPath);
    }

    public override void Exit ()
    {
        if (entity)
            entity.StopAttack();
    }
    #endregion
}
