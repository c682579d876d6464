using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Loads one asset bundle by name from the app's StreamingAssets and registers it in
/// allLoadedBundles, where the game's loaders look bundles up by name. OnLoaded fires once it is
/// there.
/// </summary>
public class AssetBundleRequest : MonoBehaviour
{
	public static Dictionary<string, AssetBundle> allLoadedBundles = new Dictionary<string, AssetBundle>(StringComparer.Ordinal);

	public event Action<AssetBundleRequest> OnLoaded;

	private string m_BundleName = string.Empty;
	private AssetBundle m_Bundle;
	private bool m_Loading;
	private bool m_Cancelled;

	public void Initialize(string bundleName)
	{
		m_BundleName = bundleName ?? string.Empty;
		m_Cancelled = false;
	}

	/// <summary>
	/// Starts loading unless it already runs; a bundle loaded before is reused at once.
	/// </summary>
	public void LoadBundleAsync()
	{
		if (m_Loading)
			return;

		m_Cancelled = false;
		if (allLoadedBundles.TryGetValue(m_BundleName, out m_Bundle))
		{
			Loaded();
			return;
		}

		m_Loading = true;
		StartCoroutine(LoadBundle());
	}

	private IEnumerator LoadBundle()
	{
		// Loading never finishes in the frame it was asked for.
		yield return null;
		if (m_Cancelled)
		{
			m_Loading = false;
			yield break;
		}

		AssetBundle bundle;
		if (!allLoadedBundles.TryGetValue(m_BundleName, out bundle))
		{
			bundle = AssetBundle.LoadFromFile(GetBundlePath(m_BundleName));
			allLoadedBundles[m_BundleName] = bundle;
		}
		m_Bundle = bundle;
		m_Loading = false;
		Loaded();
	}

	private void Loaded()
	{
		Debug.Log("AssetBundleRequest: bundle " + m_BundleName + (m_Bundle != null ? " loaded" : " missing, using Resources"));
		if (OnLoaded != null)
			OnLoaded(this);
	}

	public static string GetBundlePath(string bundleName)
	{
		return Application.streamingAssetsPath + "/" + bundleName;
	}

	/// <summary>
	/// True once the bundle is registered, so nothing is left to download.
	/// </summary>
	public bool IsCached()
	{
		return allLoadedBundles.ContainsKey(m_BundleName);
	}

	public float GetProgress()
	{
		return IsCached() ? 1f : 0f;
	}

	public void CancelDownload()
	{
		m_Cancelled = true;
		m_Loading = false;
		StopAllCoroutines();
	}

	/// <summary>
	/// The named asset of the bundle, or of Resources when the bundle has none (a scene bundle
	/// holds no assets: its scenes load by name once the bundle is loaded).
	/// </summary>
	public Object LoadResource(string resourceName)
	{
		if (string.IsNullOrEmpty(resourceName))
			return null;

		Object asset = null;
		if (m_Bundle != null)
			asset = m_Bundle.LoadAsset(resourceName);
		if (asset == null)
			asset = Resources.Load(resourceName);
		return asset;
	}

	/// <summary>
	/// Releases the bundle and takes it off allLoadedBundles; with unloadAllLoadedObjects the
	/// assets taken from it go too.
	/// </summary>
	public void Unload(bool unloadAllLoadedObjects)
	{
		if (m_Bundle != null)
			m_Bundle.Unload(unloadAllLoadedObjects);
		allLoadedBundles.Remove(m_BundleName);
		m_Bundle = null;
	}
}
