using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A new player's tutorial as the player goes through it, kept on the server stand-in.
[Collection("Engine")]
public class TutorialJobTests
{
	[Fact]
	public void NewPlayersTutorialMovesOnPastTheAgeGateAndKeepsItsProgress()
	{
		using (GameSession s = new GameSession())
		{
			EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectOfType<AgeGatingUI>() != null);
			AgeGatingUI gate = UnityEngine.Object.FindObjectOfType<AgeGatingUI>();
			// The panel's tick mark starts hidden.
			gate.CheckLabel.SetActive(false);

			// The player types an age, ticks the box and continues, as the panel's widgets call it.
			gate.labelInput.value = "30";
			gate.AgeText.text = "30";
			gate.OnAgeTextChange();
			gate.OnClickCheckLabel();
			Host.Step();
			Assert.True(gate.ContinueBtn.isEnabled);
			gate.OnClickContinue();
			EngineCollection.StepUntil(() => TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
			TutorialsManager.Tutorial next = TutorialsManager.Instance.GetCurrentRunningTutorial();
			Assert.NotEqual(TutorialsManager.Tutorial.FTUE_SelectFaction, next);
			s.Settle();

			s.Restart();
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
			Assert.NotEqual(TutorialsManager.Tutorial.FTUE_SelectFaction, TutorialsManager.Instance.GetCurrentRunningTutorial());
			Assert.True(GameManager.Instance.IsValidAge());
		}
	}

	[Fact]
	public void ShowMeHowTurnsToTheBuildingAndPointsTheWayToItsUpgrade()
	{
		using (GameSession s = new GameSession(veteran: true))
		{
			s.Settle();
			List<TutorialElementDescriptor> pointed = new List<TutorialElementDescriptor>();
			Action<Tuple<TutorialElementDescriptor, TutorialElementDescriptor>, bool> added = (highlight, blue) => pointed.Add(highlight.First);
			TutorialsManager.onElementHighlightAdded += added;
			try
			{
				EngineCollection.StepUntil(() => Building.GetBuilding(eBuildingType.DISTILLERY) != null);
				Building distillery = Building.GetBuilding(eBuildingType.DISTILLERY);
				ImportantMessage message = GUIManager.Instance.ShowImportantMessage("UPGRADE_DISTILLERY", ShowMeHowManager.ShowMeHow.UpgradeBuilding, eBuildingType.DISTILLERY);
				UICamera.Click(message.showMeHowButton);
				EngineCollection.StepUntil(() => pointed.Count == 1);

				// The distillery is pointed at and the camera turns to it.
				Assert.Equal(eHLElement.BUILDING, pointed[0].element);
				Assert.Equal(eBuildingType.DISTILLERY, pointed[0].buildingType);
				Assert.Equal(distillery.transform.position.x, RtsCamera.instance.LookAt.x, 1);
				Assert.Equal(distillery.transform.position.z, RtsCamera.instance.LookAt.z, 1);

				// The player taps it: the guide points at the upgrade button.
				distillery.OnPress();
				distillery.OnRelease();
				EngineCollection.StepUntil(() => pointed.Count == 2);
				Assert.Equal(PanelContainer.ContainerID.RADIAL_MENU, GUIManager.Instance.CurrentInGamePanelID);
				Assert.Equal(eHLElement.UPGRADE_BUILDING_BUTTON, pointed[1].element);
			}
			finally
			{
				TutorialsManager.onElementHighlightAdded -= added;
			}
		}
	}
}
