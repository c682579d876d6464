/*
 * Shows a chest's rewards one at a time on two alternating card objects, after crediting the
 * currencies up front. Init stores the amounts and grants them, then SetChest queues one item per
 * positive currency followed by the chest cards, and starts an intro animation. The intro ends by
 * calling NextCard, which reveals the first item; each later button press or Escape pops the
 * current card out and reveals the next after a delay. When the queue is empty, the last pop-out
 * triggers DestroyPanel, which runs the finish callback and destroys the panel. Some reveals also
 * record tutorial steps keyed in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class RewardPanel : MonoBehaviour
{
    public delegate void FinishedCallback();
    /// <summary>
    /// One queued reward; SetChest fills exactly one field per item, and SetCurrentCard checks card
    /// first, then medal, titanium, plasma and cold fusion.
    /// </summary>
    public class RewardQueueItem
    {
        public int medal = 0;
        public int titanium = 0;
        public int plasma = 0;
        public int coldFusion = 0;
        public CardBase card = null;
    }

    /// <summary>
    /// Used as the queue's initial capacity, not as a limit, and as the guide screen's sorting
    /// order after the panel closes.
    /// </summary>
    private const int MAX_CARDS = 100;

    [Header("CardBase")]
    public ChestOpeningCard[] _cards = null;

    [Header("Chest")]
    public UILabel _chestCardAmount = null;

    public UISprite _buttonClaim;
    public UILabel _buttonClaimTxt;

    public GameObject _notificationObj;

    [Header("Animation")]
    public TweenAlpha _claimButton;
    public GameObject _rewardLabel_1;
    public GameObject _rewardLabel_2;
    public TweenAlpha _rewardGlow;
    public TweenAlpha _topBinary;
    public TweenAlpha _bottomBinary;
    public PanelOffsetAnimation _leftRectPanel;
    public PanelOffsetAnimation _rightRectPanel;

    [Header("Interaction")]
    public UIButton _button = null;

    /// <summary>
    /// Count of items still to come after the one on screen; it drives the counter label and the
    /// OK/Claim text.
    /// </summary>
    private int _amount = 0;
    private bool _chestOpened = false;
    /// <summary>
    /// Index into _cards that alternates between 0 and 1, so _cards needs at least two entries.
    /// </summary>
    private int _currentCard = 0;
    private Queue<RewardQueueItem> _queue = new Queue<RewardQueueItem>(MAX_CARDS);
    /// <summary>
    /// Amounts stored by Init; SetChest reads them to build the currency items, so Init must set
    /// them first.
    /// </summary>
    private int m_medal;
    private int m_titanium;
    private int m_plasma;
    private int m_coldFusion;
    private FinishedCallback onFinished;
    private bool m_rewardStartAnimationRunning = false;

    private ChestOpeningCard CurrentCard
    {
        get { return _cards[_currentCard]; }
    }

    private void OnEnable()
    {
        if (!_button)
            return;

        // The Contains check keeps repeated enables from attaching NextCard to the button more
        // than once.
        GUIManager.Instance.RestorePreviousWindow(true);

        var d = new EventDelegate(NextCard);
        if (!_button.onClick.Contains(d))
            _button.onClick.Add(d);
    }

    private void OnDestroy()
    {
		HUDElement.ShowHud();
        // Also reached directly from OnPopInDelay when the queue is empty, without the object
        // being destroyed.
        _button.onClick.Clear();
        CardStorePanel.canBuy = true;
    }

    /// <summary>
    /// The currencies are granted here, before any card is revealed, so closing the panel early
    /// does not lose them; the callback is stored first because SetChest may call DestroyPanel
    /// immediately.
    /// </summary>
    public void Init(Chest chest, int medal, int titanium, int plasma, int coldFusion, FinishedCallback callback = null)
    {
        onFinished = callback;
		HUDElement.HideHud (true);

        m_medal = medal;
        m_titanium = titanium;
        m_plasma = plasma;
        m_coldFusion = coldFusion;

        GameManager.Instance.AddGold(m_titanium, false);
        GameManager.Instance.AddRum(m_plasma, false);
        GameManager.Instance.AddSkulls(m_coldFusion);

        SetChest(chest);

        AchievementManager.Instance.GainMedal += m_medal;
        AchievementManager.Instance.GainTitanium += m_titanium;
        AchievementManager.Instance.GainPlasma += m_plasma;
    }

    private void NextCard()
    {

        // A button press or Escape during the intro skips it: the coroutine is stopped and its end
        // state applied before the first reveal.
        if (_queue == null) return;

        if (m_rewardStartAnimationRunning)
        {
            StopAllCoroutines();
            RewardStartAnimationEnded();
        }

        if (!_chestOpened)
        {
            //do one time exceptions for the first chest open sequence.
            if (_queue.Count == 3)
            {
                string s = string.Empty;
                if (!PlayerPrefs.HasKey("430_FTUE_HUMAN_REWARD_TITANIUM") && !PlayerPrefs.HasKey("430_FTUE_ALIENS_REWARD_TITANIUM"))
                {
                    s = "430_FTUE_HUMAN_REWARD_TITANIUM";
                    if (GameManager.Instance.Faction == Faction.ALIENS)
                        s = "430_FTUE_ALIENS_REWARD_TITANIUM";
                }
                else if (!PlayerPrefs.HasKey("610_FTUE_HUMAN_REWARD_COLDFUSION") && !PlayerPrefs.HasKey("610_FTUE_ALIENS_REWARD_COLDFUSION"))
                {
                    s = "610_FTUE_HUMAN_REWARD_COLDFUSION";
                    if (GameManager.Instance.Faction == Faction.ALIENS)
                        s = "610_FTUE_ALIENS_REWARD_COLDFUSION";
                }

                PirateEventCreator.RecordFTUE(s);
            }

            SetCurrentCard(_queue.Dequeue());
            CurrentCard.PopIn();
            _chestOpened = true;
        }
        else
        {
            // Nothing left: DestroyPanel waits for the card's disable event; removing before
            // adding keeps a second press from subscribing it twice.
            if (_queue.Count <= 0)
            {
                CurrentCard.PopOut();
                CurrentCard.OnDisabled -= DestroyPanel;
                CurrentCard.OnDisabled += DestroyPanel;
            }
            else
            {
                CurrentCard.PopOut();
                // The next item goes onto the other card object (0 to 1, 1 to 0) while the current
                // one animates out.
                _currentCard = (_currentCard + 1) % 2;
                _amount--;
                SetChestCardsAmount(_amount);
                StartCoroutine(OnPopInDelay());
            }
        }
    }

    /// <summary>
    /// Disabling the button for the pop-out duration also blocks Escape in Update, so reveals
    /// cannot overlap. The duration is read from the incoming card, because _currentCard was
    /// already switched.
    /// </summary>
    IEnumerator OnPopInDelay()
    {
        _button.enabled = false;

        yield return new WaitForSeconds(CurrentCard._chestAnimation.popOutDuration);

        _button.enabled = true;

        if (_queue.Count > 0)
        {
            if (!TutorialsManager.Instance.IsTutorialComplete(TutorialsManager.Tutorial.FTUE_End))
            {
                // Queue counts are checked before the dequeue, so 2 and 1 mean the second and
                // third reveals of a three-item chest.
                if (_queue.Count == 2)//first card revealed
                {
                    string tutorialStep = string.Empty;

                    if (!PlayerPrefs.HasKey("440_FTUE_HUMAN_REWARD_PLASMA") && !PlayerPrefs.HasKey("440_FTUE_ALIENS_REWARD_PLASMA"))
                    {
                        tutorialStep = "440_FTUE_HUMAN_REWARD_PLASMA";
                        if (GameManager.Instance.Faction == Faction.ALIENS)
                            tutorialStep = "440_FTUE_ALIENS_REWARD_PLASMA";
                    }
                    else if(!PlayerPrefs.HasKey("620_FTUE_HUMAN_REWARD_INFANTRY") && !PlayerPrefs.HasKey("620_FTUE_ALIENS_REWARD_WARRIOR"))
                    {
                        tutorialStep = "620_FTUE_HUMAN_REWARD_INFANTRY";
                        if (GameManager.Instance.Faction == Faction.ALIENS)
                            tutorialStep = "620_FTUE_ALIENS_REWARD_WARRIOR";
                    }

                    PirateEventCreator.RecordFTUE(tutorialStep);
                }

                if (_queue.Count == 1)//last card revealed
                {
                    string tutorialStep = string.Empty;

                    if (!PlayerPrefs.HasKey("450_FTUE_HUMAN_REWARD_INFANTRY") && !PlayerPrefs.HasKey("450_FTUE_ALIENS_REWARD_WARRIOR"))
                    {
                        tutorialStep = "450_FTUE_HUMAN_REWARD_INFANTRY";
                        if (GameManager.Instance.Faction == Faction.ALIENS)
                            tutorialStep = "450_FTUE_ALIENS_REWARD_WARRIOR";
                    }
                    else if(!PlayerPrefs.HasKey("630_FTUE_HUMAN_REWARD_HUMVEE") && !PlayerPrefs.HasKey("630_FTUE_ALIENS_REWARD_CRAWLER"))
                    {
                        tutorialStep = "630_FTUE_HUMAN_REWARD_HUMVEE";
                        if (GameManager.Instance.Faction == Faction.ALIENS)
                            tutorialStep = "630_FTUE_ALIENS_REWARD_CRAWLER";
                    }

                    PirateEventCreator.RecordFTUE(tutorialStep);
                }
            }

            SetCurrentCard(_queue.Dequeue());
            CurrentCard.PopIn();
        }
        else
        {
            OnDestroy();
        }
    }

    private void DestroyPanel()
    {
        if (onFinished != null)
            onFinished();

        CurrentCard.OnDisabled -= DestroyPanel;
        AudioManager.sharedInstance.PlaySound("general_close", true);

        // Unity defers Destroy to the end of the frame, so the lines below still run; the sorting
        // order set here replaces the -1 that Update sets every frame.
        Destroy(gameObject);

        if (TutorialsManager.Instance.GuideScreen != null)
            TutorialsManager.Instance.GuideScreen._panel.sortingOrder = MAX_CARDS;
    }

    public void SetChest(Chest chest)
    {
        List<CardBase> l_cardBaseList = null;

        if (chest != null)
        {
            l_cardBaseList = chest.GetCardBaseList();
            // Starting one below the card count makes _amount the number of items after the first.
            // Example: 3 cards plus titanium and plasma gives 2 + 2 = 4, with 5 items queued.
            _amount = l_cardBaseList.Count - 1;
        }
        else {
            // A null chest with no positive currency keeps -1, which closes the panel at once
            // through DestroyPanel below.
            _amount = -1;
        }

        _queue.Clear();

        RewardQueueItem rewardQueueItem = null;
        if (m_medal > 0)
        {
            _amount++;
            rewardQueueItem = new RewardQueueItem();
            rewardQueueItem.medal = m_medal;
            _queue.Enqueue(rewardQueueItem);
        }

        if (m_titanium > 0)
        {
            _amount++;
            rewardQueueItem = new RewardQueueItem();
            rewardQueueItem.titanium = m_titanium;
            _queue.Enqueue(rewardQueueItem);
        }

        if (m_plasma > 0)
        {
            _amount++;
            rewardQueueItem = new RewardQueueItem();
            rewardQueueItem.plasma = m_plasma;
            _queue.Enqueue(rewardQueueItem);
        }
        if (m_coldFusion > 0)
        {
            _amount++;
            rewardQueueItem = new RewardQueueItem();
            rewardQueueItem.coldFusion = m_coldFusion;
            _queue.Enqueue(rewardQueueItem);
        }

        if (_amount < 0)
        {
            DestroyPanel();
            return;
        }

        SetChestCardsAmount(_amount);

        if (l_cardBaseList != null)
        {
            // Negating the reversed comparison gives ascending Rarity, so the lowest Rarity cards
            // are dequeued first and the highest last.
            l_cardBaseList.Sort(
                (CardBase p1, CardBase p2) =>
                {
                    return -p2.Rarity.CompareTo(p1.Rarity);
                }
            );

            foreach (CardBase card in l_cardBaseList)
            {
                // Null cards are skipped, but they were already counted in _amount, so the counter
                // can exceed what is actually queued.
                if (card == null)
                    continue;
                rewardQueueItem = new RewardQueueItem();
                rewardQueueItem.card = card;
                _queue.Enqueue(rewardQueueItem);

            }
        }

        StartCoroutine(RewardStartAnimation());
    }

    public void SetChestCardsAmount(int amount)
    {
        // With no counter label assigned, the button text and the notification are not updated
        // either.
        if (!_chestCardAmount)
            return;

        _chestCardAmount.text = amount.ToString("0");

        // At zero the press will close the panel, so the button reads OK and the notification
        // badge is hidden.
        if (amount <= 0)
        {
            _buttonClaimTxt.text = Language.Get("OK").ToUpper();
            _notificationObj.SetActive(false);
        }
        else
        {
            _buttonClaimTxt.text = Language.Get("STORE_CLAIM").ToUpper();
            _notificationObj.SetActive(true);
        }
    }

    IEnumerator RewardStartAnimation()
    {
        m_rewardStartAnimationRunning = true;
        yield return new WaitForSeconds(0.5f);
        _rewardGlow.PlayReverse();
        yield return new WaitForSeconds(0.5f);
        _rewardLabel_1.SetActive(false);
        _rewardLabel_2.SetActive(false);
        _topBinary.PlayReverse();
        _bottomBinary.PlayReverse();
        _leftRectPanel.StartAnimation();
        _rightRectPanel.StartAnimation();

        // Waits for the longer of the two slide/fade animations before the first reveal.
        yield return new WaitForSeconds(Math.Max(_leftRectPanel.duration, _topBinary.duration));
        // The running flag is still set, so this call itself runs RewardStartAnimationEnded
        // through NextCard's skip branch before revealing the first item.
        NextCard();
        RewardStartAnimationEnded();
    }

    void RewardStartAnimationEnded()
    {
        // Only tweens that are still visible are reversed, so ending the intro early snaps
        // everything into its final state without replaying tweens that are already faded.
        if (_rewardGlow.GetComponent<UISprite>().alpha != 0.0f)
            _rewardGlow.PlayReverse();
        _rewardLabel_1.SetActive(false);
        _rewardLabel_2.SetActive(false);
        if (_topBinary.GetComponentInChildren<UISprite>().alpha != 0.0f)
            _topBinary.PlayReverse();
        if (_bottomBinary.GetComponentInChildren<UISprite>().alpha != 0.0f)
            _bottomBinary.PlayReverse();
        _claimButton.PlayForward();
        m_rewardStartAnimationRunning = false;
    }

    public void SetCurrentCard(RewardQueueItem item)
    {
        // An item with no card and no positive amount leaves the card object showing its previous
        // content.
        if (item == null) return;

        if (item.card != null)
        {
            CurrentCard.SetCard(item.card);
        }
        else if (item.medal > 0)
        {
            CurrentCard.SetMedal(item.medal);
        }
        else if (item.titanium > 0)
        {
            CurrentCard.SetTitanium(item.titanium);
        }
        else if (item.plasma > 0)
        {
            CurrentCard.SetPlasma(item.plasma);
        }
        else if (item.coldFusion > 0)
        {
            CurrentCard.SetColdfusion(item.coldFusion);
        }
    }

    private void Update()
    {
        // Pushes the guide screen behind this panel every frame while the panel exists.
        if (TutorialsManager.Instance.GuideScreen != null)
            TutorialsManager.Instance.GuideScreen._panel.sortingOrder = -1;

        // Escape acts like a button press, but only while the button is enabled, or when there is
        // no button at all.
        if (Input.GetKeyDown(KeyCode.Escape) && (_button == null || _button.enabled))
            NextCard();
    }
}
