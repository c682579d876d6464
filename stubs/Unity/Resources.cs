// Stands in for the Unity engine: Resources (blank placeholders for art, text files from UNITY_RESOURCES_DIR) and TextAsset.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		internal static void ClearCache() { s_Cache.Clear(); }

		static byte[] ReadText(string path)
		{
			string root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_DIR");
			if (string.IsNullOrEmpty(root) || !Directory.Exists(root)) return null;
			string full = Path.Combine(root, path);
			if (File.Exists(full)) return File.ReadAllBytes(full);
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			string f = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(x => x).FirstOrDefault();
			return f == null ? null : File.ReadAllBytes(f);
		}

		// A blank stand-in for an asset of the given type (prefabs become empty GameObjects outside the scene).
		internal static Object Placeholder(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(TextAsset))
			{
				byte[] b = ReadText(path);
				return b == null ? null : new TextAsset(b) { name = name };
			}
			if (type == typeof(Object))
			{
				byte[] b = ReadText(path);
				if (b != null) return new TextAsset(b) { name = name };
				type = typeof(GameObject);
			}
			// Unlike Unity, which returns null when no asset exists at the path, a GameObject
			// request always yields a new empty GameObject, and a component request adds that
			// component when no prefab builder is found.
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				Action<GameObject> build = Host.FindPrefab(path);
				GameObject go = new GameObject(name, true, type == typeof(RectTransform));
				if (build != null)
				{
					bool was = Engine.BuildingAsset;
					Engine.BuildingAsset = true;
					try { build(go); } catch (Exception e) { Debug.LogException(e); }
					finally { Engine.BuildingAsset = was; }
				}
				if (type == typeof(GameObject)) return go;
				Component c = go.GetComponent(type);
				if (c == null && build == null && !type.IsAbstract) c = go.AddComponent(type);
				return c;
			}
			// Other concrete Object types likewise come back as blank instances rather than null.
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
			Object o;
			try { o = (Object)Activator.CreateInstance(type, true); } catch { return null; }
			o.name = name;
			return o;
		}

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string key = systemTypeInstance.FullName + ":" + path;
			Object o;
			if (s_Cache.TryGetValue(key, out o) && o) return o;
			o = Placeholder(path, systemTypeInstance);
			if (o != null) s_Cache[key] = o;
			return o;
		}
		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync(string path, Type type)
		{
			var r = new ResourceRequest { m_Asset = Load(path, type) };
			r.Finish();
			return r;
		}
		public static void UnloadAsset(Object assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
	}
}
