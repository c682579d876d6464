/*
 * Shows one stat row of a building's info panel: a localized name, an icon, the current value and
 * the gain from the next upgrade. Awake finds the Label, LabelAmount, LabelCurrent and Image
 * children, and Start calls Refresh, which can be called again after the values change. Refresh
 * scales the current value by any matching production, damage or hitpoint buff and marks it green
 * when a buff raises it. It then sets the upgrade text and asks BuildingInfoPanel whether that
 * text should be visible.
 */
using UnityEngine;
using DeltaDNA;

public class BuildingInfoHitpoints : MonoBehaviour 
{
    /// <summary>
    /// Key passed to Language.Get; it also picks which buff rules Refresh applies.
    /// </summary>
    public string       Name = "HITPOINTS_TEXT";
    public string       ImageName = "heart_icon";
    /// <summary>
    /// Appended to the name and the upgrade text; production rows replace it in Awake.
    /// </summary>
    public string       Suffix = "";
    private UILabel     mLabel;
    private UILabel     mLabelUpgrade;
    private UILabel     mLabelCurrent;
    private UISprite    mImage;
    private GameObject  mGo;

    public float		CurrentValue;
    public float		NextValue;
    /// <summary>
    /// When set, ShowUpgradeInfo shows or hides the whole row, not just the upgrade amount.
    /// </summary>
    public bool			HideAll;

    /// <summary>
    /// Must be assigned before Start, because every Refresh reads building for the maximum level.
    /// </summary>
    internal Building   building;

    /// <summary>
    /// Looks up gameObject on first access and caches it.
    /// </summary>
    public GameObject   cachedGameObject { 
        get {
            if(null == mGo) {
                mGo = gameObject;
            }
            return mGo;
        }
    }

	void Awake () 
    {
        Transform trans = transform.FindChild("Label");
        if(trans) {
            mLabel = trans.gameObject.GetComponentInChildren(typeof(UILabel)) as UILabel;
        }
        trans = transform.FindChild("LabelAmount");
        if(trans) {
            mLabelUpgrade = trans.gameObject.GetComponentInChildren(typeof(UILabel)) as UILabel;
        }
        trans = transform.FindChild("LabelCurrent");
        if(trans) {
            mLabelCurrent = trans.gameObject.GetComponent<UILabel>();
        }
        trans = transform.FindChild("Image");
        if(trans) {
            mImage = trans.gameObject.GetComponent<UISprite>();
        }
		if(mImage)
        {
			SetImage(ImageName, mImage.width, mImage.height);
		}

        //Set the suffix
        if (Name == "RUMPRODUCTION" || Name == "GOLDPRODUCTION") {
            // The per-hour text with its {X} removed becomes the suffix for production rows.
            Suffix = Language.Get("PER_HOUR", Language.Sections.Buildings).Replace("{X}", string.Empty);
        }
    }

    void Start () {
        Refresh();
    }

    public void SetImage(string imageName, int width, int height)
    {
        if (!mImage)
            return;

        mImage.spriteName = imageName;
        mImage.width = width;
        mImage.height = height;
	}

    public void DestroyLabelCurrent()
    {
        if (mLabelCurrent) {
            Destroy(mLabelCurrent.gameObject);
        }

        mLabelCurrent = null;
    }

	public void Refresh()
    {
        string textTag = string.Empty;

        if (mLabel) {
            if (Name == "SLOWDOWN") {
                mLabel.text = Language.Get(Name, Language.Sections.Buildings) + " %" + Suffix;
            } else {
                mLabel.text = Language.Get(Name, Language.Sections.Buildings) + Suffix;
            }
		}
		
		if(mLabelCurrent)
        {
            if (ImageName == "tavern_popcap_icon")
            {
                // The tavern population row shows CurrentValue plus 5, so 20 displays as 25, with
                // no buff applied.
                mLabelCurrent.text = NumberFormat.ToThousandFormat((int)(CurrentValue + 5));
            }
            else
            {
            	float value = CurrentValue;
        		// Production values are multiplied by the matching buff, so a buff of 1.5 turns
        		// 200 into 300 and colors the text green.
        		if (Name == "RUMPRODUCTION")
                {
                    float buffAmount = GameManager.Instance.GetPlasmaProductionBuff();
                    value *= buffAmount;
                    
                    if (buffAmount > 1)
                        mLabelCurrent.color = Color.green;
                }
                else if (Name == "GOLDPRODUCTION")
                {
                    float buffAmount = GameManager.Instance.GetTitaniumProductionBuff();
                    value *= buffAmount;
                    
                    if (buffAmount > 1)
                        mLabelCurrent.color = Color.green;
            	}
        		else if (Name == "DAMAGE" &&
                    (BuildingManager.IsAntiAirTower(building.buildingType) ||
                    BuildingManager.IsCannonTower(building.buildingType) ||
                    BuildingManager.IsRifleTower(building.buildingType)))
                {
                    //Offensive
            		float buffAmount = 1f;
            
            		//Don't display this for other bases
            		if (GameManager.Instance != null && BuffManager.Instance != null && 
                        GameManager.Instance.CurrentLevel != null &&
                        GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && 
                        GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId)
                    {
                		// Buff amounts are added as offsets from 1, not multiplied: 1.2 and 1.1
                		// give 1.3, so 100 damage shows as 130.
                		buffAmount += BuffManager.Instance.GetBuffAmountByID(true, BuffID.ADJUST_SIGHTS) - 1;
                		buffAmount += BuffManager.Instance.GetBuffAmountByType(true, buffYieldType.DEFENSIVE_UNIT_DAMAGE) - 1;
                    }
            
                	value *= buffAmount;
                	
                	if (buffAmount > 1)
                        mLabelCurrent.color = Color.green;
            	}
            	//Defensive
            	else if (Name == "Shield Amount" &&
                    (building.buildingType == eBuildingType.SHIELD_GENERATOR ||
                    building.buildingType == eBuildingType.SHIELD_GENERATOR_ALIEN))
                {
                	//no need to do anything - this is the Entry for NPC/Player bases and displays the Racial unit
            	}
                else if (Name == "HITPOINTS_TEXT" && (BuildingManager.IsWall(building.buildingType) ||
                    BuildingManager.IsWallCorner(building.buildingType) ||
                    BuildingManager.IsDistillery(building.buildingType) ||
                    BuildingManager.IsRumStorage(building.buildingType) ||
                    BuildingManager.IsGoldStorage(building.buildingType) ||
                    BuildingManager.IsRaidCamp(building.buildingType)))
                {
            		float buffAmount = 1;
            		
            		//Don't display this for other bases
                    if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null &&
                        GameManager.Instance.CurrentLevel.LevelType == LevelType.PLAYER_STRONGHOLD && 
                        GameManager.Instance.CurrentLevel.PlayerId == GameManager.Instance.PlayerId)
                    {
                		// Walls use FORTIFY_WALLS, while distilleries, storages and raid camps use
                		// BOLSTER_LOCKS, each as an offset from 1.
                		if (BuildingManager.IsWall(building.buildingType) || BuildingManager.IsWallCorner(building.buildingType))
                        {
                			buffAmount += BuffManager.Instance.GetBuffAmountByID(true, BuffID.FORTIFY_WALLS) - 1;
                		}
                		else if (BuildingManager.IsDistillery(building.buildingType) ||
                            BuildingManager.IsRumStorage(building.buildingType) ||
                            BuildingManager.IsGoldStorage(building.buildingType) ||
                            BuildingManager.IsRaidCamp(building.buildingType))
                        {
                			buffAmount += BuffManager.Instance.GetBuffAmountByID(true, BuffID.BOLSTER_LOCKS) - 1;
                		}
                    }
            		value *= buffAmount;
                	
                	if (buffAmount > 1)
                        mLabelCurrent.color = Color.green;
            	}
            	else if (Name == "GOLDSTORAGESPACE")
                {
            		// Storage rows put this tag before the number, and no buff is applied to them.
            		textTag = "%0 ";
            	}
            	else if (Name == "RUMSTORAGESPACE") 
                {
            		textTag = "%1 ";
            	}
            	
            	// The value is truncated to an int before thousand formatting.
            	mLabelCurrent.text = textTag + NumberFormat.ToThousandFormat((int)value);
        	}
		}
		if(mLabelUpgrade) {
			// The gain is truncated after subtraction, so 1200 and 1500.5 show "+300" plus the
			// suffix.
			mLabelUpgrade.text = "+" + ((int)(NextValue - CurrentValue)).ToString() + Suffix;
		}
		
		bool showUpgrade = false;
		if(BuildingInfoPanel.instance)
        {
			showUpgrade = BuildingInfoPanel.instance.isInUpgradeConfirmation;
		}

		// Visibility follows whether BuildingInfoPanel is in upgrade confirmation; with no panel,
		// the upgrade parts are hidden.
		ShowUpgradeInfo(showUpgrade);
		
		//Check to see if we're at max level/resource values
		int maxLevel = BuildingManager.Instance.GetBuildingMaxLevel(building.buildingType);
		
		// At or above the maximum level the upgrade amount is blanked, after its visibility has
		// already been set.
		if (building.Level >= maxLevel && mLabelUpgrade) {
			mLabelUpgrade.text = string.Empty;
		}
	}
	
	public void ShowUpgradeInfo(bool b) {
		if(HideAll) {
			if(mLabel) {
            	NGUITools.SetActive(mLabel.gameObject, b);
            }
            if (mImage) {
            	NGUITools.SetActive(mImage.gameObject, b);
            }
            if (mLabelCurrent) {
            	NGUITools.SetActive(mLabelCurrent.gameObject, b);
            }
        }
        if (mLabelUpgrade) {
            NGUITools.SetActive(mLabelUpgrade.gameObject, b);
        }
	}
}
