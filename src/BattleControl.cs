/*
 * Builds and runs the battle card bar. On enable it turns each battle-deck entry into a card
 * button on a grid: unit and leader cards get a squad builder button, and powerup cards get a
 * placeable item prefab chosen by faction. It keeps a single selected card, or an
 * all-squads-selected mode, in step with the squad manager's selection, raising selected cards and
 * lowering the rest. While the static cardDrag flag is set, the camera is frozen, a coroutine
 * moves a range plane under the held touch point and highlights buildings there, and a drag
 * indicator follows the finger. Instance, initialized, cardDrag and the range plane are static and
 * shared.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DeltaDNA;
using System;

public class BattleControl : MonoBehaviour 
{
    #region Types
    /// <summary>
    /// Pairs a powerup type with its card button prefab for each faction; Awake keeps alienPrefab
    /// when the player's faction is ALIENS and prefab otherwise.
    /// </summary>
    [Serializable]
    public struct ConsumableButtonPrefab
    {
        public PowerupType type;
        public GameObject prefab;
        public GameObject alienPrefab;
    }
    #endregion

    #region Inspector

    public GameObject dragIndicator;
    public UISprite dragIndicatorCardSprite;
    public UISprite dragIndicatorCardBackgroundSprite;
    public GameObject dragIndicatorDropPosition;
    public GameObject squadButtonResource;
    public SquadBuilder builder;
    public UIGrid unitGrid;
    public SquadSelectAllButton selectAllButton;
    public UIPanel panel;

    /// <summary>
    /// False after OnEnable and OnDisable, and true only once InitButtons reaches its end; it stays
    /// false in the player stronghold or when the deck yields no card data.
    /// </summary>
    public static bool initialized;

    #endregion

    #region Privates

    /// <summary>
    /// Radius used for the range plane and the building queries; DragStart sets it to 5, or to the
    /// consumable's AOE when an item card is selected.
    /// </summary>
    [NonSerialized]
    public float currentRange = 1.0f;
    private Vector3 dragDelta = Vector3.zero;
    private Vector3 cardStartPosLocal = Vector3.zero;
    private bool selectedCardVisible = true;
    private Color lastDraggedNormalColor = Color.white;

    /// <summary>
    /// Coroutine wrapper around UpdateReferencePlane; it is stopped before a new one starts in
    /// DragStart and when the component is disabled.
    /// </summary>
    private Task rangeIndicatorTask;

    private bool wasDragging;
    private PlayerCard lastDragged;
    private UISprite lastDraggedSprite;

    #endregion

    #region StaticRefs
    public static BattleControl Instance;
    #endregion

    #region Privates
    /// <summary>
    /// Buttons currently in the grid, in creation order; entries can be destroyed Unity objects,
    /// which is why most loops skip null entries.
    /// </summary>
    private List<BattleCardButton> cardButtons = new List<BattleCardButton>();
    #endregion

    #region Get/Setters
    public List<ConsumableButtonPrefab> itemButtonResources;

    /// <summary>
    /// Maps a powerup type to the faction-specific prefab; because it is filled with Add, a type
    /// listed twice in itemButtonResources throws in Awake.
    /// </summary>
    private Dictionary<PowerupType, GameObject> itemDict;

    /// <summary>
    /// Every building tinted during the current drag frame, so ClearHighlights can turn them all
    /// off before the next frame re-highlights.
    /// </summary>
    private List<Building> _highlightedBuildings = new List<Building>();
    private List<Building> _buildingsInRange = new List<Building>();

    /// <summary>
    /// Static drag flag read by Update, LateUpdate and the range-plane loop; that loop exits as
    /// soon as it turns false.
    /// </summary>
    internal static bool cardDrag = false;
    internal static bool cardDragOffset = false;

    internal bool selected = false;
    private BattleCardButton selectedCard;

    private bool _AllSquadCardsSelected = false;
    /// <summary>
    /// Turning select-all on drops the single selected card; turning it off leaves selectedCard
    /// untouched, so SquadRemoved picks a card itself.
    /// </summary>
    internal bool AllSquadCardsSelected 
    { 
        get { return _AllSquadCardsSelected; }
        set 
        {
            if (value)
            {
                // Select All deselects normally selected card
                selectedCard = null;
            }
            _AllSquadCardsSelected = value;
        }
    }

    /// <summary>
    /// Zero means not yet computed; HideSelectedCard fills it on the first drag that has a dragged
    /// sprite and keeps it afterwards.
    /// </summary>
    private float cardDragYThreshold = 0f;

    /// <summary>
    /// False at each drag start; UpdateIndicatorLocation latches it true once the indicator passes
    /// cardDragYThreshold, after which the indicator follows the finger fully and tilts by -20
    /// degrees.
    /// </summary>
    private bool selectedCardAttachedToFinger = false;
    private Vector3 currentIndicatorPos;

    #endregion

    #region Unity

    /// <summary>
    /// Runs before OnEnable on the same object, so itemDict already exists when OnEnable calls
    /// InitGrid.
    /// </summary>
    private void Awake()
    {
        Instance = this;

        if (builder == null) builder = GetComponent<SquadBuilder>();

        // The grid places cards instantly instead of animating them into position.
        unitGrid.animateSmoothly = false;
        itemDict = new Dictionary<PowerupType, GameObject>();
        foreach (var prefab in itemButtonResources)
        {
            if (GameManager.Instance.Faction == Faction.ALIENS)
            {
                itemDict.Add(prefab.type, prefab.alienPrefab);
            }
            else
            {
                itemDict.Add(prefab.type, prefab.prefab);
            }
        }
    }

    /// <summary>
    /// Subscribes to squad spawns and rebuilds the card grid on every enable, except inside the
    /// player's stronghold, where no cards are built and initialized stays false.
    /// </summary>
    void OnEnable()
    {
        SquadManager.SquadSpawned += OnSquadSpawned;
        initialized = false;
        ShowSelectAllButton(true);

        if (!GameManager.Instance.IsInPlayerStronghold())
        {
            InitGrid();
        }
        HideDragIndicator();
    }

    /// <summary>
    /// Stops the range-plane coroutine and destroys all card objects, so a later OnEnable starts
    /// from an empty list.
    /// </summary>
    void OnDisable()
    {
        if (rangeIndicatorTask != null)
        {
            rangeIndicatorTask.Stop();
        }

        ClearCards();
        initialized = false;
        SquadManager.SquadSpawned -= OnSquadSpawned;
    }

    #endregion

    #region Public Methods

    internal void DeselectCards()
    {
        OnSquadSelected(null);
    }

    /// <summary>
    /// True only when both references are non-null and refer to the same button.
    /// </summary>
    internal bool IsSelected(BattleCardButton battleCardButton)
    {
        if (selectedCard == null || battleCardButton == null) return false;
        else return selectedCard == battleCardButton;
    }

    /// <summary>
    /// Switching to a different card resets the previous squad card's queue and cancels its
    /// activation. Passing null deselects everything. When the new card is null or an item card,
    /// the squad manager's selection is cleared, so a consumable never stays selected alongside
    /// squads. The visuals are then refreshed in manual mode.
    /// </summary>
    internal void OnSquadSelected(BattleCardButton battleCardButton)
    {
        if (this.selectedCard != null && this.selectedCard != battleCardButton)
        {
            // Reset Queue
            if (this.selectedCard.squadButton != null)
            {
                this.selectedCard.squadButton.ResetQueue();
            }
            this.selectedCard.CancelActivation();
        }

        this.selectedCard = battleCardButton;
        if (this.selectedCard != null)
        {
            // If we select a saved/recalled squad
            // reset all squad screen selection
            Instance.AllSquadCardsSelected = false;
        }

        if (battleCardButton == null || (battleCardButton != null && battleCardButton.itemButton != null))
        {
            SquadManager.Instance.ClearSelection();
        }

        OnSquadSelected(true);
    }

    /// <summary>
    /// If the selected card was queued by QueueSelectAll, select-all mode is restored once.
    /// Otherwise the card visuals are rebuilt from the squad manager's current selection.
    /// </summary>
    internal void OnSquadSpawned()
    {
        if (selectedCard != null && selectedCard.restoreAllCardSelect)
        {
            this.RestoreSelectAll(selectedCard);
        }
        else
        {
            OnSquadSelected(false);
           
        }
    }

    /// <summary>
    /// Has two modes. With setManually false, any card whose squad the squad manager has selected
    /// is raised and tinted with its squad colour, so several cards can be raised and selectedCard
    /// ends up as the last match; for squads A and C selected among cards [A, B, C], A and C are
    /// raised and selectedCard is C. With setManually true, only the card equal to selectedCard
    /// that has a playerCard is raised. All other cards are lowered.
    /// </summary>
    internal void OnSquadSelected(bool setManually)
    {
        for (int i = 0; i < cardButtons.Count; i++)
        {
            if (cardButtons[i] == null) continue;

            if ((this.cardButtons[i].squadButton != null && SquadManager.Instance.IsSelected(this.cardButtons[i].squadButton.m_Squad) && !setManually) ||
                (this.cardButtons[i].playerCard != null && (selectedCard == cardButtons[i]) && (setManually == true)))
            {
                selectedCard = this.cardButtons[i];
                if (this.selectedCard.CardUIBase != null)
                {
                    // In the non-manual branch, the condition above only passes when squadButton
                    // is non-null, so m_Squad can be read here.
                    if (setManually == false)
                    {
                        this.selectedCard.CardUIBase.ShowHighlight(true, this.selectedCard.squadButton.m_Squad.SquadColor);
                    }
                    else
                    {
                        this.selectedCard.CardUIBase.ShowHighlight(true);
                    }
                }

                ChangeCardButtonSelect(this.cardButtons[i]);
            }
            else
            {
                this.DeselectCard(cardButtons[i]);
            }
        }
    }

    /// <summary>
    /// Selected cards sit 25 units higher than the 0 that DeselectCard uses, and are drawn in
    /// front.
    /// </summary>
    private void ChangeCardButtonSelect(BattleCardButton btn)
    {
        Vector3 localPos = btn.transform.localPosition;

        // raising the card
        localPos.y = 25f;
        btn.transform.localPosition = localPos;

        // resetting the scale
        btn.transform.localScale = Vector3.one;

        // change z pos
        btn.SetCardDepth(true);

        // set selected variable
        btn.selected = true;

        // highlight
        if (btn.CardUIBase != null)
        {
            btn.CardUIBase.ShowHighlight(true);
        }
    }

    /// <summary>
    /// Raises the card of every squad that is not dead and lowers item cards. Dead squads' cards
    /// are skipped and keep their current state.
    /// </summary>
    internal void OnSquadSelectAll()
    {
        for (int i = 0; i < cardButtons.Count; i++)
        {
            if (cardButtons[i] == null) continue;

            if (this.cardButtons[i].squadButton != null)
            {
                if(this.cardButtons[i].squadButton.m_Squad != null && this.cardButtons[i].squadButton.m_Squad.IsDead())
                    continue;

                if (this.cardButtons[i].CardUIBase != null)
                {
                    this.cardButtons[i].CardUIBase.ShowHighlight(true);
                }

                ChangeCardButtonSelect(this.cardButtons[i]);
            }
            else
            {
                this.DeselectCard(cardButtons[i]);
            }
        }
    }

    /// <summary>
    /// Marks the card so the next OnSquadSpawned restores select-all mode through RestoreSelectAll.
    /// </summary>
    internal void QueueSelectAll(BattleCardButton battleCardButton)
    {
        if (battleCardButton != null)
        {
            battleCardButton.restoreAllCardSelect = true;
        }
    }

    internal void ResetQueueSelectAll()
    {
        for (int i = 0; i < cardButtons.Count; i++)
        {
            if (cardButtons[i] != null)
            {
                cardButtons[i].restoreAllCardSelect = false;
            }
        }
    }

    /// <summary>
    /// Consumes the queued flag so select-all is restored only once, then selects all squads in the
    /// manager, raises their cards and sets the mode.
    /// </summary>
    internal void RestoreSelectAll(BattleCardButton battleCardButton)
    {
        if (battleCardButton != null && battleCardButton.restoreAllCardSelect)
        {
            battleCardButton.restoreAllCardSelect = false;
            SquadManager.Instance.SelectAllSquads(true);
            OnSquadSelectAll();
            AllSquadCardsSelected = true;
        }
    }

    /// <summary>
    /// To Check if the card is in cooldown
    /// in tutorials
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public bool IsButtonDisable(eCardName name)
    {
        // Returns true if any card with the given name is flagged disabled, and false when none
        // match or the list is empty.
        for (int i = 0; i < cardButtons.Count; i++)
        {
            if (cardButtons[i].cardName == name && cardButtons[i].cardDisabled)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// With exactly one squad left while select-all is on, it leaves select-all mode and takes the
    /// last raised card in list order as the selected card. With zero squads it clears the
    /// selection. With two or more squads nothing changes.
    /// </summary>
    internal void SquadRemoved()
    {
        int count = SquadManager.Instance.GetSquadCount();

        if (count <= 1)
        {
            if (count == 1 && AllSquadCardsSelected)
            {
                AllSquadCardsSelected = false;
                for (int i = 0; i < cardButtons.Count; i++)
                {
                    if (cardButtons[i] != null && cardButtons[i].selected)
                    {
                        selectedCard = cardButtons[i];
                    }
                }
            }
            else if (count == 0)
            {
                selectedCard = null;
            }
        }
    }

    /// <summary>
    /// Undoes ChangeCardButtonSelect: it lowers the card to y 0, resets its scale and depth, and
    /// clears its selected flag. Item cards also have any pending activation cancelled.
    /// </summary>
    internal void DeselectCard(BattleCardButton battleCardButton)
    {
        if (battleCardButton.CardUIBase != null)
        {
            battleCardButton.CardUIBase.ShowHighlight(false);
        }

        Vector3 localPos = battleCardButton.transform.localPosition;

        localPos.y = 0f;
        battleCardButton.transform.localPosition = localPos;
        battleCardButton.transform.localScale = Vector3.one;

        battleCardButton.SetCardDepth(false);
        battleCardButton.selected = false;
        // The highlight is turned off again when CardUIBase exists.
        if (battleCardButton.CardUIBase != null)
        {
            battleCardButton.CardUIBase.ShowHighlight(false);
        }

        if (battleCardButton.itemButton)
        {
            battleCardButton.CancelActivation();
        }
    }

    public void ShowSelectAllButton(bool status)
    {
        if (this.selectAllButton)
        {
            NGUITools.SetActive(this.selectAllButton.gameObject, status);
        }
    }

    /// <summary>
    /// Only the Sea4Consumable tutorial (GrenadeBomb) and the BombardmentConsumable tutorial
    /// (ShipSupport) add an extra item card. itemDict must contain that type, or the lookup throws.
    /// The grid is repositioned in every case.
    /// </summary>
    public void AddTutorialButtons(TutorialsManager.Tutorial current)
    {
        // Only the consumable tutorials need extra buttons
        if (current == TutorialsManager.Tutorial.BombardmentConsumable ||
            current == TutorialsManager.Tutorial.Sea4Consumable)
        {
            GameObject tutorialObject = null;
            if (current == TutorialsManager.Tutorial.Sea4Consumable)
            {
                tutorialObject = itemDict[PowerupType.GrenadeBomb];
            }
            else if (current == TutorialsManager.Tutorial.BombardmentConsumable)
            {
                tutorialObject = itemDict[PowerupType.ShipSupport];
            }

            if (tutorialObject)
            {
                GameObject cardButton = GameObject.Instantiate(tutorialObject);
                if (cardButton)
                {
                    Transform cardButtonT = cardButton.transform;
                    unitGrid.AddChild(cardButtonT, false);
                    cardButtonT.localScale = Vector3.one;
                    BattleCardButton button = cardButton.GetComponent<BattleCardButton>();
                    if (button)
                    {
                        button.itemButton = cardButton.GetComponent<PlaceableItem>();
                        if (button.itemButton != null)
                        {
                            button.itemButton.Init(button);
                            this.cardButtons.Add(button);
                        }
                    }
                }
            }
        }

        ResetGrid();
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Order matters: old buttons are destroyed first, new ones are created from the battle deck,
    /// then the grid lays them out.
    /// </summary>
    public void InitGrid()
    {
        ClearCards();
        InitButtons();
        ResetGrid();
    }

    /// <summary>
    /// Iterates backwards and destroys each card's game object; Unity performs the destroy at the
    /// end of the frame, while the list is emptied at once.
    /// </summary>
    private void ClearCards()
    {
        // Clear
        for (int i = cardButtons.Count - 1; i >= 0; i--)
        {
            BattleCardButton button = cardButtons[i];
            if (button) 
            {
                GameObject.Destroy(button.gameObject);
            }
        }
        cardButtons.Clear();        
    }

    /// <summary>
    /// Empties the squad builder's storage, then creates a CardBase for each battle-deck entry that
    /// has card data. A button is instantiated per card and wired by type: unit and leader cards to
    /// a SquadBuilderButton, powerup cards to a PlaceableItem. cardCounter starts at the number of
    /// cards and drops after each card that reaches the type switch, so three cards receive 3, 2
    /// and 1. A card skipped earlier does not lower it, and the next card gets the same number.
    /// </summary>
    private void InitButtons()
    {
        int cardCounter = 1;
        bool hasLeader = false;

        // Clean the queue first
        builder.m_unitsInStorage.Clear();

        // Init all cards first (so they become castable units)
        List<CardBase> cardBases = new List<CardBase>();
        CardData cardData;
        Tuple<eCardName, int> cardNames;
        for (int i = 0, n = CardManager.BattleDeck.Count; i < n; i++)
        {
            cardNames = CardManager.BattleDeck[i];
            cardData = CardManager.GetCardData(cardNames.First);
            if (cardData == null) continue;
            CardBase cb = cardData.CreateCard();
            cardBases.Add(cb);
        }
        
        if (cardBases.Count == 0)
        {
            // Returns before setting initialized, so the bar stays uninitialized when the deck
            // yields no card data.
            Debug.LogError("Failed BC init #No_Cards");
            return;
        }
        
        cardCounter = cardBases.Count;
        GameObject buttonGo = null;
        foreach (CardBase card in cardBases)
        {
            // Without a button resource every card is skipped, yet initialized is still set to
            // true at the end.
            if (this.squadButtonResource == null) continue;
            
            buttonGo = (GameObject)GameObject.Instantiate(this.squadButtonResource);
            if (buttonGo == null)
            {
                Debug.LogError("Failed BC init #1");
                continue;
            }

            BattleCardButton button = buttonGo.GetComponent<BattleCardButton>();
            if (button == null)
            {
                Debug.LogError("Failed BC init #2");
                GameObject.Destroy(buttonGo);
                continue;
            }
           
            button.Init(card.Name, this, cardCounter);

            if (!button.cardInited)
            {
                GameObject.Destroy(buttonGo);
                continue;
            }            
                        
            // A powerup card is kept only if it is a PowerupCard and itemDict holds a non-null
            // prefab for its type. The item is then parented under the button, which lets the
            // later GetComponentInChildren call find its PlaceableItem.
            if (button.cardType == eCardType.POWERUP)
            {
                // Not initialized
                bool deleteCard = false;
                if (card.EntityType == eCardType.POWERUP && !(card is PowerupCard))
                {
                    Debug.LogError("Failed BC init #4");
                    deleteCard = true;
                }
                // Any failed check marks the card for deletion. It is destroyed before its item
                // instance is created.
                if (!itemDict.ContainsKey(button.powerupType))
                {
                    Debug.LogError("Failed BC init #5");
                    deleteCard = true;
                }
                else if (itemDict[button.powerupType] == null)
                {
                    Debug.LogError("Failed BC init #6");
                    deleteCard = true;
                }
                if (deleteCard)
                {
                    Debug.LogError("Failed BC init #8");
                    GameObject.Destroy(buttonGo);
                    continue;
                }
                
                GameObject itemPrefab = (GameObject)GameObject.Instantiate(itemDict[button.powerupType]);

                if (itemPrefab == null)
                {
                    Debug.LogError("Failed BC init #7");
                    deleteCard = true;
                    continue;
                }
                
                // Make the card spawnable button a child of the placeable item, to select it later
                itemPrefab.transform.parent = buttonGo.transform;
                itemPrefab.transform.localPosition = Vector3.zero;
            }
            
            Transform t = buttonGo.transform;            
            unitGrid.AddChild(t, true);
            t.localScale = Vector3.one;
            
            if (button)
            {
                switch (button.cardType)
                {
                case eCardType.UNIT:                    
                case eCardType.LEADER:
                    
                    // Unit and leader cards initialise their squad button the same way; only
                    // leaders set hasLeader. Cards without a SquadBuilderButton are destroyed and
                    // never join cardButtons.
                    if (button.squadButton == null)
                    {
                        button.squadButton = buttonGo.GetComponentInChildren<SquadBuilderButton>();
                    }
                    button.itemButton = null;

                    if (button.squadButton != null)
                    {
                        if (button.cardType == eCardType.LEADER)
                        {
                            button.squadButton.Init(builder, button.units);
                            hasLeader = true;
                        }
                        else
                        {
                            button.squadButton.Init(builder, button.units);
                        }
                        this.cardButtons.Add(button);
                    }
                    else
                    {
                        GameObject.Destroy(buttonGo);
                    }
                    break;
                    
                case eCardType.POWERUP:
                    if (button.itemButton == null)
                    {
                        button.itemButton = buttonGo.GetComponentInChildren<PlaceableItem>();
                    }
                    if (button.squadButton != null)
                    {
                        // Destroys only the SquadBuilderButton component, not the card's game
                        // object.
                        GameObject.Destroy(button.squadButton);
                    }
                    if (button.itemButton != null)
                    {
                        button.itemButton.Init(button);
                        cardButtons.Add(button);
                    }
                    else
                    {
                        Debug.LogError("Failed BC init #9");
                        GameObject.Destroy(buttonGo);
                    }
                    
                    break;
                }
                
                cardCounter--;
                AddTutorialStuff(button.gameObject, button.cardName, button.cardType);

                if (ReplayManager.Instance && ReplayManager.Instance.IsRecording())
                {
                    ReplayManager.Instance.RecordEvent(new InitCardEvent(button.playerCard));
                }
            }
            else
            {
                Debug.LogError("Failed BC init #10");
                GameObject.Destroy(buttonGo);
                continue;
            }
        }
        
        // If no leader card made it into the bar, a leader previously set on the LeaderManager is
        // cleared.
        if (LeaderManager.Instance.Leader != UnitTypes.NONE && !hasLeader)
        {
            LeaderManager.Instance.Leader = UnitTypes.NONE;
        }

        initialized = true;
    }


    /// <summary>
    /// Freezes the camera on every frame of a drag. wasDragging makes the unfreeze happen only
    /// once, on the first frame after the drag ends, so the Freeze flag is not forced off on later
    /// frames.
    /// </summary>
    private void Update()
    {
        if (cardDrag)
        {
            if (RtsCamera.instance)
            {
                RtsCamera.instance.Freeze = true;
            }
            wasDragging = true;

        }
        else
        {
            if (wasDragging)
            {               
                if (RtsCamera.instance)
                {
                    RtsCamera.instance.Freeze = false;
                }
                wasDragging = false;
            }

        }

    }
    /// <summary>
    /// Also sets the one-frame freeze late in each frame while a drag is in progress.
    /// </summary>
    public void LateUpdate()
    {
        if(cardDrag && RtsCamera.instance)
        {
            RtsCamera.instance.FreezeForThisFrame = true;
        }

    }
    /// <summary>
    /// Adds a TutorialElement if the button lacks one and tags it as a CARD of the given type, so
    /// tutorials can refer to it.
    /// </summary>
    private void AddTutorialStuff(GameObject button, eCardName name, eCardType type)
    {
        TutorialElement element = button.GetComponent<TutorialElement>();
        if (element == null)
        {
            element = button.AddComponent<TutorialElement>();
        }

        if (element)
        {
            TutorialElementDescriptor des = new TutorialElementDescriptor();
            des.element = eHLElement.CARD;
            des.cardType = type;

            element.descriptor = des;
        }
    }
    

    private void ResetGrid()
    {
        unitGrid.Reposition();
        unitGrid.repositionNow = true;
    }

    public void ShowPanel(bool show)
    {
        if (this.panel)
        {
            NGUITools.SetActive(this.panel.gameObject, show);
        }
    }

    /// <summary>
    /// Freezes the camera and tints the dragged sprite green, keeping its original colour for
    /// DragStop. It sets up the indicator's sprites and hides the selected card. The range is 5
    /// with a green tint, or the consumable's AOE and reference colour when the selected card is an
    /// item. Any running range-plane coroutine is stopped before a new one starts, so only one
    /// moves the plane.
    /// </summary>
    internal void DragStart(PlayerCard draggingCard, string spriteName, string backgroundSpriteName, UISprite effectedSprite)
    {
        if (draggingCard == null) return;

        if (RtsCamera.instance)
        {
            RtsCamera.instance.Freeze = true;
        }

        lastDragged = draggingCard;
        if (effectedSprite)
        {
            lastDraggedSprite = effectedSprite;
            lastDraggedNormalColor = effectedSprite.color;
            effectedSprite.color = Color.green;
        }

        if (dragIndicatorCardSprite != null)
        {
            CardManager.SetCardSprite(draggingCard.Name, dragIndicatorCardSprite);
        }

        if (dragIndicatorCardBackgroundSprite != null)
        {
            dragIndicatorCardBackgroundSprite.spriteName = backgroundSpriteName;
        }

        HideSelectedCard();

        currentRange = 5f;
        Color rangeColor = Color.green;
        if (selectedCard != null && selectedCard.itemButton != null)
        {
            currentRange = UnitManager.Instance.GetConsumableAOE(selectedCard.itemButton.powerupType);
            rangeColor = selectedCard.itemButton.ReferenceColor;
        }

        if (rangeIndicatorTask != null)
        {
            rangeIndicatorTask.Stop();
        }
        rangeIndicatorTask = new Task(UpdateReferencePlane(rangeColor, currentRange), true);
    }

    /// <summary>
    /// Reverses DragStart: it unfreezes the camera, hides the indicator, shows the selected card
    /// again and restores the sprite colour.
    /// </summary>
    internal void DragStop()
    {
        if (RtsCamera.instance)
        {
            RtsCamera.instance.Freeze = false;
        }

        HideDragIndicator();
        ShowSelectedCard();

        if (lastDragged != null && lastDraggedSprite)
        {
            lastDraggedSprite.color = lastDraggedNormalColor;
        }
        lastDragged = null;
    }


    /// <summary>
    /// Shared by all instances and created lazily. Its == null check uses Unity's object equality,
    /// so a destroyed plane is rebuilt on the next drag.
    /// </summary>
    protected static GameObject referencePlane = null;
    private static Material referencePlaneMat = null;
    /// <summary>
    /// Draws the references plane under the cursor 
    /// </summary>
    protected IEnumerator UpdateReferencePlane(Color color, float range)
    {
        if (referencePlane == null)
        {
            GameObject refPlaneResource = Resources.Load("Misc/Plane_Rigged") as GameObject;
            
            if (refPlaneResource)
                referencePlane = GameObject.Instantiate(refPlaneResource) as GameObject;
            
            
            if (referencePlane == null)
            {
                yield break;
            }
            
            // Disable animation and change colour
            var _skin = referencePlane.GetComponentInChildren<SkinnedMeshRenderer>();
            referencePlane.name = "Effect Range";
            
            if (referencePlane.GetComponent<Animation>())
            {
                referencePlane.GetComponent<Animation>().enabled = false;
            }
            
            Material refPlaneMatResource = Resources.Load("Materials/Tower_Range", typeof(Material)) as Material;
            if (refPlaneMatResource)
                referencePlaneMat = GameObject.Instantiate(refPlaneMatResource) as Material;
            
            if (referencePlaneMat != null)
                _skin.sharedMaterial = referencePlaneMat;
            
            referencePlane.transform.eulerAngles = Vector3.right * 90;
        }
        
        referencePlane.SetActive(true);
        referencePlane.transform.localScale = Vector3.one * range * 2;
                
        if (referencePlaneMat != null)
        {
            referencePlaneMat.SetColor("_TintColor", color);
        }

        while (cardDrag) {
            // move plane to the hitPoint
            
            Vector3 hitPoint;

            hitPoint = TouchManager.Instance.HitPointOnHeld;

            // A hit point whose y is -10000 skips the frame and leaves the plane's visibility as
            // it was.
            if (hitPoint.y == -10000)
            {
                yield return null;
                continue;
            }
            
            // A zero hit point hides the plane for that frame instead of moving it.
            if (hitPoint == Vector3.zero)
            {
                referencePlane.SetActive(false);
                yield return null;
                continue;
            }
            else
            {
                referencePlane.SetActive(true);
            }
            
            ToolKit.DropToGround(ref hitPoint);
            
            referencePlane.transform.position = hitPoint;

            // Highlights are rebuilt from scratch every frame, so buildings that leave the range
            // lose their tint.
            ClearHighlights();
            // If we are dragging a card then Get All buildings in Range and highlight them
            if (this.selectedCard != null)
            {
                if (this.selectedCard.cardType == eCardType.UNIT || this.selectedCard.cardType == eCardType.LEADER)
                {
                    HighlightSingleBuilding(hitPoint);
                }
                else if (this.selectedCard.cardType == eCardType.POWERUP && this.selectedCard.powerupType != PowerupType.NONE)
                {
                    HighlightAllBuildingsInRange(hitPoint);
                }
            }

            yield return null;
        }

        ClearHighlights();
        referencePlane.SetActive(false);
    }

    /// <summary>
    /// The local starts as null, so the check only asks whether a closest building within
    /// currentRange exists. Because ClearHighlights runs first each frame, this building is the
    /// only one left red.
    /// </summary>
    private void HighlightSingleBuilding(Vector3 pos)
    {
        Building newHighlightedBuilding = null;
        Building highlightedBuilding = SquadManager.Instance.GetClosestBuildingFromPosition(pos, currentRange);
        if (highlightedBuilding != newHighlightedBuilding)
        {
            if (newHighlightedBuilding != null)
            {
                newHighlightedBuilding.Highlight(Building.HighlightStatus.OFF);
            }

            newHighlightedBuilding = highlightedBuilding;

            if (newHighlightedBuilding)
            {
                newHighlightedBuilding.Highlight(Building.HighlightStatus.RED);
                if (!_highlightedBuildings.Contains(newHighlightedBuilding))
                {
                    _highlightedBuildings.Add(newHighlightedBuilding);
                }
            }
        }
    }

    /// <summary>
    /// Refills the reused list with buildings within currentRange of the point, then tints each one
    /// red and records it once. The comparison only skips an entry equal to the one just before it.
    /// </summary>
    private void HighlightAllBuildingsInRange(Vector3 pos)
    {
        Building newHighlightedBuilding = null;
        _buildingsInRange.Clear();
        SquadManager.Instance.GetAllBuildingsInRange(pos, currentRange, ref _buildingsInRange, false);
        for (int i = 0; i < _buildingsInRange.Count; i++)
        {
            Building highlightedBuilding = _buildingsInRange[i];

            if (highlightedBuilding != newHighlightedBuilding)
            {
                newHighlightedBuilding = highlightedBuilding;

                if (newHighlightedBuilding)
                {
                    newHighlightedBuilding.Highlight(Building.HighlightStatus.RED);
                    if (!_highlightedBuildings.Contains(newHighlightedBuilding))
                    {
                        _highlightedBuildings.Add(newHighlightedBuilding);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Always turns off and removes index 0 until the list is empty.
    /// </summary>
    private void ClearHighlights()
    {
        int i = 0;
        while(i < _highlightedBuildings.Count)
        {
            _highlightedBuildings[i].Highlight(Building.HighlightStatus.OFF);
            _highlightedBuildings.RemoveAt(i);
        }
    }

    private void ShowSelectedCard()
    {
        if (selectedCard == null) return;
        selectedCard.SetCardVisibility(true);
    }

    /// <summary>
    /// On the first drag that has a dragged sprite, it sets the attach threshold to the grid's
    /// local y plus the absolute height of the sprite's drawing dimensions. It then detaches the
    /// card from the finger and hides the selected card.
    /// </summary>
    private void HideSelectedCard()
    {
        if (selectedCard == null) return;

        if (cardDragYThreshold == 0 && this.lastDraggedSprite) {
            Vector3 sprite = Vector3.zero;
            ToolKit.GetPositionOnScreenClamped(unitGrid.transform.position, ref sprite);
            cardDragYThreshold = unitGrid.transform.localPosition.y + Mathf.Abs(lastDraggedSprite.drawingDimensions.y);
            

        }
        selectedCardAttachedToFinger = false;

        selectedCard.SetCardVisibility(false);
    }

    /// <summary>
    /// Positions the indicator before showing it, so it does not appear for a frame at its old
    /// place.
    /// </summary>
    internal void ShowDragIndicator()
    {
        
        UpdateIndicatorLocation();

        if (dragIndicator != null)
        {
            NGUITools.SetActive(dragIndicator, true);
        }
    }


    /// <summary>
    /// A zero hit point hides the indicator. Otherwise its scale is 1.1 minus half of clamp01((H/2
    /// + y) / H), which ranges from 0.6 to 1.1; for H = 768 and y = 0 that is 1.1 - 0.25 = 0.85.
    /// Until the value 768 + y passes cardDragYThreshold, only the vertical offset from
    /// cardStartPosLocal is applied, so the card slides straight up. After that it follows the
    /// finger fully.
    /// </summary>
    internal void UpdateIndicatorLocation()
    {
        if (dragIndicator != null && dragIndicator.transform != null && TouchManager.Instance != null)
        {
            Vector3 hitpoint = TouchManager.Instance.HitPointOnHeld;
            if (hitpoint == Vector3.zero)
            {
                NGUITools.SetActive(dragIndicator, false);
                // return so the calculations isnt being done
                return;
            }

            // show
            NGUITools.SetActive(dragIndicator, true);

            // Position
            bool visible = ToolKit.GetPositionOnScreenClamped(TouchManager.Instance.HitPointOnHeld, ref currentIndicatorPos);

            float indicatorYPos = 768f + currentIndicatorPos.y;
            float scale = 1.1f - (Mathf.Clamp01((Screen.height / 2 + currentIndicatorPos.y) / (float) Screen.height) * 0.5f);

            float dragThreshold = Mathf.Clamp01((768f + currentIndicatorPos.y) / 400f);
            

            dragIndicator.transform.localScale = new Vector3(scale, scale, 1f);
            dragIndicator.transform.localRotation = Quaternion.AngleAxis(selectedCardAttachedToFinger ? -20f : 0f, Vector3.forward);

            dragDelta = currentIndicatorPos - cardStartPosLocal;


// Once set, the flag stays true for the rest of the drag, because only HideSelectedCard resets it.
;            if (lastDraggedSprite != null && !selectedCardAttachedToFinger && indicatorYPos > cardDragYThreshold)
                selectedCardAttachedToFinger = true;


            if (selectedCardAttachedToFinger)
            {
                dragIndicator.transform.localPosition = currentIndicatorPos;
            }
            else
            {
                dragIndicator.transform.localPosition = cardStartPosLocal + new Vector3(0, dragDelta.y, 0);
            }
        }
    }

    internal void HideDragIndicator()
    {
        NGUITools.SetActive(dragIndicator, false);
    }

    /// <summary>
    /// Returns true for an empty bar or when any live card has not spawned; destroyed entries are
    /// skipped.
    /// </summary>
    internal bool HasUnspawnedCards()
    {
        if (cardButtons.Count <= 0) return true;
        for (int i = 0; i < cardButtons.Count; i++)
        {
            BattleCardButton cardButton = this.cardButtons[i];
            if (cardButton == null) continue;
            if (!cardButton.Spawned)
            {
                return true;
            }
        }
        return false;
    }

    #endregion
}
