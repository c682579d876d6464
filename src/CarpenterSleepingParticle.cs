/*
 * Plays or hides a sleeping particle effect, which runs only in the player's stronghold; Start
 * stops it in any other level type.
 */
using UnityEngine;
using DeltaDNA;

public class CarpenterSleepingParticle : MonoBehaviour
{
    public ParticleSystem particle;

    void Start()
    {
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
        {
            StopSleep();
        }
    }

    public void StartSleep()
    {
        if (GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
        {
            return;
        }

        if (particle != null)
        {
            particle.gameObject.SetActive(true);
            particle.Play();
        }
    }

    /// <summary>
    /// Stops and hides the effect; without an assigned particle it does nothing.
    /// </summary>
    public void StopSleep()
    {
        if (particle != null)
        {
            particle.Stop();
            particle.gameObject.SetActive(false);
        }
    }

}
