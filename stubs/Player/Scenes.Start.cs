// Stands in for the prefabs of the game's screens for the loading screen's and the HUD's own buttons, the tutorial guide, settings, name and profile, the shop, offers and special shop.
using System;
using UnityEngine;

public static partial class Scenes
{
}
