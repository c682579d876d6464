using System.Collections.Generic;

/// <summary>
/// The scenes built into the player, in build order, and the asset bundles that carry the other
/// levels (with the shared bundle each needs). Scenes found in neither give -1 / empty names.
/// </summary>
public class BuildScenes
{
	[System.Serializable]
	public class AssetBundleData
	{
		public string bundleName = string.Empty;
		public string levelName = string.Empty;
		public string sharedBundleName = string.Empty;
		public uint crc;
	}

	private static BuildScenes _instance;

	public static BuildScenes Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new BuildScenes();
			}
			return _instance;
		}
	}

	public List<string> scenes = new List<string> { "Loader", "Management", "Human_Stronghold", "Alien_Stronghold" };
	public List<AssetBundleData> allAssetBundles = new List<AssetBundleData>
	{
		new AssetBundleData { bundleName = "human_stronghold", levelName = "Human_Stronghold", sharedBundleName = "buildings" },
		new AssetBundleData { bundleName = "alien_stronghold", levelName = "Alien_Stronghold", sharedBundleName = "buildings" }
	};

	public int GetIndexOfLevel(string levelName)
	{
		return scenes.IndexOf(levelName);
	}

	/// <summary>
	/// A level loaded from its asset bundle has no build index (GameManager gives it -1): any index
	/// outside the built scenes answers the bundle level that is loaded.
	/// </summary>
	public string GetSceneNameByID(int index)
	{
		if (index < 0 || index >= scenes.Count)
		{
			string loaded = UnityEngine.Application.loadedLevelName;
			return IsAssetBundleLevel(loaded) ? loaded : string.Empty;
		}
		return scenes[index];
	}

	public bool IsAssetBundleLevel(string levelName)
	{
		return GetBundle(levelName) != null;
	}

	public string GetAssetBundleForLevel(string levelName)
	{
		AssetBundleData data = GetBundle(levelName);
		return data != null ? data.bundleName : string.Empty;
	}

	public string GetSharedAssetBundleForLevel(string levelName)
	{
		AssetBundleData data = GetBundle(levelName);
		return data != null ? data.sharedBundleName : string.Empty;
	}

	/// <summary>
	/// Bundles loaded for a level are dropped on restart so they are loaded again.
	/// </summary>
	public void OnRestart()
	{
		foreach (UnityEngine.AssetBundle bundle in AssetBundleRequest.allLoadedBundles.Values)
		{
			if (bundle)
			{
				bundle.Unload(false);
			}
		}
		AssetBundleRequest.allLoadedBundles.Clear();
	}

	private AssetBundleData GetBundle(string levelName)
	{
		if (string.IsNullOrEmpty(levelName))
		{
			return null;
		}
		for (int i = 0; i < allAssetBundles.Count; i++)
		{
			if (allAssetBundles[i] != null && allAssetBundles[i].levelName == levelName)
			{
				return allAssetBundles[i];
			}
		}
		return null;
	}
}
