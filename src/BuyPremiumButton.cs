/*
 * A UIButton that passes each enabled click to the enclosing ShopItem's BuyPowerup. It then
 * refreshes whichever in-game window is open, the construction menu or the special shop, so that
 * window shows the purchase.
 */
using UnityEngine;

public class BuyPremiumButton : UIButton {

    public StoreCurrency currency = StoreCurrency.SPECIAL;

    ShopItem ParentPanel = null;
    
    /// <summary>
    /// The parent ShopItem is looked up only when the button is at least two levels deep; otherwise
    /// ParentPanel stays null and clicks do nothing.
    /// </summary>
    void Awake()
    {
        Transform tf = transform;
        if (tf.parent != null && tf.parent.parent != null)
        {
            ParentPanel = tf.GetComponentInParent<ShopItem>();
        }
    }
    
    protected override void OnClick()
    {
        if(!isEnabled)
            return;

        if(ParentPanel)
        {
            ParentPanel.BuyPowerup();

            if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU )
            {
                var buildingMenu = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<BuildingMenu>();
                if(buildingMenu)
                    buildingMenu.Refresh();
            }
            else if( GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.SPECIAL_SHOP )
            {
                var specialWindow = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<SpecialShopWindow>();
                if(specialWindow)
                    specialWindow.Refresh();
            }
        }
    }

}
