/*
 * Buy button for one buff in a buff shop item. Init stores the parent panel, buff and price and
 * fills in the currency icon and price label, or hides the button for BuffID.NONE. A click
 * disables the collider and starts a purchase coroutine. If the player lacks gold or rum, the
 * coroutine shows the not-enough dialog, waits for it to close and checks the balance again. It
 * then either charges and grants the buff or enables the collider again.
 */
using System;
using System.Collections;
using UnityEngine;

public class BuyBuffButton : MonoBehaviour
{
    public UIButton _button;
    public BoxCollider _boxCollider;
    public UISprite _background;
    public UISprite _currencyIcon;
    public UILabel _currencyLabel;
    public GameObject _bought;
    public GameObject _available;

    protected BuffShopItem _parentPanel;
    protected BuffID _buffID;
    protected int _currencyAmount;
    protected InGameCurrency _currency = InGameCurrency.RUM;
    private Coroutine _buyRoutine;

    internal void Init(BuffShopItem parentPanel, BuffID buffID, InGameCurrency currency, int currencyAmount)
    {
        this._parentPanel = parentPanel;
        this._buffID = buffID;
        this._currency = currency;
        this._currencyAmount = currencyAmount;

        // The fields are stored before this check, so a NONE button still holds its parent and
        // price while hidden.
        if (buffID == BuffID.NONE)
        {
            NGUITools.SetActive(this.gameObject, false);
            return;
        }

        if (_currencyIcon)
        {
            _currencyIcon.spriteName = GetCurrencyIcon(_currency);
        }

        if (_currencyLabel)
        {
            _currencyLabel.text = _currencyAmount.ToString();
        }
    }

    private void Awake()
    {
    }


    protected void OnClick()
    {
        if (_buffID == BuffID.NONE) return;

        // The collider is turned off first, so further clicks are ignored until the purchase
        // finishes or fails.
        if (_boxCollider)
        {
            _boxCollider.enabled = false;
        }

        // An earlier purchase still waiting is stopped through its handle before the new one starts.
        if (_buyRoutine != null)
            StopCoroutine(_buyRoutine);
        _buyRoutine = StartCoroutine(BuyPowerup());
    }

    /// <summary>
    /// Shows the available object when enabled and the bought object otherwise. A button that lacks
    /// either object is destroyed instead.
    /// </summary>
    internal void SetEnabled(bool enabled)
    {
        if (_bought != null && _available != null)
        {
            NGUITools.SetActive(_bought, !enabled);
            NGUITools.SetActive(_available, enabled);

            if (_button)
            {
                _button.isEnabled = enabled;
            }

            if (enabled == true)
            {
                if (_boxCollider)
                {
                    _boxCollider.enabled = true;
                }
            }
        }
        else
        {
            Destroy( gameObject );
        }
    }

    /// <summary>
    /// Puts the button in the available state, then grays the currency icon, label and background
    /// with the parent's color and leaves the button disabled.
    /// </summary>
    internal void SetDisabled()
    {
        SetEnabled(true);

        if (_parentPanel != null)
        {
            if (_currencyIcon)
            {
                _currencyIcon.color = _parentPanel._grayOutColor;
            }

            if (_currencyLabel)
            {
                _currencyLabel.color = _parentPanel._grayOutColor;
            }

            if (_background)
            {
                _background.color = this._parentPanel._grayOutColor;
            }

        }

        if (_button)
        {
            _button.isEnabled = false;
        }
    }

    /// <summary>
    /// Only GOLD and RUM have icons; any other currency gives an empty sprite name.
    /// </summary>
    internal string GetCurrencyIcon(InGameCurrency currency)
    {
        switch(currency)
        {
            case InGameCurrency.GOLD:
                return "coin_icon";

            case InGameCurrency.RUM:
                return "rum_icon";
        }

        return string.Empty;
    }

    private IEnumerator BuyPowerup()
    {
        if (_currency == InGameCurrency.GOLD)
        {
            int integerPrice = this._currencyAmount;
            int iAmount = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();

            if (integerPrice > iAmount)
            {
                // The dialog gets the missing amount, e.g. a price of 50 with 30 gold passes 20.
                UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(integerPrice - iAmount);
                
                // At least one frame passes before NotEnoughDialogOpen is polled; the loop then
                // waits until it turns false.
                yield return null;
                while (GUIManager.Instance.NotEnoughDialogOpen)
                {
                    yield return null;
                }

                // The returned panel reference is destroyed after the dialog closes, if it still
                // exists.
                if(panel)
                {
                    UnityEngine.Object.Destroy(panel);
                }
            }

            // The balance is read again because the player may have bought more gold in the
            // dialog. If it is still short, nothing is charged and the collider is enabled again.
            iAmount = DeltaDNA.Singleton<GameManager>.Instance.GetGoldAmount();
            if (integerPrice <= iAmount)
            {
                DeltaDNA.Singleton<GameManager>.Instance.RemoveGold(integerPrice);
                GiveBuff();
            }
            else if (_boxCollider)
            {
                _boxCollider.enabled = true;
            }
        }
        else if (_currency == InGameCurrency.RUM)
        {
            int integerPrice = this._currencyAmount;
            int iAmount = DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount();

            if (integerPrice > iAmount)
            {
                // A rum shortfall goes in the second argument, with 0 passed for gold.
                UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, integerPrice - iAmount);

                yield return null;
                while (GUIManager.Instance.NotEnoughDialogOpen)
                {
                    yield return null;
                }

                if (panel)
                {
                    UnityEngine.Object.Destroy(panel);
                }
            }

            iAmount = DeltaDNA.Singleton<GameManager>.Instance.GetRumAmount();
            if (integerPrice <= iAmount)
            {
                DeltaDNA.Singleton<GameManager>.Instance.RemoveRum(integerPrice);
                GiveBuff();
            }
            else if (_boxCollider)
            {
                _boxCollider.enabled = true;
            }
        }  
    }
    /// <summary>
    /// Granting switches the button to its bought look and hands the buff to BuffManager when one
    /// exists.
    /// </summary>
    private void GiveBuff()
    {
        NGUITools.SetActive(_bought, true);
        NGUITools.SetActive(_available, false);
        if (BuffManager.Instance)
        {
            BuffManager.Instance.AddNewBuff(_buffID);
        }
    }
}
