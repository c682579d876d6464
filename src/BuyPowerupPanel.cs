/*
 * Drives one consumable's shop panel. Init caches child widgets by path once, then Refresh reads
 * the consumable's state from UnitManager and GameManager and picks a locked view, a brew view
 * with or without an upgrade section, or an in-progress upgrade view. Two polling coroutines
 * redraw every 0.1 s while a brew queue or an upgrade is active, and call Refresh again when it
 * ends. Flags guard these coroutines, and OnDisable clears the flags. Buy and upgrade requests run
 * as coroutines that may wait on a not-enough-resources dialog, check the rum balance again, then
 * spend rum and start the action before refreshing.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using DeltaDNA;

public class BuyPowerupPanel : MonoBehaviour
{
    /// <summary>
    /// Selects which consumable every UnitManager query and text key refers to. Set it before Init,
    /// because Init uses it at once for the title, sprite and effect icon.
    /// </summary>
    public PowerupType powerupType;
    UILabel Label;
    UISprite Image;
    UILabel Price;
    UILabel InfoLabel;
    UILabel AmountLabel;
    GameObject UpgradeGO;
    GameObject UpgradeNotAvailableGO;
    UILabel UpgradeNotAvailableLbl;
    public GameObject InstantFinish;
    public UILabel InstantFinishPrice;
    GameObject BrewGO;
    GameObject ConsumableNotAvailableGO;
    UILabel ConsumableNotAvailableLbl;
    UILabel LvlLbl;
    UILabel UpgradePrice;
    UILabel UpgradeTimeLbl;
    UILabel BrewTimeLbl;
    UISprite EffectIcon;
    UILabel EffectValueLbl;
    UILabel EffectUpgradeDiffLbl;
    /// <summary>
    /// Set while UpgradeCoroutine is looping. Refresh checks it before starting another one, and
    /// the coroutine also checks it on entry, so only one loop updates the instant-finish price.
    /// </summary>
    bool UpgradeCoroutineRunning = false;
    /// <summary>
    /// One shared wait object, reused by both polling loops so each iteration yields 0.1 s without
    /// allocating a new one.
    /// </summary>
    readonly WaitForSeconds UpgradeUpdateWait = new WaitForSeconds(0.1f);
    /// <summary>
    /// Set while BrewCoroutine is looping. It matters because OnEnable and Refresh can both start
    /// the coroutine.
    /// </summary>
    bool BrewCoroutineRunning = false;
    GameObject BrewProgressGO;
    UISprite BrewProgressFill;
    UILabel BrewProgressLbl;
    /// <summary>
    /// Set to true by SetConfirmUpgradeMode when it shows the upgrade-difference label.
    /// </summary>
    public bool InConfirmUpgradeMode;

    /// <summary>
    /// Looks up each child widget by its path under this transform and caches it. A field stays
    /// null when its child is missing, and later methods test each field before use, so absent
    /// widgets are simply skipped. The child buttons are initialised and Refresh draws the first
    /// state, so this must run before the panel is shown.
    /// </summary>
    public void Init()
    {
        Transform t = transform.FindChild("Title");
        if(t != null && t.gameObject != null)
        {
            Label = t.gameObject.GetComponent<UILabel>();
            // The title key is the enum name in upper case, for example FoofPowder becomes
            // "FOOFPOWDER".
            Label.text = Language.Get(powerupType.ToString().ToUpper());
        }

        t = transform.FindChild("Image");
        if(t != null && t.gameObject != null)
        {
            Image = t.gameObject.GetComponent<UISprite>();
            Image.spriteName = GetSprite(powerupType);
        }

        t = transform.FindChild("Description");
        if(t != null && t.gameObject != null)
        {
            // Searched in children, so the text label may sit anywhere below the Description node.
            InfoLabel = t.gameObject.GetComponentInChildren<UILabel>();
            SetInfoText();
        }

        t = transform.FindChild("Amount");
        if(t != null && t.gameObject != null)
        {
            AmountLabel = t.gameObject.GetComponent<UILabel>();
        }

        t = transform.FindChild("Buy");
        if(t != null)
            BrewGO = t.gameObject;

        t = transform.FindChild("Buy/Price Text");
        if(t != null)
            Price = t.GetComponent<UILabel>();

        t = transform.FindChild("Buy/brew_time_lbl");
        if(t != null)
            BrewTimeLbl = t.GetComponent<UILabel>();

        t = transform.FindChild("Upgrade");
        if(t != null)
            UpgradeGO = t.gameObject;

        t = transform.FindChild("Upgrade_Not_Available");
        if(t != null)
            UpgradeNotAvailableGO = t.gameObject;

        t = transform.FindChild("Upgrade_Not_Available/Text");
        if(t != null)
            UpgradeNotAvailableLbl = t.GetComponent<UILabel>();

        t = transform.FindChild("Upgrade/Price Text");
        if(t != null)
            UpgradePrice = t.GetComponent<UILabel>();

        t = transform.FindChild("Upgrade/upgrade_time_lbl");
        if(t != null)
            UpgradeTimeLbl = t.GetComponent<UILabel>();

        t = transform.FindChild("Effect/EffectImage");
        if(t != null)
        {
            EffectIcon = t.GetComponent<UISprite>();
            if(EffectIcon != null)
                EffectIcon.spriteName = GetEffectIconFor(powerupType);
        }

        t = transform.FindChild("Effect/EffectCurrentValue");
        if(t != null && t != null)
        {
            EffectValueLbl = t.GetComponent<UILabel>();
        }

        t = transform.FindChild("Effect/EffectUpgradeDiff");
        if(t != null && t != null)
        {
            EffectUpgradeDiffLbl = t.GetComponent<UILabel>();
            if( EffectUpgradeDiffLbl )
            {
                // The next-level difference starts hidden; SetConfirmUpgradeMode shows it.
                NGUITools.SetActive( EffectUpgradeDiffLbl.gameObject, false );
            }
        }
        t = transform.FindChild("LevelBar/Label");
        if(t != null && t != null)
        {
            LvlLbl = t.GetComponent<UILabel>();
        }

        t = transform.FindChild("Consumable_Not_Available");
        if(t != null)
            ConsumableNotAvailableGO = t.gameObject;

        t = transform.FindChild("Consumable_Not_Available/Text");
        if(t != null)
            ConsumableNotAvailableLbl = t.GetComponent<UILabel>();

        t = transform.FindChild("BrewProgress");
        if(t != null)
            BrewProgressGO = t.gameObject;

        t = transform.FindChild("BrewProgress/Filled_Bar");
        if(t != null)
            BrewProgressFill = t.GetComponent<UISprite>();

        t = transform.FindChild("BrewProgress/text");
        if(t != null)
            BrewProgressLbl = t.GetComponent<UILabel>();

        // The brew bar stays hidden until BrewCoroutine finds a non-empty brew queue.
        if( BrewProgressGO && BrewProgressGO.activeSelf )
        {
            NGUITools.SetActive(BrewProgressGO, false);
        }

        var BuyPowerupButton = GetComponentInChildren<BuyPowerupButton>();
        if(BuyPowerupButton)
            BuyPowerupButton.Init();

        var UpgradePowerupButton = GetComponentInChildren<UpgradePowerupButton>();
        if(UpgradePowerupButton)
            UpgradePowerupButton.Init();

        Refresh();
    }

    /// <summary>
    /// Picks the sprite for the effect row. The three damage consumables share "damage_icon", and
    /// any type not listed falls back to "mission_exclamation".
    /// </summary>
    private string GetEffectIconFor(PowerupType type)
    {
        switch(type)
        {
        case PowerupType.BottleOfGrog:
            return "heart_icon";
        case PowerupType.FoofPowder:
            return "consumable_foof_powder";
        case PowerupType.ShipSupport:
            return "damage_icon";
        case PowerupType.GrenadeBomb:
            return "damage_icon";
        case PowerupType.EnragePotion:
            return "damage_icon";
        case PowerupType.ControlBomb:
            return "consumable_control_doll";
        default:
            return "mission_exclamation";
        }
    }

    /// <summary>
    /// Panel image for each consumable; a type not listed gets the same bomb sprite as GrenadeBomb.
    /// </summary>
    public string GetSprite(PowerupType type)
    {
        switch(type)
        {
        case PowerupType.BottleOfGrog:
            return "consumable_grog";
        case PowerupType.FoofPowder:
            return "consumable_foof_powder";
        case PowerupType.ShipSupport:
            return "consumable_ship_support_flare";
        case PowerupType.EnragePotion:
            return "consumable_enrage_potion";
        case PowerupType.ControlBomb:
            return "consumable_control_doll";
        case PowerupType.GrenadeBomb:
            return "consumable_bomb";
        default:
            return "consumable_bomb";
        }
    }

    /// <summary>
    /// Rebuilds the whole panel from current game state in stages: lock check, brew section,
    /// upgrade section, effect texts, then pollers. Every visibility change first compares
    /// activeSelf, so only real state changes are applied. Refresh runs after Init, after buying or
    /// upgrading, in SetConfirmUpgradeMode, and when either polling loop ends.
    /// </summary>
    public void Refresh()
    {
        // Locked view, used only when both brewing and upgrading requirements are unmet. It hides
        // the brew, upgrade and amount widgets, shows the required level, and returns early, so no
        // prices are drawn and no pollers are started from here.
        if(!UnitManager.Instance.RequirementsMetForUpgrading(powerupType) && !UnitManager.Instance.RequirementsMetForBrewing(powerupType))
        {
            if(UpgradeGO && UpgradeGO.activeSelf)
                NGUITools.SetActive(UpgradeGO, false);
            if(UpgradeNotAvailableGO && UpgradeNotAvailableGO.activeSelf)
                NGUITools.SetActive(UpgradeNotAvailableGO, false);

            if(BrewGO && BrewGO.activeSelf)
                NGUITools.SetActive(BrewGO, false);

            if(AmountLabel && AmountLabel.gameObject.activeSelf)
                NGUITools.SetActive(AmountLabel.gameObject, false);

            if(ConsumableNotAvailableGO && !ConsumableNotAvailableGO.activeSelf)
                NGUITools.SetActive(ConsumableNotAvailableGO, true);

            if(ConsumableNotAvailableLbl)
            {
                PowerUpStat stat = UnitManager.Instance.GetConsumableStats(powerupType);
                if( stat != null )
                {
                    // {X} becomes the consumable's level requirement, so a levelReq of 5 puts "5"
                    // into the localized text.
                    ConsumableNotAvailableLbl.text = Language.Get("CONSUMABLE_LOCKED").Replace("{X}", stat.levelReq.ToString());
                }
                else
                {
                    // Without stats there is no level to show, so the label is blanked.
                    ConsumableNotAvailableLbl.text = string.Empty;
                }
            }
            return;
        }
        else
        {
            if(ConsumableNotAvailableGO && ConsumableNotAvailableGO.activeSelf)
                NGUITools.SetActive(ConsumableNotAvailableGO, false);
        }

        // has required level
        if(BrewGO && !BrewGO.activeSelf)
            NGUITools.SetActive(BrewGO, true);

        if(AmountLabel && !AmountLabel.gameObject.activeSelf)
            NGUITools.SetActive(AmountLabel.gameObject, true);
        int iPrice = UnitManager.Instance.GetConsumablePrice(powerupType);
        SetPrice(iPrice);
        
        // Shown as current over maximum, for example 2 owned out of 5 gives "2/5".
        if(AmountLabel)
            AmountLabel.text = UnitManager.Instance.GetConsumableAmount(powerupType) + "/" + UnitManager.Instance.GetConsumableMaxAmount(powerupType);

        int iLvl = UnitManager.Instance.GetConsumableLevel(powerupType);
        SetLevel(iLvl);

        // The upgrade button is replaced by an explanation when the requirement for the next level
        // is unmet or the consumable is at max level. When it is at max level, that message wins,
        // even if the requirement is also unmet.
        if(!UnitManager.Instance.RequirementsMetForUpgrading(powerupType) || UnitManager.Instance.ConsumableAtMaxLevel(powerupType))
        {
            if(UpgradeGO && UpgradeGO.activeSelf)
                NGUITools.SetActive(UpgradeGO, false);
            if(UpgradeNotAvailableGO && !UpgradeNotAvailableGO.activeSelf)
                NGUITools.SetActive(UpgradeNotAvailableGO, true);

            if(UpgradeNotAvailableLbl)
            {
                if(UnitManager.Instance.ConsumableAtMaxLevel(powerupType))
                {
                    UpgradeNotAvailableLbl.text = Language.Get("CONSUMABLE_FULLY_UPGRADED");
                }
                else if(!UnitManager.Instance.RequirementsMetForUpgrading(powerupType))
                {
                    PowerUpStat stat = UnitManager.Instance.GetConsumableStatsForNextLevel(powerupType);
                    // Falls back to 0 when no stats exist for the next level.
                    int iReqLvl = 0;
                    if( stat != null )
                        iReqLvl = stat.levelReq;
                    
                    UpgradeNotAvailableLbl.text = Language.Get("CONSUMABLE_UPGRADE_REQ_NOT_MET").Replace("{X}", iReqLvl.ToString());
                }
            }
        }
        else
        {
            if(UpgradeGO && !UpgradeGO.activeSelf)
                NGUITools.SetActive(UpgradeGO, true);
            if(UpgradeNotAvailableGO && UpgradeNotAvailableGO.activeSelf)
                NGUITools.SetActive(UpgradeNotAvailableGO, false);
            
            iPrice = UnitManager.Instance.GetConsumableUpgradePrice(powerupType);
            SetUpgradePrice(iPrice);
            
            if(UpgradeTimeLbl)
            {
                // The localized heading and the formatted duration go on two lines.
                UpgradeTimeLbl.text = Language.Get("UI_UPGRADING_TIME") + "\n" + ToolKit.GetTimeAsString(UnitManager.Instance.GetUpgradeTimeToNextLevel(powerupType));
            }
        }

        if(BrewTimeLbl)
        {
            BrewTimeLbl.text = Language.Get("UI_BREW_TIME") + "\n" + ToolKit.GetTimeAsString(UnitManager.Instance.GetBrewTime(powerupType));
        }

        // draw effect
        if(EffectValueLbl)
        {
            // FoofPowder and ControlBomb show their duration with the seconds suffix, EnragePotion
            // shows "+N%", and every other type shows the raw effect number.
            if( powerupType == PowerupType.FoofPowder || powerupType == PowerupType.ControlBomb )
            {
                EffectValueLbl.text = UnitManager.Instance.GetConsumableDuration(powerupType).ToString() + Language.Get("DURATION_SECOND");
            }
            else if( powerupType == PowerupType.EnragePotion )
            {
                EffectValueLbl.text = "+" + UnitManager.Instance.GetConsumableEffect(powerupType).ToString() + "%";
            }
            else
            {
                EffectValueLbl.text = UnitManager.Instance.GetConsumableEffect(powerupType).ToString();
            }
        }

        // calculate diff to show next level buff
        if(EffectUpgradeDiffLbl)
        {
            // Difference between the next level and the current level. Durations are cast to int,
            // so fractions are dropped. For example, a duration of 5 going to 7 shows "+2" plus
            // the seconds suffix. A zero or negative difference, such as at max level, leaves the
            // label empty.
            int iEffect = 0;
            int iEffectForNext = 0;
            if( powerupType == PowerupType.FoofPowder || powerupType == PowerupType.ControlBomb )
            {
                iEffect = (int)UnitManager.Instance.GetConsumableDuration(powerupType);
                iEffectForNext = (int)UnitManager.Instance.GetConsumableDurationForNextLevel(powerupType);
            }
            else
            {
                iEffect = UnitManager.Instance.GetConsumableEffect(powerupType);
                iEffectForNext = UnitManager.Instance.GetConsumableEffectForNextLevel(powerupType);
            }

            int iDiff = iEffectForNext - iEffect;
            if( iDiff <= 0 )
            {
                EffectUpgradeDiffLbl.text = string.Empty;
            }
            else if( powerupType == PowerupType.FoofPowder || powerupType == PowerupType.ControlBomb )
            {
                EffectUpgradeDiffLbl.text = "+" + iDiff + Language.Get("DURATION_SECOND");
            }
            else
            {
                EffectUpgradeDiffLbl.text = "+" + iDiff;
            }
        }

        // While an upgrade runs, the upgrade button gives way to the instant-finish button, and
        // the price poller starts unless it is already looping.
        if(UnitManager.Instance.IsUpgradingConsumable(powerupType))
        {
            if(UpgradeGO && UpgradeGO.activeSelf)
                NGUITools.SetActive(UpgradeGO, false);
            if(InstantFinish && !InstantFinish.activeSelf)
                NGUITools.SetActive(InstantFinish, true);

            if(!UpgradeCoroutineRunning)
                StartCoroutine(UpgradeCoroutine());
        }
        else
        {
            NGUITools.SetActive(InstantFinish, false);
        }

        // Starts the brew poller whenever this consumable has queued brews and no poller is
        // running.
        if( UnitManager.Instance.BrewingCount(powerupType) > 0 && !BrewCoroutineRunning )
        {
            StartCoroutine(BrewCoroutine());
        }
    }

    /// <summary>
    /// Every 0.1 s while brews are queued, it updates the brewing text with the queued count, the
    /// amount, and the progress bar. When the queue empties, it hides the bar, clears its flag,
    /// restores the normal description through SetInfoText, and lets Refresh redraw the finished
    /// state.
    /// </summary>
    IEnumerator BrewCoroutine()
    {
        // This check is needed because OnEnable starts the coroutine unconditionally.
        if(BrewCoroutineRunning)
            yield break;

        BrewCoroutineRunning = true;
        if( BrewProgressGO && !BrewProgressGO.activeSelf )
        {
            NGUITools.SetActive(BrewProgressGO, true);
        }

        while(UnitManager.Instance.BrewingCount(powerupType) > 0)
        {
            if(InfoLabel)
            {
                InfoLabel.text = Language.Get("UI_BREWING").Replace("{X}", UnitManager.Instance.BrewingCount(powerupType).ToString());
            }
            if(AmountLabel)
            {
                AmountLabel.text = UnitManager.Instance.GetConsumableAmount(powerupType) + "/" + UnitManager.Instance.GetConsumableMaxAmount(powerupType);
            }
            if(BrewProgressFill)
            {
                // Only the consumable at the head of the brew queue shows real progress. Otherwise
                // the bar is empty and BrewProgressLbl is shown instead.
                if( UnitManager.Instance.IsConsumableFirstInQueue(powerupType) )
                {
                    if( BrewProgressLbl && BrewProgressLbl.gameObject.activeSelf )
                    {
                        NGUITools.SetActive(BrewProgressLbl.gameObject, false);
                    }

                    float totalSecs = UnitManager.Instance.GetBrewTimeInSeconds(powerupType);
                    float remainingSecs = UnitManager.Instance.GetSecondsWhenFirstBrewFinished();
                    float percent = 0f;
                    if( totalSecs > 0 )
                    {
                        // Fill is 1 minus remaining over total, with remaining floored at 0 and
                        // the result clamped to 0..1. For example, total 60 s with 15 s remaining
                        // gives 0.75. A total of 0 leaves the fill at 0 instead of dividing by
                        // zero.
                        percent = Mathf.Clamp01(1 - Mathf.Max(remainingSecs, 0) / totalSecs);
                    }
                    BrewProgressFill.fillAmount = percent;
                }
                else
                {
                    if( BrewProgressLbl && !BrewProgressLbl.gameObject.activeSelf )
                    {
                        NGUITools.SetActive(BrewProgressLbl.gameObject, true);
                    }
                    BrewProgressFill.fillAmount = 0;
                }
            }
            yield return UpgradeUpdateWait;
        }

        if( BrewProgressGO && BrewProgressGO.activeSelf )
        {
            NGUITools.SetActive(BrewProgressGO, false);
        }
        BrewCoroutineRunning = false;
        SetInfoText();
        Refresh();
    }

    // to get brew coroutine running when ending/restarting menu in brewing
    // or during upgrade while brewed etc
    void OnEnable()
    {
        StartCoroutine(BrewCoroutine());
    }

    // Unity stops this object's coroutines on disable, so their guard flags are cleared here.
    void OnDisable()
    {
        BrewCoroutineRunning = false;
        UpgradeCoroutineRunning = false;
        buying = false;
        upgrading = false;
    }

    /// <summary>
    /// Every 0.1 s while this consumable is upgrading, it converts the remaining upgrade time, in
    /// total minutes, into a skull cost through NetworkManager.TimeToSkulls and shows it on the
    /// instant-finish button. A cost below 1 shows the localized "free" text. When the upgrade
    /// ends, it clears its flag and calls Refresh, which restores the upgrade section.
    /// </summary>
    IEnumerator UpgradeCoroutine()
    {
        if(UpgradeCoroutineRunning)
            yield break;
        
        UpgradeCoroutineRunning = true;
        while(UnitManager.Instance.IsUpgradingConsumable(powerupType))
        {
            TimeSpan duration = UnitManager.Instance.GetConsumableUpgradeTimeLeft();
            int cost = NetworkManager.Instance.TimeToSkulls(duration.TotalMinutes, false);

            if(InstantFinishPrice != null)
            {
                if(cost < 1)
                {
                    InstantFinishPrice.text = Language.Get("LEADER_SELECT_FREE");
                }
                else
                {
                    InstantFinishPrice.text = cost.ToString();
                }
            }
            
            yield return UpgradeUpdateWait;
        }
        UpgradeCoroutineRunning = false;
        Refresh();
    }
    
    /// <summary>
    /// The price turns red when it exceeds the current rum and stays white otherwise, so a price
    /// equal to the balance counts as affordable. The number is formatted with the invariant
    /// culture.
    /// </summary>
    public void SetPrice(int price)
    {
        if(Price)
        {
            Price.color = (price <= GameManager.Instance.GetRumAmount()) ? Color.white : Color.red;
            Price.text = price.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Same affordability colouring and formatting as SetPrice, applied to the upgrade price.
    /// </summary>
    public void SetUpgradePrice(int price)
    {
        if(UpgradePrice)
        {
            UpgradePrice.color = (price <= GameManager.Instance.GetRumAmount()) ? Color.white : Color.red;
            UpgradePrice.text = price.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The text key is the upper-case enum name plus "_DESC". Only BottleOfGrog fills placeholders:
    /// {X} with its effect and {Y} with its duration. BrewCoroutine also calls this to replace the
    /// "brewing" text once the queue empties.
    /// </summary>
    public void SetInfoText()
    {
        string sText = Language.Get(powerupType.ToString().ToUpper() + "_DESC");

        if( powerupType == PowerupType.BottleOfGrog )
        {
            sText = sText.Replace("{X}", UnitManager.Instance.GetConsumableEffect(powerupType).ToString())
                         .Replace("{Y}", UnitManager.Instance.GetConsumableDuration(powerupType).ToString());
        }
        
        if(InfoLabel)
            InfoLabel.text = sText;
    }

    /// <summary>
    /// Returns without effect when the maximum amount is already held or CanBrewConsumable refuses.
    /// Otherwise the purchase runs as a coroutine, so it can wait for the resources dialog across
    /// frames.
    /// </summary>
    internal void BuyPowerup()
    {
        // don't buy if has max amount
        if( UnitManager.Instance.HasMaxAmountOfConsumable(powerupType) )
            return;

        if( !UnitManager.Instance.CanBrewConsumable(powerupType) )
            return;

        StartCoroutine(BuyPowerupCoroutine());
    }

    /// <summary>
    /// Stops a second purchase from starting while one is in progress. Every exit path of the
    /// coroutine resets it, and so does OnDisable.
    /// </summary>
    bool buying = false;
    private IEnumerator BuyPowerupCoroutine()
    {
       if(buying)
           yield break;
        
        buying = true;
     
        var unitManager = UnitManager.Instance;
        int iPrice = unitManager.GetConsumablePrice(powerupType);
        int iAmount = GameManager.Instance.GetRumAmount();

        // The dialog receives the shortfall, for example a price of 300 with 120 rum passes 180.
        // The coroutine yields each frame until the dialog closes, then destroys the panel it
        // returned.
        if(iAmount < iPrice)
        {
            var panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, iPrice - iAmount);
            while(GUIManager.Instance.NotEnoughDialogOpen)
                yield return null;

            if(panel)
                Destroy(panel.gameObject);
        }

        // The balance is read again after the dialog, so any change made while it was open counts
        // before the final affordability check.
        iAmount = GameManager.Instance.GetRumAmount();
        if(iAmount < iPrice)
        {
            if( GameErrors.Instance )
            {
                GameErrors.Instance.SetError(eGameError.ERROR_OUT_OF_PLASMA);
            }
            buying = false;
            yield break;
        }
            
        // Rum is removed and the analytics event is sent only when StartBrewingConsumable reports
        // success, so a failed start costs nothing.
        if( UnitManager.Instance.StartBrewingConsumable(powerupType) )
        {
            // if start brewing..
            GameManager.Instance.RemoveRum(iPrice);

            // Send event
            PirateEventCreator.BuyConsumable(powerupType.ToString(), iPrice);
        }
        else
        {
            Debug.LogWarning("Can't start brewing consumabled");
        }
                    
        // refresh
        Refresh();
        
        buying = false;
    }
    
    /// <summary>
    /// Returns without effect when CanUpgradeConsumable refuses. Otherwise it runs the same
    /// dialog-then-recheck flow as buying, as a coroutine.
    /// </summary>
    internal void UpgradePowerup()
    {
        if(!UnitManager.Instance.CanUpgradeConsumable(powerupType))
            return;

        StartCoroutine(UpgradePowerupCoroutine());
    }
    
    /// <summary>
    /// Guards against overlapping upgrade requests in the same way that buying guards purchases.
    /// </summary>
    bool upgrading = false;
    private IEnumerator UpgradePowerupCoroutine()
    {
        if(upgrading)
            yield break;
        
        upgrading = true;
        
        var unitManager = UnitManager.Instance;
        int iPrice = unitManager.GetConsumableUpgradePrice(powerupType);
        int iAmount = GameManager.Instance.GetRumAmount();

        if(iAmount < iPrice)
        {
            var panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, iPrice - iAmount);
            while(GUIManager.Instance.NotEnoughDialogOpen)
                yield return null;

            if(panel)
                Destroy(panel.gameObject);
        }

        iAmount = GameManager.Instance.GetRumAmount();
        // Unlike the brew path, a shortfall here shows an important message through GUIManager
        // instead of setting a GameErrors code.
        if(iAmount < iPrice)
        {
            string msg = Language.Get("ERROR_OUT_OF_PLASMA", "Errors");
            GUIManager.Instance.ShowImportantMessage(msg, ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);

            upgrading = false;
            yield break;
        }
        
        // remove plasma, don't log
        GameManager.Instance.RemoveRum(iPrice);

        // By this point rum has already been removed, and no analytics event is sent on this path.
        UnitManager.Instance.StartUpgradingConsumable(powerupType);

        // refresh
        Refresh();

        upgrading = false;
    }

    /// <summary>
    /// {X} in the localized level text becomes the level number, for example 3 puts "3" into the
    /// text.
    /// </summary>
    public void SetLevel(int level)
    {
        if(LvlLbl)
            LvlLbl.text = Language.Get("UI_LVL").Replace("{X}", level.ToString());
    }

    /// <summary>
    /// Shows the next-level difference label, sets the confirm flag, and refreshes so the
    /// difference text is computed. It does nothing at all when the panel has no such label.
    /// </summary>
    internal void SetConfirmUpgradeMode()
    {
        if( EffectUpgradeDiffLbl )
        {
            NGUITools.SetActive( EffectUpgradeDiffLbl.gameObject, true );
            InConfirmUpgradeMode = true;

            Refresh();
        }
    }
}
