/*
 * Holds a cooldown value clamped to 0–100 that gates spawning.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpawnCooldownTimer
{
    private bool canSpawn = true;
    private float cooldownValue;

    public float decreaseRate = 20;

    public bool CanSpawn => canSpawn;

    public float CooldownValue
    {
        get => cooldownValue;
        set
        {
            cooldownValue = value;

            // Spawning flips only at the ends: after reaching 100, a value such as 50 stays
            // blocked until it falls to 0.
            if (cooldownValue <= 0)
            {
                cooldownValue = 0;
                canSpawn = true;
            }

            if (cooldownValue >= 100)
            {
                cooldownValue = 100;
                canSpawn = false;
            }
        }
    }
}
