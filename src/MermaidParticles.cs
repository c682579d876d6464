/*
 * ShowFlash activates the particle system's parent and starts the glow one second later through
 * Invoke. HideFlash stops the glow and deactivates that parent.
 */
using UnityEngine;

public class MermaidParticles : MonoBehaviour {

    public ParticleSystem glowParticle;

    public void ShowFlash()
    {
        if (glowParticle)
        {
            glowParticle.transform.parent.gameObject.SetActive(true);
            Invoke("Show", 1);
        }
    }

    void Show()
    {
        glowParticle.Play();

    }

    public void HideFlash()
    {
        if (glowParticle)
        {
            glowParticle.Stop();
            glowParticle.transform.parent.gameObject.SetActive(false);
        }

    }
}
