/*
 * Takes a training bar from GUIManager for a building, resets its ConstructionBar and points the
 * bar's finish marker at the building. A bar without a ConstructionBar is destroyed.
 */
using System;
using UnityEngine;

public class LeaderHealingBar : BaseBar
{
	//Initialize object values
	public LeaderHealingBar (Building building):base(building)
	{
		if(GUIManager.Instance != null)
		{
			bar = GUIManager.Instance.AddTrainingBar();
			if(bar!= null && bar.gameObject!= null){
			barScript = bar.gameObject.GetComponent<ConstructionBar>();	
		if(barScript != null){
				barScript.Reset();
				ConstructionBarFinish finish =barScript.gameObject.GetComponentInChildren<ConstructionBarFinish>();
				if(finish)
					finish._building = building;}
				else
				{
					UnityEngine.Object.Destroy(bar.gameObject);
				}}
		}
	}	
}
