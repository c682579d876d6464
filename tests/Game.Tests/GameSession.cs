using System;
using System.Collections;
using System.Reflection;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// A player on a device of its own, against a server stand-in of its own: starts the game as the
/// player does ("Loader" and on) and runs frames until the stronghold is up. A veteran is a player
/// whose tutorials were completed through TutorialsManager and who started again. An exception the
/// game logs on the way fails the test when the session ends.
/// </summary>
internal sealed class GameSession : IDisposable
{
	internal readonly GameServer.Server Server;
	private readonly string dataFile = Path.Combine(Path.GetTempPath(), "session-" + Guid.NewGuid().ToString("N") + ".json");
	private readonly System.Collections.Generic.List<string> exceptions = new System.Collections.Generic.List<string>();

	internal GameSession(bool veteran = false)
	{
		Application.logMessageReceived += OnLog;
		Host.Reset();
		LoadConfigDataRequest.dataLoaded = false;
		Server = GameServer.Server.Start(0, dataFile);
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "device-" + Guid.NewGuid().ToString("N"));
		NetworkManager.SERVER_URL = Server.Url;
		Start();
		if (!veteran)
			return;
		CompleteTutorials();
		Restart();
	}

	/// <summary>Completes, through TutorialsManager, every tutorial the player has left.</summary>
	internal static void CompleteTutorials()
	{
		foreach (TutorialsManager.Tutorial tutorial in Enum.GetValues(typeof(TutorialsManager.Tutorial)))
		{
			string name = tutorial.ToString();
			Type type = typeof(TutorialsManager).Assembly.GetType(name.Contains("FTUE") ? name : "Tutorial" + name);
			if (type != null && !TutorialsManager.Instance.IsTutorialComplete(tutorial))
				TutorialsManager.Instance.CompleteTutorial((TutorialBase)Activator.CreateInstance(type));
		}
	}

	/// <summary>Four minutes without a touch bring the idle dialog; its OK restarts the game.</summary>
	internal static void RestartWhenIdle()
	{
		Host.Advance(241f);
		EngineCollection.StepUntil(() => RestartDialog.instance != null);
		Taps.Tap("RestartDialog/OkButton");
		Assert.Null(RestartDialog.instance);
		Restarted();
	}

	/// <summary>Runs frames through the game's own restart until the game is back, with one GameManager.</summary>
	internal static void Restarted()
	{
		Assert.True(GameManager.ApplicationIsRestarting);
		EngineCollection.StepUntil(() => !GameManager.ApplicationIsRestarting);
		Started();
		Assert.Single(UnityEngine.Object.FindObjectsOfType<GameManager>());
	}

	/// <summary>Starts the game again on the same device, as after closing the app.</summary>
	internal void Restart()
	{
		EngineCollection.StepUntil(() => QueueEmpty());
		Start();
	}

	private static void Start()
	{
		Host.Reset();
		// A fresh app starts with empty static caches and a free building grid.
		ResourceManager.Clear();
		((IDictionary)typeof(Cache).GetField("s_Entries", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		BlockerManager.grid.Reset();
		Scenes.Register(NetworkManager.SERVER_URL);
		Host.LoadFirstScene("Loader");
		Started();
	}

	private static void Started()
	{
		// A new player's tutorial starts; a veteran's game waits for a tip's moment, or has none left.
		EngineCollection.StepUntil(() => TutorialsManager.Instance != null && TutorialsManager.Instance.m_ProgressLoaded
			&& (TutorialsManager.Instance.CurrentMode == TutorialsManager.Mode.IN_TUTORIAL
				|| !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			&& BuildingManager.Instance.GetBuildingLevel(eBuildingType.MANSION) > 0);
	}

	/// <summary>The calls the server stand-in handles from now on (locked while read).</summary>
	internal System.Collections.Generic.List<string> Calls()
	{
		System.Collections.Generic.List<string> calls = new System.Collections.Generic.List<string>();
		Server.Log = line => { lock (calls) calls.Add(line); };
		return calls;
	}

	/// <summary>Runs frames until the game has sent every request and had its answer.</summary>
	internal void Settle()
	{
		EngineCollection.StepUntil(() => QueueEmpty());
	}

	// The requests the game still has to send or to hear back from.
	private static bool QueueEmpty()
	{
		FieldInfo queue = typeof(NetworkManager).GetField("m_NetworkQueue", BindingFlags.Instance | BindingFlags.NonPublic);
		return ((ICollection)queue.GetValue(NetworkManager.Instance)).Count == 0;
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception)
			exceptions.Add(condition + "\n" + stackTrace);
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Host.Reset();
		LoadConfigDataRequest.dataLoaded = false;
		Server.Stop();
		File.Delete(dataFile);
		if (exceptions.Count > 0)
			throw new Xunit.Sdk.XunitException("The game logged " + exceptions.Count + " exception(s); the first:\n" + exceptions[0]);
	}
}
