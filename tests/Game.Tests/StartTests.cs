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
	public void AVeteransStrongholdLoadsBehindTheLoadingScreenWhichGivesWayToTheHud()
	{
		using (new GameSession(veteran: true))
		{
			Assert.False(TutorialsManager.Instance.AnyMainTutorialsLeftToDo());
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End));

			EngineCollection.StepUntil(() => !GUIManager.Instance.loadingScreen.gameObject.activeSelf);
			Assert.True(HUDPanel.instance.gameObject.activeInHierarchy);
			Assert.Equal(HUDPanel.Layer.STRONGHOLD, HUDPanel.instance.CurrentLayer);
			Assert.NotNull(Taps.Find("Stronghold_Layer/SettingsButton"));
		}
	}
}
