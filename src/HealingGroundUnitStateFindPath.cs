using UnityEngine;

/**
 * Custom FSM state of a walking healer choosing whom to heal: the weakest wounded ally in range, else it keeps up with its squad
 */
[System.Serializable]
public class HealingGroundUnitStateFindPath : StateFindPath
{
    /// <summary>
    /// With nobody to heal and the squad reached, the healer stays here and looks again next update.
    /// </summary>
    protected override void Plan()
    {
        HealingGroundUnitAI healer = entity as HealingGroundUnitAI;
        if (!healer || healer.GetCurrentState() != StateID)
            return;

        SquadMemberAI wounded = healer.FindWeakestDamagedUnitInRange();
        if (wounded != null)
        {
            healer.setTargetUnit(wounded);
        }
        else
        {
            Squad squad = healer.GetSquad();
            if (squad == null)
            {
                healer.resetTarget();
                healer.ChangeState(SquadMemberAI.States.Idle);
                return;
            }

            Squad.TargetObjective squadTarget = squad.GetTarget();
            if (squadTarget != null && squadTarget.TargetObjectiveType == Squad.TargetObjective.ObjectiveType.Position)
                healer.setTargetPosition(squadTarget.TargetPosition);
            else
                healer.setTargetPosition(squad.SquadPosition);
        }

        if (healer.IsInAttackRange())
        {
            healer.ChangeState(SquadMemberAI.States.Attack);
            return;
        }

        if (healer.NearTarget())
        {
            healer.StopCurrentPath(true);
            return;
        }

        if (healer.SetDestination(healer.currentTarget.TargetPosition))
            healer.ChangeState(SquadMemberAI.States.Move);
    }
}
