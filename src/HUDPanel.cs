/*
 * Keeps the in-game HUD in step with the game managers and switches between per-context layers:
 * own stronghold, enemy raid, friend pre-battle. Start builds the enemy-stronghold layer from a
 * resource and copies its widgets into fields. RegisterEvents then subscribes to manager events
 * once BuildingManager exists. While enabled, the UpdateLoop coroutine refreshes text and raid
 * readouts each frame, and LateUpdate drives building-move buttons and animated resource bars on
 * the player's own stronghold. forceRefresh, raised on enable and language change and cleared at
 * the end of LateUpdate, makes both passes redraw, and -1 cached values mark readouts not yet
 * drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using DeltaDNA;
using UnityEngine;

public class HUDPanel : MonoBehaviour
{
    #region HUD Instance and transforms
    /// <summary>
    /// Set in Awake, so the most recently awakened HUDPanel becomes the one other code reaches
    /// through this field.
    /// </summary>
    public static HUDPanel instance;
    private Transform mTrans;
    private GameObject mGameObject;

    /// <summary>
    /// Lazily caches the component's transform on first read and returns the cached reference
    /// afterwards.
    /// </summary>
    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null)
            {
                mTrans = transform;
            }
            return mTrans;
        }
    }

    /// <summary>
    /// Same lazy caching as cachedTransform, used by the flash methods to test activeSelf.
    /// </summary>
    public GameObject cachedGameObject
    {
        get
        {
            if (mGameObject == null)
            {
                mGameObject = gameObject;
            }
            return mGameObject;
        }
    }
    #endregion

    #region HUD members
    //Labels
    [Header("Gold")]
    public UILabel goldLabel;
    public UISprite goldBar;
    [Header("Rum")]
    public UILabel rumLabel;
    public UISprite rumBar;
    [Header("Skulls")]
    public UILabel skullLabel;
    [Header("XP")]
    public UILabel xpLabel;
    public UISprite xpBar;
    [Header("Population")]
    public UILabel populationLabel;
    public UISprite populationBar;
    [Header("Builders")]
    public UILabel builderLabel;
    public UISprite builderBar;
    [Header("Leader")]
    public UILabel leader_xpLabel;
    public UISprite leader_xpBar;
    public UISprite leader_xpBarEmpty;
    public UISprite leader_xpIcon;
    public UIButton leader_levelUp;
    [Header("CardStore")]
    public GameObject cardStoreButton;
    public GameObject cardStoreNotif;
    public PanelOffsetAnimation cardStoreAnimation;
    [Header("AdButton")]
    public GameObject adButton;
    [Header("Misc")]
    public GameObject chatButton;
    //Layers
    public enum Layer
    {
        /// <summary>
        /// Identifies which entry of layers is visible; NONE is never a layer but marks "no layer
        /// waiting to be shown" in ShowWhenReady.
        /// </summary>
        STRONGHOLD = 0, ENEMY_STRONGHOLD, SEA, FRIEND_STRONGHOLD, REPLAY, NONE
    }

    /// <summary>
    /// Set by ShowLayer for the matched layer whether it was shown or hidden, and read by
    /// UpdateLoop to decide whether raid readouts run.
    /// </summary>
    private Layer currentLayer;
    /// <summary>
    /// Matched by layerID in ShowLayer; the ENEMY_STRONGHOLD entry may start with no layerObject
    /// and is then built in Start.
    /// </summary>
    public PanelLayer[] layers;
    //placeing
    public TweenScale pearlShopIconTween;
    public UIButton placeBuildingButton;
    public UIButton destroyBuildingButton;
    public UIGrid placeBuildingGrid;
    public UIButton placeBuildingButtonMoving;
    public UIButton destroyBuildingButtonMoving;
    public UIButton rotateBuildingButton;

    public GameObject immunityTimeLabelRoot;
    public UILabel immunityNoneTxt;
    public GameObject immunity;

    public UILabel playerName;
    public UIButton player_levelUp;
    public UILabel notorietyLabel;

    public GameObject alphaBackground;

    public GameObject BuildingIndicator;
    public UILabel BuildingIndicatorLabel;

    public GameObject NewMissionIndicator;
    public UILabel NewMissionIndicatorLabel;

    public GameObject SocialIndicator;
    public UILabel SocialIndicatorLabel;
    #endregion
    #region raid members
    [Header("Raid stuff")]
    public UILabel raid_progressLabel;
    public UIProgressBar raid_progressBar;
    public UISprite raid_progressBarEmpty;
    public UILabel raid_time;

    private GameObject[] raid_stars;

    private UISprite leaderHealthBar;

    public UILabel availableRumLabel;
    private UIProgressBar availableRumBar;
    public UILabel availableBrawlPointsLabel;
    private UISprite availableBrawlPointsBar;

    private UILabel attackTargetLabel;
    #endregion
    #region loot
    private UILabel availableGoldLabel;
    private UIProgressBar availableGoldBar;
    private GameObject availableGoldContainer;
    #endregion

    public GameObject ConstructionButton;
    public GameObject OffersButton;

    [Header("Top List")]
    public GameObject topList;
    public UISprite topListIcon;
    public GameObject noCountryRoot;
    public GameObject WithCountryRoot;
    public UITexture alienOverlay;

    #region progress_reward
    public GameObject XP;
    private GameObject _progressAward;
    private PanelAnimation _progressAnimObj;
    /// <summary>
    /// Seconds the progress-award popup stays up before its close animation plays.
    /// </summary>
    private float progressRewardFadeTime = 2.5f; //in seconds
    /// <summary>
    /// -1 means no popup is being timed; DisplayPopUpDialog sets it to 0 and UpdateProgressReward
    /// advances it until it reaches the fade time.
    /// </summary>
    private float progressRewardDisplayTime = -1f;
    #endregion

    #region Leader ui
    private GameObject _leaderContainer;
    #endregion

    public UILabel OfferTimerLabel;
    public UILabel OfferAmountLabel;

    public UILabel ChestAmountLabel;

    //Immunity
    private float immunityFadeTime;
    /// <summary>
    /// Each label receives one colon-separated field of the shield countdown, in order, and all of
    /// them share the pulsing colour.
    /// </summary>
    public List<UILabel> immunityTimeLabels = new List<UILabel>();

    /// <summary>
    /// Last value passed to HUDElement.ShowElement for special offers, so the element is only shown
    /// or hidden when availability flips.
    /// </summary>
    private bool SpecialOffersState = false;

    /// <summary>
    /// Layer requested before Start finished; Start and ShowLayerWhenStarted show it once started
    /// is true and reset it to NONE.
    /// </summary>
    private HUDPanel.Layer ShowWhenReady = HUDPanel.Layer.NONE;
    private bool started = false;

    /// <summary>
    /// Ensures the low-time animation fires once per raid; BuildingsLoaded clears it for a
    /// non-enemy load.
    /// </summary>
    private bool _lowTimeWarning;

    private EnemyStronghold enemyStronghold;

    private Coroutine updateLoopRoutine;

    /// <summary>
    /// The -1 values below are sentinels that differ from any real count, so the first comparison
    /// against live data always triggers a redraw.
    /// </summary>
    private int _skullAmount = -1;

    private int iPopulationCount = -1;
    private int iPopulationCap = -1;

    private int _goldAmount = -1;
    private int _rumAmount = -1;

    private int _rumStorage = -1;
    private int _goldStorage = -1;

    private int _currentLevel = -1;
    /// <summary>
    /// Target width in pixels of the XP bar; PlayXpAnimation overrides it with the full bar width
    /// while whole levels are still being animated.
    /// </summary>
    private float _targetXpWidth = -1;

    /// <summary>
    /// True while the XP bar is flashing; _flashXpBarTime counts up to 2.5 seconds before the flash
    /// is switched off.
    /// </summary>
    private bool _flashXpBar = false;
    private float _flashXpBarTime = 0.0f;
    /// <summary>
    /// Total pixel distance the current XP animation must cover, computed once when the flash
    /// starts and used to size each frame's step.
    /// </summary>
    private float _xpAnimWidth = 0.0f;

    private int iXpLevel = -1;
    private float iXp = -1;

    private int iOldBuilderCount = -1;
    private int iOldFreeBuilders = 0;

    private int _leader_XPLevel = -1;
    /// <summary>
    /// Fallback full widths of the bars; Start replaces each with the designer width of its sprite
    /// when that sprite is assigned.
    /// </summary>
    private float goldBarWidth = 410.0f;
    private float rumBarWidth = 410.0f;
    private float xpBarWidth = 410.0f;
    private float populationBarWidth = 410.0f;
    private float builderBarWidth = 410.0f;
    private float leader_xpBarWidth = 410.0f;
    private UnitTypes currentLeader;

    /// <summary>
    /// Network request ids, -1 meaning nothing pending; the callbacks reset them and ShowLayer
    /// cancels pending ones when the friend layer is hidden.
    /// </summary>
    private int m_LootReqID = -1;
    private int _PlayerInfoReqID = -1;
    private int _tribeReqID;

    #region pre battle
    public HudAnimations _pbAnimations;
    public UILabel _pbPlayerNameLabel;

    #region tribe
    public GameObject _pbTribe;
    public UILabel _pbTribeName;
    public UISprite _pbTribeBGRight;
    public UISprite _pbTribeBGCenter;
    public UISprite _pbTribeIcon;
    public UISprite _pbTribeEdge;
    public UISprite _pbTribeSymbol;
    #endregion

    #region loot
    public UILabel _pbLootGoldLabel;
    public UILabel _pbLootRumLabel;
    public UILabel _pbLootNotorietyLabel;
    public UILabel _pbLootBrawlPointsLabel;

    public GameObject _pbLootGold;
    public GameObject _pbLootRum;
    public GameObject _pbLootNotoriety;
    public GameObject _pbLootBrawlPoints;
    #endregion

    #region troops
    public GameObject _pbLeader;
    #endregion

    public GameObject _troops;
    public GameObject _troopDisplayPrefab;
    public GameObject _consumableDisplayPrefab;
    /// <summary>
    /// Every troop and consumable display instantiated for the pre-battle screen, kept so
    /// ClearTroops can destroy them before the next layout.
    /// </summary>
    private List<GameObject> troopList = new List<GameObject>();
    #endregion

    /// <summary>
    /// Static, so once an ad has been watched the pearl-shop tween stays stopped for any later
    /// HUDPanel too.
    /// </summary>
    private static bool adWatched;
    /// <summary>
    /// sb serves UpdateLoop and the population, builder and XP labels; _sb serves the gold, rum and
    /// skull labels.
    /// </summary>
    private StringBuilder sb = new StringBuilder(64);
    private StringBuilder _sb = new StringBuilder(32);

    public HUDPanel.Layer CurrentLayer
    {
        get
        {
            return currentLayer;
        }
    }

    private void Awake()
    {
        // Logs when a second HUD awakes but still replaces the static reference with the newer
        // instance.
        if (instance)
            Debug.LogError("Multiple HUD instances");
        instance = this;
    }

    private BattleHudAnimation battleHudAnimation;

    private void Start()
    {
        if (TutorialProgress.instance)
        {
            NGUITools.SetActive(TutorialProgress.instance.gameObject, true);
        }

        //we need to register to this, because this gameobject is global and doesn't get destroyed on scene change
        //but the action itself resides in GameManager (so method doesn't get destroyed). 
        GameManager.onWatchAdButtonClicked += this.AdWatched;

        // Unity's integer Random.Range excludes the upper bound, so the pack number is 1, 2 or 3,
        // and the matching blueprint sprite name is built from it.
        CardStorePanel.packNumber = UnityEngine.Random.Range(1, 4);//between 1 and 3
        cardStoreButton.GetComponent<UISprite>().spriteName = "HUD_Icon_Blueprint_H" + CardStorePanel.packNumber;

        if (cardStoreAnimation != null) cardStoreAnimation.StartAnimation();

        // Only an ENEMY_STRONGHOLD entry without a layerObject is built here; null entries and
        // every other layer are left as assigned in the scene.
        for (int i = 0; i < layers.Length; i++)
        {
            PanelLayer layer = layers[i];
            if (layer == null) { continue; }
            if (layer.layerID == Layer.ENEMY_STRONGHOLD)
            {
                if (layer.layerObject == null)
                {
                    // The raid layer is loaded from Resources, parented under this HUD and reset
                    // to zero position and unit scale so it lines up with the other layers.
                    layer.layerObject = (GameObject)Instantiate(Resources.Load("GUI/Panels/Panel - HUD - EnemyStronghold"));
                    layer.layerObject.transform.parent = cachedTransform;
                    layer.layerObject.transform.localPosition = Vector3.zero;
                    layer.layerObject.transform.localScale = Vector3.one;

                    // The layer is switched on while its EnemyStronghold widgets are copied into
                    // this panel's raid and loot fields, then switched off again below so it stays
                    // hidden until ShowLayer shows it.
                    NGUITools.SetActiveSelf(layer.layerObject, true);

                    enemyStronghold = layer.layerObject.GetComponent<EnemyStronghold>();

                    raid_progressLabel = enemyStronghold.raidProgressLabel;
                    raid_progressBar = enemyStronghold.raidProgressBar;
                    raid_progressBarEmpty = enemyStronghold.raidProgressBarEmpty;
                    raid_time = enemyStronghold.raidTime;

                    _progressAward = enemyStronghold.progressAward;
                    // The award popup starts hidden; its PanelAnimation is kept for
                    // DisplayPopUpDialog and UpdateProgressReward.
                    if (_progressAward != null)
                    {
                        NGUITools.SetActive(_progressAward, false);
                        _progressAnimObj = _progressAward.GetComponent<PanelAnimation>();
                    }

                    raid_stars = enemyStronghold.raidStars;

                    attackTargetLabel = enemyStronghold.attackTargetLabel;
                    leaderHealthBar = enemyStronghold.leaderHealthbar;

                    availableGoldLabel = enemyStronghold.lootGoldLabel;
                    availableGoldBar = enemyStronghold.lootGoldProgressBar;
                    availableGoldContainer = enemyStronghold.lootGold;

                    availableRumLabel = enemyStronghold.lootRumLabel;
                    availableRumBar = enemyStronghold.lootRumProgressBar;

                    availableBrawlPointsLabel = enemyStronghold.lootBrawlLabel;
                    availableBrawlPointsBar = enemyStronghold.lootBrawlBar;

                    battleHudAnimation = layer.layerObject.GetComponent<BattleHudAnimation>();

                    NGUITools.SetActiveSelf(layer.layerObject, false);


                    // Aliens get the asset with the "Alien" suffix; if the resource does not load,
                    // victoryEffect stays unset and ShowVictoryEffect does nothing.
                    string victoryAssetName = "Particles/VictoryFlame";
                    if (GameManager.Instance.Faction == Faction.ALIENS) {
                        victoryAssetName = victoryAssetName + "Alien";
                    }

                    var victoryAssetRes = Resources.Load(victoryAssetName);
                    if (victoryAssetRes != null)
                    {
                        enemyStronghold.victoryEffect = GameObject.Instantiate(victoryAssetRes) as GameObject;
                        var victorytran = enemyStronghold.victoryEffect.transform;
                        victorytran.SetParent(GUIManager.Instance.uiAnchor.transform);
                        victorytran.transform.localScale = Vector3.one;
                        // Parented under the UI anchor at unit scale with a z of -1600 and left
                        // inactive until ShowVictoryEffect turns it on.
                        victorytran.transform.localPosition = new Vector3(0, 0, -1600);
                        victorytran.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Event registration runs as a coroutine because it has to wait until BuildingManager
        // exists.
        StartCoroutine(RegisterEvents());

        started = true;

        // Covers a ShowLayerWhenStarted call made before Start ran: the deferred layer is shown
        // now and the request cleared.
        if (ShowWhenReady != Layer.NONE)
        {
            ShowLayer(ShowWhenReady, true);
            ShowWhenReady = Layer.NONE;
        }

        // Reads the designed full widths from the bar sprites; the Update*Label methods scale
        // these by a fill ratio each redraw.
        if (goldBar) goldBarWidth = goldBar.width;
        if (rumBar) rumBarWidth = rumBar.width;
        if (xpBar) xpBarWidth = xpBar.width;
        if (populationBar) populationBarWidth = populationBar.width;
        if (builderBar) builderBarWidth = builderBar.width;
        if (leader_xpBar) leader_xpBarWidth = leader_xpBar.width;

        if (cardStoreButton)
        {
            UIEventListener.Get(cardStoreButton).onClick = OnCardStoreClicked;
        }

        string flag = CountryBuffPanel.GetFlagSprite(GameManager.Instance.Country);
        if (topList) {
            topList.SetActive(HUDElement.IsUnlocked(eHUDElement.TOPLIST));
        }
        SetFlagSprite(flag);
       

        // The XP widget is only switched on here once the player has some XP; it is never switched
        // off in this method.
        if (XP && GameManager.Instance.XP > 0)
        {
            XP.SetActive(true);
        }

        // Starts hidden with a matching cached state, so UpdateSpecialOffers shows the element the
        // first time offers are found.
        SpecialOffersState = false;
        HUDElement.ShowElement(eHUDElement.SPECIAL_OFFERS, false);
    }

    public void ShowVictoryEffect()
    {
        if (enemyStronghold != null && enemyStronghold.victoryEffect != null)
        {
            enemyStronghold.victoryEffect.SetActive(true);
        }
    }

    /// <summary>
    /// An empty flag name switches the top-list icon to "no_flag" and shows the no-country root;
    /// any other name shows the with-country root. The top-list itself follows the TOPLIST unlock
    /// state.
    /// </summary>
    public void SetFlagSprite(string flagSpriteName)
    {
        if (topList)
        {
            topList.SetActive(HUDElement.IsUnlocked(eHUDElement.TOPLIST));
        }

        if (topListIcon)
        {
            if (String.IsNullOrEmpty(flagSpriteName))
            {
                flagSpriteName = "no_flag";
                if (noCountryRoot)
                {
                    noCountryRoot.SetActive(true);
                }
                if (WithCountryRoot)
                {
                    WithCountryRoot.SetActive(false);
                }
            }
            else
            {
                if (noCountryRoot)
                {
                    noCountryRoot.SetActive(false);
                }
                if (WithCountryRoot)
                {
                    WithCountryRoot.SetActive(true);
                }
            }
            topListIcon.spriteName = flagSpriteName;
            topListIcon.MakePixelPerfect();
        }

        // When topListIcon is assigned, an empty name was already replaced with "no_flag" above,
        // so the hidden branch is only reached without topListIcon; otherwise the overlay shows
        // just for the ALIENS faction.
        if (alienOverlay)
        {
            if (String.IsNullOrEmpty(flagSpriteName))
            {
                alienOverlay.gameObject.SetActive(false);
            }
            else
            {
                alienOverlay.gameObject.SetActive(GameManager.Instance.Faction == Faction.ALIENS);
            }
        }
    }

    #region flash XP / Immunity bars
    //
    // Methods
    //
    public void FlashXpBar(bool isFlash, float time = -1f)
    {
        // Starts the flash only while the HUD object is activeSelf, since a coroutine cannot be
        // started on an inactive object.
        if (cachedGameObject.activeSelf)
        {
            StartCoroutine(startFlashBar(this.XP.GetComponent<TweenAlpha>(), this.XP.GetComponent<UIWidget>(), isFlash, time));
        }
    }

    public void FlashImmunityBar(bool isFlash, float time = -1f)
    {
        if (cachedGameObject.activeSelf)
        {
            StartCoroutine(startFlashBar(immunity.GetComponent<TweenAlpha>(), immunity.GetComponent<UIWidget>(), isFlash, time));
        }
    }


    /// <summary>
    /// Turns the alpha tween on or off. With isFlash and a time other than -1 it stops by itself
    /// after that many seconds; with -1 it runs until called again with false. Stopping resets the
    /// widget to full alpha so it is not left half-faded.
    /// </summary>
    private IEnumerator startFlashBar(TweenAlpha alphaObj, UIWidget flashUi, bool isFlash, float time)
    {
        if(alphaObj == null || flashUi == null)
            yield break;
        
        alphaObj.enabled = isFlash;
    
        if (isFlash)
        {
            if (time != -1f)
            {
                yield return new WaitForSeconds(time);
                alphaObj.enabled = false;
                flashUi.alpha = 1f;
            }
        }
        else
            flashUi.alpha = 1f;
    }
    #endregion

    #region cardstore button
    /// <summary>
    /// Opens the card store panel and hides the card-store notification badge.
    /// </summary>
    private void OnCardStoreClicked(GameObject button)
    {
        GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.CARD_STORE,true);

        if (cardStoreNotif) cardStoreNotif.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Resets building buttons and indicators to hidden, decides ad and chat button visibility from
    /// age and unlock checks, and raises forceRefresh so the first pass redraws every readout.
    /// </summary>
    private void OnEnable()
    {
        UpdatePearlShopIcon();

        ShowDestroyButton(false);
        ShowDestroyButton(false, true);
        ShowRotateButton(false);
        UpdateSocialIndicator();

        NGUITools.SetActive(adButton, GameManager.Instance.showWatchAd && HUDElement.IsUnlocked(eHUDElement.INCENT_VIDEO) && GameDataManager.Instance.IsValidAge());
        NGUITools.SetActive(chatButton, GameDataManager.Instance.IsValidAge() && HUDElement.IsUnlocked(eHUDElement.CHAT));

        if (BuildingIndicator) NGUITools.SetActive(BuildingIndicator, false);
        if (NewMissionIndicator) NGUITools.SetActive(NewMissionIndicator, false);

        forceRefresh = true;

        // OnDisable stops this routine, so re-enabling starts a fresh loop rather than a second
        // one.
        updateLoopRoutine = StartCoroutine(UpdateLoop());

        if (_progressAward != null) NGUITools.SetActive(_progressAward, false);

        if (battleHudAnimation != null) battleHudAnimation.Init();
    }

    /// <summary>
    /// Stops the UpdateLoop coroutine started in OnEnable and clears its handle.
    /// </summary>
    private void OnDisable()
    {
        if (updateLoopRoutine != null)
        {
            StopCoroutine(updateLoopRoutine);
            updateLoopRoutine = null;
        }
    }

    public void PlayStarGainedAnim(int starAmount)
    {
        // The star animation plays only when the tutorial allows raids to end and the battle HUD
        // animation component was found in Start.
        if (TutorialsManager.Instance != null && TutorialsManager.Instance.AllowRaidToEnd() && battleHudAnimation != null)
        {
            battleHudAnimation.PlayStarGained(starAmount);
        }
    }

    /// <summary>
    /// Not serialized so it never persists; UpdateLoop runs after Update in the same frame and sees
    /// it before LateUpdate clears it.
    /// </summary>
    [System.NonSerialized] public bool forceRefresh;


    private IEnumerator UpdateLoop()
    {
        // Frame of the last full refresh; -1 makes the first pass refresh whenever GameManager's
        // cache frame is ahead of it.
        int iUpdateFrame = -1;

        // These flags keep retrying a first write of notoriety and offer count until their label
        // is active, even if no cache update arrives.
        bool bInitNotoriety = true;

        bool bInitOfferCount = true;

        // Waits for both managers because nearly every readout below dereferences them without
        // further checks.
        while (GameManager.Instance == null || OffersManager.Instance == null)
        {
            yield return null;
        }

        while (true)
        {
            bool bUpdate = false;
            // A full refresh happens when GameManager's cache update frame is newer than the last
            // refresh, or when forceRefresh is set; the refresh frame then becomes the current
            // frame.
            if (iUpdateFrame < GameManager.CacheUpdateFrame || forceRefresh)
            {
                bUpdate = true;
                iUpdateFrame = Time.frameCount;
            }

            // Keeps the player level-up button hidden every frame, whatever else enabled it.
            if (player_levelUp && player_levelUp.gameObject != null && NGUITools.GetActive(player_levelUp.gameObject))
            {
                NGUITools.SetActive(player_levelUp.gameObject, false);
            }

            if (bUpdate || bInitNotoriety)
            {
                if (notorietyLabel && NGUITools.GetActive(notorietyLabel.gameObject))
                {
                    sb.Length = 0;
                    sb.Append(NumberFormat.ToThousandFormat(GameManager.Instance.Notoriety));
                    notorietyLabel.text = sb.ToString();

                    bInitNotoriety = false;
                }
            }

            if (bUpdate || bInitOfferCount)
            {
                if (OfferAmountLabel && NGUITools.GetActive(OfferAmountLabel.gameObject))
                {
                    sb.Length = 0;
                    sb.Append(NumberFormat.ToThousandFormat(OffersManager.Instance.GetNumberOfOffers()));

                    // Text is assigned only when the formatted value differs from the current
                    // label text.
                    if (OfferAmountLabel.text.CompareTo(sb.ToString()) != 0)
                        OfferAmountLabel.text = sb.ToString();

                    bInitOfferCount = false;
                }
            }

            if (OfferTimerLabel)
            {
                TimeSpan timediff = OffersManager.Instance.GetTimeUntilNextEnds();
                // The timer label shows only when the next offer ends between zero and eight hours
                // from now; a longer or negative time hides it.
                if (timediff > new TimeSpan(8, 0, 0) || timediff < TimeSpan.Zero)
                {
                    if(NGUITools.GetActive(OfferTimerLabel.gameObject))
                        NGUITools.SetActive(OfferTimerLabel.gameObject, false);
                }
                else
                {
                    if(NGUITools.GetActive(OfferTimerLabel.gameObject)==false)
                        NGUITools.SetActive(OfferTimerLabel.gameObject, true);

                    string strComp = ToolKit.GetTimeAsShortString(timediff, false);
                    if(OfferTimerLabel.text.CompareTo(strComp) != 0)
                        OfferTimerLabel.text = strComp;
                }
            } 

            if (ChestAmountLabel && NGUITools.GetActive(ChestAmountLabel.gameObject))
            {
                sb.Length = 0;
                sb.AppendNumber(ChestManager.GetChestAmount());

                if (ChestAmountLabel.text.CompareTo(sb.ToString()) != 0)
                    ChestAmountLabel.text = sb.ToString();
            }

            // A shield ending in the future shows the countdown root and hides the "none" text;
            // otherwise the reverse.
            TimeSpan shieldLeft = GameManager.Instance.ShieldEnd - NetworkManager.Now;
            if (shieldLeft > TimeSpan.Zero)
            {
                immunityTimeLabelRoot.SetActive(true);
                immunityNoneTxt.gameObject.SetActive(false);
            }
            else
            {
                immunityTimeLabelRoot.SetActive(false);
                immunityNoneTxt.gameObject.SetActive(true);
            }

            if (NGUITools.GetActive(immunityTimeLabelRoot))
            {
                string immunityText = string.Empty;

                // The DDHHMMSS string is split on colons and each field goes to the label at the
                // same index in immunityTimeLabels.
                immunityText = ToolKit.GetTimeAsStringDDHHMMSS(shieldLeft);                
                string[] splitTxt = immunityText.Split(':');
                for (int i = 0; i < splitTxt.Length; ++i)
                {
                    immunityTimeLabels[i].text = splitTxt[i];
                }

                // A TimeSpan tick is 100 nanoseconds, so 36,000,000,000 ticks is 3,600 seconds;
                // the countdown pulses while between zero and one hour of shield remains.
                if (shieldLeft.Ticks > 0 && shieldLeft.Ticks < 36000000000)//10 hours
                {
                    immunityFadeTime += Time.deltaTime;

                    float fadePercent = 0f;
                    float fadeDuration = 4f;
                    float halfFadeDuration = fadeDuration / 2;
                    if (immunityFadeTime >= fadeDuration)
                    {
                        immunityFadeTime = 0.0f;
                    }

                    // A triangle wave over a 4-second cycle: at 1 s the green and blue channels
                    // are 0.5, at 2 s 1.0, at 3 s back to 0.5, so the text pulses between red and
                    // white.
                    if (immunityFadeTime > halfFadeDuration)
                    {
                        fadePercent = 1 - ((immunityFadeTime - halfFadeDuration) / halfFadeDuration);
                    }
                    else
                    {
                        fadePercent = immunityFadeTime / halfFadeDuration;
                    }

                    for (int i = 0; i < immunityTimeLabels.Count; ++i)
                    {
                        immunityTimeLabels[i].color = new Color(1f, fadePercent, fadePercent);
                    }
                }
                else
                {
                    // Outside the pulse window the labels are white and the cycle restarts from
                    // zero next time.
                    for (int i = 0; i < immunityTimeLabels.Count; ++i)
                    {
                        immunityTimeLabels[i].color = Color.white;
                    }

                    immunityFadeTime = 0f;
                }
            }

            if (playerName && NGUITools.GetActive(playerName.gameObject))
                playerName.text = GameManager.Instance.PlayerName;

            // Raid readouts run only while the enemy-stronghold layer is current.
            if (currentLayer == Layer.ENEMY_STRONGHOLD)
            {
                if (NGUITools.GetActive(raid_progressLabel))
                {
                    sb.Length = 0;
                    sb.AppendNumber(RaidManager.Instance.RaidProgressPercent);
                    sb.Append("%");
                    raid_progressLabel.text = sb.ToString();
                }

                if (NGUITools.GetActive(raid_progressBar))
                {
                    float fVal = RaidManager.Instance.RaidProgressPercent;
                    // RaidProgressPercent is on a 0–100 scale and the progress bar takes 0–1, e.g.
                    // 45 becomes 0.45.
                    raid_progressBar.value = fVal /100;
                }

                if (NGUITools.GetActive(raid_time) && TutorialsManager.Instance != null)
                {
                    if (TutorialsManager.Instance.AllowRaidToEnd() && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
                    {
                        TimeSpan timer = RaidManager.Instance.GetRaidTimeCounter();

                        sb.Length = 0;
                        // Minutes and seconds are zero-padded to two digits, e.g. 5 minutes 7
                        // seconds gives "05:07" and 0 minutes 30 seconds gives "00:30".
                        // TimeSpan.Minutes is the minutes component only, so hours are not shown.
                        if (timer.Minutes <= 0)
                            sb.Append("00");
                        else if (timer.Minutes < 10)
                            sb.Append("0");

                        if (timer.Minutes > 0)
                            sb.AppendNumber(timer.Minutes);

                        sb.Append(":");
                        if (timer.Seconds <= 0)
                            sb.Append("00");
                        else if (timer.Seconds < 10)
                            sb.Append("0");

                        if (timer.Seconds > 0)
                            sb.AppendNumber(timer.Seconds);

                        raid_time.text = sb.ToString();

                        // Fires once when the clock reaches 30 seconds or less with no minutes
                        // left; _lowTimeWarning blocks repeats.
                        if (_lowTimeWarning == false && timer.Minutes <= 0 && timer.Seconds <= 30)
                        {
                            _lowTimeWarning = true;

                            if (battleHudAnimation)
                            {
                                battleHudAnimation.PlayLowTime();
                            }
                        }
                    }
                    else
                    {
                        // While tutorials still block the raid ending, the clock shows a
                        // placeholder instead of a countdown.
                        raid_time.text = "-:-";
                    }
                }

                // Star objects 0 to 2 are switched on up to the star count and off beyond it, e.g.
                // 2 stars shows the first two and hides the third; each call only changes objects
                // whose state differs.
                if (raid_stars != null)
                {
                    int starAmount = RaidManager.Instance.GetStarAmount();
                    if (starAmount >= 3)
                    {
                        if (raid_stars[0] != null && !NGUITools.GetActive(raid_stars[0]))
                        {
                            NGUITools.SetActive(raid_stars[0], true);
                        }
                        if (raid_stars[1] != null && !NGUITools.GetActive(raid_stars[1]))
                        {
                            NGUITools.SetActive(raid_stars[1], true);
                        }
                        if (raid_stars[2] != null && !NGUITools.GetActive(raid_stars[2]))
                        {
                            NGUITools.SetActive(raid_stars[2], true);
                        }
                    }
                    else if (starAmount >= 2)
                    {
                        if (raid_stars[0] != null && !NGUITools.GetActive(raid_stars[0]))
                        {
                            NGUITools.SetActive(raid_stars[0], true);
                        }
                        if (raid_stars[1] != null && !NGUITools.GetActive(raid_stars[1]))
                        {
                            NGUITools.SetActive(raid_stars[1], true);
                        }
                        if (raid_stars[2] != null && NGUITools.GetActive(raid_stars[2]))
                        {
                            NGUITools.SetActive(raid_stars[2], false);
                        }
                    }
                    else if (starAmount >= 1)
                    {
                        if (raid_stars[0] != null && !NGUITools.GetActive(raid_stars[0]))
                        {
                            NGUITools.SetActive(raid_stars[0], true);
                        }
                        if (raid_stars[1] != null && NGUITools.GetActive(raid_stars[1]))
                        {
                            NGUITools.SetActive(raid_stars[1], false);
                        }
                        if (raid_stars[2] != null && NGUITools.GetActive(raid_stars[2]))
                        {
                            NGUITools.SetActive(raid_stars[2], false);
                        }
                    }
                    else
                    {
                        if (raid_stars[0] != null && NGUITools.GetActive(raid_stars[0]))
                        {
                            NGUITools.SetActive(raid_stars[0], false);
                        }
                        if (raid_stars[1] != null && NGUITools.GetActive(raid_stars[1]))
                        {
                            NGUITools.SetActive(raid_stars[1], false);
                        }
                        if (raid_stars[2] != null && NGUITools.GetActive(raid_stars[2]))
                        {
                            NGUITools.SetActive(raid_stars[2], false);
                        }
                    }
                }

                // Rebuilt when the label text differs from the level's player name; for pirate
                // camps the built text never equals that name, so it is rebuilt on each pass.
                if (NGUITools.GetActive(attackTargetLabel) && attackTargetLabel.text.CompareTo(GameManager.Instance.CurrentLevel.PlayerName) != 0)
                {
                    if (GameManager.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
                    {
                        string[] split = { "CAMPAIGN", "_MISSION" };
                        // Splitting on both markers with empty entries removed gives two parts for
                        // a name such as "CAMPAIGN2_MISSION5": "2" selects the faction's
                        // mission-name key and "5" is printed as "05" after the localized mission
                        // word.
                        string[] campaignFormat = GameManager.Instance.CurrentLevel.PlayerName.Split(split, StringSplitOptions.RemoveEmptyEntries);
                        if (campaignFormat.Length == 2)
                        {
                            string missionName = string.Empty;
                            if (GameManager.Instance.Faction == Faction.ALIENS)
                            {
                                missionName = Language.Get(string.Format("BATTLE_MAP_ALIEN_MISSION_{0}", campaignFormat[0]), "Text");
                            }
                            else
                            {
                                missionName = Language.Get(string.Format("BATTLE_MAP_HUMAN_MISSION_{0}", campaignFormat[0]), "Text");
                            }
                            attackTargetLabel.text = missionName + string.Format(" - {1} {0:D2}", int.Parse(campaignFormat[1]), Language.Get("MISSION", "Text"));
                        }
                    }
                    else
                    {
                        attackTargetLabel.text = GameManager.Instance.CurrentLevel.PlayerName;
                    }
                }

                // In regular PvP the rum and gold loot readouts show collected over maximum
                // available, and the brawl-points group is hidden through its parent.
                if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
                {
                    if (NGUITools.GetActive(availableRumLabel))
                    {
                        sb.Length = 0;
                        sb.Append(NumberFormat.ToThousandFormat(RaidManager.Instance.GetCollectedRum()));
                        availableRumLabel.text = sb.ToString();
                    }

                    if (NGUITools.GetActive(availableRumBar))
                    {
                        availableRumBar.value = (float)RaidManager.Instance.GetCollectedRum() / (float)RaidManager.Instance.GetMaxAvailableRum();
                    }

                    if (NGUITools.GetActive(availableBrawlPointsLabel))
                    {
                        availableBrawlPointsLabel.transform.parent.gameObject.SetActive(false);
                    }

                    if (NGUITools.GetActive(availableGoldBar))
                    {
                        availableGoldBar.value = (float)RaidManager.Instance.GetCollectedGold() / (float)RaidManager.Instance.GetMaxAvailableGold();
                    }

                    if (NGUITools.GetActive(availableGoldLabel))
                    {
                        sb.Length = 0;
                        sb.Append(NumberFormat.ToThousandFormat(RaidManager.Instance.GetCollectedGold()));
                        availableGoldLabel.text = sb.ToString();
                    }

                    if (availableGoldContainer && !NGUITools.GetActive(availableGoldContainer))
                    {
                        NGUITools.SetActive(availableGoldContainer, true);
                    }
                }
                else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
                {
                    if (NGUITools.GetActive(availableRumLabel))
                    {
                        availableRumLabel.transform.parent.gameObject.SetActive(false);
                    }

                    if (NGUITools.GetActive(availableBrawlPointsLabel))
                    {
                        sb.Length = 0;
                        sb.Append(NumberFormat.ToThousandFormat(RaidManager.Instance.GetCollectedBrawlPoints()));
                        availableBrawlPointsLabel.text = sb.ToString();
                    }

                    if (NGUITools.GetActive(availableBrawlPointsBar))
                    {
                        availableBrawlPointsBar.fillAmount = (float)RaidManager.Instance.GetCollectedBrawlPoints() / (float)RaidManager.Instance.GetMaxAvailableBrawlPoints();
                    }

                    if (NGUITools.GetActive(availableGoldContainer))
                    {
                        NGUITools.SetActive(availableGoldContainer, false);
                    }
                }

                // The leader's health bar fill is current over maximum hitpoints, and is left
                // untouched when no squad leader exists.
                if (NGUITools.GetActive(leaderHealthBar))
                {
                    SquadMemberAI ai = SquadManager.Instance.GetLeader();
                    if (ai)
                    {
                        leaderHealthBar.fillAmount = (float)ai.m_iHitpoints / (float)ai.maxHitpoints;
                    }
                }

                // Re-asserts the raid progress widgets as visible each pass while on the enemy
                // layer.
                ShowRaidData(true);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Shows the progress-award popup, plays its open animations and starts the 2.5-second display
    /// timer.
    /// </summary>
    public void DisplayPopUpDialog()
    {
        if (_progressAward == null)
        {
            return;
        }

        NGUITools.SetActive(_progressAward, true);

        if (_progressAnimObj)
        {
            _progressAnimObj.PlayAnimations();
        }

        progressRewardDisplayTime = 0;
    }

    /// <summary>
    /// Does nothing while the timer is at -1; after the fade time it plays the close animations and
    /// returns the timer to -1.
    /// </summary>
    private void UpdateProgressReward()
    {
        if (_progressAward == null || _progressAnimObj == null)
        {
            return;
        }

        if (progressRewardDisplayTime == -1)
        {
            return;
        }

        progressRewardDisplayTime += Time.deltaTime;
        if (progressRewardDisplayTime >= progressRewardFadeTime)
        {
            _progressAnimObj.PlayCloseAnimations();
            progressRewardDisplayTime = -1f;
        }
    }

    void Update()
    {
        UpdateProgressReward();
    }

    /// <summary>
    /// Runs only on the player's own stronghold and while BuildingManager exists; building buttons
    /// and resource bars are recomputed every frame there.
    /// </summary>
    void LateUpdate()
    {
        if (BuildingManager.Instance == null){
            return; //BuildingManager has been destroyed
        }

        if (GameManager.Instance.CurrentLevel == null || GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD){
            return;
        }

        bool bPlaceButton = false;
        bool bDestroyButton = false;
        bool bRotateButton = false;

        // Destroy depends only on whether the tutorial allows destroying the first moved building;
        // place needs every non-null moved building to be placeable and movable, and the scan
        // stops at the first that is not.
        if (BuildingManager.Instance.IsBuildingBeingMoved())
        {
            if (TutorialsManager.Instance.CanDestroyBuilding(BuildingManager.Instance.MovedBuildings[0]))
                bDestroyButton = true;

            bool bAllCanBeMoved = true;
            bool bAllCanBePlaced = true;

            List<Building> movedBuildings = BuildingManager.Instance.MovedBuildings;
            for (int j = 0; j < movedBuildings.Count; ++j)
            {
                Building b = movedBuildings[j];
                if (b == null){
                    continue;
                }

                if (b.CanPlace() == false)
                {
                    bAllCanBePlaced = false;
                    break;
                }

                if (b.CanMove() == false)
                {
                    bAllCanBeMoved = false;
                    break;
                }

            }

            if (bAllCanBePlaced){

                if (bAllCanBeMoved){
                    bPlaceButton = true;
                }

            }

        }

        // The place button is left as it is while the FTUE narrative tutorial is running.
        if (TutorialsManager.Instance == null || (TutorialsManager.Instance != null && TutorialsManager.Instance.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.FTUE_Narrative))
            ShowPlaceButton(bPlaceButton);

        ShowDestroyButton(bDestroyButton);

        // bRotateButton is never set to true in this method, so this call keeps the rotate button
        // hidden.
        ShowRotateButton(bRotateButton);

        UpdateGoldLabel();
        UpdateRumLabel();
        UpdateSkullsLabel();

        UpdateBuildersLabel();
        UpdatePopulationLabel();
        UpdateXpLabel();

        UpdateLeader();

        UpdateSpecialOffers();

        // Cleared last so every Update*Label call above saw the forced refresh in the same frame.
        forceRefresh = false;
    }

    

    /// <summary>
    /// Offers count as available only when OffersManager has some and no main tutorial is pending.
    /// The HUD element is unlocked when offers appear and locked when they disappear, and shown or
    /// hidden only when availability differs from SpecialOffersState.
    /// </summary>
    private void UpdateSpecialOffers()
    {        
        bool bOfferAvailable = OffersManager.Instance != null && OffersManager.Instance.HasOffers();

        if (bOfferAvailable && TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            bOfferAvailable = false;

        bool wasLocked = !HUDElement.IsUnlocked(eHUDElement.SPECIAL_OFFERS);

        if (bOfferAvailable)
        {
            if (wasLocked)
            {
                HUDElement.Unlock(eHUDElement.SPECIAL_OFFERS, true);
            }
        }
        if (wasLocked == false && bOfferAvailable == false)
        {
            HUDElement.Lock(eHUDElement.SPECIAL_OFFERS, true);
        }

        if (SpecialOffersState !=  bOfferAvailable)
        {
            SpecialOffersState = bOfferAvailable;
            HUDElement.ShowElement(eHUDElement.SPECIAL_OFFERS, bOfferAvailable);
        }
    }

    private void UpdateGoldLabel()
    {
        // Fake amounts are added to the real gold, and the displayed value walks toward that sum
        // rather than jumping.
        int iGoldAmount = GameManager.Instance.GetGoldAmount() + GameManager.Instance.fakeGoldAmount;
        int iGoldDiff = Mathf.Abs(iGoldAmount - this._goldAmount);
        int iGoldStorage = GameManager.Instance.GetGoldAmountMax();
        bool bGoldStorageChanged = iGoldStorage != this._goldStorage;

        if (iGoldDiff > 0 || bGoldStorageChanged || forceRefresh)
        {
            this._goldStorage = iGoldStorage;
            // The step is the difference times deltaTime, but at least 100 and never past the
            // target: a gap of 10,000 at 0.016 s moves 160, while a gap of 50 closes in one frame.
            int iMin = Mathf.Max((int)((float)iGoldDiff * Time.deltaTime), 100);
            if (_goldAmount > iGoldAmount)
            {
                this._goldAmount -= Mathf.Min(iMin, iGoldDiff);
            }
            else if (_goldAmount < iGoldAmount)
            {
                this._goldAmount += Mathf.Min(iMin, iGoldDiff);
            }

            if (NGUITools.GetActive((UnityEngine.Behaviour)this.goldLabel))
            {
                this._sb.Length = 0;
                this._sb.Append(NumberFormat.ToThousandFormat(this._goldAmount));
                this._sb.Append(" / ");
                this._sb.Append(NumberFormat.ToThousandFormat(this._goldStorage));
                this.goldLabel.text = this._sb.ToString();
            }

            if (this.goldBar)
            {
                // The bar width is the designed width times amount over storage, clamped to 0–1,
                // e.g. 2,500 of 5,000 on a 410-pixel bar gives 205.
                float fScale = Mathf.Clamp01((float)_goldAmount / (float)_goldStorage);
                this.goldBar.width = Mathf.RoundToInt(this.goldBarWidth * fScale);
            }
        }
    }

    private void UpdateRumLabel()
    {

        // Same stepping and bar scaling as UpdateGoldLabel, applied to rum and rum storage.
        int iRumAmount = GameManager.Instance.GetRumAmount() + GameManager.Instance.fakeRumAmount;
        int iRumDiff = Mathf.Abs(iRumAmount - this._rumAmount);
        
        bool bRumStorageChanged = GameManager.Instance.GetRumAmountMax() != this._rumStorage;

        if (iRumDiff > 0 || bRumStorageChanged || forceRefresh)
        {
            this._rumStorage = GameManager.Instance.GetRumAmountMax();
            
            int iMin = Mathf.Max((int)((float)iRumDiff * Time.deltaTime), 100);
            if (_rumAmount > iRumAmount)
            {
                this._rumAmount -= Mathf.Min(iMin, iRumDiff);
            }
            else if (_rumAmount < iRumAmount)
            {
                this._rumAmount += Mathf.Min(iMin, iRumDiff);
            }

            if (NGUITools.GetActive((UnityEngine.Behaviour)this.rumLabel))
            {
                this._sb.Length = 0;
                this._sb.Append(NumberFormat.ToThousandFormat(this._rumAmount));
                this._sb.Append(" / ");
                this._sb.Append(NumberFormat.ToThousandFormat(this._rumStorage));
                this.rumLabel.text = this._sb.ToString();
            }

            if (this.rumBar)
            {
                float fScale = Mathf.Clamp01((float)_rumAmount / (float)_rumStorage);
                this.rumBar.width = Mathf.RoundToInt(this.rumBarWidth * fScale);
            }
        }
    }

    private void UpdateSkullsLabel()
    {
        // Skulls snap straight to the new total with no stepping.
        int iSkullAmount = GameManager.Instance.Skulls + GameManager.Instance.fakeSkullAmount;
        int iSkullDiff = Mathf.Abs(iSkullAmount - this._skullAmount);
        if (iSkullDiff > 0 || forceRefresh)
        {
            this._skullAmount = iSkullAmount;

            if (NGUITools.GetActive((UnityEngine.Behaviour)this.skullLabel))
            {
                this._sb.Length = 0;
                this._sb.Append(NumberFormat.ToThousandFormat(this._skullAmount));
                this.skullLabel.text = this._sb.ToString();
            }
        }
    }

    private void UpdatePopulationLabel()
    {
        if (!populationLabel)
            return;

        // Waits until unit data has arrived from the backend so the label does not show a
        // placeholder population.
        if (!UnitManager.Instance.IsDataLoadedFromBackend())
            return;

        int currentPop = UnitManager.Instance.GetCurrentPopulation();
        int maxPop = BuildingManager.Instance.GetPopulationCap();

        if (forceRefresh || iPopulationCount != currentPop ||  iPopulationCap != maxPop)
        {
            iPopulationCount = currentPop;
            iPopulationCap = maxPop;

            sb.Length = 0;
            sb.Append(NumberFormat.ToThousandFormat(iPopulationCount));
            sb.Append("/");
            sb.Append(NumberFormat.ToThousandFormat(iPopulationCap));
            populationLabel.text = sb.ToString();

            if (populationBar)
            {
                // Bar width is the designed width scaled by population over cap, clamped to 0–1.
                float fScale = Mathf.Clamp01((float)iPopulationCount / (float)iPopulationCap);
                populationBar.width = Mathf.RoundToInt(populationBarWidth * fScale);
            }
        }
    }

    private void UpdateXpLabel()
    {
        if (!xpLabel)
            return;

        // Recomputed every frame, so a change in XP since last frame shows up as a width mismatch
        // below.
        _targetXpWidth = GetXpTargetWidth();

        // On the first call the bar snaps to the target and the label shows the current level, so
        // no animation plays for the initial value.
        if (_currentLevel == -1)
        {
            _currentLevel = GameManager.Instance.XPLevel;
            xpBar.width = (int)_targetXpWidth;
            SetXpUi();
        }

        // Something's different than last check
        if (GameManager.Instance.XPLevel != _currentLevel || xpBar.width != _targetXpWidth)
        {
            // The animation distance is measured once, when the flash begins; later frames reuse
            // it until the bar catches up.
            if (!_flashXpBar)
            {
                _xpAnimWidth = GetXpAnimationWidth();

                _flashXpBar = true;
                FlashXpBar(true);
            }
            PlayXpAnimation();
        }

        // The flash stops after 2.5 seconds of accumulated frame time even if the bar is still
        // animating.
        if (_flashXpBar)
        {
            _flashXpBarTime += Time.deltaTime;

            if (_flashXpBarTime >= 2.5f)
            {
                FlashXpBar(false);
                _flashXpBar = false;
                _flashXpBarTime = 0.0f;
            }
        }
    }

    private int GetXpTargetWidth()
    {
        // The fill ratio is XP gained in the current level over that level's span. E.g. XP 150
        // from 100 toward 300 gives 0.25, or 103 pixels on a 410-pixel bar; results under 20 are
        // raised to 20.
        float fScale = (float)((float)(GameManager.Instance.XP - GameManager.Instance.XPCurrentLevel) / (float)(GameManager.Instance.XPNext - GameManager.Instance.XPCurrentLevel));
        int width = Mathf.RoundToInt(xpBarWidth * fScale);
        return Mathf.Clamp(width, 20, width);
    }

    private void SetXpUi()
    {
        sb.Length = 0;
        // Replaces "{X}" in the localized level text with _currentLevel, which lags the real level
        // while the bar animates.
        sb.Append(Language.Get("UI_LVL"));
        sb.Replace("{X}", NumberFormat.ToThousandFormat(_currentLevel));
        xpLabel.text = sb.ToString();
    }

    private float GetXpAnimationWidth()
    {
        if (_currentLevel < GameManager.Instance.XPLevel)
        {
            // When levels were gained, the distance is the rest of the current bar, the new
            // target, and a full bar for each level in between. E.g. width 300 on level 4, now
            // level 6 with target 100: 110 + 100 + 410 = 620.
            int notFullLevel = (GameManager.Instance.XPLevel - _currentLevel) - 1;
            if (notFullLevel <= 0)
            {
                notFullLevel = 0;
            }
            return (xpBarWidth - xpBar.width) + _targetXpWidth + (notFullLevel * xpBarWidth);
        }
        else
        {
            // Same level: the distance is target minus current width and can be negative when XP
            // fell.
            return _targetXpWidth - xpBar.width;
        }
    }

    private void PlayXpAnimation()
    {
        // While the displayed level is behind, the bar fills to the full width before rolling
        // over.
        if (_currentLevel < GameManager.Instance.XPLevel)
        {
            _targetXpWidth = xpBarWidth;
        }

        // Covers the measured distance in about two seconds; e.g. 620 pixels at 0.02 s per frame
        // advances 6 pixels. The step is at least 1, so a negative distance snaps the bar down to
        // its target in one frame.
        int iAnimW = Mathf.RoundToInt(_xpAnimWidth * (Time.deltaTime / 2f));
        if (iAnimW < 1)
        {
            iAnimW = 1;
        }

        xpBar.width += iAnimW;
        if (xpBar.width >= _targetXpWidth)
        {
            xpBar.width = (int)_targetXpWidth;
            // Reaching full width counts one level done and empties the bar for the next level.
            if (_targetXpWidth == xpBarWidth)
            {
                _currentLevel++;
                xpBar.width = 0;
            }
        }

        SetXpUi();
    }

    private void UpdateBuildersLabel()
    {
        if (!builderLabel || !NGUITools.GetActive(builderLabel.gameObject))
            return;

        // The label shows free over total builders, each floored at zero, and the bar fills by
        // free over total.
        int iBuilderCount = BuildingManager.Instance.GetCarpenterAmount();
        int iFreeBuilder = BuildingManager.Instance.GetAvailableCarpenters();
        bool bBuildersChanged = iFreeBuilder != iOldFreeBuilders || iBuilderCount != iOldBuilderCount;
        if (forceRefresh || bBuildersChanged  )
        {
            iOldFreeBuilders = iFreeBuilder;
            iOldBuilderCount = iBuilderCount;

            sb.Length = 0;
            sb.AppendNumber(Mathf.Max(0, iFreeBuilder));
            sb.Append("/");
            sb.AppendNumber(Mathf.Max(0, iBuilderCount));
            builderLabel.text = sb.ToString();

            if (builderBar)
            {
                float fScale = Mathf.Clamp01((float)iOldFreeBuilders / (float)iOldBuilderCount);
                builderBar.width = Mathf.RoundToInt(builderBarWidth * fScale);
            }

            // Builder changes also re-evaluate the new-buildings indicator.
            ShowNewBuildingsIndicator();
        }
    }

    private void UpdateLeader()
    {
        // NONE means no leader is available. The else branch shows the "no leader" state.
        if (LeaderManager.Instance.Leader != UnitTypes.NONE)
        { // he's available for the stronghold?
            // The double negation applies Unity's object-to-bool check, which is false for
            // unassigned or destroyed components.
            if (!!leader_xpLabel && NGUITools.GetActive(leader_xpLabel.gameObject))
            { // set the level
                if (forceRefresh || (_leader_XPLevel != LeaderManager.Instance.Leader_XPLevel))
                {
                    _leader_XPLevel = LeaderManager.Instance.Leader_XPLevel;
                    leader_xpLabel.text = Language.Get("UI_RANK").Replace("{X}", _leader_XPLevel.ToString());
                }
            }
            if (!!leader_xpBar && NGUITools.GetActive(leader_xpBar.gameObject) && LeaderManager.Instance.Leader_XPNext > 0)
            {
                float fScale = LeaderManager.Instance.GetCurrentXPProgress(LeaderManager.Instance.Leader);
                leader_xpBar.width = Mathf.RoundToInt(leader_xpBarWidth * fScale);
            }

            if (!!leader_xpIcon && NGUITools.GetActive(leader_xpIcon.gameObject))
            {
                // The icon is refreshed when the leader changes, or when its red channel is below
                // 1, which is the grey left by the no-leader branch.
                if (currentLeader != LeaderManager.Instance.Leader || leader_xpIcon.color.r < 1)
                {
                    currentLeader = LeaderManager.Instance.Leader;
                    switch (LeaderManager.Instance.Leader)
                    {
                        case UnitTypes.LEADER_BREWMASTER_BOB:
                            leader_xpIcon.spriteName = "Brewmaster_256px";
                            break;
                        case UnitTypes.LEADER_MADAME_JUJU:
                            leader_xpIcon.spriteName = "Madame_256px";
                            break;
                        case UnitTypes.LEADER_MAXWELL:
                            leader_xpIcon.spriteName = "Maxwell_256px";
                            break;
                        case UnitTypes.LEADER_WALKER_LE_PLANC:
                            leader_xpIcon.spriteName = "Walker_256px";
                            break;

                        case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
                            leader_xpIcon.spriteName = "Dalton_256px";
                            break;

                        default: 
                            leader_xpIcon.spriteName = "Walker_256px";
                            break;
                    }

                    leader_xpIcon.color = Color.white;
                }
            }

            if (!!leader_levelUp)
            {
                // The level-up button shows when the active leader has unspent skill points on the
                // player's own stronghold; while it does, the level-up HUD animation is requested
                // on every call.
                bool showLeaderLevelUpButton =  LeaderManager.Instance.GetLeaderByUnit(LeaderManager.Instance.Leader).RemainingSkillpoint > 0;
                if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
                {
                    showLeaderLevelUpButton = false;
                }

                if(showLeaderLevelUpButton)
                    GUIManager.Instance.PlayHudAnimation("Stronghold_Leader_Level_Up");

                if(NGUITools.GetActive(leader_levelUp.gameObject) != showLeaderLevelUpButton)
                    NGUITools.SetActive(leader_levelUp.gameObject, showLeaderLevelUpButton);
            }
        }
        else
        { // so, he isn't available? update the image and stuff then :]
            // With no leader, the icon falls back to the Walker sprite tinted mid-grey; the
            // red-channel test applies the grey only once.
            if (!!leader_xpIcon && NGUITools.GetActive(leader_xpIcon.gameObject))
            {
                if (leader_xpIcon.color.r > 0.5f)
                {
                    leader_xpIcon.spriteName = "Walker_256px";
                    leader_xpIcon.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                }
            }
            if (!!leader_xpLabel && NGUITools.GetActive(leader_xpLabel.gameObject))
            {
                string txt = Language.Get("UI_NO_LEADER");
                leader_xpLabel.text = txt;
            }
            if (!!leader_levelUp)
            {
                if (NGUITools.GetActive(leader_levelUp.gameObject))
                    NGUITools.SetActive(leader_levelUp.gameObject, false);
            }
        }
    }

    /// <summary>
    /// moving selects the button set used while a building is moved; only the non-moving set asks
    /// the shared grid to reposition after a visibility change.
    /// </summary>
    private void ShowPlaceButton(bool status, bool moving = false)
    {
        if (!moving)
        {
            if (placeBuildingButton != null && placeBuildingButton.gameObject.activeSelf != status)
            {
                NGUITools.SetActive(placeBuildingButton.gameObject,status);

                if (placeBuildingGrid)
                    placeBuildingGrid.repositionNow = true;
            }
        }
        else
        {
            if (placeBuildingButtonMoving != null && placeBuildingButtonMoving.gameObject.activeSelf != status)
            {
                NGUITools.SetActive(placeBuildingButtonMoving.gameObject, status);
            }
        }
    }

    /// <summary>
    /// Same pattern as ShowPlaceButton; visibility changes only when the requested state differs.
    /// </summary>
    private void ShowDestroyButton(bool status, bool moving = false)
    {
        if (!moving)
        {
            if (destroyBuildingButton != null && destroyBuildingButton.gameObject.activeSelf != status)
            {
                NGUITools.SetActive(destroyBuildingButton.gameObject, status);

                if (placeBuildingGrid)
                    placeBuildingGrid.repositionNow = true;
            }
        }
        else
        {
            if (destroyBuildingButtonMoving != null && destroyBuildingButtonMoving.gameObject.activeSelf != status)
            {
                NGUITools.SetActive(destroyBuildingButtonMoving.gameObject, status);
            }
        }
    }

    private void ShowRotateButton(bool b)
    {
        if (rotateBuildingButton != null && rotateBuildingButton.gameObject.activeSelf != b)
        {
            NGUITools.SetActive(rotateBuildingButton.gameObject, b);
        }
    }

    /// <summary>
    /// Acts only when all three raid progress widgets are assigned, changing each one only when its
    /// state differs.
    /// </summary>
    private void ShowRaidData(bool b)
    {
        if (raid_progressLabel != null && raid_progressBar != null && raid_progressBarEmpty != null)
        {
            if (NGUITools.GetActive(raid_progressLabel.gameObject) != b)
            {
                NGUITools.SetActive(raid_progressLabel.gameObject, b);
            }
            if (NGUITools.GetActive(raid_progressBar.gameObject) != b)
            {
                NGUITools.SetActive(raid_progressBar.gameObject, b);
            }
            if (NGUITools.GetActive(raid_progressBarEmpty.gameObject) != b)
            {
                NGUITools.SetActive(raid_progressBarEmpty.gameObject, b);
            }
        }
    }

    /// <summary>
    /// Shows or hides the layer matching layerID and deactivates every other layer, so at most one
    /// layer is visible.
    /// </summary>
    public void ShowLayer(Layer layerID, bool b)
    {
        Debug.Log("Show HUD layer: " + layerID.ToString());
        foreach(PanelLayer layer in layers)
        {
            if (layer.layerID == layerID)
            {
                NGUITools.SetActiveSelf(layer.layerObject, b);
                // Set on both show and hide, so hiding a layer still makes it the current one.
                currentLayer = layerID;

                if(layerID == Layer.FRIEND_STRONGHOLD)
                {
                    if (b)
                    {
                        // Showing the friend layer for a friend stronghold starts the idle
                        // animation, the name label and the troop layout, adding HudAnimations if
                        // the layer has none.
                        if (GameManager.Instance != null && GameManager.Instance.CurrentLevel !=null && GameManager.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
                        {
                            // get the animation component
                            _pbAnimations = layer.layerObject.GetComponent<HudAnimations>() ?? layer.layerObject.AddComponent<HudAnimations>();

                            // set the idle animation
                            _pbAnimations.IdleAnim = "Friend_Layer_Idle";

                            // play the animation
                            _pbAnimations.PlayAnimation("Friend_Layer_Idle");

                            if (_pbPlayerNameLabel != null)
                                _pbPlayerNameLabel.text = GameManager.Instance.CurrentLevel.PlayerName ;

                            DisplayPreBattleTroops();

                            // Player info and available loot are requested only when the target is
                            // another player with an object-style id; their callbacks fill the
                            // remaining pre-battle fields.
                            if (!GameManager.Instance.IsCurrentPlayer(GameManager.Instance.CurrentLevel.PlayerId) && NetworkManager.IsObjectId(GameManager.Instance.CurrentLevel.PlayerId))
                            {
                                _PlayerInfoReqID = NetworkManager.Instance.Request(new GetPlayerInfoRequest(GameManager.Instance.CurrentLevel.PlayerId, true, OnPlayerInfoReceived));

                                var path = string.Format("/availableloot?attacker={0}&defender={1}", GameManager.Instance.PlayerId, GameManager.Instance.CurrentLevel.PlayerId);
                                m_LootReqID = NetworkManager.Instance.Request(new UrlRequest(path, null, OnLootReceived));
                            }
                        }
                    }
                    else
                    {
                        // Hiding the friend layer cancels any still-pending player-info and loot
                        // requests.
                        if (m_LootReqID != -1)
                            NetworkManager.Instance.CancelRequest(m_LootReqID);

                        if (_PlayerInfoReqID != -1)
                            NetworkManager.Instance.CancelRequest(_PlayerInfoReqID);
                    }
                }
            }
            else
            {
                NGUITools.SetActiveSelf(layer.layerObject, false);
            }
        }
    }

    private void OnLootReceived(string obj)
    {
        // Unity's overloaded equality reports a destroyed component as null, so a reply arriving
        // after the HUD is gone is dropped.
        if (this == null) // this may happen sometimes if we go to the area too quick
            return;

        m_LootReqID = -1;
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(obj);
        int gold = 0;
        int rum = 0;
        // Gold and rum are read from the reply only for regular PvP and stay 0 otherwise;
        // notoriety is read in every mode, with missing fields giving 0.
        if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
        {
            gold = json.HasField("gold") ? (int)json["gold"].n : 0;
            rum = json.HasField("rum") ? (int)json["rum"].n : 0;
        }

        int notoriety = json.HasField("notoriety") ? (int)json["notoriety"].n : 0;

        InitLoot(gold, rum, notoriety);
    }


    /// <summary>
    /// Regular PvP shows gold and rum loot and hides brawl points; a brawl match shows the points
    /// for three stars and hides gold and rum. Other attack types change neither group.
    /// </summary>
    private void InitLoot(int gold, int rum, int notoriety)
    {
        if (RaidManager.Instance == null)
            return;

        // A local builder shadows the sb field here.
        StringBuilder sb = new StringBuilder();

        if (RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)
        {
            if (_pbLootGold != null)
                _pbLootGold.SetActive(true);
            if (_pbLootRum != null)
                _pbLootRum.SetActive(true);
            if (_pbLootBrawlPoints != null)
                _pbLootBrawlPoints.SetActive(false);

            if (_pbLootGoldLabel != null)
            {
                sb.Length = 0;
                sb.Append(NumberFormat.ToThousandFormat(gold));
                _pbLootGoldLabel.text = sb.ToString();
            }

            if (_pbLootRumLabel != null)
            {
                sb.Length = 0;
                sb.Append(NumberFormat.ToThousandFormat(rum));
                _pbLootRumLabel.text = sb.ToString();
            }
        }
        else if (RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
        {
            if (_pbLootGold != null)
                _pbLootGold.SetActive(false);
            if (_pbLootRum != null)
                _pbLootRum.SetActive(false);
            if (_pbLootBrawlPoints != null)
                _pbLootBrawlPoints.SetActive(true);

            if (_pbLootBrawlPointsLabel != null)
            {
                sb.Length = 0;
                sb.AppendNumber(RaidManager.Instance.BrawlPointsFor3Star);
                _pbLootBrawlPointsLabel.text = sb.ToString();
            }
        }

        if (_pbLootNotorietyLabel != null)
        {
            sb.Length = 0;
            // Positive notoriety gets a leading "+", e.g. 25 shows as "+25"; zero or negative
            // values show unsigned by the formatter.
            if (notoriety > 0)
                sb.Append('+');
            sb.Append(NumberFormat.ToThousandFormat(notoriety));
            _pbLootNotorietyLabel.text = sb.ToString();
        }

        // Reports the possible loot to PirateEventCreator after the labels are set.
        PirateEventCreator.PossibleLoot(gold, rum, notoriety);
    }

    /// <summary>
    /// Appends the defender's level to the name when the reply holds a positive xplevel, then
    /// requests the gang or shows the no-gang defaults.
    /// </summary>
    private void OnPlayerInfoReceived(string obj)
    {
        _PlayerInfoReqID = -1;
        var json = new JALROTIA_JSONObject(obj);

        int xpLevel = json.HasField("xplevel") ? (int)json["xplevel"].n : 0;

        if (xpLevel > 0 && _pbPlayerNameLabel != null)
            _pbPlayerNameLabel.text = GameManager.Instance.CurrentLevel.PlayerName + " - " + Language.Get("UI_LVL").Replace("{X}", xpLevel.ToString());

        // GetString yields an empty string when the reply has no tribe entry, which selects the
        // no-gang branch.
        string tribe = GetString(json, "tribe");

        if (tribe != string.Empty)
        {            
            _tribeReqID = NetworkManager.Instance.Request(new GetTribeInfoRequest(tribe, true, OnTribeReceived));
        }
        else
        {

            if (_pbTribeName)
            {
                _pbTribeName.text = Language.Get("NO_GANG");
            }

            if (_pbTribeBGRight && _pbTribeBGCenter && _pbTribeIcon)
            {
                _pbTribeBGRight.color = _pbTribeBGCenter.color = _pbTribeIcon.color = Color.white;
            }

            if (_pbTribeEdge && _pbTribeSymbol)
            {
                _pbTribeEdge.color = _pbTribeSymbol.color = Color.white;
            }

            if (_pbTribeSymbol)
                NGUITools.SetActive(_pbTribeSymbol.gameObject, false);
        }
    }

    private void OnTribeReceived(string obj)
    {
        _tribeReqID = -1;
        JALROTIA_JSONObject json = new JALROTIA_JSONObject(obj);

        // An empty or null tribe reply falls back to the no-gang name, white emblem colours and a
        // hidden symbol, as in OnPlayerInfoReceived.
        if (obj == string.Empty || json.IsNull == true)
        {
            if (_pbTribeName)
            {
                _pbTribeName.text = Language.Get("NO_GANG");
            }

            // set default colors
            if (_pbTribeBGRight && _pbTribeBGCenter && _pbTribeIcon)
            {
                _pbTribeBGRight.color = _pbTribeBGCenter.color = _pbTribeIcon.color = Color.white;
            }
            if (_pbTribeEdge && _pbTribeSymbol)
            {
                _pbTribeEdge.color = _pbTribeSymbol.color = Color.white;
            }

            if (_pbTribeSymbol)
                NGUITools.SetActive(_pbTribeSymbol.gameObject, false);
        }
        else
        {
            if (_pbTribe)
            {
                NGUITools.SetActive(_pbTribe, true);

                BaseTribePanel.EmblemColor primaryColor = BaseTribePanel.EmblemColor.DarkBlue; // default
                BaseTribePanel.EmblemColor secondaryColor = BaseTribePanel.EmblemColor.LightGreen; // default
                int symbol = 1; // default

                // Colour names are parsed case-insensitively into EmblemColor; a missing field
                // keeps the dark-blue, light-green or symbol-1 default.
                if (json.HasField("primary_color"))
                    primaryColor = (BaseTribePanel.EmblemColor)(int)Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["primary_color"].str, true);
                if (json.HasField("secondary_color"))
                    secondaryColor = (BaseTribePanel.EmblemColor)(int)Enum.Parse(typeof(BaseTribePanel.EmblemColor), json["secondary_color"].str, true);
                if (json.HasField("symbol"))
                    symbol = (int)json["symbol"].n;

                // set the gang's name
                _pbTribeName.text = NetworkManager.SanitizeGangName(GetString(json, "name"));

                if (_pbTribeBGRight != null)
                    _pbTribeBGRight.color = _pbTribeBGCenter.color = _pbTribeIcon.color = BaseTribePanel.EnumToColor(primaryColor);
                _pbTribeEdge.color = _pbTribeSymbol.color = BaseTribePanel.EnumToColor(secondaryColor);

                NGUITools.SetActive(_pbTribeSymbol.gameObject, true);
                // The symbol number picks the emblem sprite, e.g. 3 selects "Emblem_symbol_3".
                _pbTribeSymbol.spriteName = "Emblem_symbol_" + symbol;
            }
        }
    }

    private string GetString(JALROTIA_JSONObject j, string key)
    {
        // A missing key gives an empty string instead of a null reference.
        return j[key] != null ? j[key].str : string.Empty;
    }

    /// <summary>
    /// Destroys every display created by the last layout and empties the list.
    /// </summary>
    private void ClearTroops()
    {
        for (int i = 0; i < troopList.Count; i++)
        {
            GameObject go = troopList[i];
            Destroy(go);

        }
        troopList.Clear();
    }

    /// <summary>
    /// Lays out the defender's troops then consumables in a grid of columns, after clearing the
    /// previous layout.
    /// </summary>
    private void DisplayPreBattleTroops()
    {
        ClearTroops();

        UnitManager um = UnitManager.Instance;

        int index = 0;
        UnitTypes defaultLeader = LeaderManager.Instance.Leader;
        // The leader slot shows only while the leader is alive; when a leader type exists its
        // sprite is set and the grid starts at index 1.
        _pbLeader.SetActive(GameManager.Instance.IsLeaderAlive());

        CombatTroopDisplay leaderDisplay = _pbLeader.GetComponent<CombatTroopDisplay>();

        if (leaderDisplay && defaultLeader != UnitTypes.NONE)
        {
            leaderDisplay._icon.spriteName = um.GetRoundUnitSprite(defaultLeader);
            index++;
        }

        // Column is index / 6 and row is index % 6: x = -80 - 180 × column, y = -180 - 140 × row.
        // Index 7 sits at (-260, -320).
        float yRatio = -180f;
        float xRatio = -80f;
        float xSpacing = -140f;
        float ySpacing = -180f;
        int maxItemsOnSinglePage = 6;
        

        // go through each unit
        for (int i = 0; i < UnitManager.Units.Length; i++)
        {
            UnitTypes type = UnitManager.Units[i];
            int iCount = um.GetUnitCountByType(type);
            if (iCount > 0)
            {
                CreateNewTroopDisplay(xRatio + (ySpacing * (index / maxItemsOnSinglePage)),  yRatio + (xSpacing * (index % maxItemsOnSinglePage)), iCount, um.GetRoundUnitSprite(type));
                index++;
            }
        }

        // iterate through all available consumables
        for (int i = 0; i < UnitManager.Consumables.Length; i++)
        {
            PowerupType cType = UnitManager.Consumables[i];
            int iCount = um.GetConsumableAmount(cType);
            if (iCount > 0)
            {
                CreateNewConsumablepDisplay(xRatio + (ySpacing * (index / maxItemsOnSinglePage)), yRatio + (xSpacing * (index % maxItemsOnSinglePage)), iCount, um.GetConsumableSprite(cType));
                index++;
            }
        }
    }

    /// <summary>
    /// Instantiates a troop display under _troops at the given local position with unit scale,
    /// records it for ClearTroops and sets its count and icon.
    /// </summary>
    private void CreateNewTroopDisplay(float x, float y, int counter, string spriteName)
    {
        GameObject newTroopDisplay = GameObject.Instantiate(_troopDisplayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        this.troopList.Add(newTroopDisplay); // our list
        newTroopDisplay.transform.parent = _troops.transform;
        newTroopDisplay.transform.localScale = Vector3.one;
        newTroopDisplay.transform.localPosition = new Vector3(x, y, 0f);

        CombatTroopDisplay display = newTroopDisplay.GetComponent<CombatTroopDisplay>();
        if (display)
        {
            display._label.text = counter.ToString();
            display._icon.spriteName = spriteName;
        }
    }

    /// <summary>
    /// Same as CreateNewTroopDisplay but from the consumable prefab.
    /// </summary>
    private void CreateNewConsumablepDisplay(float x, float y, int counter, string spriteName)
    {
        GameObject newTroopDisplay = GameObject.Instantiate(_consumableDisplayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        this.troopList.Add(newTroopDisplay); // our list
        newTroopDisplay.transform.parent = _troops.transform;
        newTroopDisplay.transform.localScale = Vector3.one;
        newTroopDisplay.transform.localPosition = new Vector3(x, y, 0f);

        CombatTroopDisplay display = newTroopDisplay.GetComponent<CombatTroopDisplay>();
        if (display)
        {
            display._label.text = counter.ToString();
            display._icon.spriteName = spriteName;
        }
    }

    public void ShowBackground(bool show)
    {
        if (alphaBackground)
        {
            NGUITools.SetActive(alphaBackground, show);
        }
    }

    #region Register/Unregister Event handlers from GameManager

    
    /// <summary>
    /// Enemy colonies are ignored. For the player's buildings the low-time warning is reset, and
    /// gold, rum, skull and storage values are snapped straight to the manager's figures so the
    /// bars do not animate up from -1.
    /// </summary>
    private void BuildingsLoaded(bool bEnemyColony)
    {
        if (bEnemyColony) return;

        _lowTimeWarning = false;

        ShowNewBuildingsIndicator();

        this._skullAmount = GameManager.Instance.Skulls;
        this._goldAmount = GameManager.Instance.GetGoldAmount();
        this._rumAmount = GameManager.Instance.GetRumAmount();
        this._goldStorage = GameManager.Instance.GetGoldAmountMax();
        this._rumStorage = GameManager.Instance.GetRumAmountMax();
        if (this.skullLabel)
        {
            this.skullLabel.text = _skullAmount.ToString();
        }

        if (this.goldLabel)
        {
            this._sb.Length = 0;
            this._sb.Append(NumberFormat.ToThousandFormat(this._goldAmount));
            this._sb.Append(" / ");
            this._sb.Append(NumberFormat.ToThousandFormat(this._goldStorage));
            this.goldLabel.text = this._sb.ToString();
        }


        if (this.rumLabel)
        {
            this._sb.Length = 0;
            this._sb.Append(NumberFormat.ToThousandFormat(this._rumAmount));
            this._sb.Append(" / ");
            this._sb.Append(NumberFormat.ToThousandFormat(this._rumStorage));
            this.rumLabel.text = this._sb.ToString();
        }

        if (this.rumBar)
        {
            // This load path sets the rum bar's fill amount, while UpdateRumLabel scales its
            // width.
            float fScale = Mathf.Clamp01((float)_rumAmount / (float)GameManager.Instance.GetRumAmountMax());
            this.rumBar.fillAmount = fScale;
        }
    }

    private void ShowNewBuildingsIndicator()
    {
        // While a main tutorial is pending, the new-buildings indicator is kept hidden.
        if (TutorialsManager.Instance != null && TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            NGUITools.SetActive(BuildingIndicator, false);
            return;
        }

        bool bNewAvailable = false;
        BuildingManager bm = BuildingManager.Instance;

        int iCount = 0;
        // The indicator shows when the defence and production indicator counts together exceed
        // zero.
        iCount += bm.GetDefenseBuildingIndicator();
        iCount += bm.GetProductionBuildingIndicator();

        bNewAvailable |= iCount > 0;

        NGUITools.SetActive(BuildingIndicator, bNewAvailable);
        BuildingIndicatorLabel.text = "!";
    }

    public void HideNewBuildingsIndicator()
    {
        if(BuildingIndicator != null)
        {
            NGUITools.SetActive(BuildingIndicator, false);
        }
    }
    /// <summary>
    /// Records the watched ad in the static flag and stops the pearl-shop tween right away.
    /// </summary>
    public void AdWatched(string str = "")
    {
        adWatched = true;

        UpdatePearlShopIcon();
    }
    #endregion

    /// <summary>
    /// Stops the pearl-shop tween, reset to its start pose, once an ad has been watched; with no ad
    /// watched it keeps running.
    /// </summary>
    public void UpdatePearlShopIcon()
    {
        if (pearlShopIconTween && pearlShopIconTween.enabled && adWatched)
        {
            pearlShopIconTween.ResetToBeginning();
            pearlShopIconTween.enabled = false;
        }
    }

    /// <summary>
    /// Shows the mission badge for any positive count and hides it for zero or less, changing it
    /// only when its state differs.
    /// </summary>
    public void ShowMissionIndicator(int newMissions)
    {
        bool bNew = newMissions>0;
        if (NewMissionIndicator && NGUITools.GetActive(NewMissionIndicator) != bNew)
        {
            NGUITools.SetActive(NewMissionIndicator, bNew);
        }

        if (bNew && NewMissionIndicatorLabel)
        {
            NewMissionIndicatorLabel.text = "!";
        }
    }

    public void HideMissionIndicator()
    {
        if (NewMissionIndicator)
        {
            NGUITools.SetActive(NewMissionIndicator, false);
        }
    }

    public void HideSocialIndicator()
    {
        if (SocialIndicator != null)
        {
            NGUITools.SetActive(SocialIndicator, false);
        }
    }

    public void UpdateSocialIndicator()
    {
        if (SocialIndicator && SocialIndicatorLabel && GameManager.Instance)
        {
            int iRequests = 0;

            // Without a gang, pending gang invitations are counted; in a gang, only officers and
            // leaders count pending applications.
            if (string.IsNullOrEmpty(GameManager.Instance.TribeId))
            {
                iRequests += GameManager.Instance.GangInvitations.Count;
            }
            else
            {
                TribeBasicInfo playerTribe = GameManager.Instance.playerData.TribeInfo;
                if (playerTribe.role == BaseTribePanel.TribeRole.OFFICER || GameManager.Instance.playerData.TribeInfo.role == BaseTribePanel.TribeRole.LEADER)
                {
                    iRequests += GameManager.Instance.GangApplicationCount;
                }
            }

            if (iRequests > 0)
            {
                SocialIndicatorLabel.text = iRequests.ToString();
                NGUITools.SetActive(SocialIndicator, true);

                TweenScale tween = null;
                tween = SocialIndicator.GetComponent<TweenScale>();

                if (tween == null)
                    tween = SocialIndicator.AddComponent<TweenScale>();

                // The badge pulses between normal and 1.5× scale in a one-second ping-pong,
                // reusing or adding a TweenScale and restarting it on each update.
                if (tween != null)
                {
                    tween.from = Vector3.one;
                    tween.to = new Vector3(1.5f, 1.5f, 1.5f);
                    tween.duration = 1;
                    tween.style = UITweener.Style.PingPong;
                    tween.method = UITweener.Method.BounceOut;
                    tween.ResetToBeginning();
                    tween.enabled = true;
                }
            }
            else
            {
                NGUITools.SetActive(SocialIndicator, false);
            }
        }
    }

    private void OpenLeadersLounge(GameObject go){
        // Opens the leaders-lounge building panel when that building exists; otherwise nothing
        // happens.
        Building leadersLounge = Building.GetBuilding(BuildingManager.GetCorrectBuildingType(eBuildingType.LEADERS_LOUNGE));

        if (!leadersLounge) return;

        BuildingPanel bp = leadersLounge.OpenBuildingPanel();

        if (!bp) return;
    }

    internal void ShowLeader()
    {
        if (battleHudAnimation)
        {
            battleHudAnimation.PlayLeaderSpawned();
        }
    }

    internal void TweenGold()
    {
        // A TweenScale already on the icon means a pulse is running, since Tween destroys its
        // tween after 0.8 seconds, so the call is skipped.
        Transform goldIcon = cachedTransform.FindChild("Stronghold_Layer/Gold/Gold_icon");
        if (goldIcon == null)
        {
            return;
        }

        if (goldIcon.GetComponent<TweenScale>() != null)
        {
            return;
        }

        StartCoroutine(Tween(goldIcon.gameObject));
    }

    internal void TweenRum()
    {
        // Same pulse guard and coroutine as TweenGold, on the rum icon.
        Transform rumIcon = cachedTransform.FindChild("Stronghold_Layer/Rum/Rum_icon");
        if (rumIcon == null)
        {
            return;
        }

        if (rumIcon.GetComponent<TweenScale>() != null)
        {
            return;
        }

        StartCoroutine(Tween(rumIcon.gameObject));
    }

    private IEnumerator Tween(GameObject go)
    {
        // Scales to 1.8× over 0.4 seconds and back in ping-pong; the tween is destroyed after 0.8
        // seconds and the scale reset to one, covering one out-and-back.
        TweenScale t = TweenScale.Begin(go, 0.4f, new Vector3(1.8f, 1.8f, 1.8f));
        if (t)
        {
            t.style = UITweener.Style.PingPong;
            Destroy(t, 0.8f);
        }

        yield return new WaitForSeconds(0.8f);

        go.transform.localScale = Vector3.one;
    }

    private void ShowNoLeader(GameObject go)
    {
        // The leader-info guide is shown only while the leaders lounge is not yet built.
        if (TutorialsManager.Instance.IsBuildingConstructed(eBuildingType.LEADERS_LOUNGE))
            return;
        TutorialsManager.Instance.ShowTutorialGuide("LEADER_INFO", false, null, false);
    }

    //
    // Register events
    //
    private IEnumerator RegisterEvents()
    {
        // Polls each frame until BuildingManager exists, so the buildings-loaded handler and the
        // later subscriptions are added only then.
        while (BuildingManager.Instance == null)
            yield return null;

        if (BuildingManager.Instance)
        {
            BuildingManager.onBuildingsLoaded += BuildingsLoaded;
        }

        // The level-up button opens the leaders lounge, and the leader XP container shows the
        // leader guide when tapped.
        UIEventListener.Get(leader_levelUp.gameObject).onClick += OpenLeadersLounge;

		Transform trans = cachedTransform.FindChild("Stronghold_Layer/LeaderXP");
		_leaderContainer = trans != null ? trans.gameObject : null;

		if (_leaderContainer)
        {
            UIEventListener.Get(_leaderContainer).onClick += ShowNoLeader;
        }

        // A language change raises forceRefresh so every label redraws with the new strings.
        Language.onLanguageChanged += ChangingLanguage;

        GameManager.OnFriendInvitesUpdated += this.UpdateSocialIndicator;
        GameManager.OnGangUpdated += this.UpdateSocialIndicator;
        GameManager.OnGangInvitationsUpdated += this.UpdateSocialIndicator;
    }

    /// <summary>
    /// Removes the handlers added in RegisterEvents; the building handler is removed only while
    /// BuildingManager exists.
    /// </summary>
    private void UnRegisterEvents()
    {
        if (BuildingManager.Instance)
        {
            BuildingManager.onBuildingsLoaded -= BuildingsLoaded;
        }

        if (leader_levelUp != null && leader_levelUp.gameObject !=null)
        {
            UIEventListener.Get(leader_levelUp.gameObject).onClick -= OpenLeadersLounge;
        }

        Language.onLanguageChanged -= ChangingLanguage;

        GameManager.OnFriendInvitesUpdated -= this.UpdateSocialIndicator;
        GameManager.OnGangUpdated -= this.UpdateSocialIndicator;
        GameManager.OnGangInvitationsUpdated -= this.UpdateSocialIndicator;
    }

    private void ChangingLanguage()
    {
        forceRefresh = true;
    }

    #region Cleanup
    /// <summary>
    /// Cancels the gang request id, drops the ad-watched handler added in Start and removes the
    /// event handlers.
    /// </summary>
    void OnDestroy()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelRequest(_tribeReqID);
        }

        GameManager.onWatchAdButtonClicked -= this.AdWatched;

        UnRegisterEvents();
    }
    #endregion

    internal void LeaderKilled()
    {
        if (battleHudAnimation != null)
        {
            battleHudAnimation.PlayLeaderKilled();
        }
    }

    internal void PlayCooldownCompletedAnimation(string animName)
    {
        if (battleHudAnimation != null)
        {
            battleHudAnimation.PlayCooldownCompletedAnimation(animName);
        }
    }

    internal void ShowLayerWhenStarted(HUDPanel.Layer showHudLayerAfterLoading)
    {
        // Before Start has run, the layer is only stored and Start shows it later; after Start it
        // is shown right away and the request cleared.
        ShowWhenReady = showHudLayerAfterLoading;
        if (started && ShowWhenReady != Layer.NONE)
        {
            ShowLayer(ShowWhenReady, true);
            ShowWhenReady = Layer.NONE;
        }
    }

    /// <summary>
    /// Plays the friend-layer exit animation when pre-battle animations were set up by ShowLayer.
    /// </summary>
    public void HidePrebattle()
    {
        if (!_pbAnimations)
            return;

        _pbAnimations.PlayAnimation("Friend_Layer_Exit");
    }

    public void OnClickVideo()
    {
        Debug.Log("OnClickVideo");
        // Sound is muted around the rewarded-video call and unmuted afterwards only if it was
        // unmuted before; the current in-game panel is then hidden immediately.
        bool muteOld = AudioManager.sharedInstance.muteAllSound;
        AudioManager.sharedInstance.muteAllSound = true;

        Supersonic.Agent.showRewardedVideo();

        if (!muteOld)
        {
            AudioManager.sharedInstance.muteAllSound = false;
        }

        GUIManager.Instance.HideCurrentInGamePanelImmediate();
    }
}
