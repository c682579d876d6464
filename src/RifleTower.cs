/*
 * Fires the tower's projectile action at its current target. The damage is the building's
 * per-unit-type damage scaled by any active buffs. It then plays the building's attack sound.
 */
using UnityEngine;

public class RifleTower : BaseTower
{
    //Initialization
    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Three guards run before any shot. There is no shot when there is no target, when the squad
    /// has been ordered to retreat, or when no fire action is assigned.
    /// </summary>
    protected override void Attack()
    {
        if (!Target)
        {
            return;
        }

        if (SquadManager.Instance.RetreatOrderGiven)
        {
            return;
        }

        //always check if assigned
        if (_FireAction == null) { return; }

        //see if there are buffs
        float buffMultiplier = 1f;
        if (BuffManager.Instance != null)
        {
            // Buffs apply only when the building is an enemy building. The two buff amounts are
            // added as percentages: a sights buff of 1.2 and a defensive-damage buff of 1.1 give
            // 1.2 + 1.1 - 1 = 1.3.
            if ((BaseBuilding.enemyBuilding))
            {
                buffMultiplier = BuffManager.Instance.GetBuffAmountByID(false, BuffID.ADJUST_SIGHTS);

                // And there might be buffs from a global face too
                buffMultiplier += BuffManager.Instance.GetBuffAmountByType(false, buffYieldType.DEFENSIVE_UNIT_DAMAGE) - 1.0f;

            }
        }

        BaseSoldierAI ioAI = Target.GetComponent<BaseSoldierAI>();
        // A target without a BaseSoldierAI looks up its damage as UnitTypes.NONE.
        UnitTypes unittype = UnitTypes.NONE;
        if (ioAI != null)
        {
            unittype = ioAI.unitType;
        }

        // The int cast drops the fraction: 7 * 1.3 = 9.1 becomes 9.
        int BaseDamageFromBuffs = (int)(BaseBuilding.Data.GetDamage(unittype) * buffMultiplier);


        _FireAction.SetValues(Target, BaseBuilding.gameObject, 
            BaseDamageFromBuffs, 
            BaseBuilding.Data.FireRate, 0, 0);

        _FireAction.Do();

        PlayBuildingAttackSound();
    }
}
