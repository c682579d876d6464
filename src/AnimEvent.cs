/*
 * Runs a list of AnimAction components once per pass of a named clip on the parent's Animation
 * component. Initialize or RecheckActions fills the list from the child objects' AnimAction
 * components, and Initialize turns FireFrame into FireTime, a fraction of the clip. Each DoAction
 * call compares the clip's normalized time with FireTime, runs every listed action when that point
 * is reached, and then moves FireTime one whole loop ahead.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimEvent : MonoBehaviour
{
    public List<AnimAction>
        AnimActionList;

    /// <summary>
    /// Threshold in normalized clip time; its whole part counts completed loops and its fractional
    /// part is the fire point within one loop.
    /// </summary>
    private float FireTime;
    private AnimationState animationState;

    public float FrameCount;
    public float FrameRate;
    private Animation anim;

    public int FireFrame;

    public string animName;
    private float animSpeed = 1f;

    /// <summary>
    /// Needs a parent transform, because the Animation component is read from the parent rather
    /// than from this object.
    /// </summary>
    private void Start()
    {
        GameObject parent = transform.parent.gameObject;
        anim = parent.GetComponent<Animation>();
    }

    public void Initialize(int fireFrame, string name = "", bool catchup = true)
    {
        AnimActionList = new List<AnimAction>();
        GameObject parent = transform.parent.gameObject;
        anim = parent.GetComponent<Animation>();

        // An empty name keeps the animName that is already set.
        if (name != string.Empty)
        {
            animName = name;
        }

        FireFrame = fireFrame;
        animationState = anim[animName];
        AnimationClip temp = anim.GetClip(animName);
        FrameRate = temp.frameRate;
        FrameCount = temp.length * temp.frameRate;
        // Example: FireFrame 15 on a 1 second clip at 30 fps gives FrameCount 30 and FireTime 0.5
        // at animSpeed 1; animSpeed is only applied here, so SetAnimSpeed changes nothing until
        // Initialize runs again.
        FireTime = (float)(FireFrame / FrameCount) * animSpeed;

        AnimActionList.Clear();
        AnimAction tempAnimAction = null;

        foreach (Transform s in transform)
        {
            tempAnimAction = s.GetComponent(typeof(AnimAction)) as AnimAction;
            if (tempAnimAction != null)
            {
                AnimActionList.Add(tempAnimAction);
            }
        }
    }

    [ContextMenu ("Refresh")]
    public void RecheckActions()
    {
        if (AnimActionList == null)
            AnimActionList = new List<AnimAction>();

        AnimActionList.Clear();

        foreach (Transform s in transform)
        {
            AnimAction anim = s.GetComponent(typeof(AnimAction)) as AnimAction;
            if (anim != null)
            {
                AnimActionList.Add(anim);
            }
        }
    }


    public void SetAnimSpeed(string anim, float speed = 1)
    {
        if (animName == anim)
        {
            animSpeed = speed;
        }
    }

    /// <summary>
    /// AnimActionList must already exist, so Initialize or RecheckActions runs first; index 0 adds
    /// a particle action, 1 a sound action, 3 a projectile action, and any other index adds
    /// nothing.
    /// </summary>
    public void AddAction(int index, string pathname, Object obj)
    {
        GameObject go;

        switch (index)
        {
            case (0):
                {
                    go = new GameObject("ActionSpawnParticle");
                    go.transform.parent = transform;
                    ActionSpawnParticle actionSpawnParticle = go.AddComponent<ActionSpawnParticle>();
                    // The particle action is parented to this object, while the sound and
                    // projectile actions use this object's parent, which holds the Animation.
                    actionSpawnParticle.Parent = gameObject;
                    actionSpawnParticle.ParticleFilePathName = pathname;
                    AnimActionList.Add(actionSpawnParticle);
                }
                break;

            case (1):
                {
                    go = new GameObject("ActionSpawnSound");
                    go.transform.parent = transform;
                    ActionSpawnSound actionSpawnSound = go.AddComponent<ActionSpawnSound>();
                    actionSpawnSound.Parent = gameObject.transform.parent.gameObject;
                    AnimActionList.Add(actionSpawnSound);
                }
                break;

            case (3):
                {
                    go = new GameObject("ActionFireProjectile");
                    go.transform.parent = transform;
                    ActionFireProjectile actionFireProjectile = go.AddComponent<ActionFireProjectile>();
                    actionFireProjectile.Parent = gameObject.transform.parent.gameObject;

                    if (obj)
                    {
                        actionFireProjectile._projectile = obj as GameObject;
                    }

                    AnimActionList.Add(actionFireProjectile);
                }
                break;

            default:
                break;
        }
    }

    public AnimAction GetAction(int index = 0)
    {
        return AnimActionList[index];
    }

    public void RemoveAction(AnimAction action)
    {
        // If this exact instance is listed, only it is removed; otherwise every entry of the same
        // runtime type is removed, and i-- re-checks the slot the next item shifted into.
        if (AnimActionList.Contains(action))
        {
            AnimActionList.Remove(action);
        }
        else
        {
            for (int i = 0; i < AnimActionList.Count; i++)
            {
                if (action.GetType() == AnimActionList[i].GetType())
                {
                    AnimActionList.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    public void DoAction()
    {
        // This fallback covers a missing Initialize; it rebuilds FireTime without applying
        // animSpeed.
        if (animationState == null)
        {
            if (anim == null || anim[animName] == null)
            {
                return;
            }

            animationState = anim[animName];
            FireTime = (float)(FireFrame / FrameCount);
        }

        if (anim == null)
            return; 

        // While the clip is stopped, FireTime drops back to its fraction, e.g. 2.5 becomes 0.5, so
        // the next play fires at the same frame again.
        if (!animationState.enabled)
        {
            FireTime -= Mathf.FloorToInt(FireTime);
        }

        else if (animationState.normalizedTime >= FireTime)
        {
            // Moving the threshold one loop ahead fires the actions once per loop: they run at
            // 0.5, then not again until normalized time passes 1.5.
            FireTime++;
            for (int i = 0, count = AnimActionList.Count; i < count; i++)
            {
                AnimAction item = AnimActionList[i];
                // Entries whose components Unity reports as destroyed are skipped.
                if (item)
                    item.Do();
            }
        }
    }
}
