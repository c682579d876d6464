/*
 * FSM state that, on entry, plays one of the entity's two special attack animations, chosen by
 * UsePrimarySpecialAnimation. It does nothing per tick or on exit.
 */
using UnityEngine;

/**
 * Custom FSM state for performing special attack 
 */
[System.Serializable]
public class StateSpecialAttack : FSMState <SquadMemberAI, SquadMemberAI.States>
{
    public override SquadMemberAI.States	StateID {
        get	{ return SquadMemberAI.States.SpecialAttack; }
    }

    #region FSM functionality

    public override void Enter ()
    {
        // An invalid entity logs a warning and plays nothing.
        if (!entity)
        {
            Debug.LogWarning ("Entity is invalid");
            return;
        }
		
		if(entity.UsePrimarySpecialAnimation())
		{
			entity.PlaySpecialAttack();
		}
		else
		{
			entity.PlaySpecialAttack2();
		}
    }

    public override void Execute (float deltaTime)
    {
    }

    public override void Exit ()
    {
    }
    #endregion
}
