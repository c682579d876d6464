/*
 * Scripted tutorial that introduces the grenade bomb consumable during a sea raid. It pauses the
 * raid, plays a decorative indicator that appears and then flies to the consumable's slot, and
 * runs a short chain of guide dialogs. The indicator is then replaced with particles, the item is
 * enabled with a stock of 3, and the raid restarts. State flows through `indicator`, `target`,
 * `item` and the two particle fields, which later steps read after earlier steps set them. Step 3
 * jumps by two, so step 4 is never entered.
 */
using UnityEngine;

public class TutorialSea4Consumable : TutorialBase
{
	/// <summary>
	/// Instantiated in step 1, moved in step 5 and destroyed in step 6.
	/// </summary>
	private ConsumableTutorial indicator;
	/// <summary>
	/// Transform of the grenade bomb slot; set in step 5 and used as the parent of the slot
	/// particle in step 6.
	/// </summary>
	private Transform target;

    private PlaceableItem item;
    private GameObject poofParticle;
    private GameObject slotParticle;

    public TutorialSea4Consumable() : base()
    {
    }

    public override int GetPriority()
    {
        return 9000;
    }

    //------------------------------------------
    // Methods:

    public override bool IsComplete()
    {
        // Always reports complete, so completion is not gated by the step reached.
        return true;
    }

    public override void PrepareFirstRun()
    {
        StartDelay = 0.0f;
        StartTime = Time.time;
        ShouldAbort = false;
        CurrentTutorialStep = 0;

        // Unlocks the grenade bomb with one charge. The panel is hidden here and only shown again
        // in step 5, when the indicator heads for the slot.
        UnitManager.Instance.UnlockConsumable (PowerupType.GrenadeBomb, 1);
        
        if( BattleControl.Instance )
        {
            BattleControl.Instance.ShowPanel(false);
        }
        
        if (RaidManager.Instance != null)
        {
            RaidManager.Instance.IncColonyTries();
        }        
    }

    public override void CheckForAbort()
    {
        // This tutorial never aborts itself.
        return;
    }

    public override void Run()
    {
        CheckForAbort();

        // No step runs before `AllowRunFromTime`. `StartDelay` is 0 here.
        if (Time.time < AllowRunFromTime)
        {
            return;
        }

        switch(CurrentTutorialStep)
        {
            //*********************
            //Start Raid
            //*********************
            case 0:
            {
                // Stops the raid for the duration of the walkthrough. Step 8 starts it again.
                if( RaidManager.Instance )
                {
                    RaidManager.Instance.StopRaid();
                }
            
                AdvanceStep(1); 
            }   
            break; 
                    
            case 1:
            {
                // Waits for the appear animation begun below. The prefab is loaded and
                // instantiated only once, because the displayed-step guard is then set.
                if (indicator != null && indicator.appearComplete)
                {
                    AdvanceStep(1);
                }
                
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {                            
                    Object go = Resources.Load("Misc/Sea4Decorative");
                    
                    if( go )
                    {
                        GameObject instance = Object.Instantiate(go) as GameObject;
                        
                        if( instance )
                        {
                            indicator = instance.GetComponent<ConsumableTutorial>();
                            
                            if( indicator )
                            {
                                // Places the indicator at the world origin with unit scale before
                                // its appear animation starts.
                                indicator.transform.position = Vector3.zero;
                                indicator.transform.localScale = Vector3.one;

                                indicator.StartAppear();
                            }
                        }
                    }   
                    
                    CurrentDisplayedStep = CurrentTutorialStep;                    
                }                  
            }   
            break;

            case 2:
            {
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                
                if( TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) )
                {                    
                    // If the dismissed guide is not yet ready to advance, it is dismissed
                    // explicitly before the step moves on.
                    if( !TutorialsManager.Instance.GuideReadyForAdvancement(eTutorialGuide.HUMAN_FACTION ) )
                    {
                        TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION);  
                    }
                    
                    AdvanceStep(1);    
                }
                
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {           
                    TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_THICK_GROWTH_1", true, "vo_butler_mon-ami_02");
                        
                    CurrentDisplayedStep = CurrentTutorialStep;
                }                
            }  
            break;

            case 3:
            {
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                
                if( TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) )
                {
                    if( !TutorialsManager.Instance.GuideReadyForAdvancement(eTutorialGuide.HUMAN_FACTION ) )
                    {
                        TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION);  
                    }
                    
                    // Advances by two, going from step 3 straight to step 5.
                    AdvanceStep(2);    
                }
                
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {            
                    TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_THICK_GROWTH_2", false, "vo_butler_mon-ami_03");
                    
                    CurrentDisplayedStep = CurrentTutorialStep;
                }               
            }  
            break;



            case 5:
            {                
                // Advances once the indicator has finished flying to the grenade bomb slot. The
                // flight starts on the first pass below.
                if( indicator.moveComplete )
                {
                    AdvanceStep(1);
                }
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {                        
                    toHighlight.Clear();
                        
						if( BattleControl.Instance )
						{
	                        // Adds the tutorial buttons for this tutorial and shows the battle
	                        // panel again, so the consumable slot exists before it is looked up.
	                        BattleControl.Instance.AddTutorialButtons(TutorialsManager.Tutorial.Sea4Consumable);
							BattleControl.Instance.ShowPanel(true);
						}
					
                    
                    // If no grenade bomb item is found, `target` stays unset and the indicator is
                    // given no movement.
                    item = PlaceableItem.GetItemByType(PowerupType.GrenadeBomb);
                    if( item )
                    {
                        target = item.transform;
                        
                        indicator.StartMovement(target);
                    }
                    
                    CurrentDisplayedStep = CurrentTutorialStep;    
                }
            }  
            break;

            case 6:
            {      
                // On the first pass, the indicator is replaced by a poof at its position and a
                // particle burst is played on the slot. Both particles are destroyed after 2
                // seconds. The item is then given 3 charges and enabled.
                if (CurrentDisplayedStep < CurrentTutorialStep)
                {                                  
                    Object go = Resources.Load("Particles/StPatrick/UpgradeButtonParticle");
                    
                    if( go )
                    {
                        poofParticle = Object.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
                        
                        if( poofParticle )
                        {
                            poofParticle.transform.localScale = Vector3.one;
                            // The poof has no parent, so setting its local position puts it at the
                            // indicator's world position.
                            poofParticle.transform.localPosition = indicator.transform.position;
                            
                            Object.Destroy(poofParticle, 2.0f);
                        }
                    }
                    
                    if( indicator )
                    {
                        Object.Destroy(indicator.gameObject);                        
                    }                    
    
                    if ( target )
                    {                  
                        Object go2 = Resources.Load("Particles/DailyMissions/DailyMissions_TapUncommonCard");
                        
                        if( go2 )
                        {
                            slotParticle = Object.Instantiate(go2, Vector3.zero, Quaternion.identity) as GameObject;
                        
                            if( slotParticle )
                            {
                                // Parenting to the slot with a zero local position centres the
                                // particle on it.
                                slotParticle.transform.parent = target;
                                slotParticle.transform.localScale = Vector3.one;
                                slotParticle.transform.localPosition = Vector3.zero;
                                
                                Object.Destroy(slotParticle, 2.0f);
                            }
                        }    
                    }    
                                        
                    if( item )
                    {
                        item.SetAmount(3);
                        item.SetEnabled(true, true);
                    }
                    
                    AudioManager.sharedInstance.playSfx("consumable_finished");
                    
                    CurrentDisplayedStep = CurrentTutorialStep; 
                }
                else if( poofParticle == null && slotParticle == null )
                {
                    AdvanceStep(1); 
                }                                
            }  
            break;

            case 7:
            {                
                toCheckAdvancement.Clear();
                toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
                
                if( TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement) )
                {
                    if( !TutorialsManager.Instance.GuideReadyForAdvancement(eTutorialGuide.HUMAN_FACTION ) )
                    {
                        TutorialsManager.Instance.DismissGuide(eTutorialGuide.HUMAN_FACTION);  
                    }
                    
                    AdvanceStep(1);    
                }
                
                else if (CurrentDisplayedStep < CurrentTutorialStep)
                {                  
                    TutorialsManager.Instance.ShowTutorialGuide("CONSUMABLE_BATTLE_START", false, "vo_butler_mon-ami_03");
                    
                    CurrentDisplayedStep = CurrentTutorialStep;
                }                
            }  
            break;

            case 8:
            {                 
                // Restarts the raid that step 0 stopped. This step does not advance further.
                if( RaidManager.Instance )
                {
                    RaidManager.Instance.StartRaid();
                }           
                CurrentDisplayedStep = CurrentTutorialStep;
            }  
            break; 
        }
    }

    public override void OnComplete()
    {
        base.OnComplete();        
    }
}
