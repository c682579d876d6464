/*
 * Runs a unit-hiring building. Each frame it plays the training animation while its data reports
 * training. In the player's stronghold it also creates, moves or removes a heal icon above the
 * building, depending on whether any card is damaged. Finished units go into a queue through
 * either CreatedUnit overload, and one coroutine at a time drains that queue: it plays the
 * building's creation animation and briefly spawns a decorative unit whose clip length sets the
 * wait before the next one. The heal icon flag is static and shared by every instance; Start sets
 * it and RemoveCollectible clears it.
 */
using System.Collections.Generic;
using System.Collections;
using DeltaDNA;
using UnityEngine;


public class BuildingUnitHiring : Building
{
	public Transform UnitSpawnLocation;			//the location the units will created
	public GameObject UnitInstaFinishParticle;
	
	public string UnitCreationAnimation = string.Empty;		// the animation which plays at the building when the unit is created
	public string UnitAnimation = string.Empty;					// the animation which played by the unit to show it finished its creation

	/// <summary>
	/// Screen-space icon created through the GUI manager; it is null whenever no icon is shown,
	/// which is what Update uses to choose between creating, moving or destroying it.
	/// </summary>
	protected GameObject healIcon = null;
	/// <summary>
	/// Cached transform of healIcon, assigned together with it so the per-frame position update
	/// avoids a lookup.
	/// </summary>
	protected Transform healIconTrans;
	/// <summary>
	/// Static, so RemoveCollectible on any one instance hides heal icons for all hiring buildings
	/// until some instance's Start sets it true again.
	/// </summary>
	private static bool showHealIcon = true;
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		// Destroying the building also removes its heal icon and clears the shared flag.
		RemoveCollectible();
	}
	
	public override void RemoveCollectible()
	{
		showHealIcon = false;
		showIcon = false;
		if (healIcon)
		{
			GameObject.Destroy(healIcon);
		}
		healIcon = null;
	}
	
	protected override void Update ()
	{
		base.Update();

		// Both gates return early every frame until the level model is loaded and the unit manager
		// reports backend data.
		if (!LevelModelLoaded)
		{
			return;
		}

		if (!UnitManager.Instance.IsDataLoadedFromBackend())
		{
			return;
		}

		// CanHireUnits is overridden below to return true, so in practice this depends only on
		// data.IsTraining.
		if (CanHireUnits())
		{
			if (data.IsTraining())
			{
				CheckUnitQueuePool();
				PlayAnimation(animTraining);
			}
		}

	    // Everything after this point manages the heal icon, which exists only in the player's
	    // stronghold.
	    if (GameManager.Instance == null ||
	        GameManager.Instance.CurrentLevel == null ||
	        GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD)
	    {
	        return;
	    }
        
		// The icon is kept only while the building is neither being moved nor upgrading and both
		// the instance flag and the shared flag allow it; otherwise any existing icon is destroyed
		// in the else branch.
		if (!BuildingManager.Instance.IsBuildingBeingMoved(this) && !Upgrading && showIcon && showHealIcon)
		{
			// Three cases: create the icon when a card is damaged and none exists, destroy it once
			// no card is damaged, otherwise make it follow the building on screen.
			if (healIcon == null && CardManager.IsDamagedCard())
			{
				Vector3 position = cachedTransform.position;
				// The icon is anchored 3 units above the building's world position, converted to
				// screen coordinates.
				Vector3 dest = ToolKit.GetPositionOnScreen(position + Vector3.up * 3.0f);

				healIcon = GUIManager.Instance.AddHealIcon(dest);
				healIconTrans = healIcon.transform;
			}
			else if (healIcon != null && !CardManager.IsDamagedCard())
			{
				DestroyHealIcon();
			}
			else if (healIcon != null && healIconTrans != null)
			{
				Vector3 position = cachedTransform.position;
				Vector3 dest = ToolKit.GetPositionOnScreen(position + Vector3.up * 3.0f);

				// Only the screen x and y are used; z is forced to 0 so the icon stays on the GUI
				// plane.
				healIconTrans.localPosition = new Vector3(dest.x, dest.y, 0);
			}
		}
		else if (healIcon != null)
		{
			DestroyHealIcon();
		}
	}

	/// <summary>
	/// Unlike RemoveCollectible, this leaves showIcon and the shared flag untouched, so the icon
	/// can come back on a later frame.
	/// </summary>
	private void DestroyHealIcon()
	{
		GameObject.Destroy(healIcon);
		healIcon = null;
	}
	
	public override bool CanHireUnits()
	{
		return true;
	}
	
	public override void Start()
	{
		base.Start();
		// Turns the shared heal icon flag back on for every instance, undoing an earlier
		// RemoveCollectible.
		showHealIcon = true;

        StartCoroutine(WaitForUnitManager());
	}
	
    /// <summary>
    /// Yields once per frame until backend unit data is loaded; nothing runs after the wait.
    /// </summary>
    IEnumerator WaitForUnitManager()
    {
        while (!UnitManager.Instance.IsDataLoadedFromBackend())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Unit types waiting for their creation animation. Both CreatedUnit overloads fill it and
    /// UnitCreationAnimationQueue drains it.
    /// </summary>
    Queue<UnitTypes> m_UnitQueue = new Queue<UnitTypes>();
    /// <summary>
    /// True while the drain coroutine is running, so that a second CreatedUnit call only enqueues
    /// and does not start another drain.
    /// </summary>
    bool bPlayingAnimationQueue = false;
	public override void CreatedUnit(UnitTypes type)
	{
        m_UnitQueue.Enqueue(type);

		// If either animation name is empty, no drain is started.
		if (UnitAnimation == string.Empty || UnitCreationAnimation == string.Empty)
		{
			return;
		}

        // While a drain is running, enqueuing is enough, because its loop picks up the new entry.
        if (bPlayingAnimationQueue) return;
        StartCoroutine(UnitCreationAnimationQueue());
	}

	public override void CreatedUnit(Dictionary<UnitTypes, int> allTypes)
	{
		// Each type is queued as many times as its count, in the dictionary's enumeration order;
		// for example, {A:2, B:1} adds A, A, B.
		foreach (KeyValuePair<UnitTypes, int> type in allTypes)
		{
			for (int i = 0; i < type.Value; i++)
			{
				m_UnitQueue.Enqueue(type.Key);
			}
		}
		
		if (UnitAnimation == string.Empty || UnitCreationAnimation == string.Empty)
		{
			return;
		}

		if (bPlayingAnimationQueue) return;
		StartCoroutine(UnitCreationAnimationQueue());
	}
	
	/// <summary>
	/// The particle is instantiated as a child at the building's local origin with unit scale, so
	/// it follows the building.
	/// </summary>
	public override void PlayInstaFinishParticles()
	{
		if(UnitInstaFinishParticle)
		{
			GameObject goParticle = Instantiate(UnitInstaFinishParticle) as GameObject;
			if(goParticle)
			{
				goParticle.transform.parent = transform;
				goParticle.transform.localPosition = Vector3.zero;
				goParticle.transform.localScale = Vector3.one;
			}
		}
	}

	/// <summary>
	/// Waits one second and then for backend data. After that it drains the queue one unit at a
	/// time: it plays the building animation, spawns the decorative prefab chosen by unit type,
	/// faction and armor level, plays UnitAnimation on it, and destroys it when that clip ends.
	/// </summary>
	IEnumerator UnitCreationAnimationQueue()
	{
        bPlayingAnimationQueue = true;

        yield return Yielders.Get(1f); // delay 1 second

        while (!UnitManager.Instance.IsDataLoadedFromBackend())
	    {
            yield return null;
        }

		// The loop ends once the queue is empty, which also clears the running flag so a later
		// CreatedUnit can start a new drain.
		while (bPlayingAnimationQueue)
		{
            if (m_UnitQueue.Count <= 0)
            {
                bPlayingAnimationQueue = false;
                break;
            }

            UnitTypes unitType = m_UnitQueue.Dequeue();
	        var upgradeDict = UnitManager.Instance.PlayerUpgrades;

		    PlayAnimation( UnitCreationAnimation );

            // Both levels stay 0 when the upgrade table is missing, has no entry for this unit, or
            // lacks that upgrade type.
            int playerWeaponLevel = 0;
            int playerArmorLevel = 0;

		    if ( upgradeDict != null && upgradeDict.ContainsKey( unitType ) )
		    {
		        if (upgradeDict[ unitType ].ContainsKey( UpgradeType.Damage ))
		        {
		            playerWeaponLevel = upgradeDict[unitType][UpgradeType.Damage];
		        }

                if (upgradeDict[unitType].ContainsKey(UpgradeType.Hitpoints))
		        {
		            playerArmorLevel = upgradeDict[unitType][UpgradeType.Hitpoints];
		        }
		    }

		    // The faction flag is true only for aliens; the Hitpoints upgrade level is what is
		    // passed for prefab selection.
		    var res = UnitManager.Instance.GetDecorativePrefabForUnitType( unitType, 
					GameManager.Instance.Faction == Faction.ALIENS, 
		                playerArmorLevel );

		    float waittime = 0;

            if ( res != null )
            {
                GameObject spawnedObject; 
                // Without a spawn location, the unit appears at the building's own position and
                // rotation.
                if( UnitSpawnLocation == null )
                {
                    spawnedObject = Instantiate( res, 
					                            transform.position, 
					                            transform.rotation ) as GameObject;

                }
                else
                {
                    spawnedObject = Instantiate( res, 
					                            UnitSpawnLocation.position, 
					                            UnitSpawnLocation.rotation ) as GameObject;
                }

				// The decorative unit is parented to the building so it moves with it.
				spawnedObject.transform.parent = transform;
                Animation anim = spawnedObject.GetComponent<Animation>();

                if ( !anim )
                {
                    // Falls back to an Animation component on a child when the root has none.
                    anim = spawnedObject.GetComponentInChildren<Animation>();
                }

                if (anim && anim.GetClip(UnitAnimation) != null)
                {
                    anim.Play( UnitAnimation );
                    // waittime stays 0 when no clip named UnitAnimation exists, so the object is
                    // destroyed at once and the next unit follows without delay.
                    waittime =  anim.GetClip(UnitAnimation).length;
                }

                Destroy( spawnedObject, waittime);
            }

            // Waits the clip length before the next unit, so spawned units play one after another
            // rather than overlapping.
            yield return Yielders.Get(waittime); // delay, that is beautiful if this value acts as animation length
		}

		// Returns the building to its idle animation after the queue has emptied.
		PlayAnimation(animIdle);
        bPlayingAnimationQueue = false;
	}

    /// <summary>
    /// An explicit tab goes to the base panel. With the default -1, it opens the production screen
    /// only when some card is damaged and otherwise shows a reminder; both of these paths return
    /// null.
    /// </summary>
    public override BuildingPanel OpenBuildingPanel(int tab = -1)
    {
        if (tab != -1)
        {
            return base.OpenBuildingPanel(tab);
        }

        if (CardManager.GetDamagedCardNumber() <= 0)
        {
            GUIManager.Instance.ShowReminderMessage(Language.Get("NO_DAMAGED_SQUAD"), 0.0f, 0.0f, false);
            return null;
        }

		if (BuildingManager.Instance)
	    {
		    // Marks this building as the active one before the production screen is shown.
		    BuildingManager.Instance.activeBuilding = cachedGameObject;
	    }

		GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.PRODUCTION_SCREEN, true);
        return null;
    }

}
