using UnityEngine;

/// <summary>
/// Marks the skeleton root of a model. Buildings park it far away to hide a model, and the mesh
/// merger moves the children of merged renderers under it.
/// </summary>
public class RootScript : MonoBehaviour
{
}
