/*
 * Every frame turns back on the skinned mesh renderers found among its children at Start, until
 * Remove destroys this component and leaves the GameObject in place.
 */
using UnityEngine;

public class HideTurretScript : MonoBehaviour
{
    private SkinnedMeshRenderer[] renderers;

	void Start () 
    {
        renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
	}
	
	void Update () 
    {
        foreach (SkinnedMeshRenderer renderer in renderers)
        {
            if (renderer != null)
                renderer.enabled = true;
        }
	}

    /// <summary>
    /// Call this to remove
    /// </summary>
    public void Remove()
    {
        Destroy(this);
    }
}
