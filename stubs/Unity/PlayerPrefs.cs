// Stands in for the Unity engine: PlayerPrefs kept in a JSON file.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text.Json;

	public static class PlayerPrefs
	{
		static readonly object s_Lock = new object();
		static Dictionary<string, JsonElement> s_Values;
		static bool s_Dirty;

		/// <summary>
		/// Prefs live in one JSON file, named by UNITY_PLAYERPREFS or else playerprefs.json under
		/// persistentDataPath, whereas Unity keeps them in platform storage such as the Windows
		/// registry.
		/// </summary>
		static string FilePath
		{
			get
			{
				string p = Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS");
				return string.IsNullOrEmpty(p) ? Path.Combine(Application.persistentDataPath, "playerprefs.json") : p;
			}
		}

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_Values == null)
				{
					s_Values = new Dictionary<string, JsonElement>();
					try
					{
						if (File.Exists(FilePath))
							s_Values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? s_Values;
					}
					catch (Exception e) { Console.WriteLine("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
				}
				return s_Values;
			}
		}

		static void Set(string key, object value) { lock (s_Lock) { Values[key] = JsonSerializer.SerializeToElement(value); s_Dirty = true; } }
		public static void SetInt(string key, int value) { Set(key, new Dictionary<string, object> { { "int", value } }); }
		public static void SetFloat(string key, float value) { Set(key, new Dictionary<string, object> { { "float", value } }); }
		public static void SetString(string key, string value) { Set(key, new Dictionary<string, object> { { "string", value ?? "" } }); }

		static bool TryGet(string key, string kind, out JsonElement v)
		{
			lock (s_Lock)
			{
				JsonElement e;
				v = default(JsonElement);
				return key != null && Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Object && e.TryGetProperty(kind, out v);
			}
		}
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { JsonElement v; return TryGet(key, "int", out v) ? v.GetInt32() : defaultValue; }
		public static float GetFloat(string key, float defaultValue) { JsonElement v; return TryGet(key, "float", out v) ? v.GetSingle() : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { JsonElement v; return TryGet(key, "string", out v) ? v.GetString() : defaultValue; }
		public static bool HasKey(string key) { lock (s_Lock) return key != null && Values.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) { if (key != null && Values.Remove(key)) s_Dirty = true; } }
		public static void DeleteAll() { lock (s_Lock) { Values.Clear(); s_Dirty = true; } }
		public static void Save()
		{
			lock (s_Lock)
			{
				if (s_Values == null) return;
				string path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
				File.WriteAllText(path, JsonSerializer.Serialize(s_Values));
				s_Dirty = false;
			}
		}
		internal static void Flush() { if (s_Dirty) Save(); }
		internal static void Reload() { lock (s_Lock) { s_Values = null; s_Dirty = false; } }
	}
}
