/*
 * Extension methods that find a descendant GameObject by name; FindChild checks all direct
 * children first, then recurses into each child in order, and GetChildComponent returns a
 * component from that match.
 */
using UnityEngine;

public static class GameObjectUtils
{
    public static T GetChildComponent<T>(this GameObject root, string name) where T : Component
    {
        GameObject child = root.FindChild(name);
        if (child != null)
        {
            return child.GetComponent<T>();
        }
        return null;
    }

    public static GameObject FindChild(this GameObject root, string name)
    {
        GameObject lastChild = null;
        int index = 0;

        for (index = 0; index < root.transform.childCount; ++index)
        {
            lastChild = root.transform.GetChild(index).gameObject;
            if (lastChild.name == name)
            {
                return lastChild;
            }
        }

        // Runs only when no direct child matched; the first subtree in child order holding a match
        // wins, even over a shallower match in a later child.
        for (index = 0; index < root.transform.childCount; ++index)
        {
            lastChild = root.transform.GetChild(index).gameObject;
            if (lastChild.transform.childCount > 0)
            {
                lastChild = lastChild.FindChild(name);
                if (lastChild != null)
                {
                    return lastChild;
                }
            }
        }
        return null;
    }
}
