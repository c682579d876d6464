/*
 * Drop container whose empty Start skips the base class Start.
 */
using UnityEngine;
public class DragTarget : UIDragDropContainer
{
    protected override void Start()
    {
    }
}
