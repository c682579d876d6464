/*
 * On its first Update, raises the hit points of every building within this totem's range by 500;
 * _boosted stops later frames from stacking the boost.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefensiveBuffTotem : Building {
	
	private bool _boosted;
	
	protected override void Update () {
		base.Update ();
		if(_boosted)
			return;
		
		_boosted = true;
		this.Boost();
	}
	
	private void Boost() {
		// find all buildings with in range
		List<Building> buildings;
		Building.GetBuildingsInRange(out buildings, position, GetRange());
		
		for(int i = 0; i < buildings.Count; i++) {
			Building building = buildings[i];
			
			building.BoostHitpoints(500);
		}
	}
}
