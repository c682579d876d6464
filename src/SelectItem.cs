/*
 * Passes a click on this object to its shop item's building menu.
 */
using UnityEngine;

public class SelectItem : MonoBehaviour
{
    public ShopItem shopItem;

    void OnClick()
    {
        shopItem.buildingMenu.SelectItem(shopItem);
    }
}
