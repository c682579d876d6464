/*
 * Button that upgrades one building type from its level to the next. CheckEnabled greys it out
 * unless building is allowed and affordable. A click runs ClickFunction, which checks moving
 * state, build rules, resources and free carpenters; it then centres the camera on the building,
 * pays, starts the upgrade and hides the current panel. The clicked flag stops a second click from
 * starting another run until this one ends.
 */
using UnityEngine;
using System.Collections;

public class UpgradeBuildingButton : MonoBehaviour {

	public eBuildingType buildingType;
	public int level;
	bool clicked = false;
	
	#region required for special events
	public void Start()
	{
		if(gameObject != null)
		{
			TutorialElement tutElement = gameObject.GetComponent<TutorialElement>();
			if(tutElement != null)
			{
				// Gives the tutorial element the building type of this button.
				tutElement.descriptor.buildingType = buildingType;
			}
		}
	}
	#endregion required for special events

	public void CheckEnabled() 
	{
		if (gameObject == null || gameObject.GetComponent<Collider>() == null)
			return;
		
		UIButton button = gameObject.GetComponent<UIButton>();
		if (button == null)
			return;
		
		// Without a BuildingManager, the button is simply disabled.
		if (BuildingManager.Instance == null)
		{
			button.enabled = false;
			button.UpdateColor(true);
			return;
		}
	
		if (BuildingManager.Instance.CanBuild(buildingType, level)) 
		{
			// The button is enabled only when building is allowed and CanAfford(buildingType, 1)
			// returns true.
			if (!BuildingManager.Instance.CanAfford(buildingType, 1))
			{
				button.enabled = false;
				button.UpdateColor(true);								
			}
			else 
			{
				button.enabled = true;
				button.UpdateColor(true);								
			}
		} 
		else 
		{
			button.enabled = false;
			button.UpdateColor(true);							
		}
	}
	
	private void OnClick()
	{
		if(!clicked)
			StartCoroutine(ClickFunction());
	}
	
	private IEnumerator ClickFunction()
	{
		clicked = true;
		
		if (BuildingManager.Instance.IsBuildingBeingMoved()) {
			clicked = false;
			yield break;
		}
		
		// do the can build and afford checks
		string msg = string.Empty;
		bool okToUpgrade = true;
		
		if (okToUpgrade)
		{
			okToUpgrade = BuildingManager.Instance.CanUpgradeToLevel(buildingType, level + 1);
			if (!okToUpgrade) {
				msg = Language.Get("MAX_AMOUNT_REACHED", "Sheet1");
			}
		}
		
		// level + 1 is the target: a button at level 2 checks an upgrade to 3.
		okToUpgrade = BuildingManager.Instance.CanBuild(buildingType, level + 1, ref msg, true);
		
		if (okToUpgrade)
		{
			// Waits for the resource check coroutine and then the end of the frame before reading
			// CanAfford.
			yield return StartCoroutine(BuildingManager.Instance.CheckEnoughResources(buildingType, level + 1));
			yield return new WaitForEndOfFrame();
			
			if (okToUpgrade && BuildingManager.Instance.CanAfford(buildingType, level + 1))
			{
				okToUpgrade = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
				if (!okToUpgrade)
				{
					GUIManager.Instance.PlayHudAnimation("Stronghold_Carpenters_Busy");
					
					GUIManager.Instance.ShowNotEnoughCarpentersDialog();	
					// Waits while the carpenters dialog is open, then checks availability once
					// more.
					while (GUIManager.Instance.NotEnoughCarpentersDialogOpen)
					{
						yield return null;
					}

					okToUpgrade = BuildingManager.Instance.IsCarpenterAvailable(buildingType);
				}
			}
		}
		
		if (!okToUpgrade)
		{
			clicked = false;
			yield break;
		}

		// Affordability is checked again right before paying.
		if (!BuildingManager.Instance.CanAfford(buildingType, level + 1))
		{
			clicked = false;
			yield break;
		}

		Building building = Building.GetBuilding(buildingType);
		// Payment and the upgrade start happen only when the building object is found.
		if (building)
		{
			RtsCamera cam = Camera.main.GetComponent<RtsCamera>();
			if(cam)
			{
				cam.JumpTo(building.gameObject, true);
				cam.ForcedUpdate();
			}
						
			BuildingManager.Instance.PayBuilding(buildingType, level + 1);
			building.BeginUpgrading();
		}
		
		GUIManager.Instance.HideCurrentInGamePanel();
		clicked = false;
	}
}
