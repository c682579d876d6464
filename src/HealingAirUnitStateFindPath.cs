using UnityEngine;

/**
 * Custom FSM state of a flying healer picking the weakest wounded ally (or the squad's ground target) and flying to it
 */
[System.Serializable]
public class HealingAirUnitStateFindPath : StateFindPath
{
    protected override void Plan()
    {
        HealingAirUnitAI healer = entity as HealingAirUnitAI;
        if (!healer || healer.GetCurrentState() != StateID)
            return;

        if (!healer.SetNewTarget())
        {
            healer.ChangeState(SquadMemberAI.States.Idle);
            return;
        }

        if (healer.IsInAttackRange())
        {
            healer.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        healer.SetDestination(healer.GetTarget().TargetPosition);
        healer.ChangeState(SquadMemberAI.States.Move);
    }
}
