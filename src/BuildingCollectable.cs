using UnityEngine;

/// <summary>
/// Building that fills up with a resource at the per-hour production speed its level gives, up to
/// its item storage space, while it stands in the player's stronghold. RequestCollect hands out the
/// whole units gathered so far.
/// </summary>
public class BuildingCollectable : Building
{
	private float productionTimer;

	protected override void Update()
	{
		base.Update();

		GameManager gameManager = GameManager.Instance;
		if (gameManager == null || gameManager.CurrentLevel == null || gameManager.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
			return;

		if (!HasData || Upgrading)
			return;

		// Produces once a second.
		productionTimer += Time.deltaTime;
		if (productionTimer < 1f)
			return;

		Produce(productionTimer);
		productionTimer = 0f;
	}

	/// <summary>
	/// Resource per hour at the building's current level.
	/// </summary>
	public virtual float GetProductionPerHour()
	{
		if (BuildingManager.Instance == null)
			return 0f;
		return BuildingManager.Instance.GetResourceProductionSpeed(buildingType, Level);
	}

	/// <summary>
	/// Adds what the given seconds produce, capped at the storage space. Returns the amount added.
	/// </summary>
	public float Produce(float seconds)
	{
		if (!HasData || seconds <= 0f)
			return 0f;

		float before = Data.ItemAmount;
		Data.ItemAmount = Accumulate(before, GetProductionPerHour(), seconds, Data.ItemStorageSpace);
		return Data.ItemAmount - before;
	}

	/// <summary>
	/// Amount after producing for the given seconds at perHour, capped at storage. An amount
	/// already over the cap is kept, never cut.
	/// </summary>
	public static float Accumulate(float amount, float perHour, float seconds, int storage)
	{
		if (seconds <= 0f || perHour <= 0f)
			return amount;

		float produced = amount + seconds * perHour / 3600f;
		return Mathf.Max(amount, Mathf.Min(produced, (float)storage));
	}

	/// <summary>
	/// Whole units in the amount; they are taken out and the fraction stays.
	/// </summary>
	public static int TakeWholeUnits(ref float amount)
	{
		int whole = Mathf.FloorToInt(amount);
		if (whole <= 0)
			return 0;
		amount -= whole;
		return whole;
	}

	/// <summary>
	/// Takes the whole units out of the building; the fraction stays for the next collect.
	/// </summary>
	public override int RequestCollect()
	{
		if (!HasData)
			return 0;

		float stored = Data.ItemAmount;
		int amount = TakeWholeUnits(ref stored);
		if (amount <= 0)
			return 0;

		Data.ItemAmount = stored;
		// Saved only inside a loaded level.
		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
			UpdateData();
		return amount;
	}
}
