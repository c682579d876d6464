// Stands in for the prefabs of the game's screens for the social hub, gangs, chat, friends and gifts.
using System;
using UnityEngine;

public static partial class Scenes
{
}
