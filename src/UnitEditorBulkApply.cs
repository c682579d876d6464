/*
 * Holds reset flags for position, scale and rotation, each true by default.
 */
using DeltaDNA;

public class UnitEditorBulkApply : UnityEngine.MonoBehaviour, ICheckForUnsafeChanges
{
    public bool resetPosition = true;
    public bool resetScale = true;
    public bool resetRotation = true;
}
