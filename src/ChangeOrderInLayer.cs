/*
 * On Start, applies ChangeSoringOrder to this object's MeshRenderer sorting order, if the object
 * has a MeshRenderer.
 */
using UnityEngine;

public class ChangeOrderInLayer : MonoBehaviour
{
    public int ChangeSoringOrder = 0;

    private void Start()
    {
        MeshRenderer mesh = GetComponent<MeshRenderer>();
        if (mesh != null)
        {
            mesh.sortingOrder = ChangeSoringOrder;
        }
    }
}
