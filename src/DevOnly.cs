/*
 * Deactivates its own GameObject in Awake, hiding it on wake.
 */
using UnityEngine;

public class DevOnly : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
