/*
 * Scripted consumable tutorial that pauses the raid, animates a decorative indicator onto the ship
 * support item slot, grants the item and then starts the raid again. Run walks steps 0 to 8, and
 * step 3 skips step 4 with AdvanceStep(2). The indicator, target, item and the two particle fields
 * carry objects from one step to the next. IsComplete returns true unconditionally.
 */
using UnityEngine;

public class TutorialBombardmentConsumable : TutorialBase 
{
	/// <summary>
	/// Created in step 1 and kept until step 6 destroys its GameObject.
	/// </summary>
	private ConsumableTutorial indicator;
	private Transform target;
	private PlaceableItem item;
	GameObject poofParticle;
	GameObject slotParticle;

    public TutorialBombardmentConsumable() {}

    public override int GetPriority() { return 9000; }
 
    public override bool IsComplete()
    {
        return true;
    }

    public override void PrepareFirstRun()
	{
		// With a zero StartDelay, AllowRunFromTime equals the start time, so Run may proceed right
		// away.
		StartDelay = 0;
		StartTime = Time.time;
		ShouldAbort = false;
		CurrentTutorialStep = 0;
		
		// Grants one ship support consumable and hides the battle panel until step 5 shows it
		// again.
		UnitManager.Instance.UnlockConsumable(PowerupType.ShipSupport, 1);

		if (BattleControl.Instance)
			BattleControl.Instance.ShowPanel(false);
		if(RaidManager.Instance!=null)
		{
			RaidManager.Instance.IncColonyTries();
		}
	}
    
	public override void CheckForAbort()
	{
	}
    
	public override void Run()
	{
		CheckForAbort();
		if(Time.time < AllowRunFromTime)
			return;
				
		switch(CurrentTutorialStep)
		{
        case(0):
            if(RaidManager.Instance)
			{
               RaidManager.Instance.StopRaid();         
			}                  
            AdvanceStep();
            break;
        case 1:
			// Advances once the indicator finishes its appear animation; the first visit spawns it
			// at the origin at unit scale.
			if(indicator!= null && indicator.appearComplete)
			{
				AdvanceStep();
			}
			
			else if(CurrentDisplayedStep < CurrentTutorialStep) 
			{
				UnityEngine.Object res = Resources.Load("Misc/BombardmentDecorative");
				if(res)
				{
					GameObject go = UnityEngine.Object.Instantiate(res) as GameObject;
					if(go)
					{						
						indicator = go.GetComponent<ConsumableTutorial>();
						if(indicator)
						{
							indicator.transform.position = Vector3.zero;
							indicator.transform.localScale = Vector3.one;
							indicator.StartAppear();
						}	
					}					
				}			
							
				CurrentDisplayedStep = CurrentTutorialStep;
			}
			break;
		case 2:
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
            if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                // Dismiss and go on
                if(!TutorialsManager.Instance.GuideReadyForAdvancement(eTutorialGuide.HUMAN_FACTION))
                {
                   TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION, false);
                }
                AdvanceStep();
            }   
            else if(CurrentDisplayedStep < CurrentTutorialStep)
            {
                // The guide is shown with its second argument true here, and with false in step 3
                // and step 7.
                TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_STRANGE_TIDES_1", true, "vo_butler_mon-ami_02");
				CurrentDisplayedStep = CurrentTutorialStep;
            }
            break;
		case 3:
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
            if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                // Dismiss and go on
                if(!TutorialsManager.Instance.GuideReadyForAdvancement(eTutorialGuide.HUMAN_FACTION))
                {
                   TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION, false);
                }
                // Advances by 2 to step 5, because no case handles step 4.
                AdvanceStep(2);
            }
			else if(CurrentDisplayedStep < CurrentTutorialStep)
            {
				TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_STRANGE_TIDES_2", false, "vo_butler_mon-ami_03"); 
				CurrentDisplayedStep = CurrentTutorialStep;
			}
			break;
		case 5:
			// Waits for the indicator to finish moving to the item's transform, which the first
			// visit starts after showing the battle panel and its tutorial buttons.
			if(indicator.moveComplete)
			{
				AdvanceStep();
			}
			else if(CurrentDisplayedStep < CurrentTutorialStep)
			{
				toHighlight.Clear();
				
				if(BattleControl.Instance)
				{
					BattleControl.Instance.ShowPanel(true);
					BattleControl.Instance.AddTutorialButtons(TutorialsManager.Tutorial.BombardmentConsumable);
				}
			
				item = PlaceableItem.GetItemByType(PowerupType.ShipSupport);
				
				if(item)
				{
					target = item.transform;
					indicator.StartMovement(target);					
				}				
				
				CurrentDisplayedStep = CurrentTutorialStep;
			}
			break;
		case 6:
			if(CurrentDisplayedStep < CurrentTutorialStep)
			{   
				
				UnityEngine.Object resPoof = Resources.Load("Particles/StPatrick/UpgradeButtonParticle");
				if(resPoof)
				{
					// The poof particle is placed at the indicator's world position and destroys
					// itself after 2 seconds.
					poofParticle = UnityEngine.Object.Instantiate(resPoof, Vector3.zero, Quaternion.identity) as GameObject;
					if(poofParticle)
					{
						poofParticle.transform.localScale = Vector3.one;
						poofParticle.transform.localPosition = indicator.transform.position;
						
						UnityEngine.Object.Destroy(poofParticle, 2.0f);
					}
				}
				if(indicator)
				{
					UnityEngine.Object.Destroy(indicator.gameObject);
				}
				if(target)
				{
					UnityEngine.Object resSlot = Resources.Load("Particles/DailyMissions/DailyMissions_TapUncommonCard");
					if(resSlot)
					{
						slotParticle = UnityEngine.Object.Instantiate(resSlot, Vector3.zero, Quaternion.identity) as GameObject;
						if(slotParticle)
						{
							// The slot particle is parented to the item so it plays on the slot,
							// and it is also destroyed after 2 seconds.
							slotParticle.transform.parent = target;
							slotParticle.transform.localScale = Vector3.one;
							slotParticle.transform.localPosition = Vector3.zero;
							
							UnityEngine.Object.Destroy(slotParticle, 2.0f);
						}
					}			
				}			
				if(item)
				{
					// The item is given an amount of 3 and enabled.
					item.SetAmount(3);
					item.SetEnabled(true, true);
				}
				
				AudioManager.sharedInstance.playSfx("consumable_finished");
				
				CurrentDisplayedStep = CurrentTutorialStep;
			}
			else if(poofParticle == null && slotParticle == null)
			{
				// Destroyed Unity objects compare equal to null, so this waits out both 2 second
				// timers; a particle that failed to load is already null.
				AdvanceStep();
			}
			break;
		
		case 7:
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
            if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                // Dismiss and go on
                if(!TutorialsManager.Instance.GuideReadyForAdvancement(eTutorialGuide.HUMAN_FACTION))
                {
                   TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION, false);
                }
                AdvanceStep();
            }           
            else if(CurrentDisplayedStep < CurrentTutorialStep)
            {
                TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_BATTLE_START", false, "vo_butler_mon-ami_03"); 
				CurrentDisplayedStep = CurrentTutorialStep;
            }
            break;
		
		case 8:
			//complete tutorial
			if(RaidManager.Instance)
			{
				// The last step starts the raid again and stays on step 8.
				RaidManager.Instance.StartRaid();
			}		
			CurrentDisplayedStep = CurrentTutorialStep;	
			break;
		
		
		
		default:
			break;
			
		}			
	}    
	
	public override	void OnComplete()
	{		
		// Only calls the empty base hook.
		base.OnComplete();
	}
}
