/*
 * Defines a one-shot trap that explodes when set off and is open only to consumable attacks; any
 * hit sets it off through Trigger, so a retreat order still blocks it.
 */
using UnityEngine;

public class DefensiveBombOClock : DefensiveBuilding
{
	public override bool IsDefensiveTrap()
	{
		return true;
	}
	
	public override bool Attackable(bool consumable = false)
	{
		if (consumable)
		{
			return true;
		}
		return false;
	}
	
	public override void Takehit(int damage, GameObject attacker, eWeaponTypes attackerWeapon, bool bReplayHit = false)
	{
		Trigger(null);
	}
	
	//This is the overloaded Activate with the Explisive damage centered around the BombOclock prefab. 
	protected override void Activated (SquadMemberAI activator)
	{
		// The collider goes off first so the trap can't be set off again while it is being
		// removed.
		if(cachedCollider)
		{
			cachedCollider.enabled = false;
		}

		// Triggering without a unit, as from Takehit, uses UnitTypes.NONE for the damage
		// multiplier.
		UnitTypes aType = activator==null?UnitTypes.NONE:activator.unitType;

		ExplosiveDamage ed = new ExplosiveDamage(null, cachedTransform.position, GetRange(), GetDamage(aType), this.DestructionParticle, 4, "SFX/explosion_0", 1000f, false, false, -1f, true, false);
		Debug.LogWarning("BombOClock activated!");
		
		// Call Base
		base.Activated(activator);
	}
}
