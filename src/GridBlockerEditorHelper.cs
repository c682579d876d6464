/*
 * Gives every direct child that has a MeshRenderer a BoxCollider and a GridBlocker if it lacks
 * them. This runs on Start and again on each gizmo draw outside play mode, but only when the child
 * count changed or ForceUpdate is set.
 */
using UnityEngine;
[ExecuteInEditMode]
public class GridBlockerEditorHelper : MonoBehaviour
{
    private int lastNumChild;
    public bool ForceUpdate;
	// Use this for initialization
	void Start () 
    {
        CheckForChildren();
	}
	
    void CheckForChildren()
    {
        // lastNumChild starts at 0, so the first check runs whenever there are children;
        // ForceUpdate is cleared after one pass.
        if (lastNumChild != transform.childCount || ForceUpdate)
        {
            //check for changes;
            foreach (Transform child in transform)
            {
                GameObject childObject = child.gameObject;
                if (childObject.GetComponent(typeof(MeshRenderer)) != null)
                {
                    if (childObject.GetComponent(typeof(BoxCollider)) == null)
                        childObject.AddComponent(typeof(BoxCollider));
                    if (childObject.GetComponent(typeof(GridBlocker)) == null)
                        childObject.AddComponent(typeof(GridBlocker));
                }
            }
            ForceUpdate = false;
        }
        lastNumChild = transform.childCount;
    }

    void OnDrawGizmos()
    {
        if (Application.isPlaying)
            return;
        CheckForChildren();
    }
}
