/*
 * Caches assets by path in two ordinal-keyed tables: allResources holds async loads started by
 * Preload, and allObjects holds finished results handed out by Load. Load returns a cached object,
 * promotes a finished async load, or loads synchronously from a named asset bundle or Resources,
 * caching whatever it gets, null included. Clear empties both tables, then unloads unused assets
 * and forces a garbage collection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

public static class ResourceManager
{
	private static Dictionary<string, Object> allObjects = new Dictionary<string, Object>(StringComparer.Ordinal);
	private static Dictionary<string, AsyncOperation> allResources = new Dictionary<string, AsyncOperation>(StringComparer.Ordinal);

	public static void Clear ()
	{
		allObjects.Clear ();
		allResources.Clear ();

		Resources.UnloadUnusedAssets ();
		GC.Collect ();
	}

	public static AsyncOperation Preload (string path, string bundleName = null)
	{
		// Must support old codebases which call Preload with a null path
		if (string.IsNullOrEmpty (path)) {
			return null;
		}
		// A path already cached or pending also returns null, so null does not mean the load
		// failed.
		if (!allObjects.ContainsKey (path) && !allResources.ContainsKey (path)) {
			AsyncOperation async = null;
			if (!string.IsNullOrEmpty (bundleName)) {
				AssetBundle bundle;
				if (AssetBundleRequest.allLoadedBundles.TryGetValue (bundleName, out bundle)) {
					if (bundle) {
						// Bundle names are lowercased with prefix and extension: "Slots/Tower"
						// becomes "assets/prefabs/slots/tower.prefab".
						string prefabName = ("assets/prefabs/" + path).ToLower () + ".prefab";
						async = bundle.LoadAssetAsync (prefabName);
					}
				} else {
					Debug.LogError ("Trying to preload " + path + " but assetbundle not loaded :" + bundleName);
					return null;
				}
			} else {
				async = UnityEngine.Resources.LoadAsync (path);
			}
						
			if (async != null) {
				allResources.Add (path, async);
			}
			return async;
		}
		return null;
	}
	
	public static Object Load (string path, string bundleName = null)
	{
		// Must support old codebases which call Load with a null path
		if (string.IsNullOrEmpty (path)) {
			return null;
		}

		Object obj = null;

		if (allObjects.TryGetValue (path, out obj)) {
			return obj;
		}
		
		AsyncOperation asynOp = null;

		// Only a finished request is promoted; an unfinished one falls through to a synchronous
		// load, and its entry is dropped.
		if (allResources.TryGetValue (path, out asynOp) && asynOp.isDone) {
			ResourceRequest res = asynOp as ResourceRequest;
			// Qualified because the bare AssetBundleRequest name here resolves to another type,
			// the one exposing allLoadedBundles.
			UnityEngine.AssetBundleRequest ares = asynOp as UnityEngine.AssetBundleRequest;
			if (res != null) {
				obj = res.asset;
			} else if (ares != null) {
				obj = ares.asset;
			}

			allObjects.Add (path, obj);
			allResources.Remove (path);
			return obj;
		} else {
			if (!string.IsNullOrEmpty (bundleName)) {
				AssetBundle bundle;
				if (AssetBundleRequest.allLoadedBundles.TryGetValue (bundleName, out bundle)) {
					string prefabName = ("assets/prefabs/" + path).ToLower () + ".prefab";
					if (bundle) {
						obj = bundle.LoadAsset (prefabName);
						if (!obj) {
							Debug.LogWarning ("Trying to load " + prefabName + " but it wasn't found");
													
							prefabName = (path).ToLower () + ".prefab";
							obj = bundle.LoadAsset (prefabName);
							if (!obj) {
								Debug.LogWarning ("Trying to load " + prefabName + " but it wasn't found");
							}
						}
					} else {
						Debug.LogWarning ("Bundle was null " + prefabName);
					}
				} else {
					Debug.LogError ("Trying to load " + path + " but assetbundle not loaded :" + bundleName);
				}
			} else {
				obj = UnityEngine.Resources.Load (path);			
			}
			if (asynOp != null) {
				allResources.Remove (path);
			}			
			// A failed load is cached as null, so later calls for that path return null without
			// retrying until Clear.
			allObjects.Add (path, obj);
			return obj;
		}
	}
}
