/*
 * Fills the tavern panel with the units the player owns. The total count against the population
 * cap goes on a slider and a label, and each owned unit type gets one container, sorted with
 * leaders first. Data is read once in Start, and containers past the number of owned types have
 * all their parts hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class TavernUnits : MonoBehaviour {
	
	public UISlider slider;
	public UILabel amount;
	private List<UnitTypes> units = new List<UnitTypes>();
	public List<GameObject> containers = new List<GameObject>();

	/// <summary>
	/// Comparison for List.Sort. Leader units map to -1 and other units to their enum value, so
	/// leaders come before every other type and two leaders compare equal. For example, a leader
	/// against enum value 3 gives -1 - 3 = -4, so the leader comes first.
	/// </summary>
	public static int SortByUnitType(UnitTypes a, UnitTypes b)
	{
		int aType = (int)a;
		int bType = (int)b;
		
		if(LeaderManager.Instance.UnitIsLeader(a))
		{
			aType = -1;
		}
		
		if(LeaderManager.Instance.UnitIsLeader(b))
		{
			bType = -1;
		}
		
		return (aType - bType);
	}
	
	// Use this for initialization
	void Start () {
		PopulateUnits();
	}
	
	void PopulateUnits()
	{
		int amountsofunits = 0;
		foreach (KeyValuePair<UnitTypes, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> u in UnitManager.Instance.dictUnits)
		{
			// Only types with a positive count get a container, but every count goes into the
			// total.
			if((int)u.Value > 0)
			{
				units.Add(u.Key);
			}
			amountsofunits += (int)u.Value;
		}
		
		units.Sort(SortByUnitType);
		
		if(slider){
			// Both values are cast to float so the fill is a fraction; for example, 30 units with
			// a cap of 40 gives 0.75.
			slider.value = ((float)amountsofunits / (float)BuildingManager.Instance.GetPopulationCap());
		}
		
		if(amount){
			amount.text = amountsofunits+"/"+BuildingManager.Instance.GetPopulationCap();
		}
		
		TavernUnitInfo tavernInfo = null;
		
		for (int i = 0; i < containers.Count; i++) {
			
			if(containers[i] == null){
				continue;
			}
			
			tavernInfo = containers[i].GetComponent<TavernUnitInfo>();
			
			// Containers beyond the owned types are blanked; each non-null container must carry a
			// TavernUnitInfo.
			if(i >= units.Count){
				if(tavernInfo.BigShadow != null){
					NGUITools.SetActive(tavernInfo.BigShadow.cachedGameObject, false);
				}
				
				if(tavernInfo.SmallShadow != null){
					NGUITools.SetActive(tavernInfo.SmallShadow.cachedGameObject, false);
				}
				
				if(tavernInfo.amount != null){
					NGUITools.SetActive(tavernInfo.amount.cachedGameObject, false);
				}
				
				if(tavernInfo.Unit != null){
					NGUITools.SetActive(tavernInfo.Unit.cachedGameObject, false);
				}
				
				if(tavernInfo.info != null){
					NGUITools.SetActive(tavernInfo.info.gameObject, false);
				}
				
				if(tavernInfo.infoText != null){
					NGUITools.SetActive(tavernInfo.infoText.cachedGameObject, false);
				}
				
			}else{
				
				UnitTypes unitType = units[i];
				
				if(tavernInfo.amount != null){
					tavernInfo.amount.text = "x"+UnitManager.Instance.GetUnitCountByType(unitType);
				}
				
				if(tavernInfo.Unit != null){
					tavernInfo.Unit.spriteName = UnitManager.Instance.GetTavernUnitSprite(unitType);
				}
				
				// Cannon and catapult units use the big shadow; every other type uses the small
				// one.
				bool bigShadow = unitType == UnitTypes.CANNON_UNIT || unitType == UnitTypes.CATAPULT_UNIT;
				
				if(tavernInfo.BigShadow != null){
					NGUITools.SetActive(tavernInfo.BigShadow.cachedGameObject, bigShadow);
				}
				
				if(tavernInfo.SmallShadow != null){
					NGUITools.SetActive(tavernInfo.SmallShadow.cachedGameObject, !bigShadow);
				}
				
				if(tavernInfo.info != null){
					NGUITools.SetActive(tavernInfo.info, true);
				}
				
				if(tavernInfo.infoText != null){
					
					// The localized unit description is filled in, but the text object is left
					// hidden here.
					tavernInfo.infoText.text = Language.Get( UnitLocalization.GetUnitInfo(unitType), "Units");
					NGUITools.SetActive(tavernInfo.infoText.cachedGameObject, false);
				}
				
			}
		}
		
	}
}
