/*
 * Tavern building that may show an on-screen card marker and forwards unit spawns to the spawner
 * components among its children. A coroutine adds the marker once draws are received, the card
 * game is enabled with draws available, the HUD exists and the tavern is not being moved.
 * LateUpdate then keeps the marker above the building and destroys it once no draws remain.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;


public class BuildingTavern : Building 
{
	private GameObject _card;

	public override void Start()
	{
		base.Start();

		// The card marker is only set up in the player's stronghold once every main tutorial is done.
		if (GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo()) {
			StartCoroutine(WaitForLoaded());
		}
	}

	/// <summary>
	/// Waits frame by frame for draws to arrive. If the card game is off or there are no draws, the
	/// coroutine ends without a marker.
	/// </summary>
	IEnumerator WaitForLoaded() {
		while (!GameManager.Instance.drawsReceived) {
			yield return null;
		}
		if (!GameManager.Instance.IsCardGameEnabled() || !GameManager.Instance.HasDraws()) {
			yield break;
		}

		while (HUDPanel.instance == null || BuildingManager.Instance.IsBuildingBeingMoved(this)) {
			yield return null;
		}

		_card = GUIManager.Instance.AddCardIndicator();
	}

	private StrongholdUnitSpawner[] allStrongholdUnitSpawners;

	protected override void SwitchModel(int level) {
		base.SwitchModel(level);
		// Collected again after every model switch, so spawns go to the spawners among the current
		// children.
		allStrongholdUnitSpawners = GetComponentsInChildren<StrongholdUnitSpawner>();
	}



	public override void UnitSpawned(UnitTypes type)
	{
		// The array stays null until SwitchModel has run, and in that case nothing spawns.
		// Otherwise only the first spawner that accepts the type spawns it.
		if (allStrongholdUnitSpawners == null) {
			return;
		}
		foreach (StrongholdUnitSpawner spawner in allStrongholdUnitSpawners) {
			if (spawner == null) {
				continue;
			}
			if (spawner.SpawnUnit(type)) {
				return;
			}
		}
	}

	/// <summary>
	/// Tries each spawner against the types in dictionary order and stops at the first SpawnUnit
	/// call that returns true.
	/// </summary>
	public override void UnitSpawned(Dictionary<UnitTypes, int> allTypes) 
	{
		if (allStrongholdUnitSpawners == null) {
			return;
		}
		foreach (StrongholdUnitSpawner spawner in allStrongholdUnitSpawners) {
			if (spawner == null) {
				continue;
			}

			foreach (KeyValuePair<UnitTypes, int> pair in allTypes) {
				if (spawner.SpawnUnit(pair.Key)) {
					return;
				}
			}
			
		}
	}



    public override void OnDestroy()
    {
        base.OnDestroy();
        if(_card) {
            Destroy(_card);
        }
    }
    protected override void LateUpdate()
    {
        base.LateUpdate();
		
		if(_card != null) {
		
			// The marker is removed as soon as no draws remain. Only the coroutine started in
			// Start creates it, so it does not come back during this tavern's life.
			if (!GameManager.Instance.HasDraws()) {
				Destroy(_card);
				_card = null;
				return;
			}

			Vector3 pos = cachedTransform.position;
			// The marker's position is projected from 3.5 units above the building's pivot.
			Vector3 posS = ToolKit.GetPositionOnScreen(pos + Vector3.up * 3.5f);
			_card.transform.localPosition = new Vector3(posS.x, posS.y, 0);
		}

    }
}
