using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes Unity run this component's callbacks in the editor too.
/// </summary>
[ExecuteInEditMode]
public class VertexColorChanger : MonoBehaviour
{
}
