/*
 * Drives a result dialog with title, body and button labels; each setter does nothing if its label
 * is unassigned. Closing raises OnClicked with the dialog itself. Then, if the construction menu
 * is the current in-game panel and has a BuildingMenu, its current and expected category become
 * IMMUNITY unless the current one is SKULLS. Last, the dialog's GameObject is destroyed.
 */
using UnityEngine;
using System;

public class PurchaseResultsDialog : MonoBehaviour
{

    public event Action<PurchaseResultsDialog> OnClicked;

    public UILabel titleTextLabel;
    public UILabel textLabel;
    public UILabel buttonLabel;

    internal bool status = true;

    public void SetTitleText( string text )
    {
        if (titleTextLabel)
        {
            titleTextLabel.text = text;
        }
    }

    public void SetText( string text )
    {
        if (textLabel)
        {
            textLabel.text = text;
        }
    }

    public void SetButtonText( string text )
    {
        if (buttonLabel)
        {
            buttonLabel.text = text;            
        }
    }


    public void CloseClicked()
    {
        // Subscribers run before the menu change and before Destroy, so the dialog is still alive
        // while they run.
        if (OnClicked != null)
            OnClicked(this);

        if (GUIManager.Instance.CurrentInGamePanelID == PanelContainer.ContainerID.CONSTRUCTION_MENU && GUIManager.Instance.GetCurrentInGameWindow() != null)
        {
            BuildingMenu menu = GUIManager.Instance.GetCurrentInGameWindow().GetComponent<BuildingMenu>();
            if (menu != null)
            {
                eBuildingShopCategory oldCat = menu._currentCategory;
                // A menu on SKULLS is left as it is; any other category is switched.
                if (oldCat != eBuildingShopCategory.SKULLS)
                {
                    menu._currentCategory = eBuildingShopCategory.IMMUNITY;
                    menu._expectedCategory = eBuildingShopCategory.IMMUNITY;
                }
            }
        }

        Destroy(gameObject);
    }
}
