using UnityEngine;

/// <summary>
/// Rum producer; its CollectRum pickup collects from it.
/// </summary>
public class BuildingDistillery : BuildingCollectable
{
}
