// Stands in for the prefabs of the game's screens for the army: the building window's tabs, production, squads, cards, leaders, buffs.
using System;
using UnityEngine;

public static partial class Scenes
{
}
