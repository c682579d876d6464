/*
 * A collect button placed over a resource building; its owner and type are set from outside. A tap
 * routes to the gold or rum path. Each path refuses while all storages of that kind are full.
 * Otherwise it hands the building's collect request to the game manager, plays a sound, shows the
 * amount actually stored, counts it for missions, and destroys the button.
 */
using UnityEngine;

/// <summary>
/// Collect button shown above a resource building once enough has been produced. Tapping it
/// moves the building's stock into the player's gold or rum, as far as storage allows, and
/// removes the button.
/// </summary>
public class CollectResource : MonoBehaviour
{
	public UISprite icon;

	private ResourceBuilding ownerBuilding;
	private CollectibleType type = CollectibleType.Gold;

	public ResourceBuilding OwnerBuilding
	{
		get { return ownerBuilding; }
		set { ownerBuilding = value; }
	}

	public CollectibleType Type
	{
		get { return type; }
	}

	public void SetType(CollectibleType collectibleType)
	{
		type = collectibleType;
		if (icon != null)
			icon.spriteName = GetIconName();
	}

	private string GetIconName()
	{
		// Every type other than Rum shows the gold icon.
		return type == CollectibleType.Rum ? "Rum_128px" : "Gold_128px";
	}

	void OnClick()
	{
		if (type == CollectibleType.Rum)
			CollectRum();
		else
			CollectGold();
	}

	public void CollectGold()
	{
		// With no owner the tap does nothing, and the button stays.
		if (ownerBuilding == null)
			return;

		// When storage is full the button is kept, so the player can tap again after making room.
		if (BuildingManager.Instance.AreGoldStoragesFull())
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("TITANIUM_STORAGE_FULL", "Sheet1"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}

		// AddGold answers what storage actually took.
		int collected = DeltaDNA.Singleton<GameManager>.Instance.AddGold(ownerBuilding.RequestCollect(), false);
		AudioManager.sharedInstance.PlaySound("SFX/pick_up_money");
		// The floating number and the mission stat only appear for a positive amount that was
		// stored.
		if (collected > 0)
		{
			GUIManager.Instance.ShowCollectMessage3D(collected, GetIconName(), ownerBuilding.cachedTransform.position, new Color(0.9294118f, 0.9568628f, 0.1333333f));
			MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, collected);
		}
		// Once storage was not full, the button goes even if nothing was stored.
		Destroy(gameObject);
	}

	public void CollectRum()
	{
		if (ownerBuilding == null)
			return;

		if (BuildingManager.Instance.AreRumStoragesFull())
		{
			GUIManager.Instance.ShowImportantMessage(Language.Get("PLASMA_STORAGE_FULL", "Sheet1"), ShowMeHowManager.ShowMeHow.NONE, eBuildingType.NONE);
			return;
		}

		int collected = DeltaDNA.Singleton<GameManager>.Instance.AddRum(ownerBuilding.RequestCollect(), false);
		AudioManager.sharedInstance.PlaySound("SFX/collect_rum");
		if (collected > 0)
		{
			GUIManager.Instance.ShowCollectMessage3D(collected, GetIconName(), ownerBuilding.cachedTransform.position, new Color(0.9176471f, 0.3960784f, 0.03921569f));
			MissionManager.Instance.IncStat(MissionManager.StatsTypes.RUM_COLLECTED, collected);
		}
		Destroy(gameObject);
	}
}
