/*
 * Drives the radial menu shown for one selected building. Init stores the building and Initialize
 * sets up each button, label and the progress bar from three things: the building type, whether
 * the current level is the player's own stronghold, a friend's stronghold or something else, and
 * what is in progress. Each progress bar runs as a coroutine that refreshes once a second. Most of
 * them call Initialize again when their activity ends, so the menu rebuilds itself. The static
 * current and AdController._radialMenu point at this instance until OnDestroy clears them. Close
 * and OnDestroy both hand the building back its own bars, and the closed flag keeps OnDestroy from
 * doing that a second time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DeltaDNA;
using UnityEngine;

/// <summary>
/// The GameObject must also carry a TweenGUIAnimation, because Awake calls GetComponent for it and
/// uses the result without a check.
/// </summary>
public class RadialMenu : UnityEngine.MonoBehaviour
{
    public RadialMenu()
    {
    }

    /// <summary>
    /// Reads and writes the same _building field that Init sets. Assigning through this setter does
    /// not run Initialize, so the buttons and labels keep the state they were built for.
    /// </summary>
    public Building SelectedBuilding
    {
        get
        {
            return this._building;
        }
        set
        {
            this._building = value;
        }
    }

    /// <summary>
    /// The requested type goes through BuildingManager.GetCorrectBuildingType before the
    /// comparison, while the building's own buildingType is compared as stored. When no building is
    /// set, the result is false and the building is never touched.
    /// </summary>
    public bool IsBuildingOfType(eBuildingType type)
    {
        type = BuildingManager.GetCorrectBuildingType(type);
        return this._building != (UnityEngine.Object) null && this._building.buildingType == type;
    }

    /// <summary>
    /// The width is always scaled from originBarWidth, not from the sprite's current width, so
    /// repeated calls do not compound. With 230: 0.5 gives 115, and 1/3 gives 76.67, which
    /// truncates to 76. fillAmount is not clamped here, so every caller clamps it to 0..1 first.
    /// </summary>
    public void SetBar(float fillAmount)
    {
        this.barFill.width = (int) ((float) this.originBarWidth * fillAmount);
    }

    /// <summary>
    /// Looks up transform only on the first access and returns the stored reference after that.
    /// </summary>
    public UnityEngine.Transform cachedTransform
    {
        get
        {
            if ((UnityEngine.Object) this.mTrans == (UnityEngine.Object) null)
            {
                this.mTrans = this.transform;
            }
            return this.mTrans;
        }
    }

    /// <summary>
    /// Registers this menu as current before any other code can ask for it. The two click handlers
    /// added here are removed in OnDestroy.
    /// </summary>
    private void Awake()
    {
        RadialMenu.current = this;
        if (this.cancelButton)
        {
            UIEventListener.Get(this.cancelButton).onClick += this.OnCancelClicked;
        }
        if (this.barIcon)
        {
            UIEventListener.Get(this.barIcon).onClick += this.OpenCardGame;
        }
        // The tavern unit panel starts hidden; InitTavernUnits shows it only for a tavern in the
        // player's own stronghold.
        if (this.TavernUnits && this.TavernUnits.activeInHierarchy)
        {
            NGUITools.SetActive(this.TavernUnits, false);
        }
        // The ad button starts hidden; UpdateConstructionBar decides its visibility on every tick.
        if (this.adButton)
        {
            NGUITools.SetActive(this.adButton, false);
        }
        // OnCloseEvent is the callback for the close animation and hides the main buttons and
        // labels while the menu closes.
        base.GetComponent<TweenGUIAnimation>().SetCloseEvent(this.OnCloseEvent);
    }

    /// <summary>
    /// Hides every upgrade preview row and the upgrades panel, so the preview only appears through
    /// SetUpgradeInfoVisible(true).
    /// </summary>
    private void Start()
    {
        if (this.upgradeInfos != null)
        {
            // The row count is read once before the loop starts, so the loop runs over the list as
            // it was when Start began.
            for (int index = this.upgradeInfos.Count, j = 0; j < index; ++j)
            {
                var current = this.upgradeInfos[j];
                if (current != (UnityEngine.Object) null && current.CachedGameObject != (UnityEngine.Object) null && current.CachedGameObject.activeInHierarchy)
                {
                    NGUITools.SetActive(current.CachedGameObject, false);
                }
            }
        }
        if (this.upgrades != (UnityEngine.Object) null && this.upgrades.activeInHierarchy)
        {
            NGUITools.SetActive(this.upgrades, false);
        }
        // Because && binds tighter than ||, the upgrade button is hidden in either of two cases:
        // the building is upgrading while the button is active, or the building is a raid camp
        // with an active raid mission.
        if (this._building != (UnityEngine.Object) null && this._building.Upgrading && this.upgradeButton != (UnityEngine.Object) null && this.upgradeButton.activeInHierarchy || (this._building.buildingType == eBuildingType.RAID_CAMP && this._building.Data.ActiveRaidMission != null))
        {
            NGUITools.SetActive(this.upgradeButton, false);
        }
        // On SMALL screens the menu is parented under a new object scaled by 1.25. OnDestroy removes
        // this parent, so the parent must only be made when that check will match.
        if (QualitySetter.Instance != (UnityEngine.Object) null && QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.SMALL)
        {
            var gameObject = new GameObject("Radial Menu Parent");
            if (this.transform != (UnityEngine.Object) null)
            {
                gameObject.transform.parent = this.transform.parent;
                this.transform.parent = gameObject.transform;
            }
            // The scale is set on the new parent, so the menu's own localScale is left alone and
            // the 1.25 factor applies to everything beneath it.
            gameObject.transform.localScale = Vector3.one * 1.25f;
        }
        // Published on AdController for as long as this menu lives; OnDestroy sets it back to
        // null.
        AdController._radialMenu = this;
    }

    /// <summary>
    /// Clears the static references and removes the click handlers added in Awake. If Close never
    /// ran, it gives the building back its construction, training and raid bars the same way Close
    /// does.
    /// </summary>
    private void OnDestroy()
    {
        RadialMenu.current = null;
        // closed is set only by Close, so this branch covers a menu that is destroyed without
        // being closed first, which prevents the building from being told twice.
        if (!this.closed && this._building)
        {
            this._building.SetConstructionBarVisible(true);
            this._building.SetTrainingBarVisible(true);
            this._building.SetRaidMissionBarVisible(true);
            this._building.CloseRadialMenu();
        }
        AdController._radialMenu = null;
        if (this.cancelButton)
        {
            UIEventListener.Get(this.cancelButton).onClick -= this.OnCancelClicked;
        }
        if (this.barIcon)
        {
            UIEventListener.Get(this.barIcon).onClick -= this.OpenCardGame;
        }
        // Repeats the screen-size test from Start, so on a small screen the menu's current parent
        // is destroyed.
        if (QualitySetter.Instance && QualitySetter.Instance.GetDeviceScreenSize() == QualitySetter.DeviceScreenSize.SMALL && this.transform.parent)
        {
            GameObject.Destroy(this.transform.parent.gameObject);
        }
        this.StopCoroutine(this.UpdateDailyCardGameBar());
    }

    /// <summary>
    /// Hands the same building to a FinishConstruction child, so its finish action works on this
    /// building, then builds the whole menu. Initialize dereferences _building in many places
    /// without a null check, so the building passed in must not be null.
    /// </summary>
    public void Init(Building building)
    {
        this._building = building;
        FinishConstruction component = base.GetComponentInChildren<FinishConstruction>();
        if (component)
        {
            component._building = this._building;
        }
        this.Initialize();
    }

    /// <summary>
    /// Rebuilds the whole menu from the current state and can run many times, because the progress
    /// coroutines call it when their activity ends. The time title is hidden first because
    /// InitProgressBar shows it again only in the raid mission case, so each rerun starts from a
    /// clean state.
    /// </summary>
    public void Initialize()
    {
        if (this.timeTitleLabel && this.timeTitleLabel.cachedGameObject.activeInHierarchy)
        {
            NGUITools.SetActive(this.timeTitleLabel.cachedGameObject, false);
        }
        this.InitProgressBar();
        this.InitUpgradePrice();
        this.InitMoveButton();
        this.InitDestroyButton();
        this.InitSpecialButtons();
        this.InitInfoButton();
        this.InitExtraInfoText();
        this.InitTavernUnits();
        if (this.nameLabel)
        {
            // A special shop takes its title from the current event's name, upper-cased and
            // followed by "_BUILDING_TITLE", in the "Events" table. Every other type is named
            // through BuildingLocalization in the "Buildings" table.
            this.nameLabel.text = this._building.buildingType != eBuildingType.SPECIAL_SHOP ? Language.Get(BuildingLocalization.GetBuildingName(this._building.buildingType, false), "Buildings") : Language.Get(GameManager.Instance.currentEvent.ToString().ToUpper() + "_BUILDING_TITLE", "Events");
        }
        if (this.levelLabel)
        {
            if (this._building.buildingType == eBuildingType.SPECIAL_SHOP)
            {
                if (this.levelLabel.cachedGameObject.activeInHierarchy)
                {
                    NGUITools.SetActive(this.levelLabel.cachedGameObject, false);
                }
            }
            else if (this._building.buildingType == eBuildingType.BRAWL_MERMAID)
            {
                // For this type the level label shows a division name, not a level. In the
                // player's own stronghold it comes from LeagueLevel + 1; anywhere else it comes
                // from statueLevel + 1.
                if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
                {
                    var num = GameManager.Instance.LeagueLevel + 1;
                    // Anything below 1 becomes 1. A LeagueLevel of 0 gives "DIVISION_1_NAME", a
                    // LeagueLevel of 3 gives "DIVISION_4_NAME", and a LeagueLevel of -5 gives -4,
                    // which becomes 1.
                    if (num <= 1)
                    {
                        num = 1;
                    }
                    this.levelLabel.text = Language.Get("DIVISION_" + num + "_NAME", "Text");
                }
                else
                {
                    var num = BuildingManager.Instance.statueLevel + 1;
                    if (num <= 1)
                    {
                        num = 1;
                    }
                    this.levelLabel.text = Language.Get("DIVISION_" + num + "_NAME", "Text");
                }
            }
            else
            {
                // The "{X}" placeholder in the "LEVEL_X" template is replaced with the building's
                // level, for example 7.
                this.levelLabel.text = Language.Get("LEVEL_X", "Buildings").Replace("{X}", this._building.Level.ToString());
            }
        }
        if (this.cancelButton)
        {
            // The cancel button is possible only in the player's own stronghold. There it shows
            // only while the building is upgrading and its level is above 0, and, when a
            // TutorialsManager exists, only if no main tutorial is left and the TipBlacksmith
            // tutorial is not running.
            if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                bool flag = false;
                if (TutorialsManager.Instance != (UnityEngine.Object) null)
                {
                    flag = this._building.Upgrading && this._building.Level > 0 && !(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith);
                }
                else
                    flag = this._building.Upgrading && this._building.Level > 0;
                
                // SetActive is called only when the visibility actually changes.
                if (this.cancelButton.activeInHierarchy != flag)
                {
                    NGUITools.SetActive(this.cancelButton, flag);
                }
            }
            else if (this.cancelButton.activeInHierarchy)
            {
                NGUITools.SetActive(this.cancelButton, false);
            }
        }
    }

    /// <summary>
    /// Fills the tavern panel with the player's unit types in the order GetPlayerUnitTypes returns
    /// them. Slot i shows type i, slots past the number of types are hidden, and types past
    /// TUnit.Length (7 by default) are not shown. TUnitAmountLbl is read with the same index, so it
    /// must be at least as long as TUnit.
    /// </summary>
    private void InitTavernUnits()
    {
        if (this.TavernUnits)
        {
            if (this._building != (UnityEngine.Object) null && BuildingManager.IsTavern(this._building.buildingType) && GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                if (!this.TavernUnits.activeInHierarchy)
                {
                    NGUITools.SetActive(this.TavernUnits, true);
                }
                var playerUnitTypes = UnitManager.Instance.GetPlayerUnitTypes();
                for (var i = 0; i < this.TUnit.Length; i++)
                {
                    var sprite = this.TUnit[i];
                    if (sprite != (UnityEngine.Object) null)
                    {
                        if (i < playerUnitTypes.Count)
                        {
                            if (!sprite.cachedGameObject.activeInHierarchy)
                            {
                                NGUITools.SetActive(sprite.cachedGameObject, true);
                            }
                            sprite.spriteName = UnitManager.Instance.GetRoundUnitSprite(playerUnitTypes[i]);
                            if (this.TUnitAmountLbl[i] != (UnityEngine.Object) null)
                            {
                                // A leader unit always shows "x1". Every other type shows "x"
                                // followed by UnitManager's count for that type, for example
                                // "x12".
                                if (LeaderManager.Instance.UnitIsLeader(playerUnitTypes[i]))
                                {
                                    this.TUnitAmountLbl[i].text = "x1";
                                }
                                else
                                {
                                    this.TUnitAmountLbl[i].text = "x" + UnitManager.Instance.GetUnitCountByType(playerUnitTypes[i]).ToString();
                                }
                            }
                        }
                        else if (sprite.cachedGameObject.activeInHierarchy)
                        {
                            NGUITools.SetActive(sprite.cachedGameObject, false);
                        }
                    }
                }
            }
            else if (this.TavernUnits.activeInHierarchy)
            {
                NGUITools.SetActive(this.TavernUnits, false);
            }
        }
    }

    /// <summary>
    /// Works only in the player's own stronghold; elsewhere the info button is hidden. The switch
    /// sorts types into three groups: the lounge and alchemist types keep their sprite and get the
    /// grey or enable treatment below; the buff shops, mermaid and special shop hide the button;
    /// every other type gets the plain info sprite.
    /// </summary>
    private void InitInfoButton()
    {
        if (this.infoButton)
        {
            if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                var component = this.infoButton.GetComponentInChildren<UISprite>();
                bool flag1 = false;
                if ((bool) (UnityEngine.Object) component)
                {
                    switch (this._building.buildingType)
                    {
                        case eBuildingType.LEADERS_LOUNGE_ALIEN:
                        case eBuildingType.MAD_ALCHEMIST_ALIEN:
                        case eBuildingType.MAD_ALCHEMIST:
                        case eBuildingType.LEADERS_LOUNGE:
                            flag1 = true;
                            break;
                        case eBuildingType.BUFF_SHOP_ALIEN:
                        case eBuildingType.BRAWL_MERMAID:
                        case eBuildingType.SPECIAL_SHOP:
                        case eBuildingType.BUFF_SHOP:
                            this.infoButton.SetActive(false);
                            break;
                        default:
                            component.spriteName = "radial_info_btn";
                            break;
                    }
                }

                // bool2 starts as "not under construction". The block below runs for the first
                // switch group or for any building under construction, and inside it bool2 narrows
                // to "not under construction and not upgrading". For example, an alchemist that is
                // upgrading ends with bool2 false, so its sprite turns grey and
                // EnableInfoButton(false) is called.
                var bool2 = !this._building.m_bConstructing;
                if (flag1 || !bool2)
                {
                    if (bool2)
                    {
                        bool2 = !this._building.Upgrading;
                    }
                    component.color = !(bool2) ? Color.gray : Color.white;
                    // The UIButton itself is always left enabled; whether the click does anything
                    // is decided by OpenBuildingInfo.EnableInfoButton.
                    var component2 = this.infoButton.GetComponent<UIButton>();
                    if ((bool) (UnityEngine.Object) component2)
                    {
                        component2.isEnabled = true;
                    }
                    var component3 = this.infoButton.GetComponent<OpenBuildingInfo>();
                    // -1 is the default tab, and the alchemist and raid camp types open tab 2.
                    component3.tab = -1;
                    if (this._building.buildingType == eBuildingType.MAD_ALCHEMIST || this._building.buildingType == eBuildingType.RAID_CAMP)
                    {
                        component3.tab = 2;
                    }
                    component3.EnableInfoButton(bool2);
                }
                // The buff shop hid its info button in the switch above, but its veteran hall
                // button is still greyed and disabled while the shop is under construction.
                if (this._building.buildingType == eBuildingType.BUFF_SHOP && this.veteranHallButton)
                {
                    bool2 = !this._building.m_bConstructing;
                    this.veteranHallButton.GetComponent<OpenBuildingInfo>().EnableInfoButton(bool2);
                    this.veteranHallButton.GetComponentInChildren<UISprite>().color = !(bool2) ? Color.grey : Color.white;
                }
            }
            else
            {
                NGUITools.SetActive(this.infoButton, false);
            }
        }
    }

    /// <summary>
    /// Sets the optional buttons for three cases. In the player's own stronghold, each
    /// type-specific button follows the building type and the buffs panel is hidden. In a friend's
    /// stronghold, every button is hidden and the buffs panel is shown only for buff shops. In any
    /// other level, everything is hidden. info2Button is used without a null check in the first
    /// case, so it must be assigned.
    /// </summary>
    private void InitSpecialButtons()
    {
        if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            NGUITools.SetActive(this.brawlButton, this._building.buildingType == eBuildingType.BRAWL_MERMAID);
            NGUITools.SetActive(this.specialShopButton, this._building.buildingType == eBuildingType.SPECIAL_SHOP);
            NGUITools.SetActive(this.veteranHallButton, BuildingManager.IsBuffShop(this._building.buildingType));

            var component = this.info2Button.GetComponentInChildren<UISprite>();

            if (component)
            {
                // Barracks, ranges, outposts and blacksmiths, both variants each, show the second
                // button with their own sprite. Any other type hides it and resets the sprite to
                // the plain info sprite.
                switch (this._building.buildingType)
                {
                    case eBuildingType.BASIC_BARRACKS:
                    case eBuildingType.BASIC_BARRACKS_ALIEN:
                        NGUITools.SetActive(this.info2Button, true);
                        component.spriteName = "radial_repair_btn";
                        break;

                    case eBuildingType.SHOOTING_RANGE:
                    case eBuildingType.OUTPOST:
                    case eBuildingType.SHOOTING_RANGE_ALIEN:
                    case eBuildingType.OUTPOST_ALIEN:
                        NGUITools.SetActive(this.info2Button, true);
                        component.spriteName = "radial_raid_btn";
                        break;

                    case eBuildingType.BLACKSMITH:
                    case eBuildingType.BLACKSMITH_ALIEN:
                        NGUITools.SetActive(this.info2Button, true);
                        component.spriteName = "radial_blacksmith_btn";
                        break;

                    default:
                        NGUITools.SetActive(this.info2Button, false);
                        component.spriteName = "radial_info_btn";
                        break;
                }
            }
            if (this.buffs)
            {
                NGUITools.SetActive(this.buffs.gameObject, false);
            }
        }
        else if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && !(GameManager.Instance.CurrentLevel.LevelType != LevelType.FRIEND_STRONGHOLD))
        {
            NGUITools.SetActive(this.brawlButton, false);
            NGUITools.SetActive(this.specialShopButton, false);
            NGUITools.SetActive(this.veteranHallButton, false);
            NGUITools.SetActive(this.info2Button, false);
            if (this.buffs)
            {
                NGUITools.SetActive(this.buffs.gameObject, BuildingManager.IsBuffShop(this._building.buildingType));
            }
        }
        else
        {
            NGUITools.SetActive(this.brawlButton, false);
            NGUITools.SetActive(this.specialShopButton, false);
            NGUITools.SetActive(this.veteranHallButton, false);
            NGUITools.SetActive(this.info2Button, false);
            if (this.buffs)
            {
                NGUITools.SetActive(this.buffs.gameObject, false);
            }
        }
    }

    /// <summary>
    /// The move button follows Building.CanMove in the player's own stronghold. The row-move button
    /// also needs the building class to be WALL.
    /// </summary>
    private void InitMoveButton()
    {
        if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            bool active = this._building.CanMove();
            NGUITools.SetActive(this.moveButton, active);
            NGUITools.SetActive(this.moveRowButton, active && this._building.buildingClass == eBuildingClass.WALL);
        }
        else
        {
            NGUITools.SetActive(this.moveButton, false);
            NGUITools.SetActive(this.moveRowButton, false);
        }
    }

    /// <summary>
    /// Unlike InitMoveButton, this shows the row-move button for any building that can move,
    /// without the wall check.
    /// </summary>
    private void InitMoveRowButton()
    {
        if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            NGUITools.SetActive(this.moveRowButton, this._building.CanMove());
        }
        else
        {
            NGUITools.SetActive(this.moveRowButton, false);
        }
    }

    /// <summary>
    /// Destroying is offered only in the player's own stronghold and only for buildings whose
    /// category is DEFENSIVE or NONE, minus the mermaid and the special shop. The tutorial manager
    /// has the final say through CanDestroyBuilding, and it is called without a null check whenever
    /// the earlier tests pass.
    /// </summary>
    private void InitDestroyButton()
    {
        if (this.destroyButton != (UnityEngine.Object) null && this._building != (UnityEngine.Object) null)
        {
            if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
            {
                var buildingCategoryFor = BuildingManager.Instance.GetBuildingCategoryFor(this._building.buildingType);
                bool active = buildingCategoryFor == eBuildingCategory.DEFENSIVE || buildingCategoryFor == eBuildingCategory.NONE;
                if (this._building.buildingType == eBuildingType.BRAWL_MERMAID || this._building.buildingType == eBuildingType.SPECIAL_SHOP)
                {
                    active = false;
                }
                if (active)
                {
                    active = TutorialsManager.Instance.CanDestroyBuilding(this._building);
                }
                NGUITools.SetActive(this.destroyButton, active);
            }
            else
            {
                NGUITools.SetActive(this.destroyButton, false);
            }
        }
    }

    /// <summary>
    /// Shows the cost of the next level on the upgrade button. At or above the maximum level the
    /// button is hidden. During a raid mission it is greyed, and its UIButton stays enabled while
    /// StartUpgrade is disabled; that branch does not change the button's visibility.
    /// </summary>
    private void InitUpgradePrice()
    {
        if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            int buildingMaxLevel = BuildingManager.Instance.GetBuildingMaxLevel(this._building.buildingType);
            if (this._building.Level >= buildingMaxLevel)
            {
                NGUITools.SetActive(this.upgradeButton, false);
            }
            else
            {
                var component1 = this.upgradeButton.GetComponent<UIButton>();
                if (this._building.Data != null && this._building.Data.ActiveRaidMission != null)
                {
                    this.upgradeBtnBG.color = Color.gray;
                    if (component1)
                    {
                        component1.isEnabled = true;
                    }
                    var component2 = this.upgradeButton.GetComponent<StartUpgrade>();
                    component2.EnableUpgradeButton(false);
                }
                else
                {
                    NGUITools.SetActive(this.upgradeButton, true);
                    // The price is looked up for Level + 1. Each amount is whatever TryGetPrice
                    // writes for that currency.
                    var priceForLevel = BuildingManager.Instance.GetPriceForLevel(this._building.buildingType, this._building.Level + 1);
                    int valueRum;
                    int valueGold;
                    int valueSkulls;
                    priceForLevel.TryGetPrice(InGameCurrency.RUM, out valueRum);
                    priceForLevel.TryGetPrice(InGameCurrency.GOLD, out valueGold);
                    priceForLevel.TryGetPrice(InGameCurrency.SKULLS, out valueSkulls);
                    var stringBuilder = new StringBuilder();
                    // Zero or negative amounts in all three currencies mean a free upgrade, shown
                    // with a pulsing "free" label. A TweenScale is added only the first time this runs.
                    if (valueGold < 1 && valueRum < 1 && valueSkulls < 1)
                    {
                        if (this.upgradePriceLabel)
                        {
                            this.upgradePriceLabel.text = Language.Get("LEADER_SELECT_FREE", "Text");
                            TweenScale tweenScale = this.upgradePriceLabel.cachedGameObject.GetComponent<TweenScale>();
                            if (tweenScale == null)
                            {
                                tweenScale = this.upgradePriceLabel.cachedGameObject.AddComponent<TweenScale>();
                                tweenScale.from = new Vector3(1f, 1f, 1f);
                                tweenScale.to = new Vector3(1.25f, 1.25f, 1.25f);
                                tweenScale.duration = 1f;
                                tweenScale.style = UITweener.Style.PingPong;
                                tweenScale.method = UITweener.Method.BounceOut;
                                tweenScale.ResetToBeginning();
                                tweenScale.enabled = true;
                                tweenScale.PlayForward();
                            }
                        }
                        if (this.upgradeIcon)
                        {
                            NGUITools.SetActive(this.upgradeIcon.gameObject, false);
                        }
                        if (this.upgradePriceLabel_2)
                        {
                            NGUITools.SetActive(this.upgradePriceLabel_2.gameObject, false);
                        }
                        if (this.upgradeIcon_2)
                        {
                            NGUITools.SetActive(this.upgradeIcon_2.gameObject, false);
                        }
                    }
                    else if (valueSkulls > 0)
                    {
                        if (this.upgradePriceLabel)
                        {
                            // The builder is emptied before each use, so it never holds more than
                            // one formatted number.
                            stringBuilder.Length = 0;
                            stringBuilder.Append(NumberFormat.ToThousandFormat(valueSkulls));
                            this.upgradePriceLabel.text = stringBuilder.ToString();
                        }
                        if (this.upgradeIcon)
                        {
                            this.upgradeIcon.spriteName = "Skulls_128px";
                        }
                        if (this.upgradePriceLabel_2)
                        {
                            NGUITools.SetActive(this.upgradePriceLabel_2.gameObject, false);
                        }
                        if (this.upgradeIcon_2)
                        {
                            NGUITools.SetActive(this.upgradeIcon_2.gameObject, false);
                        }
                    }
                    else if (valueRum > 0)
                    {
                        if (this.upgradePriceLabel)
                        {
                            stringBuilder.Length = 0;
                            stringBuilder.Append(NumberFormat.ToThousandFormat(valueRum));
                            this.upgradePriceLabel.text = stringBuilder.ToString();
                        }
                        if (this.upgradeIcon)
                        {
                            this.upgradeIcon.spriteName = "Rum_128px";
                        }
                        if (valueGold > 0)
                        {
                            stringBuilder.Length = 0;
                            stringBuilder.Append(NumberFormat.ToThousandFormat(valueGold));
                            if (this.upgradePriceLabel_2)
                            {
                                this.upgradePriceLabel_2.text = stringBuilder.ToString();
                            }
                            if (this.upgradeIcon_2)
                            {
                                this.upgradeIcon_2.spriteName = "Gold_128px";
                            }
                        }
                        else
                        {
                            if (this.upgradePriceLabel_2)
                            {
                                NGUITools.SetActive(this.upgradePriceLabel_2.gameObject, false);
                            }
                            if (this.upgradeIcon_2)
                            {
                                NGUITools.SetActive(this.upgradeIcon_2.gameObject, false);
                            }
                        }
                    }
                    else
                    {
                        // The only case left is a gold-only price, shown in the first slot with
                        // the gold icon.
                        stringBuilder.Length = 0;
                        stringBuilder.Append(NumberFormat.ToThousandFormat(valueGold));
                        if (this.upgradePriceLabel)
                        {
                            this.upgradePriceLabel.text = stringBuilder.ToString();
                        }
                        if (this.upgradeIcon)
                        {
                            this.upgradeIcon.spriteName = "Gold_128px";
                        }
                        if (this.upgradePriceLabel_2)
                        {
                            NGUITools.SetActive(this.upgradePriceLabel_2.gameObject, false);
                        }
                        if (this.upgradeIcon_2)
                        {
                            NGUITools.SetActive(this.upgradeIcon_2.gameObject, false);
                        }
                    }
                    // The button can only be pressed while the building is not upgrading.
                    // UpdateColor(true) refreshes its tint right away so the grey or normal look
                    // matches.
                    if (component1)
                    {
                        bool isEnabled = !this._building.Upgrading;
                        component1.isEnabled = isEnabled;
                        component1.UpdateColor(true);
                    }
                }
            }
        }
        else
        {
            NGUITools.SetActive(this.upgradeButton, false);
        }
    }

    /// <summary>
    /// Chooses one progress bar and starts the coroutine that drives it. The first matching case
    /// wins, in this order: building upgrade, barracks training queue, raid mission, consumable
    /// upgrade, consumable brew, unit upgrade, then the tavern card-game countdown once no main
    /// tutorial is left. If nothing matches, or the level is not the player's own stronghold, the
    /// bar, finish button and bar icon are hidden.
    /// </summary>
    private void InitProgressBar()
    {
        if (!this.bar)
        {
            return;
        }
        // Without a label or fill sprite the bar cannot show anything, so the whole bar group is
        // hidden.
        if (!this.barLabel || !this.barFill)
        {
            NGUITools.SetActive(this.bar, false);
            NGUITools.SetActive(this.finishButton, false);
            NGUITools.SetActive(this.barIcon, false);
            return;
        }
        if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            if (this._building.Upgrading)
            {
                this.StartCoroutine(this.UpdateConstructionBar());
                NGUITools.SetActive(this.barIcon, false);
            }
            else if (BuildingManager.mainBarracks.Data.GetUnitQueueCount() > 0 && BuildingManager.IsBarracks(this._building.buildingType))
            {
                this.timeTotal = BuildingManager.mainBarracks.Data.GetTotalQueueTime();
                NGUITools.SetActive(this.barIcon, false);
                this.StartCoroutine(this.UpdateTrainingBar());
            }
            else if (this._building.Data != null && this._building.Data.ActiveRaidMission != null)
            {
                // timeTotal holds the raid's total time taken from the mission's Duration, and
                // UpdateRaidMissionBar divides the remaining time by it. The "{X}" in the
                // "UI_TIME" title is replaced with nothing.
                this.timeTotal = this._building.Data.GetRaidTimeTotal(this._building.Data.ActiveRaidMission.data.Duration);
                NGUITools.SetActive(this.barIcon, false);
                NGUITools.SetActive(this.finishButton, false);
                if (this.timeTitleLabel != (UnityEngine.Object) null)
                {
                    NGUITools.SetActive(this.timeTitleLabel.gameObject, true);
                    this.timeTitleLabel.text = Language.Get("UI_TIME", "Text").Replace("{X}", string.Empty);
                }
                this.StartCoroutine(this.UpdateRaidMissionBar());
            }
            else if (BuildingManager.IsMadAlchemist(this._building.buildingType) && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
            {
                this.StartCoroutine(this.UpdateConsumableUpgradeBar());
                NGUITools.SetActive(this.barIcon, false);
            }
            else if (BuildingManager.IsMadAlchemist(this._building.buildingType) && UnitManager.Instance.IsAnyConsumableBeingBrewed())
            {
                this.StartCoroutine(this.UpdateConsumableBrewBar());
                NGUITools.SetActive(this.barIcon, false);
            }
            else if (BuildingManager.IsBlacksmith(this._building.buildingType) && UnitManager.Instance.IsUpgrading())
            {
                this.StartCoroutine(this.UpdateUnitUpgradeBar());
                NGUITools.SetActive(this.barIcon, false);
            }
            else if (BuildingManager.IsTavern(this._building.buildingType) && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
            {
                this.StartCoroutine(this.UpdateDailyCardGameBar());
                NGUITools.SetActive(this.finishButton, false);
                NGUITools.SetActive(this.barIcon, true);
            }
            else
            {
                NGUITools.SetActive(this.bar, false);
                NGUITools.SetActive(this.finishButton, false);
                NGUITools.SetActive(this.barIcon, false);
            }
        }
        else
        {
            NGUITools.SetActive(this.bar, false);
            NGUITools.SetActive(this.finishButton, false);
            NGUITools.SetActive(this.barIcon, false);
        }
    }

    /// <summary>
    /// While the building is upgrading, each second it hides the upgrade button, shows the bar and
    /// the finish button, works out the cancel button, and updates the fill and the time label.
    /// When the upgrade ends, it shows the child named "UpgradeBtn" and hides the bar; it does not
    /// call Initialize.
    /// </summary>
    private IEnumerator UpdateConstructionBar()
    {
        while (this._building.Upgrading)
        {
            if (this.upgradeButton)
            {
                NGUITools.SetActive(this.upgradeButton, false);
            }
            NGUITools.SetActive(this.bar, true);
            NGUITools.SetActive(this.finishButton, true);
            if (this.cancelButton)
            {
                if (TutorialsManager.Instance != (UnityEngine.Object) null)
                {
                    // The cancel rule is the same as in Initialize: the level must be above 0 and,
                    // with a tutorial manager present, no main tutorial may be left and the
                    // TipBlacksmith tutorial must not be running.
                    NGUITools.SetActive(this.cancelButton, this._building.Level > 0 && !(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith));
                }
                else
                {
                    NGUITools.SetActive(this.cancelButton, (this._building.Level > 0));
                }
            }
            var timeLeft = this._building.GetConstructionTimeLeft();
            var fTimeLeft = (float) timeLeft.TotalSeconds;
            // The fill is the share of BuildingTime already spent. With BuildingTime 600 and 150 s
            // left it is 0.75, which gives a width of 172. A negative time left counts as 0, so an
            // overdue upgrade shows as full.
            this.SetBar(Mathf.Clamp(1f - Mathf.Max(fTimeLeft, 0f) / this._building.BuildingTime, 0f, 1f));
            // The ad button appears only when more than 180 s are left, the time left is below
            // AdController._maxSeconds, and AdController._showInstantFinishAd is set. It is
            // checked again every tick.
            if (fTimeLeft > 180f && fTimeLeft < AdController._maxSeconds && AdController._showInstantFinishAd)
            {
                NGUITools.SetActive(this.adButton, true);
            }
            else
            {
                NGUITools.SetActive(this.adButton, false);
            }
            this.barLabel.text = ToolKit.GetTimeAsString(timeLeft);
            yield return new WaitForSeconds(1f);
        }
        var child2 = base.transform.FindChild("UpgradeBtn");
        if (child2 && child2.gameObject)
        {
            NGUITools.SetActive(child2.gameObject, true);
        }
        NGUITools.SetActive(this.bar, false);
    }

    /// <summary>
    /// Runs while the building has an active raid mission and hides the cancel button on every
    /// tick. The fill uses the timeTotal set in InitProgressBar: with 3600 s total and 900 s left
    /// it is 0.75. When the mission ends, the bar is hidden and Initialize rebuilds the menu, for
    /// example so the upgrade button is usable again.
    /// </summary>
    private IEnumerator UpdateRaidMissionBar()
    {
        while (this._building.Data.ActiveRaidMission != null)
        {
            NGUITools.SetActive(this.bar, true);
            NGUITools.SetActive(this.cancelButton, false);
            var timeLeftTotal = this._building.Data.GetRaidTimeLeft();
            var fTimeLeft = (float) timeLeftTotal.TotalSeconds;
            var fTimeTotal = (float) this.timeTotal.TotalSeconds;
            var perCent = Mathf.Clamp01(1f - Mathf.Max(fTimeLeft, 0f) / fTimeTotal);
            this.SetBar(perCent);
            if (this.barLabel)
            {
                this.barLabel.text = ToolKit.GetTimeAsString(timeLeftTotal);
            }
            yield return new WaitForSeconds(1f);
        }
        NGUITools.SetActive(this.bar, false);

        this.Initialize();
    }

    /// <summary>
    /// Works in minutes: the time left in minutes is divided by the upgrade time to the next level
    /// for the consumable being upgraded. With 120 minutes total and 30 left, the fill is 0.75. The
    /// cancel button is set only when a TutorialsManager exists; otherwise it keeps its current
    /// state.
    /// </summary>
    private IEnumerator UpdateConsumableUpgradeBar()
    {
        while (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            NGUITools.SetActive(this.bar, true);
            NGUITools.SetActive(this.finishButton, true);
            if (this.cancelButton && TutorialsManager.Instance != (UnityEngine.Object) null)
            {
                NGUITools.SetActive(this.cancelButton, !(TutorialsManager.Instance.AnyMainTutorialsLeftToDo() || TutorialsManager.Instance.GetCurrentRunningTutorial() == TutorialsManager.Tutorial.TipBlacksmith));
            }
            var duration = UnitManager.Instance.GetConsumableUpgradeTimeLeft();
            var totalMins = UnitManager.Instance.GetUpgradeTimeInMinsToNextLevel(UnitManager.Instance.GetUpgradedConsumable());
            var remainingMins = (float) duration.TotalMinutes;
            var percent = Mathf.Clamp01(1f - Mathf.Max(remainingMins, 0f) / totalMins);
            this.SetBar(percent);
            if (this.barLabel)
            {
                this.barLabel.text = ToolKit.GetTimeAsString(duration);
            }
            yield return new WaitForSeconds(1f);
        }
        NGUITools.SetActive(this.bar, false);
        this.Initialize();
    }

    /// <summary>
    /// The upgrade is looked up once, at the start. The loop ends when that particular unit type
    /// and upgrade type is no longer upgrading, or right away if none was found, and then
    /// Initialize rebuilds the menu.
    /// </summary>
    private IEnumerator UpdateUnitUpgradeBar()
    {
        UnitUpgrade currentUpgrade = UnitManager.Instance.GetUpgradeUpgrading();
        TimeSpan timeLeft = new TimeSpan(0L);
        while (currentUpgrade != null && UnitManager.Instance.IsUpgrading(currentUpgrade.unitType, currentUpgrade.upgradeType))
        {
            NGUITools.SetActive(bar, true);
            NGUITools.SetActive(finishButton, true);
            // The cancel button is only ever shown here, never hidden, and only once no main
            // tutorial is left and the TipBlacksmith tutorial is not running.
            if (cancelButton && TutorialsManager.Instance != null && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo() && TutorialsManager.Instance.GetCurrentRunningTutorial() != TutorialsManager.Tutorial.TipBlacksmith)
            {
                NGUITools.SetActive(cancelButton, true);
            }
            // The remaining seconds are divided by currentUpgrade.upgradeTime, so that value is
            // treated as seconds here. With upgradeTime 400 and 100 s left, the fill is 0.75.
            timeLeft = NetworkManager.Instance.CompareTimeStamp(currentUpgrade.UpgradingComplete, NetworkManager.Now);
            float fTimeLeft = (float) timeLeft.TotalSeconds;
            fTimeLeft = Mathf.Max(fTimeLeft, 0f);
            float fPercent = 1f - (fTimeLeft / currentUpgrade.upgradeTime);
            fPercent = Mathf.Clamp01(fPercent);
            this.SetBar(fPercent);
            if (barLabel)
            {
                barLabel.text = ToolKit.GetTimeAsString(timeLeft);
            }
            yield return new WaitForSeconds(1f);
        }
        NGUITools.SetActive(bar, false);
        Initialize();
    }

    /// <summary>
    /// Loops until the coroutine is stopped or the menu is destroyed. When the card game is enabled
    /// and draws are available, it shows a full bar with no text, a white card and no title.
    /// Otherwise it counts down to the next rollover and greys the card. timeTitleLabel is
    /// dereferenced inside the loop without a null check, so a tavern menu needs it assigned.
    /// </summary>
    private IEnumerator UpdateDailyCardGameBar()
    {
        if (timeTitleLabel != null)
            timeTitleLabel.text = Language.Get("NEXT_DRAW", "Text");
        while (true)
        {
            if (!bar.activeSelf)
            {
                NGUITools.SetActive(bar, true);
            }
            if (GameManager.Instance.IsCardGameEnabled() && GameManager.Instance.HasDraws())
            {
                if (this.barFill)
                {
                    this.SetBar(1f);
                }
                if (this.barLabel)
                {
                    this.barLabel.text = string.Empty;
                }
                if (this.cardSprite)
                {
                    this.cardSprite.color = Color.white;
                }
                if (this.timeTitleLabel.gameObject.activeSelf)
                {
                    NGUITools.SetActive(this.timeTitleLabel.gameObject, false);
                }
            }
            else
            {
                // The end point is one day ahead of now, minus the current hours and minutes; the
                // seconds are not removed. At 14:30:20 the end is 00:00:20 the next day, so 9 h 30
                // m are left, and the fill is 1 - 34200/86400, about 0.60.
                var now = NetworkManager.Now;
                var dateTime = now.AddDays(1.0);
                var end = dateTime.AddHours(-now.Hour).AddMinutes(-now.Minute);
                var timeLeft = end.Subtract(now);
                var fTimeLeft = (float) timeLeft.TotalSeconds;
                this.SetBar(Mathf.Clamp(1f - Mathf.Max(fTimeLeft, 0f) / 86400f, 0f, 1f));
                if (this.barLabel)
                {
                    this.barLabel.text = ToolKit.GetTimeAsString(timeLeft);
                }
                if (this.cardSprite)
                {
                    this.cardSprite.color = Color.grey;
                }
                if (!this.timeTitleLabel.gameObject.activeSelf)
                {
                    NGUITools.SetActive(this.timeTitleLabel.gameObject, true);
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Click handler for the bar icon, wired in Awake. It opens the daily card game only when the
    /// game is enabled, a draw is available and no main tutorial is left, and then hides the card
    /// indicator.
    /// </summary>
    private void OpenCardGame(GameObject go)
    {
        if (GameManager.Instance.IsCardGameEnabled() && GameManager.Instance.HasDraws() && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
        {
            GameManager.Instance.ShowDailyCardGame();
            GUIManager.Instance.HideCardIndicator();
        }
    }

    /// <summary>
    /// Runs while any consumable is brewing, and the cancel button stays hidden during that time.
    /// If the total brew time is 0 or less, the fill stays at 1 and no division happens. With 300 s
    /// total and 60 s left, the fill is 0.8.
    /// </summary>
    private IEnumerator UpdateConsumableBrewBar()
    {
        while (UnitManager.Instance.IsAnyConsumableBeingBrewed())
        {
            NGUITools.SetActive(this.bar, true);
            NGUITools.SetActive(this.finishButton, true);
            if (this.cancelButton && TutorialsManager.Instance != (UnityEngine.Object) null)
            {
                NGUITools.SetActive(this.cancelButton, false);
            }
            var duration = UnitManager.Instance.GetBrewQueueTimeLeft();
            var totalSecs = UnitManager.Instance.TotalBrewInSeconds;
            var remainingSecs = (float) duration.TotalSeconds;
            var percent = 1f;
            if (totalSecs > 0f)
            {
                percent = Mathf.Clamp01(1f - Mathf.Max(remainingSecs, 0f) / totalSecs);
            }
            this.SetBar(percent);
            if (this.barLabel)
            {
                this.barLabel.text = ToolKit.GetTimeAsString(duration);
            }
            yield return new WaitForSeconds(1f);
        }
        NGUITools.SetActive(this.bar, false);
        this.Initialize();
    }

    /// <summary>
    /// Runs while the main barracks has units queued and this building is a barracks. The bar and
    /// the finish button are turned on only on the first tick. After the loop it refreshes the unit
    /// counts and the queue label one last time, hides the bar and resets firstDisplay for the next
    /// run.
    /// </summary>
    private IEnumerator UpdateTrainingBar()
    {
        this.firstDisplay = true;
        while (BuildingManager.mainBarracks.Data.GetUnitQueueCount() > 0 && BuildingManager.IsBarracks(this._building.buildingType))
        {
            if (this.firstDisplay)
            {
                NGUITools.SetActive(this.bar, true);
                NGUITools.SetActive(this.finishButton, true);
            }
            var timeLeftTotal = BuildingManager.mainBarracks.Data.GetTotalQueueTimeLeft(false);
            var fTimeLeft = (float) timeLeftTotal.TotalSeconds;
            var fTimeTotal = (float) this.timeTotal.TotalSeconds;
            // The fill uses the timeTotal set by InitProgressBar or ShowTrainingBar, and it is
            // read again on every tick, so a new total takes effect at the next tick.
            var perCent = Mathf.Clamp01(1f - Mathf.Max(fTimeLeft, 0f) / fTimeTotal);
            this.SetBar(perCent);
            var dDiff = 0.0;
            // The label is rewritten only when the shown value would change in the unit that
            // matters: hours when a day or more is left, minutes from 10 minutes up to a day,
            // seconds below that. For example, if 25 h 40 m was shown and 25 h 10 m is left, both
            // floor to 25 hours and the label stays; at 24 h 59 m the difference is 1 and the
            // label updates.
            if (timeLeftTotal.TotalDays >= 1.0)
            {
                dDiff = Math.Floor(this.TBUpdateCheck.TotalHours) - Math.Floor(timeLeftTotal.TotalHours);
            }
            else if (timeLeftTotal.TotalMinutes >= 10.0)
            {
                dDiff = Math.Floor(this.TBUpdateCheck.TotalMinutes) - Math.Floor(timeLeftTotal.TotalMinutes);
            }
            else
            {
                dDiff = Math.Floor(this.TBUpdateCheck.TotalSeconds) - Math.Floor(timeLeftTotal.TotalSeconds);
            }
            if (this.firstDisplay || Math.Abs(dDiff) >= 1.0)
            {
                if (this.barLabel)
                {
                    this.barLabel.text = ToolKit.GetTimeAsString(timeLeftTotal);
                }
                // TBUpdateCheck stores the time that was last shown, and the next tick compares
                // against it.
                this.TBUpdateCheck = timeLeftTotal;
            }
            this.SetUnitCount(this.unitButton1);
            this.SetUnitCount(this.unitButton2);
            this.SetUnitCount(this.unitButton3);
            this.RefreshQueueLabel();
            this.firstDisplay = false;
            yield return new WaitForSeconds(1f);
        }
        this.SetUnitCount(this.unitButton1);
        this.SetUnitCount(this.unitButton2);
        this.SetUnitCount(this.unitButton3);
        this.RefreshQueueLabel();
        NGUITools.SetActive(this.bar, false);
        this.firstDisplay = true;
    }

    /// <summary>
    /// Sets closed first so that a later OnDestroy does not restore the building's bars again. The
    /// in-game panel is hidden only while the radial menu is the current panel. Clearing
    /// activeBuilding leaves BuildingManager with no selected building.
    /// </summary>
    public void Close()
    {
        this.closed = true;
        if (this._building)
        {
            this._building.SetConstructionBarVisible(true);
            this._building.SetTrainingBarVisible(true);
            this._building.SetRaidMissionBarVisible(true);
            this._building.CloseRadialMenu();
        }
        this.SetRemoveInfoVisible(false);
        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.RADIAL_MENU)
        {
            GUIManager.Instance.HideCurrentInGamePanel();
        }
        BuildingManager.Instance.activeBuilding = null;
    }

    /// <summary>
    /// Shows up to three hire buttons for the building's hirable unit types. When there are three
    /// or more types, only the first three appear. A type is available when the building can hire
    /// and its level meets that type's minimum level. When there are one or two types, a type is
    /// available when it is in the list for the building's current level, and CanHireUnits is not
    /// consulted. For example, [A, B, C, D] shows A, B and C.
    /// </summary>
    private void InitUnitButtons()
    {
        if (GameManager.Instance != (UnityEngine.Object) null && GameManager.Instance.CurrentLevel != null && GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD)
        {
            var list = BuildingManager.Instance.GetHirableUnitsForBuilding(this._building.buildingType).ToList();
            var list2 = BuildingManager.Instance.GetHirableUnitsForBuilding(this._building.buildingType, this._building.Level).ToList();
            var active = this._building.CanHireUnits();
            if (list.Count >= 3)
            {
                NGUITools.SetActive(this.unitButton1, true);
                this.SetUnit(list[0], this.unitButton1, active && this._building.Level >= BuildingManager.Instance.GetMinimumLevelFor(this._building.buildingType, list[0]));
                NGUITools.SetActive(this.unitButton2, true);
                this.SetUnit(list[1], this.unitButton2, active && this._building.Level >= BuildingManager.Instance.GetMinimumLevelFor(this._building.buildingType, list[1]));
                NGUITools.SetActive(this.unitButton3, true);
                this.SetUnit(list[2], this.unitButton3, active && this._building.Level >= BuildingManager.Instance.GetMinimumLevelFor(this._building.buildingType, list[2]));
                this.SetUnitCount(this.unitButton1);
                this.SetUnitCount(this.unitButton2);
                this.SetUnitCount(this.unitButton3);
                return;
            }
            if (list.Count == 2)
            {
                NGUITools.SetActive(this.unitButton1, true);
                this.SetUnit(list[0], this.unitButton1, list2.Contains(list[0]));
                NGUITools.SetActive(this.unitButton2, true);
                this.SetUnit(list[1], this.unitButton2, list2.Contains(list[1]));
                NGUITools.SetActive(this.unitButton3, false);
                this.SetUnitCount(this.unitButton1);
                this.SetUnitCount(this.unitButton2);
                return;
            }
            if (list.Count == 1)
            {
                NGUITools.SetActive(this.unitButton1, true);
                this.SetUnit(list[0], this.unitButton1, list2.Contains(list[0]));
                NGUITools.SetActive(this.unitButton2, false);
                NGUITools.SetActive(this.unitButton3, false);
                this.SetUnitCount(this.unitButton1);
                return;
            }
            NGUITools.SetActive(this.unitButton1, false);
            NGUITools.SetActive(this.unitButton2, false);
            NGUITools.SetActive(this.unitButton3, false);
            return;
        }
        else
        {
            NGUITools.SetActive(this.unitButton1, false);
            NGUITools.SetActive(this.unitButton2, false);
            NGUITools.SetActive(this.unitButton3, false);
        }
    }

    /// <summary>
    /// Unavailable units get a grey portrait and no price or currency icon. The UIButton is always
    /// enabled, so taps still reach TrainUnit.
    /// </summary>
    private void SetUnit(UnitTypes type, GameObject buttonObject, bool available)
    {
        var component = buttonObject.GetComponent<TrainUnit>();
        if (component)
        {
            component.type = type;
            if (component.unitImage)
            {
                component.unitImage.spriteName = UnitManager.Instance.GetRadialUnitSprite(type);
                component.unitImage.color = !available ? Color.gray : Color.white;
            }
            if (component.priceLabel)
            {
                NGUITools.SetActive(component.priceLabel.gameObject, available);
            }
            if (component.currencyIcon)
            {
                NGUITools.SetActive(component.currencyIcon.gameObject, available);
            }
        }
        var component2 = buttonObject.GetComponent<UIButton>();
        if (component2)
        {
            component2.isEnabled = true;
        }
    }

    public void SetUnitCount(GameObject button)
    {
        if (!this._building.CanHireUnits())
        {
            return;
        }
        if (!BuildingManager.mainBarracks || (!BuildingManager.mainBarracks.HasData))
        {
            return;
        }
    }

    /// <summary>
    /// Starts the training bar from outside the menu once the building can hire, the main barracks
    /// has data and this building is a barracks. timeTotal is refreshed even when the bar is
    /// already showing; in that case no second coroutine starts and the running one picks up the
    /// new total on its next tick.
    /// </summary>
    internal void ShowTrainingBar()
    {
        if (!this._building)
        {
            return;
        }
        if (!this._building.CanHireUnits())
        {
            return;
        }
        if (!BuildingManager.mainBarracks || (!BuildingManager.mainBarracks.HasData) || !BuildingManager.IsBarracks(this._building.buildingType))
        {
            return;
        }
        this.timeTotal = BuildingManager.mainBarracks.Data.GetTotalQueueTime();
        if (!this.bar || this.bar.activeSelf)
        {
            return;
        }
        this.StartCoroutine(this.UpdateTrainingBar());
    }

    internal void SetRemoveInfoVisible(bool visible)
    {
        if (BuildingManager.Instance == (UnityEngine.Object) null)
        {
            return;
        }
    }

    /// <summary>
    /// With p true, hides the unit buttons and fills the upgrade preview; with p false, shows the
    /// unit buttons again and only hides the preview. Every row is hidden first. Then the stat rows
    /// are filled in a fixed order, followed by one unlock row, and index counts the rows actually
    /// used. If hit points rise by 50 and damage by 5, rows 0 and 1 are filled and index ends at 2.
    /// </summary>
    internal void SetUpgradeInfoVisible(bool p)
    {
        if (this.unitButton1)
        {
            NGUITools.SetActive(this.unitButton1, !p);
        }
        if (this.unitButton2)
        {
            NGUITools.SetActive(this.unitButton2, !p);
        }
        if (this.unitButton3)
        {
            NGUITools.SetActive(this.unitButton3, !p);
        }
        foreach (var current in this.upgradeInfos)
        {
            if (current)
            {
                NGUITools.SetActive(current.CachedGameObject, false);
            }
        }
        NGUITools.SetActive(this.upgrades, p);
        if (!p)
        {
            return;
        }
        var buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(this._building.buildingType, this._building.Level);
        int index = 0;
        index = this.SetInfo(index, "heart_icon", 104, 93, UpgradeValueType.Hitpoints);
        if (this._building.HasGoldProduction())
        {
            index = this.SetInfo(index, "coin_icon", 96, 92, UpgradeValueType.GoldProduction);
        }
        if (this._building.HasRumProduction())
        {
            index = this.SetInfo(index, "rum_icon", 94, 112, UpgradeValueType.RumProduction);
        }
        if (this._building.HasGoldStorageSpace())
        {
            index = this.SetInfo(index, "economy_icon", 120, 132, UpgradeValueType.GoldStorageSpace);
        }
        if (this._building.HasRumStorageSpace())
        {
            index = this.SetInfo(index, "radial_rum_storage", 46, 61, UpgradeValueType.RumStorageSpace);
        }
        if (this._building.HasInternalGoldStorageSpace())
        {
            index = this.SetInfo(index, "economy_icon", 120, 132, UpgradeValueType.InternalGoldStorageSpace);
        }
        if (this._building.HasInternalRumStorageSpace())
        {
            index = this.SetInfo(index, "radial_rum_storage", 46, 61, UpgradeValueType.InternalRumStorageSpace);
        }
        // Damage and range are checked on the building's live Data, so _building.Data must not be
        // null here. Population cap and defense points are checked on the level data for the
        // current level.
        if (this._building.Data.GetDamage(UnitTypes.NONE) > 0)
        {
            index = this.SetInfo(index, "damage_icon", 104, 93, UpgradeValueType.Damage);
        }
        if (this._building.Data.Range > 0f)
        {
            index = this.SetInfo(index, "range_icon", 104, 93, UpgradeValueType.Range);
        }
        if (buildingLevelDataFor != null && buildingLevelDataFor.populationcap > 0)
        {
            index = this.SetInfo(index, "tavern_popcap_icon", 100, 100, UpgradeValueType.PopulationCap);
        }
        if (buildingLevelDataFor != null && buildingLevelDataFor.MaximumDefensePoints > 0)
        {
            index = this.SetInfo(index, "defense_points_icon", 104, 110, UpgradeValueType.DefensivePoints);
        }
        index = this.SetPossibleUnlocks(index);
        if (index > 0)
        {
            // The background's bottom edge is anchored to the last row that was used. Inside the
            // inner block both the icon and the label exist, so the target is always the currency
            // icon and the offset is half its height, rounded toward zero: a height of 93 gives
            // -46.
            var upgradeInfoObject = this.upgradeInfos[index - 1];
            if (this.upgradeBG && upgradeInfoObject)
            {
                var transform = (!(upgradeInfoObject.CurrencyIcon != (UnityEngine.Object) null)) ? ((!(upgradeInfoObject.PriceLabel != (UnityEngine.Object) null)) ? null : upgradeInfoObject.PriceLabel.transform) : upgradeInfoObject.CurrencyIcon.transform;
                if (upgradeInfoObject.CurrencyIcon && upgradeInfoObject.PriceLabel)
                {
                    int height = (!(upgradeInfoObject.CurrencyIcon != (UnityEngine.Object) null)) ? ((!(upgradeInfoObject.PriceLabel != (UnityEngine.Object) null)) ? 0 : upgradeInfoObject.PriceLabel.height) : upgradeInfoObject.CurrencyIcon.height;
                    this.upgradeBG.bottomAnchor.target = transform;
                    this.upgradeBG.bottomAnchor.relative = 0f;
                    this.upgradeBG.bottomAnchor.absolute = -height / 2;
                    this.upgradeBG.ResetAnchors();
                    this.upgradeBG.UpdateAnchors();
                }
            }
            if (this.upgradeLabel)
            {
                // The "{X}" placeholder in the "NEXT_LEVEL_X" template is replaced with Level + 1,
                // for example 5 at level 4.
                this.upgradeLabel.text = Language.Get("NEXT_LEVEL_X", "Buildings").Replace("{X}", (this._building.Level + 1).ToString());
            }
        }
    }

    /// <summary>
    /// Uses the slot at index for what the next level unlocks. The slot is hidden first and shown
    /// only if something unlocks, and index goes up by one only then. If index is outside the list
    /// or the slot is null, nothing changes. Carpenters always get the row, and blacksmiths get it
    /// only when the next level is 2 or 3.
    /// </summary>
    private int SetPossibleUnlocks(int index)
    {
        if (this._building == (UnityEngine.Object) null)
        {
            return index;
        }
        if (index < 0 || index >= this.upgradeInfos.Count)
        {
            return index;
        }
        var upgradeInfoObject = this.upgradeInfos[index];
        if (!upgradeInfoObject)
        {
            return index;
        }
        NGUITools.SetActive(upgradeInfoObject.CachedGameObject, false);
        var level = this._building.Level + 1;
        if (BuildingManager.IsMansion(this._building.buildingType))
        {
            // Mansions show how many unlocks the next level brings, for example "{X}" replaced
            // with 3.
            int count = BuildingManager.Instance.GetMansionUnlocks(level).Count;
            if (count > 0)
            {
                index++;
                NGUITools.SetActive(upgradeInfoObject.CachedGameObject, true);
                if (upgradeInfoObject.PriceLabel)
                {
                    upgradeInfoObject.PriceLabel.text = Language.Get("MANSION_UPGRADE_01", "Buildings").Replace("{X}", count.ToString());
                    upgradeInfoObject.PriceLabel.color = new Color(0.95294118f, 0.99607843f, 0.29019608f);
                    upgradeInfoObject.PriceLabel.fontSize = 64;
                }
                if (upgradeInfoObject.CurrencyIcon)
                {
                    NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (BuildingManager.IsBarracks(this._building.buildingType) || BuildingManager.IsShootingRange(this._building.buildingType) || BuildingManager.IsOutpost(this._building.buildingType))
        {
            // Collects the hirable unit types whose minimum level equals the next level. Only the
            // first one's portrait goes into the icon slot, which is resized to fit the sprite.
            var list = BuildingManager.Instance.GetHirableUnitsForBuilding(this._building.buildingType).ToList();
            var list2 = new List<UnitTypes>();
            foreach (var item in list)
            {
                if (BuildingManager.Instance.GetMinimumLevelFor(this._building.buildingType, item) == level)
                {
                    list2.Add(item);
                }
            }
            if (list2.Count > 0)
            {
                index++;
                NGUITools.SetActive(upgradeInfoObject.CachedGameObject, true);
                if (upgradeInfoObject.PriceLabel)
                {
                    upgradeInfoObject.PriceLabel.text = Language.Get("BARRACKS_UPGRADE_01", "Buildings");
                    upgradeInfoObject.PriceLabel.color = new Color(0.95294118f, 0.99607843f, 0.29019608f);
                    upgradeInfoObject.PriceLabel.fontSize = 64;
                }
                if (upgradeInfoObject.CurrencyIcon)
                {
                    NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, true);
                    upgradeInfoObject.CurrencyIcon.spriteName = UnitManager.Instance.GetRadialUnitSprite(list2[0]);
                    upgradeInfoObject.CurrencyIcon.MakePixelPerfect();
                }
            }
        }
        else if (BuildingManager.IsMadAlchemist(this._building.buildingType))
        {
            var list3 = UnitManager.Instance.GetUnlockedPowerups(level);
            if (list3.Count > 0)
            {
                index++;
                NGUITools.SetActive(upgradeInfoObject.CachedGameObject, true);
                if (upgradeInfoObject.PriceLabel)
                {
                    upgradeInfoObject.PriceLabel.text = Language.Get("MAD_ALCHEMIST_UPGRADE_01", "Buildings");
                    upgradeInfoObject.PriceLabel.color = new Color(0.95294118f, 0.99607843f, 0.29019608f);
                    upgradeInfoObject.PriceLabel.fontSize = 64;
                }
                if (upgradeInfoObject.CurrencyIcon)
                {
                    NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (BuildingManager.IsBlacksmith(this._building.buildingType))
        {
            if (level == 2 || level == 3)
            {
                index++;
                NGUITools.SetActive(upgradeInfoObject.CachedGameObject, true);
                if (upgradeInfoObject.PriceLabel)
                {
                    upgradeInfoObject.PriceLabel.text = Language.Get("BLACKSMITH_UPGRADE_01", "Buildings");
                    upgradeInfoObject.PriceLabel.color = new Color(0.95294118f, 0.99607843f, 0.29019608f);
                    upgradeInfoObject.PriceLabel.fontSize = 64;
                }
                if (upgradeInfoObject.CurrencyIcon)
                {
                    NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (BuildingManager.IsRaidCamp(this._building.buildingType))
        {
            // Counts the raid camp missions whose LevelRequirement equals the next level; the row
            // appears if there is at least one.
            var num2 = MissionManager.Instance.RaidCampMissions.Where(i => i.LevelRequirement == level).Count();
            if (num2 > 0)
            {
                index++;
                NGUITools.SetActive(upgradeInfoObject.CachedGameObject, true);
                if (upgradeInfoObject.PriceLabel)
                {
                    upgradeInfoObject.PriceLabel.text = Language.Get("RAID_CAMP_UPGRADE_01", "Buildings");
                    upgradeInfoObject.PriceLabel.color = new Color(0.95294118f, 0.99607843f, 0.29019608f);
                    upgradeInfoObject.PriceLabel.fontSize = 64;
                }
                if (upgradeInfoObject.CurrencyIcon)
                {
                    NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, false);
                }
            }
        }
        else if (BuildingManager.IsCarpenter(this._building.buildingType))
        {
            index++;
            NGUITools.SetActive(upgradeInfoObject.CachedGameObject, true);
            if (upgradeInfoObject.PriceLabel)
            {
                upgradeInfoObject.PriceLabel.text = Language.Get("CARPENTER_UPGRADE_01", "Buildings");
                upgradeInfoObject.PriceLabel.color = new Color(0.95294118f, 0.99607843f, 0.29019608f);
                upgradeInfoObject.PriceLabel.fontSize = 48;
            }
            if (upgradeInfoObject.CurrencyIcon)
            {
                NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, false);
            }
        }
        return index;
    }

    /// <summary>
    /// Fills the row at index with the stat's gain at the next level and returns the next free
    /// index. A gain of 0 or less hides the row, and index stays where it was, so the next stat
    /// reuses the same slot. An index outside the list is returned unchanged, so stats beyond the
    /// row count are dropped.
    /// </summary>
    private int SetInfo(int index, string iconName, int width, int height, UpgradeValueType type)
    {
        if (index < 0 || index >= this.upgradeInfos.Count)
        {
            return index;
        }
        var upgradeInfoObject = this.upgradeInfos[index];
        if (!upgradeInfoObject)
        {
            return index;
        }
        var upgradeValue = RadialMenu.GetUpgradeValue(this._building, type);
        if (upgradeValue > 0)
        {
            index++;
        }
        NGUITools.SetActive(upgradeInfoObject.CachedGameObject, upgradeValue > 0);
        if (upgradeInfoObject.PriceLabel)
        {
            // Production gains use the "PER_HOUR" template, for example "+" followed by that
            // template with "{X}" replaced by 20. Every other gain is shown as "+50".
            if (type == UpgradeValueType.RumProduction || type == UpgradeValueType.GoldProduction)
            {
                upgradeInfoObject.PriceLabel.text = "+" + Language.Get("PER_HOUR", "Buildings").Replace("{X}", upgradeValue.ToString());
            }
            else
            {
                upgradeInfoObject.PriceLabel.text = "+" + upgradeValue;
            }
            upgradeInfoObject.PriceLabel.fontSize = 57;
            upgradeInfoObject.PriceLabel.color = new Color(0.50980395f, 0.9843137f, 0.12156863f);
        }
        if (upgradeInfoObject.CurrencyIcon)
        {
            upgradeInfoObject.CurrencyIcon.width = width;
            upgradeInfoObject.CurrencyIcon.height = height;
            upgradeInfoObject.CurrencyIcon.spriteName = iconName;
            NGUITools.SetActive(upgradeInfoObject.CurrencyIcon.gameObject, true);
        }
        return index;
    }

    /// <summary>
    /// Returns the next level's value minus the current level's value for the given stat. It
    /// returns 0 when the building is null or when the level data for either level is missing. The
    /// gain can be negative when the next level has less.
    /// </summary>
    public static int GetUpgradeValue(Building _building, UpgradeValueType type)
    {
        if (_building == (UnityEngine.Object) null)
        {
            return 0;
        }
        var buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(_building.buildingType, _building.Level);
        var buildingLevelDataFor2 = BuildingManager.Instance.GetBuildingLevelDataFor(_building.buildingType, _building.Level + 1);
        if (buildingLevelDataFor == null || buildingLevelDataFor2 == null)
        {
            return 0;
        }
        var upgradeValueType = type;
        switch (upgradeValueType)
        {
            case UpgradeValueType.Hitpoints:
                return buildingLevelDataFor2.hitpoints - buildingLevelDataFor.hitpoints;
            case UpgradeValueType.GoldProduction:
            case UpgradeValueType.RumProduction:
                // The difference is cast to int, so the fraction is dropped: 12.7 - 10.2 = 2.5
                // becomes 2. Gold and rum production share the same field.
                return (int) (buildingLevelDataFor2.resourceProductionspeed - buildingLevelDataFor.resourceProductionspeed);
            case UpgradeValueType.GoldStorageSpace:
                return buildingLevelDataFor2.storage1 - buildingLevelDataFor.storage1;
            case UpgradeValueType.RumStorageSpace:
                return buildingLevelDataFor2.storage2 - buildingLevelDataFor.storage2;
            // Both internal storage types read itemStorageAmount.
            case UpgradeValueType.InternalGoldStorageSpace:
                return buildingLevelDataFor2.itemStorageAmount - buildingLevelDataFor.itemStorageAmount;
            case UpgradeValueType.InternalRumStorageSpace:
                return buildingLevelDataFor2.itemStorageAmount - buildingLevelDataFor.itemStorageAmount;
            case UpgradeValueType.Damage:
                return buildingLevelDataFor2.damage - buildingLevelDataFor.damage;
            case UpgradeValueType.Range:
                return (int) (buildingLevelDataFor2.range - buildingLevelDataFor.range);
            case UpgradeValueType.PopulationCap:
                return buildingLevelDataFor2.populationcap - buildingLevelDataFor.populationcap;
            case UpgradeValueType.DefensivePoints:
                return buildingLevelDataFor2.MaximumDefensePoints - buildingLevelDataFor.MaximumDefensePoints;
            case UpgradeValueType.ShieldAmount:
                return buildingLevelDataFor2.shieldHitpoints - buildingLevelDataFor.shieldHitpoints;
            case UpgradeValueType.QueueSize:
                return buildingLevelDataFor2.queuesize - buildingLevelDataFor.queuesize;
            // Carpenters always count as a gain of 1. Experience, and any value not listed, gives
            // 0.
            case UpgradeValueType.Carpenters:
                return 1;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Returns the current level's value for the stat, or 0 when the building or its level data is
    /// missing. It uses the same field mapping as GetUpgradeValue, except that Carpenters returns
    /// the level number.
    /// </summary>
    public static int GetCurrentValue(Building _building, UpgradeValueType type)
    {
        if (_building == (UnityEngine.Object) null)
        {
            return 0;
        }
        BuildingLevel buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(_building.buildingType, _building.Level);
        if (buildingLevelDataFor == null)
        {
            return 0;
        }
        var upgradeValueType = type;
        switch (upgradeValueType)
        {
            case UpgradeValueType.Hitpoints:
                return buildingLevelDataFor.hitpoints;
            case UpgradeValueType.GoldProduction:
            case UpgradeValueType.RumProduction:
                return (int) buildingLevelDataFor.resourceProductionspeed;
            case UpgradeValueType.GoldStorageSpace:
                return buildingLevelDataFor.storage1;
            case UpgradeValueType.RumStorageSpace:
                return buildingLevelDataFor.storage2;
            case UpgradeValueType.InternalGoldStorageSpace:
                return buildingLevelDataFor.itemStorageAmount;
            case UpgradeValueType.InternalRumStorageSpace:
                return buildingLevelDataFor.itemStorageAmount;
            case UpgradeValueType.Damage:
                return buildingLevelDataFor.damage;
            case UpgradeValueType.Range:
                return (int) buildingLevelDataFor.range;
            case UpgradeValueType.PopulationCap:
                return buildingLevelDataFor.populationcap;
            case UpgradeValueType.DefensivePoints:
                return buildingLevelDataFor.MaximumDefensePoints;
            case UpgradeValueType.ShieldAmount:
                return buildingLevelDataFor.shieldHitpoints;
            case UpgradeValueType.QueueSize:
                return buildingLevelDataFor.queuesize;
            case UpgradeValueType.Carpenters:
                return buildingLevelDataFor.level;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Shows or hides the time row and bar, and always hides the cancel button. When it is shown,
    /// the label holds the next level's build time, with buildingtime cast to whole seconds: 3600.9
    /// becomes 3600 s. The bar fill is not changed.
    /// </summary>
    internal void ShowUpgradeTime(bool visible)
    {
        if (this.cancelButton)
        {
            NGUITools.SetActive(this.cancelButton, false);
        }
        if (this.timeTitleLabel != (UnityEngine.Object) null)
        {
            NGUITools.SetActive(this.timeTitleLabel.gameObject, visible);
            this.timeTitleLabel.text = Language.Get("UI_TIME", "Text");
        }
        if (this.bar)
        {
            NGUITools.SetActive(this.bar, visible);
        }
        if (!visible)
        {
            return;
        }
        if (this.barLabel)
        {
            BuildingLevel buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(this._building.buildingType, this._building.Level + 1);
            if (buildingLevelDataFor != null)
            {
                var t = new TimeSpan(0, 0, (int) buildingLevelDataFor.buildingtime);
                this.barLabel.text = ToolKit.GetTimeAsString(t);
            }
        }
    }

    /// <summary>
    /// Asks the player to confirm a cancel that fits what is in progress: a consumable upgrade at
    /// an alchemist, a unit upgrade at a blacksmith, or otherwise the building's own refund dialog
    /// from BuildingManager. Confirming calls OnCancel.
    /// </summary>
    private void OnCancelClicked(GameObject go)
    {
        if (this._building == (UnityEngine.Object) null)
        {
            return;
        }
        if (BuildingManager.IsMadAlchemist(this._building.buildingType) && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            var consumableStatsForNextLevel = UnitManager.Instance.GetConsumableStatsForNextLevel(UnitManager.Instance.GetUpgradedConsumable());
            if (consumableStatsForNextLevel != null)
            {
                // Half the upgrade cost is refunded, rounded down: 999 gives 499. If that exceeds
                // the free rum storage (for example 10000 max with 9800 held leaves 200), a
                // storage warning is added. When no stats exist for the next level, no dialog is
                // shown.
                var num = Mathf.FloorToInt(consumableStatsForNextLevel.upgradeCost * 0.5f);
                var num2 = GameManager.Instance.GetRumAmountMax() - GameManager.Instance.GetRumAmount();
                var text = Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", num.ToString());
                if (num > num2)
                {
                    text = text + "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
                }
                GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"), text, Language.Get("UI_CONFIRM", "Text"), OnCancel, null, OkDialog.DialogType.TWO_BUTTON);
            }
            return;
        }
        if (BuildingManager.IsBlacksmith(this._building.buildingType) && UnitManager.Instance.IsUpgrading())
        {
            var playerUpgrades = UnitManager.Instance.PlayerUpgrades;
            var upgradeUpgrading = UnitManager.Instance.GetUpgradeUpgrading();
            if (upgradeUpgrading == null)
            {
                return;
            }
            // The upgrade's current level comes from PlayerUpgrades and is 0 when the unit or
            // upgrade has no entry. The cost looked up is for that level + 1.
            var unitType = upgradeUpgrading.unitType;
            var upgradeType = upgradeUpgrading.upgradeType;
            int num3 = 0;
            if (playerUpgrades.ContainsKey(unitType) && playerUpgrades[unitType].ContainsKey(upgradeType))
            {
                num3 = playerUpgrades[unitType][upgradeType];
            }
            var upgradeStat = UnitManager.Instance.GetUpgradeStat(unitType, upgradeType, num3 + 1);
            if (upgradeStat != null)
            {
                var num4 = 0;
                var num5 = 0;
                upgradeStat.price.TryGetPrice(InGameCurrency.RUM, out num4);
                upgradeStat.price.TryGetPrice(InGameCurrency.GOLD, out num5);
                // Rum and gold are each halved and rounded down, and a line is added only for an
                // amount above 0. The warning appears if either refund exceeds the free storage
                // for its currency.
                num4 = Mathf.FloorToInt(num4 * 0.5f);
                num5 = Mathf.FloorToInt(num5 * 0.5f);
                var num6 = GameManager.Instance.GetRumAmountMax() - GameManager.Instance.GetRumAmount();
                var num7 = GameManager.Instance.GetGoldAmountMax() - GameManager.Instance.GetGoldAmount();
                var text2 = string.Empty;
                if (num4 > 0)
                {
                    text2 += Language.Get("UI_CONFIRM_CANCEL_MESSAGE_RUM", "Text").Replace("{X}", num4.ToString());
                }
                if (num5 > 0)
                {
                    if (text2.Length > 0)
                    {
                        text2 += "\n";
                    }
                    text2 += Language.Get("UI_CONFIRM_CANCEL_MESSAGE", "Text").Replace("{X}", num5.ToString());
                }
                if (num4 > num6 || num5 > num7)
                {
                    text2 = text2 + "\n\n" + Language.Get("UI_NOT_ENOUGH_STORAGE", "Text");
                }
                GUIManager.Instance.ShowOkDialog(Language.Get("UI_CONFIRM_CANCEL_TITLE", "Text"), text2, Language.Get("UI_CONFIRM", "Text"), OnCancel, null, OkDialog.DialogType.TWO_BUTTON);
            }
            return;
        }
        BuildingManager.Instance.ShowRefundDialog(this._building, OnCancel);
    }

    /// <summary>
    /// Checks the in-progress conditions again when the player confirms, so it cancels whatever is
    /// running at that moment. For a building upgrade it cancels and refreshes the price, and the
    /// construction coroutine ends on its next tick because Upgrading is then false.
    /// </summary>
    private void OnCancel(OkDialog dialog)
    {
        if (this._building == (UnityEngine.Object) null)
        {
            return;
        }
        if (BuildingManager.IsMadAlchemist(this._building.buildingType) && UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            UnitManager.Instance.CancelConsumableUpgrades();
            return;
        }
        if (BuildingManager.IsBlacksmith(this._building.buildingType) && UnitManager.Instance.IsUpgrading())
        {
            UnitManager.Instance.CancelUnitUpgrade();
            return;
        }
        if (!this._building.Upgrading)
        {
            return;
        }
        this._building.CancelUpgrade();
        this.InitUpgradePrice();
    }

    /// <summary>
    /// Only hides the extra info object, and only when both a building and the object are set.
    /// </summary>
    private void InitExtraInfoText()
    {
        if (this._building == (UnityEngine.Object) null)
        {
            return;
        }
        if (this.extraInfo == (UnityEngine.Object) null)
        {
            return;
        }
        NGUITools.SetActive(this.extraInfo, false);
    }

    /// <summary>
    /// Shows the main barracks queue against the population cap, such as "12/40". This happens only
    /// for barracks when the main barracks has data.
    /// </summary>
    public void RefreshQueueLabel()
    {
        if (!BuildingManager.mainBarracks || (!BuildingManager.mainBarracks.HasData) || !BuildingManager.IsBarracks(this._building.buildingType))
        {
            return;
        }
        var populationCap = BuildingManager.Instance.GetPopulationCap();
        if (this.ExtraLabel)
        {
            this.ExtraLabel.text = BuildingManager.mainBarracks.Data.GetUnitQueueCount() + "/" + populationCap;
        }
    }

    /// <summary>
    /// Plays the unit buttons' scale tweens through TweenUnits on this menu's coroutine runner.
    /// </summary>
    public void FocusUnits()
    {
        this.StartCoroutine(this.TweenUnits());
    }

    /// <summary>
    /// Waits 0.4 s, then plays each unit button's TweenScale forward in turn. It waits 0.2 s after
    /// a button only when that button had a tween, and it does not wait after the third.
    /// </summary>
    public IEnumerator TweenUnits()
    {
        yield return new WaitForSeconds(0.4f);
        TweenScale tween = null;
        if (unitButton1)
        {
            tween = unitButton1.GetComponent<TweenScale>();
            if (tween)
            {
                tween.enabled = true;
                tween.PlayForward();
                yield return new WaitForSeconds(0.2f);
            }
        }
        tween = null;
        if (unitButton2)
        {
            tween = unitButton2.GetComponent<TweenScale>();
            if (tween)
            {
                tween.enabled = true;
                tween.PlayForward();
                yield return new WaitForSeconds(0.2f);
            }
        }
        tween = null;
        if (this.unitButton3)
        {
            tween = this.unitButton3.GetComponent<TweenScale>();
            if (tween)
            {
                tween.enabled = true;
                tween.PlayForward();
            }
        }
    }

    /// <summary>
    /// Registered in Awake as the close callback of the TweenGUIAnimation. Every field it touches
    /// is used without a null check, so all of them must be assigned.
    /// </summary>
    private void OnCloseEvent(GameObject button)
    {
        this.moveButton.SetActive(false);
        this.upgradeButton.SetActive(false);
        this.infoButton.SetActive(false);
        this.info2Button.SetActive(false);
        this.destroyButton.SetActive(false);
        this.nameLabel.gameObject.SetActive(false);
        this.levelLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inspector references; the Init methods show or hide these buttons according to the building
    /// and the level type.
    /// </summary>
    [HeaderAttribute("Buttons")]
    public GameObject infoButton;

    public GameObject info2Button;

    public GameObject moveButton;

    public GameObject moveRowButton;

    public GameObject destroyButton;

    public GameObject brawlButton;

    public GameObject specialShopButton;

    public GameObject veteranHallButton;

    public GameObject NotifIcon;

    /// <summary>
    /// The three hire buttons used by InitUnitButtons, SetUnitCount, SetUpgradeInfoVisible and
    /// TweenUnits.
    /// </summary>
    [HeaderAttribute("Unit Buttons")]
    public GameObject unitButton1;

    public GameObject unitButton2;

    public GameObject unitButton3;

    /// <summary>
    /// The shared progress bar that each bar coroutine takes over. barFill is resized by SetBar and
    /// barLabel shows the time left.
    /// </summary>
    [HeaderAttribute("Bar")]
    public GameObject bar;

    public GameObject barIcon;

    public UILabel barLabel;

    public UISprite barFill;

    /// <summary>
    /// Name and level labels are filled in Initialize; timeTitleLabel is also used by the raid,
    /// card-game and upgrade-time views.
    /// </summary>
    [HeaderAttribute("Labels")]
    public UILabel nameLabel;

    public UILabel levelLabel;

    public UILabel timeTitleLabel;

    public GameObject adButton;

    public GameObject finishButton;

    /// <summary>
    /// Upgrade button, price slots and preview rows, set by InitUpgradePrice and
    /// SetUpgradeInfoVisible.
    /// </summary>
    [HeaderAttribute("Upgrade")]
    public GameObject upgradeButton;

    public UILabel upgradePriceLabel;

    public UISprite upgradeIcon;

    public UILabel upgradePriceLabel_2;

    public UISprite upgradeIcon_2;

    public UISprite upgradeBtnBG;

    public GameObject upgrades;

    public UISprite upgradeBG;

    public UILabel upgradeLabel;

    /// <summary>
    /// Preview rows filled in order by SetInfo and SetPossibleUnlocks. The list's count limits how
    /// many stats can appear.
    /// </summary>
    public List<UpgradeInfoObject> upgradeInfos;

    [HeaderAttribute("Extra")]
    public GameObject extraInfo;

    public UILabel ExtraLabel;

    public UISprite ExtraIcon;

    private Building _building;

    /// <summary>
    /// Denominator of the training and raid bar fills, set by InitProgressBar and ShowTrainingBar.
    /// </summary>
    private TimeSpan timeTotal;

    /// <summary>
    /// Tavern unit portrait slots, seven by default. TUnitAmountLbl below is read with the same
    /// index.
    /// </summary>
    public UISprite[] TUnit = new UISprite[7];

    public UILabel[] TUnitAmountLbl = new UILabel[7];

    public GameObject cancelButton;

    public UISprite cardSprite;

    public GameObject TavernUnits;

    public RadialMenuBuffs buffs;

    private Transform mTrans;

    /// <summary>
    /// Full width of the bar fill in pixels, which SetBar scales; a fill of 1 gives 230.
    /// </summary>
    private int originBarWidth = 230;

    /// <summary>
    /// The live menu, set in Awake and cleared in OnDestroy.
    /// </summary>
    public static RadialMenu current;

    public string normalColor = "[FFFFFF]";

    public string nerfColor = "[F80000]";

    public string buffColor = "[00F800]";

    /// <summary>
    /// True only on the first tick of UpdateTrainingBar, so the bar is turned on once and the label
    /// is written right away.
    /// </summary>
    private bool firstDisplay;

    /// <summary>
    /// The time left that was last written to the label by UpdateTrainingBar, used to skip rewrites
    /// that would not change what is shown.
    /// </summary>
    private TimeSpan TBUpdateCheck;

    /// <summary>
    /// Set by Close so that OnDestroy does not restore the building's bars a second time.
    /// </summary>
    private bool closed;

    /// <summary>
    /// Stat kinds for the preview. GetUpgradeValue and GetCurrentValue return 0 for Experience.
    /// </summary>
    public enum UpgradeValueType
    {
        Hitpoints,
        GoldProduction,
        RumProduction,
        GoldStorageSpace,
        RumStorageSpace,
        InternalGoldStorageSpace,
        InternalRumStorageSpace,
        QueueSize,
        Damage,
        Range,
        PopulationCap,
        DefensivePoints,
        Experience,
        Carpenters,
        ShieldAmount
    }
}
