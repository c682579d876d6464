using Xunit;
using UnityEngine;

// The start as the player runs it: "Loader", "Management", sign-in, the player's data, the tutorial
// and the stronghold, against the server stand-in.
[Collection("Engine")]
public class StartTests
{
	[Fact]
	public void StartReachesTheStrongholdWithThePlayersBuildingsFromTheServer()
	{
		using (GameSession session = new GameSession())
		{
			Assert.True(NetworkManager.authenticated);
			Assert.Equal("Human_Stronghold", Application.loadedLevelName);
			BuildingData mansion = BuildingManager.Instance.dataList.Find(d => d.Type == eBuildingType.MANSION);
			Assert.NotNull(mansion);

			// A restart places the same buildings, read back from the server.
			session.Restart();
			Assert.Contains(BuildingManager.Instance.dataList, d => d.Id == mansion.Id);
			Assert.Single(BuildingManager.Instance.dataList.FindAll(d => d.Type == eBuildingType.MANSION));
		}
	}

	[Fact]
	public void NewPlayersTutorialWaitsAtTheAgeGate()
	{
		using (new GameSession())
		{
			Assert.Equal(TutorialsManager.Tutorial.FTUE_SelectFaction, TutorialsManager.Instance.GetCurrentRunningTutorial());

			// Nothing moves on until the player confirms an age.
			for (int i = 0; i < 100; i++)
				Host.Step();
			Assert.Equal(TutorialsManager.Tutorial.FTUE_SelectFaction, TutorialsManager.Instance.GetCurrentRunningTutorial());
			Assert.False(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
		}
	}

	[Fact]
	public void CompletedTutorialsAreKeptOnTheServer()
	{
		using (new GameSession(veteran: true))
		{
			Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End));
			Assert.NotEqual(TutorialsManager.Mode.IN_TUTORIAL, TutorialsManager.Instance.CurrentMode);
		}
	}
}
