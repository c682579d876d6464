// Stands in for the prefabs of the game's screens for building in the stronghold: the radial menu, the building window and menu, bars.
using System;
using UnityEngine;

public static partial class Scenes
{
}
