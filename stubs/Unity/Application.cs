// Stands in for the Unity engine: Application, Time, Debug (log callbacks), Screen, SystemInfo and their enums.

namespace UnityEngine
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }
	public sealed class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		[ThreadStatic] static bool s_InLog;

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			if (s_InLog) return;
			s_InLog = true;
			try
			{
				if (logMessageReceivedThreaded != null) logMessageReceivedThreaded(condition, stackTrace, type);
				if (Host.IsMainThread)
				{
					if (logMessageReceived != null) logMessageReceived(condition, stackTrace, type);
				}
			}
			catch (Exception e) { Console.WriteLine("Exception in a log handler: " + e); }
			finally { s_InLog = false; }
		}

		internal static int s_LoadedLevel = -1;
		internal static string s_LoadedLevelName = "";
		internal static bool s_Quitting;
		public static string loadedLevelName { get { return s_LoadedLevelName; } }
		public static void LoadLevel(string name) { Engine.QueueScene(name, -1, false); }
		public static void LoadLevelAdditive(string name) { Engine.QueueScene(name, -1, true); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.QueueScene(name, -1, false, true); }
		public static AsyncOperation LoadLevelAsync(int index) { return Engine.QueueScene(null, index, false, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.QueueScene(name, -1, true, true); }

		/// <summary>
		/// Runs OnApplicationQuit and saves PlayerPrefs but ends nothing itself, unlike Unity in a
		/// player, where Quit closes the application; a second call does nothing.
		/// </summary>
		public static void Quit()
		{
			if (s_Quitting) return;
			s_Quitting = true;
			Engine.BroadcastAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}
		/// <summary>
		/// Only prints the URL to the console, unlike Unity, which hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("Application.OpenURL: " + url); }

		/// <summary>
		/// Every path sits under one root, UNITY_DATA_DIR or .unityplayer in the user profile, and
		/// each getter creates its folder; in Unity, dataPath and streamingAssetsPath point into
		/// the installed game.
		/// </summary>
		static string Dir(string sub)
		{
			string root = Environment.GetEnvironmentVariable("UNITY_DATA_DIR");
			if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".unityplayer");
			string d = sub.Length == 0 ? root : Path.Combine(root, sub);
			Directory.CreateDirectory(d);
			return d;
		}
		public static string persistentDataPath { get { return Dir("persistent"); } }
		public static string dataPath { get { return Dir("data"); } }
		public static string streamingAssetsPath { get { return Dir("StreamingAssets"); } }

		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		/// <summary>
		/// Reports Android unless engine code sets it, where Unity reports the platform the player
		/// runs on.
		/// </summary>
		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.Android;
		public static string version { get { return Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0"; } }
		public static string bundleIdentifier { get { return Environment.GetEnvironmentVariable("UNITY_BUNDLE_ID") ?? "com.unity.player"; } }
		/// <summary>
		/// Language and reachability start as fixed values, English and a local network, rather
		/// than being read from the device as in Unity.
		/// </summary>
		public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
		public static NetworkReachability internetReachability { get; internal set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
	}

	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_Offset, s_LastReal, s_PendingAdvance;
		static float s_Time, s_Unscaled, s_Delta, s_UnscaledDelta, s_LevelLoadTime, s_Fixed;
		static int s_Frame;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_Delta; } }
		public static float unscaledTime { get { return s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)(s_Clock.Elapsed.TotalSeconds + s_Offset); } }
		public static int frameCount { get { return s_Frame; } }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		internal static float maximumDeltaTime = 1f / 3f;

		internal static void BeginFrame()
		{
			double real = s_Clock.Elapsed.TotalSeconds + s_Offset;
			double d = real - s_LastReal - s_PendingAdvance;
			s_LastReal = real;
			if (s_Frame == 0) d = fixedDeltaTime;
			if (d > maximumDeltaTime) d = maximumDeltaTime;
			if (d < 0) d = 0;
			d += s_PendingAdvance;
			s_PendingAdvance = 0;
			s_Frame++;
			s_UnscaledDelta = (float)d;
			s_Unscaled += s_UnscaledDelta;
			s_Delta = s_UnscaledDelta * timeScale;
			s_Time += s_Delta;
			s_Fixed = s_Time;
		}
		internal static void Advance(float seconds) { s_Offset += seconds; s_PendingAdvance += seconds; }
		internal static void LevelLoaded() { s_LevelLoadTime = s_Time; }
		internal static void Reset()
		{
			s_Offset = 0; s_PendingAdvance = 0; s_LastReal = s_Clock.Elapsed.TotalSeconds; s_Time = s_Unscaled = s_Delta = s_UnscaledDelta = s_LevelLoadTime = s_Fixed = 0; s_Frame = 0; timeScale = 1f;
		}
	}

	public static class Debug
	{
		static readonly object s_Lock = new object();

		internal static void Write(LogType type, object message, string stack)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_Lock)
			{
				string prefix = type == LogType.Log ? "" : type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ";
				Console.WriteLine(prefix + text + (type == LogType.Exception || type == LogType.Error ? "\n" + stack : ""));
			}
			Application.RaiseLog(text, stack, type);
		}
		static string Stack(bool lines = false) { return Trim(new StackTrace(2, lines).ToString()); }

		// the engine's own reflection frames say nothing about the game's code
		static string Trim(string trace)
		{
			var lines = trace.Split('\n');
			return string.Join("\n", Array.FindAll(lines, l => !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains("UnityEngine.Engine.") && !l.Contains("UnityEngine.Application.RaiseLog") && !l.Contains("UnityEngine.Debug.")));
		}

		public static void Log(object message) { Write(LogType.Log, message, Stack()); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, Stack()); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, Stack()); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, Stack()); }
		public static void LogError(object message) { Write(LogType.Error, message, Stack(true)); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, Stack(true)); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, Trim(exception.ToString()));
		}
		public static void Break() { }
		public static void DebugBreak() { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1280 by 720 unless engine code changes these fields, where Unity reports the
		/// real display size.
		/// </summary>
		internal static int s_Width = 1280, s_Height = 720;
		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "Stand-in player (" + System.Runtime.InteropServices.RuntimeInformation.OSArchitecture + ")"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string deviceUniqueIdentifier
		{
			get
			{
				string s = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
				if (!string.IsNullOrEmpty(s)) return s;
				byte[] h = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
			}
		}
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// Graphics values describe a null device with no memory, while Unity reports the actual
		/// GPU.
		/// </summary>
		public static int graphicsMemorySize { get { return 0; } }
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int maxTextureSize { get { return 4096; } }
	}
}
