/*
 * Runs the first-attack tutorial as a step machine. Run returns early until card data is loaded
 * and the squad card exists, then dispatches on CurrentTutorialStep (0 to 16) to one handler per
 * step. Each handler does its one-time setup while CurrentDisplayedStep is behind
 * CurrentTutorialStep, then on later calls polls UI or game state and calls AdvanceStep or
 * BacktrackStep, so leaving a screen early moves the player back. PrepareFirstRun prepares a
 * damaged squad card and the HUD, the Allow overrides restrict what the player may do meanwhile,
 * and OnComplete records progress index 2.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Tutorial that takes the player from repairing a damaged squad card through building a battle
/// deck to attacking an enemy camp and returning home.
/// </summary>
public class FTUE_FirstAttack : TutorialBase
{
    /// <summary>
    /// Cap shared by AllowUnitHiring, which stops hiring at this many scallywags, and
    /// AllowSpawning, which needs this many units in squad plans at step 7.
    /// </summary>
    const int requiredScallywags = 5;
    /// <summary>
    /// Run does nothing until this is true. It is set either directly when the squad card already
    /// exists, or by the network callback OnFtueCardReceived.
    /// </summary>
    bool cardReceived = false;
    /// <summary>
    /// Squad card the heal steps poll with IsHealing and IsDamaged. It is assigned in
    /// PrepareFirstRun or by the last valid entry in OnFtueCardReceived.
    /// </summary>
    private PlayerCard squadCard;

    /// <summary>
    /// Set once AttackMansion has made the camera follow the first squad, so the follow call is not
    /// repeated. This class only ever sets it to true.
    /// </summary>
    bool followSet = false;

    public override int GetPriority()
    {
        return 10998;
    }
    
    public override TutorialsManager.Tutorial GetTutorialType()
    {
        return TutorialsManager.Tutorial.FTUE_FirstAttack;
    }
    
    /// <summary>
    /// Only barracks open their radial menu, because the heal and quick-hire steps happen there.
    /// Any other building, or null, is refused.
    /// </summary>
    public override bool AllowBuildingRadialMenu(Building building)
    {
        if (building != null && BuildingManager.IsBarracks(building.buildingType))
            return true;
        return false;
    }
    
    public override bool AllowConstruction(eBuildingType building, int level)
    {
        return false;
    }
    
    public override bool AllowBuildingDestroying(Building building)
    {
        return false;
    }
    
    /// <summary>
    /// The type argument does not enter the check: the count is scallywags ready or queued plus all
    /// pending requests. For example, 3 queued plus 2 requested gives 5, which reaches
    /// requiredScallywags and refuses the hire, while 3 plus 1 allows it.
    /// </summary>
    public override bool AllowUnitHiring(UnitTypes type)
    {
        int plannedUnits = 0;
        plannedUnits += UnitManager.Instance.GetNumberOfUnitsReadyAndInQueue(UnitTypes.SCALLYWAG);
        plannedUnits += UnitManager.Instance.RequestedUnitCount;

        if (plannedUnits >= requiredScallywags)
            return false;

        return true;
    }
    
    /// <summary>
    /// Spawning is blocked before the battle steps. At step 7 it also needs at least
    /// requiredScallywags units planned, so 4 planned returns false and 5 returns true. From step 8
    /// on it is always allowed.
    /// </summary>
    public override bool AllowSpawning()
    {
        if (CurrentTutorialStep < 7)
            return false;
        if (CurrentTutorialStep == 7 && SquadBuilder.UnitCountInPlans() < requiredScallywags)
            return false;
        return true;
    }
    
    public override bool AllowBulletTime()
    {
        return false;
    }
    
    public override bool AllowBuildingShopCategory(eBuildingShopCategory category)
    {
        return false;
    }

    /// <summary>
    /// All conditions must hold at once: the managers exist, the player is in their own stronghold
    /// with no in-game panel open, FTUE_Storages is complete, and unit data has arrived from the
    /// backend.
    /// </summary>
    public override bool IsReadyToStart()
    {
        if (TutorialsManager.Instance == null ||
            GUIManager.Instance == null ||
            UnitManager.Instance == null)
        {
            return false;
        }

        if (BattleControl.Instance == null)
        {
            return false;
        }

        // Checked before the open-panel check and checked again below; both must pass.
        if (!TutorialsManager.Instance.InPlayerStronghold())
        {
            return false;
        }

        if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.NONE)
        {
            return false;
        }

        if (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Storages))
        {
            return false;
        }

        if (!TutorialsManager.Instance.InPlayerStronghold())
        {
            return false;
        }

        if (!UnitManager.Instance)
        {
            return false;
        }

        if (!UnitManager.Instance.IsDataLoadedFromBackend())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Any one of three conditions ends the tutorial: reaching step 15, progress reward 2 already
    /// collected, or FTUE_Tavern complete. The step test means IsComplete already reports true once
    /// AttackMansion's step is reached.
    /// </summary>
    public override bool IsComplete()
    {
        if (CurrentTutorialStep >= 15)
            return true;
        if (TutorialProgress.isRewardCollected(2))
            return true;
        if (TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_Tavern))
            return true;
        return false;
    }

    /// <summary>
    /// Callback for the card request in PrepareFirstRun. Each entry is expected to carry "card" and
    /// "amount". cardReceived is set before parsing, so Run is unblocked even if nothing valid
    /// arrives.
    /// </summary>
    private void OnFtueCardReceived(string data)
    {
        cardReceived = true;

        JALROTIA_JSONObject nodes = new JALROTIA_JSONObject(data);
        for (int idx = 0, cnt = nodes.Count; idx < cnt; ++idx)
        {
            JALROTIA_JSONObject node = nodes[idx];
            eCardName card = node.GetEnum<eCardName>("card");
            int amount = node.GetInt("amount");
            // The first entry with NONE or a zero amount stops the loop, so entries after it are
            // not added.
            if (card == eCardName.NONE || amount == 0)
                return;
            // With several valid entries, squadCard ends up as the last one added. Each added card
            // gets one scallywag of damage, so there is something to heal.
            squadCard = CardManager.AddCardToPlayer(card, amount);
            if (!squadCard.IsDamaged())
                squadCard.AddDamage(UnitTypes.SCALLYWAG, 1);
        }
    }

    /// <summary>
    /// Resets the step counters and makes sure a damaged squad card exists: it is requested from
    /// the server when missing, otherwise damaged locally. It then clears the battle deck and tops
    /// up resources to cover healing. Construction, upgrade and battle menu are hidden and locked
    /// until later steps reveal them.
    /// </summary>
    public override void PrepareFirstRun()
    {
        ShouldAbort = false;
        CurrentTutorialStep = 0;

        // When the card is missing, squadCard stays null here until OnFtueCardReceived assigns it.
        squadCard = CardManager.GetPlayerCard(eCardName.SQUAD1);
        /* get card if it doesn't exist */
        if (squadCard == null)
        {
            JALROTIA_JSONObject items = new JALROTIA_JSONObject();
            items.AddField("step", 1);
            NetworkManager.Instance.RequestImmediate(new UrlRequest (
                "/cardsystem/ftue/" + GameManager.Instance.PlayerId,
                new System.Collections.Hashtable() { { "data", items.ToString() } },
                OnFtueCardReceived
            ));
        }
        else
        {
            cardReceived = true;

            // Adds one point of damage only if the card is undamaged, so a card that is already
            // hurt is not hurt further.
            if (!squadCard.IsDamaged())
                squadCard.AddDamage(UnitTypes.SCALLYWAG, 1);
        }

        CardManager.ClearBattleDeck();

        PriceData price = CardManager.GetHealingPrice(squadCard);

        // Resources are topped up to the healing price so the repair step can always be paid for.
        EnsureEnoughResources(price);

        HUDElement.Unlock(eHUDElement.GOLD, true);
        HUDElement.ShowElement(eHUDElement.GOLD, true);
        HUDElement.Unlock(eHUDElement.RUM, true);
        HUDElement.ShowElement(eHUDElement.RUM, true);
        HUDElement.Unlock(eHUDElement.CONSTRUCTION, false);
        HUDElement.ShowElement(eHUDElement.CONSTRUCTION, false);
        HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE, false);
        HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE, false);
        HUDElement.Unlock(eHUDElement.BATTLE_MENU, false);
        HUDElement.ShowElement(eHUDElement.BATTLE_MENU, false);
    }

    public override void OnComplete()
    {
        // Index 2 is the same one IsComplete checks through isRewardCollected. The upgrade menu
        // hidden in PrepareFirstRun is given back here.
        if (TutorialProgress.instance)
            TutorialProgress.instance.Set(2);
        HUDElement.Unlock(eHUDElement.RADIAL_MENU_UPGRADE, true);
        HUDElement.ShowElement(eHUDElement.RADIAL_MENU_UPGRADE, true);
    }
    
    public override void Run()
    {
        // The order matters: abort checks run first, then the wait for card data and the squad
        // card, so no step handler runs against a squadCard that is still being fetched.
        CheckForAbort();
        if (WaitForRun())
            return;

        if (!CardManager.CardsLoaded)
            return;

        if (!cardReceived)
            return;

        // Step flow: 0–1 speech, 2–5 heal the card at the barracks, 6–11 open the battle menu and
        // put a squad card in the deck, 12–14 go to the map and attack the camp, 15–16 fight and
        // return home. Values above 16 do nothing.
        switch(CurrentTutorialStep)
        {
            case 0: UseSomeRum(); break;
            case 1: BeforeOpenHangar(); break;
            case 2: HealCard(); break;
            case 3: HighlightRepair(); break;
            case 4: WaitUntilCardReady(); break;
            case 5: ClosePanel(); break;
            case 6: UnitsReady(); break;
            case 7: GoToSelectCardsScreen(); break;
            case 8: PrepareToSelect(); break;
            case 9: SelectSlot(); break;
            case 10:SelectCardToSlot(); break;
            case 11:ApplyBattleDeck(); break;
            case 12:GoToMapView(); break;
            case 13:AttackEnemy(); break;
            case 14:CreateSquad(); break;
            case 15: AttackMansion(); break;
            case 16: DestroyRest(); break;
        }
    }

    /// <summary>
    /// The speech bubble result drives this step. SHOW_BUBBLE logs the repair event. ADVANCE logs
    /// the hangar event and adds SQUAD1 again if the player lost it in the meantime.
    /// </summary>
    void UseSomeRum()
    {
        string tutName = "ALIEN_TUTORIAL_10";
        if (GameManager.Instance.Faction == Faction.HUMANS)
            tutName = "HUMAN_TUTORIAL_10";

        SpeechResult result = ShowSpeechBubble(tutName, guide: TutorialGuideBase.GetFactionTutorialType());
        if (result == SpeechResult.SHOW_BUBBLE) {

            var name = "240_FTUE_HUMAN_WHITMORE_REPAIR";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "240_FTUE_ALIENS_WHITMORE_REPAIR";

            PirateEventCreator.RecordFTUE(name);
        } else if (result == SpeechResult.ADVANCE) {

            var name = "250_FTUE_HUMAN_WHITMORE_HANGAR";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "250_FTUE_ALIENS_WHITMORE_HANGAR";

            PirateEventCreator.RecordFTUE(name);

            PlayerCard squad = CardManager.GetPlayerCard(eCardName.SQUAD1);
            if (squad == null)
                CardManager.AddCardToPlayer(eCardName.SQUAD1, 1);
        }
    }

    /// <summary>
    /// Step 1 only shows the faction's speech bubble. There is no explicit AdvanceStep in this
    /// handler.
    /// </summary>
    void BeforeOpenHangar()
    {
        string tutName = "ALIEN_OPEN_HANGAR";
        if (GameManager.Instance.Faction == Faction.HUMANS)
            tutName = "HUMAN_OPEN_HANGAR";

        ShowSpeechBubble(tutName, guide: TutorialGuideBase.GetFactionTutorialType());
    }
    
    /// <summary>
    /// On the first call of this step it logs, highlights the barracks and its quick-hire button,
    /// and centres the camera on the barracks. Setting CurrentDisplayedStep makes that happen only
    /// once. Later calls advance only when the production screen is open.
    /// </summary>
    void HealCard()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var name = "260_FTUE_HUMAN_SELECT_HANGAR";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "260_FTUE_ALIENS_SELECT_HANGAR";

            PirateEventCreator.RecordFTUE(name);

            name = "270_FTUE_HUMAN_REPAIR_HANGAR";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "270_FTUE_ALIENS_REPAIR_HANGAR";

            PirateEventCreator.RecordFTUE(name);


            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS);
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
            toHighlight.Clear();
            toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
            CurrentDisplayedStep = CurrentTutorialStep;
            if (RtsCamera.instance)
            {
                Building building = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.BASIC_BARRACKS));
                if (building)
                    RtsCamera.instance.JumpTo(building.cachedTransform.position);
            }
        }
        else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN) {
            AdvanceStep();
        }
    }

    /// <summary>
    /// Highlights the heal button of SQUAD1 once. The step advances as soon as squadCard is
    /// healing, and every call made before that logs first-time-experience event 28 again.
    /// </summary>
    void HighlightRepair()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var name = "280_FTUE_HUMAN_REPAIR";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "280_FTUE_ALIENS_REPAIR";

            PirateEventCreator.RecordFTUE(name);

            toHighlight.Clear();
            toHighlight.element = eHLElement.CARD_HEAL;
            toHighlight.cardName = eCardName.SQUAD1;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
            CurrentDisplayedStep = CurrentTutorialStep;
        }

        if (squadCard.IsHealing())
            AdvanceStep();
        else
            PirateEventCreator.FirstTimeExperience(28);
    }
    
    /// <summary>
    /// Highlights the barracks, the instant-finish button and quick hire once. If healing stops
    /// while the card is still damaged, it goes back to the repair highlight. When the card is
    /// fully healed, the population HUD is revealed and the step advances.
    /// </summary>
    void WaitUntilCardReady()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var name = "290_FTUE_HUMAN_FREE_REPAIR";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "290_FTUE_ALIENS_FREE_REPAIR";

            PirateEventCreator.RecordFTUE(name);
            CurrentDisplayedStep = CurrentTutorialStep;

            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);

            toHighlight.Clear();
            toHighlight.element = eHLElement.INSTANT_FINISH;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);

            toHighlight.Clear();
            toHighlight.buildingType = eBuildingType.BASIC_BARRACKS;
            toHighlight.element = eHLElement.QUICK_HIRE_UNIT_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }

        // The two checks exclude each other through IsDamaged, so a single call never both
        // backtracks and advances.
        if (!squadCard.IsHealing() && squadCard.IsDamaged())
            BacktrackStep();
        if (!squadCard.IsDamaged())
        {
            HUDElement.Unlock(eHUDElement.POPULATION, true);
            HUDElement.ShowElement(eHUDElement.POPULATION, true);
            AdvanceStep();
        }
    }
    
    /// <summary>
    /// Step 5 shows nothing new. It only marks the step as displayed.
    /// </summary>
    protected void ClosePanel()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
            CurrentDisplayedStep = CurrentTutorialStep;

        // Moves on only once no panel is open. Meanwhile the production screen is closed here
        // and the battle menu is enabled.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.NONE)
            AdvanceStep();
        // Tested after the NONE check, so on a call that advances, this branch cannot also run.
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN)
        {
            GUIManager.Instance.HideCurrentInGamePanel();
            // Cleared together with hiding the panel, so no building remains selected; the previous
            // window is not brought back.
            BuildingManager.Instance.activeBuilding = null;
            GUIManager.Instance.RestorePreviousWindow(shouldRestore: false);
            HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
            HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);
        }
    }

    /// <summary>
    /// Step 6. On first display it hides the guide background and unlocks the battle menu and
    /// friends HUD. After the bubble it waits for the MAP_MENU panel, logs it and advances.
    /// </summary>
    void UnitsReady()
    {
        string tutName = "ALIEN_TUTORIAL_11";
        string highlightName = "scallywag_spawn_05";
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            tutName = "HUMAN_TUTORIAL_11";
            highlightName = "scallywag_spawn_05";
        }
        SpeechResult result = ShowSpeechBubble(tutName, guide: TutorialGuideBase.GetFactionTutorialType());
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            if (TutorialsManager.Instance.GuideScreen)
                TutorialsManager.Instance.GuideScreen.ShowBackground(false);

            PirateEventCreator.FirstTimeExperience(30);

            HUDElement.Unlock(eHUDElement.BATTLE_MENU, true);
            HUDElement.ShowElement(eHUDElement.BATTLE_MENU, true);

            HUDElement.Unlock(eHUDElement.FRIENDS, true);
            HUDElement.ShowElement(eHUDElement.FRIENDS, true);

            var name = "300_FTUE_HUMAN_WHITMORE_BATTLE";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "300_FTUE_ALIENS_WHITMORE_BATTLE";

            PirateEventCreator.RecordFTUE(name);
        }
        else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP_MENU) {
            PirateEventCreator.RecordFTUE("Map has been opened");
            AdvanceStep();
        }
    }

    /// <summary>
    /// Step 8 shows the squad-assembly speech, then advances when the MAP_MENU panel is the open
    /// in-game panel.
    /// </summary>
    void PrepareToSelect()
    {
        string tutName = "ALIEN_ASSEMBLE_SQUAD";
        string highlightName = "scallywag_spawn_05";
        if (GameManager.Instance.Faction == Faction.HUMANS)
        {
            tutName = "HUMAN_ASSEMBLE_SQUAD";
            highlightName = "scallywag_spawn_05";
        }

        SpeechResult result = ShowSpeechBubble(tutName, guide: TutorialGuideBase.GetFactionTutorialType());
        if (result == SpeechResult.SHOW_BUBBLE)
        {
            var name = "320_FTUE_HUMAN_WHITMORE_SQUAD_SELECT";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "320_FTUE_ALIENS_QUEEN_SQUAD_SELECT";

            PirateEventCreator.RecordFTUE(name);
        }
        else if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.MAP_MENU)
            AdvanceStep();
    }

    /// <summary>
    /// Step 7. Any production screen still open is closed first. The battle menu button is
    /// highlighted only once the HUD panel is active, so until then this step keeps waiting.
    /// Because of the else-if, the advance when SquadSelectionScreen appears can only come on a
    /// later call than the highlight.
    /// </summary>
    void GoToSelectCardsScreen()
    {
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.PRODUCTION_SCREEN)
        {
            GUIManager.Instance.HideCurrentInGamePanel();
            BuildingManager.Instance.activeBuilding = null;
            GUIManager.Instance.RestorePreviousWindow(shouldRestore: false);
        }

        if (CurrentDisplayedStep < CurrentTutorialStep && HUDPanel.instance.isActiveAndEnabled)
        {
            var name = "310_FTUE_HUMAN_BATTLE";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "310_FTUE_ALIENS_BATTLE";

            PirateEventCreator.RecordFTUE(name);

            CurrentDisplayedStep = CurrentTutorialStep;

            toHighlight.Clear();
            toHighlight.element = eHLElement.BATTLE_MENU_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }
        else if (SquadSelectionScreen.instance != null)
            AdvanceStep();
    }

    /// <summary>
    /// Step 9. If the selection screen is gone, it goes back two steps to GoToSelectCardsScreen. If
    /// any squad card is already in the deck, it skips two steps to ApplyBattleDeck (11). Otherwise
    /// it highlights an empty unit slot once.
    /// </summary>
    void SelectSlot()
    {
        if (SquadSelectionScreen.instance == null) {
            BacktrackStep(2);
            return;
        }
        if (SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD1)
            || SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD2)
            || SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD3))
        {
            AdvanceStep(2);
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var name = "330_FTUE_HUMAN_USE_SQUAD";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "330_FTUE_ALIENS_USE_SQUAD";

            PirateEventCreator.RecordFTUE(name);

            CurrentDisplayedStep = CurrentTutorialStep;

            toHighlight.Clear();
            toHighlight.element = eHLElement.CARD_SLOT;
            toHighlight.cardType = eCardType.UNIT;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }

    }
    
    /// <summary>
    /// Step 10. A squad card in the deck advances to 11. With the screen closed, it goes back three
    /// steps to 7. With no unit slot selected, it goes back one step to SelectSlot. Otherwise it
    /// replaces the slot highlight with a card highlight once.
    /// </summary>
    void SelectCardToSlot()
    {
        if (SquadSelectionScreen.instance)
            if (SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD1)
                || SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD2)
                || SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD3))
            {
                AdvanceStep();
                return;
            }
        if (SquadSelectionScreen.instance == null)
            BacktrackStep(3);
        else
        {
            SelectionSlot currentSelected = SelectionSlots.instance ? SelectionSlots.instance.currentSelected : null;
            if (currentSelected == null || currentSelected.cardType != eCardType.UNIT) {
                BacktrackStep(1);
                return;
            }

            if (CurrentDisplayedStep < CurrentTutorialStep)
            {
                CurrentDisplayedStep = CurrentTutorialStep;
                TutorialsManager.Instance.ClearHighlights();
                toHighlight.Clear();
                toHighlight.element = eHLElement.CARD;
                TutorialsManager.Instance.HighlightElement(ref toHighlight);
            }
        }
    }

    /// <summary>
    /// Step 11. The advance test runs before the first display, so an already open battle menu or a
    /// recorded click on apply skips the highlight. Later calls go back four steps to 7 if the
    /// screen closed, or one step to 10 if the squad card left the deck.
    /// </summary>
    void ApplyBattleDeck()
    {
        toCheckAdvancement.Clear();
        toCheckAdvancement.element = eHLElement.CARD_APPLY;
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.BATTLE_MENU
            || TutorialsManager.Instance.IsElementClicked(ref toCheckAdvancement))
        {
            AdvanceStep();
            return;
        }
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var name = "340_FTUE_HUMAN_GO";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "340_FTUE_ALIENS_GO";

            PirateEventCreator.RecordFTUE(name);

            CurrentDisplayedStep = CurrentTutorialStep;

            toHighlight.Clear();
            toHighlight.element = eHLElement.CARD_APPLY;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
            return;
        }
        else
        {
            if (SquadSelectionScreen.instance == null) {
                BacktrackStep(4);
                return;
            }
            if (!SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD1)
                && !SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD2)
                && !SquadSelectionScreen.instance.CardInBattleDeck(eCardName.SQUAD3))
            {
                BacktrackStep();
                return;
            }
        }
    }

    /// <summary>
    /// Step 12. Being in map view advances at once. Otherwise the map button is highlighted once.
    /// After that, leaving the BATTLE_MENU panel goes back four steps to PrepareToSelect (8).
    /// </summary>
    void GoToMapView()
    {
        if (TutorialsManager.Instance.InMapView())
        {
            AdvanceStep();
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {

            var name = "350_FTUE_HUMAN_CHAPTER_1";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "350_FTUE_ALIENS_CHAPTER_1";

            PirateEventCreator.RecordFTUE(name);

            CurrentDisplayedStep = CurrentTutorialStep;

            toHighlight.Clear();
            toHighlight.element = eHLElement.MAP_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }
        else
        {
            if (GUIManager.Instance.CurrentInGamePanelID != PanelContainer.ContainerID.BATTLE_MENU)
            {
                BacktrackStep(4);
                return;
            }
        }
    }

    /// <summary>
    /// Step 13. It highlights the first enemy camp and the attack button once. It advances when the
    /// player is inside the camp, and goes back one step if map view was left first.
    /// </summary>
    void AttackEnemy()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            var name = "360_FTUE_HUMAN_ATTACK";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "360_FTUE_ALIENS_ATTACK";

            PirateEventCreator.RecordFTUE(name);

            CurrentDisplayedStep = CurrentTutorialStep;

            toHighlight.Clear();
            toHighlight.element = eHLElement.FIRST_EVIL_PIRATE_CAMP;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);

            toHighlight.Clear();
            toHighlight.element = eHLElement.MAP_MENU_ATTACK_BUTTON;
            TutorialsManager.Instance.HighlightElement(ref toHighlight);
        }
        else
        {
            if (TutorialsManager.Instance.InEvilPirateCamp())
                AdvanceStep();
            else if (!TutorialsManager.Instance.InMapView())
            {
                PirateEventCreator.RecordFTUE("Map menu has been closed");
                BacktrackStep();
            }
        }
    }
    
    /// <summary>
    /// Step 14. Leaving the camp goes back two steps to GoToMapView. The one-time setup waits for
    /// BattleControl.initialized, then reveals the battle HUD, shows a 4-second reminder below the
    /// unit cards, jumps the camera and highlights a drag from a unit card to the other faction's
    /// mansion. Any deployed squad advances the step.
    /// </summary>
    void CreateSquad()
    {
        if (!TutorialsManager.Instance.InEvilPirateCamp())
        {
            BacktrackStep(2);
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep && BattleControl.initialized)
        {
            var name = "380_FTUE_HUMAN_DRAG_SQUAD";
            if (GameManager.Instance.Faction == Faction.ALIENS)
                name = "380_FTUE_ALIENS_DRAG_SQUAD";

            PirateEventCreator.RecordFTUE(name);

            HUDElement.Unlock(eHUDElement.GRADIENT_BG, true);
            HUDElement.ShowElement(eHUDElement.GRADIENT_BG, true);

            HUDElement.Unlock(eHUDElement.UNIT_SCALLYWAG, true);
            HUDElement.ShowElement(eHUDElement.UNIT_SCALLYWAG, true);

            HUDElement.Unlock(eHUDElement.LOOT, true);
            HUDElement.ShowElement(eHUDElement.LOOT, true);

            HUDElement.Unlock(eHUDElement.PROGRESS, true);
            HUDElement.ShowElement(eHUDElement.PROGRESS, true);

            string message = "ALIEN_TUTORIAL_12";
            if (GameManager.Instance.Faction == Faction.HUMANS)
                message = "HUMAN_TUTORIAL_12";

            int underUnitsX = 535; // magic numbers from TutorialMask.
            int underUnitsY = -520;
            ReminderMessage result = GUIManager.Instance.ShowReminderMessage(
                Language.Get(message, "Tutorial"),
                underUnitsX, underUnitsY);
            if (result)
            {
                result.Duration = 4f; // do not remove, we were asked to 4 seconds.
            }

            if (RtsCamera.instance)
            {
                Building building = null;
                // The camera target uses the player's own faction mansion type (MANSION for
                // humans), while the drag target set just below uses the other faction's type.
                if (GameManager.Instance.Faction == Faction.HUMANS)
                    building = Building.GetBuilding(eBuildingType.MANSION);
                else
                    building = Building.GetBuilding(eBuildingType.MANSION_ALIEN);
                if (building)
                    RtsCamera.instance.JumpTo(building.cachedTransform.position);
            }
            fromHighlight.Clear();
            fromHighlight.element = eHLElement.CARD;
            fromHighlight.cardType = eCardType.UNIT;

            toHighlight.Clear();
            toHighlight.element = eHLElement.BUILDING;
            if (GameManager.Instance.Faction == Faction.HUMANS)
                toHighlight.buildingType = eBuildingType.MANSION_ALIEN;
            else
                toHighlight.buildingType = eBuildingType.MANSION;

            TutorialsManager.Instance.HighlightElement(toHighlight, fromHighlight);
            CurrentDisplayedStep = CurrentTutorialStep;
        }
        else
        {
            if (SquadManager.Instance.GetSquadCount() > 0)
            {
                // Cleared before advancing so the drag highlight's object does not stay marked as
                // highlighted.
                UICamera.HasHightLightObj = null;

                var name = "390_FTUE_HUMAN_SQUADS_DEPLOYED";
                if (GameManager.Instance.Faction == Faction.ALIENS)
                    name = "390_FTUE_ALIENS_SQUADS_DEPLOYED";

                PirateEventCreator.RecordFTUE(name);
                PirateEventCreator.FirstTimeExperience(36);
                AdvanceStep();
            }
        }
    }
    
    /// <summary>
    /// Step 15. Leaving the camp goes back four steps to ApplyBattleDeck. The camera follow is
    /// retried on each call until the first squad has a valid user target. The step advances when
    /// the mansion is destroyed.
    /// </summary>
    void AttackMansion()
    {
        if (!TutorialsManager.Instance.InEvilPirateCamp())
        {
            BacktrackStep(4);
            return;
        }

        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("49 - Attack mansion dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
        }

        if (!followSet)
        {
            // follow squad
            var squad = SquadManager.Instance.GetSquadAt(0);
            if (squad)
            {
                var target = squad.userTarget;
                if (target != null && target.IsValid && RtsCamera.instance)
                {
                    RtsCamera.instance.Follow(squad.centerObject);
                    followSet = true;
                }
            }
        }
        // isBuildingDestroyed turns the player-side type into the enemy's, so this is the other
        // faction's mansion, the one highlighted as the drag target.
        if (TutorialsManager.Instance.isBuildingDestroyed(eBuildingType.MANSION))
        {
            PirateEventCreator.RecordFTUE("50 - Attack mansion dialog end");
            AdvanceStep();
        }
    }
    
    /// <summary>
    /// Step 16. The first call only logs and returns. Later calls hide the reminder once no enemy
    /// buildings are alive. Returning to the player's stronghold locks and hides the battle menu
    /// and friends HUD again and advances past the last step.
    /// </summary>
    void DestroyRest()
    {
        if (CurrentDisplayedStep < CurrentTutorialStep)
        {
            PirateEventCreator.RecordFTUE("51 - Destroy rest dialog begin");
            CurrentDisplayedStep = CurrentTutorialStep;
            return;
        }
        else
        {
            if (!RaidManager.Instance.AreBuildingsAlive())
                GUIManager.Instance.HideReminderMessage();
        }

        if (TutorialsManager.Instance.InPlayerStronghold())
        {
            PirateEventCreator.RecordFTUE("52 - Destroy rest dialog end");
            HUDElement.Lock(eHUDElement.BATTLE_MENU, true);
            HUDElement.HideElement(eHUDElement.BATTLE_MENU);

            HUDElement.Lock(eHUDElement.FRIENDS, true);
            HUDElement.HideElement(eHUDElement.FRIENDS);
            AdvanceStep();
        }
    }
}
