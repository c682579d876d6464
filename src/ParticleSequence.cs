/*
 * Once bInit is set, plays the prefabs in particles one at a time as children of this object. Each
 * frame it moves the current one to the target or to targetPos, raised by 0.4.
 * ParticleEventTrigger and timeOverride are read at the same index as particles. Each step ends on
 * time or when the target is gone or inactive, and the object destroys itself once the last step's
 * time runs out.
 */
using UnityEngine;

public class ParticleSequence : MonoBehaviour
{


    public GameObject[] particles;

    public enum ParticleSequenceEvent
    {
        PSE_Time,
        PSE_Destruction
    }
    public ParticleSequenceEvent[] ParticleEventTrigger;

    public float[] timeOverride;

    int currentIndex;

    float fireTime;
    float currentTime;

    public GameObject target;

    Vector3 pos = Vector3.zero;
    public Vector3 targetPos = Vector3.zero;

    GameObject tempParticle;

    public float particleSize = 1;

    public bool bInit;
    public bool UseTintColor;
    public Color TintColor = Color.white;

    /// <summary>
    /// Index of the prefab already spawned. While it equals currentIndex, Update waits on that step
    /// instead of spawning.
    /// </summary>
    int lastIndex = -1;

    void Start()
    {

    }

    void Update()
    {
        if (!bInit)
            return;

        currentTime += Time.deltaTime;

        if (currentIndex >= particles.Length)
        {
            if (currentTime >= fireTime)
                Destroy(gameObject);
        }

        // A targetPos of exactly zero counts as unset, so the target's position is used instead.
        if (target != null && targetPos == Vector3.zero)
        {
            pos = target.transform.position;
            pos.y += .4f;

        }
        else if (targetPos != Vector3.zero)
        {
            pos = targetPos;
            pos.y += .4f;
        }
        if (tempParticle != null)
        {
            tempParticle.transform.position = pos;
        }

        if (currentIndex == lastIndex)
        {

            if (ParticleEventTrigger[currentIndex] == ParticleSequenceEvent.PSE_Time)
            {

                // With a zero override the step waits for the system's duration; otherwise it
                // waits for the override in seconds, counted from the spawn.
                if (((timeOverride[currentIndex] == 0f) & (currentTime >= fireTime)) ||
                    ((timeOverride[currentIndex] != 0f) && (currentTime >= timeOverride[currentIndex])))
                    currentIndex++;

            }
            else if (ParticleEventTrigger[currentIndex] == ParticleSequenceEvent.PSE_Destruction)
            {

                if (target == null || !target.activeSelf)
                {
                    target = null;

                    Destroy(tempParticle);

                    currentIndex++;
                }

            }
            return;
        }
        if (currentIndex >= particles.Length)
            return;

        GameObject tempParticle2 = Instantiate(particles[currentIndex], pos, Quaternion.identity) as GameObject;

        tempParticle2.transform.parent = transform;
        tempParticle2.transform.localScale = Vector3.one;
        tempParticle2.transform.localPosition = Vector3.zero;

        ParticleSystem tempPS = tempParticle2.GetComponent(typeof(ParticleSystem)) as ParticleSystem;
        Renderer r = tempPS.GetComponent<Renderer>();
        if (UseTintColor && r.sharedMaterial.HasProperty("_TintColor"))
        {

            r.material.SetColor("_TintColor", TintColor);
        }

        // Looping systems get a fireTime of 999999 seconds, so without an override or a
        // destruction trigger they hold their step. Non-looping instances are destroyed after
        // their duration or their override.
        if (tempPS.loop == false)
        {
            fireTime = tempPS.duration;
            if (timeOverride[currentIndex] == 0f)

                Destroy(tempParticle2, tempPS.duration);
            else
                Destroy(tempParticle2, timeOverride[currentIndex]);
        }
        else
            fireTime = 999999f;

        tempParticle = tempParticle2;

        currentTime = 0f;
        lastIndex = currentIndex;
    }
}
