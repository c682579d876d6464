/*
 * Accumulates a stored resource over time for a building in the player's stronghold, and raises a
 * collect button once enough has built up. Update advances about once a second, gated by
 * Data.ItemGenNextTime. On each tick it measures the elapsed time, pushes that timestamp forward,
 * adds production scaled by the overridable GetBuff, and clamps the total to storage space. A
 * threshold of 6.5% of storage drives the button, CanCollectResources and the
 * time-until-collectable estimate. This class owns the button and a lazily created boost particle,
 * and it destroys the button together with the building.
 */
using DeltaDNA;
using UnityEngine;

public class ResourceBuilding : Building
{
	protected bool indicatorDisplayed = false;
    protected GameObject collectible;
	protected CollectResource collectibleScript;

	public string buffParticleName = "Particles/Misc/ProductionBoostParticle";
	protected ParticleSystem _buffParticle;
	/// <summary>
	/// The particle is created on the first read; if the prefab fails to load, every later read
	/// retries the load and returns null.
	/// </summary>
	private ParticleSystem buffParticle
	{
		get
		{
			if (_buffParticle == null)
				LoadBuffParticle();
			return _buffParticle;
		}
	}

	private void LoadBuffParticle()
	{
		var prefab = Resources.Load(buffParticleName);
		if (prefab)
		{
			var go = Instantiate(prefab) as GameObject;
			var tf = go.transform;
			tf.parent = cachedTransform;
			tf.localPosition = Vector3.zero;
			tf.localRotation = Quaternion.identity;
			_buffParticle = go.GetComponentInChildren<ParticleSystem>();
		}
	}

	public override void Start()
	{
		base.Start ();
		
		indicatorDisplayed = false;
	}

    public override void OnDestroy() {
        base.OnDestroy();
        
        RemoveCollectible();
    }
    
    /// <summary>
    /// Both references are cleared even when the object is already gone, so the null checks in
    /// Update can create a fresh button.
    /// </summary>
    protected void RemoveCollectible() {
        if (collectible) {
            Destroy(collectible);
        }
        collectible = null;
        collectibleScript = null;
    }

	protected override void Update()
	{
		base.Update();

		// Only collect resources in the home base.
		var gameManager = Singleton<GameManager>.Instance;
		// Outside the stronghold level this returns early, so neither the particles nor production
		// update there.
		if (gameManager == null ||
			gameManager.CurrentLevel == null ||
			gameManager.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
			return;

		// update particles
		if (buffParticle)
		{
			var buff = GetBuff();
			// The particle plays only while GetBuff exceeds 1; the base version returns 1, so the
			// particle shows only in subclasses that override GetBuff.
			if (buff > 1)
			{
				if (!buffParticle.isPlaying)
					buffParticle.Play();
			}
			else
			{
				if (buffParticle.isPlaying)
					buffParticle.Stop();
			}
		}

		if (Data == null)
			return;

		// Production pauses while the building is being moved or upgraded, and until the next
		// one-second tick is due.
		if (BuildingManager.Instance.IsBuildingBeingMoved(this) || Upgrading ||
		NetworkManager.Now < Data.ItemGenNextTime)
			return;

		// Elapsed time is read before ItemGenNextTime is moved forward, because
		// GetTimeSinceCollected measures from the old value.
		var timeSinceCollected = GetTimeSinceCollected();
		Data.ItemGenNextTime = NetworkManager.Now.AddSeconds(1);
		UpdateData();

		// Min caps the total at storage; for example, with storage 1000, an amount of 990 and a
		// gain of 20, the total becomes 1000.
		if (Data.ItemAmount <= Data.ItemStorageSpace)
		{
			Data.ItemAmount = Mathf.Min(Data.ItemAmount + CalculateAvailableResource(timeSinceCollected, true), Data.ItemStorageSpace);

			// add a collectible button if we have enough resource and there is not already a button displayed
			if (collectible == null && ShouldShowIndicator())
			{
				var worldPos = cachedTransform.position;
				var screenPos = ToolKit.GetPositionOnScreen(worldPos + Vector3.up * 3.5f);
				collectible = GUIManager.Instance.AddCollectable(screenPos);
				if (collectible != null)
				{
					collectibleScript = collectible.GetComponent<CollectResource>();
					if (collectibleScript != null)
					{
						collectibleScript.OwnerBuilding = this;
						collectibleScript.SetType(GetCollectibleType());
					}
					else
						RemoveCollectible();
				}
			}
		}
	}

	private bool ShouldShowIndicator()
	{
		if (TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
	    {
	        return false;
	    }
		
		// As an example of the threshold, storage of 1000 needs at least 65 stored before the
		// button appears.
		return Data.ItemAmount >= Data.ItemStorageSpace * 0.065f &&
			collectible == null;
	}

	internal bool CanCollectResources()
	{
		return Data.ItemAmount >= Data.ItemStorageSpace * 0.065f;
	}

	public float GetUncollectedResourceAmount()
	{
		return CalculateAvailableResource(GetTimeSinceCollected(), false);
	}
	
	private float CalculateAvailableResource(float secondsSinceCollected, bool buffed)
	{
		// Calculate how much resource has gathered
		var productionRate = BuildingManager.Instance.GetResourceProductionSpeed(buildingType, Level) / 60f / 60f;
		if (buffed)
		{
			var buff = GetBuff();
			productionRate *= buff;
		}
		return secondsSinceCollected * productionRate;
	}

	public float CaculateWhenAvailbleCellect()
	{
		var productionRate = BuildingManager.Instance.GetResourceProductionSpeed(buildingType, Level) / 60f / 60f;
		// The unbuffed seconds left until the collect threshold: with storage 1000, amount 35 and
		// 360 per hour (0.1 per second), 30 units remain, which gives 300 seconds.
		var remainingResource = Data.ItemStorageSpace * 0.065f - Data.ItemAmount;
		if (remainingResource <= 0)
			return 0f;
		return remainingResource / productionRate;
	}
	
	protected virtual float GetBuff()
	{
		return 1f;
	}
	
	private float GetTimeSinceCollected()
	{
		// Update sets ItemGenNextTime to now plus one second, so at the next tick diff is near
		// zero and adding 1 yields the second that passed; a tick that runs 0.2 seconds late gives
		// 1.2 seconds.
		var diff = NetworkManager.Now - Data.ItemGenNextTime;

		// diff is between -1 and 1 sec ahead, so must add a second to prevent negative production rate
		var timeDiff = (float)diff.TotalSeconds + 1f;

		return timeDiff;
	}

	protected virtual CollectibleType GetCollectibleType()
	{
		return CollectibleType.Gold;
	}

    protected override void StartUpgrade(bool bAddScaffold)
    {
        // Upgrade requests are ignored while buildable is false.
        if (buildable == false)
            return;
        base.StartUpgrade(bAddScaffold);
    }

	#region Implementation of IValuedGameObject

	public override float GetValueMin()
	{
		return 0f;
	}

	public override float GetValueMax()
	{
		// The valued range runs from 0 to storage space, and the stored amount is the current
		// value.
		return Data.ItemStorageSpace;
	}

	public override float GetValueCurrent()
	{
		return Data.ItemAmount;
	}

	#endregion
}
