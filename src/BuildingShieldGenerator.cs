/*
 * Building that projects a shield over buildings within its range. Live generators are tracked in
 * a static list shared by all instances. Start registers the generator, caches the range from its
 * building and hooks BuildingManager and BuildingMoved events, while OnDestroy and
 * OnGeneratorDestroyed remove it. Shield visuals are left to listeners of the static
 * onInitShields, onUpdateShields, onSetHighlight and onGeneratorDestroyed events, which fire on
 * registration, list changes, loading, upgrades and moves. CheckShieldStatus tells one shielded
 * building whether any live generator covers it and the highest shield hit points among those that
 * do.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BuildingShieldGenerator : Building 
{
	/// <summary>
	/// Raised for a generator when it registers, and for every registered generator while a replay
	/// is loading.
	/// </summary>
	internal static System.Action<BuildingShieldGenerator> onInitShields;
	internal static System.Action onUpdateShields;
	internal static System.Action<bool> onSetHighlight;
    internal static System.Action onGeneratorDestroyed;

	public GameObject shieldPrefab1x1;
	public GameObject shieldPrefab2x2;
	public GameObject shieldPrefab3x3;
	public GameObject shieldPrefab4x4;
	public GameObject shieldPrefab5x5;
	public GameObject shieldPrefab6x6;
	public GameObject shieldPrefab5x6;

	public GameObject shieldHitPrefab1x1;
	public GameObject shieldHitPrefab2x2;
	public GameObject shieldHitPrefab3x3;
	public GameObject shieldHitPrefab4x4;
	public GameObject shieldHitPrefab5x5;
	public GameObject shieldHitPrefab6x6;
	public GameObject shieldHitPrefab5x6;

	public GameObject shieldHighlightPrefab1x1;
	public GameObject shieldHighlightPrefab2x2;
	public GameObject shieldHighlightPrefab3x3;
	public GameObject shieldHighlightPrefab4x4;
	public GameObject shieldHighlightPrefab5x5;
	public GameObject shieldHighlightPrefab6x6;
	public GameObject shieldHighlightPrefab5x6;

	public GameObject shieldExlosionPrefab1x1;
	public GameObject shieldExlosionPrefab2x2;
	public GameObject shieldExlosionPrefab3x3;
	public GameObject shieldExlosionPrefab4x4;
	public GameObject shieldExlosionPrefab5x5;
	public GameObject shieldExlosionPrefab6x6;
	public GameObject shieldExlosionPrefab5x6;

	/// <summary>
	/// Cached from the building's GetRange in Start and after upgrades, and read by
	/// CheckShieldStatus.
	/// </summary>
	protected float shieldRange = 0.0f;
	/// <summary>
	/// Makes OnGeneratorDestroyed remove the generator and raise its event only once.
	/// </summary>
	protected bool generatorDestroyed = false;

	/// <summary>
	/// The Building whose range, destruction and upgrades drive this generator. It defaults to the
	/// Building component on this object.
	/// </summary>
	internal Building shieldBuilding;

	/// <summary>
	/// Shared by every generator: Start adds to it and RemoveGenerator removes from it.
	/// </summary>
	protected static List<BuildingShieldGenerator> shieldGenerators = new List<BuildingShieldGenerator>();
	protected static bool shieldActive = false;

	private void OnDestroy() 
    {
        base.OnDestroy();

		RemoveGenerator();

		BuildingMoved.onMove -= OnBuildingMoved;
		BuildingManager.onBuildingDestroyed -= OnGeneratorDestroyed;
		BuildingManager.onBuildingsLoadedReplay -= ShowGenerators;
		if(shieldBuilding != null) {
			shieldBuilding.onUpgradeFinished -= ShieldUpgraded;
		}
	}

	/// <summary>
	/// Listeners are told to refresh only if this generator was actually in the list, so a repeated
	/// removal raises nothing.
	/// </summary>
	private void RemoveGenerator() {

		if(shieldGenerators.Contains(this))
		{
			shieldGenerators.Remove(this);

			if(onUpdateShields != null) {
				onUpdateShields();
			}
		}
	}

	private void Start()
	{
		base.Start();

		BuildingManager.onBuildingUpgraded += ShieldUpgraded;
		BuildingManager.onBuildingsLoaded += ShowGenerators;
		BuildingManager.onBuildingsLoadedReplay += ShowGenerators;
		BuildingManager.onBuildingDestroyed += OnGeneratorDestroyed;

		if(shieldBuilding == null)
			shieldBuilding = this.GetComponent<Building>();
        if (shieldBuilding != null)
		    shieldRange = shieldBuilding.GetRange();
		shieldGenerators.Add(this);

		BuildingMoved.onMove += OnBuildingMoved;

		if (onInitShields != null) {
			onInitShields(this);
		}

		// If the generator starts while its building is already being moved, the move highlight is
		// applied at once instead of waiting for the next BuildingMoved event.
		if(BuildingManager.Instance != null && BuildingManager.Instance.IsBuildingBeingMoved(this)) {
			OnBuildingMoved(true, this);
		}
	}

	void ShowGenerators(bool status = true) {

        // During a replay, onInitShields is raised again for every registered generator before the
        // update below.
        if (ReplayManager.Instance != null && ReplayManager.Instance.IsReplaying() && onInitShields != null && shieldGenerators.Count > 0) { 
            foreach (BuildingShieldGenerator building in shieldGenerators)
            {
                onInitShields(building);
            }

        }

        LevelType levelType = GameManager.Instance.CurrentLevel.LevelType;
	
        if (shieldGenerators.Count > 0 && onUpdateShields != null)
        {
            onUpdateShields();
        }
	}

	internal static BuildingShieldGenerator GetGenerator() {
		// Returns the first registered generator, or null when none is registered or that entry is
		// a destroyed object.
		if(shieldGenerators.Count == 0 || shieldGenerators[0] == null) {
			return null;
		}
		return shieldGenerators[0];
	}

    internal void OnGeneratorDestroyed(Building building) {
		if(shieldBuilding == building && !generatorDestroyed) {
			generatorDestroyed = true;
			RemoveGenerator();
			
			if(onGeneratorDestroyed != null) {
				onGeneratorDestroyed();
			}
		}
	}

	/// <summary>
	/// Distance runs from each generator to the closest point on the shielded building's bounds,
	/// not to its centre. Upgrading generators count only when includeConstructing is true.
	/// Example: generators with range 10 and 6 at distances 8 and 4 both cover the building, and
	/// maxHP is the larger of their two maxShieldHitPoints.
	/// </summary>
	internal static Tuple<bool, int> CheckShieldStatus(ShieldBuilding shieldedBuilding, bool includeConstructing = false) {
		bool shieldActive = false;
		int maxHP = 0;

		for(int i = shieldGenerators.Count - 1; i >= 0; --i) {
			if(shieldGenerators[i] != null && !shieldGenerators[i].shieldBuilding.Destroyed) {
				if (includeConstructing || !shieldGenerators[i].Upgrading)
				{
					float distance = 0;
                    distance = Vector3.Distance(shieldedBuilding.colliderBounds.ClosestPoint(shieldGenerators[i].transform.position), shieldGenerators[i].transform.position);

					// The comparison is strict, so a building exactly at the range edge is not
					// covered.
					if(shieldGenerators[i].shieldRange > distance) {
						shieldActive = true;

						if(maxHP < shieldGenerators[i].maxShieldHitPoints) {
							maxHP = shieldGenerators[i].maxShieldHitPoints;
						}
					}
				}
			}
		}

		return new Tuple<bool, int>(shieldActive, maxHP);
	}


	/// <summary>
	/// Moving this generator's own building toggles its highlight. When any other building stops
	/// moving, the highlight is cleared and the shields refreshed. Nothing happens without an
	/// onSetHighlight listener.
	/// </summary>
	private void OnBuildingMoved(bool moved, Building building) {
		
		if(onSetHighlight != null) {
			if(building == shieldBuilding) {
				onSetHighlight(moved);

			} else if(!moved) {
				onSetHighlight(false);

				if(onUpdateShields != null) {
					onUpdateShields();
				}
			}
		}
	}
	/// <summary>
	/// Refreshes the cached range and the shields only for this generator's own building; upgrades
	/// of other buildings are ignored.
	/// </summary>
	private void ShieldUpgraded(Building building)
	{
		if (shieldBuilding != null && shieldBuilding == building)
		{
			shieldRange = shieldBuilding.GetRange();
			ShowGenerators();
		} 
	}


}
