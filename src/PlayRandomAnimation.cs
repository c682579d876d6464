/*
 * Loops random clips on the Animation component. Initialize keeps the requested names that have
 * clips and starts the loop. OverrideOneTime cuts in with one clip and restarts the loop when that
 * clip is about to end, stopping the loop held in randomAnimRoutine first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayRandomAnimation : MonoBehaviour
{
    Animation animComp;
    List<string> animsList = new List<string>();
    Coroutine randomAnimRoutine;

    public float CrossFade;

    public void Initialize(string[] animations)
    {
        animComp = gameObject.GetComponent<Animation>();

        if (animComp != null)
        {
            for (int i = 0; i < animations.Length; i++)
            {
                if (animComp.GetClip(animations[i]))
                {
                    animsList.Add(animations[i]);
                }
                else
                {
                    Debug.LogError("Could not add animation: " + animations[i]);
                }
            }
            randomAnimRoutine = StartCoroutine(PlayRandomAnim());
        }
        else
        {
            Debug.LogError("No Animation Component found!");
        }
    }

    public void OverrideOneTime(string animation)
    {
        if (animComp == null)
            return;
        if (animComp.GetClip(animation) == null)
            return;

        animComp.CrossFadeQueued(animation, CrossFade, QueueMode.PlayNow);

        if (randomAnimRoutine != null)
            StopCoroutine(randomAnimRoutine);

        // The loop restarts after the clip length minus CrossFade; for example, a 2 second clip
        // with CrossFade 0.25 resumes random play after 1.75 seconds.
        float time = animComp.GetClip(animation).length - CrossFade;

        randomAnimRoutine = StartCoroutine(PlayRandomAnim(time));

    }

    IEnumerator PlayRandomAnim(float waitTime = 0f)
    {
        if (waitTime > 0f)
            yield return new WaitForSeconds(waitTime);

        int animNumber = 0;

        while (animComp != null)
        {
            // The int overload excludes the upper bound, so any index from 0 to Count - 1 can be
            // picked.
            animNumber = Random.Range(0, animsList.Count);

            animComp.GetClip(animsList[animNumber]).frameRate = 30f;

            if (CrossFade > 0f)
            {
                animComp.CrossFadeQueued(animsList[animNumber], CrossFade, QueueMode.PlayNow);
                // Waits until CrossFade seconds before the clip ends, so the next crossfade
                // overlaps its tail. Max keeps the wait at 0 or more.
                yield return new WaitForSeconds(Mathf.Max(0, animComp.GetClip(animsList[animNumber]).length - CrossFade));
            }
            else
            {
                animComp.Play(animsList[animNumber]);
                yield return new WaitForSeconds(animComp.GetClip(animsList[animNumber]).length);
            }
        }

    }
}
