using UnityEngine;

/// <summary>
/// Marks the dirt base under a building model. The building finds it among its children and hides
/// it while the building is moved.
/// </summary>
public class BuildingBase : MonoBehaviour
{
}
