/*
 * When clicked, sends a Cancel message carrying index to the target.
 */
using UnityEngine;

public class ButtonCancel : MonoBehaviour
{
    public GameObject target;

    public int index;

    private void OnClick()
    {
        if (this.target != null)
        {
            this.target.SendMessage("Cancel", this.index);
        }
    }
}
