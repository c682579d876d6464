/*
 * Defines a one-shot mine that goes off on contact or on any hit, deals explosive damage around
 * itself and removes itself through the base activation; only consumable attacks may target it.
 */
using UnityEngine;


public class DefensiveMine : DefensiveBuilding
{
	public override void Start()
	{
		// Set before base.Start so it is in place when the base setup runs.
		AllowAnimationCulling = false;
		base.Start();
	}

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

	protected override void Activated (SquadMemberAI activator)
	{
		if(cachedCollider)
		{
			cachedCollider.enabled = false;
		}

		UnitTypes aType = activator==null?UnitTypes.NONE:activator.unitType;

		// When triggered without a unit, the damage lookup uses UnitTypes.NONE.
		ExplosiveDamage ed = new ExplosiveDamage(null, cachedTransform.position, GetRange(), GetDamage(aType), this.DestructionParticle, 4, "SFX/explosion_0", 1000f, false, false, -1f, true, false);
		Debug.LogWarning("Mine activated!");
		
		// Call Base
		base.Activated(activator);
	}
}
