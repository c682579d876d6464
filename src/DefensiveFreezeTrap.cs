/*
 * Defines a one-shot trap that, when set off, stuns every player unit within its range for
 * StunTime seconds, shows a particle and then removes itself through the base activation. Any hit
 * sets it off through Trigger.
 */
using UnityEngine;

public class DefensiveFreezeTrap : DefensiveBuilding
{
	public float StunTime = 10f;
	
	private GameObject _particle;
	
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
		//freeze all enemies with in range.
		var player_units = BaseSoldierAI.PlayerInstances;
		Vector3 trap_pos = transform.position;
		
		for(int i=0;i<player_units.Count;i++)
		{
			Vector3 p = player_units[i].transform.position;
			float dist = Vector3.Distance(p, trap_pos);
			// Range is straight-line distance from the trap and inclusive, so a unit exactly at
			// range is frozen.
			if ( dist <= this.GetRange() )
			{
				// Units that are already stunned are left alone, so their stun isn't restarted.
				if(player_units[i] !=null && player_units[i].stunned == false)
					player_units[i].SetStunned(StunTime);
			}
		}
		
		// Disabling the collider stops the trap from being set off again during removal.
		GetComponent<Collider>().enabled = false;
		
		// Disable visuals, play a sound.
		if(this.DestructionParticle == null)
		{
			this.DestructionParticle = Resources.Load("Particles/Hits/CFXM_Hit_B Blue", typeof(GameObject)) as GameObject;
		}
	
		if (AudioManager.sharedInstance != null)
		{
			AudioManager.sharedInstance.PlaySound("naval_disguise",true);
		}

		if(this.DestructionParticle)
		{
			Quaternion zero = Quaternion.identity;
			zero.x = 0;
			zero.y = 0;
			zero.z = 0;
			GameObject trapProjectile = ObjectPoolManager.CreatePooledParticle(this.DestructionParticle, position + new Vector3(0, 0.1f, 0), zero, 1, 6);

			// The pooled particle appears 0.1 above the trap and is scaled up tenfold after
			// creation.
			trapProjectile.transform.localScale *= 10;
		}
		// Call Base
		base.Activated(activator);
	}
}
