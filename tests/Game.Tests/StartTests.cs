using System.Collections.Generic;
using System.Linq;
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

	[Fact]
	public void TapsKeepTheGameFromGoingIdleSoItsRequestsStillGoOutAfterFourMinutes()
	{
		using (GameSession session = new GameSession(veteran: true))
		{
			List<string> sent = session.Calls();

			EngineCollection.StepUntil(() => Taps.Find("Stronghold_Layer/SettingsButton") != null);
			// Five minutes of the frame clock with a tap a minute: the settings opened and closed.
			for (int minute = 0; minute < 5; minute++)
			{
				Host.Advance(60f);
				Taps.Tap("Stronghold_Layer/SettingsButton");
				Taps.Tap("SettingsWindow/CloseButton");
			}
			Assert.Null(RestartDialog.instance);

			// The shield's bar goes online for battles, and the request reaches the server.
			Taps.Tap("HUD/immunity");
			EngineCollection.StepUntil(() => { lock (sent) return sent.Any(l => l.Contains("/activate_pvp/")); });
			lock (sent)
				Assert.Contains(sent, l => l.Contains("/activate_pvp/"));

			// Four minutes without a touch, though, and the game asks for a restart, which a tap gives.
			GameSession.RestartWhenIdle();
		}
	}
}
