/*
 * A tutorial hint for the daily card game that Run moves through one step per frame. It waits at
 * step 0 until OnHintClicked sees its own hint type. Steps 1 and 2 each show one guide text and
 * wait for a click on a given element. Step 3 marks the hint complete. Each advance also clears
 * the manager's highlights and recorded clicks, so a click recorded during one step cannot satisfy
 * the next one.
 */
using UnityEngine;

public class HintDailyCardGame : HintBase {
	
	private int currentStep;
	/// <summary>
	/// Both counters start at 0, so step 0 shows nothing; a guide is shown only on the first frame
	/// where currentStep has moved past displayedStep.
	/// </summary>
	private int displayedStep; // having a displayedStep and a currentStep to avoid displaying the same tutorial instructions multiple times
	protected TutorialElementDescriptor toCheckAdvancement;

	protected void AdvanceStep()
	{
		AdvanceStep(1);
	}
     
	/// <summary>
	/// Without a TutorialsManager instance nothing changes, so the hint stays on its current step.
	/// </summary>
	protected void AdvanceStep(int amount){		
		if(TutorialsManager.Instance != null){
			currentStep += amount;
			TutorialsManager.Instance.ClearHighlights();
			TutorialsManager.Instance.ClearClickedElements();		
		}
	}

	public override TutorialsManager.Hint GetHintType() {
		return TutorialsManager.Hint.NONE;
	}
	
	public override bool IsReadyToStart() {
		return false;
	}
	
	public override void Start() {
		 // The descriptor is created here, and Run reads it from step 1 on, so Start must run
		 // before the hint reaches step 1.
		 toCheckAdvancement = new TutorialElementDescriptor();
		 
		 base.Start();
		 if(TutorialsManager.Instance != null) {
			TutorialsManager.Instance.HighlightHint(GetHintType());
		 }
	}	
	
	public override void OnHintClicked(TutorialsManager.Hint hint) 
	{
		base.OnHintClicked(hint);
        
		// Only a click on this hint's own type moves it from step 0 to step 1; other hints only
		// reach the base handler.
		if(hint == GetHintType()){
			AdvanceStep();
			if(TutorialsManager.Instance != null){
				TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
			}
		}
	}
	
	public override void Run() {
		base.Run();
		switch (currentStep) {
					
			case 0:
				break;

			case 1:
				toCheckAdvancement.Clear();
			    toCheckAdvancement.element = eHLElement.DAILYCARD;
                 
                // The click check comes first, so a daily card click moves on without showing the
                // guide again; otherwise the guide is shown once, on the first frame of the step.
                if ( TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement)) {                   
                    AdvanceStep();
                } else if (displayedStep < currentStep){
                    // make the card window appear over the messages window so we can see it
                    if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CARD_GAME && GUIManager.Instance.GetCurrentInGameWindow() != null) {
                        // The depth change applies only while the card game panel is the current
                        // in-game panel and a window exists.
                        GUIManager.Instance.GetCurrentInGameWindow().depth = 48;
                    }
					TutorialsManager.Instance.ShowTutorialGuide("HINT_DAILY_CARD_GAME_01");
                    displayedStep = currentStep;
                }
				break;
			
			case 2:
				toCheckAdvancement.Clear();
			    toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
			
				if (TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement)) {
					AdvanceStep();
				} else if (displayedStep < currentStep){
					TutorialsManager.Instance.ShowTutorialGuide("HINT_DAILY_CARD_GAME_02");
                    displayedStep = currentStep;
				}
                break;

            case 3:					
				isComplete = true;
			    // Syncing displayedStep keeps the guide check from firing again once the hint is
			    // complete.
			    displayedStep = currentStep;
				break;
		}
	}
	
	public override void OnComplete() 
	{
		if(TutorialsManager.Instance != null){
			TutorialsManager.Instance.RemoveHintHighlight(GetHintType());
		}
	}
}
