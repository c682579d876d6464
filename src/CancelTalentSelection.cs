using UnityEngine;

/// <summary>
/// Lets a click cancel the talent selection on the first LeaderTalents object found at Awake; if
/// there is none, clicks do nothing.
/// </summary>
public class CancelTalentSelection : MonoBehaviour
{
    // This script requires there is an object in scene with LeaderTalents script attached
    LeaderTalents leaderScript;

    void Awake()
    {
        leaderScript = (LeaderTalents) FindObjectOfType(typeof(LeaderTalents));
    }

	void OnClick()
    {
        if (leaderScript)
        {
            leaderScript.CancelSelection();
        }
    }
}
