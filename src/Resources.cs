/*
 * Shadows UnityEngine.Resources for unqualified calls, memoizing Load results per path, nulls
 * included. ClearCache destroys every cached non-null object; UnloadAsset drops the asset's entry
 * before unloading it.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Resources
{
	private static Dictionary<string, Object> cachedObjects = new Dictionary<string, Object>(64);

	public static void ClearCache()
	{
		foreach (Object obj in cachedObjects.Values)
		{
			if (obj != null)
			{
				GameObject.Destroy(obj);
			}
		}
		cachedObjects.Clear();
	}
	
	public static Object Load(string path)
	{
		Object temp;
		if (cachedObjects.TryGetValue(path, out temp) == false)
		{
			temp = UnityEngine.Resources.Load(path);
			cachedObjects.Add(path, temp);
		}
		return temp;
	}
	
	/// <summary>
	/// Shares the path-only cache with the other overload, so a path cached first as one type
	/// returns that object for any type.
	/// </summary>
	public static Object Load(string path, System.Type systemTypeInstance)
	{
		Object temp;
		if (cachedObjects.TryGetValue(path, out temp) == false)
		{
			temp = UnityEngine.Resources.Load(path, systemTypeInstance);
			cachedObjects.Add(path, temp);
		}
		return temp;
	}
		
	public static void UnloadAsset(Object assetToUnload)
	{
		foreach(KeyValuePair<string, Object> kvp in cachedObjects)
		{
			if (kvp.Value != assetToUnload)
				continue;
			
			// Breaking right after Remove keeps the enumerator from advancing over a modified
			// dictionary, which would throw.
			cachedObjects.Remove(kvp.Key);
			break;
		}
		UnityEngine.Resources.UnloadAsset(assetToUnload);
	}
	
	public static AsyncOperation UnloadUnusedAssets()
	{
		return UnityEngine.Resources.UnloadUnusedAssets ();
	}
}
