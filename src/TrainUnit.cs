/*
 * Radial menu entry that hires units of one type while it is held. OnPress arms a repeat timer.
 * Update fires at shrinking intervals and, after checking the building's level and busy state,
 * starts TrainUnitCoroutine. That coroutine checks the price, shows a not-enough dialog if needed,
 * and then tells the parent RadialMenu to add the unit and refresh its training bar and queue
 * label. Only one coroutine runs at a time, and none proceeds while a not-enough dialog from this
 * entry is up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class TrainUnit : MonoBehaviour { 

	public UnitTypes type;
    public RadialMenu ParentMenu;
    public UISprite unitImage;
    public UILabel queueAmount;
    public UISprite currencyIcon; // radial_coin_icon | radial_rum_icon
    public UILabel priceLabel;

    private float delay = 0.5f;
	private bool addUnits;      //Becomes true when user presses the unit
    private float timeToAddNext;

    //caching bool that flips on when coroutine starts and off when it finishes, because GuiNotEnoughDialog changes game state
    private bool trainUnitCoroutine_running;
    private UIPanel needStuffPanel;

    // Use this for initialization
    void Start () {
		if (gameObject != null) {
			TutorialElement tutElement = gameObject.GetComponent<TutorialElement>();
			if( tutElement != null ) {
				tutElement.descriptor.unitType = type;
			}
		}

        if (ParentMenu == null) ParentMenu = transform.parent.GetComponent<RadialMenu>();

        if (currencyIcon != null && ParentMenu != null)
        {
            // Outposts are priced in coins, other buildings in rum.
            currencyIcon.spriteName = (ParentMenu.SelectedBuilding.buildingType == eBuildingType.OUTPOST) ? "radial_coin_icon" : "radial_rum_icon";

            // Resize icon for Rum cos it's not a square...
            UISpriteData sprite = currencyIcon.GetAtlasSprite();
            float aspectRatio = (float)sprite.width/(float)sprite.height;
            float maxHeight = 45f;
            float minAspectRatio = 1f;
                 
            // Wide sprites get width 45: a 90 by 60 sprite has ratio 1.5 and becomes 45 by 30.
            // Others get height 45: ratio 0.8 gives 36 by 45. The int casts truncate.
            if (aspectRatio > minAspectRatio)
            {    
				currencyIcon.width = 45;
                currencyIcon.height = (int)(currencyIcon.width / aspectRatio);
            }
            else
            {
                currencyIcon.height = (int)maxHeight;
                currencyIcon.width = (int)(currencyIcon.height * aspectRatio);    
            }
        }
	}
	
	[Obfuscation(Feature = "renaming")]
	private void OnPress(bool isDown) {
        addUnits = isDown;
		if (addUnits) {
			// Resetting delay and scheduling at the current time makes the first hire attempt
			// happen on the next Update.
			delay = 0.5f;
			timeToAddNext = Time.time;
            PirateEventCreator.FirstTimeExperience(29);
		}
	}

	// Update is called once per frame
	void Update () {
		if (addUnits == false) {
			return;
		}

		if (Time.time < timeToAddNext) {
			return;
		}
		
		// Halving before scheduling gives gaps of 0.25, 0.125, 0.0625 seconds and so on. After
		// about half a second, a unit is attempted every frame.
		delay *= 0.5f;
		timeToAddNext = Time.time + delay;
        if (ParentMenu == null) ParentMenu = transform.parent.GetComponent<RadialMenu>();

        // Unity's bool conversion treats a missing or destroyed menu as false.
        if (ParentMenu == false) {
            return;
        }

        if (ParentMenu.SelectedBuilding && ParentMenu.SelectedBuilding.Data.CanHire(type)) {
            int minLevel = BuildingManager.Instance.GetMinimumLevelFor(ParentMenu.SelectedBuilding.buildingType, type);
            if (minLevel > ParentMenu.SelectedBuilding.Level || !ParentMenu.SelectedBuilding.CanHireUnits()) {
                string error = null;
                                           
                // Busy messages win over level messages, and a busy outpost reuses the barracks
                // text.
                if (!ParentMenu.SelectedBuilding.CanHireUnits() && ParentMenu.SelectedBuilding.buildingType == eBuildingType.BASIC_BARRACKS) {
					error = Language.Get("BARRACKS_BUSY_UPGRADING", "Sheet1");
                }
                else if (!ParentMenu.SelectedBuilding.CanHireUnits() && ParentMenu.SelectedBuilding.buildingType == eBuildingType.SHOOTING_RANGE) {
					error = Language.Get("SHOOTING_RANGE_BUSY_UPGRADING", "Sheet1");
				}
                else if (!ParentMenu.SelectedBuilding.CanHireUnits() && ParentMenu.SelectedBuilding.buildingType == eBuildingType.OUTPOST) {
					error = Language.Get("BARRACKS_BUSY_UPGRADING", "Sheet1");
                }
                else if (ParentMenu.SelectedBuilding.buildingType == eBuildingType.BASIC_BARRACKS) {
					error = Language.Get("BARRACKS_LEVEL_NOT_MET", "Sheet1").Replace("{X}", minLevel.ToString());
				} 
                else if (ParentMenu.SelectedBuilding.buildingType == eBuildingType.SHOOTING_RANGE) {
					error = Language.Get("SHOOTING_RANGE_LEVEL_NOT_MET", "Sheet1").Replace("{X}", minLevel.ToString());
				} 
                else if (ParentMenu.SelectedBuilding.buildingType == eBuildingType.OUTPOST) {
                    error = Language.Get("OUTPOST_LVL_REQUIREMENT", "Buildings").Replace("{X}", minLevel.ToString());
                }

                GUIManager.Instance.ShowImportantMessage(error);
            }
            else //Make sure coroutine is not already running
            if (!trainUnitCoroutine_running) {
                StartCoroutine(TrainUnitCoroutine());
            }
		}
	}

    IEnumerator TrainUnitCoroutine()
    {
        trainUnitCoroutine_running = true;

        if (ParentMenu == null) ParentMenu = transform.parent.GetComponent<RadialMenu>();

        if (ParentMenu == null)
        {
            trainUnitCoroutine_running = false;    
            yield break;
        }

        // we are already waiting for the player to respond to something
        if (needStuffPanel)
        {
            trainUnitCoroutine_running = false;    
            yield break;
        }

        PriceData price = UnitManager.Instance.GetUnitPrice(type);
        if (price == null)
        {
            yield break; 
        }
        
        if (!price.HasEnough())
        {
            needStuffPanel = GUIManager.Instance.ShowNotEnoughDialog(price);
            // wait for user to respond
            while (GUIManager.Instance.NotEnoughDialogOpen) {
                yield return null;
            }
        
            // close the dialog (user is not doing anything to dismiss it)
            if (needStuffPanel) {
                UnityEngine.Object.Destroy(needStuffPanel.gameObject);
                needStuffPanel = null;
            }
        }

        // Checked again because the dialog may have changed the resources. If still short, it sets
        // the out-of-plasma error and stops.
        if (!price.HasEnough())
        {
            if (GameErrors.Instance) {
                GameErrors.Instance.SetError(eGameError.ERROR_OUT_OF_PLASMA);
            }
            trainUnitCoroutine_running = false;    
            yield break; 
        }
            
		// Hire permission is rechecked because frames may have passed while the dialog was open.
		if (ParentMenu.SelectedBuilding.Data.CanHire(type)) {
			ParentMenu.SetUnitCount(this.gameObject);
            ParentMenu.ShowTrainingBar();
            ParentMenu.SelectedBuilding.RefreshTrainingBar();
            ParentMenu.RefreshQueueLabel();
		}

        trainUnitCoroutine_running = false;    
	}	
}
