/*
 * Collectable building linked to a special gift item, whose amount it resets when destroyed.
 */
using UnityEngine;

public class BuildingSpecialGift : BuildingCollectable {
    internal SpecialGiftItem m_Item;
    public SpecialGift m_Gift;

    public override void OnDestroy() {
        base.OnDestroy();
        if (m_Item) {
            m_Item.ResetAmount();
        }
    }

    public override void ShowUpgradeIndicator()
    {
    }
}
