/*
 * Draws and tracks a shield bubble around one building, driven by static events from the shield
 * generator and by building moves and upgrades. Callbacks subscribe in Awake. OnInitShields runs
 * once per instance: it records the generator as prefab source, measures the building's footprint,
 * and lets GetPrefabs choose size-matched shield, hit, highlight and explosion prefabs.
 * UpdateShields and SetHighlight ask BuildingShieldGenerator.CheckShieldStatus whether the
 * building is covered, then show or hide their objects. When coverage is lost, DestroyShield
 * zeroes the building's shield, unsubscribes, and plays the explosion before removing every effect
 * object.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// ExecuteInEditMode makes Awake and OnDestroy run in the editor as well, so the subscriptions
/// happen there too.
/// </summary>
[ExecuteInEditMode]
public class ShieldBuilding : MonoBehaviour
{
	public Building thisBuilding;
	
	private BuildingShieldGenerator prefabSource;
	
	private Task explosionRoutine;
	
	private GameObject shieldHighlightPrefab;
	private GameObject highlightObject;
	
	private GameObject shieldPrefab;
	private GameObject shieldObject;

	private GameObject shieldHitPrefab;
	private GameObject shieldHitObject;

	private GameObject shieldExlosionPrefab;
	private GameObject shieldExplosionObject;
	
	private Collider buildingCollider;
    /// <summary>
    /// These default bounds are a 2-unit cube at the origin, used until OnInitShields or a move
    /// event copies the real collider bounds.
    /// </summary>
    internal Bounds colliderBounds = new Bounds(Vector3.zero, Vector3.one*2);

	/// <summary>
	/// This flag lets RemoveCallbacks, which both DestroyShield and OnDestroy reach, unsubscribe
	/// only once.
	/// </summary>
	private bool callbacksAdded = false;

	private bool hitting = false;
	private bool initialized = false;

    /// <summary>
    /// Holds the footprint as the rounded collider size on x (First) and z (Second); it stays null
    /// until measured, and GetPrefabs does nothing while it is null.
    /// </summary>
    private Tuple<int, int> shieldSize = null;

    void Awake()
    {
        AddCallbacks();
    }
    
    void OnDestroy()
    {
        RemoveCallbacks();
        RemoveParticles();
    }

    

	void AddCallbacks()
	{
		BuildingShieldGenerator.onUpdateShields += new Action(UpdateShields);
		BuildingShieldGenerator.onSetHighlight += new Action<bool>(SetHighlight);
		BuildingShieldGenerator.onGeneratorDestroyed += new Action(OnGeneratorDestroyed);

		BuildingShieldGenerator.onInitShields += new Action<BuildingShieldGenerator>(OnInitShields);

		BuildingMoved.onMove += new Action<bool, Building>(OnBuildingMoved);
		BuildingManager.onBuildingUpgraded += new Action<Building>(OnBuildingUpgrade);

		callbacksAdded = true;
	}

	/// <summary>
	/// Removing freshly created delegates works because delegate equality compares target and
	/// method, so they match the ones added in AddCallbacks.
	/// </summary>
	void RemoveCallbacks()
	{
		if (callbacksAdded)
		{
			BuildingShieldGenerator.onUpdateShields -= new Action(UpdateShields);
			BuildingShieldGenerator.onSetHighlight -= new Action<bool>(SetHighlight);
			
			BuildingShieldGenerator.onInitShields -= new Action<BuildingShieldGenerator>(OnInitShields);

			BuildingShieldGenerator.onGeneratorDestroyed -= new Action(OnGeneratorDestroyed);
			
			BuildingMoved.onMove -= new Action<bool, Building>(OnBuildingMoved);
			BuildingManager.onBuildingUpgraded -= new Action<Building>(OnBuildingUpgrade);
			callbacksAdded = false;
		}
	}

	void OnInitShields(BuildingShieldGenerator building)
	{   
        // Static events can still call this handler after the component is destroyed; Unity's
        // overloaded == reports the instance as null then, so the handler exits.
        if (this == null) { return; }

		if (building == null)
		{
			return;
		}

		// Only the first generator to initialize this instance is kept as the prefab source.
		if (initialized)
		{
			return;
		}

		initialized = true;

		prefabSource = building;

        if (thisBuilding == null)
        {
            thisBuilding = this.GetComponent<Building>();
        }

        if (shieldSize == null && thisBuilding != null && thisBuilding.cachedCollider != null)
        {
            // For example, collider bounds of 2.9 by 3.1 round to (3, 3), which selects the 3x3
            // prefabs.
            shieldSize = new Tuple<int, int>(Mathf.RoundToInt(thisBuilding.cachedCollider.bounds.size.x), Mathf.RoundToInt(thisBuilding.cachedCollider.bounds.size.z));
        }

        if (buildingCollider == null)
        {
            buildingCollider = this.GetComponent<Collider>();
        }

        if (buildingCollider != null)
        {
            colliderBounds = buildingCollider.bounds;
        }

        GetPrefabs();
    }

	void RemoveParticles()
	{
		if (highlightObject != null)
		{
			Destroy(highlightObject);
		}
		
		if (shieldObject != null)
		{
			Destroy(shieldObject);
		}

		if (shieldHitObject != null)
		{
			Destroy(shieldHitObject);
		}

		if (shieldExplosionObject != null)
		{
			Destroy(shieldExplosionObject);
		}
	}

	void GetPrefabs()
	{
		if (prefabSource == null || shieldSize == null)
		{
			return;
		}

        // The x size alone picks the set, except at 5, where z tells 5x5 from 5x6; a size of 5
        // with any other z leaves the prefabs unchanged. Sizes of 6 and above, 0 and negative
        // values fall through to the 6x6 set.
        switch (shieldSize.First)
        { 
            case 1: // 1x1
                shieldPrefab = prefabSource.shieldPrefab1x1;
                shieldHitPrefab = prefabSource.shieldHitPrefab1x1;
                shieldHighlightPrefab = prefabSource.shieldHighlightPrefab1x1;
                shieldExlosionPrefab = prefabSource.shieldExlosionPrefab1x1;
                break;

            case 2: // 2x2
                shieldPrefab = prefabSource.shieldPrefab2x2;
                shieldHitPrefab = prefabSource.shieldHitPrefab2x2;
                shieldHighlightPrefab = prefabSource.shieldHighlightPrefab2x2;
                shieldExlosionPrefab = prefabSource.shieldExlosionPrefab2x2;
                break;

            case 3: // 3x3
                shieldPrefab = prefabSource.shieldPrefab3x3;
                shieldHitPrefab = prefabSource.shieldHitPrefab3x3;
                shieldHighlightPrefab = prefabSource.shieldHighlightPrefab3x3;
                shieldExlosionPrefab = prefabSource.shieldExlosionPrefab3x3;
                break;

            case 4: // 4x4
                shieldPrefab = prefabSource.shieldPrefab4x4;
                shieldHitPrefab = prefabSource.shieldHitPrefab4x4;
                shieldHighlightPrefab = prefabSource.shieldHighlightPrefab4x4;
                shieldExlosionPrefab = prefabSource.shieldExlosionPrefab4x4;
                break;

            case 5:
                if (shieldSize.Second == 5)
                {
                    shieldPrefab = prefabSource.shieldPrefab5x5;
                    shieldHitPrefab = prefabSource.shieldHitPrefab5x5;
                    shieldHighlightPrefab = prefabSource.shieldHighlightPrefab5x5;
                    shieldExlosionPrefab = prefabSource.shieldExlosionPrefab5x5;
                }
                else if (shieldSize.Second == 6)
                {
                    shieldPrefab = prefabSource.shieldPrefab5x6;
                    shieldHitPrefab = prefabSource.shieldHitPrefab5x6;
                    shieldHighlightPrefab = prefabSource.shieldHighlightPrefab5x6;
                    shieldExlosionPrefab = prefabSource.shieldExlosionPrefab5x6;
                }
                break;
            case 6:// 6x6
            default:
                shieldPrefab = prefabSource.shieldPrefab6x6;
                shieldHitPrefab = prefabSource.shieldHitPrefab6x6;
                shieldHighlightPrefab = prefabSource.shieldHighlightPrefab6x6;
                shieldExlosionPrefab = prefabSource.shieldExlosionPrefab6x6;
                break;
        }
    }

	void SetHighlight(bool status)
	{
		if (this == null)
		{
			return;
		}

		// The default means not covered, so calling with false hides the highlight.
		var shieldStatus = new Tuple<bool, int>(false, 0);

		if (status)
		{
			shieldStatus = BuildingShieldGenerator.CheckShieldStatus(this, true);
		}

		// The highlight is created once and reused; later calls only resync its position and
		// rotation with the building.
		if (shieldStatus.First && shieldHighlightPrefab != null)
		{
			if (highlightObject == null)
			{
				highlightObject = Instantiate(shieldHighlightPrefab) as GameObject;
				if (highlightObject != null)
				{
					highlightObject.transform.parent = transform;
					highlightObject.transform.position = transform.position;
					highlightObject.transform.position = transform.position;
				}
			}
			else
			{
				if (highlightObject != null)
				{
					highlightObject.transform.position = transform.position;
					highlightObject.transform.rotation = transform.rotation;
				}
			}
		}

		// The bubble is hidden during highlighting, and the highlight shows only when the check
		// reports coverage.
		NGUITools.SetActive(shieldObject, false);
		NGUITools.SetActive(highlightObject, shieldStatus.First);
	}

	void UpdateShields()
	{
        if (this == null || !thisBuilding) { return; }

        var shieldStatus = BuildingShieldGenerator.CheckShieldStatus(this, false);
		
		// Once the shield is destroyed, this method changes nothing.
		if (thisBuilding.shieldDestroyed)
		{
			return;
		}

		// The bubble is created lazily at the building and parented to it; after that it is only
		// repositioned.
		if (shieldStatus.First && shieldPrefab != null)
		{
			if (shieldObject == null)
			{
				shieldObject = Instantiate(shieldPrefab) as GameObject;
				shieldObject.transform.position = transform.position;
				shieldObject.transform.rotation = transform.rotation;
				shieldObject.transform.parent = transform;
			}
			else
			{
				shieldObject.transform.position = transform.position;
				shieldObject.transform.rotation = transform.rotation;
			}
		}

        if (thisBuilding)
        {
            // Copies the result onto the building, the coverage flag and the amount from the
            // second value, then shows the bubble only when covered and always hides the
            // highlight.
            thisBuilding.hasShield = shieldStatus.First;
            thisBuilding.SetShieldAmount(shieldStatus.Second);

            NGUITools.SetActive(shieldObject, shieldStatus.First);
            NGUITools.SetActive(highlightObject, false);
        }
    }

	void OnGeneratorDestroyed()
	{
        if (this == null) { return; }

		// Only a building with a live shield reacts here; if the generator event leaves it
		// uncovered, its shield breaks.
		if (thisBuilding == null || thisBuilding.shieldDestroyed || !thisBuilding.hasShield)
		{
			return;
		}

		var shieldStatus = BuildingShieldGenerator.CheckShieldStatus(this, false);	
		if (!shieldStatus.First)
		{
			DestroyShield();   // broken shield
		}
	}

    internal void DestroyShield()
    {
        if (this == null) { return; }

        // Every call after the first returns here.
        if (thisBuilding.shieldDestroyed)
        {
            return;
        }

        thisBuilding.SetShieldAmount(0);
        thisBuilding.shieldDestroyed = true;

        NGUITools.SetActive(shieldObject, false);
        NGUITools.SetActive(highlightObject, false);
        NGUITools.SetActive(shieldHitObject, false);

        // Unsubscribing keeps later generator, move and upgrade events from bringing the shield
        // back.
        RemoveCallbacks();

        explosionRoutine = new Task(ShieldExplosionEffect());
    }

	IEnumerator ShieldExplosionEffect()
	{
        if (this == null || !thisBuilding) { yield break; }

		// With an explosion prefab, the explosion object stays for 5 seconds before it is hidden;
		// without one, cleanup follows straight away.
		if (shieldExlosionPrefab != null)
		{
			if (shieldExplosionObject == null)
			{
				shieldExplosionObject = Instantiate(shieldExlosionPrefab) as GameObject;
                shieldExplosionObject.transform.position = transform.position;
                shieldExplosionObject.transform.rotation = transform.rotation;
                shieldExplosionObject.transform.parent = transform;
			}

			yield return new WaitForSeconds(5f);
		}

		NGUITools.SetActive(shieldExplosionObject, false);

		// One frame passes before RemoveParticles destroys every effect object, the explosion
		// included.
		yield return null;

		RemoveParticles();
	}
	
	internal void ShieldHit()
	{
        // The hitting flag blocks overlapping effects, so a hit that arrives during the 0.5-second
        // flash is ignored.
        if (thisBuilding != null && hitting == false)
        {
			StartCoroutine(ShieldHitEffect());
		}
	}

	IEnumerator ShieldHitEffect()
	{
		hitting = true;

		yield return null;
		
		if (shieldHitPrefab != null)
		{
			if (shieldHitObject == null)
			{
				shieldHitObject = Instantiate(shieldHitPrefab) as GameObject;
				// A newly created hit object is placed and parented one frame after instantiation.
				yield return null;
                shieldHitObject.transform.position = transform.position;
                shieldHitObject.transform.rotation = transform.rotation;
                shieldHitObject.transform.parent = transform;
			}
			else
			{
			    shieldHitObject.transform.position = transform.position;
			    shieldHitObject.transform.rotation = transform.rotation;
			}

			NGUITools.SetActive(shieldHitObject, true);
			
			yield return new WaitForSeconds(0.5f);
			
			NGUITools.SetActive(shieldHitObject, false);
		}

		// The flag resets only after the flash ends, which re-enables hits.
		hitting = false;

		yield return null;
	}

	void OnBuildingMoved(bool status, Building building)
	{   
        if (this == null) { return; }

        // A move event can arrive before any generator has initialized this instance, so it
        // initializes from the current generator, and it stops here if that fails.
        if (!initialized)
        {
			var generator = BuildingShieldGenerator.GetGenerator();
			OnInitShields(generator);
			
            if (!initialized) return;
        }

        if (buildingCollider != null)
        {
            colliderBounds = buildingCollider.bounds;
        }

        // Every move event refreshes colliderBounds, but only a move of this building acts on the
        // shield: true shows the highlight and false rebuilds the shield.
        if (thisBuilding != null && building == thisBuilding)
        {
			if (status)
			{
				SetHighlight(status);
			}

			if (!status)
			{
				UpdateShields();
			}
		}
	}

    void OnBuildingUpgrade(Building building)
    {
        if (this == null) { return; }

        if (thisBuilding != null && thisBuilding.cachedCollider != null)
        {
            var newSize = new Tuple<int, int>(Mathf.RoundToInt(thisBuilding.cachedCollider.bounds.size.x), Mathf.RoundToInt(thisBuilding.cachedCollider.bounds.size.z));
            // When the rounded footprint changes, the effect objects are destroyed so that the
            // next UpdateShields creates them from the new size's prefabs; a hit object still
            // mid-flash is left to its coroutine.
            if (shieldSize != null && (shieldSize.First != newSize.First || shieldSize.Second != newSize.Second))
            {
                if (shieldObject != null) { Destroy(shieldObject); shieldObject = null; }
                if (highlightObject != null) { Destroy(highlightObject); highlightObject = null; }
                if (shieldHitObject != null && !hitting) { Destroy(shieldHitObject); shieldHitObject = null; }
            }
            shieldSize = newSize;
        }

        // Prefabs are picked again on every upgrade event, even one for another building, but the
        // shield is rebuilt only when this building was upgraded.
        GetPrefabs();

        if (thisBuilding != null && building == thisBuilding)
        {
            UpdateShields();
        }
    }
}
