using System;
using System.IO;
using UnityEngine;
using Xunit;

// The start as the player runs it: "Loader", "Management", sign-in, the player's data, the tutorial
// and the stronghold, against the server stand-in.
[Collection("Engine")]
public class StartTests : IDisposable
{
	private readonly string dataFile = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + ".json");
	private GameServer.Server server;

	public StartTests()
	{
		Host.Reset();
		server = GameServer.Server.Start(0, dataFile);
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "device-" + Guid.NewGuid().ToString("N"));
	}

	public void Dispose()
	{
		Host.Reset();
		LoadConfigDataRequest.dataLoaded = false;
		server.Stop();
		File.Delete(dataFile);
	}

	private static void StartGame()
	{
		Host.Reset();
		Scenes.Register(NetworkManager.SERVER_URL);
		Host.LoadFirstScene("Loader");
		EngineCollection.StepUntil(() => TutorialsManager.Instance != null
			&& TutorialsManager.Instance.CurrentMode == TutorialsManager.Mode.IN_TUTORIAL
			&& BuildingManager.Instance.GetBuildingLevel(eBuildingType.MANSION) > 0);
	}

	[Fact]
	public void StartReachesTheStrongholdWithThePlayersBuildingsFromTheServer()
	{
		NetworkManager.SERVER_URL = server.Url;
		StartGame();
		Assert.True(NetworkManager.authenticated);
		Assert.Equal("Human_Stronghold", Application.loadedLevelName);
		BuildingData mansion = BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.MANSION);
		Assert.NotNull(mansion);

		// A restart places the same buildings, read back from the server.
		StartGame();
		Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == mansion.Id);
		Assert.Single(BuildingManager.Instance.dataList.FindAll(d => d.Type == eBuildingType.MANSION));
	}

	[Fact]
	public void NewPlayersTutorialWaitsAtTheAgeGate()
	{
		NetworkManager.SERVER_URL = server.Url;
		StartGame();
		Assert.Equal(TutorialsManager.Tutorial.FTUE_SelectFaction, TutorialsManager.Instance.GetCurrentRunningTutorial());

		// Nothing moves on until the player confirms an age.
		for (int i = 0; i < 100; i++)
			Host.Step();
		Assert.Equal(TutorialsManager.Tutorial.FTUE_SelectFaction, TutorialsManager.Instance.GetCurrentRunningTutorial());
		Assert.False(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
	}
}
