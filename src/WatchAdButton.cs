/*
 * An ad reward button that starts hidden: Awake deactivates its object, so Start, which plays the
 * scale tween and fills the reward labels, runs only once something activates it.
 */
using UnityEngine;
using com.ootii.Messages;
using DeltaDNA;

public class WatchAdButton : MonoBehaviour
{
    public GameObject m_CollectParticleResource;
    public Transform particleTarget;

    public UILabel pearlRewardLabel;
    public UILabel skullRewardLabel;

    public TweenScale tweener;

    void Awake()
    {
        NGUITools.SetActive(gameObject, false);
    }

    void Start()
    {
        if (tweener)
        {
            tweener.PlayForward();
        }

        int pearlReward = 0;

        // pearlReward stays 0, so the pearl label reads "+0"; the skull label shows
        // AdController.SkullReward.
        if (pearlRewardLabel != null)
            pearlRewardLabel.text = "+" + pearlReward;
        if (skullRewardLabel != null)
            skullRewardLabel.text = "+" + AdController.SkullReward;

        Debug.Log("Watch Ad reward: " + pearlReward);
    }

    void OnClick()
    {
    }
}
