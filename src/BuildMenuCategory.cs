/*
 * Category tab in the building shop menu. The Locked property fades its widgets and toggles the
 * lock overlay, and SetIndicatorAmount shows or hides a "!" badge. A click tells the parent
 * BuildingMenu which category to show and then asks it to reset its buttons.
 */
using UnityEngine;

public class BuildMenuCategory : MonoBehaviour
{
    public GameObject _lock;

    public GameObject _indicator;

    public UILabel _indicatorLabel;

    public UISprite _icon;

    public UILabel _categoryLabel;

    public UISprite _shine;

    public GameObject _highlight;

    public BuildingMenu _parentPanel;

    public eBuildingShopCategory _category;

    /// <summary>
    /// Locked is read back from the lock object's active state. Setting it fades the icon, label
    /// and shine to half alpha when locked and to full alpha when not.
    /// </summary>
    public bool Locked
    {
        get
        {
            return NGUITools.GetActive(this._lock);
        }
        set
        {
            if (value)
            {
                if (this._icon != null)
                {
                    this._icon.alpha = 0.5f;
                }
                if (this._categoryLabel != null)
                {
                    this._categoryLabel.alpha = 0.5f;
                }
                if (this._shine != null)
                {
                    this._shine.alpha = 0.5f;
                }
            }
            else
            {
                if (this._icon != null)
                {
                    this._icon.alpha = 1f;
                }
                if (this._categoryLabel != null)
                {
                    this._categoryLabel.alpha = 1f;
                }
                if (this._shine != null)
                {
                    this._shine.alpha = 1f;
                }
            }
            NGUITools.SetActive(this._lock, value);
        }
    }

    public bool Selected
    {
        get
        {
            return NGUITools.GetActive(this._highlight);
        }
    }

    /// <summary>
    /// Any positive amount shows the same "!" text rather than the number; zero or a negative
    /// amount hides the badge.
    /// </summary>
    internal void SetIndicatorAmount(int amount)
    {
        if (amount > 0)
        {
            NGUITools.SetActive(this._indicator, true);
            if (this._indicatorLabel != null)
            {
                this._indicatorLabel.text = "!";
            }
        }
        else
        {
            NGUITools.SetActive(this._indicator, false);
        }
    }

    private void OnClick()
    {
        if (this._parentPanel != null)
        {
			// The category is stored on the panel before ResetButtonUI runs, so that call already
			// sees the clicked category.
			this._parentPanel._expectedCategory = this._category;
			this._parentPanel.ResetButtonUI();
        }
        else
        {
            Debug.LogError("Unab le to find parent panel (SHOP), ITEMS not loaded", 0);
        }
    }
}
