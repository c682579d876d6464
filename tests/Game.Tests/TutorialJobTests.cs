using System;
using UnityEngine;
using Xunit;

// A new player's tutorial as the player goes through it by taps, kept on the server stand-in.
[Collection("Engine")]
public class TutorialJobTests
{
	// Waits for the guide to speak the line, lets it come to rest and taps it away.
	static void Dismiss(string line)
	{
		EngineCollection.StepUntil(() => TutorialsManager.Instance.GuideScreen != null
			&& TutorialsManager.Instance.GuideScreen.tutorialTextLbl.text == Language.Get(line, "Tutorial"));
		Host.Step();
		Taps.Tap("Tutorial_Human");
	}

	[Fact]
	public void NewPlayerPassesTheAgeGateAndTheGuideStepsOnWithTapsToTheNaming()
	{
		using (GameSession s = new GameSession())
		{
			// The tutorial waits at the age gate: Continue takes no tap until an age is typed and
			// the box ticked.
			EngineCollection.StepUntil(() => Taps.Find("AgeGatingUI/ContinueBtn") != null);
			Assert.Throws<InvalidOperationException>(() => Taps.Tap("AgeGatingUI/ContinueBtn"));
			Taps.Type("AgeGatingUI/labelInput", "30");
			Host.Step();
			Assert.Throws<InvalidOperationException>(() => Taps.Tap("AgeGatingUI/ContinueBtn"));
			Taps.Tap("AgeGatingUI/CheckBox");
			Host.Step();
			Taps.Tap("AgeGatingUI/ContinueBtn");

			// With the gate gone the HUD is back; the guide greets the new captain and tells the story,
			// a tap each; then the naming opens.
			Dismiss("HUMAN_TUTORIAL_01");
			Assert.True(HUDPanel.instance.gameObject.activeInHierarchy);
			Dismiss("HUMAN_TUTORIAL_02");
			EngineCollection.StepUntil(() => UnityEngine.Object.FindObjectOfType<PlayerNaming>() != null);
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
			Assert.Equal(TutorialsManager.Tutorial.FTUE_Narrative, TutorialsManager.Instance.GetCurrentRunningTutorial());
			s.Settle();

			// Coming back, the age and the faction are kept; the story starts again.
			s.Restart();
			Assert.True(GameManager.Instance.IsValidAge());
			Assert.Equal(Faction.HUMANS, GameManager.Instance.Faction);
			Assert.True(TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_SelectFaction));
			Dismiss("HUMAN_TUTORIAL_01");
		}
	}
}
