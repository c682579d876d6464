/*
 * Base behaviour for hidden defences that wait for an attacker, reveal themselves and then act.
 * Start preloads the broken replacement, applies level-based visibility and subscribes to the
 * visit-to-attack switch. Once an attack starts, TriggerLoop polls for the nearest player unit
 * inside the trigger range and calls Trigger. Trigger records a replay event, unhides the model
 * and forwards to child EventSystem components, or calls Activated directly when there are none.
 * Activated spawns the broken prefab here and removes the building; subclasses override it with
 * their own effect and then call it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DefensiveBuilding : Building
{
	public bool VisibleWhenAttacking;
	/// <summary>
	/// When set, the defence is enabled only in the listed level types; when null, the enabled flag
	/// stays true.
	/// </summary>
	public List<LevelType> VisibleInLevelTypes;
	[NonSerialized]
	protected bool triggerLoopRunning;
	private bool bEnabled = true;
	private float buff = 1;

	/// <summary>
	/// Resource path of the prefab placed where the defence stood when it fires; Start preloads it
	/// only when it is set.
	/// </summary>
	public string BrokenVersion = string.Empty;
	
	public override void Start()
	{
		base.Start();
		if(!string.IsNullOrEmpty(BrokenVersion))
		{
			ResourceManager.Preload(BrokenVersion);
		}
		UpdateVisibility();
		
		GameManager.onChangedFromVisitToAttack += AttackStarted;

		// In these two level types the attack counts as already under way, so the trigger loop
		// starts at once without waiting for the event.
		if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel != null)
		{
			if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD || DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.EVIL_PIRATE_CAMP)
			{
				AttackStarted();
			}
		}

	}

	public override void OnDestroy() {
		// Unsubscribing keeps the static event from calling into a destroyed building.
		GameManager.onChangedFromVisitToAttack -= AttackStarted;
		base.OnDestroy();
	}

	protected override void AttackStarted()
	{
		base.AttackStarted();
		StartCoroutine(TriggerLoop());
	}
	
	protected override void Awake ()
	{
		// Set before base.Awake so enemy defences never start random animations.
		if(enemyBuilding)
			bPlayRandomAnimations = false;
		
		base.Awake();
	}

	public override void SetMerged(MeshMerger mm=null)
	{
		base.SetMerged(mm);
		// Re-hidden after the base merge so enemy or disabled defences stay invisible.
		if(enemyBuilding || !bEnabled)
		{
			HideDefensiveBuilding();
			bPlayRandomAnimations = false;
		}
	}
	
	protected virtual IEnumerator TriggerLoop()
	{
		// The guard stops repeated attack-start calls from running two polls at once.
		if(triggerLoopRunning)
			yield break;
		triggerLoopRunning = true;
        
        while(SquadManager.Instance)
        {
			// The closest-unit query takes a squared distance, so a trigger range of 3 is passed
			// as 9.
			float range = GetTriggerRange();
			
			SquadMemberAI unit = SquadManager.Instance.GetClosestPlayerUnitFromPosition(this.position, range*range) as SquadMemberAI;
				
			if(unit != null)
			{
				Trigger(unit);
				// The loop ends after the first trigger, or when SquadManager goes away, and
				// clears the running flag either way.
				break;
			}
			
			yield return Yielders.Get(0.2f);
		}
		
		triggerLoopRunning = false;
	}

	public virtual void Trigger(SquadMemberAI unit)
	{
		if (!ShouldTrigger())
		{
			return;
		}

		var activator = unit != null ? unit.cachedGameObject : null;
		// The event stores this object and the activator's GameObject, which is null when
		// triggered without a unit.
		if(ReplayManager.Instance.IsRecording()) {
			ReplayManager.Instance.RecordEvent(new DefensiveTriggerEvent(gameObject, activator));
		}
		UnHideDefensiveBuilding();
		
		bool triggerEventSent = false;
		var subscribers = GetComponentsInChildren<JALROTIA.EventSystem>();
		foreach(JALROTIA.EventSystem es in subscribers)
		{
			es.Trigger(activator);
			triggerEventSent = true;
		}

		// Child EventSystems take over activation; Activated runs here only when there were none.
		if (!triggerEventSent)
		{
			// Normal simple defensive building like disguised boat.
			Activated(unit);
		}
	}

	private bool ShouldTrigger()
	{
		if (SquadManager.Instance.RetreatOrderGiven)
			return false;

		return true;
	}

	/// <summary>
	/// Activation route that skips the replay record, the unhide and the EventSystem forwarding,
	/// and only rechecks the retreat order.
	/// </summary>
	public void EventTrigger(SquadMemberAI activator)
	{
		if (!ShouldTrigger())
		{
			return;
		}

		Activated(activator);
	}
	
	protected virtual void Activated(SquadMemberAI activator)
	{
		// The broken replacement gets this building's position, unit scale and no local rotation
		// before the building is removed.
		UnityEngine.Object broken = ResourceManager.Load(BrokenVersion);
		if(broken != null)
		{
			var chest = UnityEngine.Object.Instantiate(broken) as GameObject;
			chest.transform.localScale = Vector3.one;
			chest.transform.localRotation = Quaternion.identity;
			chest.transform.position = cachedTransform.position;
		}
		
		RemoveBuilding();
	}
	
	public override float GetRange()
	{
		BuildingLevel bLevel = BuildingManager.Instance==null?null:BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Level);
		return bLevel==null?0:bLevel.range;
	}
	
	public float GetTriggerRange()
	{
		BuildingLevel bLevel = BuildingManager.Instance==null?null:BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Level);
		return bLevel==null?0:bLevel.triggerRange;
	}
	
	/// <summary>
	/// Damage is the level's base damage times BuildingManager's multiplier against the unit type,
	/// truncated toward zero. For example, 150 × 1.5 gives 225 and 100 × 0.333 gives 33. Missing
	/// level data gives 0.
	/// </summary>
	protected int GetDamage(UnitTypes unitType)
	{
		buff = 1;
		if(BuffManager.Instance != null)
		{
			buff += BuffManager.Instance.GetBuffAmountByType(false, buffYieldType.DEFENSIVE_UNIT_DAMAGE) - 1;
			
		}
		BuildingLevel bLevel = BuildingManager.Instance==null?null:BuildingManager.Instance.GetBuildingLevelDataFor(buildingType, Level);
		int dmg = bLevel==null?0:bLevel.damage;
		
		float dmgModifier = BuildingManager.Instance.GetDamageMultiplierAgainst(buildingType, unitType);
		return (int)(dmg * dmgModifier);
	}
	
	/// <summary>
	/// Any hit fires the defence at once through Activated, bypassing the retreat check, while
	/// Attackable still reports false.
	/// </summary>
	public override void Takehit (int damage, GameObject attacker, eWeaponTypes attackerWeapon, bool bReplayHit = false)
	{
		Activated(null);
	}
	
	public override bool Attackable (bool consumable = false)
	{
		return false;
	}
	
	void UpdateVisibility()
	{
		if(DeltaDNA.Singleton<GameManager>.Instance == null || DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel == null)
			return;
		
		if(VisibleInLevelTypes != null)
		{
			// A null list leaves bEnabled at its current value, which starts as true.
			bEnabled = VisibleInLevelTypes.Contains(DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType);
		}
		
		if(enemyBuilding || !bEnabled)
		{
			HideDefensiveBuilding();
			bPlayRandomAnimations = false;
		}
	}
	
	protected override void SwitchModel( int level )
	{
		base.SwitchModel(level);
		UpdateVisibility();
	}
	
	internal virtual bool UnHideDefensiveBuilding()
	{
		// Includes inactive objects so it finds the light objects that HideDefensiveBuilding
		// switched off.
		Renderer[] Renderers = GetComponentsInChildren<Renderer>(true);
		foreach(Renderer ren in Renderers)
		{
			Material tempMaterial = ren.sharedMaterial;
			if (tempMaterial == null)
				continue;
			
			if(tempMaterial.name == "LightSetup1")
			{
				ren.gameObject.SetActive(true);
			}
		}
		// Runs after the reactivation above, so this search, which skips inactive objects, also
		// reaches renderers beneath those light objects.
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		
		foreach(MeshRenderer ren in meshRenderers)
		{
			ren.enabled = true;
		}
		
		RootScript[] roots = this.GetComponentsInChildren<RootScript>();
		
		// Returns false when there is no RootScript, even though the renderers were already shown.
		if( roots == null || roots.Length == 0 )
		{
			return false;
		}
		
		for( int i = 0; i < roots.Length; i++ )
		{
			RootScript root = roots[i];
			if( root == null )
			{
				continue;
			}
			
			root.transform.localPosition = Vector3.zero;
		}
		
		return true;
	}
	
	internal override bool HideDefensiveBuilding()
	{
		// Defences flagged to stay visible only stop random animations and report false.
		if (VisibleWhenAttacking)
		{
			bPlayRandomAnimations = false;
			return false;
		}

		Renderer[] Renderers = GetComponentsInChildren<Renderer>();
		
		foreach(Renderer ren in Renderers)
		{
			if (ren == null)
				continue;
			
			if (ren.sharedMaterial == null)
				continue;
			
			if(ren.sharedMaterial.name == "LightSetup1")
			{
				ren.gameObject.SetActive(false);
			}
		}
		
		MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
		
		foreach(MeshRenderer ren in meshRenderers)
		{
			if (ren == null)
				continue;
			
			ren.enabled = false;
		}
		
		RootScript[] roots = this.GetComponentsInChildren<RootScript>();
		
		if( roots == null || roots.Length == 0 )
		{
			return false;
		}
		
		for( int i = 0; i < roots.Length; i++ )
		{
			RootScript root = roots[i];
			
			if( root == null )
			{
				continue;
			}
			
			//We have to stop animations from playing whilst off screen. Simply moving 
			//the root script out of range still results in the animation playing.
			if (root.transform.parent != null && root.transform.parent.GetComponent<Animation>())
			{
				Animation parentAnim = root.transform.parent.GetComponent<Animation>();
				parentAnim.Stop();
			}
			
			// The root is parked 10000 units away on each axis; UnHideDefensiveBuilding moves it
			// back to its parent's origin.
			root.transform.localPosition = Vector3.one * -10000;
		}
		
		return true;
	}

}
