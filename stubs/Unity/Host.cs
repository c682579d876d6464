// Stands in for the Unity engine: the host's handle on the player loop (what the Unity player does around the game).

namespace UnityEngine
{
	using System;
	using System.Threading;

	/// <summary>The player program and tests drive the engine through this class.</summary>
	public static class Host
	{
		static int s_MainThread = Thread.CurrentThread.ManagedThreadId;
		internal static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == s_MainThread; } }

		/// <summary>Frames per second that Run keeps to by sleeping, unless the game sets Application.targetFrameRate.</summary>
		public static int FrameRate = 60;

		/// <summary>Registers the builder of a scene: it creates the scene's root objects.</summary>
		public static void RegisterScene(string name, Action build) { Engine.s_Scenes[name] = build; if (!Engine.s_BuildScenes.Contains(name)) Engine.s_BuildScenes.Add(name); }
		/// <summary>Sets the build list: a scene's index is its place in this list.</summary>
		public static void SetBuildScenes(params string[] namesByIndex) { Engine.s_BuildScenes.Clear(); Engine.s_BuildScenes.AddRange(namesByIndex); }
		/// <summary>Loads the first scene at once, as the player does at start (no OnLevelWasLoaded for it).</summary>
		public static void LoadFirstScene(string name) { s_MainThread = Thread.CurrentThread.ManagedThreadId; Engine.LoadNow(name, Engine.s_BuildScenes.IndexOf(name), false, true); }
		/// <summary>Registers what a prefab holds: Resources.Load and asset bundles give for this path (or its file name) a
		/// GameObject outside the scene on which build adds the game's components and children (no messages run);
		/// Instantiate copies it. Paths without a builder give an empty placeholder.</summary>
		public static void RegisterPrefab(string path, Action<GameObject> build) { s_Prefabs[path.ToLowerInvariant()] = build; Resources.ClearCache(); }
		/// <summary>Asked for the builder of a prefab path that has none registered (null: an empty placeholder).</summary>
		public static Func<string, Action<GameObject>> PrefabResolver;
		static readonly System.Collections.Generic.Dictionary<string, Action<GameObject>> s_Prefabs = new System.Collections.Generic.Dictionary<string, Action<GameObject>>();
		internal static Action<GameObject> FindPrefab(string path)
		{
			Action<GameObject> b;
			string p = (path ?? "").ToLowerInvariant();
			if (s_Prefabs.TryGetValue(p, out b)) return b;
			string file = System.IO.Path.GetFileNameWithoutExtension(p);
			foreach (var kv in s_Prefabs) if (System.IO.Path.GetFileNameWithoutExtension(kv.Key) == file) return kv.Value;
			return PrefabResolver != null ? PrefabResolver(path) : null;
		}
		/// <summary>True once Application.Quit was called.</summary>
		public static bool Quitting { get { return Application.s_Quitting; } }
		/// <summary>Runs one frame (no sleep).</summary>
		public static void Step() { s_MainThread = Thread.CurrentThread.ManagedThreadId; Engine.Frame(); }
		/// <summary>Runs frames until Application.Quit or until the seconds pass (real time; &lt;= 0 means no limit), calling
		/// beforeFrame ahead of each (the host's input). 0 when the time ran out, 1 after Quit.</summary>
		public static int Run(float seconds, Action beforeFrame = null)
		{
			s_MainThread = Thread.CurrentThread.ManagedThreadId;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!Application.s_Quitting && (seconds <= 0 || clock.Elapsed.TotalSeconds < seconds))
			{
				double start = clock.Elapsed.TotalSeconds;
				if (beforeFrame != null) beforeFrame();
				Engine.Frame();
				int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : FrameRate;
				double left = 1.0 / Math.Max(1, fps) - (clock.Elapsed.TotalSeconds - start);
				if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
			}
			return Application.s_Quitting ? 1 : 0;
		}
		/// <summary>Moves the clock forward without sleeping: realtimeSinceStartup at once, Time.time and deltaTime with the next frame.</summary>
		public static void Advance(float seconds) { Time.Advance(seconds); }
		/// <summary>Sets the touches Input reports from now on (none by default).</summary>
		public static void SetTouches(params Touch[] touches) { Input.s_Touches.Clear(); if (touches != null) Input.s_Touches.AddRange(touches); }
		/// <summary>Presses or releases a key or mouse button (KeyCode.Mouse0..); GetKeyDown/Up hold for the next frame.</summary>
		public static void SetKey(KeyCode key, bool down) { Input.SetKey(key, down); }
		/// <summary>Moves the mouse pointer Input reports.</summary>
		public static void SetMousePosition(Vector3 position) { Input.mousePosition = position; }
		/// <summary>Sends OnApplicationPause(paused) to every active behaviour.</summary>
		public static void Pause(bool paused) { Engine.BroadcastAll("OnApplicationPause", paused); }
		/// <summary>Destroys every object of the scenes and forgets the loaded assets (one the game still holds stays usable) and clears engine state (scenes, prefabs, time, quit flag, coroutines, input), as after a restart: PlayerPrefs are saved and read back from their file.</summary>
		public static void Reset()
		{
			Engine.Reset();
			Time.Reset();
			Application.s_Quitting = false;
			Application.s_LoadedLevel = -1;
			Application.s_LoadedLevelName = "";
			Resources.ClearCache();
			s_Prefabs.Clear();
			PrefabResolver = null;
			PlayerPrefs.Flush();
			PlayerPrefs.Reload();
			Input.Reset();
		}
	}
}
