/*
 * Brew button for the powerup of its grandparent BuyPowerupPanel. It turns grey and disables its
 * collider when the consumable is at its maximum or its brewing requirements are unmet. It redraws
 * whenever a brew or upgrade starts or finishes. A click asks the panel to buy, unless an upgrade
 * is in progress; in that case the finish-upgrade dialog opens, and it is closed automatically
 * once no upgrade remains.
 */
using System;
using UnityEngine;

public class BuyPowerupButton : UIButton
{
    private BuyPowerupPanel ParentPanel;

    private UILabel Label;

    public UISprite ButtonSlicedSprite;

    private UseSkullsDialog instafinishPanel;

    /// <summary>
    /// The panel is expected two levels up the hierarchy; without it, clicks and redraws do
    /// nothing.
    /// </summary>
    private void Awake()
    {
        Transform transform = base.transform;
        if (transform.parent != null && transform.parent.parent != null)
        {
            this.ParentPanel = transform.parent.parent.gameObject.GetComponent<BuyPowerupPanel>();
        }
        this.Label = base.GetComponentInChildren<UILabel>();
        if (this.Label)
        {
            this.Label.text = Language.Get("UI_BREW", "Text");
        }
        // OnDestroy removes these static event subscriptions using the same handlers, so a
        // destroyed button no longer receives them.
        UnitManager.onConsumableBrewStarted += new Action<ConsumableQueueItem>(this.ConsumableActionStarted);
        UnitManager.onConsumableBrewFinished += new Action<ConsumableQueueItem>(this.ConsumableBrewActionFinished);
        UnitManager.onConsumableUpgradeStarted += new Action<ConsumableQueueItem>(this.ConsumableActionStarted);
        UnitManager.onConsumableUpgradeFinished += new Action<ConsumableQueueItem>(this.ConsumableUpgradeActionFinished);
    }

    public void Init()
    {
        TutorialElement component = base.GetComponent<TutorialElement>();
        if (component && this.ParentPanel)
        {
            component.descriptor.powerupType = this.ParentPanel.powerupType;
        }
        this.UpdateGFX();
    }

    private void OnDestroy()
    {
        UnitManager.onConsumableBrewStarted -= new Action<ConsumableQueueItem>(this.ConsumableActionStarted);
        UnitManager.onConsumableBrewFinished -= new Action<ConsumableQueueItem>(this.ConsumableBrewActionFinished);
        UnitManager.onConsumableUpgradeStarted -= new Action<ConsumableQueueItem>(this.ConsumableActionStarted);
        UnitManager.onConsumableUpgradeFinished -= new Action<ConsumableQueueItem>(this.ConsumableUpgradeActionFinished);
    }

    /// <summary>
    /// Closes the instant-finish dialog once no brew is running, then redraws.
    /// </summary>
    private void ConsumableBrewActionFinished(ConsumableQueueItem item)
    {
        if (!UnitManager.Instance.IsAnyConsumableBeingBrewed() && this.instafinishPanel)
        {
            this.instafinishPanel.CloseClicked();
        }
        this.UpdateGFX();
    }

    private void ConsumableUpgradeActionFinished(ConsumableQueueItem item)
    {
        if (!UnitManager.Instance.IsAnyConsumableBeingUpgraded() && this.instafinishPanel)
        {
            this.instafinishPanel.CloseClicked();
        }
        this.UpdateGFX();
    }

    private void ConsumableActionStarted(ConsumableQueueItem item)
    {
        this.UpdateGFX();
    }

    protected override void OnClick()
    {
        if (!this.ParentPanel)
        {
            return;
        }
        // These are the same checks UpdateGFX uses, so a click on a greyed-out button does nothing
        // even if its collider is still on.
        if (UnitManager.Instance.HasMaxAmountOfConsumable(this.ParentPanel.powerupType) || !UnitManager.Instance.RequirementsMetForBrewing(this.ParentPanel.powerupType))
        {
            return;
        }
        if (UnitManager.Instance.IsAnyConsumableBeingUpgraded())
        {
            // The dialog's UseSkullsDialog is kept so that the upgrade-finished handler can close
            // it.
            UIPanel uipanel = GUIManager.Instance.ShowFinishConsumableUpgrade();
            if (uipanel)
            {
                this.instafinishPanel = uipanel.GetComponent<UseSkullsDialog>();
            }
            return;
        }
        if (this.ParentPanel)
        {
            this.ParentPanel.BuyPowerup();
        }
    }

    /// <summary>
    /// The button is greyed when the consumable is at its maximum amount or its requirements are
    /// unmet. The collider follows the same rule, so the button can only be clicked while it is
    /// white.
    /// </summary>
    private void UpdateGFX()
    {
        if (this.ButtonSlicedSprite && this.ParentPanel)
        {
            bool flag = false;
            if (UnitManager.Instance.HasMaxAmountOfConsumable(this.ParentPanel.powerupType) || !UnitManager.Instance.RequirementsMetForBrewing(this.ParentPanel.powerupType))
            {
                flag = true;
            }
            this.ButtonSlicedSprite.color = ((!flag) ? Color.white : Color.grey);
            if (base.GetComponent<Collider>())
            {
                base.GetComponent<Collider>().enabled = !flag;
            }
        }
    }
}
