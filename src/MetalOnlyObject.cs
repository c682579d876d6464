/*
 * On enable, deactivates its GameObject when QualitySetter reports no Metal support. In play mode
 * it also destroys the object if remove is set.
 */
using UnityEngine;


public class MetalOnlyObject : MonoBehaviour
{
    [Tooltip("Remove object if Metal not supported")]
    public bool remove = true;

    void OnEnable()
    {
        if (QualitySetter.Instance && !QualitySetter.Instance.MetalSupported)
        {
            this.gameObject.SetActive(false);
            if (remove && Application.isPlaying)
                Destroy(this.gameObject);
        }
    }
}
