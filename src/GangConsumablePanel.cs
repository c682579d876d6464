using UnityEngine;

/// <summary>
/// Slot of the Mad Alchemist's gang list: a gang consumable the player holds (its picture and
/// name) or an empty slot.
/// </summary>
public class GangConsumablePanel : MonoBehaviour
{
	public UISprite image;
	public UILabel nameLabel;
	public GameObject itemObject;
	public GameObject emptyObject;

	public void ShowItem(PowerupType type)
	{
		if (image)
		{
			image.spriteName = UnitManager.Instance.GetConsumableSprite(type);
		}
		if (nameLabel)
		{
			nameLabel.text = Language.Get("CONSUMABLE_" + type.ToString().ToUpper(), "Text");
		}
		SetShown(true);
	}

	public void ShowEmpty()
	{
		SetShown(false);
	}

	private void SetShown(bool hasItem)
	{
		if (itemObject)
		{
			NGUITools.SetActive(itemObject, hasItem);
		}
		if (emptyObject)
		{
			NGUITools.SetActive(emptyObject, !hasItem);
		}
	}
}
