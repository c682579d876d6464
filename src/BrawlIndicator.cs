/*
 * Clicking opens the league menu only when the linked building's type is BRAWL_MERMAID.
 */
using UnityEngine;

public class BrawlIndicator : MonoBehaviour
{
    public Building Building;

    private void OnClick()
    {
        if (Building == null)
            return;

        if (Building.buildingType == eBuildingType.BRAWL_MERMAID)
        {
            GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.LEAGUE_MENU);
        }

    }
}
