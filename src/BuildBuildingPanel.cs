/*
 * Shop entry for one building type. Init looks up its child widgets by name, sets the name and
 * icon, and hands the building type to the child build button. Refresh then fills the description,
 * built/max count, requirement text and construction time from BuildingManager. It also decides
 * whether the entry looks buildable, switching the background sprites and tinting the icon gray
 * when it is not. A child that is not found leaves its field null, and Refresh skips that widget.
 */
using System;
using UnityEngine;

public class BuildBuildingPanel : MonoBehaviour
{
    public BuildingBaseData buildingBase;

    private UILabel Label;
    private UISprite Image;
    private UILabel _price;
    private UILabel _price_2;
    private UILabel AmountLabel;
    private UILabel ConstructionTimeLabel;

    private UISprite BGLeft;
    private UISprite BGRight;

    private GameObject BuildButton;
    private GameObject _defensivePointIcon;

    private GameObject Info;
    private UILabel InfoLabel;
    private UILabel _stupidRequirementLabel;

    public void Init()
    {
        // Each child is found by its exact name under this transform. The name label shows the
        // localized building name in upper case.
        Transform transform = base.transform.FindChild("Name");
        if (transform != null && transform.gameObject != null)
        {
            this.Label = transform.gameObject.GetComponent<UILabel>();
            this.Label.text = this.GetName().ToUpperInvariant();
        }
        transform = base.transform.FindChild("Icon");
        if (transform != null && transform.gameObject != null)
        {
            this.Image = transform.gameObject.GetComponent<UISprite>();
            this.Image.spriteName = this.GetSprite(this.buildingBase.BuildingType);
        }
        // InfoBig holds the description label, which is taken from a UILabel found among its
        // children.
        transform = base.transform.FindChild("InfoBig");
        if (transform != null && transform.gameObject != null)
        {
            this.Info = transform.gameObject;
            this.InfoLabel = this.Info.GetComponentInChildren<UILabel>();
        }
        transform = base.transform.FindChild("Build_Button");
        if (transform != null && transform.gameObject != null)
        {
            this.BuildButton = transform.gameObject;
            BuildBuildingButton component = this.BuildButton.GetComponent<BuildBuildingButton>();
            if (component)
            {
                // buildingType is set before CheckEnabled because the enabled check reads that
                // field.
                component.buildingType = this.buildingBase.BuildingType;
                component.CheckEnabled();
            }
            UILabel componentInChildren = this.BuildButton.GetComponentInChildren<UILabel>();
            if (componentInChildren)
            {
                // The button caption is localized from the Buildings table.
                componentInChildren.text = Language.Get("BUILD_BUTTON", "Buildings");
            }
        }
        transform = base.transform.FindChild("InfoPrice");
        if (transform != null && transform.gameObject != null)
        {
            this._price = transform.gameObject.GetComponentInChildren<UILabel>();
        }
        transform = base.transform.FindChild("InfoAmount");
        if (transform != null && transform.gameObject != null)
        {
            this.AmountLabel = transform.gameObject.GetComponentInChildren<UILabel>();
        }
        transform = base.transform.FindChild("Construction Time");
        if (transform != null && transform.gameObject != null)
        {
            this.ConstructionTimeLabel = transform.gameObject.GetComponent<UILabel>();
        }
        transform = base.transform.FindChild("StupidRequirementLabel");
        this._stupidRequirementLabel = ((!(transform != null)) ? null : transform.GetComponent<UILabel>());
        // The background halves sit under a BG child, so they are looked up relative to it.
        transform = base.transform.FindChild("BG");
        if (transform && transform.transform)
        {
            Transform transform2 = transform.FindChild("BG_left");
            if (transform2 != null && transform2.gameObject != null)
            {
                this.BGLeft = transform2.GetComponent<UISprite>();
            }
            transform2 = transform.FindChild("BG_right");
            if (transform2 != null && transform2.gameObject != null)
            {
                this.BGRight = transform2.GetComponent<UISprite>();
            }
        }
        transform = base.transform.FindChild("DefensePointIcon");
        if (transform)
        {
            this._defensivePointIcon = transform.gameObject;
        }
        // Refresh runs once here, after all lookups are done; it is public, so it can fill the
        // same widgets again later.
        this.Refresh();
    }

    /// <summary>
    /// Builds the sprite name from the enum name in lower case, e.g. WALL gives "wall_icon".
    /// </summary>
    public string GetSprite(eBuildingType buildingType)
    {
        string text = buildingType.ToString().ToLower();
        return text + "_icon";
    }

    public string GetName()
    {
        // Looks up the localized text for the type's name key in the Buildings table.
        return Language.Get(BuildingLocalization.GetBuildingName(this.buildingBase.BuildingType, true), "Buildings");
    }

    public void Refresh()
    {
        if (this._defensivePointIcon)
        {
            // The defense point icon is shown only for buildings in the DEFENSE shop category.
            NGUITools.SetActive(this._defensivePointIcon, this.buildingBase.BuildingShopCategory == eBuildingShopCategory.DEFENSE);
        }
        if (this.InfoLabel)
        {
            this.InfoLabel.text = Language.Get(BuildingLocalization.GetBuildingDescription(this.buildingBase.BuildingType), "Buildings");
        }
        if (this.AmountLabel)
        {
            // Shown as the count over the maximum, e.g. 2 built of 5 allowed gives "2/5".
            int buildingCount = BuildingManager.Instance.GetAmountOfBuilding(this.buildingBase.BuildingType, true);
            int maxAmountOfBuilding = BuildingManager.Instance.GetMaxAmountOfBuilding(this.buildingBase.BuildingType);
            this.AmountLabel.text = string.Concat(new object[]
            {
                buildingCount,
                "/",
                maxAmountOfBuilding
            });
        }
        if (this._stupidRequirementLabel)
        {
            // The requirement label appears only when building is blocked and a reason string is
            // given. A blank reason keeps it hidden even when building is blocked.
            bool flag = BuildingManager.Instance.CanBuild(this.buildingBase.BuildingType, 0);
            string disabledReason = BuildingManager.Instance.GetDisabledReason(this.buildingBase.BuildingType);
            if (flag || disabledReason == string.Empty)
            {
                NGUITools.SetActive(this._stupidRequirementLabel.gameObject, false);
            }
            else
            {
                NGUITools.SetActive(this._stupidRequirementLabel.gameObject, true);
                this._stupidRequirementLabel.text = disabledReason;
            }
        }
        if (this.ConstructionTimeLabel)
        {
            BuildingLevel buildingLevelDataFor = BuildingManager.Instance.GetBuildingLevelDataFor(this.buildingBase.BuildingType, 1);
            if (buildingLevelDataFor != null)
            {
                // buildingtime is divided by 60. Under one minute it is shown as whole seconds,
                // e.g. 45 gives 0.75 and prints 45. Otherwise it is shown as a possibly fractional
                // count of minutes, e.g. 90 prints 1.5.
                float num = (float)((int)buildingLevelDataFor.buildingtime) / 60f;
                if (num < 1f)
                {
                    this.ConstructionTimeLabel.text = string.Concat(new object[]
                    {
                        Language.Get("CONSTRUCTION_TIME", "Buildings"),
                        ": ",
                        (int)(num * 60f),
                        " ",
                        Language.Get("DURATION_SECOND", "Text")
                    });
                }
                else
                {
                    this.ConstructionTimeLabel.text = string.Concat(new object[]
                    {
                        Language.Get("CONSTRUCTION_TIME", "Buildings"),
                        ": ",
                        num,
                        " ",
                        Language.Get("DURATION_MINUTE", "Text")
                    });
                }
            }
        }
        // The entry looks buildable only when it can be built and afforded. For a carpenter-type
        // building, at least one carpenter must also be available.
        bool flag2 = BuildingManager.Instance.CanAfford(this.buildingBase.BuildingType, 1);
        bool flag3 = BuildingManager.Instance.CanBuild(this.buildingBase.BuildingType, 0) && flag2;
        if (BuildingManager.IsCarpenter(this.buildingBase.BuildingType) && BuildingManager.Instance.GetAvailableCarpenters() <= 0)
        {
            flag3 = false;
        }
        // Disabled entries use the disabled background halves and a gray icon; buildable ones use
        // the normal halves and a white icon.
        if (this.BGLeft)
        {
            this.BGLeft.spriteName = ((!flag3) ? "bluebg_disabled_leftpart" : "bluebg_leftpart");
        }
        if (this.BGRight)
        {
            this.BGRight.spriteName = ((!flag3) ? "bluebg_disabled_rightpart" : "bluebg_rightpart");
        }
        if (this.Image)
        {
            this.Image.color = ((!flag3) ? Color.gray : Color.white);
        }
    }
}
