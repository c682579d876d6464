/*
 * Slows and sinks soldiers while they are inside this trigger. On entry, their speed is capped at
 * the building's range value, they are lowered by Depth and attacking is disabled. A static count
 * of overlapping pits per soldier means the effects are undone only once the soldier has left
 * every pit.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefensiveTarPit : Building
{
	private static Dictionary<BaseSoldierAI, int> soldiers = new Dictionary<BaseSoldierAI, int>();
	public float Depth = 0.5f;
	protected override void Awake ()
	{
		base.Awake();
		// The count is shared by all pits, so the Awake of any pit clears it for all of them.
		soldiers.Clear();
	}
	public override bool Attackable(bool consumable = false)
	{
		if (consumable)
		{
			return true;
		}
		return false;
	}
	
	public override bool IsDefensiveTrap()
	{
		return true;
	}
	
	private void OnTriggerEnter(Collider other)
	{
		BaseSoldierAI soldier = other.GetComponent<BaseSoldierAI>();
		if(!soldier) return;
		if(!soldiers.ContainsKey(soldier)) {
			soldiers.Add(soldier, 1);
		} else soldiers[soldier]++;
		
		float maxSpeed = GetRange();
		soldier.SetSpeedLimit(maxSpeed);
		soldier.SetBaseOffset(-Depth);
		soldier.disableAttacking = true;
	}
	
	private void OnTriggerExit(Collider other)
	{
		BaseSoldierAI soldier = other.GetComponent<BaseSoldierAI>();
		if(!soldier) return;
		if(soldiers.ContainsKey(soldier)) {
			soldiers[soldier]--;
			// For example, entering two overlapping pits raises the count to 2. Leaving one drops
			// it to 1 and keeps the effects; leaving the second reaches 0 and restores the
			// soldier. The entry stays at 0 and counts up again on re-entry.
			if(soldiers[soldier]==0) {
				soldier.ResetSpeedLimit();
				soldier.ResetBaseOffset();
				soldier.disableAttacking = false;
			}
		}
	}
}
