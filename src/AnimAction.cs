/*
 * Base component for an action that an animation event runs; subclasses override Do, which does
 * nothing here.
 */
using UnityEngine;

public class AnimAction : MonoBehaviour
{
    public GameObject Parent;
    public bool BoundToParent;

    public AnimAction(GameObject parent, bool bindToParent = true)
    {
        Parent = parent;
        BoundToParent = bindToParent;
    }

    public virtual void Do()
    {
    }
}
