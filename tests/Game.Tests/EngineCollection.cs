using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

// Engine and game state are global: tests that touch them run one at a time in this collection.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection
{
	// The engine reads these at first use: keep PlayerPrefs and data out of the user's home.
	[ModuleInitializer]
	internal static void UseTempData()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("UNITY_DATA_DIR", dir);
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(dir, "playerprefs.json"));
		AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { Directory.Delete(dir, true); } catch (IOException) { } };
	}

	/// <summary>Runs frames until done, for five generous minutes at most (machines are shared and slow at times).</summary>
	internal static void StepUntil(Func<bool> done)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!done() && watch.Elapsed < TimeSpan.FromMinutes(5))
		{
			Host.Step();
			Thread.Sleep(5);
		}
	}
}
