/*
 * Marker component holding one flag, MergeOnParent, off by default.
 */
using UnityEngine;

public class StaticBatcher : MonoBehaviour
{

    public bool MergeOnParent = false;

}
