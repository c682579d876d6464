/*
 * Resource building whose collectible is gold, produced into its own internal store. The player
 * collects it by pressing the building. RequestCollect takes the whole-number part of the stored
 * fractional amount and leaves the remainder, and the interface getters report that internal
 * store.
 */
using System;
using System.Reflection;
using UnityEngine;



public class BuildingRaidCamp : ResourceBuilding {

	// ----------- Main ------------

	public override int RequestCollect()
	{
		int amount = 0;
		// Only whole units are collected. Example: an ItemAmount of 12.7 collects 12 and leaves
		// 0.7 to keep accumulating.
		float ftemp = Mathf.Floor(Data.ItemAmount);
		amount = (int)ftemp;
		if(amount > 0) {
			Data.ItemAmount -= amount;

			RemoveCollectible();
			Debug.Log("Raid camp: Collected " + amount + " left " + Data.ItemAmount);
		}
		return amount;
	}

	protected override CollectibleType GetCollectibleType()
	{
		return CollectibleType.Gold;
	}
	

	[ObfuscationAttribute(Feature = "renaming")]
	public override void OnPress() {

		// Pressing collects only when a collectible exists, collection is allowed and the gold
		// storages are not full. Otherwise the base press behaviour runs.
		if(collectibleScript != null && 
		   CanCollectResources() == true && 
		   !BuildingManager.Instance.AreGoldStoragesFull()) {
			collectibleScript.CollectGold();
		}
		else {
			base.OnPress();
		}



	}
	
	
	//	----------------------------


	protected override float GetBuff() {
		// Production is scaled by the titanium production buff from GameManager.
		return GameManager.Instance.GetTitaniumProductionBuff();
	}



	// ---------- User interface -------------

	public override string GetValueString()
	{	
		// The production rate is truncated to an int, so 12.8 per hour shows as 12.
		int rumPH = (int)BuildingManager.Instance.GetResourceProductionSpeed(buildingType, Level);
		return Language.Get("RUM_PER_HOUR", "Buildings").Replace("{X}", rumPH.ToString());
	}

	/// <summary>
	/// Get interface data
	/// </summary>

	public override bool HasGoldProduction()
	{
		return true;
	}

	public override bool HasInternalGoldStorageSpace()
	{
		return true;
	}

	public override int GetGoldStorageMaxSpace()
	{
		return Data.ItemStorageSpace;
	}

    public override int GetGoldAmountInStorage()
    {
        return (int)Data.ItemAmount;
    }


}
