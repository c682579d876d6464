/*
 * Battle HUD button for one card. It loads the player's card data, shows it on a spawned card
 * visual, and turns clicks and drags into squad spawning or powerup use. Init must run first:
 * InitCard validates the data for each card type, and any failure leaves cardInited false. A click
 * or a drag start selects the card through the parent BattleControl and calls Activate, which
 * hands off to the squad or item child button. When ActivationFinished is called, an item card
 * spends a use and starts a cooldown coroutine, while a squad card starts polling its squad's
 * health.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleCardButton : MonoBehaviour
{

    public CardUIBase CardUIBase;
    public GameObject Card;
    public UISprite disabledOverlay;

    /// <summary>
    /// Tracks the touch gesture. OnClick starts a press only from Idle, and while the status is
    /// Dragging, OnClick ignores clicks and OnRelease clears the static drag flag.
    /// </summary>
    public ButtonStatus status = ButtonStatus.Idle;
    public enum ButtonStatus { Idle, Pressed, Held, Dragging }

    /// <summary>
    /// Base depths matched by index to UIElements; SetCardDepth does nothing unless both have the
    /// same count.
    /// </summary>
    private int[] defaultDepth;

    public BattleControl _parent;
    public SquadBuilderButton squadButton;
    public PlaceableItem itemButton;

    // parameters
    protected PowerupType _powerupType;
    protected int _powerupQuantity;
    protected int _level;
    protected CardData _cardData;
    protected PlayerCard _playerCard;
    /// <summary>
    /// Starts as an empty array, so units has a Length of 0 before InitCard fills it.
    /// </summary>
    protected UnitTypes[] _units = new UnitTypes[0];
    protected eCardType _cardType;
    protected internal eCardName _cardName;
    protected internal eCardRarity _cardRarity;
    internal PowerupType powerupType { get { return _powerupType; } }
    internal PlayerCard playerCard { get { return _playerCard; } }
    internal UnitTypes[] units { get { return _units; } }
    internal eCardType cardType { get { return _cardType; } }
    internal eCardName cardName { get { return _cardName; } }
    internal eCardRarity cardRarity { get { return _cardRarity; } }

    private Task cooldownTask;
    private Task HPupdaterTask;

    internal bool cardInited = false;
    internal bool cardDisabled = false;
    /// <summary>
    /// Set when a press lands on a card that is already selected, so the end of OnClick deselects
    /// it in the same click.
    /// </summary>
    private bool deselectOnRelease = false;
    /// <summary>
    /// When set, a finished item activation, or a squad count dropping to zero on a spawned squad
    /// card, hands selection back to the parent through RestoreSelectAll.
    /// </summary>
    internal bool restoreAllCardSelect = false;
    private bool _spawned = false;
    internal bool selected = false;
    /// <summary>
    /// True once a squad card has finished activating or an item card is disabled. After that,
    /// clicks only reselect the card, and CancelActivation leaves ableToActivate unchanged.
    /// </summary>
    private bool activated = false;

    public static float shortTapDuration = 0.2f;
    public static float longTapDuration = 0.4f;
    public static float addTime = 0.05f;

    /// <summary>
    /// Seconds of cooldown left; CoolDownLoop lowers it every frame.
    /// </summary>
    protected float m_CoolDown = 0.0f;
    public float m_CoolDownTime = 6.0f;
    /// <summary>
    /// Length of the current countdown, so the overlay fill is remaining divided by total; for
    /// example, 3 of 6 s left gives 0.5.
    /// </summary>
    private float m_MaxCoolDown;
    /// <summary>
    /// Gate for Activate. It is cleared after each activation and while a cooldown runs, and set
    /// again by CancelActivation or when the cooldown ends.
    /// </summary>
    internal bool ableToActivate = true;
    /// <summary>
    /// True while a cooldown is running. OnEnable restarts CoolDownLoop if it is still set, and
    /// OnDragStart refuses drags on item cards while it is set.
    /// </summary>
    private bool cooldown;
    private float startTime = float.MaxValue;
    private List<UIWidget> UIElements = new List<UIWidget>();
    private Color normalColor = Color.white;

	public bool Spawned
	{
		get{ return _spawned; }
	}

    private void InitCardDepth(int depth)
    {
    }

    // init card, don't set sprites now since the ancher is not set
    protected bool InitCard(eCardName cardName)
    {
        // The overlay starts hidden; DisableCard and CoolDownLoop show it later.
        if (disabledOverlay != null)
        {
            disabledOverlay.gameObject.SetActive(false);
        }
        _cardName = cardName;
        _cardData = CardManager.GetCardData(cardName);

        if (_cardData == null)
        {
            Debug.LogError("Failed BC init #3.1 " + _cardName);
            return false;
        }

        _playerCard = CardManager.GetPlayerCard(cardName);
        if (_playerCard == null)
        {
            Debug.LogError("Failed BC init #3.2 " + _cardName);
            return false;
        }

        _level = _playerCard.Level;
        _cardType = _cardData.Type;
        _cardRarity = _cardData.Rarity;

        if(CardUIBase != null)
        {
            CardUIBase.ShowHighlight(false);
            CardUIBase.SetLevel(_level);
            CardUIBase.SetRarity(cardName);

            int cardAmount = playerCard.Amount;
            int nextLevelCardAmount = CardManager.GetNextLevelAmountRequirement(_cardName);
            // The progress bar shows owned copies against the amount the next level requires.
            CardUIBase.SetProgress(playerCard.Amount, nextLevelCardAmount);
            CardUIBase.SetWeaponCountPanel(false);
        }

        if (_cardType == eCardType.NONE)
        {
            Debug.LogError("Failed BC init #3.3 " + _cardName);
            return false;
        }
        // powerup card
        else if (_cardType == eCardType.POWERUP)
        {
            // Powerup cards take both the powerup kind and the number of uses from the card level;
            // a use count of zero or less fails init.
            _powerupType = ((PowerupCardData)_cardData).GetPowerup(_level);
            _powerupQuantity = ((PowerupCardData)_cardData).GetAmount(_level);

            if (_powerupQuantity <= 0)
            {
                Debug.LogError("Failed BC init #3.5 " + _cardName);
                return false;
            }

            // Item cards replace the upgrade progress bar with a remaining-uses counter set to the
            // full quantity.
            CardUIBase.ShowProgressPanel(false);
            CardUIBase.SetWeaponCountPanel(true);
            CardUIBase.SetWeaponMaxCount(_powerupQuantity);
        }
        // unit card
        else if (_cardType == eCardType.UNIT)
        {
            _units = ((UnitCardData)_cardData).GetUnits(_level);
            if (units.Length == 0)
            {
                Debug.LogError("Failed BC init #3.6 " + _cardName);
                return false;
            }
            // A single NONE entry in the unit list fails the whole card.
            foreach (UnitTypes unit in _units)
            {
                if (unit == UnitTypes.NONE)
                {
                    Debug.LogError("Failed BC init #3.7 " + _cardName);
                    return false;
                }
            }
        }
        // leader card
        else if (_cardType == eCardType.LEADER)
        {
            // A leader card wraps its one leader unit in a one-element array, so units has the
            // same shape as for unit cards.
            _units = new UnitTypes[] { (((LeaderCardData)_cardData).GetLeaderType(_level)) };
            if (units.Length == 0 || _units[0] == UnitTypes.NONE)
            {
                Debug.LogError("Failed BC init #3.8 " + _cardName);
                return false;
            }
            // The leader check and the assignment below are both skipped when LeaderManager has
            // no instance.
            if (LeaderManager.Instance != null && !LeaderManager.Instance.UnitIsLeader(_units[0]))
            {
                Debug.LogError("Failed BC init #3.9 " + _units[0].ToString() + " " + _cardName);
                return false;
            }
            if (units.Length > 0 && LeaderManager.Instance != null)
            {
                // Registers this card's unit as the current leader; if several leader cards are
                // initialized, the last one wins.
                LeaderManager.Instance.Leader = _units[0];
            }
        }
        return true;
    }

    void Awake()
    {
        // Creates the card visual as a child at 0.55 scale with no offset or rotation, then sets
        // buttonUI on any squad or item child button to this card.
        Object card = ResourceManager.Load("GUI/Panels/Cards/CardBase");
        if (card != null)
        {
            Card = (GameObject)Instantiate(card);
            CardUIBase = Card.GetComponent<CardUIBase>();
            Card.transform.parent = this.gameObject.transform;
            Card.transform.localScale = Vector3.one * 0.55f;
            Card.transform.localPosition = Vector3.zero;
            Card.transform.localRotation = Quaternion.identity;
        }

        // A button assigned in the Inspector is kept; otherwise the first matching component among
        // the children is used.
        if (squadButton == null)
        {
            squadButton = GetComponentInChildren<SquadBuilderButton>();
        }

        if (squadButton != null)
        {
            squadButton.buttonUI = this;
        }

        if (itemButton == null)
        {
            itemButton = GetComponentInChildren<PlaceableItem>();
        }

        if (itemButton != null)
        {
            itemButton.buttonUI = this;
        }
    }

    /// <summary>
    /// With front true, every widget goes 1000 above its default depth; with front false, it
    /// returns to the default. For example, a widget at depth 5 becomes 1005. SetDirty marks each
    /// changed widget for redraw.
    /// </summary>
    internal void SetCardDepth(bool front)
    {
        if (UIElements.Count == 0 || UIElements.Count != defaultDepth.Length) return;

        int frontAdd = 0;

        if (front)
        {
            frontAdd = 1000;
        }

        for (int i = 0; i < UIElements.Count; i++)
        {
            if (UIElements[i] != null)
            {
                UIElements[i].depth = defaultDepth[i] + frontAdd;
                UIElements[i].SetDirty();
            }
        }
    }

    /// <summary>
    /// Enables or disables every tracked widget, skipping null entries.
    /// </summary>
    internal void SetCardVisibility(bool visible)
    {
        if (UIElements.Count == 0) return;

        for (int i = 0; i < UIElements.Count; i++)
        {
            if (UIElements[i] != null)
                UIElements[i].enabled = visible;
        }
    }

    void OnEnable()
    {
        // These are static events, so OnDisable removes the handlers to stop a disabled card from
        // receiving releases and squad counts.
        TouchManager.onRelease += OnRelease;
        SquadBuilder.onSquadSpawnEvent += OnSquadBuilder;

        // Resumes a cooldown stopped by OnDisable from the time left. CoolDownLoop resets
        // m_MaxCoolDown to that remaining time, so the overlay fill starts again from full.
        if (cooldown)
            cooldownTask = new Task(CoolDownLoop(), true);
    }

    void OnDisable()
    {
        TouchManager.onRelease -= OnRelease;
        SquadBuilder.onSquadSpawnEvent -= OnSquadBuilder;

        // Stops the running cooldown; a re-enabled card resumes it in OnEnable.
        if (cooldownTask != null)
            cooldownTask.Stop();
    }

    public void Init(eCardName cardName, BattleControl control, int depth)
    {
        // If InitCard fails, Init returns before storing the parent or setting the card art.
        cardInited = InitCard(cardName);

        if (!cardInited)
        {
            return;
        }

        _parent = control;

        if (CardUIBase != null)
        {
            CardUIBase.SetCardArt(cardName);
        }

        InitCardDepth(depth);
    }

    internal int GetConsumableCount()
    {
        // Uses left on a powerup card, as set by InitCard and lowered by UseConsumable.
        return _powerupQuantity;
    }

    protected void UseConsumable()
    {
        // Without an item button, nothing is spent. Otherwise one use is spent and recorded on the
        // player card through AddDamage with the item's powerup type, and the card is then
        // deselected.
        if (itemButton == null)
            return;
        
        _powerupQuantity--;
        
        if (_playerCard != null)
        {
            _playerCard.AddDamage(itemButton.powerupType, 1);
        }

        DeselectCard();
    }

    internal void DisableCard(bool died = false)
    {
        // Runs only once; later calls stop at this guard.
        if (cardDisabled) return;

        cardDisabled = true;
        
        if (_parent != null)
        {
            // In single-select mode with this card selected, the parent's whole selection is
            // cleared; otherwise only this card is deselected. Squad cards also tell the parent
            // that a squad is gone.
            if (!_parent.AllSquadCardsSelected && _parent.IsSelected(this))
            {
                _parent.OnSquadSelected(null);
            }
            else
            {
                _parent.DeselectCard(this);
            }

            if (squadButton != null)
                _parent.SquadRemoved();
        }

        if (disabledOverlay != null)
        {
            NGUITools.SetActive(disabledOverlay.gameObject, true);
            // A fully filled overlay marks the card as dead.
            disabledOverlay.fillAmount = 1.0f;
        }

        if (itemButton != null)
        {
            // For item cards, this makes later clicks only select the card and keeps
            // CancelActivation from re-arming it.
            activated = true;
        }
        CardUIBase.ShowDeadMask(true);
    }

    void OnRelease(GameObject gameObject)
    {
        // Global touch release. It clears the static drag flag only if this card was dragging;
        // OnDragEnd or SetIdleButtonStatus resets the status.
        if (status == ButtonStatus.Dragging)
        {
            BattleControl.cardDrag = false;
        }
    }

    void OnSquadBuilder(int squadCount)
    {
        // When SquadBuilder reports zero squads, a spawned squad card with restoreAllCardSelect
        // set puts the parent back into select-all mode.
        if (squadCount == 0)
        {

            if (Spawned && squadButton != null && restoreAllCardSelect)
            {
                _parent.RestoreSelectAll(this);
            }
        }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    void OnPress(bool isDown)
    {
        if (cardDisabled) return;
        // Freezes the RTS camera on press down; SetIdleButtonStatus unfreezes it later.
        if (isDown && RtsCamera.instance)
        {
            RtsCamera.instance.Freeze = true;
        }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    void OnClick()
    {
        if (cardDisabled) return;

        // A drag ends through OnDragEnd, so the click that comes with it is ignored.
        if (status == ButtonStatus.Dragging)
            return;

        // During the two consumable tutorials, a click only resets the card: status goes to Idle,
        // any squad queue is cleared and any item activation is cancelled.
        if (TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.Sea4Consumable ||
            TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.BombardmentConsumable)
        {
            SetIdleButtonStatus();

            if (squadButton != null)
            {
                squadButton.ResetQueue();
            }

            if (itemButton != null)
            {
                CancelActivation();
            }
            return;
        }

        // From Idle, a press on the selected card is marked for deselection, an activated card is
        // only reselected, and any other card is selected by the parent and activated. Every
        // branch leaves status back at Idle before OnClick returns.
        if (status == ButtonStatus.Idle)
        {
            startTime = Time.realtimeSinceStartup;

            status = ButtonStatus.Pressed;

            if (_parent && _parent.IsSelected(this))
            {
                deselectOnRelease = true;
            }
            else
            {
                if (activated)
                {
                    SelectCard();
                    SetIdleButtonStatus();
                }
                else
                {
                    if (_parent != null)
                    {
                        _parent.OnSquadSelected(this);
                    }
                    Activate();
                    SetIdleButtonStatus();
                }
            }
        }

        // Deselection runs in the same click, so tapping a selected card toggles it off.
        if (deselectOnRelease)
        {
            DeselectCard();
            deselectOnRelease = false;
        }
    }

    void SelectCard()
    {
        // The squad button is told first, then the parent makes this card its selection.
        if (squadButton)
        {
            squadButton.OnCardSelected();
        }

        if (_parent)
        {
            _parent.OnSquadSelected(this);
        }
    }

    internal void DeselectCard()
    {
        // Clears both the parent's and the squad manager's selection, empties the squad queue,
        // cancels any pending activation and returns the card to Idle.
        if (_parent != null)
        {
            _parent.OnSquadSelected(null);
        }

        SquadManager.Instance.ClearSelection();

        if (squadButton)
        {
            squadButton.ResetQueue();
        }

        CancelActivation();
        SetIdleButtonStatus();
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    void OnDragStart()
    {
        if (cardDisabled) return;

        // Only a drag that begins over this card counts; drags that start over other UI or outside
        // the UI are ignored.
        if (!UICamera.isOverUI || UICamera.hoveredObject == null)
        {
            return;
        }

        BattleCardButton bcb = UICamera.hoveredObject.GetComponent<BattleCardButton>();

        if (bcb && (bcb == this))
        {
            // An item card still in cooldown cannot be dragged.
            if (itemButton != null && cooldown)
            {
                return;
            }

            if (RtsCamera.instance)
            {
                RtsCamera.instance.Freeze = true;
            }
            status = ButtonStatus.Dragging;
            // In single-select mode, an unselected card is selected first and any pending deselect
            // is dropped.
            if (_parent && !_parent.IsSelected(this) && !_parent.AllSquadCardsSelected)
            {
                SelectCard();
                deselectOnRelease = false;
            }

            // Single-select mode selects and activates the card. In select-all mode, the card is
            // queued with the parent instead and nothing is activated here.
            if (!_parent.AllSquadCardsSelected)
            {
                SelectCard();
                Activate();
            }
            else
            {
                // Squad card swipe mode...
                _parent.QueueSelectAll(this);
                deselectOnRelease = false;
            }

            // BattleControl.cardDrag is static and shared by all cards; OnRelease, OnDragEnd and
            // SetIdleButtonStatus clear it.
            BattleControl.cardDrag = true;

            if (_parent)
            {
                _parent.DragStart((_playerCard), string.Empty, string.Empty, null);
            }
        }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    void OnDragEnd()
    {
        // Stops the parent's drag and hides its indicator, then resets this card to Idle, which
        // also unfreezes the camera.
        if (_parent)
        {
            _parent.DragStop();
            _parent.HideDragIndicator();
        }
        BattleControl.cardDrag = false;
        SetIdleButtonStatus();
    }

    internal void SetIdleButtonStatus()
    {
        status = ButtonStatus.Idle;
        BattleControl.cardDrag = false;

        if (RtsCamera.instance)
        {
            RtsCamera.instance.Freeze = false;
        }
    }

    internal void CancelActivation()
    {
        // Re-arms Activate only for cards not yet activated: any squad card, or an item card that
        // is not cooling down. The item's OnDeactivate runs in either case.
        if (!activated)
        {
            if (squadButton != null || (itemButton != null && !cooldown))
                ableToActivate = true;
        }

        if (itemButton != null)
        {
            itemButton.OnDeactivate();
        }
    }

    private void Activate()
    {
        // Consumes the gate. A squad card adds units, an item card is selected and activated, and
        // a click sound plays. ableToActivate then stays false until CancelActivation or the end
        // of a cooldown sets it again.
        if (!ableToActivate)
        {
            return;
        }

        if (squadButton != null)
        {
            squadButton.AddUnits();
        }
        else if (itemButton != null)
        {
            itemButton.SetSelected(true);
            itemButton.OnActivate();
        }

        AudioManager.sharedInstance.PlaySound("button_click01",
                                      SoundInterruptType.DontInterrupt, false);

        ableToActivate = false;
    }

    internal void ActivationFinished()
    {
        // powerup button is finished
        if (itemButton != null)
        {
            // Spends one use and shows the new count. At zero uses the card is disabled; otherwise
            // a cooldown starts, lasting the duration in the consumable's stats for the current
            // card and powerup level. For example, 2 uses left becomes 1 and the cooldown begins.
            UseConsumable();

            CardUIBase.SetWeaponRestCount(_powerupQuantity);

            ableToActivate = false;

            if (_powerupQuantity <= 0)
            {
                DisableCard();
            }
            else
            {
                // The level and powerup are read again from CardManager rather than taken from the
                // values cached by InitCard.
                int level = CardManager.GetCardLevel(cardName);

                PowerupCardData pcd = (PowerupCardData)CardManager.GetCardData(cardName);

                PowerupType powerup = pcd.GetPowerup(level);
                int powerupLevel = pcd.GetPowerupLevel(level);

                PowerUpStat plevel = UnitManager.Instance.GetConsumableStats(powerup, powerupLevel);
                StartCoolDown(plevel.duration);
            }

            if (restoreAllCardSelect)
            {
                _parent.RestoreSelectAll(this);
            }
        }
        // squad button is finished
        else if (squadButton != null)
        {
            // Squad cards are marked activated, so later clicks only reselect them, and they start
            // a health poll.
            activated = true;
            HPupdaterTask = new Task(HPUpdater(), true);
        }
        // Set for both card kinds; Spawned and OnSquadBuilder read it.
        _spawned = true;
    }

    public void StartCoolDown (float fTime)
    {
        // Shows the counter and starts CoolDownLoop from fTime seconds; cooldown stays true until
        // the loop finishes.
        CardUIBase.ShowCountingPanel(true);

        m_CoolDown = fTime;

        cooldown = true;
        cooldownTask = new Task (CoolDownLoop (), true);
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    IEnumerator CoolDownLoop()
    {
        Debug.Log(name + ": Cooldown for " + m_CoolDown + " seconds.");
        ableToActivate = false;
        m_MaxCoolDown = m_CoolDown;

        if (disabledOverlay != null)
        {
            NGUITools.SetActive(disabledOverlay.gameObject, true);
        }

        // Each frame subtracts Time.deltaTime, shows the remaining seconds truncated to a whole
        // number, and sets the overlay fill to remaining over total. For example, 2.7 s left of 6
        // shows 2 and a fill of 0.45.
        while (true)
        {
            m_CoolDown -= Time.deltaTime;

            CardUIBase.SetCountingLabel((int)m_CoolDown);

            if (disabledOverlay != null)
            {
                disabledOverlay.fillAmount = m_CoolDown / m_MaxCoolDown;
            }

            // At zero, the card is re-armed and the overlay and counter are hidden. If the item
            // names a ready animation, it plays on this object's Animator or, if there is none,
            // through the HUD.
            if (m_CoolDown <= 0.0f)
            {
                cooldown = false;
                Debug.Log(name + ": Cooldown end.");

                if (itemButton.ReadyAnimationName != string.Empty)
                {
                    Animator animator = GetComponent<Animator>();
                    if (animator != null)
                    {
                        Debug.LogWarning("Playing " + itemButton.ReadyAnimationName);
                        animator.Play(itemButton.ReadyAnimationName);
                    }
                    else if (HUDPanel.instance)
                    {
                        HUDPanel.instance.PlayCooldownCompletedAnimation(itemButton.ReadyAnimationName);
                    }
                }

                ableToActivate = true;

                if (disabledOverlay != null)
                {
                    NGUITools.SetActive(disabledOverlay.gameObject, false);
                }

                CardUIBase.ShowCountingPanel(false);
                yield break;
            }
            yield return null;
        }
    }

    [System.Reflection.ObfuscationAttribute(Feature = "renaming")]
    IEnumerator HPUpdater()
    {
        // Sends the squad's health to the card every 0.1 s for as long as a squad button is set.
        while (squadButton != null)
        {
            if (CardUIBase != null)
            {
                CardUIBase.SetHealth(squadButton.m_Squad.Health);
            }

            yield return new WaitForSeconds(0.1f);
        }
        yield break;
    }

}
