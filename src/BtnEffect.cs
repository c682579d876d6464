using UnityEngine;

// This script attached to effects appeared on the button. It works like a child manager to some animations inside their prefabs, like wind animation.
public class BtnEffect : MonoBehaviour
{
    [SerializeField]
    private GameObject windZone;

    /// <summary>
    /// The check lets effect prefabs that have no wind zone use this component.
    /// </summary>
    public void VisibleWindZone(bool visible)
    {
        if (windZone)
            windZone.SetActive(visible);
    }

    // A destroyed effect prefab must be removed from BtnEffectManager's active list.
    void OnDestroy()
    {
        // The call is skipped when no manager instance exists.
        if (BtnEffectManager.Instance != null)
        {
            BtnEffectManager.Instance.EffectDestroy(this);
        }
    }
}
