/*
 * Base class for consumables the player places on the battlefield with a touch. Awake adds each
 * instance to a static list so GetItemByType can find it. OnActivate arms the item: it refreshes
 * the range, marks it as Item.ActiveItem, subscribes Action to TouchManager.onRelease and turns on
 * bullet time. On release, Action works out the ground hit point and either hands it to a
 * SpaceWeaponCamera cut scene or calls ActionFinalize. ActionFinalize runs the subclass's
 * ActualAction, unregisters, records a replay event in stronghold levels and lowers the shown
 * amount. ReplayAction reruns ActualAction with a recorded duration.
 */
using UnityEngine;
using System.Collections.Generic;
using DeltaDNA;

public class PlaceableItem : Item {
	
	protected Vector3 hitPos;
	int amountOfConsumables;
	internal BattleCardButton buttonUI;
	bool callbackAdded = false;
	public PowerupType powerupType = PowerupType.GrenadeBomb;
	public string _placementSound = string.Empty;
	protected float durationForReplay;
	
	/// <summary>
	/// This list is shared by every placeable item; OnDestroy removes each instance from it.
	/// </summary>
	static List<PlaceableItem> consumableInstances = new List<PlaceableItem>();
	
	protected override void Awake()
	{
		IsCombatItem = true;
		base.Awake();
		consumableInstances.Add(this);	
	}
	
	/// <summary>
	/// Returns the first living item of the type, or null. Destroyed entries compare equal to null
	/// and are skipped.
	/// </summary>
	public static PlaceableItem GetItemByType(PowerupType type)
	{
		foreach(var item in consumableInstances)
		{
			if(item != null && item.powerupType == type)
			{
				return item;
			}
		}
		return null;
	}
	
	public void Init(BattleCardButton battleCardButton){
		
		buttonUI = battleCardButton;
		if (buttonUI == null)
			return;
			
		// The cached count is what ActionFinalize later decrements from.
		amountOfConsumables = buttonUI.GetConsumableCount();
		SetAmount(amountOfConsumables);
	}
	
	public override void OnActivate()
	{
		//only work if not replaying replay
		if(ReplayManager.Instance.IsReplaying()) return;

        if (RaidManager.Instance.IsRaidFinished())
            return;
		
		// The range is refreshed on every activation, so subclasses read the current AOE in
		// ActualAction.
		m_Range = UnitManager.Instance.GetConsumableAOE(powerupType);
		
		// Arming only happens when no item at all is active, so only one consumable waits for a
		// touch at a time.
		if(TouchManager.Instance != null && !IsActive && Item.ActiveItem == null)
		{
			amountOfConsumables = buttonUI.GetConsumableCount();	
			
			RegisterEvents();

		}
	}
	
	public override void OnDeactivate() {
        // Unlike UnregisterEvents, this leaves the selection state unchanged.
        if (IsActive) {
			RaidManager.Instance.BulletTime(false);
			Item.ActiveItem = null;
			
			IsActive = false;
			
			if(callbackAdded)
			{
				TouchManager.onRelease -= Action;
				callbackAdded = false;
			}
       }
    }
	
	protected override void OnDestroy() {
		base.OnDestroy();
		
		// Unregistering is skipped while the application restarts.
		if(IsActive && !GameManager.ApplicationIsRestarting)
			UnregisterEvents();

		consumableInstances.Remove(this);
    }
	
	void RegisterEvents()
	{
		Item.ActiveItem = this;
		IsActive = true;
		
		// callbackAdded keeps Action from being added twice to the static event, which would fire
		// it twice per release.
		if(!callbackAdded)
		{
			TouchManager.onRelease += Action;
			callbackAdded = true;
		}
		RaidManager.Instance.BulletTime(true);
	}

	public override void UnregisterEvents() {
		SetSelected(false);
		
		Item.ActiveItem = null;
		IsActive = false;
		
		if(callbackAdded)
		{
			TouchManager.onRelease -= Action;
			callbackAdded = false;
		}
		
		if(RaidManager.Instance)
		{
			RaidManager.Instance.BulletTime(false);
		}
	}
	
	void Action(GameObject obj)
	{ 
		// The static event can still call this handler after the object is destroyed.
		if(this == null)
			return;
		
		if(ReplayManager.Instance.IsReplaying()) return;
		
        // A finished raid cancels the selection and the button activation without spending
        // anything.
        if (RaidManager.Instance.IsRaidFinished())
        {
			SetSelected(false);	
            Item.ActiveItem = null;
			IsActive = false;
			
			if (buttonUI != null)
                buttonUI.CancelActivation();
			
            return;
        }
		
		
		// dont want to activate item when touching on UI
		if (TouchManager.Instance.TouchOnGUI)
		{
            return;
		}

        // This is set once the touch is off the GUI, even when the seagull check below then
        // returns.
        SquadManager.Instance.m_bIgnoreRelease = true;
		
		// force gameplay hit position with a consumable.. the result of a raycast does not necessarily match the position of 
		// units/effects - a "feature" that got more present through the newer PanRotateClamp navigation modes.
		if ( Item.referencePlane )
			hitPos = Item.referencePlane.transform.position;
		else
			hitPos = TouchManager.Instance.HitPointGround;
		// The hit point is snapped to the ground before any use, so effects and damage share one
		// height.
		ToolKit.DropToGround(ref hitPos);

		// A release on an object whose name contains "Seagull" places nothing, and the item stays
		// armed.
		if (TouchManager.Instance != null
			&& TouchManager.Instance.hitObject != null
			&& TouchManager.Instance.hitObject.name.Contains("Seagull"))
		{
            return;
		}
		
        if(UnitManager.Instance != null)
			UnitManager.Instance.ConsumableUsed(powerupType);
		else
			Debug.LogError("Trying to notify that a consumable was used when the UnitManager is null!");
            
		Item.ActiveItem = null;
		if (!IsActive)
            Debug.LogWarning("PlacebaleItem: is not active");
		
		// When a cut scene camera exists, it receives hitPos and this item, and ActionFinalize is
		// not called here.
		if (SpaceWeaponCamera.Instance != null)
            SpaceWeaponCamera.Instance.StartCutScene(hitPos, this);
		else
			ActionFinalize();

	}
	
	internal void ActionFinalize() {
		
		ActualAction(hitPos);
		
		ItemUsed();
		
		UnregisterEvents();
		
		if (ReplayManager.Instance.IsRecording())
		{
			// Only stronghold levels are recorded, with the hit point, the faction and the
			// consumable's duration.
			if (DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.ENEMY_STRONGHOLD || DeltaDNA.Singleton<GameManager>.Instance.CurrentLevel.LevelType == LevelType.FRIEND_STRONGHOLD)
			{
				float duration = UnitManager.Instance.GetConsumableDuration(powerupType);
				bool isAliens = DeltaDNA.Singleton<GameManager>.Instance.Faction == Faction.ALIENS;
				ReplayManager.Instance.RecordEvent(new ConsumableEvent(powerupType, hitPos, isAliens, duration));
			}
		}
		
		// With 1 left, the item is disabled and the amount is set to 0. The field itself is not
		// decremented; OnActivate reloads it from buttonUI.
		if (amountOfConsumables <= 1)
		    SetEnabled(false, true);
		    
        SetAmount(amountOfConsumables - 1);
	}
	
	/// <summary>
	/// Subclasses override this to create the effect; the base version does nothing.
	/// </summary>
	public virtual void ActualAction(Vector3 position) {}
	
	public void ReplayAction(Vector3 position, float duration)
	{
		// The duration is stored before ActualAction runs, so an override can read the recorded
		// value.
		durationForReplay = duration;
		ActualAction(position);
	}
}
