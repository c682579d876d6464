using UnityEngine;

/// <summary>
/// Indicator over a building telling that a gang mate donated a consumable: its picture and the
/// giver's name. A tap collects it (hides the indicator) and opens the building's gang tab.
/// </summary>
public class GangConsumableIndicator : MonoBehaviour
{
	public UISprite image;
	public UILabel nameLabel;

	internal Transform ownerBuilding;
	internal GangConsumableIndicatorHandler handler;

	public void Init(PowerupType type, string giverName)
	{
		if (image && UnitManager.Instance != null)
		{
			image.spriteName = UnitManager.Instance.GetConsumableSprite(type);
		}
		if (nameLabel)
		{
			nameLabel.text = giverName;
		}
	}

	void OnClick()
	{
		if (handler != null)
		{
			handler.HideIndicator();
		}
		Building building = ownerBuilding != null ? ownerBuilding.GetComponent<Building>() : null;
		if (building != null)
		{
			BuildingPanel panel = building.OpenBuildingPanel(2);
			BuildingMadAlchemist alchemist = panel != null ? panel.GetComponentInChildren<BuildingMadAlchemist>() : null;
			if (alchemist != null)
			{
				alchemist.SelectCategory(PowerupCategory.Gang);
			}
		}
	}
}
