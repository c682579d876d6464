using UnityEngine;

/// <summary>
/// Fire effects of a building; the building keeps a reference to the one it shows.
/// </summary>
public class BuildingFires : MonoBehaviour
{
}
