using UnityEngine;

/// <summary>
/// Creates building objects from their prefabs, "Buildings/&lt;type&gt;", taken from the
/// "buildings" bundle when it is loaded, else from Resources.
/// </summary>
public static class BuildingLoader
{
	private const string BUNDLE = "buildings";
	private const string FOLDER = "Buildings/";

	/// <summary>
	/// Set from the "1x1_WALLS" game parameter: walls use their one-tile prefabs.
	/// </summary>
	public static bool use1x1walls = false;

	public static string GetPrefabPath(eBuildingType type)
	{
		string path = FOLDER + type.ToString();
		if (use1x1walls && IsWall(type))
			path += "_1x1";
		return path;
	}

	private static bool IsWall(eBuildingType type)
	{
		return type == eBuildingType.WALL || type == eBuildingType.WALL_ALIEN
			|| type == eBuildingType.WALL_CORNER || type == eBuildingType.WALL_CORNER_ALIEN;
	}

	private static string GetBundleName()
	{
		return AssetBundleRequest.allLoadedBundles.ContainsKey(BUNDLE) ? BUNDLE : null;
	}

	/// <summary>
	/// Starts loading the prefab in the background; null when it is loaded or loading already.
	/// </summary>
	public static AsyncOperation PreloadBuilding(eBuildingType type)
	{
		if (type == eBuildingType.NONE)
			return null;
		return ResourceManager.Preload(GetPrefabPath(type), GetBundleName());
	}

	/// <summary>
	/// A new instance of the building's prefab, named after the type; null when there is none.
	/// </summary>
	public static GameObject CreateBuilding(eBuildingType type)
	{
		if (type == eBuildingType.NONE)
			return null;

		GameObject prefab = ResourceManager.Load(GetPrefabPath(type), GetBundleName()) as GameObject;
		if (prefab == null)
		{
			Debug.LogWarning("BuildingLoader: no prefab for " + type);
			return null;
		}

		GameObject building = Object.Instantiate(prefab) as GameObject;
		if (building != null)
			building.name = type.ToString();
		return building;
	}
}
