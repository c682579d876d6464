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
			EngineCollection.StepUntil(() => Object.FindObjectOfType<AgeGatingUI>() != null);
			AgeGatingUI gate = Object.FindObjectOfType<AgeGatingUI>();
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
}
