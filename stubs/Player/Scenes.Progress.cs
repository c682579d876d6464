// Stands in for the prefabs of the game's screens for missions, the daily card game, chests, the league, top lists and seasonal events.
using System;
using UnityEngine;

public static partial class Scenes
{
}
