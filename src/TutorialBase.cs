/*
 * Provides the shared step machine and helper steps for scripted tutorials. A subclass's Run
 * switches on CurrentTutorialStep, and inside each case uses the test CurrentDisplayedStep <
 * CurrentTutorialStep to do one-time setup such as showing a guide, highlighting an element or
 * recording an event. It then sets CurrentDisplayedStep to the current step, so later calls fall
 * through to polling for a click or a game state. AdvanceStep, BacktrackStep and JumpToStep all go
 * through the CurrentTutorialStep setter, which lowers CurrentDisplayedStep so the new step
 * displays once, and through TutorialsManager to clear highlights and clicked elements. The
 * descriptor fields are reusable scratch objects that are cleared before each use.
 */
using UnityEngine;

public abstract class TutorialBase
{
    /// <summary>
    /// Returned by ShowSpeechBubble: SHOW_BUBBLE on the call that first shows the guide for a step,
    /// ADVANCE when the dismiss button was clicked and the step moved on, IDLE while it is still
    /// waiting.
    /// </summary>
    public enum SpeechResult : byte { IDLE, SHOW_BUBBLE, ADVANCE };
    
    // variables
    private bool shouldAbort;
    /// <summary>
    /// Kept at zero or above, because the setter turns any non-positive value into 0 and JumpToStep
    /// clamps before assigning.
    /// </summary>
    private int currentTutorialStep;
    /// <summary>
    /// Set true by the CurrentTutorialStep setter when the step moves down, and false when it moves
    /// up or resets; left unchanged when the same step is assigned again.
    /// </summary>
    protected bool BacktrackedStep;

    /// <summary>
    /// Initial delay before each tutorial can run.
    /// Can be adjusted by each tutorial manually.
    /// </summary>
    protected float StartDelay;
    /// <summary>
    /// Set from Time.realtimeSinceStartup by NextStepDelay, or from whatever clock the caller
    /// passes to the StartTime setter; AllowRunFromTime is recomputed each time it is set.
    /// </summary>
    private float startTime;
    /// <summary>
    /// Earliest time each tutorial can run
    /// </summary>
    protected float AllowRunFromTime;
    /// <summary>
    /// The next element we are going to check for advancement.
    /// </summary>
    protected TutorialElementDescriptor toCheckAdvancement; 
    /// <summary>
    /// The next element we are going to check for backtracking.
    /// </summary>
    protected TutorialElementDescriptor toCheckBackTrack; 
    /// <summary>
    /// The next element we are going to highlight.
    /// </summary>
    protected TutorialElementDescriptor toHighlight; 
    /// <summary>
    /// The element we used to highlight at the given step, or that we don't want to hightlight anymore.
    /// </summary>
    protected TutorialElementDescriptor fromHighlight;

    // methods
    public TutorialBase()
    {
        // Step 0 with displayed step -1 means the first step has not been shown yet, so the first
        // Run call takes the one-time display branch.
        currentTutorialStep = 0;
        currentDisplayedStep = -1;
        
        // Each descriptor is created once and reused; every use calls Clear() first so fields from
        // an earlier element, such as buildingType, don't carry over into the next one.
        toCheckAdvancement = new TutorialElementDescriptor();
        toCheckBackTrack = new TutorialElementDescriptor();
        toHighlight = new TutorialElementDescriptor();
        fromHighlight = new TutorialElementDescriptor();
    }

    public bool ShouldAbort
    {
        get
        {
            return shouldAbort;
        }
        set
        {
            shouldAbort = value;
        }   
    }
    /// <summary>
    /// Starts at -1 so it sits below step 0; any value below CurrentTutorialStep marks the current
    /// step as not yet displayed.
    /// </summary>
    private int currentDisplayedStep = -1;
    
    /// <summary>
    /// The current step the tutorial is on and will display widgets for. 
    /// If you haven't displayed once for a given step it will show you it for the first time. 
    /// Else the previously displayed step stays active.
    /// This allows you to hold on longer to a click step, looking 10 times for the right thing to click.
    /// </summary>
    public int CurrentDisplayedStep
    {
        get
        {
            return currentDisplayedStep;
        }
        set
        {
            currentDisplayedStep = value;
        }
    }
    
    /// <summary>
    /// The current step the tutorial is at.
    /// Is increased by one using AdvanceStep()
    /// and decreased by one using BacktrackStep().
    /// </summary>
    public int CurrentTutorialStep
    {
        get
        {
            return currentTutorialStep;
        }
        set
        {
            // Reset case: 0 or less restores the starting state, so step 0 displays again, as when
            // PrepareFirstRun assigns 0.
            if(value <= 0)
            {
                currentTutorialStep = 0;
                currentDisplayedStep = -1;
                BacktrackedStep = false;
            }
            else if(value > currentTutorialStep)
            {
                // Moving forward sets the displayed step one below the new step, so the next call
                // shows it once. For example, going from step 2 to 3 sets displayed to 2, and 2 <
                // 3 selects the display branch.
                currentTutorialStep = value;
                currentDisplayedStep = currentTutorialStep - 1;
                BacktrackedStep = false;
            }
            else if(value < currentTutorialStep)
            {
                // Moving back works the same way but raises BacktrackedStep, so the earlier step
                // is shown again. Assigning the current value matches none of these branches and
                // leaves both steps and the flag as they were.
                currentTutorialStep = value;
                currentDisplayedStep = currentTutorialStep - 1;
                BacktrackedStep = true;
            }
        }
    }

    /// <summary>
    /// Neither has a default, so every subclass supplies its own completion test and priority
    /// number.
    /// </summary>
    public abstract bool IsComplete();
    public abstract int GetPriority();

    /// <summary>
    /// These are gate checks other code can ask the tutorial about; each defaults to allowing the
    /// action, so a subclass overrides only the ones it needs to block.
    /// </summary>
    public virtual bool AllowSpawning()
    {
        return true;
    }
    public virtual bool AllowUnitHiring(UnitTypes type)
    {
        return true;
    }
    public virtual bool AllowConstruction(eBuildingType building, int level)
    {
        return true;
    }

    public virtual bool AllowBuildingRadialMenu(Building building)
    {
        return true;
    }

    public virtual bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        return true;
    }

    public virtual bool AllowBuildingDestroying(Building building)
    {
        return true;
    }

    public virtual bool AllowBulletTime()
    {
        return true;
    }

    public virtual bool AllowBattleMenu()
    {
        return true;
    }

    /// <summary>
    /// Unlike the other gates, quitting is refused unless a subclass overrides this.
    /// </summary>
    public virtual bool AllowQuitting()
    {
        return false;
    }

    /// <summary>
    /// Aborts the tutorial.
    /// The ShouldAbort flag is used by the TutorialsManager, and must be checked.
    /// The toHighlight descriptor is cleared to lift any currently shown highlight up.
    /// </summary>
    protected void Abort()
    {
        // fromHighlight is not cleared here, only the advancement, backtrack and highlight
        // descriptors.
        shouldAbort = true;
        toCheckAdvancement.Clear();
        toCheckBackTrack.Clear();
        toHighlight.Clear();
    }
    
    /// <summary>
    /// Advances the step.
    /// Is basically using CurrentTutorialStep = currentTutorialStep + amount.
    /// </summary>
    /// <param name="amount">The amount to advance by. Defaults to one.</param>
    protected void AdvanceStep(int amount = 1)
    {
        // A negative amount moves backwards through the same setter path, which then sets
        // BacktrackedStep.
        JumpToStep(currentTutorialStep + amount);
    }
    
    /// <summary>
    /// Goes to any step in the tutorial
    /// </summary>
    /// <param name="step">The step to go to</param>
    protected void JumpToStep(int step)
    {
        // When no TutorialsManager instance exists the call does nothing, and the step stays
        // unchanged.
        if(TutorialsManager.Instance != null)
        {
            // Clamped to 0, so overshooting backwards lands on step 0 instead of a negative step;
            // for example, BacktrackStep(3) from step 1 asks for -2 and gets 0.
            CurrentTutorialStep = Mathf.Max(0, step);
            // Highlights, recorded clicks and any reminder from the old step are cleared, so the
            // new step starts without them.
            TutorialsManager.Instance.ClearHighlights();
            TutorialsManager.Instance.ClearClickedElements();
            GUIManager.Instance.HideReminderMessage();
        }
    }

    /// <summary>
    /// Backtracks the step.
    /// Is basically using CurrentTutorialStep = currentTutorialStep - amount.
    /// </summary>
    /// <param name="amount">The amount to backtrack by. Defaults to one.</param> 
    protected void BacktrackStep(int amount = 1) 
    {
        JumpToStep(currentTutorialStep - amount);
    }
    
    /// <summary>
    /// Sets a delay requirement before allowing the tutorial to move on
    /// StartDelay is the input 'seconds'
    /// StartTime is now
    /// AllowRunFromTime is StartTime + StartDelay (the new startTime)
    /// </summary>
    /// <param name="seconds">Seconds to delay by.</param>
    protected void NextStepDelay(float seconds)
    {
        // Uses the real-time clock, which keeps running when Time.timeScale changes. For example,
        // at real time 100.0 with seconds 2, AllowRunFromTime becomes 102.0.
        StartDelay = seconds;
        startTime = Time.realtimeSinceStartup;
        AllowRunFromTime = startTime + seconds;
    }

    public float StartTime
    {
        get
        {
            return startTime;
        }
        set
        {
            // AllowRunFromTime is rebuilt from the stored StartDelay, so StartDelay must be set
            // before StartTime; both subclasses' PrepareFirstRun follow that order.
            startTime = value;
            AllowRunFromTime = startTime + StartDelay;
        }
    }
    /// <summary>
    /// Defaults to NONE for tutorials that don't report a type of their own.
    /// </summary>
    public virtual TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.NONE;
    }
    /// <summary>
    /// Defaults to false, so a subclass that doesn't override it never reports itself ready.
    /// </summary>
    public virtual bool IsReadyToStart()
    {
        return false;
    }
    /// <summary>
    /// Empty hook that the subclasses call at the top of Run.
    /// </summary>
    public virtual void CheckForAbort()
    {
    }
    // Preparation method that is only run once just before the tutorial gets to run for the first time.
    public abstract void PrepareFirstRun();
    /// <summary>
    /// Subclasses implement Run as one pass of their step machine: check the current step, act, and
    /// return.
    /// </summary>
    public abstract void Run();
    public virtual void OnComplete()
    {
    }

    /// <summary>
    /// Waits until Time.realtimeSinceStartup is greater than AllowRunFromTime.
    /// Returns false if time is exceeded.
    /// Used when setting initial delays on a tutorial step.
    /// </summary>
    /// <returns>If time is not exceeded, return true</returns>
    protected bool WaitForRun()
    {
        // Returns true while the current real time is still before AllowRunFromTime, meaning the
        // caller should keep waiting, and false once that moment has passed; it uses the same
        // clock as NextStepDelay.
        if(Time.realtimeSinceStartup < AllowRunFromTime)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks if building is being moved, and that the physical building is the right type.
    /// </summary>
    /// <param name="type">Type to look for.</param>
    /// <returns></returns>
    protected bool IsBuildingBeingMoved(eBuildingType type)
    {
        // Starts as true: if nothing is being moved, or the first entry is null, the check passes.
        // Only a non-null first moved building of a different type returns false, and only index 0
        // of MovedBuildings is looked at.
        bool ret = true;
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            Building building = BuildingManager.Instance.MovedBuildings[0];
            if (building)
            {
                ret = building.buildingType == type;
            }
        }
        return ret;
    }

    /// <summary>
    /// A recurring display method, that checks for advancement criteria (i.e. it would be disabled when stepping forward)
    /// </summary>
    /// <param name="text">The text we want to display</param>
    /// <param name="characterStay">Whether guide is allowed to be active for longer, or it will dismiss after a few seconds</param>
    /// <param name="audioFile">file to play when the bubble gets displayed</param>
    protected virtual SpeechResult ShowSpeechBubble(string text, bool characterStay = false, string audioFile = null, eTutorialGuide guide = eTutorialGuide.HUMAN_FACTION, bool flip = false)
    {
        // The first call for this step shows the guide and marks the step displayed; every later
        // call polls for the dismiss button instead.
        if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            TutorialsManager.Instance.ShowTutorialGuide(guide, text, characterStay, audioFile, flip);     
            CurrentDisplayedStep = CurrentTutorialStep;
            return SpeechResult.SHOW_BUBBLE;
        }
        else
        {
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.GUIDE_DISMISSED_BUTTON;
            // A guide that isn't ready for advancement yet is dismissed before stepping on;
            // AdvanceStep then clears highlights and clicked elements through JumpToStep.
            if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                // Dismiss and go on
                if(!TutorialsManager.Instance.GuideReadyForAdvancement(guide))
                {
                   TutorialsManager.Instance.DismissGuide(guide, false);
                }
                AdvanceStep();
                return SpeechResult.ADVANCE;
            }
        }
        return SpeechResult.IDLE;
    }

    /// <summary>
    /// Ensures your player has required resources.
    /// </summary>
    /// <param name="goldAmount">Gold required</param>
    /// <param name="rumAmount">Rum required</param>
    protected void EnsureEnoughResources(int goldAmount, int rumAmount)
    {

        // Requests of zero or less are skipped; otherwise only the shortfall is granted. For
        // example, goldAmount 500 with 320 in stock adds 180, leaving exactly 500, and with 600 in
        // stock nothing is added.
        if(goldAmount > 0)
        {
            // Make sure we have enough gold to build today.
            int currentGold = GameManager.Instance.GetGoldAmount();
            if(currentGold < goldAmount)
            {
                int deltaGold = Mathf.Max(0, goldAmount - currentGold);
                GameManager.Instance.AddGold(deltaGold, true);
            }
        }
        
        // Rum follows the same top-up rule as gold.
        if(rumAmount > 0)
        { 
            // Make sure we have enough rum to build today.
            int currentRum = GameManager.Instance.GetRumAmount();
            if(currentRum < rumAmount)
            {
                int deltaRum = Mathf.Max(0, rumAmount - currentRum);
                GameManager.Instance.AddRum(deltaRum,true);
            }
        } 
    }

    protected void EnsureEnoughResources(PriceData price)
    {
        // A null price grants nothing. Both amounts start at 0 before TryGetPrice reads them, and
        // gold comes first in the call below.
        if(price == null) return;
        int rum = 0;
        int gold = 0; 
        price.TryGetPrice(InGameCurrency.RUM, out rum);
        price.TryGetPrice(InGameCurrency.GOLD, out gold);
        EnsureEnoughResources(gold, rum);
    }

    #region Basic Tutorial Step Methods
    /// <summary>
    /// The open-menu check runs first, so if the player opens the construction menu before the step
    /// has displayed, the step advances without the highlight. Otherwise, once per step, it records
    /// events, readies the HUD and highlights the build menu button.
    /// </summary>
    protected void GoToConstructionMenu(eBuildingType buildingType, string reminder = null)
    {
        if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU)
        {
            if(BuildingManager.IsBlacksmith(buildingType))
            {
                PirateEventCreator.FirstTimeExperience(43);
            }
            
            if(BuildingManager.IsGoldStorage(buildingType))
            {
                PirateEventCreator.FirstTimeExperience(20);
            }
            
            // The reminder is hidden here and again by AdvanceStep through JumpToStep.
            GUIManager.Instance.HideReminderMessage();
            AdvanceStep(); 
        }
        else if(CurrentDisplayedStep < CurrentTutorialStep) // We only display once per step for those that need the dialogue message.
        {
            if(BuildingManager.IsBlacksmith(buildingType))
            {
                // Each event name has a human and an alien variant; only ALIENS picks the alien
                // name, and every other faction records the human one.
                string eventMsg = "480_FTUE_HUMAN_BUILD_RESEARCH";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                   eventMsg = "480_FTUE_ALIENS_BUILD_RESEARCH";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
            }

            if(BuildingManager.IsGoldStorage(buildingType))
            {
                string eventMsg = "130_FTUE_HUMAN_BUILD_TITANIUM";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "130_FTUE_ALIENS_BUILD_TITANIUM";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
            }

            // Marked displayed before the highlight, so this block runs only once per step even if
            // the player never opens the menu.
            CurrentDisplayedStep = CurrentTutorialStep;
            // The construction button is unlocked and shown first because it is the element about
            // to be highlighted.
            HUDElement.Unlock(eHUDElement.CONSTRUCTION);
            HUDElement.ShowElement(eHUDElement.CONSTRUCTION);
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
            if (string.IsNullOrEmpty(reminder) == false)
            {
                if (BuildingManager.IsGoldStorage(buildingType))
                {
                    PirateEventCreator.FirstTimeExperience(19);
                }

                // The reminder is shown only when a key is given; the text is localized through
                // Language.Get and placed at offset 0, -210.
                GUIManager.Instance.ShowReminderMessage(Language.Get(reminder, "Tutorial"), 0f, -210f, false);
            }
        }
    }

    /// <summary>
    /// Guides the player to pick a building in the shop. The first display highlights the shop
    /// category and then the item, and later calls wait for that item to be clicked.
    /// </summary>
    protected void BuyBuilding(eBuildingType buildingType)
    {
        string eventMsg = string.Empty;
        if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            if(BuildingManager.IsGoldStorage(buildingType))
            {
                eventMsg = "140_FTUE_HUMAN_PRODUCTION_TITANIUM";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "140_FTUE_ALIENS_PRODUCTION_TITANIUM";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
            }

            if(BuildingManager.IsBlacksmith(buildingType))
            {
                eventMsg = "490_FTUE_HUMAN_ATTACK_RESEARCH";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "490_FTUE_ALIENS_ATTACK_RESEARCH";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
            }

            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING_CATEGORY_BUTTON;
            // The category comes from the building type, so the highlight lands on the tab that
            // holds this building.
            toHighlight.buildingShopCategory = BuildingManager.Instance.GetBuildingShopCategoryFor(buildingType);
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement(ref toHighlight); 
            // Clear() between the two highlights keeps the item highlight from inheriting the
            // category, which is why DestroyOnDisable has to be set again.
            toHighlight.Clear();
            toHighlight.element = eHLElement.STORE_ITEM_BUTTON;
            toHighlight.buildingType = buildingType;
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement(ref toHighlight); 
        }
        else
        {
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.STORE_ITEM_BUTTON;
            toCheckAdvancement.buildingType = buildingType;
            // Clicking the matching store item advances; closing the construction menu without
            // that click steps back one and raises BacktrackedStep, so the previous step displays
            // again.
            if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {
                //titanium storage purchased
                if(BuildingManager.IsGoldStorage(buildingType))
                {
                    eventMsg = "150_FTUE_HUMAN_CONSTRUCT_TITANIUM";
                    if(GameManager.Instance.Faction == Faction.ALIENS)
                    {
                        eventMsg = "150_FTUE_ALIENS_CONSTRUCT_TITANIUM";
                    }
                    PirateEventCreator.RecordFTUE(eventMsg);
                }
                AdvanceStep();
            }
            else if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
            {
                BacktrackStep();
            }
        }
    }

    protected void PressBuyBuilding(eBuildingType buildingType)
    {
        // Same display-then-poll shape as BuyBuilding, applied to the build button of the chosen
        // building.
        if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILD_BUILDING_BUTTON;
            toHighlight.buildingType = buildingType;
            toHighlight.DestroyOnDisable = false;
            TutorialsManager.Instance.HighlightElement(ref toHighlight); 
        }
        else
        {
            toCheckAdvancement.Clear();
            toCheckAdvancement.element = eHLElement.BUILD_BUILDING_BUTTON;
            toCheckAdvancement.buildingType = buildingType;
            if(TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
            {            
                // Once the build button is pressed, the construction HUD is hidden and locked,
                // reversing the unlock done in GoToConstructionMenu.
                HUDElement.HideElement(eHUDElement.CONSTRUCTION);
                HUDElement.Lock(eHUDElement.CONSTRUCTION);

                if(buildingType == eBuildingType.BLACKSMITH)
                {
                    string eventMsg = "510_FTUE_HUMAN_PLACE_RESEARCH";
                    if(GameManager.Instance.Faction == Faction.ALIENS)
                    {
                        eventMsg = "510_FTUE_ALIENS_PLACE_RESEARCH";
                    }
                    PirateEventCreator.RecordFTUE(eventMsg);

                    PirateEventCreator.FirstTimeExperience(45);
                }

                if (BuildingManager.IsGoldStorage(buildingType))
                {
                    PirateEventCreator.FirstTimeExperience(22);
                }

                AdvanceStep();
            }    
            else if(GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.CONSTRUCTION_MENU)
            {
                BacktrackStep();
            }
        }
    }

    protected void PlaceBuilding(eBuildingType buildingType)
    {
       // Unlike the other helpers, the construction check below is not in an else, so it also runs
       // on the same call that first displays the step.
       if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            if(buildingType == eBuildingType.BLACKSMITH)
            {
                string eventMsg = "510_FTUE_HUMAN_PLACE_RESEARCH";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "510_FTUE_ALIENS_PLACE_RESEARCH";
                }
                PirateEventCreator.RecordFTUE(eventMsg);

                PirateEventCreator.FirstTimeExperience(45);
            }

            if (BuildingManager.IsGoldStorage(buildingType))
            {
                string msg = "160_FTUE_HUMAN_PLACE_TITANIUM";
                if (GameManager.Instance.Faction == Faction.ALIENS)
                {
                    msg = "160_FTUE_ALIENS_PLACE_TITANIUM";
                }
                PirateEventCreator.RecordFTUE(msg);

                PirateEventCreator.FirstTimeExperience(22);
            }


            // The radial menu's upgrade entry is unlocked and shown when placement begins.
            HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE);
            HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE);
            // Writes the backing field directly, which has the same effect as assigning
            // CurrentDisplayedStep.
            currentDisplayedStep = CurrentTutorialStep;
        } 
        // Advances only once TutorialsManager reports a building of this type constructed. Gold
        // storage also unlocks the gold display, the distillery the rum display, and the
        // blacksmith records its own events.
        if(TutorialsManager.Instance.IsBuildingConstructed(buildingType))
        {
            if(BuildingManager.IsGoldStorage(buildingType))
            {
                string eventMsg = "170_FTUE_HUMAN_CONFIRM_TITANIUM";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "170__FTUE_ALIENS_CONFIRM_TITANIUM";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
                
                PirateEventCreator.FirstTimeExperience(23);

                HUDElement.Unlock(eHUDElement.GOLD);
                HUDElement.ShowElement(eHUDElement.GOLD);
            }
            else if(BuildingManager.IsDistillery(buildingType))
            {
                string eventMsg = "520_FTUE_HUMAN_CONFIRM_RESEARCH";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "520_FTUE_ALIENS_CONFIRM_RESEARCH";
                }
                PirateEventCreator.RecordFTUE(eventMsg);    
                HUDElement.Unlock(eHUDElement.RUM);
                HUDElement.ShowElement(eHUDElement.RUM);
            }
            else if (BuildingManager.IsBlacksmith(buildingType))
            {
                string eventMsg = "520_FTUE_HUMAN_CONFIRM_RESEARCH";
                if (GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "520_FTUE_ALIENS_CONFIRM_RESEARCH";
                }
                PirateEventCreator.RecordFTUE(eventMsg);

                PirateEventCreator.FirstTimeExperience(46);
            }
            // The 2 second delay goes through NextStepDelay, which uses the real-time clock;
            // AdvanceStep doesn't change the timing fields.
            NextStepDelay(2.0f); //2 seconds delay
            AdvanceStep();
        }
    }

    protected void OpenBuildingRadialMenuForUpgrade(eBuildingType buildingType, int level)
    {
        // The first display grants the resources for the given upgrade level, moves the camera to
        // the building and highlights it.
        if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            if(BuildingManager.IsDistillery(buildingType))
            {
                string eventMsg = "190_FTUE_HUMAN_SELECT_PLASMA";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "190_FTUE_ALIENS_SELECT_PLASMA";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
            }
            
            CurrentDisplayedStep = CurrentTutorialStep;
            BuildingManager.Instance.GiveResourcesToBuild(buildingType, level);
            // The camera jump is skipped when there is no RtsCamera or no building of this type is
            // found.
            if(RtsCamera.instance)
            {
                Building building = Building.GetBuilding(buildingType);
                if(building)
                {
                    RtsCamera.instance.JumpTo(building.cachedTransform.position);
                }
            }

            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = buildingType; 
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }
        else
        {
            // With no radial menu open the step keeps waiting; it advances only once the open menu
            // belongs to a building of this type.
            if(RadialMenu.current && RadialMenu.current.IsBuildingOfType(buildingType))
            {
                if(BuildingManager.IsDistillery(buildingType))
                {
                    PirateEventCreator.FirstTimeExperience(15);
                }
                AdvanceStep();
            }
        }
    }

    protected void UpgradeBuilding(eBuildingType buildingType, int level)
    {
        // The first display highlights the upgrade button; later calls sort the state into
        // finished, abandoned or in progress.
        if(CurrentDisplayedStep < CurrentTutorialStep)
        {
            if(BuildingManager.IsDistillery(buildingType))
            {
                string eventMsg = "200_FTUE_HUMAN_UPGRADE_PLASMA";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "200_FTUE_ALIENS_UPGRADE_PLASMA";
                }
                PirateEventCreator.RecordFTUE(eventMsg);

                eventMsg = "210_FTUE_HUMAN_CONFIRM_UPGRADE_PLASMA";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "210_FTUE_ALIENS_CONFIRM_UPGRADE_PLASMA";
                }
                PirateEventCreator.RecordFTUE(eventMsg);
            }
            if(BuildingManager.IsBlacksmith(buildingType))
            {
                PirateEventCreator.RecordFTUE("84 - Upgrading BLACKSMITH to level 2 dialog begin");
            }
            CurrentDisplayedStep = CurrentTutorialStep;
            toHighlight.Clear();
            toHighlight.element = eHLElement.UPGRADE_BUILDING_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }
        else
        {
            // An upgrade that has reached the requested level advances.
            if(TutorialsManager.Instance.IsBuildingUpgraded(buildingType, level)) // This is the real wait condition
            {
                if(BuildingManager.IsDistillery(buildingType))
                {
                    PirateEventCreator.RecordFTUE("30 - Upgrading distillery to level 2 dialog end"); 
                }
                if(BuildingManager.IsBlacksmith(buildingType))
                {
                    PirateEventCreator.RecordFTUE("85 - Upgrading BLACKSMITH to level 2 dialog end"); 
                }
                AdvanceStep();
            }
            else if(GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE
                && TutorialsManager.Instance.IsBuildingBeingUpgraded(buildingType) == false)
            {
                // No panel open and no upgrade running means the menu was closed without
                // upgrading, so the step goes back one.
                BacktrackStep();
            }
            else if(TutorialsManager.Instance.IsBuildingBeingUpgraded(buildingType) && toHighlight.element != eHLElement.INSTANT_FINISH)
            {
                // This block runs once per upgrade: afterwards toHighlight.element stays
                // INSTANT_FINISH, so the check above fails on later calls until a new display
                // clears toHighlight.
                string eventMsg = "220_FTUE_HUMAN_SPEED_UP_PLASMA";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "220_FTUE_ALIENS_SPEED_UP_PLASMA";
                }
                PirateEventCreator.RecordFTUE(eventMsg);

                eventMsg = "230_FTUE_HUMAN_FREE_PLASMA";
                if(GameManager.Instance.Faction == Faction.ALIENS)
                {
                    eventMsg = "230_FTUE_ALIENS_FREE_PLASMA";
                }
                PirateEventCreator.RecordFTUE(eventMsg);

                // Existing highlights are cleared so the building and its instant-finish button
                // take over; INSTANT_FINISH is highlighted both without and with the building
                // type.
                TutorialsManager.Instance.ClearHighlights();
                toHighlight.Clear();
                toHighlight.element = eHLElement.BUILDING;
                toHighlight.buildingType = buildingType;
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
                toHighlight.Clear();
                toHighlight.element = eHLElement.INSTANT_FINISH;
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
                toHighlight.Clear();
                toHighlight.element = eHLElement.INSTANT_FINISH;
                toHighlight.buildingType = buildingType; 
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
            }
        }
    }
    #endregion
}
