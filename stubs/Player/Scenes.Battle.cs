// Stands in for the prefabs of the game's screens for battles: the battle menu, the visit and battle
// layers of the HUD, the campaign map, the battle log.
using System;
using UnityEngine;

public static partial class Scenes
{
	static partial void RegisterBattle()
	{
		// The HUD's layer in an enemy's stronghold: the raid's progress, time, stars and loot, and
		// the grid of squad buttons.
		Host.RegisterPrefab("GUI/Panels/Panel - HUD - EnemyStronghold", go =>
		{
			go.AddComponent<BattleHudAnimation>();
			EnemyStronghold layer = go.AddComponent<EnemyStronghold>();
			FillFields(layer);
			for (int i = 0; i < layer.raidStars.Length; i++)
				layer.raidStars[i] = Child(go, "Stars/Star" + (i + 1));
		});
	}
}
