using UnityEngine;

/// <summary>
/// Rum producer, a resource building like the raid camp (the raid and the reminders read it as
/// one); its CollectRum pickup collects from it.
/// </summary>
public class BuildingDistillery : ResourceBuilding
{
	/// <summary>
	/// Takes the whole units out; the fraction stays for the next collect.
	/// </summary>
	public override int RequestCollect()
	{
		float stored = Data.ItemAmount;
		int amount = BuildingCollectable.TakeWholeUnits(ref stored);
		if (amount > 0)
		{
			Data.ItemAmount = stored;
			RemoveCollectible();
			// Saved only inside a loaded level.
			if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
				UpdateData();
		}
		return amount;
	}

	protected override CollectibleType GetCollectibleType()
	{
		return CollectibleType.Rum;
	}
}
